/*
 * Boots the app. Awake creates the DataManager and sets the frame rate and native hooks.
 * DoneFadeLogo runs Initialize, which starts loading localized text and title-image settings over
 * the network and sets up purchases, tracking and social login. Update then runs a small state
 * machine that waits on a deadline and switches to the TitleTop sequence once the logo is
 * finished, a UUID exists and no title-image download is pending. Other handlers clear
 * notifications on pause and quit, forward the Android back key, and route profile requests to the
 * current scene's sequence object.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;

public class AppInit : MonoBehaviour
{
	public const string relVersion = "2.0.20";
	public const string appVersion = "2.020";

	public const string bundleIdentifier = "sg.galnovo.chainchronicleglobal";

	public const string StoreName = "";
	public const string StoreURL = "https://play.google.com/store/apps/details?id=sg.galnovo.chainchronicleglobal";

    public static Texture2D titleImage;

    /// <summary>
    /// Update has no case for WaitInitialize, so nothing happens until Initialize moves the state
    /// to InitServerList. FacebookInit and OnGame also fall through to the default.
    /// </summary>
    enum SeqState
    {
        WaitInitialize,
        InitServerList,
        WaitServerList,
        FacebookInit,
        StartGame,
        OnGame,
    };

    SeqState _state = SeqState.WaitInitialize;

    /// <summary>
    /// _isImageDownload stays true while the title image is pending, which holds Update in
    /// StartGame. _isLocalImage selects the saved file over the server copy.
    /// </summary>
    bool _isLogoFinish = false;
    bool _isImageDownload = false;
    bool _isLocalImage = false;

    public static bool isDebugMode = false;
    public static bool needSoftUpdate = false;

    /// <summary>
    /// Holds a deadline in milliseconds: DateTime ticks are 100 ns, so Ticks / 10000 is
    /// milliseconds.
    /// </summary>
    long _timeout;

    public static string userAgent = "Chronicle";
    public static string logMsg    = string.Empty;
    public static string stackMsg  = string.Empty;
    public static string serverErrorMsg = string.Empty;

	void Awake()
	{
		Application.targetFrameRate = 30;
		Time.timeScale = 1f;

	    // データマネージャー初期化
	    DataManager.CreateInstance();

	    _isLogoFinish     = false;
	    _isImageDownload  = false;

	    CheckRevision();

	    _state = SeqState.WaitInitialize;

	    // Find本体のブレークキーを使えるようにする
	    NativePlugin.InitBreakKey();

		// Calls a method on a static instance of the Android main activity class, so that Java
		// class must exist at runtime.
		AndroidJavaClass unityActivity = new AndroidJavaClass("sg.galnovo.chainchronicleglobal.MainActivity");
		unityActivity.GetStatic<AndroidJavaObject>("instance").Call("initializeRockU");

    }

	void BlacklistKamcordDevices()
	{
	}

	void CheckRevision()
	{
	}

	void OnApplicationQuit()
	{
	    NativePlugin.AvoidIdleTimer(false);
	    NativePlugin.TerminateBreakKey();

		NotificationManager.ClearAllNotifications();
		NotificationManager.ManageNotifications();
	}

	void Start()
	{
		NotificationManager.ClearAllNotifications();
		if (DataManager.arenaInfo != null)
			DataManager.arenaInfo = null;
		MetapsAnalyticsScript.SetLogEnabled(false);
	}

	/// <summary>
	/// Collects, waits for finalizers, then collects again so objects freed by finalizers are
	/// reclaimed before unreferenced assets are unloaded.
	/// </summary>
	public static void CleanupMemory()
	{
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
	}

	void OnApplicationPause( bool pause )
	{
		// Pausing reschedules notifications and trims memory; resuming only clears notifications.
		if (pause)
		{
			NotificationManager.ClearAllNotifications();
			NotificationManager.ManageNotifications();
			CleanupMemory();
		}
		else
		{
			NotificationManager.ClearAllNotifications();
		}
	}

    void Initialize()
    {
		DontDestroyOnLoad(gameObject);

        // ユーザーエージェント作成
		userAgent = "Chronicle/" + relVersion + (NativePlugin.GetSVNResivison() == string.Empty ? string.Empty : " Rev/" + NativePlugin.GetSVNResivison() ) + " (" + SystemInfo.deviceModel + ")";

	    //デフォルト設定では、英語を設定する。
		string current_language = PlayerPrefs.GetString("CUR_LANG", "UNDEFINED");
		// A missing key returns "UNDEFINED", and both that and an empty value default to English.
		if (current_language.Equals("UNDEFINED") || 0 == current_language.Length) {
			PlayerPrefs.SetString("CUR_LANG", Language.ENGLISH.ToString());
		}

		AssetBundleManager managerInstance = AssetBundleManager.Get();
		SoundManager.GetBgmPlayer();
		SoundManager.GetSePlayer();
		StartCoroutine(LoadLocaliseText());
        StartCoroutine(LoadImageConfig());
		gameObject.AddComponent<PurchaseDelegate>();

		PurchasePlugin.Install(gameObject.name);
		PurchaseDelegate.SetParent(DataManager.accessor.gameObject);
	
		// Moving to InitServerList lets the next Update start the server-list wait.
		_state = SeqState.InitServerList;

		FacebookClass.Init();
		EventTracker.Init();
    }

    IEnumerator LoadLocaliseText()
    {
		string Url = "http://cdn.example/V2/dlc/localtextV2.csv";
			WWW www = new WWW(Url);
			yield return www;

			// Hands the finished request to the text loader without checking it for errors here.
			Text.LoadLocalizedTextFromServer (www);
    }

    /// <summary>
    /// Expects a first line "image:1", then "time:&lt;number&gt;". For example, with image:1 and
    /// time:500, a saved ImageTime of 500 and an existing titleImage.jpg, the local file is reused;
    /// a newer timestamp is saved and the image is downloaded again. Any first line other than
    /// image:1 leaves _isImageDownload false, so no image loads.
    /// </summary>
    IEnumerator LoadImageConfig()
    {
		string Url = "http://cdn.example/V2/dlc/imageconfig2.txt";
        WWW www = new WWW(Url);
        yield return www;

	    if (www != null && www.isDone && !www.hasError())
		{
			string [] lines = www.text.Split('\n');

			if (lines[0] != null)
			{
				string[] configs = lines[0].Split(':');
				if (configs.Length > 1 && configs[0] == "image")
				{
					int result;
					if (int.TryParse(configs[1], out result) && result == 1)
					{
						_isImageDownload = true;
					}
				}
			}

			if (_isImageDownload)
			{
				_isLocalImage = false;
				if (lines.Length > 1 && lines[1] != null)
				{
					string[] time = lines[1].Split(':');
					int timestamp;
					if (time.Length > 1 && time[0] == "time" && int.TryParse(time[1], out timestamp))
					{
						// The local copy is reused only when both the saved timestamp and the file
						// exist; otherwise the new timestamp is stored.
						if (PlayerPrefs.HasKey("ImageTime") && System.IO.File.Exists(Application.persistentDataPath + "/titleImage.jpg")) {
							int localtime = PlayerPrefs.GetInt("ImageTime");
							if( timestamp <= localtime)
							{
								_isLocalImage = true;
							}
							else
							{
								PlayerPrefs.SetInt("ImageTime", timestamp);
							}
						}
						else
						{
							PlayerPrefs.SetInt("ImageTime", timestamp);	
						}
					}
				}

				StartCoroutine(LoadTitleImage());
			}	
		}
	}

    IEnumerator LoadTitleImage()
    {
		string imageLoc = Application.persistentDataPath + "/titleImage.jpg";
		string Url = "http://cdn.example/V2/dlc/titleImage.jpg";
		// Reads from the persistent file when _isLocalImage is set; otherwise it fetches from the
		// server and writes the download back as JPEG for the next launch.
		if(_isLocalImage)
		{
			Url = "file:///" + imageLoc;
		}

        WWW www = new WWW(Url);
		yield return www;

		if (www != null && www.isDone && !www.hasError())
		{
			// LoadImageIntoTexture resizes this 1x1 texture to the image's size.
			titleImage = new Texture2D(1, 1, TextureFormat.RGB24, false);
            www.LoadImageIntoTexture(titleImage);
			if (!_isLocalImage)
			{
				System.IO.File.WriteAllBytes(imageLoc, titleImage.EncodeToJPG());
			}
		}	
        // Cleared even when the request fails, so a failed download does not block StartGame.
        _isImageDownload = false;
    }


    void Update()
    {
		switch (_state) {
		case SeqState.InitServerList:
			_timeout = DateTime.Now.Ticks / 10000 + 30000;
			_state = SeqState.WaitServerList;

			// This is the deadline that takes effect, about 2000 ms from now, unless OnServerList
			// (60 s) or ChangeServerList (500 ms) resets it.
			_timeout = DateTime.Now.Ticks / 10000 + 2000;
			Utility.CheckURL();
			DataManager.accessor.provider.APIVer = 2;
			
			break;

		case SeqState.WaitServerList:
                if( _timeout < (DateTime.Now.Ticks/10000) )
				{
					_state = SeqState.StartGame;
				}
			break;

		case SeqState.StartGame:
			// Checked every frame until all three conditions hold, so a slow image download delays
			// the title screen.
			if (_isLogoFinish && DataManager.IsEnableUUID() && !_isImageDownload)
			{
                SequenceManager.ChangeSequence("TitleTop", TransitionType.Fade);
                _state = SeqState.OnGame;
            }
			break;

        default:
			break;
        }
    }

    void LateUpdate()
    {
        // The back flag is cleared each frame before Escape is checked, so a press stays visible
        // to other code only until the next LateUpdate.
        SequenceManager.SetAndroidBack(false);
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            OnAndroidKeyDown(string.Empty);
        }
    }

    void OnDestroy()
    {
    }

    void OnServerList()
    {
    	_timeout = DateTime.Now.Ticks / 10000 + 60000;
    }

    void ChangeServerList()
    {
        _timeout = DateTime.Now.Ticks / 10000 + 500;
    }

    void OnEnable()
    {
		Sentry.Start(this);
		System.AppDomain.CurrentDomain.UnhandledException += Sentry.MyHandler;
    }

    void OnDisable()
    {
        Application.RegisterLogCallback(null);
    }

    public void DoneFadeLogo()
    {
        Initialize();
    }
    
	public void SetFinishLogo()
	{
		_isLogoFinish = true;
	}

    public void OnAndroidKeyDown(string param)
    {
		// The back key is ignored during the tutorial.
		if (!SequenceManager.IsTutorial())
		{
			SequenceManager.SetAndroidBack(true);

		}
    }

    public void FelloplayConnect()
    {
        FelloplayWrapper.Connect();
    }

    public void SendMessageToObject(string name, string method, string msg)
    {
        // Does nothing when no object has that name; Unity's SendMessage logs an error if no
        // component on the object has the method.
        GameObject obj = GameObject.Find(name);
        if (obj  != null)
        {
            obj.SendMessage(method, msg);
        }
    }

    public void OnShowProfile(string id)
    {
        string sceneName = Application.loadedLevelName;
		// On the title or atlas scene, during the tutorial, or before the wrapper is initialized,
		// the friend id is stored instead. Otherwise it goes to the sequence object named after
		// the scene; Friend uses its own method name, and unlisted scenes drop the request.
		if(sceneName == "TitleTop" ||
			sceneName == "AtlasReplacer" ||
			TutorialManager.IsTutorial() ||
			!FelloplayWrapper.IsInitialized())
        {
            FelloplayWrapper.SetRequestedFriendID(id);
        }
        else
        {
            switch (sceneName)
            {
            case "Map":
                SendMessageToObject("SeqMap", "DisplayUserProfile", id);
                break;
            case "Compose":
                SendMessageToObject("SeqCompose", "DisplayUserProfile", id);
                break;
            case "Party":
                SendMessageToObject("SeqParty", "DisplayUserProfile", id);
                break;
            case "Friend":
                SendMessageToObject("SeqFriend", "OnFelloplayFriend", id);
                break;
            case "Shop":
                SendMessageToObject("SeqShop", "DisplayUserProfile", id);
                break;
			case "Lottery":
				SendMessageToObject("SeqLottery", "DisplayUserProfile", id);
				break;
			case "Present":
				SendMessageToObject("SeqPresent", "DisplayUserProfile", id );
				break;
			case "Event":
				SendMessageToObject("SeqEvent", "DisplayUserProfile", id );
				break;
			case "Reward":
				SendMessageToObject("SeqReward", "DisplayUserProfile", id );
				break;
			case "Option":
				SendMessageToObject("SeqOption", "DisplayUserProfile", id );
				break;
			case "GauntletEntry":
				SendMessageToObject("SeqGauntletEntry", "DisplayUserProfile", id );
				break;
			case "ComposeResult":
				SendMessageToObject("SeqComposeResult", "DisplayUserProfile", id );
				break;
			}
        }
    }

}
