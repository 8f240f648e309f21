using UnityEngine;

public static class FelloplayWrapper
{
	private static string _userName;
	private static string _openID;
	private static string _userID;
	private static bool _isPendingConnect = false;
	public static string _requestedFriendID;	
	private static string _dpURL = null;
	
	public static void Initialize(string dpURL, string userName, string openID, string userID){
		_dpURL = dpURL;
		_userName = userName;
		_openID = openID;
		_userID = userID;
#if UNITY_ANDROID && !(UNITY_EDITOR)
		AndroidJavaClass jClass = new AndroidJavaClass("sg.galnovo.chainchronicleglobal.MainActivity");
		jClass.GetStatic<AndroidJavaObject>("instance").Call("setProfileInfo", DataManager.user.player.name,DataManager.session.uid.ToString(), dpURL, DataManager.user.player.open_id);
#endif
		_isPendingConnect = false;
	}

	//===============================================================================

	public static void SetRequestedFriendID(string userID){
		_requestedFriendID = userID;
	}

	//===============================================================================
	
	public static bool IsProfilePending(){
		return (_requestedFriendID != null);
	}

	//===============================================================================

	public static bool IsInitialized(){
		return (_userID!= null && _userID != string.Empty) && 
				(_openID != null && _openID != string.Empty) &&
				(_userName != null && _userName != string.Empty) &&
				(_dpURL != null && _dpURL != string.Empty);
	}

	//===============================================================================

	public static void Connect(){
		if (IsInitialized()) {
#if UNITY_ANDROID && !(UNITY_EDITOR)
			AndroidJavaClass jClass = new AndroidJavaClass("sg.galnovo.chainchronicleglobal.MainActivity");
			jClass.GetStatic<AndroidJavaObject>("instance").Call("StartCommunityApp");
#endif
		}else{
			_isPendingConnect = true;
		}
	}
}
