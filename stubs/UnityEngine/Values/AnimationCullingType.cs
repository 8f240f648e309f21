// Stand-in for UnityEngine.AnimationCullingType (Unity engine): when an Animation component animates.
namespace UnityEngine
{
	public enum AnimationCullingType
	{
		AlwaysAnimate = 0,
		BasedOnRenderers = 1,
	}
}
