using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Access to the game server: API calls, login, master data and file downloads.
/// Every answer is handed to the callback as a JSON object holding at least "res".
/// </summary>
public class ServerProvider : MonoBehaviour {
	// Ignore the master data kept on the device (set after a language change)
	public static bool forceUpdate = false;

	// Download root of the files of DeliverFileInfo (folder/file)
	private const string DownloadHost = "http://cdn.example/dlc";
	// Seconds between two tries of a failed request
	private const float RetryWait = 1.0f;

	// Server paths of the calls made by the provider itself
	private const string ApiLogin = "/session/login";
	private const string ApiDayProceed = "/session/day_proceed";
	private const string ApiStoneList = "/shop/stone_list";
	private const string ApiStonePurchase = "/shop/purchase";
	private const string ApiTransPassword = "/user/set_password";
	private const string ApiTransAccount = "/user/transfer";
	private const string ApiDeliverList = "/data/deliver_list";
	private const string ApiTutorialFiles = "/data/tutorial_files";
	private const string ApiMaster = "/master/";

	private string _serverHost = string.Empty;
	private string _sslServerHost = string.Empty;
	private int _apiVer = 0;
	private int _lastProceedTime = 0;
	private int _nextHandle = 1;
	private Dictionary<int, DownloadInfo> _downloads = new Dictionary<int, DownloadInfo>();

	void Awake() {
		// a language change asked for new master data before the game was closed
		if (PlayerPrefs.GetInt("forceupdate", 0) == 1) {
			forceUpdate = true;
		}
	}

	public string ServerHost {
		get { return _serverHost; }
		set { _serverHost = value; }
	}

	public string SSLServerHost {
		get { return _sslServerHost; }
		set { _sslServerHost = value; }
	}

	public int APIVer {
		get { return _apiVer; }
		set { _apiVer = value; }
	}

	#region API
	public IEnumerator callAPI(string api, Action<object> cb, WWWForm form = null, ErrorRetry retry = ErrorRetry.Never) {
		yield return StartCoroutine(request(makeURL(api), form, retry, true, (Dictionary<string, object> dict, string text) => {
			cb(dict);
		}));
	}

	// Same as callAPI, without retry and without keeping the server's error message
	public IEnumerator callAPIErrorIgnore(string api, Action<object> cb) {
		yield return StartCoroutine(request(makeURL(api), null, ErrorRetry.Never, false, (Dictionary<string, object> dict, string text) => {
			cb(dict);
		}));
	}

	// Logs in with the saved SID, or gets a new session when there is none
	public IEnumerator login(Action<object> cb, bool processError, bool useFbToken) {
		WWWForm form = new WWWForm();
		string uuid = DataManager.GetUUID();
		form.AddField("uuid", uuid == null ? string.Empty : uuid);
		if (PlayerPrefs.HasKey("SID")) {
			form.AddField("sid", PlayerPrefs.GetString("SID"));
		}
		form.AddField("app_ver", AppInit.relVersion);
		form.AddField("api_ver", _apiVer);
		form.AddField("lang", Text.Language.ToString());
		if (useFbToken && FacebookClass.IsLoggedIn()) {
			string token = FB.AccessToken;
			if (!string.IsNullOrEmpty(token)) {
				form.AddField("fb_token", token);
			}
		}

		// processError: the provider retries and shows the error itself; the answer is passed on when the window closes
		ErrorRetry retry = processError ? ErrorRetry.Normal : ErrorRetry.Never;
		// Login goes through secureHost directly, not makeURL, so no sid is added to the URL; the
		// saved one travels in the form.
		yield return StartCoroutine(request(secureHost() + ApiLogin, form, retry, true, (Dictionary<string, object> dict, string text) => {
			DP_RESULT result = getResult(dict);
			if (processError && result != DP_RESULT.OK) {
				string message = WebClient.isServerError(result) ? AppInit.serverErrorMsg : Text.Get("SeqTitle_1136");
				SequenceManager.SetErrorWindow((bool close) => {
					cb(dict);
				}, message, Text.Get("U_Panel_Common_17"), null);
				return;
			}
			cb(dict);
		}));
	}

	// Reads a login answer into the session
	public DP_RESULT checkLogin(object data) {
		Dictionary<string, object> dict = data as Dictionary<string, object>;
		if (dict == null) {
			return DP_RESULT.ERR_INVALID_RESPONSE;
		}

		DP_RESULT result = getResult(dict);
		if (result != DP_RESULT.OK) {
			return result;
		}

		daSession session = DataManager.session;
		// Without a sid the answer is rejected before anything in the session changes.
		if (!dict.ContainsKey("sid") || dict["sid"] == null) {
			return DP_RESULT.ERR_DATA_MISMATCH;
		}
		session.setSID(dict["sid"].ToString());
		// A missing uid keeps the current one.
		session.setUID(getInt(dict, "uid", session.uid));
		session.svrtime = getInt(dict, "svrtime", 0);
		session.news = getString(dict, "news");
		session.login_bonus = getString(dict, "login_bonus");
		session.day_to_bonus = getString(dict, "day_to_bonus");
		session.help_bonus = getString(dict, "help_bonus");
		session.offset_sec = getInt(dict, "offset_sec", 0);

		// Server time is set before the data is dispatched and before _lastProceedTime is taken
		// from it.
		DataManager.setServerTime(session.svrtime);
		session.saveSID();
		session.saveUID();

		AppInit.needSoftUpdate = getBool(dict, "soft_update");

		DataManager.accessor.dispatchServerData(dict);
		_lastProceedTime = DataManager.getServerTime();

		return result;
	}

	// Day change: the server applies the new day to the user
	public IEnumerator checkDayProceed(Action<object> cb) {
		yield return StartCoroutine(request(makeURL(ApiDayProceed), null, ErrorRetry.Normal, true, (Dictionary<string, object> dict, string text) => {
			if (getResult(dict) == DP_RESULT.OK) {
				// svrtime is optional here. Without it the old server time stands.
				if (dict.ContainsKey("svrtime")) {
					DataManager.session.svrtime = getInt(dict, "svrtime", 0);
					DataManager.setServerTime(DataManager.session.svrtime);
				}
				_lastProceedTime = DataManager.getServerTime();
			}
			cb(dict);
		}));
	}

	// True when the server day changed since the last login or day proceed
	public bool isNeedRelogin() {
		// Before the first login or day proceed there is nothing to compare, so no relogin is
		// asked for.
		if (_lastProceedTime == 0 || DataManager.session == null) {
			return false;
		}
		int offset = DataManager.session.offset_sec;
		int now = DataManager.getServerTime();
		// Subtracting offset_sec moves the day boundary by that many seconds. Integer division
		// turns each time into a day number, and any difference counts as a new day.
		return (now - offset) / Constants.SECONDS_IN_DAY != (_lastProceedTime - offset) / Constants.SECONDS_IN_DAY;
	}

	public IEnumerator checkStoneItem(Action<object> cb) {
		yield return StartCoroutine(request(makeURL(ApiStoneList), null, ErrorRetry.Normal, true, (Dictionary<string, object> dict, string text) => {
			cb(dict);
		}));
	}

	public IEnumerator stonePurchase(Action<object> cb, string transactionID, string receipt, string signature) {
		WWWForm form = new WWWForm();
		form.AddField("transaction_id", transactionID == null ? string.Empty : transactionID);
		form.AddField("receipt", receipt == null ? string.Empty : receipt);
		form.AddField("signature", signature == null ? string.Empty : signature);
		yield return StartCoroutine(request(makeURL(ApiStonePurchase, true), form, ErrorRetry.Normal, true, (Dictionary<string, object> dict, string text) => {
			cb(dict);
		}));
	}

	public IEnumerator transPassword(Action<object> cb, string passwd) {
		WWWForm form = new WWWForm();
		form.AddField("pass", passwd == null ? string.Empty : passwd);
		yield return StartCoroutine(request(makeURL(ApiTransPassword, true), form, ErrorRetry.Normal, true, (Dictionary<string, object> dict, string text) => {
			cb(dict);
		}));
	}

	public IEnumerator transAccount(Action<object> cb, string transferID, string passwd) {
		WWWForm form = new WWWForm();
		string uuid = DataManager.GetUUID();
		form.AddField("account", transferID == null ? string.Empty : transferID);
		form.AddField("pass", passwd == null ? string.Empty : passwd);
		form.AddField("uuid", uuid == null ? string.Empty : uuid);
		yield return StartCoroutine(request(makeURL(ApiTransAccount, true), form, ErrorRetry.Normal, true, (Dictionary<string, object> dict, string text) => {
			cb(dict);
		}));
	}
	#endregion

	#region master data and file lists
	// Master data by name; a version >= 0 keeps the answer on the device and skips the request next time
	public IEnumerator masterDataGet(Action<object> cb, string name, int version = -1) {
		string cachePath = FileLoader.GetDocumentsPath() + "/mst_" + name + ".dat";

		// The cached file is used only when the asked version equals the stored one, forceUpdate
		// is off, and the file parses to an OK answer. Anything else falls through to the request.
		if (version >= 0 && !forceUpdate && DataManager.GetLocalMasterVersion(name) == version && File.Exists(cachePath)) {
			Dictionary<string, object> cached = null;
			try {
				cached = MiniJSON.Json.Deserialize(File.ReadAllText(cachePath)) as Dictionary<string, object>;
			} catch (Exception) {
				cached = null;
			}
			if (cached != null && getResult(cached) == DP_RESULT.OK) {
				// Waits one frame, so cb never runs before this coroutine has first yielded, as on
				// the network path.
				yield return null;
				cb(cached);
				yield break;
			}
		}

		string api = ApiMaster + name;
		if (version >= 0) {
			api += "?ver=" + version;
		}
		yield return StartCoroutine(request(makeURL(api), null, ErrorRetry.Normal, true, (Dictionary<string, object> dict, string text) => {
			// Only a parsed OK answer is written, since text is null for an unparsable body. The
			// version is recorded after the write, so a failed write keeps the old version and the
			// next call fetches again.
			if (version >= 0 && text != null && getResult(dict) == DP_RESULT.OK) {
				try {
					File.WriteAllText(cachePath, text);
					DataManager.SetLocalMasterVersion(name, version);
				} catch (IOException e) {
					Debug.Log("[ServerProvider] master cache not written: " + e.Message);
				}
			}
			cb(dict);
		}));
	}

	// List of the downloadable files; the second argument is the hash of the list
	public IEnumerator getDeliverList(Action<object, string> cb, ErrorRetry retry) {
		yield return StartCoroutine(request(makeURL(ApiDeliverList), null, retry, true, (Dictionary<string, object> dict, string text) => {
			string hash;
			if (dict.ContainsKey("hash") && dict["hash"] != null) {
				hash = dict["hash"].ToString();
			} else {
				// Without a hash from the server, the MD5 of the raw body is used.
				hash = Md5Sum(text == null ? string.Empty : text);
			}
			cb(dict, hash);
		}));
	}

	// Files needed by the tutorial: "files": { folder: [file, ...] }
	public IEnumerator getTutorialFiles(Action<object> cb) {
		yield return StartCoroutine(request(makeURL(ApiTutorialFiles), null, ErrorRetry.Normal, true, (Dictionary<string, object> dict, string text) => {
			cb(dict);
		}));
	}
	#endregion

	#region downloads
	// Downloads one file; the callback owns the WebClient and disposes it
	public IEnumerator downloadFile(Action<WebClient> cb, DeliverFileInfo info) {
		WebClient wc = new WebClient(getDownloadURL(info));
		yield return StartCoroutine(wc.Request());
		cb(wc);
	}

	// Queues a download; the handle is used by downloadFile2, getDownloadInfo and releaseDownload2
	public int requestDownloadBundle(DeliverFileInfo info) {
		// Handles start at 1 and are never reused within this provider, so 0 is never a valid
		// handle.
		int handle = _nextHandle++;
		DownloadInfo dl = new DownloadInfo();
		dl.index = handle;
		dl.info = info;
		dl.www = null;
		_downloads[handle] = dl;
		return handle;
	}

	public DownloadInfo getDownloadInfo(int handle) {
		DownloadInfo dl;
		if (_downloads.TryGetValue(handle, out dl)) {
			return dl;
		}
		return null;
	}

	// Downloads a queued file and stores it under the documents folder
	public IEnumerator downloadFile2(Action<DP_RESULT> cb, int handle) {
		DownloadInfo dl = getDownloadInfo(handle);
		if (dl == null || dl.info == null) {
			cb(DP_RESULT.ERR_ARG_MISMATCH);
			yield break;
		}

		// A handle may be downloaded again, so the earlier WebClient is disposed first. The new
		// one stays in dl until releaseDownload2.
		if (dl.www != null) {
			dl.www.Dispose();
		}
		dl.www = new WebClient(getDownloadURL(dl.info));
		yield return StartCoroutine(dl.www.Request());

		DP_RESULT result;
		if (dl.www.getLastError() == WebClient.Error.NO_ERROR) {
			result = DP_RESULT.OK;
			try {
				string path = FileLoader.GetDocumentsPath() + "/" + dl.info.path;
				// dl.info.path may contain folders, so they are created first.
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, dl.www.bytes);
			} catch (IOException) {
				result = DP_RESULT.ERR_STORAGE_SHORTAGE;
			}
		} else if (dl.www.getLastError() == WebClient.Error.HTTP_ERROR) {
			result = DP_RESULT.ERR_NOT_FOUND;
		} else {
			result = DP_RESULT.ERR_NETWORK_OFFLINE;
		}
		cb(result);
	}

	public void releaseDownload2(int handle) {
		DownloadInfo dl = getDownloadInfo(handle);
		// An unknown or already released handle does nothing.
		if (dl == null) {
			return;
		}
		if (dl.www != null) {
			dl.www.Dispose();
			dl.www = null;
		}
		_downloads.Remove(handle);
	}
	#endregion

	#region utilities
	// Lower-case hex MD5 of the UTF-8 bytes of a string
	public string Md5Sum(string s) {
		using (MD5 md5 = MD5.Create()) {
			// A null string hashes like the empty string. "x2" gives two digits per byte, 32
			// characters in all.
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s == null ? string.Empty : s));
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash) {
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}

	// Decodes an obfuscated download: the two halves of every byte are swapped (the coding is its own inverse)
	public static byte[] DecodeRotData(byte[] src) {
		if (src == null) {
			return null;
		}
		byte[] dst = new byte[src.Length];
		for (int i = 0; i < src.Length; i++) {
			// The shift result is an int, and the byte cast drops its upper bits, so 0x3C becomes
			// 0xC3.
			dst[i] = (byte)((src[i] << 4) | (src[i] >> 4));
		}
		return dst;
	}
	#endregion

	#region transport
	private IEnumerator request(string url, WWWForm form, ErrorRetry retry, bool keepMessage, Action<Dictionary<string, object>, string> cb) {
		// The retry value is the number of extra tries. A negative value never reaches zero, so it
		// retries every RetryWait seconds until success or a 4xx answer.
		int triesLeft = (int)retry;

		while (true) {
			WebClient wc = new WebClient(url, form);
			yield return StartCoroutine(wc.Request());

			// Text and status are taken before Dispose, since wc is not used after it.
			WebClient.Error error = wc.getLastError();
			string text = wc.text;
			int status = wc.getStatusCode();
			wc.Dispose();

			if (error == WebClient.Error.NO_ERROR) {
				Dictionary<string, object> dict = null;
				try {
					dict = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
				} catch (Exception) {
					dict = null;
				}
				// A body that is not a JSON object becomes an ERR_INVALID_RESPONSE result. Text is
				// set to null so callers never store or hash that body, and the callback always
				// gets a non-null dictionary.
				if (dict == null) {
					dict = makeResult(DP_RESULT.ERR_INVALID_RESPONSE);
					text = null;
				}
				if (keepMessage) {
					keepServerMessage(dict);
				}
				cb(dict, text);
				yield break;
			}

			Debug.Log("[ServerProvider] " + url + " : " + error);
			// a request the server refuses (4xx) is not tried again
			if (triesLeft == 0 || (status >= 400 && status < 500)) {
				// Only a 404 maps to ERR_NOT_FOUND. Every other failure, including other 4xx
				// codes, reports ERR_NETWORK_OFFLINE.
				DP_RESULT result = (status == 404) ? DP_RESULT.ERR_NOT_FOUND : DP_RESULT.ERR_NETWORK_OFFLINE;
				cb(makeResult(result), null);
				yield break;
			}
			if (triesLeft > 0) {
				triesLeft--;
			}
			yield return new WaitForSeconds(RetryWait);
		}
	}

	// Server URL of an API path; adds the session id when the path has none
	private string makeURL(string api, bool secure = false) {
		string url = (secure ? secureHost() : _serverHost) + api;
		daSession session = DataManager.session;
		// An api that already carries sid= is left as is. An empty SID or the "INVALID" marker
		// adds nothing.
		if (session != null && !api.Contains("sid=")) {
			string sid = session.getSID();
			if (!string.IsNullOrEmpty(sid) && sid != "INVALID") {
				// Joins with & when a query exists, so "/master/item?ver=3" becomes
				// "/master/item?ver=3&sid=...". The SID is escaped for the query.
				url += (api.Contains("?") ? "&" : "?") + "sid=" + Uri.EscapeDataString(sid);
			}
		}
		return url;
	}

	// Host for the login, the purchases and the account transfer
	private string secureHost() {
		// An empty SSL host falls back to the plain server host.
		return string.IsNullOrEmpty(_sslServerHost) ? _serverHost : _sslServerHost;
	}

	private string getDownloadURL(DeliverFileInfo info) {
		return DownloadHost + "/" + info.path;
	}

	// Keeps the message the server sends with an API error, for the error dialogs
	private void keepServerMessage(Dictionary<string, object> dict) {
		DP_RESULT result = getResult(dict);
		if (!WebClient.isServerError(result)) {
			return;
		}
		string msg = getString(dict, "msg");
		// The fallback text carries the code: result 105 gives "Server error (105)".
		if (string.IsNullOrEmpty(msg)) {
			msg = "Server error (" + (int)result + ")";
		}
		AppInit.serverErrorMsg = msg;
	}

	private static Dictionary<string, object> makeResult(DP_RESULT result) {
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["res"] = (int)result;
		return dict;
	}

	private static DP_RESULT getResult(Dictionary<string, object> dict) {
		// A missing, null or non-numeric "res" reads as ERR_UNKNOWN. res may arrive as a number or
		// a numeric string.
		if (dict == null || !dict.ContainsKey("res") || dict["res"] == null) {
			return DP_RESULT.ERR_UNKNOWN;
		}
		int res;
		if (int.TryParse(dict["res"].ToString(), out res)) {
			return (DP_RESULT)res;
		}
		return DP_RESULT.ERR_UNKNOWN;
	}

	private static int getInt(Dictionary<string, object> dict, string key, int defaultValue) {
		if (!dict.ContainsKey(key) || dict[key] == null) {
			return defaultValue;
		}
		int value;
		if (int.TryParse(dict[key].ToString(), out value)) {
			return value;
		}
		return defaultValue;
	}

	private static string getString(Dictionary<string, object> dict, string key) {
		if (!dict.ContainsKey(key) || dict[key] == null) {
			return null;
		}
		return dict[key].ToString();
	}

	private static bool getBool(Dictionary<string, object> dict, string key) {
		if (!dict.ContainsKey(key) || dict[key] == null) {
			return false;
		}
		object v = dict[key];
		if (v is bool) {
			return (bool)v;
		}
		int i;
		// A JSON bool or a number is accepted. A nonzero number is true, and any other value is
		// false.
		return int.TryParse(v.ToString(), out i) && i != 0;
	}
	#endregion
}
