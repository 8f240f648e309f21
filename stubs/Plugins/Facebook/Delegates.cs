// Stand-in for the callback delegates of the Facebook SDK for Unity (namespace Facebook).
namespace Facebook
{
	public delegate void FacebookDelegate(FBResult result);
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
}
