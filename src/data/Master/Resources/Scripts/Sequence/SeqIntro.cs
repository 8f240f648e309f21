/*
 * Runs the first part of the game's tutorial as a per-frame state machine. Start reads the saved
 * tutorial step, loads this language's intro script and picks an entry point: either the intro
 * animation with tutorial asset-bundle downloads queued behind it, or straight into the scripted
 * dialog. Update moves `_state` forward by polling the animation, the dialog and the download
 * queue, and server callbacks and dialog button handlers also set `_state`. Naming is driven by
 * string commands arriving in SequenceCommand. The name is checked locally, confirmed and sent to
 * the server, and then option flags are reset and the player is asked whether to skip the rest of
 * the tutorial.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SeqIntro : MonoBehaviour
{
	/// <summary>
	/// States read by Update's switch. GetTutorialFiles and Proceed have no case there; they mark a
	/// wait for a server callback, which sets the next state. Max falls to default and
	/// TutorialResponse has an empty case, so in both Update does nothing more.
	/// </summary>
	private enum SeqState
	{
		GameDataInitWait,
		GetTutorialFiles,
		Introduction,
		LoadingDramaData,
		NameEntry,
		Comment,
		GamePrologue,
		Proceed,
		SkippingTutorial,
		Max,
		TutorialResponse,
	};

	/// <summary>
	/// Returned by CheckPlayerNameValid. SetNameErrorDialog gives BannedErr and LengthErr their own
	/// messages and shows the character message for any other value.
	/// </summary>
	private enum NameCheckResult
	{
		OK,
		LengthErr,
		CharErr,
		BannedErr,
	};

	private PanelCommonDialog _skipTutorialDialog = null;
	public PanelTutorialDialog _tutorialDialog;
	public Animation _nullIntroEvent;
	public GameObject _nullCommonDialog;
	public GameObject _nullDLIcon;

	/// <summary>
	/// One entry per line of the blacklist resource, matched case-insensitively as a substring of
	/// the name with its spaces removed.
	/// </summary>
	private string[] _bannedText;

	public GameObject _nullTxtInput;
	public UIButton _selectRandomName;
	public UIButton _decideName;
	public UIInput _inputName;
	private bool _skipTutorial;
	private GameObject _atlasReplacer;
	public GameObject _AtlasPrefab;
	/// <summary>
	/// Changed by Update, by server callbacks and by dialog button handlers; callbacks that run
	/// later than expected can overwrite a state set in between.
	/// </summary>
	private SeqState _state = SeqState.GameDataInitWait;
	private TextAsset _dramaTxt = null;
	/// <summary>
	/// Last non-empty name shown in the field, restored by OnSubmitName when the player submits an
	/// empty field.
	/// </summary>
	private string _tmpName;
	private int _randomNameIdx;
	/// <summary>
	/// Cleared in every LateUpdate, so SelectRandom advances at most once per frame even if several
	/// click events arrive.
	/// </summary>
	private bool _selectRandom;
	/// <summary>
	/// True from StartDataDownload until CheckDownload sees an empty request queue; also read on
	/// quit for analytics.
	/// </summary>
	private bool _onDownload = false;
	private string[] _randomNames;

	private int _skipStep;
	private int _step;

	private void Start()
	{
		// banned text
		TextAsset bannedTextResource = Resources.Load( "CC_Black_Listed_Words" ) as TextAsset;
		_bannedText = bannedTextResource.text.Split( '\n' );

		// name: the field submits to OnSubmitName, as the prefab wired it
		_inputName.eventReceiver = gameObject;
		_inputName.functionName = "OnSubmitName";
		// The Facebook name is offered first only when it is 6 characters or fewer, the same limit
		// CheckPlayerNameValid applies, so the first suggestion can pass the length check.
		if( FB.IsLoggedIn && FacebookClass.IsNameObtained() && FacebookClass.GetName().Length <= 6) {
			_randomNames = new string[] { FacebookClass.GetName(),
				Text.Get( "SeqIntro_1158" ), Text.Get( "SeqIntro_1159" ), Text.Get( "SeqIntro_1160" ), Text.Get( "SeqIntro_1161" ),
				Text.Get( "SeqIntro_1162" ), Text.Get( "SeqIntro_1163" ), Text.Get( "SeqIntro_1164" ),	Text.Get( "SeqIntro_1165" ),
				Text.Get( "SeqIntro_1166" ), Text.Get( "SeqIntro_1167" ), Text.Get( "SeqIntro_1168" ),	Text.Get( "SeqIntro_1169" ),
				Text.Get( "SeqIntro_1170" ), Text.Get( "SeqIntro_1171" ), Text.Get( "SeqIntro_1172" ), Text.Get( "SeqIntro_1173" ),
				Text.Get( "SeqIntro_1174" ), Text.Get( "SeqIntro_1175" ), Text.Get( "SeqIntro_1176" ), Text.Get( "SeqIntro_1177" )
			};
			_randomNameIdx = 0;
		} else {
			_randomNames = new string[] {
				Text.Get( "SeqIntro_1158" ), Text.Get( "SeqIntro_1159" ), Text.Get( "SeqIntro_1160" ), Text.Get( "SeqIntro_1161" ),
				Text.Get( "SeqIntro_1162" ), Text.Get( "SeqIntro_1163" ), Text.Get( "SeqIntro_1164" ), Text.Get( "SeqIntro_1165" ),
				Text.Get( "SeqIntro_1166" ), Text.Get( "SeqIntro_1167" ), Text.Get( "SeqIntro_1168" ), Text.Get( "SeqIntro_1169" ),
				Text.Get( "SeqIntro_1170" ), Text.Get( "SeqIntro_1171" ), Text.Get( "SeqIntro_1172" ), Text.Get( "SeqIntro_1173" ),
				Text.Get( "SeqIntro_1174" ), Text.Get( "SeqIntro_1175" ), Text.Get( "SeqIntro_1176" ), Text.Get( "SeqIntro_1177" )
			};
			// The int overload of Random.Range excludes the upper bound, so with 20 names the
			// start index is 0 to 19.
			_randomNameIdx = UnityEngine.Random.Range( 0, _randomNames.Length );
		}


		_step = 0;

		// The download icon and the name-entry field stay hidden until StartDataDownload and the
		// "ShowNameDialog" command turn them on.
		_nullDLIcon.SetActive( false );
		_nullTxtInput.SetActive( false );
		_skipTutorialDialog = null;
		_selectRandom = false;

		// 最初のチュートリアルのstep取得
		TutorialManager.TutorialStep nowTutorialStep = TutorialManager.GetCurrentTutorialStep();

		// LOAD DRAMA DATA
		switch( Text.Language )
		{
			case Language.ENGLISH:
			case Language.JAPANESE:
				_dramaTxt = Resources.Load("Data/Drama/main0-Av01") as TextAsset;
				break;
			case Language.FRENCH:
				_dramaTxt = Resources.Load("Data/Drama/main0-Av01_FR") as TextAsset;
				break;
		}
		// LOADS THE DRAMA
		if( nowTutorialStep == TutorialManager.TutorialStep.IntroEnd ){
			_tutorialDialog.LoadDramaData( _dramaTxt.text, "2" );
			_tutorialDialog.HidePanel();
			_nullIntroEvent.gameObject.SetActive(false);
		} else {
			_tutorialDialog.LoadDramaData( _dramaTxt.text, "1" );
			_tutorialDialog.HidePanel();

			if( nowTutorialStep == TutorialManager.TutorialStep.UserNameEntry ){
				_nullIntroEvent.gameObject.SetActive( false );
			}
		}
		_state = SeqIntro.SeqState.GameDataInitWait;

		SequenceManager.ShowProgressIcon( true );
		DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
		// Unity's overloaded equality reports a destroyed MonoBehaviour as null, so this stops
		// Start from touching a destroyed component.
		if (this == null)
		{
			return;
		}
		SequenceManager.ShowProgressIcon(false);
		SequenceManager.FinishTransition();

		// Steps at or before Intro, by the numeric order of TutorialStep, still see the animation;
		// later steps resume the tutorial directly.
		if (nowTutorialStep <= TutorialManager.TutorialStep.Intro)
		{
			// 遊撃隊Intro（降ってくるアニメーションから）
			if (_nullIntroEvent.GetComponent<PanelIntroEvent>() == null) _nullIntroEvent.gameObject.AddComponent<PanelIntroEvent>();	// the timeline the scene held on the intro animation
			_nullIntroEvent.Play();
			SoundManager.GetBgmPlayer().Play( "BGM_PROLOGUE" );

			// The file-list callback ignores its result code. It starts the downloads and only
			// then switches to Introduction, so Update does not test the animation before the list
			// has arrived.
			_state = SeqIntro.SeqState.GetTutorialFiles;

			DataManager.accessor.getTutorialBundleFiles((DP_RESULT res, List<string> list) => {
				StartDataDownload(list);
				_state = SeqIntro.SeqState.Introduction;
			});
		}
		else
		{
			// チュートリアル開始
			TutorialManager.StartTutorial(nowTutorialStep, false);
			_state = SeqIntro.SeqState.LoadingDramaData;
		}
	}

	/// <summary>
	/// Reuses the dialog if one is open and otherwise creates it. It asks the first skip question,
	/// and the button press goes back to this object through the method name "ConfirmSkipTutorial".
	/// Update calls this after the post-naming lines finish.
	/// </summary>
	private void CreateTutorialSkipDialogue() {
		if (_skipTutorialDialog == null)
		{
			GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			_skipTutorialDialog = obj.GetComponent<PanelCommonDialog>();
			_skipTutorialDialog.EnableTweener(true);
		}
		string title = Text.Get( "SkipTutorial_Popup_Title" );
		string body =  Text.Get( "SkipTutorial_Popup_Body" ) ;

		_skipTutorialDialog.SetCommonDialog( this.gameObject, "ConfirmSkipTutorial", PanelCommonDialog.TitleType.CommonBase, title, body, true, true, new Vector2(500,400), new Vector2(30,30) );

		_skipTutorialDialog.SetOKButtonTxt( Text.Get( "PanelBattleGUI_345" ) );
		_skipTutorialDialog.SetCancelButtonTxt( Text.Get( "PanelBattleGUI_346" ) );
	}

	/// <summary>
	/// The button is told apart by comparing its label with the localized OK text. OK reuses the
	/// same dialog to ask a second confirmation, answered in SkipTutorial(string). Any other label
	/// records "don't skip" and goes straight to GamePrologue.
	/// </summary>
	public void ConfirmSkipTutorial( string buttnName )
	{
		if (buttnName == Text.Get("PanelBattleGUI_345"))
		{
			if (_skipTutorialDialog == null)
			{
				GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				_skipTutorialDialog = obj.GetComponent<PanelCommonDialog>();
				_skipTutorialDialog.EnableTweener(true);
			}
			string title = Text.Get("SkipTutorial_Popup_Title");
			string body = Text.Get("SkipTutorial_Confirm_Body");

			_skipTutorialDialog.SetCommonDialog(this.gameObject, "SkipTutorial", PanelCommonDialog.TitleType.CommonBase, title, body, true, true);

			_skipTutorialDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
			_skipTutorialDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
		}
		else
		{
			PlayerPrefs.SetInt( "SkipTutorial", 0 );
			_skipTutorial = false;
			_skipTutorialDialog.Dismiss ();
			_skipTutorialDialog = null;
			_state = SeqIntro.SeqState.GamePrologue;
		}
	}
  
    /// <summary>
    /// Final answer to the skip question. It stores the choice in PlayerPrefs and in
    /// `_skipTutorial`, which the GamePrologue case reads to choose between skipping and
    /// proceeding.
    /// </summary>
    public void SkipTutorial( string buttnName )
	{
		if( buttnName == Text.Get( "PanelBattleGUI_345" ) ){
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			_skipTutorial = true;
			PlayerPrefs.SetInt( "SkipTutorial", 1 );
		} else {
			SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
			_skipTutorial = false;
			PlayerPrefs.SetInt( "SkipTutorial", 0 );
		}
		_skipTutorialDialog.Dismiss();
		_skipTutorialDialog = null;
		_state = SeqIntro.SeqState.GamePrologue;
	}

	/// <summary>
	/// Each entry must contain a '/' before the extension dot. For example, "chara/ch001.unity3d"
	/// gives path "chara" and name "ch001", which is requested from "Bundle/chara" at low priority.
	/// </summary>
	private void StartDataDownload( List<string> files )
	{
		//延期される可能性のあるロード開始
		EventTracker.TrackEvent("Pre Tutorial", "Tutorial DLC Start", 1);
		_onDownload = true;
		_nullDLIcon.SetActive(true);

		// Tutorial downloads retry on failure without asking the player. OnDisable and a
		// successful name submission switch back to QueryRetry.
		AssetBundleManager.Get().SetDownloadErrorHandle( AssetBundleManager.ErrorHandleMode.TutorialForceRetry );

		// Keeps the device awake while downloads run. The NameEntry state, a successful name
		// submission and OnDisable release it.
		NativePlugin.AvoidIdleTimer( true );

		foreach(var i in files)
		{
			int slashIndex = i.LastIndexOf('/');
			int extensionIndex = i.LastIndexOf('.');

			string path = i.Substring( 0, slashIndex );
			string name = i.Substring( slashIndex + 1, extensionIndex - ( slashIndex + 1) );

			AssetBundleManager.Get().DownloadRequest( daFile.getTypeByPath(path), "Bundle/" + path, name, AssetBundleManager.ePriority.Low, false );
		}
	}
	
	void OnDisable()
	{
		AssetBundleManager.Get().SetDownloadErrorHandle( AssetBundleManager.ErrorHandleMode.QueryRetry );
		NativePlugin.AvoidIdleTimer( false );
	}

	/// <summary>
	/// Checks the whole AssetBundleManager queue, not only the requests made here, so the end event
	/// waits for any other pending loads too.
	/// </summary>
	private void CheckDownload()
	{
		if (_onDownload && AssetBundleManager.Get().GetLoadRequestNum() == 0)
		{
			_nullDLIcon.SetActive(false);
			_onDownload = false;
			EventTracker.TrackEvent("Pre Tutorial", "Tutorial DLC End", 1);
		}
	}

	private void Update()
	{
		if (_onDownload) {
			CheckDownload();
		}

		switch( _state )
		{
			// Runs the parameterless SkipTutorial once; it moves to TutorialResponse, so the next
			// frames idle.
			case SeqState.SkippingTutorial:
				SkipTutorial();
				break;
			case SeqState.Introduction:
				if( _nullIntroEvent.isPlaying == false )
				{
					// Switching to Proceed before the server call keeps this block from sending
					// the request again on later frames. The callback starts IntroDrama and hands
					// over to LoadingDramaData.
					_state = SeqState.Proceed;
					DataManager.accessor.proceedTutorial( delegate(DP_RESULT res) {
						_nullIntroEvent.gameObject.SetActive(false);
						SoundManager.GetBgmPlayer().FadeOut( 4.0f );

						TutorialManager.StartTutorial(TutorialManager.TutorialStep.IntroDrama, false);
						_state = SeqIntro.SeqState.LoadingDramaData;
						_step++;
						}, 0 );
				}
				break;
			case SeqState.LoadingDramaData:
				// Waits for the dialog's textures before starting the event. A player at IntroEnd
				// goes straight to GamePrologue; everyone else goes to name entry.
				if( _tutorialDialog.IsTextureReady() )
				{
					_tutorialDialog.StartEvent(gameObject);
					TutorialManager.TutorialStep nowTutorialStep = TutorialManager.GetCurrentTutorialStep();
					if( nowTutorialStep == TutorialManager.TutorialStep.IntroEnd ){
						_state = SeqIntro.SeqState.GamePrologue;
					} else {
						_state = SeqIntro.SeqState.NameEntry;
					}
				}
				break;
			case SeqState.NameEntry:
				// Stays here until SetPlayerName changes the state, and lets the device sleep
				// again once all downloads are done.
				if (AssetBundleManager.Get().GetLoadRequestNum() == 0)
				{
					NativePlugin.AvoidIdleTimer(false);
				}
				break;
			case SeqState.Comment:
				// Moving to TutorialResponse first makes this block run once. It turns
				// notifications and effects on in PlayerPrefs and in the player's option flags,
				// sends the flags without blocking input, and then asks about skipping; that
				// dialog's answer sets GamePrologue.
				if( _tutorialDialog.IsEnd() )
				{
					_state = SeqState.TutorialResponse;

					PlayerPrefs.SetInt( "PushEnable", 1 );
					PlayerPrefs.SetInt( "PushRaid", 1 );
					PlayerPrefs.SetInt( "PushRecover", 1 );
					PlayerPrefs.SetInt( "OnKamcord", 0 );
					PlayerPrefs.SetInt( "OnEffect", 1 );
					DataManager.user.player.SetOptionFlag( OPTION_FLAGS.USE_PUSH_NOTIFY, true );
					DataManager.user.player.SetOptionFlag( OPTION_FLAGS.NOTIFY_RAID_RESCUE, true );
					DataManager.user.player.SetOptionFlag( OPTION_FLAGS.NOTIFY_FULL_RECOVER, true );
					// The Kamcord option flag follows device support, while the local "OnKamcord"
					// preference was set to 0 above either way.
					if( KamcordManager.mgr.IsDeviceSupported )
					{
						DataManager.user.player.SetOptionFlag( OPTION_FLAGS.ON_KAMCORD, true );
					}
					else
					{
						DataManager.user.player.SetOptionFlag( OPTION_FLAGS.ON_KAMCORD, false );
					}
					//エフェクト設定初期化
					DataManager.user.player.SetOptionFlag(OPTION_FLAGS.ON_EFFECT, true);
                    
                    SequenceManager.ShowProgressIconNonBlock( true );
					DataManager.accessor.updateOptionFlag( delegate(DP_RESULT res) {
						SequenceManager.ShowProgressIconNonBlock(false);
					}
					);
					CreateTutorialSkipDialogue();
				}
				break;
			case SeqState.TutorialResponse:
				break;
			case SeqState.GamePrologue:
				// Leaves the prologue only when the dialog has ended and every queued download has
				// finished.
				if( _tutorialDialog.IsEnd() && AssetBundleManager.Get().GetLoadRequestNum() == 0)
				{
					// For a skip, the dialog is hidden and the work is left to the
					// SkippingTutorial case on the next frame, behind a blocking progress icon.
					if( _skipTutorial ){
						_tutorialDialog.gameObject.SetActive( false);
						_state = SeqState.SkippingTutorial;
						SequenceManager.ShowProgressIcon( true );
						_skipStep = 42;
					}
					else{
						// Proceed blocks a repeat request while the server call is pending. The
						// callback marks IntroEnd, moves to the next tutorial sequence and parks
						// this object in Max.
						_state = SeqIntro.SeqState.Proceed;
						SequenceManager.ShowProgressIcon(true);
						DataManager.accessor.proceedTutorial( delegate(DP_RESULT res) {
							SequenceManager.FinishTransition();
							SequenceManager.ShowProgressIcon( false );
							TutorialManager.StartTutorial(TutorialManager.TutorialStep.IntroEnd, false);
							TutorialManager.NextTutorialSequence(true);
							SeqReward.ClearNewCardList();
							_state = SeqIntro.SeqState.Max;
						}, 2);
					}
				}
				break;
			default:
				break;
		}	
	}

	private void LateUpdate()
	{
		_selectRandom = false;
	}

	/// <summary>
	/// Only sets the flag; nothing reads it until the GamePrologue case runs.
	/// </summary>
	private void OnClickSkipTutorial()
	{
		_skipTutorial = true;
	}

	/// <summary>
	/// "ShowCommonDialog" opens the naming info popup, whose OK resumes the tutorial event.
	/// "ShowNameDialog" shows the input filled with the current suggestion. Other commands are
	/// ignored.
	/// </summary>
	private void SequenceCommand( string cmd )
	{
		if( cmd == "ShowCommonDialog" )
		{
            SetPlayerNameInfo();
		}
		else if( cmd == "ShowNameDialog" )
		{
			_nullTxtInput.SetActive( true );
			_inputName.text = _randomNames[_randomNameIdx];
			_tmpName = _inputName.text;
		}
		else if( cmd == "HidePanel" )
		{
			_tutorialDialog.HidePanel();
		}
	}

	/// <summary>
	/// The index wraps around: at 19 with 20 names, 19 + 1 = 20 and 20 % 20 = 0.
	/// </summary>
	private void SelectRandom()
	{
		if( _selectRandom ){
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		_selectRandom = true;

        _randomNameIdx ++;
		_randomNameIdx %= _randomNames.Length;
		_inputName.text = _randomNames[_randomNameIdx];
		_tmpName = _inputName.text;
	}

	/// <summary>
	/// Both buttons stay disabled until the confirmation or error dialog re-enables them, so a
	/// second submission can't start while one is pending.
	/// </summary>
	private void DecideInput()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		_selectRandomName.isEnabled = false;
        _decideName.isEnabled = false;
		_inputName.text = _inputName.text;
        SetPlayerName( _inputName.text );
	}

	/// <summary>
	/// Checks run in a fixed order: '&amp;', then emptiness after removing ASCII and full-width
	/// spaces, then length on the raw input. So "ab cdef" is 7 characters and fails even though it
	/// has 6 letters. Blocked words are matched against the lowercased text with spaces removed, so
	/// spacing out a word does not avoid a match; an entry equal to a single space is ignored.
	/// </summary>
	private NameCheckResult CheckPlayerNameValid( string input )
	{
		if( input.Contains( "&" ) )
		{
			return NameCheckResult.CharErr;
		}
		string checkText = input.Replace( " " , string.Empty );
		checkText = checkText.Replace( "　", string.Empty );
		if( checkText.Length == 0 ){
			return NameCheckResult.LengthErr;
		}

		// 文字数のチェック
		if( input.Length > 6 ){
			return NameCheckResult.LengthErr;
		}

		checkText = checkText.ToLower();
		for( int i=0; i<_bannedText.Length; i++ )
		{
			if( checkText.Contains(_bannedText[i].ToLower()) && _bannedText[i] != " ")
			{
				return NameCheckResult.BannedErr;
			}
		}

		return NameCheckResult.OK;
	}

	/// <summary>
	/// A valid name opens a confirmation while the state is Proceed. OK sends the name to the
	/// server. Success moves to Comment, cancels leftover downloads, restores the retry and sleep
	/// settings, hides the input and resumes the tutorial event. Cancel re-enables the buttons and
	/// returns to NameEntry.
	/// </summary>
	private void SetPlayerName( string input )
	{
        NameCheckResult isNameOk = CheckPlayerNameValid( input );
        if( isNameOk == NameCheckResult.OK ){
            _state = SeqState.Proceed;
			GameObject obj = NGUITools.AddChild( _nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			PanelCommonDialog panel = obj.GetComponent<PanelCommonDialog>();

			string text = Text.Get( "SeqIntro_1178" );
			text = text + "\n" + input + Text.Get( "SeqIntro_1179" );
			text += Text.Get( "SeqCompose_635" );
			panel.SetCommonDialog(
                delegate( bool ret )
                {
                    DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
                    if (this == null)
                    {
                        return;
                    }
                    panel.Dismiss();
					panel = null;

                    if( ret == true )
                    {
						SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
						_nullDLIcon.SetActive( false );
						SequenceManager.ShowProgressIcon( true );

						DataManager.accessor.proceedTutorialWithName( 
                            delegate(DP_RESULT res) 
                            {
		                        SequenceManager.ShowProgressIcon( false );
                                if( res == DP_RESULT.SUCCESS ){
                                    _state = SeqState.Comment;
		                            _step ++;
		                            if (AssetBundleManager.Get().GetLoadRequestNum() > 0)
									{
										AssetBundleManager.Get().CancelRequestAll();
									}
									AssetBundleManager.Get().SetDownloadErrorHandle(AssetBundleManager.ErrorHandleMode.QueryRetry);
									NativePlugin.AvoidIdleTimer(false);
									_nullTxtInput.SetActive(false);
									_tutorialDialog.SetPlayerName();
									_tutorialDialog.ResumeTutorialEvent();
								} else {
									// isNameOk is OK here, so SetNameErrorDialog shows the
									// character-error text, and `_state` stays Proceed.
									SetNameErrorDialog( isNameOk );
								}
                            }, 1, input, input );
                    } else {
						SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
						_selectRandomName.isEnabled = true;
                        _decideName.isEnabled = true;
						_state = SeqState.NameEntry;
					}
				},
				PanelCommonDialog.TitleType.None,
				"",
				text,
				true,
				true );

			panel.SetOKButtonTxt( Text.Get("PanelBattleGUI_345" ));
			panel.SetCancelButtonTxt( Text.Get("PanelBattleGUI_346" ));
		} else {
            SetNameErrorDialog( isNameOk );
		}
	}

	/// <summary>
	/// Single-button dialog. It only re-enables the name buttons and leaves `_state` as it was.
	/// </summary>
	private void SetNameErrorDialog( NameCheckResult res )
	{
		GameObject obj = NGUITools.AddChild( _nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		PanelCommonDialog panel = obj.GetComponent<PanelCommonDialog>();

		string errorText;
		if( res == NameCheckResult.BannedErr ){
			errorText = Text.Get( "Error_Invalid_Name_NG" );
		} else if( res == NameCheckResult.LengthErr ){
			errorText = Text.Get( "Error_Invalid_Name" );
		} else {
			errorText = Text.Get( "Error_Invalid_Name_Char" );
		}
        panel.SetCommonDialog(
			delegate( bool ret )
			{
                DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
                if (this == null)
                {
                    return;
                }
                SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		        panel.Dismiss();
				panel = null;
				_selectRandomName.isEnabled = true;
                _decideName.isEnabled = true;
			},
			PanelCommonDialog.TitleType.None,
			"",
			errorText,
			true,
			false );

		panel.SetOKButtonTxt( Text.Get( "U_Panel_Common_17" ) );
	}

	/// <summary>
	/// Shown for the "ShowCommonDialog" command; the tutorial event stays paused until the player
	/// presses OK.
	/// </summary>
	private void SetPlayerNameInfo()
	{
		GameObject obj = NGUITools.AddChild( _nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		PanelCommonDialog panel = obj.GetComponent<PanelCommonDialog>();

		string text = Text.Get( "SeqIntro_1180" );
		text += Text.Get( "SeqIntro_1181" );
		text += Text.Get( "SeqIntro_1182" );

        panel.SetCommonDialog (
			delegate( bool ret )
			{
                DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
                if (this == null)
                {
                    return;
                }
                SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		        panel.Dismiss ();
				panel = null;
				_tutorialDialog.ResumeTutorialEvent();
			},
			PanelCommonDialog.TitleType.TextOnly,
			Text.Get( "SeqIntro_1183" ),
			text,
			true,
			false );

		panel.SetOKButtonTxt( Text.Get( "U_Panel_Common_17" ) );
	}

	/// <summary>
	/// Submitting an empty field puts back the last non-empty name instead of leaving the field
	/// blank.
	/// </summary>
	private void OnSubmitName( string inputTxt )
	{
        if ( inputTxt == null || inputTxt == "" ){
			_inputName.text = _tmpName;
		} else {
            _inputName.text = inputTxt;
			_tmpName = inputTxt;
		}
	}
	
	/// <summary>
	/// Hands the skip to TutorialManager, sets its end-message flag, and parks this sequence in
	/// TutorialResponse.
	/// </summary>
	private void SkipTutorial()
	{
		TutorialManager.SkipTutorial();
		TutorialManager._showTutorialEndMsg = true;
		_state = SeqIntro.SeqState.TutorialResponse;
	}

	private void SkippingTutorial()
	{
	}

	/// <summary>
	/// Reports a quit only while tutorial downloads are still marked as running.
	/// </summary>
	private void OnApplicationQuit() {
		if (_onDownload != false) {
			EventTracker.TrackEvent("Pre Tutorial", "Quit During Tutorial DLC", 1);
		}
	}
}
