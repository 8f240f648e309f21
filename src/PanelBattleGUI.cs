/*
 * Drives the battle HUD. It runs the wave label, the boss warning, loot icons, the auto and fast
 * buttons, and the result panels, and it routes pause, options, give-up and flick character-select
 * through one mode flag. Unity calls Awake and then Start, which caches the manager singletons, so
 * every other method assumes Start has run. Update polls the Android back key, steps the
 * special-move hint state machine (armed by SetPilicaHelp) and slides the character-select panel.
 * Dialogs are spawned from Resources prefabs under _battleGuiRoot. They report back by method
 * name: PauseCallback, OptionsCallback, GiveUpCallback and selectPlayerChara_BackPanel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// バトルGUIスクリプト
/// </summary>
public class PanelBattleGUI : MonoBehaviour
{
	public Camera _guiCam = null;
	public GameObject _battleGuiRoot = null;						//!< バトルGUIルート
	public GameObject _nullTreasure = null;							//!< 戦利品アイコンNULL
	/// <summary>
	/// Indexed by the posNo passed to ProduceTreasureBox. Awake fills four slots when the inspector
	/// leaves the array empty.
	/// </summary>
	public Transform[] _treasurePos = null;							//!< 戦利品のポジション（レイドボスは複数使う）
	public UILabel _txtWaveInfo = null;								//!< WAVE進行状況
	public UILabel _autolabel = null;
	public UILabel _battlelabel = null;
	public GameObject _nullBossWarning = null;						//!< ボスWarning専用オブジェクト
	public Collider _pauseButton = null;							//!< ポーズボタン
	public Collider _fastButton = null;								//!< 高速ボタン
	public Collider _autoButton = null;
	public UIButton _rangeButton = null;							//!< 必殺アイコン
	public UIButton _skillButton = null;							//!< スキルアイコン
	public UISprite _fastSpriteBase = null;                        //!< 高速ボタンのベース画像
	public UISprite _fastSpriteLabel = null;                       //!< 高速ボタンのラベル画像
	public UILabel _fastSpeedLabel = null;                         //!< 高速ボタンの速さラベル（x1）
	public UISprite _autoSpriteBase = null;
	public UILabel _autoSpriteLabel1 = null;
	public UILabel _autoSpriteLabel2 = null;
	public GameObject _autoShineEffect = null;
	public GameObject _parentResult = null;							//!< リザルトの親オブジェクト
	public GameObject _panelResultWin = null;						//!< 勝利リザルト
	public GameObject _panelResultLose = null;						//!< 敗北リザルト
	public GameObject _nullAnchor = null;
	public GameObject _ModelTextureNode = null;						//!< 撮影用NULL
	/// <summary>
	/// Max means idle. Update does nothing for the hint until SetPilicaHelp moves it to Wait.
	/// </summary>
	private PilicaHelpState _pilicaState;							//!< ヘルプ状況
	/// <summary>
	/// Seconds left before the hint character appears. It counts down in Update only while the
	/// state is Wait.
	/// </summary>
	private float _pilicaCounter = 0.0f;							//!< 出現までのカウンタ
	/// <summary>
	/// Seconds left before the hint message shows. Zero or less means no message is pending, so it
	/// fires at most once per SetPilicaHelp call.
	/// </summary>
	private float _pilicaMsgCounter = 0.0f;							//!< メッセージ表示までのカウンタ
	/// <summary>
	/// Copies of the input flags taken when pausing, so that unpausing restores the same touch and
	/// SP-button state.
	/// </summary>
	private bool _preTouchFlag = false;                             //!< デフォルトのタッチ
	private bool _preSPButtonFlag = false;                          //!< デフォルトのSPボタンタッチ
	/// <summary>
	/// Length of the character-select slide in milliseconds, measured against wall-clock time in
	/// update_CharaSelect.
	/// </summary>
	private long _fPauseSelect_AnimAllTime = 200;                   //!< アニメ時間

	/// <summary>
	/// Both wait times are chosen in SetPilicaHelp and again each time a hint ends. The shorter one
	/// applies when the raid uses the super soul or usingSoul equals 3.
	/// </summary>
	readonly float _pilicaWaitTime = 22.0f;							//!< 出現までにかかる時間（秒）			//※独自ヒント表記変更用
	readonly float _superPilicaWaitTime = 13.0f;					//!< スーパー出現までにかかる時間（秒）		//※独自ヒント表記変更用

	public GameObject _autowinButton = null;
	public GameObject _autoloseButton = null;

	/// <summary>
	/// Only the most recent icon is kept, so IsEndTreasureEffect waits on the last one spawned and
	/// not on earlier ones.
	/// </summary>
	private TreasureIcon _lastTreasureIcon = null;					//!< 戦利品アイコンスクリプト[最後に発生させたもの]
	private PanelDisplayProfile _panelProfile = null;				//!< @add 0513

	/// <summary>
	/// Only Standby lets OnPauseButton and StartCharaSelectPanel open anything. The pause menu and
	/// the character select both set PauseMenu until they are closed.
	/// </summary>
	private enum eMode
	{
		Standby = 0,												//!< 待機中
		PauseMenu,													//!< ポーズメニュー
		SideMenu,													//!< サイドメニュー
	}
	
	private int _CommandCount;
	private eMode _mode;
	/// <summary>
	/// Starts at the default 0, so a first SetWaveNum with num 0 changes nothing.
	/// </summary>
	private int _nNowWave;												//!< waveカウント
	private PanelCommonDialog _pauseDialog = null;
	private PanelBattleMenu _battleMenu = null;						//!< ポーズメニュー
	private PanelBattleOptions _battleOptions = null;						//!< ポーズ・オプション
	private PanelCommonDialog _giveUpDialog = null;					//!< 降参ダイアログ
	private PanelPilicaHelp _pilicaHelp = null;						//!< ヘルプパネル

	private enum PilicaHelpState
	{
		Wait = 0,													//!< 待機モード（ヘルプまでのカウント）
		Helping,													//!< ヘルプ中
		Max,														//!< Max
	}
	
	GameObject _pauseSelectPlayerCharaPanel = null;			//!< ポーズ中のプレイヤーキャラ選択パネル
	/// <summary>
	/// Set true in selectPlayerChara before the unpause, so that PauseGame(false) passes false as
	/// the fourth EnableInput argument. It is reset to false once the panel is torn down.
	/// </summary>
	bool _bSelectPlayerChara = false;                       //!< キャラ選択をしたかフラグ（する前にpause解除が走るので用意）

	/// <summary>
	/// World position of the select panel's background, saved at creation and re-applied every
	/// animation frame so the background stays put while the panel slides.
	/// </summary>
	Vector3 _pauseSelectBG_GlobalPos;                       //!< キャラ選択背景のグローバル位置
	/// <summary>
	/// Set in CreateCharaSelect and cleared when the slide finishes. update_CharaSelect
	/// dereferences it while _bPauseSelect_AnimStart is true.
	/// </summary>
	private Transform _pauseSelectBG_trans = null;                   //!< PanelBattleオブジェクトのactive切ると失敗するのでここでもする

	/// <summary>
	/// Slide state for the character-select panel: the start time, the start and end local
	/// positions, and a flag that keeps update_CharaSelect running.
	/// </summary>
	bool _bPauseSelect_AnimStart = false;                   //!< アニメフラグ
	System.DateTime _fPauseSelect_AnimStartTime;            //!< アニメ開始時刻
	Vector3 _pauseSelect_StartPos;                          //!< 開始位置
	Vector3 _pauseSelect_EndPos;                            //!< 終了位置

	/// <summary>
	/// Non-null only when SetPilicaHelp was called with the message enabled. Only then does the
	/// Wait state check whether the boss is dead.
	/// </summary>
	daBattleRule _battleRule;

	BattleManager _battleManager;
	EnemyManager _enemyManager;
	InterfaceManager _interfaceManager;
	SePlayer _sePlayer;

	#region UIプロパティ

	public void Awake()
	{
		// A single space, not an empty string, so the label starts blank until SetWaveNum writes
		// the first wave.
		_txtWaveInfo.text = " ";
		// The fallback slots sit 60 units apart in a row at y 280, under _nullTreasure: slot 0 at
		// x -300, slot 1 at -240, slot 2 at -180, slot 3 at -120.
		if (_treasurePos.Length == 0) { _treasurePos = new Transform[4];	// the four treasure slots of the HUD (the scene held them)
			for (int i = 0; i < _treasurePos.Length; i++) { _treasurePos[i] = NGUITools.AddChild(_nullTreasure).transform; _treasurePos[i].localPosition = new Vector3(-300f + 60f * i, 280f, 0f); } }
		_autolabel.text = Text.Get("BattleParam_104");
		_battlelabel.text = Text.Get("BattleParam_105");

		_mode = eMode.Standby;

		_pilicaHelp = null;
		_pilicaCounter = 0.0f;
		_pilicaMsgCounter = 0.0f;

		// Max keeps the hint state machine in Update idle until a battle calls SetPilicaHelp.
		_pilicaState = PilicaHelpState.Max;

		_nullBossWarning.SetActive(false);

		_autowinButton.SetActive(false);
		_autoloseButton.SetActive(false);
	}

	public void Start()
	{
		// Managers are fetched here rather than in Awake, and later handlers such as PauseGame and
		// OnAutoButton use them without null checks.
		_battleManager = BattleManager.Get();
		_enemyManager = EnemyManager.Get();
		_interfaceManager = InterfaceManager.Get();
		_sePlayer = SoundManager.GetSePlayer();

		bool isTutorial = SequenceManager.IsTutorial();
		// The auto button's sprites, labels, collider and shine are turned on outside tutorials
		// and off inside them.
		DisplayAutoBattleBtn(!isTutorial);
		_CommandCount = 0;

		// This must come after DisplayAutoBattleBtn, which turns the shine on. Once the auto
		// button has ever been pressed, the stored key hides the shine in every later battle.
		if (PlayerPrefs.HasKey("PressedAuto"))
			_autoShineEffect.SetActive(false);
	}

	private void DisplayAutoBattleBtn(bool flag)
	{
		_autoSpriteBase.enabled = flag;
		_autoSpriteLabel1.enabled = flag;
		_autoSpriteLabel2.enabled = flag;
		_autoButton.collider.enabled = flag;
		_autoShineEffect.SetActive(flag);
	}

	public void Update()
	{
		// The back key goes through OnPauseButton, so it gets the same checks for battle sequence,
		// pause and disabled GUI as a tap on the pause button.
		if( SequenceManager.IsAndroidBack() && 
			SequenceManager.GetBlockFlag() == false &&
			_pauseDialog == null ) {
			OnPauseButton();
		}

		// 必殺ヘルパ
		switch( _pilicaState )
		{
			// Wait counts down both timers while a boss battle is running. It shows the message
			// when _pilicaMsgCounter reaches zero, and it calls the helper and moves to Helping
			// when _pilicaCounter does.
			case PilicaHelpState.Wait:	// 待つ
			{
				// 使用してはいけない
				bool bBossDead = false;
				// The boss-dead check runs only when a rule was captured and its p_help flag is
				// set. Otherwise a dead boss does not stop the countdown.
				if( _battleRule != null && _battleRule.p_help )
				{
					// 表示してもいい条件
					bBossDead = _enemyManager.isBossWave_BossDead();
				}

				// 今は条件が違うため停止する
				if ( bBossDead ||
					 !_enemyManager.IsBossMode() ||
					_battleManager.GetBattleSequence() != BattleManager.eBattleSeq.Battle )
				{
					// _pilicaHelp is non-null here, because Wait is entered only from
					// SetPilicaHelp, which creates it, or from Helping.
					_pilicaHelp.HidePilica();

					_pilicaState = PilicaHelpState.Max;
				}
				else
				{
					// メッセージ表示
					if ( _pilicaMsgCounter > 0.0f ) 
					{
						_pilicaMsgCounter -= Time.deltaTime;
						if ( _pilicaMsgCounter <= 0.0f ) 
						{
                            // With the default 22-second wait, the message counter starts at 20.
                            // The message therefore appears 20 seconds in, 2 seconds before the
                            // helper at 22 seconds. With the 13-second wait it appears at 11
                            // seconds.
                            _pilicaHelp.SetPilicaMsg(Text.Get("PanelBattleGUI_338"));
                        }
					}

                    // カウント開始
                    _pilicaCounter -= Time.deltaTime;
                    if (_pilicaCounter <= 0.0f)
                    {
                        _pilicaHelp.SetHelpPilica();
                        _pilicaState = PilicaHelpState.Helping;
                    }
				}
				break;
			}	
			// Helping ends in two ways. It leaves to Max with an exit animation when the boss
			// battle stops. When the helper reports it has finished, it re-arms the countdown and
			// returns to Wait, without re-arming the message.
			case PilicaHelpState.Helping:	// 必殺ヘルプ中
			{
				if ( !_enemyManager.IsBossMode() || _battleManager.GetBattleSequence() != BattleManager.eBattleSeq.Battle )
				{
					_pilicaHelp.SetPilicaOut();

					_pilicaState = PilicaHelpState.Max;
				}
				else if ( _pilicaHelp.IsPilicaHelpEnd() )
				{
					// カウンタリセット
//※独自ヒント表記変更用
					if( DataManager.raid.useSuperSoul ||
						DataManager.raid.usingSoul == 3 )
						_pilicaCounter = _superPilicaWaitTime;
					else
                        _pilicaCounter = _pilicaWaitTime;

					_pilicaState = PilicaHelpState.Wait;
				}
				break;
			}
		}

		// Runs every frame even while the battle is paused, since it returns at once unless a
		// slide is in progress.
		update_CharaSelect();
	}

	public void OnDestroy()
	{
		_lastTreasureIcon = null;
		_pauseDialog = null;
		_giveUpDialog = null;

		_pilicaHelp = null;
		
		_pauseSelectPlayerCharaPanel = null;
		_pauseSelectBG_trans = null;

		_battleManager = null;
		_enemyManager = null;
		_interfaceManager = null;
		_sePlayer = null;
	}
	#endregion

	#region Public メソッドプロパティ群

	/// <summary>
	/// 一旦hideする
	/// </summary>
	public void SetHide()
	{
		// Only the root is deactivated. Mode, pause state and the hint state are left as they are.
		_battleGuiRoot.SetActive(false);
	}

	/// <summary>
	/// ウェーブを設定する
	/// </summary>
	/// <param name="num">現在"何WAVE(num)目"</param>
	/// <param name="max">WAVE(max)人"中</param>
	public void SetWaveNum(int num,int max)
	{
		//同じでは切り替わりの演出がされないので判定する
		if ( _nNowWave != num ) {

			_nNowWave = num;
			// Wave 0 is recorded without text or animation, so a later call with 1 still counts as
			// a change.
			if ( _nNowWave > 0 ) {
				_txtWaveInfo.text = Text.Get("BattleParam_103") + " " + num + "/" + max;
				StartCoroutine(AnimWaveInfo());
			}
		}
	}

	/// <summary>
	/// Boss出現時にWarning演出する
	/// </summary>
	public void SetBossWarning()
	{
		// Each call starts its own coroutine, which shows the warning object and hides it again
		// 1.5 seconds later.
		StartCoroutine(AnimateBossWarning());
	}

	/// <summary>
	/// 必殺ヒント設定
	/// </summary>
	/// <param name="showPilicaMsg">ピリカメッセージ表示</param>
	public void SetPilicaHelp( bool showPilicaMsg )
	{
		// The hint panel is created once, under _nullAnchor, and reused by later calls.
		if ( _pilicaHelp == null ) 
		{
			GameObject panel = NGUITools.AddChild( _nullAnchor, Resources.Load("2D/Prefab/Battle/Panel_PilicaHelp") as GameObject );
			_pilicaHelp = panel.GetComponent<PanelPilicaHelp>();
		}
		
		// Calling this again while a hint is running restarts the countdown from the full wait
		// time.
		_pilicaState = PilicaHelpState.Wait;

		//カウンタリセット
//※独自ヒント表記変更用
		if( DataManager.raid.useSuperSoul ||
			DataManager.raid.usingSoul == 3 )
			_pilicaCounter = _superPilicaWaitTime;
		else
            _pilicaCounter = _pilicaWaitTime;

		if ( showPilicaMsg ) {
			// The message is scheduled 2 seconds before the helper appears, for example at 20
			// seconds with a 22-second wait.
			_pilicaMsgCounter = _pilicaCounter - 2.0f;		//約2秒後に表示	// 文字を出す
			_battleRule = DataManager.battle.rule;
		}
		else {
			// Zero disables the message, and a null rule turns off the boss-dead stop condition in
			// Update.
			_pilicaMsgCounter = 0;
			_battleRule = null;
		}
	}

	/// <summary>
	/// リザルトを表示する
	/// </summary>
	/// <param name="earning"></param>
	/// <param name="colosseum">闘技場モードフラグ</param>
	/// <returns>成功ーPanelResultWin/失敗ーnull</returns>
	public PanelResultWin SetPanelResultWin(daBattleEarning earning, bool timeup, bool colosseum=false)
	{
		// A new result panel is created under _parentResult on every call.
		GameObject child = NGUITools.AddChild(_parentResult, _panelResultWin );
		
		PanelResultWin panel = child.GetComponent<PanelResultWin>();
		
		panel.SetResult(earning, timeup, colosseum);	// 成功
		
		// DisableGUI also unpauses the battle, resets speed to 1 and hides the hint, so the result
		// screen runs at normal speed.
		DisableGUI();

		return panel;
	}

	/// <summary>
	/// 敗北リザルトを表示する
	/// </summary>
	/// <param name="overLine"></param>
	/// <param name="numRevival"></param>
	/// <returns>成功ーPanelResultLose/失敗ーnull</returns>
	public PanelResultLose SetPanelResultLose( bool overLine, int numRevival, int numStone, bool bRaidBoss, float addTime, bool CanContinue) 
	{
		GameObject child = NGUITools.AddChild(_parentResult, _panelResultLose );
		
		PanelResultLose panel = child.GetComponent<PanelResultLose>();
		
		panel.SetResult( overLine, numRevival, numStone, bRaidBoss, addTime, CanContinue );	// 成功
		
		DisableGUI();
		
		// Besides what DisableGUI does, the loss path returns the auto and fast buttons to their
		// off look. The fast label goes back to x 430 with no speed text, matching the reset
		// branch of OnFastPlayButton.
		_battleManager.SetAutoPlay( false );
		_autoSpriteBase.spriteName = "main_gui_button_base_10";
		_autoSpriteLabel1.color = _autoSpriteLabel2.color = new Color(0, 0, 0);
		_autoSpriteLabel1.effectColor = _autoSpriteLabel2.effectColor = new Color(1f, 1f, 1f);

        _battleManager.SetBattleSpeed(1f);
        _fastSpriteBase.spriteName = "main_gui_button_base_10";
        _fastSpriteLabel.spriteName = "btl_gui_logo_FF_01";
        _fastSpeedLabel.text = string.Empty;
        Vector3 fastSpriteLabelTransform = _fastSpriteLabel.gameObject.transform.localPosition;
        fastSpriteLabelTransform.x = 430f;
        _fastSpriteLabel.gameObject.transform.localPosition = fastSpriteLabelTransform;
		return panel;
	}

	/// <summary>
	/// This repeats the button reset of SetPanelResultLose, but fills the panel through
	/// SetPVPResult instead of the loss details.
	/// </summary>
	public PanelResultLose SetPanelResultPVPLose()
	{
		GameObject child = NGUITools.AddChild(_parentResult, _panelResultLose);

		PanelResultLose panel = child.GetComponent<PanelResultLose>();

		panel.SetPVPResult();

		DisableGUI();

		_battleManager.SetAutoPlay(false);
		_autoSpriteBase.spriteName = "main_gui_button_base_10";
		_autoSpriteLabel1.color = _autoSpriteLabel2.color = new Color(0, 0, 0);
		_autoSpriteLabel1.effectColor = _autoSpriteLabel2.effectColor = new Color(1f, 1f, 1f);

		_battleManager.SetBattleSpeed(1f);
		_fastSpriteBase.spriteName = "main_gui_button_base_10";
		_fastSpriteLabel.spriteName = "btl_gui_logo_FF_01";
		_fastSpeedLabel.text = string.Empty;
		Vector3 fastSpriteLabelTransform = _fastSpriteLabel.gameObject.transform.localPosition;
		fastSpriteLabelTransform.x = 430f;
		_fastSpriteLabel.gameObject.transform.localPosition = fastSpriteLabelTransform;
		return panel;
	}
	/// <summary>
	/// バトル用ボタン等のGUIを無効化する。
	/// </summary>
	public void BatleDisableGUI()
	{
		DisableGUI();
	}

	public void PauseGame(bool pause)
	{
		// Repeated calls with the current state return early. This keeps a second pause from
		// overwriting the saved input flags with the disabled ones.
		if ( _battleManager.IsPause() == pause ) {
			return;
		}
		
		_battleManager.PauseGame(pause);
			
		if ( pause ) {
			// The flags must be read before EnableInput turns input off, or the restore on unpause
			// would bring back the disabled state.
			_preTouchFlag = _interfaceManager.IsEnableInputTouch();                         // 現在のフラグを保存しておく
			_preSPButtonFlag = _interfaceManager.IsEnableInputSPButton();                   // 現在のフラグを保存しておく
			_interfaceManager.EnableInput( false, false, false, true );
			_sePlayer.PauseAll( );
		}
		else {
			// The second argument is always restored to true. The fourth becomes false when the
			// unpause comes from a character selection.
			_interfaceManager.EnableInput( _preTouchFlag, true, _preSPButtonFlag, !_bSelectPlayerChara );
			_sePlayer.ResumeAll();
		}
	}

	/// <summary>
	/// 敵を倒した時の戦利品
	/// </summary>
	/// <param name="pos3d">発生位置</param>
	/// <param name="type">戦利品の種類</param>
	public void ProduceTreasureBox( int posNo, Vector3 pos3d, TreasureType type, bool isRaid )
	{
		//位置変更
		Vector3 pos = CameraManager.Get().GetPositionWorldToGui( pos3d );
		// z is zeroed so the icon starts on the GUI plane, whatever depth the projection returned.
		pos.z = 0f;
		
		GameObject child = NGUITools.AddChild(_nullTreasure, Resources.Load("2D/Prefab/Battle/TreasureIcon") as GameObject);
		_lastTreasureIcon = child.GetComponent<TreasureIcon>();
		
		_lastTreasureIcon.SetIcon(pos, type, isRaid);
		// posNo must be a valid index into _treasurePos. With the Awake fallback that means 0 to
		// 3.
		_lastTreasureIcon.MoveTo( _treasurePos[posNo].localPosition );
		
		//レイドボスのフィーバーは、撃破報酬とする
		if( isRaid ) {
			//「撃破報酬」
			GameObject child2 = NGUITools.AddChild(child, Resources.Load("2D/Prefab/Battle/Panel_DefeatBonus") as GameObject);
			// The bonus label is a child of the icon, so it follows the icon's move, 100 units
			// above it.
			Vector3 localPos = child2.transform.localPosition;
			localPos.y += 100;
			child2.transform.localPosition = localPos;

			// A raid icon waits 2.05 seconds, so the bonus label stays readable before the icon
			// moves.
			_lastTreasureIcon.SetWaitTime(2.05f);
		}
	}
	
	/// <summary>
	/// 戦利品の獲得演出が終わったか確認する
	/// </summary>
	/// <returns>終わったら true</returns>
	public bool IsEndTreasureEffect()
	{
		// True when no icon was ever spawned, or when the last one has stopped moving.
		if ( _lastTreasureIcon != null ) {
			if ( _lastTreasureIcon.IsMove() ) {
				return false;
			}
		}

		return true;
	}
	#endregion

	#region Private メソッド群
	/// <summary>
	/// バトル用ボタン等のGUIを無効化する
	/// </summary>
	private void DisableGUI()
	{
		// Pause, fast and auto are Colliders. Their enabled flag is turned off here, and the click
		// handlers check that flag and return early, so they stay inert after a result or a
		// give-up.
		_pauseButton.enabled = false;
		_fastButton.enabled = false;
		_autoButton.enabled = false;
		_rangeButton.isEnabled = false;
		_skillButton.isEnabled = false;
		// Unpausing here lets the result or give-up flow run even if the GUI was disabled from
		// inside the pause menu.
		_battleManager.PauseGame( false );
		_battleManager.SetBattleSpeed( 1f );
        _fastSpriteBase.spriteName = "main_gui_button_base_10";
        _fastSpriteLabel.spriteName = "btl_gui_logo_FF_01";

		// 必殺ヘルプも無効化する
		if( _pilicaHelp != null ) {
			_pilicaHelp.HidePilica();
			_pilicaState = PilicaHelpState.Max;
		}
	}
	
	/// <summary>
	/// Waveのアニメーション
	/// </summary>
	IEnumerator AnimWaveInfo()
	{
		Color col = _txtWaveInfo.color;

		// Eight cycles of 0.1 seconds red and 0.1 seconds original colour, about 1.6 seconds in
		// all, ending on the colour captured at the start.
		for( int i=0; i < 8; i++ ) {
			_txtWaveInfo.color = Color.red;
			yield return new WaitForSeconds( 0.1f );

			_txtWaveInfo.color = col;
			yield return new WaitForSeconds( 0.1f );
		}
		yield return 0;
	}
	
	
	/// <summary>
	/// ボス出現アニメ
	/// </summary>
	IEnumerator AnimateBossWarning()
	{
		_nullBossWarning.SetActive( true );
		
		// ループ前の時間
		yield return new WaitForSeconds( 1.5f );
		
		_nullBossWarning.SetActive( false );
		yield return null;
	}

	/// <summary>
	/// ポーズボタン
	/// </summary>
	public void OnPauseButton()
	{
		// Opening the menu requires the Battle sequence, no active pause and an enabled pause
		// collider. It also needs Standby mode, so a second tap or the back key while a menu is
		// open does nothing.
		if ( _battleManager.GetBattleSequence() != BattleManager.eBattleSeq.Battle ) {
			return;
		}
		
		if (_battleManager.IsPause()) {
			return;
		}
		
		if( _pauseButton.enabled == false ) {
			return;
		}

		if ( _mode == eMode.Standby ) {
			//画面録画の場合は、ポーズ中の時の映像は排除する
			if( DataManager.user.player.CheckOptionFlag( OPTION_FLAGS.ON_KAMCORD )){
				KamcordManager.mgr.PauseRecording();
			}
			_mode = eMode.PauseMenu;
			// ポーズ実行
			PauseGame(true);
			
			// ポーズパネル表示
			CreatePauseDialog();
			
			_sePlayer.PlaySE("SE_TOUCH");
		}
		else {
		}
	}

	/// <summary>
	/// Autoボタン
	/// </summary>
	public void OnAutoButton()
	{
		// Unlike pause, auto may also be toggled during BattleWait.
		if ( _battleManager.GetBattleSequence() != BattleManager.eBattleSeq.Battle && _battleManager.GetBattleSequence() != BattleManager.eBattleSeq.BattleWait)
		{
			return;
		}

		if (_battleManager.IsPause())
		{
			return;
		}

		if (_autoButton.enabled == false)
		{
			return;
		}

		// The first press stores the key that Start checks, which hides the shine in this battle
		// and every later one.
		if ( !PlayerPrefs.HasKey("PressedAuto") )
		{
			PlayerPrefs.SetInt("PressedAuto", 1);
			_autoShineEffect.SetActive(false);
		}

		// The toggle follows BattleManager's current flag. Auto on gets the "a" base sprite with
		// white text and a black outline, and off swaps those colours back.
		bool flag = _battleManager.IsAutoPlay();
		if ( flag == false ) {
			_battleManager.SetAutoPlay( true );
			_autoSpriteBase.spriteName = "main_gui_button_base_10a";
			_autoSpriteLabel1.color = _autoSpriteLabel2.color = new Color(1f, 1f, 1f);
			_autoSpriteLabel1.effectColor = _autoSpriteLabel2.effectColor = new Color(0, 0, 0);
		}
		else {
			_battleManager.SetAutoPlay( false );
			_autoSpriteBase.spriteName = "main_gui_button_base_10";
			_autoSpriteLabel1.color = _autoSpriteLabel2.color = new Color(0, 0, 0);
			_autoSpriteLabel1.effectColor = _autoSpriteLabel2.effectColor = new Color(1f, 1f, 1f);
		}
	}

	/// <summary>
	/// フリックでのキャラ選択パネルを作る
	/// </summary>
	public void StartCharaSelectPanel( DragMarker.eFaceFlickCommand com )
	{
		// Uses the same guards as OnPauseButton. On success it pauses the battle and puts the HUD
		// into PauseMenu until selectPlayerChara closes it.
		if ( _battleManager.GetBattleSequence() != BattleManager.eBattleSeq.Battle ) {
			return;
		}
		if (_battleManager.IsPause()) {
			return;
		}
		if (_pauseButton.enabled == false) {
			return;
		}
		
		if ( _mode == eMode.Standby ) {
			_mode = eMode.PauseMenu;
			// ポーズ実行
			PauseGame(true);
			
			CreateCharaSelect( com );
			_sePlayer.PlaySE("SE_TOUCH");
		}
	}

	/// <summary>
	/// 高速ボタン.
	/// </summary>
	private void OnFastPlayButton()
	{
		if ( _fastButton.enabled == false ) {
			return;
		}
		
		// The speed cycles 1 → 1.85 → 2.7 → 1 by exact float comparison against the literals set
		// here and elsewhere in this class. Any other speed value matches no branch and the press
		// does nothing.
		float speed = _battleManager.GetBattleSpeed();
		if( speed == 2.7f ) {
			_battleManager.SetBattleSpeed( 1f );
			_sePlayer.PlaySE("SE_CANCEL");
            _fastSpriteBase.spriteName = "main_gui_button_base_10";
            _fastSpriteLabel.spriteName = "btl_gui_logo_FF_01";
            _fastSpeedLabel.text = string.Empty;
            Vector3 fastSpriteLabelTransform = _fastSpriteLabel.gameObject.transform.localPosition;
            fastSpriteLabelTransform.x = 430f;
            _fastSpriteLabel.gameObject.transform.localPosition = fastSpriteLabelTransform;
		}
		else if( speed ==  1f ) {
			// At 1.85 the label moves to x 410 to make room for "x1" and the base is dimmed to 70%
			// grey. At 2.7 the base takes the active sprite, the "x2" text and full colour again.
			_battleManager.SetBattleSpeed( 1.85f );
			_sePlayer.PlaySE("SE_TOUCH");
            Vector3 fastSpriteLabelTransform = _fastSpriteLabel.gameObject.transform.localPosition;
            fastSpriteLabelTransform.x = 410f;
            _fastSpriteLabel.gameObject.transform.localPosition = fastSpriteLabelTransform;
            _fastSpeedLabel.text = "x1";
            _fastSpriteBase.color = new Color(0.7f, 0.7f, 0.7f);
		}
        else if( speed == 1.85f ) {
            _battleManager.SetBattleSpeed( 2.7f );
            _sePlayer.PlaySE("SE_TOUCH");
            _fastSpriteBase.spriteName = "main_gui_button_base_10a";
            _fastSpriteLabel.spriteName = "btl_gui_logo_FF_02";
            _fastSpeedLabel.text = "x2";
            _fastSpriteBase.color = new Color(1f, 1f, 1f);
        }
	}

	/// <summary>
	/// ポーズ画面を作る
	/// </summary>
	private void CreatePauseDialog()
	{
		// The menu is created once and reused. Initialize runs on every open, so re-entering from
		// the options or the give-up dialog shows the same panel again.
		if ( _battleMenu == null ) {
			GameObject panel = NGUITools.AddChild( _battleGuiRoot, Resources.Load("2D/Prefab/Battle/Panel_BattleMenu") as GameObject );
			panel.transform.localPosition = new Vector3( 0, 0, -600 );
			_battleMenu = panel.GetComponent<PanelBattleMenu>();
		}

		// Give-up is switched off in tutorials and when a PVP enemy manager exists. Nothing here
		// switches it back on.
		if( SequenceManager.IsTutorial() || PVPEnemyManager.Get() != null )
			_battleMenu._btnGiveup.isEnabled = false;

		_battleMenu.Initialize( gameObject );
		// The menu reports choices by this method name, so renaming PauseCallback breaks the link
		// without any compile error.
		_battleMenu._funcToCall = "PauseCallback";
	}

	/// <summary>
	/// フリックによる選択パネルを作る
	/// </summary>
	private void CreateCharaSelect( DragMarker.eFaceFlickCommand com )
	{
		// The panel is built only when none exists. selectPlayerChara destroys it and nulls the
		// reference, so each flick builds a fresh one.
		if ( _pauseSelectPlayerCharaPanel == null ) {
			List<CharaBehavior> team_list = _battleManager.GetMemberList( eCharaType.PLAYER, true, false, true, false );

			float face_icon_size = 170f;

			GameObject prefab_obj = Resources.Load("2D/Prefab/Battle/Panel_pauseSelect") as GameObject;
			_pauseSelectPlayerCharaPanel = (GameObject)Instantiate( Resources.Load("2D/Prefab/Battle/Panel_pauseSelectPanel") );
            Transform pauseSelectPlayerCharaPanel = _pauseSelectPlayerCharaPanel.transform;
			pauseSelectPlayerCharaPanel.parent = _battleGuiRoot.transform;
			pauseSelectPlayerCharaPanel.localPosition = new Vector3( 0, 0, -500 );
			pauseSelectPlayerCharaPanel.localScale = Vector3.one;
			pauseSelectPlayerCharaPanel.localRotation = Quaternion.identity;

			//バックパネルにクリックすると消えるようにするスクリプトをアタッチ
			Transform BG_Trans = pauseSelectPlayerCharaPanel.FindChild( "BG" );
			UIButtonMessage BG_Script = BG_Trans.transform.GetComponent<UIButtonMessage>();
			BG_Script.target = gameObject;
			BG_Script.functionName = "selectPlayerChara_BackPanel";

			//BGの位置を取得して保存しておく（PanelBattleオブジェクトが消える時にBGも戻すため）
			_pauseSelectBG_GlobalPos = BG_Trans.position;
			_pauseSelectBG_trans = BG_Trans;

			//顔一覧を作る
			int chara_length = team_list.Count;
			float ofs = ( chara_length * face_icon_size ) * 0.5f * -1f + ( face_icon_size ) * 0.5f;

			int index = 0;

			//今の人数に併せて番号をずらす
			int start_index = 7 - chara_length;
			// The slots use 170-unit spacing from the corner (380, -230). The top row holds 2
			// icons at y 110, the middle row 3 at y -60 and the bottom row 2 at y -230.
			Vector2[] pos_array = new Vector2[]{
				new Vector2() { x = 380f - face_icon_size * 1f, y = -230f + face_icon_size * 2f },
				new Vector2() { x = 380f - face_icon_size * 0f, y = -230f + face_icon_size * 2f },
				
				new Vector2() { x = 380f - face_icon_size * 2f, y = -230f + face_icon_size * 1f },
				new Vector2() { x = 380f - face_icon_size * 1f, y = -230f + face_icon_size * 1f },
				new Vector2() { x = 380f - face_icon_size * 0f, y = -230f + face_icon_size * 1f },

				new Vector2() { x = 380f - face_icon_size * 2f, y = -230f + face_icon_size * 0f },
				new Vector2() { x = 380f - face_icon_size * 1f, y = -230f + face_icon_size * 0f },
			};
			
			CharaTexManager chara_tex_manager = _interfaceManager.GetCharaTexManager();
			PlayerManager playerManager = PlayerManager.Get();
            team_list.ForEach((cb) => {
                // index only grows inside this lambda, so at most seven icons are placed.
                if (index >= 7)
                {
                    return;
                }//7人以上は表示しない


                GameObject obj = NGUITools.AddChild(_pauseSelectPlayerCharaPanel, prefab_obj);


                int pos_index = (start_index + index) % 7;
                obj.transform.localPosition = new Vector3(pos_array[pos_index].x, pos_array[pos_index].y, -550);




                PanelBattleGUI_SelectChara icon_ctr = obj.GetComponent<PanelBattleGUI_SelectChara>();
                // Each icon calls selectPlayerChara with its own CharaBehavior when tapped.
                icon_ctr._lamdaCallback = selectPlayerChara;
                icon_ctr._selectChara = cb;

                //顔を設定
                Texture2D face_tex = chara_tex_manager.GetFaceTexture(cb._param.cid);
                icon_ctr.setTexture(face_tex);

                BattleParam param = cb._param;

                StatusGage statusGage = InterfaceManager.CreateStatusGage();

                Vector3 playerHpPos = new Vector3(0f, 70f, 0f);
                // HP is shown as a floored percentage. For example, hp 450 with inv_hpMax 1/1000
                // gives 45.
                statusGage.Initialize(Mathf.FloorToInt(100f * (param.hp * param.inv_hpMax)), Vector3.zero, Vector3.zero, 0.9f, cb._type, param.isHelper, param.isFriend, param.isSPHelper); ;
                statusGage.transform.parent = obj.transform;
                statusGage.transform.localPosition = playerHpPos;
                
                bool isAtkChargeMax = false;
                bool isSilent = false;
                // The charge is shown as full only for a living character that has enough mana, is
                // not silenced, has no steel guard, is not in the Skill state and is not in a
                // skill action. A dead character always shows it as not full.
                if (cb.IsAlive())
                {
                    isSilent = cb._charaStatus.isSilent();
                    isAtkChargeMax = _interfaceManager.GetManaGagePanel().IsExistEnoughMana(cb);
                    isAtkChargeMax = isAtkChargeMax && !isSilent;
                    isAtkChargeMax = isAtkChargeMax && !cb._charaStatus.isSteelGuard();
                    isAtkChargeMax = isAtkChargeMax && (cb.GetState() != eCharaState.Skill);
                    isAtkChargeMax = isAtkChargeMax && !cb.isSkillAction;
                }

                if (cb._type == eCharaType.PLAYER)
                {
                    // The SP gem and silence mark are shown for the player's own characters and
                    // for friend helpers, but not for non-friend helpers.
                    if (!param.isHelper || param.isFriend)
                    {
                        statusGage.SetSPJem(Constants.GetJobMana(param.jobType), isAtkChargeMax, playerManager.GetSkillChainTime(cb));
                        statusGage.SetSilent2D(isSilent);
                    }
                }

                bool bChain = playerManager.isSkillChained(cb);
                if (bChain)
                {
                    statusGage.SetResultText("Chain!!", Color.red, 1f, TxtDamage.eMoveType.NoMove, TxtDamage.eIconType.None);
                }

                icon_ctr._statusGage = statusGage;

                index++;
            });



			//特になければ
			_bSelectPlayerChara = false;
			
			// A double-click shows the panel in place at its creation position. Any flick slides
			// it in from the edge opposite to the flick direction, so kRight starts one screen
			// width to the left.
			if ( com != DragMarker.eFaceFlickCommand.kDoubleClick ) {
				//アニメさせる
				_bPauseSelect_AnimStart = true;
				// Wall-clock time is used, so the slide is timed independently of frame time.
				_fPauseSelect_AnimStartTime = System.DateTime.UtcNow;
				switch ( com )
				{
					case DragMarker.eFaceFlickCommand.kRight:
						_pauseSelect_StartPos = new Vector3( -Screen.width, 0, -500 );
						break;
					
					case DragMarker.eFaceFlickCommand.kLeft:
						_pauseSelect_StartPos = new Vector3( Screen.width, 0, -500 );
						break;
						
					case DragMarker.eFaceFlickCommand.kUp:
						_pauseSelect_StartPos = new Vector3( 0, -Screen.height, -500 );
						break;
						
					case DragMarker.eFaceFlickCommand.kDown:
						_pauseSelect_StartPos = new Vector3( 0, Screen.height, -500 );
						break;
				}
				
				_pauseSelect_EndPos = new Vector3( 0, 0, -500 );
				
				Transform _pauseSelectPlayerCharaPanel_t = _pauseSelectPlayerCharaPanel.transform;
				_pauseSelectPlayerCharaPanel_t.localPosition = _pauseSelect_StartPos;
				// The background is pinned back to its saved global position, because moving the
				// parent panel would otherwise carry it off-screen too.
				_pauseSelectBG_trans.position = _pauseSelectBG_GlobalPos;
			}
		}		
	}

	/// <summary>
	/// feature_202：ポーズ中のキャラ選択の黒背景タップで選択パネルを消す
	/// </summary>
    public void selectPlayerChara_BackPanel()
    {
        // A null selection is treated as a cancel, which closes the panel and unpauses.
        selectPlayerChara(null);
    }
	/// <summary>
	/// ポーズ中のキャラ選択
	/// </summary>
	/// <param name='sel'>
	/// Sel. プレイヤーが選択したキャラ。操作しなかった場合null
	/// </param>
	public void selectPlayerChara( CharaBehavior sel )
	{
		if ( sel != null ) {
			// Only a real choice is passed to the drag marker. A cancel leaves the current
			// selection as it is.
			_interfaceManager._dragMarker.SelectPlayerCharacter( sel );
		}
		else {
			//Cancell
		}
		
		//フリック等が出来る様に
		_interfaceManager._dragMarker.ResetDoubleTap();
		// This must precede PauseGame(false), so that the unpause passes false as the fourth
		// EnableInput argument.
		_bSelectPlayerChara = true;

		//とりあえずこんな方法で次のターンに解放する
		PauseGame( false );
		_mode = eMode.Standby;
		
		if ( _pauseSelectPlayerCharaPanel != null ) {
			//子供達
            Transform trans = _pauseSelectPlayerCharaPanel.transform;
			// Each child is destroyed before the panel itself. The reference is nulled so the next
			// flick rebuilds the panel.
			int max = trans.GetChildCount();
			for ( int i = 0; i < max; i++ ) {
				Transform t = trans.GetChild( i );
				Destroy( t.gameObject );
			}
			Destroy( _pauseSelectPlayerCharaPanel );
			_pauseSelectPlayerCharaPanel = null;

			_bSelectPlayerChara = false;
		}
		
		// Stops any slide still running, so update_CharaSelect does not touch the destroyed panel.
		_bPauseSelect_AnimStart = false;
	}

	/// <summary>
	/// キャラ選択アニメーション
	/// </summary>
	private void update_CharaSelect()
	{
		if ( _bPauseSelect_AnimStart == false ) {
			return;
		}
		
		//経過時間
		System.TimeSpan spa = System.DateTime.UtcNow - _fPauseSelect_AnimStartTime;
		long ms = (long)spa.TotalMilliseconds;
		// r is the fraction of the 200 ms slide. For example, at 100 ms r is 0.5, so a kRight
		// slide on a 1280-wide screen is at x -640, halfway from -1280 to 0.
		float r = (float)ms / (float)_fPauseSelect_AnimAllTime;
		
		Transform _pauseSelectPlayerCharaPanel_t = _pauseSelectPlayerCharaPanel.transform;
		
		// Once r reaches 1, the panel snaps to the end position and the background transform is
		// dropped, which ends the per-frame pinning.
		if ( r >= 1f ) {
			_bPauseSelect_AnimStart = false;
			
			_pauseSelectPlayerCharaPanel_t.localPosition = _pauseSelect_EndPos;
			_pauseSelectBG_trans.position = _pauseSelectBG_GlobalPos;
			_pauseSelectBG_trans = null;
		}
		else {
			Vector3 range = _pauseSelect_EndPos - _pauseSelect_StartPos;
			Vector3 pos = _pauseSelect_StartPos + ( range * r );
			
			//動かす
			_pauseSelectPlayerCharaPanel_t.localPosition = pos;
			_pauseSelectBG_trans.position = _pauseSelectBG_GlobalPos;	//位置を戻さないと変になる
		}
	}

	/// <summary>
	/// ポーズ画面からのコールバック
	/// </summary>
	/// <param name="option">Option.</param>
	private void PauseCallback( PanelBattleMenu.MenuOption option )
	{
		switch ( option )
		{
		// Resume ends the pause-menu session. Option and Giveup keep the battle paused and the
		// mode at PauseMenu while the sub-dialog is shown.
		case PanelBattleMenu.MenuOption.Resume:
			//終了
			_battleMenu = null;
			_mode = eMode.Standby;
			PauseGame(false);
			_sePlayer.PlaySE("SE_CANCEL");

			//画面録画の場合は、ポーズ中の時の映像は排除する
			if( DataManager.user.player.CheckOptionFlag( OPTION_FLAGS.ON_KAMCORD )){
				KamcordManager.mgr.ResumeRecording();
			}

			break;
		case PanelBattleMenu.MenuOption.Option:
			//バトルオプション
			CreateBattleOptions();
			break;
		case PanelBattleMenu.MenuOption.Giveup:
			//降参ダイアログ
			CreateGiveUpDialog();
			_sePlayer.PlaySE("SE_TOUCH");
			break;
		}
	}
	private void OptionsCallback()
	{
		//メニューに戻る
		if(_battleOptions != null) {
			// The options panel is destroyed on every return, so CreateBattleOptions builds a new
			// one next time. The pause menu is then shown again.
			Destroy(_battleOptions.gameObject);
			_battleOptions = null;
		}
		
		CreatePauseDialog();
	}

	/// <summary>
	/// ポーズ・オプションの表示
	/// </summary>
	private void CreateBattleOptions()
	{
		// The options panel reports back through OptionsCallback by name.
		if ( _battleOptions == null ) {
			GameObject child = NGUITools.AddChild(_battleGuiRoot, Resources.Load("2D/Prefab/Battle/Panel_BattleOptions") as GameObject);
			child.transform.localPosition = new Vector3( 0, 0, -600 );
			_battleOptions = child.GetComponent<PanelBattleOptions>();
		}
		
		_battleOptions.Initialize( gameObject );
		_battleOptions._funcToCall = "OptionsCallback";
	}

	/// <summary>
	/// 降参確認の表示
	/// </summary>
	private void CreateGiveUpDialog()
	{
		// The dialog is created once and kept while it is being re-shown. The cancel path nulls
		// it, so the next give-up creates a new one.
		if ( _giveUpDialog == null ) {
			GameObject child = NGUITools.AddChild(_battleGuiRoot, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			child.transform.localPosition = new Vector3( 0, 0, -1200 );
			_giveUpDialog = child.GetComponent<PanelCommonDialog>();
		}

		string title = Text.Get( "PanelBattleGUI_341" );
		// The body is the concatenation of three localized strings, and the OK and Cancel labels
		// are set from two more.
		string message = Text.Get( "PanelBattleGUI_342" ) + Text.Get( "PanelBattleGUI_343" ) + Text.Get( "PanelBattleGUI_344" );
		
		_giveUpDialog.SetCommonDialog( gameObject, "GiveUpCallback", PanelCommonDialog.TitleType.TextOnly, title, message, true, true );
		_giveUpDialog.SetOKButtonTxt( Text.Get("PanelBattleGUI_345") );
		_giveUpDialog.SetCancelButtonTxt( Text.Get("PanelBattleGUI_346") );
	}

	private void GiveUpCallback( string buttnName )
	{
		// The pressed button is identified by comparing its label with the localized OK text set
		// in CreateGiveUpDialog.
		if( buttnName == Text.Get( "PanelBattleGUI_345" ) ) {	//、降参する
			// DisableGUI unpauses and locks the HUD before the give-up request, so the battle can
			// proceed to its end sequence.
			DisableGUI();
			_giveUpDialog.Dismiss( true );
	
			_battleManager.RequestGiveUp();
			_sePlayer.PlaySE("SE_TOUCH");
		}
		else {	//ポーズメニューにもどる
			// Cancelling leaves the battle paused and in PauseMenu mode, and reopens the pause
			// menu through CreatePauseDialog.
			_giveUpDialog.Dismiss( true );
			_giveUpDialog = null;
			
			CreatePauseDialog();
			_sePlayer.PlaySE("SE_CANCEL");
		}
	}


	/// <summary>
	/// プレイヤーのプロフィールを表示
	/// </summary>
	/// <param name='id'>Identifier.</param>
	private void DisplayUserProfile( string id )
	{
		// The profile panel is created once under the GUI root and re-initialised with the given
		// id on each call.
		if ( _panelProfile == null ) {
			GameObject child = NGUITools.AddChild( _battleGuiRoot, Resources.Load("2D/Prefab/Friend/Panel_DisplayProfile") as GameObject);
			_panelProfile = child.GetComponent<PanelDisplayProfile>();
			child.transform.localPosition = new Vector3( 0, 0, -700 );
		}
		_panelProfile.Initialize( id );
		_panelProfile.BringIn();
	}
	#endregion
}
