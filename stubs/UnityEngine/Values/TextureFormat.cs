// Stand-in for UnityEngine.TextureFormat (Unity engine): texture pixel formats, Unity's numbers.
namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		ASTC_RGB_6x6 = 50,
		ASTC_RGBA_6x6 = 56,
	}
}
