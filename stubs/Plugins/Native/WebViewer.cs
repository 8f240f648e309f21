// Stand-in for WebViewer (the game's native in-app browser plugin): a web view is an object named
// "WebViewObject" that shows its URL; the URL is recorded in Urls and printed (again on Reload), never loaded.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class WebViewer
{
	// Every URL a web view was opened on, in order.
	public static readonly List<string> Urls = new List<string>();

	static GameObject s_Instance;

	public static GameObject CreateWebViewInstance(Rect rect, string url, GameObject callbackObject)
	{
		DestroyWebViewInstance();
		Urls.Add(url);
		Console.WriteLine("[webview] " + url);
		s_Instance = new GameObject("WebViewObject");
		s_Instance.AddComponent<WebViewObject>().url = url;
		return s_Instance;
	}

	// The open web view, or null; name, when given, must be its object's name. visible (look for a shown or a
	// hidden one) is ignored: there is no screen.
	public static GameObject FindWebViewInstance(string name, bool visible)
	{
		if (s_Instance == null) return null;
		if (name != null && s_Instance.name != name) return null;
		return s_Instance;
	}

	public static void DestroyWebViewInstance()
	{
		if (s_Instance != null) UnityEngine.Object.Destroy(s_Instance);
		s_Instance = null;
	}
}

// The web view's object: its page (in the screen dump) and the Reload message that the game sends it.
public class WebViewObject : MonoBehaviour, IDumpable
{
	public string url;

	void Reload()
	{
		WebViewer.Urls.Add(url);
		Console.WriteLine("[webview] reload " + url);
	}

	public string DumpText() { return url; }
}
