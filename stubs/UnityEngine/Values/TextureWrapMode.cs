// Stand-in for UnityEngine.TextureWrapMode (Unity engine): texture wrap modes.
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
	}
}
