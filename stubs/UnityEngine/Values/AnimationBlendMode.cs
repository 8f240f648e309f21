// Stand-in for UnityEngine.AnimationBlendMode (Unity engine): how an animation state blends.
namespace UnityEngine
{
	public enum AnimationBlendMode
	{
		Blend = 0,
		Additive = 1,
	}
}
