// Stand-in for UnityEngine.NetworkReachability (Unity engine): the network state (Application.internetReachability).
namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2,
	}
}
