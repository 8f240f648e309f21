// Stand-in for UnityEngine.WrapMode (Unity engine): how an animation clip wraps, Unity's numbers.
namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8,
	}
}
