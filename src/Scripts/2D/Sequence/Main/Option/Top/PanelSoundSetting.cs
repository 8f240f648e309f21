/*
 * Drives the options panel that holds three volume sliders, five two-button on/off toggles and a
 * Facebook login/logout button. Awake restores the slider positions from PlayerPrefs. Start reads
 * the player's option flags, copies them into PlayerPrefs, greys the button of each pair that
 * matches the current value and preloads the voice samples, then sets _bInit, which gates the
 * slider handlers. Toggle handlers change the local flag and PlayerPrefs at once, while
 * SaveSetting, run from OnDisable, stores the volumes and sends the flags to the server. Facebook
 * actions go through a PanelFacebook dialog that answers by calling a method named in _funcToCall,
 * and FixedUpdate advances fbState as the login state changes.
 */
using System;
using UnityEngine;

public class PanelSoundSetting : MonoBehaviour {
	public Transform _nullSoundSetting;
	public Transform _nullPushSetting;
	public Transform _nullAdBanner;

	public UISlider _volBGM;
	public UISlider _volSE;
	public UISlider _volVoice;
	public UILabel  _volBGMLabel;
	public UILabel  _volSELabel;
	public UILabel  _volVoiceLabel;

	public Transform _nullPushInfo;
	public Transform _nullPushAp;
	public Transform _nullPushRaid;
	/// <summary>
	/// Each toggle array is indexed by button: element 0 turns the setting on and element 1 turns
	/// it off, so every array needs at least two entries.
	/// </summary>
	public UIButton[] _btnPushInfo;
	public UIButton[] _btnPushAp;
	public UIButton[] _btnPushRaid;
	public UIButton[] _btnOnKamcord;
	public UIButton[] _btnOnEffect;
	public UILabel[]  _labelPushInfo;
	public UILabel[]  _labelPushAp;
	public UILabel[]  _labelPushRaid;
	public UILabel[]  _labelOnEffects;
	public UILabel[]  _labelOnKamcord;

	/// <summary>
	/// Stays false until Start has finished, so slider change events raised while the sliders are
	/// being set up neither update state nor play sounds.
	/// </summary>
	private bool _bInit;
	private bool _bFirst;
	/// <summary>
	/// Volumes as whole steps, the slider value times ten rounded; the handlers compare against
	/// these so that sound plays only when the shown step changes.
	/// </summary>
	private int  _curBGMVol;
	private int  _curSEVol;
	private int  _curVoiceVol;

	/// <summary>
	/// Voice sample started by the voice slider, kept so the next change can stop it before another
	/// one plays.
	/// </summary>
	private AudioSource _currentVoice;

	public UILabel FacebookBtnLabel;
	public GameObject FacebookBtn;
	public PanelFacebook _panelFacebook;
	public bool _waitForFBLogin;
	public bool _waitForFBLogout;

	/// <summary>
	/// _colDisable tints the label of the pair's button that matches the current setting (that
	/// button is disabled), and _colEnable tints the one that can still be pressed.
	/// </summary>
	private readonly Color _colDisable = new Color(0.19f,0.07f,0.0f,1.0f);
	private readonly Color _colEnable = new Color(0.23f,0.23f,0.23f,1.0f);

	public enum FBState
	{
		Inactive,
		WaitForLogin,
		WaitForBind,
		WaitForLogout,
	};
	/// <summary>
	/// Facebook progress that FixedUpdate polls; Inactive means nothing is pending.
	/// </summary>
	private FBState fbState = FBState.Inactive;

	private void Awake()
	{
		_panelFacebook = null;
		_bInit = false;
		_currentVoice = null;

		_curBGMVol = 10;
		_curSEVol = 10;
		_curVoiceVol = 10;

		// PlayerPrefs.GetFloat returns 0 for a missing key, so before any save all three sliders
		// start at 0.
		float bgmVol = PlayerPrefs.GetFloat("BGMVol");
		float seVol = PlayerPrefs.GetFloat("SEVol");
		float voiceVol = PlayerPrefs.GetFloat("VoiceVol");
		_volBGM.sliderValue = bgmVol;
		_volSE.sliderValue = seVol;
		_volVoice.sliderValue = voiceVol;

		// E.g. a saved 0.73 becomes 7.3 and rounds to 7; Mathf.Round sends .5 to the even number,
		// so 0.25 shows 2.
		_curBGMVol = (int)Mathf.Round(bgmVol * 10);
		_curSEVol = (int)Mathf.Round(seVol * 10);
		_curVoiceVol = (int)Mathf.Round(voiceVol * 10);

		_volBGMLabel.text = _curBGMVol.ToString();
		_volSELabel.text = _curSEVol.ToString();
		_volVoiceLabel.text = _curVoiceVol.ToString();

	}

	private void Start()
	{
		// Server-side option flags are the source here; the PlayerPrefs copies below are
		// overwritten from them each time Start runs.
		bool pushInfo   = DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.USE_PUSH_NOTIFY);
		bool pushRecover= DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER);
		bool pushRaid   = DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.NOTIFY_RAID_RESCUE);
		bool kamcord    = DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_KAMCORD);
		bool performance= DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_EFFECT);

		PlayerPrefs.SetInt("PushEnable", pushInfo ? 1 : 0);
		PlayerPrefs.SetInt("PushRecover", pushRecover ? 1 : 0);
		PlayerPrefs.SetInt("PushRaid",   pushRaid ? 1 : 0);

		PlayerPrefs.SetInt("OnEffect", performance ? 1 : 0);
		PlayerPrefs.SetInt("OnKamcord", kamcord ? 1 : 0);

		// 初期位置調整
		_nullSoundSetting.localPosition = Vector3.zero;
		_nullPushSetting.localPosition = Vector3.zero;

		_nullPushInfo.gameObject.SetActive( true );
		_nullPushInfo.localPosition = Vector3.zero;
		_nullPushAp.localPosition = Vector3.zero;
		_nullPushRaid.localPosition = Vector3.zero;

		// Push 通知の初期化
		SetPushInfoSetting(pushInfo);
		SetPushRecoverSetting(pushRecover);
		SetPushRaidSetting(pushRaid);
		SetOnKamcordSetting(kamcord);
		SetOnEffectSetting(performance);

		// 色更新
		for(int i = 0 ; i < 2 ; ++ i)
		{
			// Passing true as the second argument applies the tint for the isEnabled state just
			// set right away instead of fading to it.
			_btnPushAp[i].UpdateColor(   _btnPushAp[i].isEnabled, true);
			_btnPushRaid[i].UpdateColor(_btnPushRaid[i].isEnabled, true);
			_btnOnKamcord[i].UpdateColor(_btnOnKamcord[i].isEnabled, true);
			_btnOnEffect[i].UpdateColor(_btnOnEffect[i].isEnabled, true);
			if(_nullPushInfo.gameObject.activeSelf)
			{
				_btnPushInfo[i].UpdateColor( _btnPushInfo[i].isEnabled, true);
			}
		}
		// ボイスバンドル先読み
		foreach( int vid in voiceId )
		{
			// D5 pads the id to five digits, the same names OnVoiceSliderChange builds, so the
			// bundles are requested before the first preview plays.
			string voiceName = string.Format("VOICE_{0:D5}", vid );
			AssetBundleManager.Get().LoadRequest( typeof(AudioClip), "Bundle/Voice", voiceName );
		}
		// From here on the slider handlers respond to changes.
		_bInit = true;
				
		// Facebook section
		if( FacebookClass.IsLoggedIn() )
		{
			// The button sends its click to whatever method name is set here, so it opens the
			// logout prompt while logged in and the login prompt otherwise.
			FacebookBtnLabel.text = "Logout";
			UIButtonMessage btnMsg = FacebookBtn.GetComponent<UIButtonMessage>();
			if( btnMsg != null )
			{
				btnMsg.functionName = "PromptFacebookLogout";
			}
		}
		else
		{
			FacebookBtnLabel.text = "Login";
			UIButtonMessage btnMsg = FacebookBtn.GetComponent<UIButtonMessage>();
			if( btnMsg != null )
			{
				btnMsg.functionName = "PromptFacebookLogin";
			}
		}
	}

	private void FixedUpdate()
	{
		// Login and logout results are picked up by polling IsLoggedIn here rather than through a
		// callback.
		switch( fbState )
		{
			case FBState.WaitForLogin:
				if( FacebookClass.IsLoggedIn() )
				{
					// Moving to WaitForBind before sending the request keeps later steps from
					// sending the bind request again while it is pending.
					fbState = FBState.WaitForBind;

					// Attempt to bind account to Facebook
					DataManager.accessor.bindAccountToFacebook( delegate(DP_RESULT res) {
						// An id already bound to another account opens the merge prompt, whose
						// answer goes to ReloginWithFacebookID; fbState stays WaitForBind
						// meanwhile.
						if( res == DP_RESULT.ERR_FBID_ALREADY_BINDED )
						{
							if( _panelFacebook == null )
							{
								GameObject dlg = NGUITools.AddChild( transform.parent.gameObject, Resources.Load("2D/Prefab/Common/Panel_FacebookMerge") as GameObject );
								_panelFacebook = dlg.GetComponent<PanelFacebook>();
							}
							_panelFacebook.Initialize( gameObject );
							_panelFacebook._funcToCall = "ReloginWithFacebookID";
							_panelFacebook._titleLabel.text = Text.Get("Facebook_Login_Title");
							_panelFacebook._descLabel.text  = Text.Get("Facebook_Bind_Prompt");
						}
						else
						{
							// Any other result, success or another error, ends the flow.
							fbState = FBState.Inactive;
						}
					}, false);
				}
				break;

			case FBState.WaitForLogout:
				if( !FacebookClass.IsLoggedIn() )
				{
					// Once logged out, the game goes back to the title.
					ReturnToTitle();
				}
				break;
		}
	}

	void OnDisable()
	{
		// Hiding or closing the panel stores the volumes and pushes the option flags to the
		// server.
		SaveSetting();
	}

	// BGM ボリュームが変更された
	public void OnBGMSliderChange(float vol)
	{
		// E.g. moving from 0.70 to 0.72 keeps step 7, so nothing happens; 0.76 gives step 8 and
		// updates the label and the BGM volume.
		int curVol = (int)Mathf.Round(vol * 10);
		if ( _bInit && _curBGMVol != curVol )
		{
			_curBGMVol = (int)Mathf.Round(vol * 10);
			_volBGMLabel.text = _curBGMVol.ToString();
			_volBGM.sliderValue = vol;
			SoundManager.GetBgmPlayer().SetUserBGMVolume( vol );
		}
	}

	// SE ボリュームが変更された
	public void OnSESliderChange(float vol)
	{
		int curVol = (int)Mathf.Round(vol * 10);
		if ( _bInit && _curSEVol != curVol )
		{
			_curSEVol = curVol;
			_volSELabel.text = _curSEVol.ToString();
			_volSE.sliderValue = vol;
			SoundManager.GetSePlayer().SetUserSEVolume( vol );
			// A touch sound plays at the new level as a preview.
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		}
	}

	/// <summary>
	/// Sample voice clips, preloaded in Start and picked at random for the voice preview.
	/// </summary>
	private int[] voiceId = { 81044,81039,81040,81041,81042,81043, 81044 };
	// ボイスボリュームが変更された
	public void OnVoiceSliderChange(float vol)
	{
		int curVol = (int)Mathf.Round(vol * 10);
		if ( _bInit && _curVoiceVol != curVol )
		{
			_curVoiceVol = curVol;
			_volVoiceLabel.text = _curVoiceVol.ToString();
			_volVoice.sliderValue = vol;
			SoundManager.GetSePlayer().SetUserVoiceVolume( vol );

			// Random.Range with ints excludes the upper bound, so the index runs from 0 to
			// Length-1.
			string name = string.Format("VOICE_{0:D5}", voiceId[UnityEngine.Random.Range( 0,voiceId.Length )]);
			// Stopping the previous clip keeps quick slider moves from stacking voices.
			if( _currentVoice != null ) { _currentVoice.Stop(); }
			_currentVoice = SoundManager.GetSePlayer().PlayVoice( name , new Vector3(0, 0, 0), 1.0f);

		}
	}

	//-------------------------------------------------------------------------------------
	// Push通知設定
	private void SetPushInfoSetting(bool pushInfo)
	{
		// gray is the index of the button that matches the current value and gets disabled: true
		// gives 0, so the on button greys and the off button stays pressable; false gives 1, the
		// reverse.
		int gray = 0 ;
		if ( !pushInfo) {
			gray = 1;
		}

		// ボタンの色とAnim設定を変更
		for ( int cnt = 0; cnt < 2 ; cnt++)
		{
			if (cnt == gray) {
				_btnPushInfo[cnt].isEnabled = false;
				_labelPushInfo[cnt].color = _colDisable;
			}
			else{
				_btnPushInfo[cnt].isEnabled = true;
				_labelPushInfo[cnt].color = _colEnable;
			}
		}
	}

	//-------------------------------------------------------------------------------------
	// AP回復通知設定変更ボタン
	private void SetPushRecoverSetting(bool pushAp)
	{
		// Same pairing as SetPushInfoSetting, for the recovery notification buttons.
		int gray = 0 ;
		if ( !pushAp) {
			gray = 1;
		}

		// ボタンの色とAnim設定を変更
		for ( int cnt = 0; cnt < 2 ; cnt++)
		{
			if (cnt == gray) {
				_btnPushAp[cnt].isEnabled = false;
				_labelPushAp[cnt].color = _colDisable;
			}
			else{
				_btnPushAp[cnt].isEnabled = true;
				_labelPushAp[cnt].color = _colEnable;
			}
		}
	}

	//-------------------------------------------------------------------------------------
	// エンシェントレイド通知設定
	private void SetPushRaidSetting(bool pushRaid)
	{
		// Same pairing as SetPushInfoSetting, for the raid notification buttons.
		int gray = 0 ;
		if ( !pushRaid) {
			gray = 1;
		}

		// ボタンの色とAnim設定を変更
		for ( int cnt = 0; cnt < 2 ; cnt++)
		{
			if (cnt == gray) {
				_btnPushRaid[cnt].isEnabled = false;
				_labelPushRaid[cnt].color = _colDisable;
			}
			else{
				_btnPushRaid[cnt].isEnabled = true;
				_labelPushRaid[cnt].color = _colEnable;
			}
		}
	}

	//-------------------------------------------------------------------------------------
	// オンコード録画設定
	private void SetOnKamcordSetting(bool pushRaid)
	{
		// Same pairing as SetPushInfoSetting, for the ON_KAMCORD buttons.
		int gray = 0 ;
		if ( !pushRaid) {
			gray = 1;
		}

		// ボタンの色とAnim設定を変更
		for ( int cnt = 0; cnt < 2 ; cnt++)
		{
			if (cnt == gray) {
				_btnOnKamcord[cnt].isEnabled = false;
				_labelOnKamcord[cnt].color = _colDisable;
			}
			else{
				_btnOnKamcord[cnt].isEnabled = true;
				_labelOnKamcord[cnt].color = _colEnable;
			}
		}
	}

	//-------------------------------------------------------------------------------------
	// 演出のOn/Off切替
	private void SetOnEffectSetting(bool pushRaid)
	{
		// Same pairing as SetPushInfoSetting, for the effect buttons.
		int gray = 0 ;
		if ( !pushRaid) {
			gray = 1;
		}

		// ボタンの色とAnim設定を変更
		for ( int cnt = 0; cnt < 2 ; cnt++)
		{
			if (cnt == gray) {
				_btnOnEffect[cnt].isEnabled = false;
				_labelOnEffects[cnt].color = _colDisable;
			}
			else{
				_btnOnEffect[cnt].isEnabled = true;
				_labelOnEffects[cnt].color = _colEnable;
			}
		}
	}

	//-------------------------------------------------------------------------------------
	// Push通知設定要求
	private void SelectPushInfo(GameObject obj)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// The choice comes from the clicked object's name: text after the last '_' equal to "2"
		// means off, anything else means on; e.g. "Btn_2" turns it off and "Btn_1" turns it on. A
		// name without '_' is compared whole.
		string name = obj.name;
		name = name.Substring(name.LastIndexOf('_') + 1);

		bool pushInfo = true;
		if (name == "2") {
			pushInfo = false;
		}

		SetPushInfoSetting(pushInfo);

		// Only the local flag and PlayerPrefs change here; the server receives the flags when
		// SaveSetting runs.
		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.USE_PUSH_NOTIFY, pushInfo);
		PlayerPrefs.SetInt("PushEnable", pushInfo ? 1 : 0);
	}

	//-------------------------------------------------------------------------------------
	// APFULL要求
	private void SelectPushAP(GameObject obj)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// Same name suffix rule as SelectPushInfo.
		string name = obj.name;
		name = name.Substring(name.LastIndexOf('_') + 1);

		bool pushAP = true;
		if (name == "2") {
			pushAP = false;
		}

		SetPushRecoverSetting(pushAP);

		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER, pushAP);
		PlayerPrefs.SetInt("PushRecover", pushAP ? 1 : 0);
	}

	//-------------------------------------------------------------------------------------
	// ENCIENTレイドGETローカル通知要求
	private void SelectPushRaid(GameObject obj)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// Same name suffix rule as SelectPushInfo.
		string name = obj.name;
		name = name.Substring(name.LastIndexOf('_') + 1);

		bool pushRaid = true;
		if (name == "2") {
			pushRaid = false;
		}

		SetPushRaidSetting(pushRaid);

		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.NOTIFY_RAID_RESCUE, pushRaid);
		PlayerPrefs.SetInt("PushRaid", pushRaid ? 1 : 0);
	}

	//-------------------------------------------------------------------------------------
	// 演出オプションの切替
	private void SelectPerformance(GameObject obj)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// Same name suffix rule as SelectPushInfo.
		string name = obj.name;
		name = name.Substring(name.LastIndexOf('_') + 1);

		bool on = true;
		if (name == "2") {
			on = false;
		}

		SetOnEffectSetting(on);

		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.ON_EFFECT, on);
		PlayerPrefs.SetInt("OnEffect", on ? 1 : 0);
	}

	//-------------------------------------------------------------------------------------
	// オンコード画面へ
	private void SelectGoToKamcord()
	{
		if( DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_KAMCORD) )
		{
			KamcordManager.mgr.ShowView();
		}
	}
	// オンコード録画設定
	private void SelectKamcoordRecording(GameObject obj)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// Same name suffix rule as SelectPushInfo.
		string name = obj.name;
		name = name.Substring(name.LastIndexOf('_') + 1);

		bool on = true;
		if (name == "2") {
			on = false;
		}

		SetOnKamcordSetting(on);

		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.ON_KAMCORD, on);
		PlayerPrefs.SetInt("OnKamcord", on ? 1 : 0);
	}

	//-------------------------------------------------------------------------------------
	// 音関連設定
	public void SaveSetting()
	{
		// Without a data accessor nothing is saved, neither the volumes nor the flags.
		if( DataManager.accessor == null ) {
			return;
		}

		// Save Sound
		PlayerPrefs.SetFloat("BGMVol", _volBGM.sliderValue );
		PlayerPrefs.SetFloat("SEVol",  _volSE.sliderValue );
		PlayerPrefs.SetFloat("VoiceVol",  _volVoice.sliderValue );
		// Writes PlayerPrefs to storage now rather than waiting for the application to quit.
		PlayerPrefs.Save();
		
		SequenceManager.ShowProgressIconNonBlock(true);
		// The progress icon is hidden in the callback whatever result the update returns.
		DataManager.accessor.updateOptionFlag( delegate(DP_RESULT res) {
			SequenceManager.ShowProgressIconNonBlock(false);
		});
	}

	// Facebookログイン -> アカウント紐付けプロンプト表示
	public void PromptFacebookLogin()
	{
		// The dialog is created once under the parent panel and reused by later prompts, which
		// overwrite its callback name and texts.
		if( _panelFacebook == null )
		{
			GameObject dlg = NGUITools.AddChild( transform.parent.gameObject, Resources.Load("2D/Prefab/Common/Panel_Facebook") as GameObject );
			_panelFacebook = dlg.GetComponent<PanelFacebook>();
		}
		_panelFacebook.Initialize( gameObject );
		// _funcToCall names the method on this object that receives the user's bool answer.
		_panelFacebook._funcToCall = "BindFacebook";
		_panelFacebook._titleLabel.text = Text.Get("Facebook_Login_Title");
	}

	// Facebook Login からのコールバック
	void BindFacebook(bool accept)
	{
		if( accept )
		{
			// Setting WaitForLogin before Login lets FixedUpdate notice when the login has
			// completed and then start the account bind.
			fbState = FBState.WaitForLogin;
			FacebookClass.Login();
		}
	}

	// Facebook に紐付けられたアカウントが見つかったのでログインしなおすかプロンプト表示
	void ReloginWithFacebookID(bool accept)
	{
		if( accept )
		{
			// Accepting returns to the title sequence; declining logs out of Facebook.
			SequenceManager.ChangeSequence("TitleTop");
		}
		else
		{
			FacebookClass.Logout();
		}
	}

	// アカウント切替時にタイトルに戻る
	void ReturnToTitle()
	{
		SequenceManager.ChangeSequence("TitleTop");
	}

	// Facebookログアウト -> プロンプト表示
	public void PromptFacebookLogout()
	{
		if( _panelFacebook == null )
		{
			GameObject dlg = NGUITools.AddChild( transform.parent.gameObject, Resources.Load("2D/Prefab/Common/Panel_Facebook") as GameObject );
			_panelFacebook = dlg.GetComponent<PanelFacebook>();
		}
		_panelFacebook.Initialize( gameObject );
		_panelFacebook._funcToCall = "LogoutFacebook";
		_panelFacebook._titleLabel.text = Text.Get("Facebook_Logout_Title");
		_panelFacebook._descLabel.text  = Text.Get("Facebook_Logout_Prompt");
	}

	// Facebook Logout からのコールバック
	void LogoutFacebook(bool accept)
	{
		if( accept )
		{
			FacebookClass.Logout();
			// FixedUpdate then returns to the title once IsLoggedIn reports false.
			fbState = FBState.WaitForLogout;
		}
	}
}
