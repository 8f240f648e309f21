// Stand-in for UnityEngine.Application (Unity engine): paths, platform, level loading, URLs and the log callback.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	public static class Application {
		internal static string s_LoadedLevelName = "";
		internal static int s_LoadedLevel = -1;
		static string s_DataPath = Path.Combine(Path.GetTempPath(), "unity-standin");
		static LogCallback s_LogCallback;

		// The URLs the game asked to open (nothing is opened).
		public static readonly List<string> OpenedUrls = new List<string>();
		// Set by Quit; at the end of that frame the scripts get OnApplicationQuit (the host may then stop).
		public static bool QuitRequested { get; private set; }

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static string persistentDataPath { get { return s_DataPath; } internal set { s_DataPath = value; } }
		public static string temporaryCachePath { get { return Path.Combine(s_DataPath, "cache"); } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		/// <summary>
		/// These are fixed answers (Android, mobile, not the editor, genuine), where Unity reports
		/// the device the player runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return true; } }
		public static bool isWebPlayer { get { return false; } }
		public static bool genuine { get { return true; } }
		public static bool genuineCheckAvailable { get { return true; } }
		public static bool isLoadingLevel { get { return Scene.LoadPending; } }
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get { return "1.0.0"; } }
		public static string unityVersion { get { return "4.6.9f1"; } }
		public static string bundleIdentifier { get { return "com.example.game"; } }
		public static string companyName { get { return "example"; } }
		public static string productName { get { return "game"; } }
		/// <summary>
		/// Settable here with fixed defaults; in Unity both are read-only and come from the device.
		/// </summary>
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.Japanese;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int levelCount { get { return Scene.s_Order.Count; } }

		// ---- levels ----
		public static string loadedLevelName { get { return s_LoadedLevelName; } }
		public static int loadedLevel { get { return s_LoadedLevel; } }
		public static void LoadLevel(string name) { Scene.RequestLoad(name, false); }
		public static void LoadLevel(int index) { Scene.RequestLoad(LevelName(index), false); }
		public static AsyncOperation LoadLevelAsync(string name) { return Scene.RequestLoad(name, false); }
		public static AsyncOperation LoadLevelAsync(int index) { return Scene.RequestLoad(LevelName(index), false); }
		public static void LoadLevelAdditive(string name) { Scene.RequestLoad(name, true); }
		public static void LoadLevelAdditive(int index) { Scene.RequestLoad(LevelName(index), true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Scene.RequestLoad(name, true); }
		static string LevelName(int index) { return index >= 0 && index < Scene.s_Order.Count ? Scene.s_Order[index] : null; }

		public static void Quit() {
			QuitRequested = true;
			Debug.Log("Application.Quit");
		}
		public static void OpenURL(string url) {
			lock (OpenedUrls) OpenedUrls.Add(url);
			Debug.Log("Application.OpenURL " + url);
		}
		/// <summary>
		/// No file is written, where Unity saves a PNG image of the screen.
		/// </summary>
		public static void CaptureScreenshot(string filename) { }

		public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }
		/// <summary>
		/// The threaded form behaves exactly like RegisterLogCallback here.
		/// </summary>
		public static void RegisterLogCallbackThreaded(LogCallback handler) { s_LogCallback = handler; }

		[ThreadStatic] static bool s_InCallback;
		internal static void Notify(string condition, string stackTrace, LogType type) {
			LogCallback cb = s_LogCallback;
			if (cb == null || s_InCallback) return;
			s_InCallback = true;
			try { cb(condition, stackTrace, type); } catch (Exception) { } finally { s_InCallback = false; }
		}

		internal static void Reset(string dataPath) {
			s_DataPath = dataPath;
			Directory.CreateDirectory(dataPath);
			s_LoadedLevelName = "";
			s_LoadedLevel = -1;
			s_LogCallback = null;
			QuitRequested = false;
			targetFrameRate = -1;
			lock (OpenedUrls) OpenedUrls.Clear();
		}
	}
}
