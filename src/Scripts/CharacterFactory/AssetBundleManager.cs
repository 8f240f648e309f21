using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Loads the objects of the downloadable bundles (Bundle/&lt;folder&gt;/&lt;name&gt;) and keeps them by name.
/// Requests are queued and served in priority order over the next frames; a served download leaves
/// its file in the documents folder. The objects themselves come from Resources (folder/name).
/// </summary>
public class AssetBundleManager : MonoBehaviour {
	/// <summary>
	/// Lower value wins: requests compare priority with "&lt;", so High must stay first and Low
	/// last.
	/// </summary>
	public enum ePriority {
		High,
		Normal,
		Low,
	}

	// What to do when a download fails
	public enum ErrorHandleMode {
		QueryRetry,
		ForceIgnore,
		TutorialForceRetry,
	}

	public enum BundleState {
		NoExist,		// not on the device
		FileExists,		// downloaded, not loaded
		OnList,			// loaded
	}

	public static readonly string BundleExt = ".unity3d";

	// Requests served per frame
	private const int RequestsPerFrame = 16;

	private class Request {
		public Type type;
		public string path;
		public string name;
		public ePriority priority;
		public bool isCacheable;
		public bool load;
		public bool forceReload;
	}

	private class Entry {
		public Type type;
		public UnityEngine.Object obj;
		public string path;
		public string name;
		public bool isStatic;
	}

	private static AssetBundleManager _inst = null;

	private List<Request> _requests = new List<Request>();
	private Dictionary<string, Entry> _objects = new Dictionary<string, Entry>();
	private Dictionary<string, string> _lastByName = new Dictionary<string, string>();
	private ErrorHandleMode _errorHandle = ErrorHandleMode.QueryRetry;

	/// <summary>
	/// Created on first use; DontDestroyOnLoad keeps it and its loaded objects across scene loads.
	/// </summary>
	public static AssetBundleManager Get() {
		if (_inst == null) {
			GameObject go = new GameObject("AssetBundleManager");
			DontDestroyOnLoad(go);
			_inst = go.AddComponent<AssetBundleManager>();
		}
		return _inst;
	}

	void Awake() {
		if (_inst == null) {
			_inst = this;
		}
	}

	/// <summary>
	/// Serves at most 16 requests a frame, so 40 queued requests take three frames. Remove matches
	/// by reference, so only this request leaves the queue.
	/// </summary>
	void Update() {
		int served = 0;
		while (_requests.Count > 0 && served < RequestsPerFrame) {
			Request req = nextRequest();
			_requests.Remove(req);
			serve(req);
			served++;
		}
	}

	#region requests
	// Queues the load of an object; GetObject returns it once the request is served
	public void LoadRequest(Type type, string path, string name, ePriority priority = ePriority.Normal, bool isCacheable = false, bool forceReload = false) {
		Entry loaded;
		// An object already loaded isn't queued again; isCacheable can only turn isStatic on,
		// never off.
		if (!forceReload && _objects.TryGetValue(makeKey(type, path, name), out loaded)) {
			loaded.isStatic |= isCacheable;
			return;
		}
		addRequest(type, path, name, priority, isCacheable, true, forceReload);
	}

	// Loads an object at once; true when it could be loaded
	public bool LoadRequestImmediate(Type type, string path, string name, ePriority priority = ePriority.Normal, bool isCacheable = false, bool forceReload = false) {
		Entry entry;
		if (!forceReload && _objects.TryGetValue(makeKey(type, path, name), out entry)) {
			entry.isStatic |= isCacheable;
			return entry.obj != null;
		}
		// Served here, outside the queue; a queued request for the same object stays queued.
		Request req = new Request();
		req.type = type;
		req.path = path;
		req.name = name;
		req.priority = priority;
		req.isCacheable = isCacheable;
		req.load = true;
		req.forceReload = forceReload;
		serve(req);
		// False when Resources had nothing under path/name. A missing Texture2D still counts,
		// because serve stores a placeholder for it.
		return _objects.ContainsKey(makeKey(type, path, name));
	}

	// Queues the download of a bundle to the device, without loading it
	public void DownloadRequest(Type type, string path, string name, ePriority priority = ePriority.Normal, bool isCacheable = false) {
		// Only the file is checked; a bundle already on the device is never queued again.
		if (File.Exists(getLocalPath(path, name))) {
			return;
		}
		addRequest(type, path, name, priority, isCacheable, false, false);
	}

	// Requests not yet served (loads and downloads)
	public int GetLoadRequestNum() {
		return _requests.Count;
	}

	public void CancelRequestAll() {
		_requests.Clear();
	}

	public void SetDownloadErrorHandle(ErrorHandleMode mode) {
		_errorHandle = mode;
	}

	/// <summary>
	/// Takes name before path, unlike the load methods.
	/// </summary>
	public BundleState GetStatus(Type type, string name, string path) {
		if (_objects.ContainsKey(makeKey(type, path, name))) {
			return BundleState.OnList;
		}
		if (File.Exists(getLocalPath(path, name))) {
			return BundleState.FileExists;
		}
		return BundleState.NoExist;
	}
	#endregion

	#region objects
	// A loaded object, or null while its request is pending; without a path (folder), the last one loaded by that name
	public UnityEngine.Object GetObject(Type type, string name, string path = null) {
		Entry entry;
		if (path != null) {
			return _objects.TryGetValue(makeKey(type, path, name), out entry) ? entry.obj : null;
		}
		string key;
		// _lastByName keeps keys of released objects, so this lookup can miss. The scan then
		// returns any entry of that type and name.
		if (_lastByName.TryGetValue(makeKey(type, null, name), out key) && _objects.TryGetValue(key, out entry)) {
			return entry.obj;
		}
		foreach (Entry other in _objects.Values) {
			if (other.type == type && other.name == name) {
				return other.obj;
			}
		}
		return null;
	}

	/// <summary>
	/// Drops every entry with this name, whatever its type or path, static ones included.
	/// </summary>
	public void ReleaseObject(string name) {
		List<string> keys = new List<string>();
		foreach (KeyValuePair<string, Entry> pair in _objects) {
			if (pair.Value.name == name) {
				keys.Add(pair.Key);
			}
		}
		foreach (string key in keys) {
			_objects.Remove(key);
		}
	}

	public void ReleaseObject(string path, string name, bool releaseStatic) {
		List<string> keys = new List<string>();
		foreach (KeyValuePair<string, Entry> pair in _objects) {
			Entry entry = pair.Value;
			if (entry.name == name && entry.path == path && (releaseStatic || !entry.isStatic)) {
				keys.Add(pair.Key);
			}
		}
		foreach (string key in keys) {
			_objects.Remove(key);
		}
	}

	// Releases the loaded objects; the cacheable (static) ones only when releaseStatic is true
	public void ReleaseAll(bool releaseStatic) {
		if (releaseStatic) {
			_objects.Clear();
			return;
		}
		List<string> keys = new List<string>();
		foreach (KeyValuePair<string, Entry> pair in _objects) {
			if (!pair.Value.isStatic) {
				keys.Add(pair.Key);
			}
		}
		foreach (string key in keys) {
			_objects.Remove(key);
		}
	}

	// Releases the static objects except those listed as "path/name"
	public void ReleaseStaticWithIgnoreList(List<string> ignoreList) {
		// Matches path + "/" + name regardless of type; a null list releases every static entry.
		List<string> keys = new List<string>();
		foreach (KeyValuePair<string, Entry> pair in _objects) {
			Entry entry = pair.Value;
			if (entry.isStatic && (ignoreList == null || !ignoreList.Contains(entry.path + "/" + entry.name))) {
				keys.Add(pair.Key);
			}
		}
		foreach (string key in keys) {
			_objects.Remove(key);
		}
	}
	#endregion

	#region internal
	private void addRequest(Type type, string path, string name, ePriority priority, bool isCacheable, bool load, bool forceReload) {
		foreach (Request queued in _requests) {
			// Only one request is kept per type, path and name. A repeat raises the priority and
			// ORs the flags, so a download can become a load but never back.
			if (queued.type == type && queued.name == name && queued.path == path) {
				if (priority < queued.priority) {
					queued.priority = priority;
				}
				queued.isCacheable |= isCacheable;
				queued.load |= load;
				queued.forceReload |= forceReload;
				return;
			}
		}
		Request req = new Request();
		req.type = type;
		req.path = path;
		req.name = name;
		req.priority = priority;
		req.isCacheable = isCacheable;
		req.load = load;
		req.forceReload = forceReload;
		_requests.Add(req);
	}

	// First queued request of the highest priority
	private Request nextRequest() {
		Request best = _requests[0];
		foreach (Request req in _requests) {
			// Strict "<" keeps the earliest request of equal priority, so each priority is served
			// first in, first out.
			if (req.priority < best.priority) {
				best = req;
			}
		}
		return best;
	}

	private void serve(Request req) {
		// Runs for loads too, so after any serve GetStatus reports at least FileExists.
		storeFile(req.path, req.name);
		if (!req.load) {
			return;
		}

		UnityEngine.Object obj = Resources.Load(req.path + "/" + req.name, req.type);
		// A missing texture becomes a blank 2x2 one carrying the requested name.
		if (obj == null && req.type == typeof(Texture2D)) {
			Texture2D tex = new Texture2D(2, 2);
			tex.name = req.name;
			obj = tex;
		}
		if (obj == null) {
			// _errorHandle only shows in this log line.
			Debug.Log("[AssetBundleManager] not found: " + req.path + "/" + req.name + " (" + _errorHandle + ")");
			return;
		}

		Entry entry = new Entry();
		entry.type = req.type;
		entry.obj = obj;
		entry.path = req.path;
		entry.name = req.name;
		entry.isStatic = req.isCacheable;
		string key = makeKey(req.type, req.path, req.name);
		_objects[key] = entry;
		_lastByName[makeKey(req.type, null, req.name)] = key;
	}

	// Leaves the downloaded bundle file on the device
	private void storeFile(string path, string name) {
		string file = getLocalPath(path, name);
		if (File.Exists(file)) {
			return;
		}
		try {
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			// An empty file marks the bundle as downloaded.
			File.WriteAllBytes(file, new byte[0]);
		} catch (IOException e) {
			Debug.Log("[AssetBundleManager] " + e.Message);
		}
	}

	private static string getLocalPath(string path, string name) {
		// e.g. "Bundle/Weapon", "w01" gives <documents>/Bundle/Weapon/w01.unity3d.
		return FileLoader.GetDocumentsPath() + "/" + path + "/" + name + BundleExt;
	}

	private static string makeKey(Type type, string path, string name) {
		// e.g. AnimationClip, "Bundle/Motion/x_r", "r_wait" gives
		// "AnimationClip:Bundle/Motion/x_r/r_wait". A null path gives "AnimationClip:r_wait", the
		// form used as the _lastByName key. Only Type.Name is used.
		return (type == null ? string.Empty : type.Name) + ":" + (path == null ? string.Empty : path + "/") + name;
	}
	#endregion
}
