// Stand-in for FB (Facebook SDK for Unity, global namespace): never signed in; Login answers "not logged in"
// through its callback, Feed does nothing.
using System.Collections.Generic;
using Facebook;

public static class FB
{
	static bool s_Initialized;

	public static bool IsInitialized { get { return s_Initialized; } }
	public static bool IsLoggedIn { get { return false; } }
	public static string AccessToken { get { return string.Empty; } }
	public static string UserId { get { return string.Empty; } }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		s_Initialized = true;
		if (onInitComplete != null) onInitComplete();
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		if (callback != null) callback(new FBResult("{\"is_logged_in\":false,\"user_id\":\"\",\"access_token\":\"\"}", "not logged in"));
	}

	public static void Feed(
		string toId = "",
		string link = "",
		string linkName = "",
		string linkCaption = "",
		string linkDescription = "",
		string picture = "",
		string mediaSource = "",
		string actionName = "",
		string actionLink = "",
		string reference = "",
		Dictionary<string, string[]> properties = null,
		FacebookDelegate callback = null)
	{
	}
}
