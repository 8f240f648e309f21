// Stand-in for FB (Facebook SDK for Unity, global namespace): never signed in; Login and AppRequest answer "not
// logged in" through their callbacks, Logout has no session to end, Feed does nothing. Logout and AppRequest print
// a "[facebook]" line.
using System;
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

	public static void Logout()
	{
		Console.WriteLine("[facebook] Logout");
	}

	// The request dialog needs a session: without one the SDK answers an error and no recipients.
	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null,
		string data = "", string title = "", FacebookDelegate callback = null)
	{
		Console.WriteLine("[facebook] AppRequest(" + title + "): not logged in");
		if (callback != null) callback(new FBResult(string.Empty, "not logged in"));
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
