/*
 * Runs the title screen as a per-frame state machine: Update switches on _mode, while button
 * handlers, dialog callbacks and server-response callbacks move the sequence on by writing _mode.
 * A run goes through the title animation and the entry screen. A touch then leads to the
 * agreement, account transfer or Facebook dialogs, and from there to login. After a successful
 * login the code binds Facebook if asked, downloads data through SettingFiles, refreshes user data
 * and waits for the asset bundle queue to empty before changing to a tutorial sequence or the map.
 * Flags such as _isContinue, _bindFB, _attemptBind, _showFBMessage and _checkTransAccount are
 * shared between handlers and Update, and they pick the branches. At start, cached files are wiped
 * whenever a stored hash of the app version no longer matches.
 */
using global::System;
using global::UnityEngine;
using global::System.IO;

/// <summary>
/// Panels created here receive this gameObject through Initialize, and some are also given a method
/// name in _funcToCall, so the public methods below are entry points for those panels.
/// </summary>
public class SeqTitle : MonoBehaviour
{
	public GameObject _nullTouchScreen;
	public GameObject _nullDebugButtons;
	public GameObject _btnTransfer;

	public GameObject _btnFBLogin;
	public GameObject _btnNewgame;
	public GameObject _btnContact;
	public GameObject _parent;
	[SerializeField]
	private GameObject _btnAccount;
	public GameObject _btnWebTest;
	public GameObject _progressBar;
	public UISlider _progressSlider;
	public UILabel _waitMessage;
	public UILabel _txtVersion;
	public UILabel _txtUUID;
	public UILabel _txtFriendID;
	public GameObject _nullDialog;
	public GameObject _loadMessageObject;
	/// <summary>
	/// Set by CloseFBWarning2 when the user accepts Facebook. At LoginOK it makes the account be
	/// bound to Facebook. A Facebook rejection or a bind conflict clears it.
	/// </summary>
	public bool _attemptBind;
	/// <summary>
	/// Set by OnClickFacebook. RemoveDialog and CloseAgreementMessage read it to send the flow
	/// through Facebook, and ShowFacebookLoginPopup clears it every time it runs.
	/// </summary>
	public bool _showFBMessage;
	/// <summary>
	/// Only gates analytics events. CloseAgreementMessage sets it on the non-Facebook first-login
	/// path, and the Facebook and transfer buttons clear it.
	/// </summary>
	private bool _isNewUser;
	/// <summary>
	/// Passed to startLogin and bindAccountToFacebook. It is set when Facebook is already logged in
	/// with no SID stored, by CloseLoginMessage, and by ConfirmAbandonLocalAccount.
	/// </summary>
	private bool _bindFB;
	[SerializeField]
	private UISprite _touchSprite;			// タイトル「スタートするには...」の差し替え
	[SerializeField]
	private UISprite _touchSpriteHighlight;	// タイトル「スタートするには...」の差し替え
	[SerializeField]
	private float[] _pirikaAnimValues;
	[SerializeField]
	private Animation _titleAnim;
	[SerializeField]
	private UITexture _backgroundImage;
	/// <summary>
	/// Update handles only some values. CheckStorageWait, CheckLoginMethod, OnTransAccount,
	/// CheckFacebook, BindWait, BindWarning, WaitUserData and Terminate have no case, and
	/// QueryRetry's case is empty, so these act as idle states that last until a callback writes
	/// _mode.
	/// </summary>
	private enum TitleSeq
	{
		TitleAnimWait = 0,
		CheckStorage,		// 容量不足の確認
		CheckStorageWait,
		StartEntry,
		WaitEntry,
		RemoveDialog,
		CheckLoginMethod,
		CheckTransAccount,
		OnTransAccount,
		CheckFacebook,
		WaitFacebook,
	    FreshLogin,
		LoginRequest,
		WaitResponse,
		QueryRetry,
		WaitUserData,
		BindWait,
		BindWarning,
		LoginOK,
		DataDownload,
		DataDownloadWait,
		DataDownloadOK,
		CheckReward,
		CheckRewardWait,
		CommonDownload,
		WaitCommonDownload,
		StartGame,
		Terminate,
	}
	private int _currFrame;
	private float _animElapsedTime;

	/// <summary>
	/// Set once the user continues from the entry screen (touch, new game or transfer). It is
	/// passed negated to SettingFiles, and at DataDownloadOK it decides whether all user data is
	/// fetched again.
	/// </summary>
	private bool _isContinue;
	/// <summary>
	/// Set by the transfer button. RemoveDialog and CloseAgreementMessage then open the transfer
	/// panel instead of logging in.
	/// </summary>
	private bool _checkTransAccount;
	/// <summary>
	/// Set when the transfer panel closes with startGame. After user data arrives, local prefs are
	/// reset and option flags are copied from the server into prefs.
	/// </summary>
	private bool _isTransAccount;
	/// <summary>
	/// Stays Max unless a tutorial is in progress, so StartGame's comparison against TutorialShop
	/// sends non-tutorial players to Map.
	/// </summary>
	TutorialManager.TutorialStep _tutorialStep;
	SettingFiles _settings;

	// 画面遷移直後に画面遷移しないように、フラグを追加。
	private bool _enableNextSequence;

	/// <summary>
	/// Read every frame by Update and written by Update, the button handlers and the asynchronous
	/// callbacks.
	/// </summary>
	TitleSeq _mode;

	// アカウント引き継ぎ
	private PanelTransAccount _panelTransAcnt = null;

	// 利用規約ダイアログ
	private PanelAgreement _panelAgreement = null;

	// ログイン方法選択ダイアログ
	private PanelLoginMethod _panelLoginMethod = null;

	// Facebookログイン確認ダイアログ
	private PanelFacebook _panelFacebook = null;

	/// <summary>
	/// Created on the first account tap and reused after that.
	/// </summary>
	private PanelExistingUser _panelExistingUser = null;

	private PanelCommonDialog _panelPurchaseInfo = null;

	// 新規起動ダイアログ
	private PanelCommonDialog _newGameDialog = null;

	// 外部リンクダイアログ
	private PanelWebDialog _webDialog = null;

	// 容量不足の確認用定数
	readonly int NeedStorageSize = 200;    // 200MB

	void Start()
	{
		DataManager.pvpInfo			= null;
		Utility.CheckURL();
		// Asked only on HD-capable devices with Japanese text and no stored "HD" pref (GetInt
		// falls back to -1). Either answer stores 1 or 0, so the prompt is never shown again.
		if (Utility.CheckForHD() && PlayerPrefs.GetInt("HD", -1) == -1 && Text.Language == Language.JAPANESE)
		{
			GameObject dialog = NGUITools.AddChild(_parent, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			dialog.transform.localPosition = new Vector3(0, 0, -200);
			PanelCommonDialog _cmDialog = dialog.GetComponent<PanelCommonDialog>();	// ダイアログの表示

			// The callback only stores the choice and closes the dialog. The title sequence below
			// goes on while the dialog is open.
			_cmDialog.SetCommonDialog
			(
				(bool result) =>
				{
					if(result)
					{
						PlayerPrefs.SetInt("HD", 1);
						_cmDialog.Dismiss(true);
					}
					else
					{
						PlayerPrefs.SetInt("HD", 0);
						// キャンセル音
						SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
						_cmDialog.Dismiss(true);
					}
				},
				PanelCommonDialog.TitleType.CommonBase,
				Text.Get("HD_Download_Warning_Title"),	// 警告
				Text.Get("HD_Download_Warning_Body"),
				true,
				true
			);
		}

		_nullTouchScreen.SetActive(true);
		_nullDebugButtons.SetActive(false);
		_btnTransfer.SetActive(false);
		_btnWebTest.SetActive(false);

		_waitMessage.gameObject.SetActive(false);
		_titleAnim.Play();							// アニメを再生
		_mode = TitleSeq.TitleAnimWait;				// アニメ再生待ちへ
		_waitMessage.text = string.Empty;
		_waitMessage.gameObject.SetActive(false);

		// 違う言語の場合
		if( Text.Language == Language.FRENCH ) {
			_touchSprite.spriteName			= "main_gui_ButtonLabel_02";
			_touchSpriteHighlight.spriteName= "main_gui_ButtonLabel_02eff";
		} else {
			_touchSprite.spriteName			= "main_gui_ButtonLabel_01";
			_touchSpriteHighlight.spriteName= "main_gui_ButtonLabel_01eff";
		}

		// タイトル画像の差し替え
		if(AppInit.titleImage != null)
		{
			_backgroundImage.mainTexture	= AppInit.titleImage;
		}

		// The same literal is the message hashed in CheckVersion.
		_txtVersion.text = "ver 2.0.20";

		// アプリバージョンチェック
		CheckVersion();

		SoundManager.SetSavedVolume();

		SoundManager.GetBgmPlayer().Play("BGM_TITLE");

		_tutorialStep = TutorialManager.TutorialStep.Max;

		_isContinue = false;
		_checkTransAccount = false;
		_isTransAccount = false;

		// 画面遷移直後に画面遷移しないように、フラグを追加。
		_enableNextSequence = false;

		_panelTransAcnt = null;

		_btnNewgame.SetActive(false);

		DataManager.session.setSID("INVALID");

		// フェイスブックの状態確認
		FacebookClass.CheckPermissions((bool result) => GameCenterManager.MakeAlive());

		// 起動時にデイリーログインを更新する
		if(DataManager.dailylogin != null)
		{
			DataManager.dailylogin.SetLastCheckedTime(0);
			DataManager.dailylogin.available_bonus = null;
		}

		// 連絡先
		if(!PlayerPrefs.HasKey("FriendID"))
		{
			_btnContact.SetActive(false);
			_txtFriendID.gameObject.SetActive(false);
		} else {
			// int.Parse throws if the stored FriendID is not an integer. The "#,##0" format groups
			// thousands, so 1234567 shows as "ID: 1,234,567" under a culture that uses commas.
			int friendId = int.Parse(PlayerPrefs.GetString("FriendID"));
			string idStr = friendId.ToString("#,##0");

			_txtFriendID.text = "ID: " + idStr;
			_btnContact.SetActive(true);
		}

		_attemptBind = false;
	}

	// アプリバージョンチェック
	private void CheckVersion()
	{
		// The hash is an HMAC-SHA1 built from a device-model string and the version string and
		// stored under AppVer. When it is missing or differs, cached files are deleted and the new
		// hash is saved, so the wipe happens once per version change on a device.
		bool isBundleClear = false;
		string checkKey = "AppVer";

		// When there is no device model, a fixed string takes its place, so the hash still gets
		// computed.
		string oldHmac = (SystemInfo.deviceModel != null)?"CC" + SystemInfo.deviceModel + "VC":"CC___VC";
		string hmac = NativePlugin.HMACSHA1(oldHmac, "2.0.20");

		if(!PlayerPrefs.HasKey(checkKey))
		{
			// データにバージョンがない場合
			isBundleClear = true;
		}
		else
		{
			// データにバージョンがある場合
			string clientHash  = PlayerPrefs.GetString(checkKey);
			if(clientHash != hmac){
				// バージョンが異なる場合
				isBundleClear = true;
			}
		}

		// バージョンに変更がある場合
		if(isBundleClear)
		{
			// Each pass queries the folder again, so files already removed by a broader pattern
			// are not listed twice. The last pass, "*.dat*", also catches plain .dat files.
			string[] files = Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.data2*");
			foreach(string str in files){
				File.Delete(str);
			}

			files = Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.data*");
			foreach(string str in files){
				File.Delete(str);
			}

			files = Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.bin*");
			foreach(string str in files){
				File.Delete(str);
			}

			files = Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.dat*");
			foreach(string str in files){
				File.Delete(str);
			}

			// バージョンを保存する
			PlayerPrefs.SetString(checkKey, hmac);
			PlayerPrefs.Save();
		}
	}

	// 各動作前にお決まりで連続性を保証したいtypeを初期化する
	private void InitStaticVariables()
	{
		// Called once from StartGame, right after the next sequence has been requested. Map static
		// values are kept while a tutorial is running.
		if ( !SequenceManager.IsTutorial() )
			SeqMap.ClearMapStaticValues();
		SeqReward.ClearNewCardList();
		SeqPresent.ClearPresentCounts();
		SeqOption.ClearStaticValues();
		SeqCompose.ClearComposeData();
		PartyManager.InitSortType();
	}

	// 開始直後に、バージョンアップ以降の設定項目をセットする
	private void CheckVersionUpSettings()
	{
		// 設定が存在してない場合、true を入れる
		if(!PlayerPrefs.HasKey("PushRecover"))
		{
			// Runs only when the PushRecover pref is missing. It turns full-recover notification
			// on, both locally and on the server (the server's reply is ignored), and deletes .dat
			// files, logging each failed delete and going on. The transfer branch after this call
			// may overwrite PushRecover with the server value.
			PlayerPrefs.SetInt("PushRecover", 1);
			DataManager.user.player.SetOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER, true);
			DataManager.accessor.updateOptionFlag( (DP_RESULT res) => {});

			// .datを削除する
			string[] files = Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.dat");
			foreach(string str in files){
				try{
					File.Delete(str);
				}catch(Exception e){
					DebugUtils.LogError ("FileDelete Failed:" + str + "(" + e.ToString() + ")");
				}
			}
		}
	}
	
	/**
	 * Update
	 */
	void Update()
	{
		string waitAnimationMessage=string.Empty;
		long tick=0;
		switch(_mode)
		{
		// Touches and button taps during the animation jump the clip forward and advance _mode
		// themselves, so this case only handles an animation that ends on its own.
		case TitleSeq.TitleAnimWait:
			if (!_titleAnim.isPlaying)
			{
				_mode = TitleSeq.CheckStorage;
			}
			break;

		case TitleSeq.CheckStorage :
			// 容量不足の確認は行わない。
			_mode = TitleSeq.StartEntry;
			break;

		case TitleSeq.StartEntry:
			if( PlayerPrefs.HasKey("ReadAgreement") == true ) {
				if( FacebookClass.IsLoggedIn() == false )
				{
					_btnFBLogin.SetActive(true);
				}
				else
				{
					_btnFBLogin.SetActive(false);

					// Facebook is already logged in but no SID exists, so the first login is asked
					// to bind the new account to Facebook.
					if (!PlayerPrefs.HasKey("SID"))
					{
						// 初回がFacebookの場合
						_bindFB = true;
					}
				}
			} else {
				_btnFBLogin.SetActive(true);
			}

			// The sequence comes back here after cancelled dialogs, failed logins and rejected
			// Facebook logins, so the entry buttons and the per-attempt flags are reset every
			// time.
			_nullTouchScreen.SetActive(true);
			_btnNewgame.SetActive(false);
			_btnTransfer.SetActive(false);
			_btnFBLogin.SetActive(false);

			_btnAccount.SetActive(true);

			_waitMessage.gameObject.SetActive(false);
			_isContinue = false;
			_checkTransAccount = false;
			_isTransAccount = false;

			// 画面遷移直後に画面遷移しないように、フラグを追加。
			_enableNextSequence = true;

			// WaitEntry does nothing until a touch or button handler writes _mode.
			_mode = TitleSeq.WaitEntry;

			// 連絡先
			if(!PlayerPrefs.HasKey("FriendID"))
			{
				_btnContact.SetActive(false);
				_txtFriendID.gameObject.SetActive(false);
			} else {
				int friendId = int.Parse(PlayerPrefs.GetString("FriendID"));
				string idStr = friendId.ToString("#,##0");

				_txtFriendID.text = "ID: " + idStr;
				_btnContact.SetActive(true);
			}
			break;
			
		case TitleSeq.WaitEntry:
			// アンドロイドバックキー割り当て
			if (SequenceManager.IsAndroidBack() && SequenceManager.GetBlockFlag() == false)
			{
				// The native alert replies through QuitCallback on this object, identified by
				// gameObject.name.
				NativePlugin.ShowAlert2(Text.Get("SeqShop_1116"), Text.Get("SeqTitle_1131"), Text.Get("PanelBattleGUI_345"), Text.Get("PanelBattleGUI_346"), gameObject.name, "QuitCallback");
			}

			if(FacebookClass.IsLoggedIn() == true)
			{
				_btnFBLogin.SetActive( false );
			}
			break;
		case TitleSeq.RemoveDialog:
			_nullTouchScreen.SetActive(false);
			_nullDebugButtons.SetActive(false);
			_btnTransfer.SetActive(false);
			_btnFBLogin.SetActive(false);
			_btnNewgame.SetActive(false);
			_btnContact.SetActive(false);
			_btnAccount.SetActive(false);

			// The checks run in order, so the agreement always comes before transfer or Facebook.
			// Transfer goes to CheckTransAccount, a Facebook tap opens the Facebook popup, and
			// otherwise the user goes straight to login.
			if( PlayerPrefs.HasKey("ReadAgreement") == false ) {
				// 2重ダイアログ抑制
				_enableNextSequence = false;
				if(_panelAgreement == null)
				{
					// ページの生成
					GameObject page = (GameObject)NGUITools.AddChild(_nullDialog, Resources.Load("2D/Prefab/Common/Panel_Agreement") as GameObject);
					_panelAgreement = page.GetComponent<PanelAgreement>();
				}
				_panelAgreement.Initialize(gameObject);
				// CheckLoginMethod has no case, so the sequence idles until CloseAgreementMessage.
				// That method tests for this mode to tell this first-time path apart from the
				// ShowFacebookLoginPopup path.
				_mode = TitleSeq.CheckLoginMethod;

			} else if( _checkTransAccount == true ) {
				// 2重ダイアログ抑制
				_enableNextSequence = false;
				_mode = TitleSeq.CheckTransAccount;
			} else if( _showFBMessage == true ) {
				ShowFacebookLoginPopup();
			} else {
				_mode =  TitleSeq.LoginRequest;
			}
			break;
		case TitleSeq.WaitFacebook:
			// Polls the Facebook login status each frame. A rejection clears the agreement, so the
			// next touch shows the agreement again; any other finished result goes on to login.
			if (FacebookClass.getLoginStatus() != FacebookClass.FBLoginResult.Processing)
			{	// フェースブックでの接続が完了している
				if( FacebookClass.getLoginStatus() == FacebookClass.FBLoginResult.Rejected)
				{
					_attemptBind = false;

					// Facebookへのアクセスを拒否された
					PlayerPrefs.SetInt("AcceptFacebook", 0);

					// Facebookログイン選択状況の削除
					PlayerPrefs.DeleteKey("ReadAgreement");

					_mode = TitleSeq.StartEntry;
				} else {
					PlayerPrefs.SetInt("AcceptFacebook", 1);
					// ログインに流す
					_mode = TitleSeq.LoginRequest;
				}
			}
			break;

		case TitleSeq.CheckTransAccount:
			// 2重ダイアログ抑制
			_enableNextSequence = false;
			// The panel is created once and reused. OnTransAccount has no case, so the sequence
			// waits for CloseTransAccountPanel.
			if(_panelTransAcnt == null)
			{
				// ページの生成
				GameObject page = (GameObject)NGUITools.AddChild(_nullDialog, Resources.Load("2D/Prefab/Common/Panel_TransAccount") as GameObject);
				_panelTransAcnt = page.GetComponent<PanelTransAccount>();
			}
			_panelTransAcnt.Initialize(gameObject);
			_mode = TitleSeq.OnTransAccount;
			break;

		case TitleSeq.LoginRequest:
			_waitMessage.gameObject.SetActive(true);
			SequenceManager.ShowProgressIcon(true);
			_mode = TitleSeq.WaitResponse;
			// With a stored SID, the login is reported to OnLoginResult. Without one, FreshLogin
			// gets a session through OnSIDResult, which sets LoginRequest again so a second pass
			// logs in.
			if(!PlayerPrefs.HasKey("SID"))
			{
				_mode = TitleSeq.FreshLogin;
			} else {
				DataManager.accessor.startLogin(OnLoginResult, false, _bindFB);
			}
			break;
		case TitleSeq.FreshLogin:
			if(_isNewUser){
				EventTracker.TrackEvent("Pre Tutorial", "Login Begin", 1);
			}
			DataManager.accessor.startLogin(OnSIDResult, false, _bindFB);
			_mode = TitleSeq.WaitResponse;
			break;
		case TitleSeq.WaitResponse:
			waitAnimationMessage = Text.Get("SeqTitle_1132");	// 通信中
			// A tick is 100 ns, so dividing by 1,000,000 gives 0.1 s steps. Values 0, 1 and 2 give
			// ".  ", ".. " and "...", so the cycle repeats every 0.3 s.
			tick = (DateTime.Now.Ticks / 1000000)%3;

			for(int i=0; i<3; ++i){
				if(i <= tick){
					waitAnimationMessage += ".";
				}else{
					waitAnimationMessage += " ";
				}
			}

			_waitMessage.text = waitAnimationMessage;
			break;
		// Idles until the error window's callback sends the sequence back to StartEntry.
		case TitleSeq.QueryRetry:
			break;

		case TitleSeq.LoginOK:	// 戻り時に遷移される。
			if(_attemptBind)
			{
				// BindWait has no case. The callback decides the next mode: a Facebook ID already
				// bound opens a warning panel that calls ConfirmAbandonLocalAccount, and any other
				// result goes to DataDownload.
				DataManager.accessor.bindAccountToFacebook(
				    (DP_RESULT res) =>
				    	{
				    		if(res == DP_RESULT.ERR_FBID_ALREADY_BINDED)
							{
								GameObject page = (GameObject)NGUITools.AddChild(_nullDialog, (Resources.Load("2D/Prefab/Common/Panel_Facebook") as GameObject));
								_panelFacebook = page.GetComponent<PanelFacebook>();
								_panelFacebook._descLabel.text = Text.Get ("Facebook_BindWarning_Title");
								_panelFacebook.HideFBIcon(true);

								_panelFacebook._funcToCall = "ConfirmAbandonLocalAccount";
								_panelFacebook.Initialize(gameObject);
								_attemptBind = false;
								
								SequenceManager.ShowProgressIcon(false);
								_mode = TitleSeq.BindWarning;
							}
							else
							{
								_mode = TitleSeq.DataDownload;
							}
				    	}
				 , _bindFB);
				_mode = TitleSeq.BindWait;
			}
			else {
				_mode = TitleSeq.DataDownload;
			}
			break;

		case TitleSeq.DataDownload:
			if(_isNewUser)
			{
				EventTracker.TrackEvent("Pre Tutorial", "Download Bar Start", 1);
			}

			_waitMessage.gameObject.SetActive(false);
			_progressBar.SetActive(true);
			_progressSlider.sliderValue = 0;
			_mode = TitleSeq.DataDownloadWait;
			// Idle-timer avoidance stays on for the whole download and is turned off in
			// DataDownloadOK.
			_settings = new SettingFiles(!_isContinue);
			NativePlugin.AvoidIdleTimer(true);
			break;
		case TitleSeq.DataDownloadWait:
			// Float division gives the fraction done, so step 3 of 12 gives 0.25. If stepMax is 0,
			// the result is NaN or infinity instead of an exception.
			_progressSlider.sliderValue = (float)_settings.stepNow / (float)_settings.stepMax;
			if(_settings.Update() == SettingFiles.State.Done)
			{
				_mode = TitleSeq.DataDownloadOK;

				_progressBar.gameObject.SetActive(false);
			}
			break;
		case TitleSeq.DataDownloadOK:
			DataManager.ClearProgress();
			NativePlugin.AvoidIdleTimer(false);
			// When continuing, all user data is fetched again, and WaitUserData idles until the
			// callback picks CheckReward. Otherwise the sequence goes straight to CheckReward.
			if(_isContinue)
			{
				_mode = TitleSeq.WaitUserData;
				DataManager.accessor.updateAllData ((DP_RESULT result) =>
			    {
					// Unity's overloaded == makes a destroyed component compare equal to null, so
					// this stops a late callback from touching a scene that is already gone.
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null)
						return ;
					
					// アチーブメントの初期化
					AchievementManager.Init();

					CheckVersionUpSettings();

					if(_isTransAccount)
					{
						// Transferred accounts drop local map scroll positions and sort settings,
						// then take their notification and effect flags from the server.
						ClearPlayerPref();

						// サーバーに保存してた設定を引っ張り込む
						PlayerPrefs.SetInt ("PushEnable", DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.USE_PUSH_NOTIFY) ?  1:0);
						PlayerPrefs.SetInt ("PushRaid",   DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.NOTIFY_RAID_RESCUE) ?  1:0);
						PlayerPrefs.SetInt ("PushRecover",DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER) ?  1:0);

						PlayerPrefs.SetInt ("OnEffect",  DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_EFFECT) ? 1:0);
						PlayerPrefs.SetInt ("OnKamcord", DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_KAMCORD) ?  1:0);
					}

					if(SequenceManager.IsTutorial())
					{
						// The stored tutorial progress becomes the step that StartGame uses to
						// pick the sequence.
						_tutorialStep = (TutorialManager.TutorialStep)DataManager.user.player.tutorial;
						TutorialManager.StartTutorial(false);
						_mode = TitleSeq.CheckReward;	// チュートリアル中は勲章の確認はおこなわない
					}
					else{
						if(GameCenterManager.Instance.IsUserAuthenticated())
						{
							AchievementManager.Sync();
							_mode = TitleSeq.CheckReward;
						}
						else
						{
							// A failed authentication only increases the refused count. Both
							// outcomes go on to CheckReward.
							GameCenterManager.Instance.AuthenticateWithCheck((bool success) =>
							{
								if(!success){
									// 起動時の認証の失敗時はスキップ数をインクリメント
									GameCenterManager.Instance.UpdateRefusedCount();
								} else {
									AchievementManager.Sync();
								}
								_mode = TitleSeq.CheckReward;
							});
						}
					}

				});
			}
			else
			{
				_mode = TitleSeq.CheckReward;	// 初回起動時は勲章の確認はおこなわない
			}
			break;
		// CheckReward and CommonDownload only pass the sequence along, one frame each.
		case TitleSeq.CheckReward:
			_mode = TitleSeq.CommonDownload;
			break;
		case TitleSeq.CommonDownload:
			_mode = TitleSeq.WaitCommonDownload;
			break;
		case TitleSeq.WaitCommonDownload:
			// Waits until the asset bundle manager has no pending load requests.
			if(AssetBundleManager.Get().GetLoadRequestNum() <= 0)
			{
				// シェーダをまとめてロードする
				Shader.WarmupAllShaders();

				_mode = TitleSeq.StartGame;

				// The TransferID stored on success is later added to the contact URL in
				// OnClickContactUs.
				DataManager.accessor.getTransAccount ((DP_RESULT res) =>
				{
					if(res == DP_RESULT.SUCCESS)
					{
						PlayerPrefs.SetString ("TransferID", DataManager.user.account.account);
					}
				});

				if(_isNewUser)
				{
					EventTracker.TrackEvent("Pre Tutorial", "Download Bar End", 1);
				}
			}
			break;
		case TitleSeq.StartGame:
			SoundManager.GetBgmPlayer().FadeOut(0.5f);

			SequenceManager.ShowProgressIcon(false);
			// tutorial中の次シーケンス移行をここで判断する
			if(_tutorialStep < TutorialManager.TutorialStep.TutorialShop)	// - tutorial
			{
				// tutorial_quest
				if(_tutorialStep == TutorialManager.TutorialStep.TutorialQuest_1 || _tutorialStep == TutorialManager.TutorialStep.TutorialQuest_2) {
					StartTutorialQuest();
				}
				else {
					string seqName = TutorialManager.GetTutorialSeqName( _tutorialStep );
					TransitionType transition = TransitionType.Fade;

					// The Begin step also clears local prefs. Begin, UserNameEntry and IntroEnd
					// use FadeWait, and other tutorial steps use Fade.
					if(_tutorialStep == TutorialManager.TutorialStep.Begin) {
						ClearPlayerPref();
						transition = TransitionType.FadeWait;
					}
					else if(_tutorialStep == TutorialManager.TutorialStep.UserNameEntry || _tutorialStep == TutorialManager.TutorialStep.IntroEnd)
					{
						transition = TransitionType.FadeWait;
					}
					SequenceManager.ChangeAtlasSequence(seqName, transition);
				}
			}else{
				setFelloplayData();
				SequenceManager.ChangeAtlasSequence("Map", TransitionType.FadeWait);
			}
			// Terminate has no case, so the transition is requested only once.
			_mode = TitleSeq.Terminate;
			InitStaticVariables();

			break;
		default:
			break;
		}
	}

	// フェロプレ用情報登録
	public void setFelloplayData(){
		// Returns early when no player is loaded. The icon comes from the first card of the
		// current formation, formatted as five digits with leading zeros, so index 42 becomes
		// 00042.
		if(DataManager.user.player == null){
			return;
		}
		int formIdx = DataManager.user.player.nowFormIdx;
		long cardId = DataManager.user.player.GetParty(formIdx)[0];
		int cardIdx = DataManager.user.player.GetCardIDByIndex(cardId);
		string userIcon = string.Format("http://cdn.example/dlc/CharaIcon/cha_2d_icon_{0:D5}.png", cardIdx);

		FelloplayWrapper.Initialize(userIcon,
		                            DataManager.user.player.name,
		                            DataManager.user.player.open_id,
		                            DataManager.session.uid.ToString()
		                            );
	}
	// ログイン選択ページ
	public void CloseLoginMessage(bool useFacebookLogin)
	{
		// The login-method panel calls this by name. LoginFacebook moves to WaitFacebook, and
		// declining goes to plain login.
		if(useFacebookLogin)
		{
			LoginFacebook();
			_bindFB = true;

			// page の削除
			if(_panelFacebook != null)
			{
				GameObject deldialog = _panelFacebook.gameObject;
				Destroy(deldialog);
			}
		}
		else
		{
			// ログインに流す
			_mode = TitleSeq.LoginRequest;
		}
	}

	// 利用規約に戻ってもらう
	public void ReturnToAgreementDialog()
	{
		// 利用規約削除
		PlayerPrefs.DeleteKey("ReadAgreement");
		// The existing comment's point holds because RemoveDialog finds no ReadAgreement and
		// reopens the agreement panel.
		_mode = TitleSeq.RemoveDialog;	// この中で、もう一回CheckLoginMethod に行く
	
		// page の削除
		if(_panelFacebook != null)
		{
			GameObject deldialog = _panelFacebook.gameObject;
			Destroy(deldialog);
		}
	}

	// Facebook ログイン選択ページ
	public void CloseFacebookMessage(bool accept)
	{
		// Accepting reuses the same panel with a second prompt that answers through
		// CloseFBWarning2. Declining clears the agreement and destroys the panel. The field is not
		// cleared, but a destroyed object compares as null, so a later popup creates a new panel.
		if(accept)
		{
			_panelFacebook._descLabel.text = Text.Get ("Facebook_Login_Prompt2");
			_panelFacebook._funcToCall = "CloseFBWarning2";
			_panelFacebook.Initialize(gameObject);
		}
		else
		{
			// 利用規約削除
			PlayerPrefs.DeleteKey("ReadAgreement");

			_mode = TitleSeq.StartEntry;

			// page の削除
			if(_panelFacebook != null)
			{
				GameObject deldialog = _panelFacebook.gameObject;
				Destroy(deldialog);
			}
		}
	}

	// Facebook ログイン選択ページ
	public void ConfirmFBLogin(bool accept)
	{
		if(accept)
		{
			_nullTouchScreen.SetActive(false);
			_nullDebugButtons.SetActive(false);
			_btnTransfer.SetActive(false);
			_btnFBLogin.SetActive(false);
			_btnNewgame.SetActive(false);
			_btnContact.SetActive(false);

			// Facebook
			PlayerPrefs.SetInt("AcceptFacebook", 1);
			// LoginFacebook, called next, replaces this mode with WaitFacebook straight away.
			_mode = TitleSeq.CheckLoginMethod;
			LoginFacebook();
			// page の削除
			if(_panelFacebook != null)
			{
				GameObject deldialog = _panelFacebook.gameObject;
				Destroy(deldialog);
			}
		}
		else
		{
			// Facebook
			PlayerPrefs.SetInt("AcceptFacebook", 0);
			_mode = TitleSeq.StartEntry;

			// page の削除
			if(_panelFacebook != null)
			{
				GameObject deldialog = _panelFacebook.gameObject;
				Destroy(deldialog);
			}
		}
	}

	// 設定中止に確認
	public void CloseFBWarning2(bool accept)
	{
		// Accepting also sets _attemptBind, so the LoginOK step binds the account. The panel is
		// destroyed on both answers.
		if(accept)
		{
			LoginFacebook();
			_attemptBind = true;
			PlayerPrefs.SetInt("AcceptFacebook", 1);
		}
		else
		{
			PlayerPrefs.SetInt("AcceptFacebook", 0);
			_mode = TitleSeq.StartEntry;
		}

		// page の削除
		if(_panelFacebook != null)
		{
			GameObject deldialog = _panelFacebook.gameObject;
			Destroy(deldialog);
		}
	}

	// ローカルの端末上のデータを削除して、サーバーのデータに切り替える
	public void ConfirmAbandonLocalAccount(bool accept)
	{
		// Accepting logs in again with _bindFB, so the Facebook-linked server account is used.
		// Declining restores SID from the Old_SID pref and logs Facebook out.
		if(accept)
		{
			_mode = TitleSeq.LoginRequest;
			_bindFB = true;
		}
		else
		{
			PlayerPrefs.SetString("SID", PlayerPrefs.GetString("Old_SID"));	// 元に戻す
			FacebookClass.Logout();
			_mode = TitleSeq.StartEntry;
		}

		// page の削除
		if(_panelFacebook != null)
		{
			GameObject deldialog = _panelFacebook.gameObject;
			Destroy(deldialog);
		}
	}

	// Facebookにログイン
	public void LoginFacebook()
	{
		// The mode is set first so that the next frame starts polling the login status.
		_mode = TitleSeq.WaitFacebook;
		FacebookClass.Login();
	}

	// 利用規約 選択ページ
	public void CloseAgreementMessage(bool accept)
	{
		if( accept ) {	// OK

			// 利用規約に同意
			PlayerPrefs.SetInt("ReadAgreement", 1);

			// A pending transfer wins. In CheckLoginMethod mode the agreement came from
			// RemoveDialog, so login starts either through Facebook or as a new user. In any other
			// mode it came from the Facebook popup, which is reopened and now finds the agreement
			// stored.
			if( _checkTransAccount == true ) {
				_mode = TitleSeq.CheckTransAccount;
			} else {
				if( _mode == TitleSeq.CheckLoginMethod ) {
					if( _showFBMessage == true ) {
						LoginFacebook();
					} else {
						_isNewUser = true;
						EventTracker.TrackEvent("Pre Tutorial", "Agreement Acknowledged", 1);
						_mode = TitleSeq.LoginRequest;
					}
				} else {
					_bindFB = false;
					ShowFacebookLoginPopup();
				}
			}

		} else {
			// 利用規約削除
			PlayerPrefs.DeleteKey("ReadAgreement");

			// 利用規約同意に確認
			GameObject dialog = NGUITools.AddChild(_nullDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			PanelCommonDialog _checkDialog = dialog.GetComponent<PanelCommonDialog>();			// ダイアログの表示

			// Declining shows a notice, and its OK returns to StartEntry and cancels any pending
			// transfer.
			string _alertMessage = Text.Get("SeqTitle_1133")+Text.Get("SeqTitle_1134")+Text.Get("SeqTitle_1135");
			_checkDialog.SetCommonDialog
			(
				(bool res) =>
				{
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null)
						return ;
					
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					_checkDialog.Dismiss (true);

					if( _checkTransAccount == true ) {
						_checkTransAccount = false;
					}

					_mode = TitleSeq.StartEntry;
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				_alertMessage,
				true,
				false
			);
			_checkDialog.SetOKButtonTxt(Text.Get("FriendListItem_655"));
		}
	}

	// ログイン選択ページの表示
	private void ShowLoginMethodPopup ()
	{
		if(_panelLoginMethod == null)
		{
			GameObject page = (GameObject)NGUITools.AddChild(_nullDialog, Resources.Load("2D/Prefab/Common/Panel_LoginMethod") as GameObject);
			_panelLoginMethod = page.GetComponent<PanelLoginMethod>();
			_panelLoginMethod._funcToCall = "CloseLoginMessage";	// 確認用のメソッドのセット
			_panelLoginMethod.Initialize(gameObject);			// ページＩＤをログイン確認のために送る

		}
	}

	// Facebookログイン選択ページの表示
	private void ShowFacebookLoginPopup ()
	{
		// When the agreement exists, the Facebook prompt panel is created once and the sequence
		// idles in CheckFacebook until CloseFacebookMessage. When Facebook is already logged in,
		// login goes ahead with oneClickLogin set.
		if(!FacebookClass.IsLoggedIn())
		{
			// ReadAgreement が存在しない場合
			if(PlayerPrefs.HasKey("ReadAgreement") == false) {
				if(_panelAgreement == null)
				{
					GameObject page = (GameObject)NGUITools.AddChild(_nullDialog, Resources.Load("2D/Prefab/Common/Panel_Agreement") as GameObject);
					_panelAgreement = page.GetComponent<PanelAgreement>();
				}
				_panelAgreement.Initialize(gameObject);
			} else {
				if(_panelFacebook == null)
				{
					GameObject page = (GameObject)NGUITools.AddChild(_nullDialog, (Resources.Load("2D/Prefab/Common/Panel_Facebook") as GameObject));
					_panelFacebook = page.GetComponent<PanelFacebook>();
					_panelFacebook._descLabel.text = Text.Get ("Facebook_Ingame_Prompt");
					_panelFacebook._funcToCall = "CloseFacebookMessage";

					_panelFacebook.Initialize(gameObject);
				}

				_mode = TitleSeq.CheckFacebook;
			}
		}
		else
		{
			FacebookClass.oneClickLogin = true ;
			// ログインへ
			_mode = TitleSeq.LoginRequest;
		}

		// Cleared on every path so that RemoveDialog does not open this popup again.
		_showFBMessage = false;
	}

	// tutorial_quest
	private void StartTutorialQuest()
	{
		DataManager.battle.selectedHelper = null;

		SequenceManager.ShowProgressIcon(true);
		// Enters the configured tutorial quest. On success the unlock effects are flagged and the
		// sequence goes to Event if there is a drama, otherwise to Battle. A failed result throws
		// an exception with the message "ReturnToTitle".
		DataManager.accessor.questEntry((DP_RESULT result) => {

			SequenceManager.ShowProgressIcon(false);

			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");

			if (this == null)
				return;	// メモリリーク防止

			if (result != DP_RESULT.SUCCESS)
			{
				throw new Exception("ReturnToTitle");
			}

			PanelTown._setQuestEffect = true;		// クエストの解放演出
			PanelAreaMap._setRouteOpenEffect = true;	// ルート解放演出

			// 演出チェック
			if( DataManager.battle.hasDrama == true ){
				SeqEvent.SetDramaInfo(
					DataManager.battle.drama.dramaID,
					DataManager.battle.drama.chapter,
					false,
					DataManager.battle.drama,
					null
				);
				SequenceManager.ChangeAtlasSequence("Event", TransitionType.FadeWait);
			}else{
				SequenceManager.ChangeAtlasSequence("Battle", TransitionType.None);
			}
		},
		QuestType.Main, TutorialManager._tutorialQuestID, -1, 0);
	}

	void OnDestroy()
	{
		// Releases assets left without references by the title's dialogs and textures, and forces
		// a garbage collection, when this object is destroyed.
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
	// シリアライズ（新規送信）
	public void OnSIDResult(DP_RESULT result)
	{
		// On success the sequence returns to LoginRequest, which logs in through OnLoginResult if
		// a SID pref now exists and otherwise repeats FreshLogin.
		if( result == DP_RESULT.SUCCESS && !AppInit.needSoftUpdate)
		{
			_mode = TitleSeq.LoginRequest;

			PanelVIP.previousPrysma = -1;
		}
		else
		{
			string message = Text.Get("SeqTitle_1136");

			bool needUpdate = false;
			if(AppInit.needSoftUpdate)
			{
				// A pending soft update overrides even a successful result, so the error window
				// offers the store page.
				result = DP_RESULT.ERR_API_INVALID_VERSION;
			}

			// For server errors, the server's message replaces the default text and is consumed.
			// Only an invalid-version error turns the button into the store link.
			if(WebClient.isServerError(result))
			{
				message = AppInit.serverErrorMsg;
				AppInit.serverErrorMsg = string.Empty;

				if(result == DP_RESULT.ERR_API_INVALID_VERSION)
				{
					needUpdate = true;
				}
			}

			// Literal backslash-n sequences in the text become real line breaks.
			message = message.Replace("\\n", "\n");
			SequenceManager.SetErrorWindow(
				(bool res) => {
					DebugUtils.Assert(this != null, Text.Get("EventViewer_v2_30"));
					if(this == null)
						return ;
					
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					if(needUpdate)
					{
						Application.OpenURL("https://play.google.com/store/apps/details?id=sg.galnovo.chainchronicleglobal");
					}
					// サーバーとの接続に失敗したので、ボタン入力を受け付ける
					_mode = TitleSeq.StartEntry;
				},
				message,
				(needUpdate)?Text.Get("SeqMapNotify_772"):Text.Get("U_Panel_Common_17"),
				null
			);
		}
	}

	// ログイン用
	public void OnLoginResult(DP_RESULT result)
	{
		if( result == DP_RESULT.SUCCESS && !AppInit.needSoftUpdate)	// 成功
		{
			DataManager.session.news = string.Empty;
			_mode = TitleSeq.LoginOK;
		}
		else
		{
			SequenceManager.ShowProgressIcon(false);

			string message = Text.Get("SeqTitle_1136");
			// The numeric code is added to the default text, for example "(Err: 5)". A server
			// error replaces the whole message, code included.
			message = message + "(Err: " + (int)result + ")";

			bool needUpdate = false;
			if(AppInit.needSoftUpdate)
			{
				result = DP_RESULT.ERR_API_INVALID_VERSION;
			}

			if(WebClient.isServerError(result))
			{
				message = AppInit.serverErrorMsg;
				AppInit.serverErrorMsg = string.Empty;

				if(result == DP_RESULT.ERR_API_INVALID_VERSION)
				{
					needUpdate = true;
				}
				else if(result == DP_RESULT.ERR_API_INVALID_SESSION) {
					// セッションが無効なら取り直す
					_mode = TitleSeq.FreshLogin;
					PlayerPrefs.DeleteKey ("SID");
					return;
				}
			}

			message = message.Replace("\\n", "\n");
			SequenceManager.SetErrorWindow(
				(bool res) => {
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null)
						return ;
					
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					if(needUpdate)
					{
						Application.OpenURL("https://play.google.com/store/apps/details?id=sg.galnovo.chainchronicleglobal");
					}
					_mode = TitleSeq.StartEntry;
				},
				message,
				(needUpdate)?Text.Get("SeqMapNotify_772"):Text.Get("U_Panel_Common_17"),
				null
			);
			// Set after the error window is requested. The window's callback is what moves the
			// sequence back to StartEntry.
			_mode = TitleSeq.QueryRetry;
		}
	}

	private void ClearPlayerPref()
	{
		// リストの巻き戻し位置のクリア
		daAreaInfo[] areas = DataManager.map.getAreas();
		// Reads DataManager.map, so map data must already be loaded. Area 12, for example, loses
		// LastFrom12, LastTo12 and LastRatio12.
		foreach(daAreaInfo info in areas)
		{
			string key = "LastFrom" + info.areaId.ToString();
			if(PlayerPrefs.HasKey(key)){
				PlayerPrefs.DeleteKey(key);
			}

			key = "LastTo" + info.areaId.ToString();
			if(PlayerPrefs.HasKey(key))
			{
				PlayerPrefs.DeleteKey(key);
			}

			key = "LastRatio" + info.areaId.ToString();
			if(PlayerPrefs.HasKey(key))
			{
				PlayerPrefs.DeleteKey(key);
			}
		}

		// 以前プレイした地域のフラグのクリア
		if(PlayerPrefs.HasKey ("CappedArea"))
		{
			PlayerPrefs.DeleteKey("CappedArea");
		}

		// ソート情報を初期化
		for(int i=0; i< 8; ++i)
		{
			string key = "CardSortNormal_" + i;
			if(PlayerPrefs.HasKey(key))
				PlayerPrefs.DeleteKey(key);
		}

		SoundManager.SetDefaultVolume();
	}

	private void OnConfirmNewGame(string buttonName)
	{
		_newGameDialog.Dismiss(true);
		_newGameDialog = null;

		// The dialog reports the label of the pressed button, so this compares against the same
		// text key that OnClickNewGame set as the cancel label.
		if(buttonName == Text.Get("U_Panel_Common_19"))
		{
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			return;
		}

		// オート戦に入るはじめのポップアップを再度表示するためのフラグクリア
		PlayerPrefs.DeleteKey("PressedAuto");

		// 新規起動なので、セッションを削除
		PlayerPrefs.DeleteKey("SID");

		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// The OK path deletes the session, the cached bundles and files, the UUID and the Facebook
		// state. It then goes to RemoveDialog, which shows the agreement again if needed and then
		// logs in as a fresh user.
		OnClickBundleClear();

		// UUIDを削除し、再度生成する
		if(PlayerPrefs.HasKey("UUID"))
		{
			PlayerPrefs.DeleteKey("UUID");
		}
		DataManager.IssueUUID();

		// The label updates whenever the native UUID callback arrives.
		NativePlugin.GetUUID(false, (bool ret, string uuid) =>
		{
			_txtUUID.text = "UUID: "+uuid;
		});

		// Facebook情報を削除
		if(FacebookClass.IsLoggedIn())
		{
			FacebookClass.Logout();
		}

		if(PlayerPrefs.HasKey("AcceptFacebook"))
		{
			PlayerPrefs.DeleteKey("AcceptFacebook");
		}

		_mode = TitleSeq.RemoveDialog;

		_isContinue = true;
	}

	private void OnClickAccount()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		switch(_mode)
		{
			case TitleSeq.TitleAnimWait:
				// Moving the clip time does not stop it, so _mode is set here directly instead of
				// waiting for isPlaying to turn false.
				if(_titleAnim.isPlaying)
				{
					_titleAnim["Title_Anim2"].time = 4f;
					_mode = TitleSeq.StartEntry;
				}
				break;
				
			default:
				// The existing-user panel is created on the first tap and reused after that.
				if(_panelExistingUser == null)
				{
					GameObject exist = NGUITools.AddChild(_nullDialog, Resources.Load("2D/Prefab/Common/Panel_ExistingUser") as GameObject);

					if(exist != null)
					{
						_panelExistingUser = exist.GetComponent<PanelExistingUser>();
					}
				}
				_panelExistingUser.Initialize(gameObject);
				break;
		}
	}

	private void OnClickNewGame()
	{
		// 決定音
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		string message = Text.Get("U_TitleTop_98") + NGUIFontColorTag.red + Text.Get("U_TitleTop_99");
		GameObject dialog = NGUITools.AddChild(_nullDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		_newGameDialog = dialog.GetComponent<PanelCommonDialog>();			// ダイアログの表示
		// The dialog calls OnConfirmNewGame by name. The cancel label set below is the text that
		// method compares against.
		_newGameDialog.SetCommonDialog(gameObject, "OnConfirmNewGame", PanelCommonDialog.TitleType.None, string.Empty, message, true, true);
		_newGameDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		_newGameDialog.SetCancelButtonTxt(Text.Get("U_Panel_Common_19"));
	}

	private void OnClickContactUs()
	{
		// 決定音
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		switch(_mode)
		{
			case TitleSeq.TitleAnimWait:
				if(_titleAnim.isPlaying)
				{
					_titleAnim["Title_Anim2"].time = 4f;
					_mode = TitleSeq.StartEntry;
				}
				break;
				
			default:
				string _alertMessage = Text.Get("PanelWebLinks_953");	// お問い合わせフォーム
				// The contact URL carries FriendID and, once WaitCommonDownload has stored it,
				// TransferID.
				string playerId = PlayerPrefs.GetString("FriendID");
				string url = "http://203.0.113.10/zendesk/index.php?game=cc&player_id=" + playerId;
				
				// アカウントIDを持ってれば、それをURLに付与する。
				if(PlayerPrefs.HasKey("TransferID"))
				{
					url = url + "&mid=" + PlayerPrefs.GetString("TransferID");
				}

				// The web panel is created at the scene root. Its close callback clears the field,
				// so each tap after a close creates a new panel.
				if( _webDialog == null ) {
					GameObject _dialog = (GameObject)UnityEngine.Object.Instantiate( Resources.Load("2D/Prefab/Common/Panel_Web") );
					_dialog.name = "Panel_Web";

					_webDialog = _dialog.GetComponent<PanelWebDialog>();
				}

				this._webDialog.SetWebViewDialog
				(
					(sel) =>
					{	// 確定後のアクション
						DebugUtils.Assert(this != null, "Lambda execution , ONBbject is NULL");
						if(this == null)
							return ;
						
						_webDialog.Dismiss(true);
						_webDialog = null;
					},
					_alertMessage,
					url
				);
				break;
		}
	}

	private void OnClickFacebook()
	{
		// Marks the Facebook route and then acts as a touch. If the touch is ignored,
		// _showFBMessage stays set and takes effect on the next accepted touch.
		_isNewUser = false;
		_showFBMessage = true;
		OnTouchScreen();
	}

	private void OnClickBundleClear()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// Removes the Bundle folder recursively. All five file lists are taken before any
		// deletion, and File.Delete does not throw for a file that is already gone, so a file
		// matched by two patterns causes no error.
		if(Directory.Exists(FileLoader.GetDocumentsPath() + "/Bundle")) {
			Directory.Delete(FileLoader.GetDocumentsPath() + "/Bundle", true);
		}
		// .dat/.bin/.dataを削除する
		string[] datFiles   = Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.dat");
		string[] binFiles   = Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.bin");
		string[] dataFiles  = Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.data");
		string[] dataFiles2 = Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.data2");	// セーブデータのサフィックスが変更されたため
		string[] dataFiles3 = Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.data3");	// セーブデータのサフィックスが変更されたため
		
		foreach(string val in datFiles){
			File.Delete(val);
		}
		foreach(string val in binFiles){
			File.Delete(val);
		}
		foreach(string val in dataFiles){
			File.Delete(val);
		}
		foreach(string val in dataFiles2){
			File.Delete(val);
		}
		foreach(string val in dataFiles3){
			File.Delete(val);
		}
	}

	private void OnClickTransfer()
	{
		// RemoveDialog still shows the agreement first if it has not been accepted, and then opens
		// the transfer panel.
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		_isNewUser = false;
		_checkTransAccount = true;
		_mode = TitleSeq.RemoveDialog;
	}

	private void CloseTransAccountPanel (bool startGame)
	{
		// Starting the game sets the continue and transfer flags, so the user-data callback resets
		// local prefs. The field is cleared so that the next transfer creates a new panel.
		if(startGame)
		{
			_mode = TitleSeq.LoginRequest;
			_isContinue = true;
			_isTransAccount = true;
		}
		else
		{
			_mode = TitleSeq.StartEntry;
		}
		_panelTransAcnt = null;
	}

	/**
	 * タッチイベント処理
	 */
	private void OnTouchScreen()
	{
		switch(_mode)
		{
		// During the animation a touch jumps the clip forward and goes to CheckStorage, which
		// passes on to StartEntry.
		case TitleSeq.TitleAnimWait:
			if(_titleAnim.isPlaying)
			{
				_titleAnim["Title_Anim2"].time = 4f;
				_mode = TitleSeq.CheckStorage;
			}
			break;
		default:
			// Touches are ignored until StartEntry re-enables them, and taking one disables them
			// again, so repeated taps start only one flow.
			if(!_enableNextSequence)
			{
				break;
			}
			// 新規ユーザーのみに適応
			if(_isNewUser && PlayerPrefs.HasKey("ReadAgreement") == false){
				EventTracker.TrackEvent("New User", 1);
			}
			_enableNextSequence = false;
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
			_mode = TitleSeq.RemoveDialog;
			_isContinue = true;
			break;
		}
	}
	
	private void QuitCallback(string param)
	{
		// Only the reply "Index0" quits; any other reply leaves the title screen as it is.
		if(param == "Index0")
		{
			Application.Quit();
		}
	}

}
