// Stand-in for UnityEngine.AndroidActivityIndicatorStyle (Unity engine): the Android loading spinner styles (Handheld.SetActivityIndicatorStyle).
namespace UnityEngine
{
	public enum AndroidActivityIndicatorStyle
	{
		DontShow = -1,
		Large = 0,
		InversedLarge = 1,
		Small = 2,
		InversedSmall = 3,
	}
}
