/*
 * Runs the settings panel: three volume sliders, on/off toggles for notifications, effects and
 * recording, an HD download prompt, a data-refresh prompt and a Facebook login and logout flow.
 * Awake loads the saved slider positions from PlayerPrefs, and Start copies the player's option
 * flags into PlayerPrefs and the toggle labels, then sets _bInit so that slider callbacks take
 * effect. Each toggle flips a bool, writes it to the player's option flags and to PlayerPrefs,
 * then redraws its button. OnDisable saves the volumes and sends the flags to the server. The
 * Facebook flow hands the panel a callback method name and tracks progress in fbState, which
 * FixedUpdate polls.
 */
using UnityEngine;
using System;

using Galnovo;
using Galnovo.ChainChronicle;

public class PanelSettings : MonoBehaviour {

	public Transform	_nullSoundSetting;
	public Transform	_nullPushSetting;

	public UISlider		_volBGM;
	public UISlider		_volSE;
	public UISlider		_volVoice;

	public UILabel		_volBGMLabel;
	public UILabel		_volSELabel;
	public UILabel		_volVoiceLabel;

	public Transform	_nullPushInfo;
	public Transform	_nullPushAp;
	public Transform	_nullPushRaid;

	public UIButton		_btnHDInfo;
	public UIButton		_btnPushInfo;
	public UIButton		_btnPushAp;
	public UIButton		_btnPushRaid;

	public UIButton		_btnOnKamcord;
	public UIButton 	_btnOnEffect;

	public GameObject	_rootObject;

	public GameObject _nullHD;

	/// <summary>
	/// Read from the "HD" key with -1 when the key is absent; 0 shows _nullHD, -1 makes
	/// SelectHDInfo refuse, and PromptHD stores 1.
	/// </summary>
	int				_activeHD;

	public UILabel	_labelHDinfo;
	public UILabel	_labelPushInfo;
	public UILabel	_labelPushAp;
	public UILabel	_labelPushRaid;
	public UILabel	_labelOnEffects;
	public UILabel	_labelOnKamcord;

	private readonly Color			_colDisable = new Color( 0.19f, 0.07f, 0.0f, 1.0f);
	private readonly Color			_colEnable = new Color( 0.23f, 0.23f, 0.23f, 1.0f);

	/// <summary>
	/// Stays false until the end of Start, so the slider callbacks ignore any change before the
	/// panel is set up.
	/// </summary>
	private bool					_bInit;
	private bool					_bFirst;

	/// <summary>
	/// Volumes as whole steps from 0 to 10 as shown on the labels; the callbacks compare against
	/// these so that slider events inside the same step are skipped.
	/// </summary>
	private int _curBGMVol;
	private int _curSEVol;
	private int _curVoiceVol;

	/// <summary>
	/// Each ID is formatted as a five-digit clip name, so 81040 becomes "VOICE_81040"; Start
	/// preloads these clips and OnVoiceSliderChange plays one at random.
	/// </summary>
	private int[] voiceId = new int[]{81044,81039,81040,81041,81042,81043,81044};
	private AudioSource _currentVoice;

	// FB Settings
	public UILabel FacebookBtnLabel;
	public GameObject FacebookBtn;
	public GameObject KamcordGroup;
	public GameObject FacebookGroup;
	public PanelFacebook _panelFacebook;
	
	public bool _waitForFBLogin;
	public bool _waitForFBLogout;

	/// <summary>
	/// Set to WaitForLogin by BindFacebook, to WaitForBind once login is seen, to Inactive after a
	/// bind reply other than ERR_FBID_ALREADY_BINDED, and to WaitForLogout by LogoutFacebook.
	/// </summary>
	private FBState fbState;

	void Awake()
	{
		_panelFacebook = null;
		// Start and the bind callback later switch this button's functionName, so its messages
		// must be sent to this object.
		FacebookBtn.GetComponent<UIButtonMessage>().target = gameObject;	// as the prefab sets it
		_bInit = false;
		_currentVoice = null;

		_curBGMVol = 10;
		_curSEVol = 10;
		_curVoiceVol = 10;
		// Unity returns 0 for a missing key, so on a first run every slider starts at 0.
		float bgmVol = PlayerPrefs.GetFloat( "BGMVol" );
		float seVol = PlayerPrefs.GetFloat( "SEVol" );
		float voiceVol = PlayerPrefs.GetFloat( "VoiceVol" );
		_volBGM.sliderValue = bgmVol;
		_volSE.sliderValue = seVol;
		_volVoice.sliderValue = voiceVol;
		// A stored 0.74 gives Round(7.4) = 7, which is the step shown on the label.
		_curBGMVol = (int)Mathf.Round( bgmVol * 10.0f );
		_curSEVol = (int)Mathf.Round( seVol * 10.0f );
		_curVoiceVol = (int)Mathf.Round( voiceVol * 10.0f );
		_volBGMLabel.text = _curBGMVol.ToString();
		_volSELabel.text = _curSEVol.ToString();
		_volVoiceLabel.text = _curVoiceVol.ToString();
	}

	// Use this for initialization
	void Start ()
	{
		// The player's option flags are the source of truth here; the PlayerPrefs keys below are
		// overwritten to match them.
		pushInfo = DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.USE_PUSH_NOTIFY);
		pushRecover = DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER);
		pushRaid = DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.NOTIFY_RAID_RESCUE);
		onKamcord = DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_KAMCORD);
		onEffect = DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_EFFECT);

		PlayerPrefs.SetInt( "PushEnable",  pushInfo?1:0 );
		PlayerPrefs.SetInt( "PushRecover",  pushRecover?1:0 );
		PlayerPrefs.SetInt( "PushRaid",   pushRaid?1:0 );
		PlayerPrefs.SetInt( "OnEffect",   onEffect?1:0 );
		PlayerPrefs.SetInt( "OnKamcord",   onKamcord?1:0 );

		_activeHD = PlayerPrefs.GetInt( "HD", -1 );

		if (_nullHD != null)
			_nullHD.SetActive( ( _activeHD == 0 ) ? true : false );


		// Push
		_nullPushInfo.gameObject.SetActive( true );
		// The label is only refreshed while the button is enabled; otherwise it keeps its prefab
		// text.
		if ( _btnPushInfo.isEnabled )
		{
			UpdatePushInfoButton();
		}

		if ( _btnHDInfo.isEnabled )
		{
			_labelHDinfo.text = Text.Get( "U_PanelSetting_Download" );
		}

		UpdatePushApButton();
		UpdatePushRaidButton();
		
		UpdateKamcordButton();
		UpdateEffectButton();

		// On devices without recording support the recording group is hidden and the Facebook
		// group takes its place.
		if ( !KamcordManager.mgr.IsDeviceSupported )
		{
			KamcordGroup.SetActive( false );
			FacebookGroup.transform.position = KamcordGroup.transform.position;
		}

		// Requests every voice clip up front so the random preview in OnVoiceSliderChange finds
		// them loaded.
		foreach(var id in voiceId)
		{
			var clipName = string.Format( "VOICE_{0:D5}", id );
			AssetBundleManager.Get().LoadRequest( typeof(AudioClip), "Bundle/Voice", clipName );
		}
			
		_bInit = true;

		// Initialize FB Label
		if ( FacebookClass.IsLoggedIn() == true )
		{
			FacebookBtnLabel.text = "Logout";
			UIButtonMessage message = FacebookBtn.GetComponent<UIButtonMessage>();
			if ( message != null )
			{
				message.functionName = "PromptFacebookLogout";
			} // End if
		}
		else
		{
			FacebookBtnLabel.text = "Login";
			UIButtonMessage message = FacebookBtn.GetComponent<UIButtonMessage>();
			if ( message != null )
			{
				message.functionName = "PromptFacebookLogin";
			} // End if
		} // End else
	} // End of Start
	
	/// <summary>
	/// Polls fbState each physics step because login and logout finish outside this panel and give
	/// no callback here.
	/// </summary>
	void FixedUpdate()
	{
		switch ( fbState )
		{
			case FBState.WaitForLogin:
			{
				
				if ( FacebookClass.IsLoggedIn() == true )
				{
					// Leaves WaitForLogin at once so that later steps do not send the bind request
					// again while the server reply is pending.
					fbState = FBState.WaitForBind;
					
					DataManager.accessor.bindAccountToFacebook( ( DP_RESULT res ) =>
				        {
							// Then show the player to link the account to facebook
							if ( _panelFacebook == null )
							{
								// Load prefab
								GameObject loadFacebookObj = NGUITools.AddChild( transform.parent.gameObject, Resources.Load( "2D/Prefab/Common/Panel_Facebook" ) as GameObject );
								_panelFacebook = loadFacebookObj.GetComponent<PanelFacebook>();
							} // End fi
							
							// The Facebook ID already belongs to another account, so the panel
							// offers ReloginWithFacebookID; fbState stays WaitForBind on this
							// branch.
							if ( res == DP_RESULT.ERR_FBID_ALREADY_BINDED )
							{
								// Show new window to login with the facebook id
								_panelFacebook.Initialize(gameObject);
								_panelFacebook._funcToCall = "ReloginWithFacebookID";
								
								_panelFacebook._titleLabel.text = Text.Get( "Facebook_Login_Title" );
								_panelFacebook._descLabel.text = Text.Get( "Facebook_Bind_Prompt" );
								_panelFacebook.SetDelete( true );
							} // End if
							else
							{
								// Show login response
								_panelFacebook.Initialize(gameObject);
								_panelFacebook.HideRejectButton( true );
								// Success text for OK; otherwise the common server error message
								// if WebClient classes the result as a server error, and a generic
								// failure text if not.
								_panelFacebook._descLabel.text = ( res == DP_RESULT.OK ) ? Text.Get( "Facebook_Login_Successful" ) : ( WebClient.isServerError( res ) ? AppInit.serverErrorMsg : Text.Get( "SeqTitle_1136" ) );
								_panelFacebook.SetDelete( true );
								
								// Only after a successful bind does the button switch over to
								// logout.
								if ( res == DP_RESULT.OK )
								{
									FacebookBtnLabel.text = "Logout";
									UIButtonMessage message = FacebookBtn.GetComponent<UIButtonMessage>();
									if ( message != null )
									{
										message.functionName = "PromptFacebookLogout";
									} // End if
								} // End if
								
								fbState = FBState.Inactive;
							} // End else
				        } );
				} // End if
				
			} break;
			case FBState.WaitForLogout:
			{
				// Keeps calling ReturnToTitle on every step while the logged-out state holds.
				if ( FacebookClass.IsLoggedIn() == false )
				{
					ReturnToTitle();
				} // End if
			} break;
		} // End switch
		
	} // End of FixedUpdate

	void OnDisable()
	{
		SaveSetting();
	}

	/// <summary>
	/// Applies the raw slider value to the BGM player, but only when the 0–10 step changes; 0.46
	/// and 0.54 both round to 5, so moving between them does nothing.
	/// </summary>
	public void OnBGMSliderChange(float vol)
	{
		int newBGMVol = (int)Mathf.Round(vol * 10.0f);
		if(_bInit && _curBGMVol != newBGMVol)
		{
			_curBGMVol = (int)Mathf.Round(vol * 10.0f);
			_volBGMLabel.text = _curBGMVol.ToString();
			_volBGM.sliderValue = vol;
			SoundManager.GetBgmPlayer().SetUserBGMVolume(vol);
		}
	}

	/// <summary>
	/// Plays the touch sound after setting the new volume so the user hears the result.
	/// </summary>
	public void OnSESliderChange(float vol)
	{
		int newSEVol = (int)Mathf.Round(vol * 10.0f);
		if (_bInit && _curSEVol != newSEVol)
		{
			_curSEVol = newSEVol;
			_volSELabel.text = _curSEVol.ToString();
			_volSE.sliderValue = vol;
			SoundManager.GetSePlayer().SetUserSEVolume(vol);
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH", 1 );
		}
	}

	/// <summary>
	/// Stops the previous preview before playing a new one so previews do not overlap; the integer
	/// Range excludes its upper bound, so any entry of voiceId can be picked.
	/// </summary>
	public void OnVoiceSliderChange(float vol)
	{
		int newVoiceVol = (int)Mathf.Round(vol * 10.0f);
		if(_bInit && _curVoiceVol != newVoiceVol)
		{

			_curVoiceVol = newVoiceVol;
			_volVoiceLabel.text = _curVoiceVol.ToString();
			_volVoice.sliderValue = vol;

			SoundManager.GetSePlayer().SetUserVoiceVolume(vol);
			var id = voiceId[UnityEngine.Random.Range(0, voiceId.Length)];
			var clipName = string.Format( "VOICE_{0:D5}", id );

			if(_currentVoice != null)
				_currentVoice.Stop();
			_currentVoice = SoundManager.GetSePlayer().PlayVoice(clipName, Vector3.zero, 1.0f);
		}
	}

	private bool pushInfo;
	/// <summary>
	/// Flips the flag and stores it in both the player's options and PlayerPrefs, keeping the two
	/// in step as Start left them.
	/// </summary>
	void SelectPushInfo( GameObject obj )
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		pushInfo = !pushInfo;
		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.USE_PUSH_NOTIFY, pushInfo);
		PlayerPrefs.SetInt( "PushEnable", pushInfo?1:0 );
		UpdatePushInfoButton();
	}
	
	void SelectHDInfo( GameObject obj )
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		// -1 means Start found no "HD" key, so there is nothing to prompt for.
		if(_activeHD == -1)
		{
			DebugUtils.LogError("Active HD does not exist");
			return;
		}
		PromptHD();
	}
	
	void PromptHD()
	{
		// Puts a confirmation dialog under this panel, offset on the z axis.
		GameObject panelObj = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		panelObj.transform.localPosition = new Vector3( 0.0f, 0.0f, -200f );
		var _cmDialog	= panelObj.GetComponent<PanelCommonDialog>();
		_cmDialog.SetCommonDialog((result) => {
			// On confirm, stores HD as 1, removes the AtlasReplacer object if there is one and
			// restarts at TitleTop.
			if(result) {
				// reload HD
				PlayerPrefs.SetInt("HD",1);
				
				_cmDialog.Dismiss(true);
				
				GameObject atlasObj = GameObject.FindGameObjectWithTag("AtlasReplacer");
				if ( atlasObj != null ) 
					Destroy( atlasObj );
					
				SequenceManager.ChangeSequence( "TitleTop", TransitionType.None );
			}
			else {
				SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
				_cmDialog.Dismiss(true);
			}
		},
		PanelCommonDialog.TitleType.CommonBase, Text.Get("HD_Download_Warning_Title"), Text.Get("HD_Download_Warning_Body_2")
		, true, true);
	}

	/// <summary>
	/// On confirm, changes to TitleTop and then deletes every top-level .dat, .bin, .data, .data2
	/// and .data3 file in the documents folder; the dialog is dismissed in both branches.
	/// </summary>
	void SelectRefreshData()
	{
		GameObject panelObj = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		panelObj.transform.localPosition = new Vector3( 0.0f, 0.0f, -200f );
		var _cmDialog	= panelObj.GetComponent<PanelCommonDialog>();
		_cmDialog.SetCommonDialog((result) => {
			if(result) {
				SequenceManager.ChangeSequence("TitleTop", TransitionType.None);
				string[] datFilePaths = System.IO.Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.dat", System.IO.SearchOption.TopDirectoryOnly);
				string[] binFilePaths = System.IO.Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.bin", System.IO.SearchOption.TopDirectoryOnly);
				string[] dataFilePaths = System.IO.Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.data", System.IO.SearchOption.TopDirectoryOnly);
				string[] data2FilePaths = System.IO.Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.data2", System.IO.SearchOption.TopDirectoryOnly);
				string[] data3FilePaths = System.IO.Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.data3", System.IO.SearchOption.TopDirectoryOnly);
				
				foreach (string filePath in datFilePaths)
					System.IO.File.Delete(filePath);
				foreach (string filePath in binFilePaths)
					System.IO.File.Delete(filePath);
				foreach (string filePath in dataFilePaths)
					System.IO.File.Delete(filePath);
				foreach (string filePath in data2FilePaths)
					System.IO.File.Delete(filePath);
				foreach (string filePath in data3FilePaths)
					System.IO.File.Delete(filePath);
			}
			else {
				SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
			}
			_cmDialog.Dismiss(true);
		},
		PanelCommonDialog.TitleType.CommonBase, Text.Get("Settings_v2_Refresh_Data_Title"), Text.Get("Settings_v2_Refresh_Data_Message")
		, true, true);
	}
	/// <summary>
	/// UpdateColor gets the flag, and the label uses text key 159 when it is on and 158 when it is
	/// off; every toggle below uses the same pair.
	/// </summary>
	void UpdatePushInfoButton()
	{
		_btnPushInfo.UpdateColor( pushInfo );
		
		_labelPushInfo.text = pushInfo ? Text.Get( "U_PanelSoundSetting_159" ) : Text.Get( "U_PanelSoundSetting_158" );
	}
	
	private bool pushRecover;
	void SelectPushAP( GameObject obj )
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		pushRecover = !pushRecover;
		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER, pushRecover);
		PlayerPrefs.SetInt( "PushRecover", pushRecover?1:0 );
		UpdatePushApButton();
	}
	void UpdatePushApButton()
	{
		_btnPushAp.UpdateColor( pushRecover );
		
		_labelPushAp.text = pushRecover ? Text.Get( "U_PanelSoundSetting_159" ) : Text.Get( "U_PanelSoundSetting_158" );
	}
	
	private bool pushRaid;
	void SelectPushRaid( GameObject obj )
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		pushRaid = !pushRaid;
		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.NOTIFY_RAID_RESCUE, pushRaid);
		PlayerPrefs.SetInt( "PushRaid", pushRaid?1:0 );
		UpdatePushRaidButton();
	}
	
	void SelectLanguageSetting()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		_rootObject.SendMessage("SetLanguageSetting");
	}
	
	
	void UpdatePushRaidButton()
	{
		_btnPushRaid.UpdateColor( pushRaid );
		
		_labelPushRaid.text = pushRaid ? Text.Get( "U_PanelSoundSetting_159" ) : Text.Get( "U_PanelSoundSetting_158" );
	}
	
	bool	onEffect;
	void SelectPerformance( GameObject obj )
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		onEffect = !onEffect;
		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.ON_EFFECT, onEffect);
		PlayerPrefs.SetInt( "OnEffect", onEffect?1:0 );
		UpdateEffectButton();
	}
	
	void UpdateEffectButton()
	{
		_btnOnEffect.UpdateColor( onEffect );
		
		_labelOnEffects.text = onEffect ? Text.Get( "U_PanelSoundSetting_159" ) : Text.Get( "U_PanelSoundSetting_158" );
	}
	
	void SelectGoToKamcord()
	{
		KamcordManager.mgr.ShowWatchView();
	}
	
	bool	onKamcord;
	void SelectKamcoordRecording( GameObject obj )
	{
		// When recording is unsupported, shows a notice and forces the flag off instead of
		// toggling it; the flag is still written to player data and PlayerPrefs afterwards.
		if (!KamcordManager.mgr.IsDeviceSupported)
		{
			GameObject panelObj = NGUITools.AddChild(transform.parent.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			panelObj.name ="Panel_Common";
			PanelCommonDialog panel = panelObj.GetComponent<PanelCommonDialog>();
			panel.SetCommonDialog((ret) =>
		    {
				// The dialog may outlive this panel, so a destroyed owner, which Unity compares
				// equal to null, makes the callback return early.
				DebugUtils.Assert(this != null,"Lambda execution , Object is NULL");
				if(this == null)
				{
					return;
				}
				panel.Dismiss();
			}, 
			PanelCommonDialog.TitleType.None, string.Empty, Text.Get( "Option_Video_NotSupported" ),
			true, false );
			onKamcord = false;
		}
		else
		{
			onKamcord = !onKamcord;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.ON_KAMCORD, onKamcord);
		PlayerPrefs.SetInt( "OnKamcord", onKamcord?1:0 );
		UpdateKamcordButton();
	}
	
	void UpdateKamcordButton()
	{
		_btnOnKamcord.UpdateColor( onKamcord );
		
		_labelOnKamcord.text = onKamcord ? Text.Get( "U_PanelSoundSetting_159" ) : Text.Get( "U_PanelSoundSetting_158" );
	}

	/// <summary>
	/// Returns before doing anything if there is no accessor, so the volumes are then not saved
	/// either.
	/// </summary>
	public void SaveSetting()
	{
		if(DataManager.accessor == null)
		{
			return;
		}

		// Stores the raw 0–1 slider values that Awake reads back, and Save writes them to disk at
		// once.
		PlayerPrefs.SetFloat("BGMVol", _volBGM.sliderValue);
		PlayerPrefs.SetFloat("SEVol", _volSE.sliderValue);
		PlayerPrefs.SetFloat("VoiceVol", _volVoice.sliderValue);
		PlayerPrefs.Save();

		// The non-blocking progress icon stays on until the server replies to the option-flag
		// update.
		SequenceManager.ShowProgressIconNonBlock(true);
		DataManager.accessor.updateOptionFlag(( DP_RESULT res ) =>
	        {
				SequenceManager.ShowProgressIconNonBlock(false);
	        }
		);

	}

	// When pressing the login with facebook button
	public void PromptFacebookLogin()
	{
		// Reuses the open Facebook panel; once it has been destroyed, Unity's null check passes
		// and a fresh prefab is loaded under the parent.
		if ( _panelFacebook == null )
		{
			// Load prefab
			GameObject loadFacebookObj = NGUITools.AddChild( transform.parent.gameObject, Resources.Load( "2D/Prefab/Common/Panel_Facebook" ) as GameObject );
			_panelFacebook = loadFacebookObj.GetComponent<PanelFacebook>();
		} // End if
		
		_panelFacebook.Initialize(gameObject);
		// Names the method on this object that the panel is given for the user's answer;
		// BindFacebook takes that answer as a bool.
		_panelFacebook._funcToCall = "BindFacebook";
		
		_panelFacebook._titleLabel.text = Text.Get( "Facebook_Login_Title" );
		_panelFacebook._descLabel.text = Text.Get( "Facebook_Ingame_Prompt" );
		_panelFacebook.SetDelete( true );
	} // End of PromptFacebookLogin
	
	// When confirming to login
	void BindFacebook( bool accept )
	{
		if ( accept == true )
		{
			// Sets the state before starting login so FixedUpdate is already waiting when login
			// completes.
			fbState = FBState.WaitForLogin;
			FacebookClass.Login();
		} // End if
		else
		{
			// Declining only closes the panel; fbState is left unchanged.
			if ( _panelFacebook.gameObject != null )
				Destroy( _panelFacebook.gameObject );
		} // End else
	} // End of BindFacebook
	
	// When relogin with facebook
	
	void ReloginWithFacebookID( bool accept )
	{
		if ( accept == true )
		{
			// Try relogin
			SequenceManager.ChangeSequence( "TitleTop" );
		} // End if
		else
		{
			// Declining restores the session ID kept under "Old_SID" and logs out; fbState is
			// still WaitForBind, so FixedUpdate does not send the player to the title.
			PlayerPrefs.SetString( "SID", PlayerPrefs.GetString( "Old_SID" ) );

			// Lets cancel the login
			FacebookClass.Logout();
		} // End else
	} // End of ReloginWithFacebookID
	
	void ReturnToTitle()
	{
		// Releases all asset bundles before the sequence change back to the title.
		AssetBundleManager.Get().ReleaseAll( true );
		SequenceManager.ChangeSequence( "TitleTop" );
	}
	
	// When pressing the logout with facebook id
	// Just logout first
	public void PromptFacebookLogout()
	{
		if ( _panelFacebook == null )
		{
			// Load prefab
			GameObject loadFacebookObj = NGUITools.AddChild( transform.parent.gameObject, Resources.Load( "2D/Prefab/Common/Panel_Facebook" ) as GameObject );
			_panelFacebook = loadFacebookObj.GetComponent<PanelFacebook>();
		} // End if
		
		_panelFacebook.Initialize(gameObject);
		_panelFacebook._funcToCall = "LogoutFacebook";
		
		_panelFacebook._titleLabel.text = Text.Get( "Facebook_Logout_Title" );
		_panelFacebook._descLabel.text = Text.Get( "Facebook_Logout_Prompt" );
		// The logout prompt hides the Facebook icon, unlike the login prompts.
		_panelFacebook.HideFBIcon( true );
		_panelFacebook.SetDelete( true );
	} // End of PromptFacebookLogout
	
	void LogoutFacebook( bool accept )
	{
		if ( accept == true )
		{
			// fbState becomes WaitForLogout, and FixedUpdate returns to the title once the logout
			// is seen.
			FacebookClass.Logout();
			fbState = FBState.WaitForLogout;
			
			// Removes the stored session, user and Facebook keys before the player is sent back to
			// the title.
			PlayerPrefs.DeleteKey( "SID" );
			PlayerPrefs.DeleteKey( "UID" );
			PlayerPrefs.DeleteKey( "AcceptFacebook" );
			PlayerPrefs.DeleteKey( "FriendID" );
		} // End if
		else
		{
			if ( _panelFacebook.gameObject != null )
				Destroy( _panelFacebook.gameObject );
		} // End else
	} // End of LogoutFacebook

} // End of PanelSettings
