using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


public enum PVPState {
	STATE_IDLE = 0,
	STATE_CONNECT,
	STATE_REGISTER,
	STATE_JOIN_GAME,
	STATE_GAME_STARTED,
};

public struct PVPHost {
	public string index;
	public string userId;
	public string nick;
	public int maxPlayers;
	public int currentPlayers;
	public string extraInfo;
};

public struct PVPUser {
	public string index;
	public string userId;
	public string nick;
	public string extraInfo;
};

public interface PvpPluginDelegate {
	void onConnect();
	void onDisconnect();
	void onGameStarted(PVPUser opponent);
	void onError(string error, PVPState state);
	void onData(DataFrame data);
	
	void onTextMessage(string messsage);
	void onPlayerLeft(PVPUser player);
	void onInfo(string info);
	
	void onGameStarted();
	void onHostGameSuccess(string hostId);
	void onHostList(List<PVPHost> hosts);
	void onUserList(List<PVPUser> users);
	void onPlayerJoin(PVPUser player);
};

public class PvpPlugin : MonoBehaviour {
	private static string PVP_SERVER_URL = "ws://pvp-server.example:9000";
	private static string GAME = "CC";

	private static PVPState s_state = PVPState.STATE_IDLE;
	private static bool s_isAutoMatch = false;
	private static bool s_is2PMatch = false;
	
	private static bool s_handShakeDone = false;
	private static PVPUser s_opponent;
	
	// Actions for dispatch on the main thread
	private static List<System.Action> _actions = new List<System.Action>();
#if UNITY_ANDROID
	private static AndroidJavaClass pvpClass = new AndroidJavaClass("sg.galnovo.pvp.PVPClient");
#endif	

	protected static PvpPlugin s_instance = null;
	private static GameObject s_gameObject = null;
	
	public static PvpPluginDelegate pvpDelegate { get; set; }
	
	private static void MakeAlive() {
		if (s_instance==null) {
			s_instance = FindObjectOfType( typeof(PvpPlugin) ) as PvpPlugin;

			// Object does not exist
			if (s_instance==null) {
				s_gameObject   = new GameObject("PvpPlugin");
				s_instance = s_gameObject.AddComponent<PvpPlugin>();
			}
		}
	}

	private void Awake() {
		// this is important!
		DontDestroyOnLoad(this);
	}

	void OnApplicationPause(bool paused) {
		if (paused) {
		}
	}

	void OnApplicationQuit() {
		Destroy(s_gameObject);
	}
	
	private void Update() {
		if (_actions.Count==0) return;
		
		List<System.Action> copy = new List<System.Action>();
		lock (_actions) {
			if (pvpDelegate != null && s_state != PVPState.STATE_IDLE) {
				copy.AddRange (_actions);
			}
			
			_actions.Clear(); 
		}
		
		foreach(System.Action action in copy) {
			action();
		}
	}
	
	public static void Init() { // Need to call explicitly
		if (s_instance != null) return;
		
		MakeAlive();
	}
	
	protected static void QueueOnMainThread( System.Action action) {
		lock (_actions) {
			_actions.Add (action);
		} 
		// and we're done here.
	}
	
	static void deviceLog(string text) {
	}
	
	
	public static void onConnect(int dummy) {
	}
	
	public static void onDisconnect(int code) {
		_ClearState();
		
		if (pvpDelegate != null) {
			pvpDelegate.onDisconnect();
		}
	}
	
	public static void onError(string error) {
		PVPState state = s_state;
		_ClearState();
		
		if (pvpDelegate != null) {
			pvpDelegate.onError(error, state);
		}
	}
	
	public static void onTextReceived(string text) {
		QueueOnMainThread(() => {
			_ProcessResponse(text);
		});
	}
	
	public static void onDataRecv(byte[] buffer) {
		DataFrame df = new DataFrame(buffer);
	
		if (pvpDelegate != null) {
			pvpDelegate.onData(df);
		}
	}
	
	public static void onDataReceived(int len, IntPtr data) {
		try {
			byte[] buffer = new byte[len];
			System.Runtime.InteropServices.Marshal.Copy(data, buffer, 0, len);
			onDataRecv(buffer);
		} catch (Exception e) {
		}
	}
	
	public void java_OnConnect(string msg) {
		try {
			onConnect(0);
		} catch (Exception e) {
			
		}
	}
	
	public void java_OnError(string msg) {
		try {
			onError (msg);
		} catch (Exception e) {
			
		}
	}
	
	public void java_OnTxtMessage(string msg) {
		try {
			_ProcessResponse (msg);
		} catch (Exception e) {
			
		}
	}

	public void java_OnBinMessage(string msg) {
		try {
			byte[] bytes = Convert.FromBase64String(msg);
			onDataRecv (bytes);
		} catch (Exception e) {
			
		}
	}
	
	public void java_OnDisconnect(string msg) {
		try {
			onDisconnect ( int.Parse(msg) );
		} catch (Exception e) {
			
		}
	}
	
	public static bool isConnected() {
		return s_state != PVPState.STATE_IDLE;
	}
	
	public static void connect() {
		Init();
		
		if (s_state != PVPState.STATE_IDLE) {
			disconnect();
		} else {
			_ClearState();
		}
		
		s_state = PVPState.STATE_CONNECT;
#if UNITY_ANDROID
		pvpClass.CallStatic("connect", PVP_SERVER_URL);
#endif
	}
	
	public static void disconnect() {
#if UNITY_ANDROID
		pvpClass.CallStatic("disconnect");
#endif
		
		// if it's from onGameStarted, it doesn't go into onError and onDisconnect is also not called
		_ClearState();
	}
	
	public static void startMatch(string userId, string nick, int maxPlayers, int matchGroup, string extraInfo) {
		if (!isConnected()) return;
		
		s_state = PVPState.STATE_REGISTER;
		s_isAutoMatch = true;
		s_is2PMatch = maxPlayers == 2;
		
		// 2. 0, matchGroup, nick, userId, maxPlayers, gameName, extraInfo
		string text = "7||2,0," + matchGroup + "," + nick + "," + userId + "," + maxPlayers + "," + GAME + "," + extraInfo;
		_SendText(text);
	}
	
	public static void hostGame(string userId, string nick, int maxPlayers, string extraInfo,
	                            double latitude=0, double longitude=0) {
		if (!isConnected()) return;
		
		s_state = PVPState.STATE_REGISTER;
		s_isAutoMatch = false;
		s_is2PMatch = false;
		
		// 0. @SvrCommand2, lat, lng, nick, userId, maxPlayers, gameName, extraInfo
		string text = "7||0," + latitude + "," + longitude + "," + nick + "," + userId + "," + maxPlayers + "," + GAME + "," + extraInfo;
		_SendText(text);
	}
	
	public static void registerJoinee(string userId, string nick, string extraInfo,
	                                  double latitude=0, double longitude=0) {
		if (!isConnected()) return;
		
		s_state = PVPState.STATE_REGISTER;
		s_isAutoMatch = false;
		s_is2PMatch = false;
		
		// 1.@NearbyRoom, lat, lng, nick, userId, gameid, extraInfo
		string text = "7||1," + latitude + "," + longitude + "," + nick + "," + userId + "," + GAME + "," + extraInfo;
		_SendText(text);
	}
	
	public static void sendTextMsg(string message) {
		if (!isConnected()) return;
		
		string text = "5||" + message;
		_SendText(text);
	}
	
	public static void gameStarted() {
		if (!isConnected()) return;
		
		s_state = PVPState.STATE_GAME_STARTED;
		
		// 9.!!! - gameStarted
		string text = "9||!!!";
		_SendText(text);
	}
	
	public static void joinHost(string p_hostId) {
		s_state = PVPState.STATE_JOIN_GAME;
		
		// hostId
		string text = "8||" + p_hostId;
		_SendText(text);
	}
	
	public static void sendData(DataFrame df) {
		if (!isConnected()) return;
	
		byte[] buffer = df.getBuffer();
		int len = buffer.Length;
		
		//android ver
#if UNITY_ANDROID
		string s = Convert.ToBase64String(buffer);
		pvpClass.CallStatic("sendTxtBytes", s);
#endif
	}
	
	public static void _SendText(string text) {
		if (!isConnected()) return;
		
#if UNITY_ANDROID
		pvpClass.CallStatic("sendText", text);
#endif		
	}
	
	public static void _ClearState() {
		s_state = PVPState.STATE_IDLE;
		s_isAutoMatch = false;
		s_is2PMatch = false;
		s_handShakeDone = false;
	}
	
	public static void _ProcessResponse(string response) {
		if (!s_handShakeDone) {
			char[] charArray = response.ToCharArray();
			Array.Reverse(charArray);
			string strRev = new string(charArray);
			
			int code = int.Parse(strRev);
			int invCode = code ^ 73957256 ^ 8472027 ^ 757321;
			
			_SendText(invCode.ToString());
			
			s_handShakeDone = true;
			if (pvpDelegate != null) {
				pvpDelegate.onConnect();
			}
			
			return;
		}
		
		string[] lines = response.Split(new [] { "||" }, StringSplitOptions.None);
		if (lines.Length <= 1) return;
		
		int msgType = int.Parse(lines[0]);
		string msgText = lines[1]; 
		
		if (msgType == 1) { // error
			if (pvpDelegate != null) {
				pvpDelegate.onError(msgText, s_state);
			}
			
			if (s_state == PVPState.STATE_CONNECT) {
				_ClearState();
			}
		} else if (msgType == 44) {
			if (!s_isAutoMatch && !s_is2PMatch && pvpDelegate != null) {
				pvpDelegate.onHostGameSuccess(msgText);
			}
		} else if (msgType == 2) { // hostList : index, userId, nick, maxPlayers, currentPlayers, extraInfo
			string[] lines2 = msgText.Split('\n');
			List<PVPHost> hosts = new List<PVPHost>();
			for (int i=0; i < lines2.Length; i++) {
				string[] lines3 = lines2[i].Split(',');
				if (lines3.Length < 6) continue;

				PVPHost host;
				host.index = lines3[0];
				host.userId = lines3[1];
				host.nick = lines3[2];
				host.maxPlayers = int.Parse(lines3[3]);
				host.currentPlayers = int.Parse(lines3[4]);
				host.extraInfo = lines3[5];
				hosts.Add(host);
			}
			
			if (pvpDelegate != null) {
				pvpDelegate.onHostList(hosts);
			}
		} else if (msgType == 3) { // userList
			// index, userId, nick, extraInfo
			string[] lines2 = msgText.Split('\n');
			List<PVPUser> users = new List<PVPUser>();
			for (int i=0; i < lines2.Length; i++) {
				string[] lines3 = lines2[i].Split(',');
				if (lines3.Length < 4) continue;
				
				PVPUser user;
				user.index = lines3[0];
				user.userId = lines3[1];
				user.nick = lines3[2];
				user.extraInfo = lines3[3];
				users.Add(user);
			}
			
			if (s_isAutoMatch && s_is2PMatch && users.Count == 2) {
				s_opponent = users[0];
			} else {
				if (pvpDelegate != null) {
					pvpDelegate.onUserList(users);
				}
			}
		} else if (msgType == 4) { // playerJoined
			// index, userId, nick, extraInfo
			string[] lines2 = msgText.Split(',');
			if (lines2.Length >= 4) {
				PVPUser user;
				user.index = lines2[0];
				user.userId = lines2[1];
				user.nick = lines2[2];
				user.extraInfo = lines2[3];
				
				if (s_isAutoMatch && s_is2PMatch) {
					s_opponent = user;
					gameStarted();
				} else if (pvpDelegate != null) {
					pvpDelegate.onPlayerJoin(user);
				}
			}
		} else if (msgType == 5) { // text message
			if (pvpDelegate != null) {
				pvpDelegate.onTextMessage(msgText);
			}
		} else if (msgType == 6) { // player left
			// index, userId, nick, extraInfo
			string[] lines2 = msgText.Split(',');
			if (lines2.Length >= 4) {
				PVPUser user;
				user.index = lines2[0];
				user.userId = lines2[1];
				user.nick = lines2[2];
				user.extraInfo = lines2[3];
				
				if (pvpDelegate != null) {
					pvpDelegate.onPlayerLeft(user);
				}
			}
		} else if (msgType == 9) { // gameStarted
			if (s_isAutoMatch && s_is2PMatch) {
				if (pvpDelegate != null) {
					pvpDelegate.onGameStarted(s_opponent);
				}
			} else {
				if (pvpDelegate != null) {
					pvpDelegate.onGameStarted();
				}
			}
		} else if (msgType == 11) {
			if (pvpDelegate != null) {
				pvpDelegate.onInfo(msgText);
			}
		}
	}
}
