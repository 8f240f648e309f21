/*
 * Runs one Unity battle scene as a state machine stepped in FixedUpdate. Init requests assets,
 * Loading waits for the asset bundle queue to empty, BattleReady counts down, BattleWait spawns
 * the party and starts enemy generation, and Battle checks each step for a lose, win or time-up
 * result. The result states report to the server through DataManager.accessor.battleResult, and
 * NextScene then picks the following sequence. The manager keeps a static instance and a master
 * list plus per-team lists of CharaBehavior, which addCharaBehavior and deleteCharaBehavior
 * maintain and which the Find and GetMember queries scan. Raid boss battles also run a countdown
 * limit that continues can extend, and mission counters gathered during play are serialized into
 * each result report.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using chUtils;

// バトルシーンの統括
public class BattleManager : MonoBehaviour
{
  public GameObject _CharaPrefab;

  /// <summary>
  /// SMALL is an alias for kNormal, so both compare equal (value 0).
  /// </summary>
  public enum eBattleFieldType {
    kNormal,
    kBattle2,
    kBattle3,
    SMALL = kNormal,
  }
  public eBattleFieldType _kBattleFieldType;

  /// <summary>
  /// FixedUpdate has a case only for Init, Loading, BattleReady, BattleWait, Battle, WinWait,
  /// ResultWin, ResultLose and ResultTimeUp. In any other value the machine idles until a dialog or
  /// server callback assigns a new state.
  /// </summary>
  public enum eBattleSeq
  {
    DebugSelect = 0,
    DebugSelectWait,

    Init,
    Loading,
    BattleReadyWait,
    BattleReady,
    BattleWait,
    Battle,
    WinWait,
    ResultWin,
    ResultLose,
    ResultTimeUp,
    KamcordPrompt,
    ReportWait,
    NextScene,
  }
  /// <summary>
  /// Written both by the per-step update methods and by asynchronous callbacks such as battleResult
  /// and dialog handlers.
  /// </summary>
  protected eBattleSeq _battleSeq;

  protected bool	_isGamePaused;		// ポーズ状態かどうか
  protected bool	_isAutoPlayOn;		// オートプレイ状態かどうか
  /// <summary>
  /// The Time.timeScale that PauseGame(false) restores, so unpausing returns to the chosen speed
  /// rather than to 1.
  /// </summary>
  protected float	_gameSpeed;			// ゲームの処理速度

  /// <summary>
  /// Every registered character; PLAYER and ENEMY characters are also kept in the matching team
  /// list below.
  /// </summary>
  protected List<CharaBehavior> _aChara;// ゲーム内の全キャラクターのリスト

  // チームごとのキャラ管理
  protected List<CharaBehavior> _aChara_Player;
  protected List<CharaBehavior> _aChara_Enemy;

  // ウェーブ切り替えの際に消すキャラ
  private List<CharaBehavior> _aChara_PlayerWaveDead;
  private List<CharaBehavior> _aChara_EnemyWaveDead;

  protected sBattleBGM _bgmTable;
  /// <summary>
  /// Boxes produced so far, capped at 4 by ProduceTreasureBox and sent as "box" in the mission
  /// string.
  /// </summary>
  private		int			_treasureNum;
  /// <summary>
  /// -1 when no living big boss exists; otherwise a living big boss's x position plus 1.5,
  /// recomputed every Battle step.
  /// </summary>
  private		float		_bossLine;
  protected		float		_battleTime;
  /// <summary>
  /// Raid-only countdown in seconds; UpdateTime lowers it and IsTimeUp reports true once it reaches
  /// 0 or below.
  /// </summary>
  private		float		_limitTime;

  /// <summary>
  /// Seconds added to the raid limit per continue. The two timers below drive the display animation
  /// of that addition, and -1 in both means no animation is running.
  /// </summary>
  private		float		_fContinueAddLimitTime;
  private		float		_fTimeCountupTimer;
  private		float		_fTimeCountupTimerMAX;

  /// <summary>
  /// Shared countdown reused by several states: 3 s for BattleReady, 15 s as the WinWait fallback
  /// and 3 s for ResultTimeUp.
  /// </summary>
  protected		float		_counter;

  /// <summary>
  /// Grows only while no wave bonus is running and the current wave index is 0 or more.
  /// </summary>
  private float _BattlePlayTime = 0.0f;
  /// <summary>
  /// Mission counters live in MemShuffle.ParamS_int and are read and written through .Value. All
  /// start at 0, and makeMissionBattle serializes them for each result report.
  /// </summary>
  internal MemShuffle.ParamS_int _Mission_ms = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_md = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_sc1 = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_sc2 = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_sc3 = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_sc4 = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_es = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_at = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_he = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_da = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_ba = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_bu = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_j_se = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_j_ki = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_j_yu = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_j_ma = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_j_so = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_w_za = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_w_da = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_w_to = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_w_yu = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_w_ma = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_w_se = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_w_ke = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_w_ju = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_w_so = new MemShuffle.ParamS_int(0);
  internal MemShuffle.ParamS_int _Mission_box = new MemShuffle.ParamS_int(0);
  /// <summary>
  /// Rebuilt by Mission_CountJobWeapon with the cid of every party member that is neither helper
  /// nor friend.
  /// </summary>
  internal List<MemShuffle.ParamS_int> _Mission_CIDList = new List<MemShuffle.ParamS_int>();
  internal MemShuffle.ParamS_int _Mission_FID = new MemShuffle.ParamS_int(0);
  /// <summary>
  /// 1 allows a continue and 0 forbids it. UpdateBattleWait recomputes it from the quest or raid
  /// data before the battle starts.
  /// </summary>
  private MemShuffle.ParamS_int _bCanContinue = new MemShuffle.ParamS_int(1);

  protected PanelResultWin _resultWin;
  protected PanelResultLose _resultLose;
  protected PanelCommonDialog _cmnDialog;

  private BattleTutorial _tutorial;

  /// <summary>
  /// Number of continues used; the reported tryCount is this plus one.
  /// </summary>
  private int _nNumTry;

  /// <summary>
  /// Set once the lose panel has been shown. Together with _bCanContinue at 0, it makes
  /// RequestGiveUp go straight to NextScene(false).
  /// </summary>
  private bool _bLoseDialog;
  private bool _bNPCBattle;
  protected bool _bBGMLoad;

  /// <summary>
  /// Incremented in Update, so it counts rendered frames rather than fixed steps.
  /// </summary>
  private int _nFrameCount;

  protected Transform _Group_Chara;
  protected Transform _Group_Enemy;
  protected Transform _Group_Bullet;
  protected Transform _Group_Other;
  protected Transform _Group_Effect;

  protected EnemyManager _enemyManager;
  protected PlayerManager _playerManager;
  protected InterfaceManager _interfaceManager;
  protected GroundManager _groundManager;

  protected daBattle _DataManager_battle;

  /// <summary>
  /// Transforms of walls currently on the field; 5 is only the initial capacity.
  /// </summary>
  private List<Transform> _arrayWallTransform = new List<Transform>(5);


  /// <summary>
  /// Called on each accepted continue from UpdateResultLose.
  /// </summary>
  public void IncContinueCount(){ _nNumTry++; }
  public int GetContinueCount(){ return _nNumTry; }
  internal bool isNPCBattle { get { return _bNPCBattle; } }

  public int FrameCount { get { return _nFrameCount; } }
  public Transform Group_Chara { get { return _Group_Chara; } }
  public Transform Group_Enemy { get { return _Group_Enemy; } }
  public Transform Group_Bullet { get { return _Group_Bullet; } }
  public Transform Group_Other { get { return _Group_Other; } }
  public Transform Group_Effect { get { return _Group_Effect; } }


  /// <summary>
  /// The first BattleManager to run Awake or Set keeps this slot until OnDestroy clears it.
  /// </summary>
  private static BattleManager _instance = null;

  public bool isDebugBattle()
  {
    return false;
  }

  /// <summary>
  /// Everything here runs before any Start, so later Start methods can rely on the groups, lists
  /// and battle data being ready.
  /// </summary>
  protected virtual void Awake()
	{
    // the scene's groups and managers (the scene held them)
    foreach( string g in new string[]{ "Group_Chara", "Group_Enemy", "Group_Bullet", "Group_Other", "Group_Effect" } ){ if( null == GameObject.Find( g ) ){ new GameObject( g ); } }
    // The loop above creates any missing group object, so these Find calls have an object to
    // return.
    _Group_Chara = GameObject.Find("Group_Chara").transform;
    _Group_Enemy = GameObject.Find("Group_Enemy").transform;
    _Group_Bullet = GameObject.Find("Group_Bullet").transform;
    _Group_Other = GameObject.Find("Group_Other").transform;
    _Group_Effect = GameObject.Find("Group_Effect").transform;

    // Reseeds Unity's random generator from the system tick count, so each battle gets a different
    // sequence.
    UnityEngine.Random.seed = (int) System.Environment.TickCount;

    // A second manager does not replace an instance that is already registered.
    if(_instance == null)
    {
      _instance = this;
    }
    _battleSeq	= eBattleSeq.Init;

		_aChara				= new List<CharaBehavior>(20);
		_aChara_Player		= new List<CharaBehavior>(7);
		_aChara_Enemy		= new List<CharaBehavior>(20);
		_aChara_PlayerWaveDead	= new List<CharaBehavior>(7);
		_aChara_EnemyWaveDead	= new List<CharaBehavior>(20);
		_isGamePaused		= false;
		_isAutoPlayOn		= false;
		_gameSpeed			= 1.0f;
    _treasureNum    = 0;
    _bossLine       = -1;
    _battleTime     = 0.0f;
    _limitTime      = 0.0f;

    _fTimeCountupTimer      = -1.0f;
    _fTimeCountupTimerMAX   = -1.0f;
    _BattlePlayTime         = 0.0f;

    _nNumTry        = 0;
    _bBGMLoad       = false;

    // Read once here and added to the raid limit on every later continue.
    _fContinueAddLimitTime = DataManager.config.raid_cont_add_time;

    _DataManager_battle = DataManager.battle;
    // CheckBackground reads _DataManager_battle, so it must follow the assignment above.
    CheckBackground();

    // チュートリアル
    if( SequenceManager.IsTutorial() && TutorialManager.IsTutorialBattle() ){
      _tutorial = gameObject.AddComponent( typeof( BattleTutorial ) ) as BattleTutorial;
    }
    // Only raid battles get a limit; elsewhere _limitTime stays 0, but IsTimeUp ignores it outside
    // raid mode.
    if( _DataManager_battle.getBattleMode() == BattleMode.RaidBoss ){
      _limitTime = _DataManager_battle.timeLimit;
    }
    // With no EnemyManager registered yet, this object's transform and camera are put at a fixed
    // pose, and the wave bonus object of the EnemyManager on this GameObject is destroyed
    // immediately.
    if( null == EnemyManager.Get() ){
      transform.position = new Vector3( 4.5f, 8f, -5.75f );
      transform.eulerAngles = new Vector3( 45f, 0f, 0f );
      GetComponent<CameraManager>().GetCamera().orthographicSize = 4f;
      GetComponent<BattleEffectManager>();
      GetComponent<GroundManager>();
      GetComponent<PlayerManager>();
      DestroyImmediate( GetComponent<EnemyManager>()._waveBonus.gameObject );
      GetComponent<InterfaceManager>();
    }
  }
  /// <summary>
  /// Returns null before the first Awake and after OnDestroy.
  /// </summary>
  public static BattleManager Get()
  {
    return _instance;
  }
  /// <summary>
  /// Has no effect if an instance already exists.
  /// </summary>
  protected static void Set( BattleManager battleMgr )
  {
    if( null == _instance ){
      _instance = battleMgr;
    }
  }

  
  
	//ポーズ処理
	public void PauseGame(bool pause){
	  // A timeScale of 0 also stops FixedUpdate, so the whole battle sequence freezes while
	  // paused.
	  if (pause) {
		Time.timeScale = 0;
	  } else {
		Time.timeScale = _gameSpeed;
	  }
	  _isGamePaused = pause;
	}
	
	//オートプレイ処理
	public void SetAutoPlay(bool autoPlay){
	  _isAutoPlayOn = autoPlay;
	}
	
	//ポーズ状態か聞く
	public bool IsPause(){
	  return _isGamePaused;
	}
	//オートプレイ状態か聞く
	public bool IsAutoPlay(){
	  return _isAutoPlayOn;
	}
	//game速度設定処理
	public void SetBattleSpeed(float val){
	  // While paused the value is only stored; for example, SetBattleSpeed(2) during a pause takes
	  // effect when PauseGame(false) runs.
	  _gameSpeed = val;
	  if (!_isGamePaused) {
		Time.timeScale = _gameSpeed;
	  }
    }
    
    //game速度取得処理
    public float GetBattleSpeed(){
        return _gameSpeed;
    }
    //バトル時間の取得
    public		float	GetBattleTime() {  return _battleTime;  }
	/// <summary>
	/// Time-up exists only in raid mode, where the limit counts down in UpdateTime.
	/// </summary>
	public virtual bool IsTimeUp(){
	  if(_DataManager_battle.getBattleMode() == BattleMode.RaidBoss)
	  {
		return ( _limitTime <= 0 );
	  }
	  return false;
	}
    //
    public static float GetDeltaTime(){
        // Returns the fixed step rather than a scaled frame time. Because timeScale changes how
        // often FixedUpdate runs, a speed of 2 makes every counter driven by this value run out
        // twice as fast in real time.
        return Time.fixedDeltaTime;
    }

  /// <summary>
  /// The manager lookups run here rather than in Awake so that the other managers' Awake methods
  /// have already registered them.
  /// </summary>
  protected virtual void Start()
  {
    SequenceManager.FinishTransition();

    // 一応参照しておく
    _enemyManager = EnemyManager.Get();
    _playerManager = PlayerManager.Get();
    _interfaceManager = InterfaceManager.Get();
    _groundManager = GroundManager.Get();
  }

  /// <summary>
  /// -1 marks an unset background. The id defaults to 10 and is replaced by the battleBg of the
  /// last played quest's route (route quests) or place (other quests). If any lookup along the way
  /// returns null, 10 is kept.
  /// </summary>
  protected virtual void CheckBackground()
  {
    if( -1 == _DataManager_battle.bg )
    {
      int bgId = 10;
      if( null == DataManager.quest.lastPlayedQuest )
      {
        // 直接URLで飛んでくると、lastだとわからない
      }
      else{
        QuestDigest digest = DataManager.quest.findDigest( DataManager.quest.lastPlayedQuest.quest_id );
        if (null != digest)
        {
            daAreaInfo info = DataManager.map.getAreaInfo( digest.area_id );
            if(digest.isRouteQuest)
            {
              daRouteInfo route = info.getRoute( digest.from, digest.to );
              if( null != route )
              {
                bgId = route.battleBg;
              }
            }
            else
            {
              daPlaceInfo place = info.getPlace( digest.place_id );
              if( null != place )
              {
                bgId = place.battleBg;
              }
            }
        }
      }
      _DataManager_battle.bg = bgId;
    }
  }

  /// <summary>
  /// Restores normal time so the scenes that follow are neither paused nor sped up, and drops the
  /// static instance and cached references.
  /// </summary>
  protected virtual void OnDestroy()
  {
    SetBattleSpeed(1.0f);
    Time.timeScale = 1.0f;
    _instance = null;
	_enemyManager = null;
    _playerManager = null;
    _interfaceManager = null;
    _groundManager = null;

    _Group_Chara = null;
    _Group_Enemy = null;
    _Group_Bullet = null;
    _Group_Other = null;
    _Group_Effect = null;

    CharaMarker.ClearRangeMark();
  }

  public void Update()
  {
    _nFrameCount++;
  }

  /// <summary>
  /// Time.timeScale 0 stops these calls entirely, which is how pausing halts the state machine.
  /// </summary>
  protected virtual void FixedUpdate()
  {
    switch(_battleSeq)
    {
      case eBattleSeq.Init:		  UpdateInit();		break;
      case eBattleSeq.Loading:		  UpdateLoading();		break;
      case eBattleSeq.BattleReady:	  UpdateBattleReady();	break;
      case eBattleSeq.BattleWait:	  UpdateBattleWait();	break;
      case eBattleSeq.Battle:		  UpdateBattle();		break;
      case eBattleSeq.WinWait:      UpdateWinWait();      break;
      case eBattleSeq.ResultWin:	  UpdateResultWin();	break;
      case eBattleSeq.ResultLose:	  UpdateResultLose();	break;
      case eBattleSeq.ResultTimeUp:	  UpdateResultTimeUp();	break;
    }
  }

  // 画面遷移
  protected virtual void NextScene(bool isWin)
  {
    // Default destination is "Map". A win with a card reward goes to "Reward". Otherwise a win
    // with an ending drama goes to "Event". Otherwise a tutorial win advances the tutorial and
    // leaves the name empty so ChangeSequence is skipped.
    string nextSeq = "Map";

    if(isWin)
    {
      bool bCardReward = false;

      // A reward counts as a card reward if the card array is non-empty or, when no cards were
      // given, any treasure item is of card type.
      if( _DataManager_battle.earning.card != null && _DataManager_battle.earning.card.Length > 0 ){
        bCardReward = true;
      }
      else if( _DataManager_battle.earning.treasure != null ){
        foreach( ItemDetail item in _DataManager_battle.earning.treasure ){
          if( item.isCardType ){
            bCardReward = true;
            break;
          }
        }
      }

      if( bCardReward )
      {
        nextSeq = "Reward";
      }
      else if(_DataManager_battle.hasEndingDrama)
      {
        nextSeq = "Event";
        SeqEvent.SetDramaInfo(_DataManager_battle.drama.dramaID, _DataManager_battle.drama.chapter, true, _DataManager_battle.drama, null);

      }
      else if( SequenceManager.IsTutorial() && TutorialManager.IsTutorialSequence() )
      {
        TutorialManager.NextTutorialSequence(true);  // 戦闘後
        nextSeq = string.Empty;
      }
    }
    else
    {
      // Loss outside the tutorial updates the limited deal condition at index 2; index 5 below is
      // updated after every non-tutorial battle, win or lose.
      if(false == SequenceManager.IsTutorial())
      {
        int INDEX_Battle = 2;
        DataManager.limitedDealConditions[INDEX_Battle].UpdateCondition(true);

      }
    }

    // The fade only happens when battle music was set up in UpdateInit.
    if( _bBGMLoad )
    {
      SoundManager.GetBgmPlayer().FadeOut( 0.3f );
    }

    if( nextSeq.Length > 0 ){
      SequenceManager.ChangeSequence( nextSeq );
    }

    // Drops the character earnings so they are not carried into the next sequence.
    if( null != _DataManager_battle && null != _DataManager_battle.earning ){
      _DataManager_battle.earning.chara = null;
    }
    // NextScene has no FixedUpdate case, so no further battle logic runs in this scene.
    _battleSeq = eBattleSeq.NextScene;

    if( false == SequenceManager.IsTutorial() )
    {
      int INDEX_BATTLE = 5;
      DataManager.limitedDealConditions[INDEX_BATTLE].UpdateCondition(true);
    }
  }

  /// <summary>
  /// Runs once: it starts all asset requests, shows the loading tips and moves straight to Loading.
  /// The player manager's load request list is passed on to the enemy manager.
  /// </summary>
  protected virtual void UpdateInit()
  {
    List<CharacterFactory.cLoadRequestData> loadList = _playerManager.RequestAssetBundle();
    _enemyManager.RequestAssetBundle( loadList );
    _interfaceManager.GetCharaTexManager().LoadBattleCharaTexture();
    _groundManager.RequestAssetBundle();

    SequenceManager.ShowProgressIcon( true );
    _interfaceManager.ShowTips();
    _interfaceManager.EnableInput( false, false, false, true );

    // The BattleReady countdown, in seconds of GetDeltaTime.
    _counter = 3;

    _battleSeq = eBattleSeq.Loading;


    // Starts from the default table; the loop replaces it with each entry whose id matches the
    // battle's bgm, so the last match wins.
    _bgmTable = Constants._battleBGMDefault;
    foreach( sBattleBGM param in Constants._battleBGMList ){
      if( param._bgmID == _DataManager_battle.bgm ){
        _bgmTable = param;
      }
    }

    _bBGMLoad = false;
    float BGMvol = SoundManager.GetBgmPlayer().GetUserBGMVolume();
      _bBGMLoad = true;

    int reqNum = AssetBundleManager.Get().GetLoadRequestNum();
  }

  /// <summary>
  /// Leaves Loading once the asset bundle queue is empty and no tutorial is still loading.
  /// </summary>
  protected virtual void UpdateLoading()
  {
    int reqNum = AssetBundleManager.Get().GetLoadRequestNum();
    if( reqNum <= 0 )
    {
      if( ( null == _tutorial ) || ( false == _tutorial.IsLoading() ) )
      {
				_battleSeq = eBattleSeq.BattleReadyWait;
        _battleSeq = eBattleSeq.BattleReady;
      }
    }

    // Every 15th call, for example calls 15, 30 and 45, asks AppInit to clean up memory while
    // loading continues.
    if (( ++_loadingFrameCount % 15) == 0)
      AppInit.CleanupMemory();
  }

  private int _loadingFrameCount = 0;

  /// <summary>
  /// After the 3 s countdown from UpdateInit, hides the progress icon and tips, initializes the
  /// ground and starts the music.
  /// </summary>
  protected virtual void UpdateBattleReady()
  {
    _counter -= GetDeltaTime();
    if(_counter <= 0.0f)
    {
      _battleSeq = eBattleSeq.BattleWait;
      SequenceManager.ShowProgressIcon( false );
      _interfaceManager.HideTips();
      _groundManager.Initialize();


      UpdateBGM();
      AppInit.CleanupMemory();
    }
  }

  /// <summary>
  /// Waits until the tips panel reports hidden, then sets up continue rules, spawns both sides and
  /// enables input in a single step.
  /// </summary>
  protected virtual void UpdateBattleWait()
  {
    if(_interfaceManager.IsHideTips())
    {
      _bLoseDialog = false;
      _bNPCBattle = false;
      // Continue is allowed by default; a quest's disable_continue can forbid it, and for raids
      // the raid setting below overrides the quest value.
      _bCanContinue.Value = 1;
  if( null != DataManager.quest.lastPlayedQuest )
  {
    QuestDigest current_quest = DataManager.quest.findDigest(DataManager.quest.lastPlayedQuest.quest_id);
    _bNPCBattle = DataManager.quest.IsExistFixedHelper(DataManager.quest.lastPlayedQuest.quest_id);
    if( null != current_quest ){
      _bCanContinue.Value = current_quest.disable_continue ? 0 : 1;
    }
  }
  if( (_DataManager_battle.getBattleMode() == BattleMode.RaidBoss) && ( null != DataManager.gameinfo ) && ( null != DataManager.gameinfo.raid ) ){
    _bCanContinue.Value = DataManager.gameinfo.raid.disable_continue ? 0 : 1;
  }

      // The state changes before spawning, so the next FixedUpdate already runs UpdateBattle.
      _battleSeq = eBattleSeq.Battle;
      _playerManager.GenerateParty(false);
      // Runs after GenerateParty so that it counts whatever party that call has added to the
      // player list.
      Mission_CountJobWeapon();
      _enemyManager.StartGenerate();
      _interfaceManager.EnableInput(true, true, true, true);

      // キャプチャのチェック
      if( TutorialManager.IsTutorial() == false && (DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_KAMCORD)) ){
        KamcordManager.mgr.StartRecording();
      }
      if( TutorialManager.IsTutorial() == false ){
        ReplayKit.rkMgr.StartRecording();
      }
    }
  }

  /// <summary>
  /// Evaluated every fixed step. Losing (no active living player, or any living enemy out of
  /// bounds) beats winning, and winning beats time-up, so a raid boss killed on the same step the
  /// limit expires counts as a win. Any branch that leaves Battle triggers the cleanup at the end
  /// of the method.
  /// </summary>
  protected virtual void UpdateBattle()
  {
    UpdateTime();
    UpdateBGM();

    // Reset here so that it stays -1 on steps where no living big boss is found; with several
    // bosses, the last one in the list sets it.
    _bossLine = -1;

    bool isRaidBoss = (_DataManager_battle.getBattleMode() == BattleMode.RaidBoss);

    bool bRaidBossDead = false;
    bool overLine = false;
    bool bWin = false;
    // Counts only active living players, so characters that are alive but inactive do not prevent
    // a loss.
    bool bLose = (GetMemberCount(eCharaType.PLAYER, true, false, false, false) <= 0);
    bool bTimeUp = false;
    int live_enemy_num = 0;

    // One pass over the enemy list gathers the boss line, the out-of-bounds flag, the raid boss
    // death and the number of active living enemies.
    _aChara_Enemy.ForEach((chr) => {
      if(null == chr){
        return;
      }

      // For example, a living big boss at x = 3 sets the boss line to 4.5.
      if (chr._state != eCharaState.Dead)
      {
        if (chr._param.isBigBossType()){
          _bossLine = chr._transform.position.x +1.5f;
        }
        if (GroundManager.isEnemyOutbound(chr._transform.position)){
          overLine = true;
        }
      }

      if (isRaidBoss)
      {
        if (chr._param.isRaidBoss && chr._param.hp <= 0){
          bRaidBossDead = true;
        }
      }

      // Only enemies that are both alive and active count toward the non-raid win check.
      if (chr.IsAlive() && chr._isActive) {
        live_enemy_num++;
      }
    });
    
    // Raid battles end in a win only when a raid boss's hp reaches 0 or below; remaining ordinary
    // enemies do not matter.
    if(isRaidBoss)
    {
      if(bRaidBossDead){
        bWin = true;
      }
      bTimeUp = IsTimeUp();
    }
    else
    {
      // A non-raid win also needs the enemy manager to report it has nothing left, so a gap
      // between waves does not count as a win.
      bWin = ((0 == live_enemy_num) && _enemyManager.IsEnemyEmpty());
    }

    // どちらのチームがいなくなったかで分岐
    if ( bLose || overLine)
    {
      // Lose branch: disables input, resets the mission value es, and shows the lose panel with
      // the current count of user item key 3 (0 if absent), soul stones and the continue
      // permission.
      BattleEffectManager.Get().clearEffectRef();
      _interfaceManager.EnableInput(false, false, false, true);
      _battleSeq = eBattleSeq.ResultLose;

      // ミッション判定
      _Mission_es.Value = 0;

      AppInit.CleanupMemory();

      int jewelNum = 0;
      if( DataManager.user.player.item.ContainsKey( 3 ) ){
        jewelNum = DataManager.user.player.item[3];
      }

      int ssNum = DataManager.user.player.soulStone;

      _bLoseDialog = true;
      bool canContinue = (_bCanContinue.Value == 0)? false: true;
      _resultLose = _interfaceManager.GetBattleGUI().SetPanelResultLose( overLine, jewelNum, ssNum, isRaidBoss, _fContinueAddLimitTime, canContinue );

      if( null != _tutorial ){
        _tutorial.HideTutorial( true );
      }
    }
		// 勝ち処理(観戦では発生しない)
		else if(bWin)
		{
		  // Win branch: the mission value es is recounted as the number of living players marked
		  // isSPHelper, and WinWait gets 15 s as a fallback limit.
		  BattleEffectManager.Get().clearEffectRef();
		  _enemyManager.releaseAssetBundle();
		  _interfaceManager.EnableInput(false, false, false, true);

		  _battleSeq = eBattleSeq.WinWait;

		  // ミッション判定
		  _Mission_es.Value = 0;

		  AppInit.CleanupMemory();

		  // ウェーブクリア演出時間(応援helper消滅演出を含む)
		  _counter = 15.0f;
		  // A null list is skipped, leaving es at 0.
		  List<CharaBehavior> playerCharaList = GetAllCharaList( eCharaType.PLAYER );
			if( playerCharaList != null ) {
			playerCharaList.ForEach( (cb) => {
				if( null == cb ) {
					return;
				}
				if( false == cb.IsAlive() ) {
					return;
				}
				if( cb._param.isSPHelper ) {
					_Mission_es.Value++;
				}
			} );
			}

		  if( _enemyManager.IsBossMode() )
		  {
			CameraManager.Get().SetShake(1.0f, 0.4f);

			//デモ用にバトル国を戻す
			SetBattleSpeed(1.0f);

			// In boss mode, speed is put back to 1 and a white fade is placed under the result
			// parent before the finish sound plays.
			GameObject panel = GameObject.Instantiate(Resources.Load("2D/Prefab/FadeObject")) as GameObject;
			FadeObject fadeComp = panel.GetComponent<FadeObject> ();
			fadeComp.SetParent(_interfaceManager._panelBattleGUI._parentResult, -10.0f);
			fadeComp.FadeStart(1.0f, Color.white, new Color(1.0f, 1.0f, 1.0f, 0), true);

            SoundManager.GetSePlayer().PlaySE("SE_BATTLE_FINISH");
		  }
		}
		// TimeUP判定
		else if(bTimeUp)
		{
		  // Time-up branch: enemies run away, a TimeUp dialog opens, and UpdateResultTimeUp
		  // dismisses it after 3 s.
		  BattleEffectManager.Get().clearEffectRef();

		  _enemyManager.releaseAssetBundle();
		  _interfaceManager.EnableInput(false, false, false, true);
		  _enemyManager.ExecRunAway();
		  _counter = 3f;

		  GameObject panelCmn = NGUITools.AddChild( _interfaceManager._panelBattleGUI._parentResult, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject );
		  panelCmn.transform.localPosition = new Vector3( 0.0f, 0.0f, -600.0f );
		  _cmnDialog = panelCmn.GetComponent<PanelCommonDialog>();
		  _cmnDialog.SetCommonDialog( (bool result)=>{}, PanelCommonDialog.TitleType.CommonBase, "TimeUp", Text.Get( "BattleManager_18" ), false, false );
		  _battleSeq = eBattleSeq.ResultTimeUp;

		  // ミッション判定
		  _Mission_es.Value = 0;
		}

    // Runs on the step the battle leaves Battle: wave-dead enemies are destroyed, both wave-dead
    // lists are emptied, and every player's status is reset, including inactive and dead players,
    // because all four filters are off.
    if( _battleSeq != eBattleSeq.Battle )
    {
      deleteAllWaveDeadEnemy();
      deleteAllWaveDeadPlayer();

      _enemyManager.EnemyWarningDelete();

      _interfaceManager._dragMarker.resetMarker();

		  List<CharaBehavior> playerChara = GetMemberList(eCharaType.PLAYER, false, false, false, false);
		  playerChara.ForEach((cb) =>
		  {
				if (cb != null)
				{
					cb._charaStatus.ResetStatus();
				}
		  });
      
      AppInit.CleanupMemory();
    }
  }

  /// <summary>
  /// Leaves WinWait once no active living enemy remains and the treasure effect has finished, or
  /// once the 15 s fallback runs out, whichever comes first.
  /// </summary>
  protected virtual void UpdateWinWait()
  {
    _counter -= GetDeltaTime();

    bool isEnemyEmpty = GetMemberCount(eCharaType.ENEMY, true, false, false, false) <= 0;
    bool bTreasureEndEffect = _interfaceManager.GetBattleGUI().IsEndTreasureEffect();

    if ( (isEnemyEmpty && bTreasureEndEffect) || (_counter <= 0) ){
      _battleSeq = eBattleSeq.ReportWait;

      SeqReward.ClearNewCardList();


	  // Keeps the smallest try count; 0 means none is stored yet. For example, a stored 3 and one
	  // continue this time (try 2) store 2, while a stored 1 is kept.
	  int try_count = GetContinueCount()+1;
	  if( DataManager.battle.tryCount == 0 || DataManager.battle.tryCount > try_count )
	  {
	       DataManager.battle.tryCount = try_count;
      }

	 // Sets ReportWait before the request so this branch cannot send a second report while
	 // waiting.
	 DataManager.battle.waveMax = _enemyManager.GetMaxWave();
	 SequenceManager.ShowProgressIcon(true);
      
      // ミッション判定
      string text_mission = makeMissionBattle();
      
	  // Reports a win with the average loss time formatted to two decimals, a flag for no player
	  // deaths, the skill finish value and the mission string. The null check relies on Unity's
	  // overloaded equality, so a manager destroyed during the request skips the rest.
	  DataManager.accessor.battleResult( (DP_RESULT result, daBattleEarning earning) => {
				SequenceManager.ShowProgressIcon( false );

				DebugUtils.Assert(null != this, "Lambda execution , Object is NULL");
				if(null == this){ return; }

				if( result != DP_RESULT.SUCCESS )
				{
					ShowBattleErrorDialog(result);
					_interfaceManager.GetBattleGUI().BatleDisableGUI();
					return;
				}

        _resultWin = _interfaceManager.GetBattleGUI().SetPanelResultWin(earning, false, false);

        if( _bBGMLoad )
        {
          SoundManager.GetBgmPlayer().PlayIntroLoop("BGM_WIN_INTRO", "BGM_WIN_LOOP", 1.0f );
        }
        if( null != _tutorial ){
          _tutorial.HideTutorial( true );
        }
        _battleSeq = eBattleSeq.ResultWin;
        _playerManager.ExecResult();
        _interfaceManager.GetBattleGUI().SetHide();
        _groundManager.DispGridLine(false);
        _groundManager.DispEndLine(false);
        _groundManager.ShowBarricade(false);
      }, BattleResult.WIN, string.Format("{0:f2}", _enemyManager.GetLossTimeAverage()), _playerManager.GetDeadNum() == 0, _playerManager.skillFinish, text_mission
      );
    }
  }

  protected virtual void UpdateResultWin()
		{
    // Polls the result panel each step. If the replay prompt is shown, the state becomes
    // KamcordPrompt, which has no FixedUpdate case, so nothing happens until either answer calls
    // NextScene(true).
    if( _resultWin.IsDone() ){

      if(false == TutorialManager.IsTutorial() && KamcordManager.mgr.IsDeviceSupported && (DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_KAMCORD)) ){
        _battleSeq = eBattleSeq.KamcordPrompt;
        GameObject panelCmn = NGUITools.AddChild( _interfaceManager._panelBattleGUI._parentResult, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject );
        panelCmn.transform.localPosition = new Vector3( 0.0f, 0.0f, -600.0f );
        _cmnDialog = panelCmn.GetComponent<PanelCommonDialog>();

        _cmnDialog.SetCommonDialog(
          (bool result)=>{
            if(result){
              KamcordManager.mgr.ShowView();  // バトル戦術動画の視聴を選択した場合は、動画ビューを表示
              NextScene(true);
            }
            else{
              NextScene(true);
            }
          }, PanelCommonDialog.TitleType.CommonBase, Text.Get("View_Replay_Title"), Text.Get("View_Replay_Body"), true, true );
      }
      else{
        NextScene(true);
      }
    }
  }

  protected virtual void UpdateResultLose()
  {
    // Continue path: removes the lose panel and walls, returns to Battle and revives both sides.
    // For raids the limit grows by _fContinueAddLimitTime, and a 0.7 s count-up animation starts.
    if( (null != _resultLose) && _resultLose.IsContinue() ){
      Destroy( _resultLose.gameObject );

      // Walls are cleared before returning to Battle.
      forceClearWall();

      PanelCharaInfo infoPanel = _interfaceManager.GetCharaInfo();
      if( null != infoPanel ){
        infoPanel.DismissPanel();
      }

      _resultLose = null;
      _battleSeq = eBattleSeq.Battle;

      IncContinueCount();

      _playerManager.ContinueParty();
      _enemyManager.ContinueEnemy();
      _interfaceManager.EnableInput(true, true, true, true);

      // レイド専用。
      bool isRaidBoss = (_DataManager_battle.getBattleMode() == BattleMode.RaidBoss);
     // For example, with 30 s per continue a limit of 0 becomes 30, and UpdateTime shows it rising
     // over 0.7 s.
     if( isRaidBoss && _fContinueAddLimitTime > 0.0f ){
        _fTimeCountupTimer = 0.7f;
        _fTimeCountupTimerMAX = _fTimeCountupTimer;

        _limitTime += _fContinueAddLimitTime;
      }
    }
    else if( _resultLose.IsGiveUp() ){
      // Give-up path: RequestGiveUp moves the state to ReportWait, so this branch runs only once.
      RequestGiveUp();
    }
  }

  protected virtual void UpdateResultTimeUp()
  {
    // After 3 s the dialog is dismissed and a TIMEUP result is reported. On success the win panel
    // is reused with its time-up flag and the state becomes ResultWin, so UpdateResultWin handles
    // the exit.
    _counter -= GetDeltaTime();
    if(_counter <= 0f)
    {
      _cmnDialog.Dismiss(true);
      _battleSeq = eBattleSeq.ReportWait;
      SequenceManager.ShowProgressIcon(true);

      // ミッション判定
      string text_mission = makeMissionBattle();

	  DataManager.accessor.battleResult( (DP_RESULT result, daBattleEarning earning) => {
				SequenceManager.ShowProgressIcon( false );
			DebugUtils.Assert(null != this, "Lambda execution , Object is NULL");
			if(null == this){ return; }

				if( result != DP_RESULT.SUCCESS )
				{
					ShowBattleErrorDialog(result);
					_interfaceManager.GetBattleGUI().BatleDisableGUI();
					return;
				}

		  _resultWin = _interfaceManager.GetBattleGUI().SetPanelResultWin(earning, true, false);
		  
		  if( null != _tutorial ){
        _tutorial.HideTutorial( true );
      }
      _battleSeq = eBattleSeq.ResultWin;

		  _interfaceManager.GetBattleGUI().SetHide();

		  _groundManager.DispGridLine(false);
		  _groundManager.DispEndLine(false);

		  _playerManager.ExecResult();
      
      }, BattleResult.TIMEUP, text_mission
      );
    }
  }

  protected virtual void UpdateTime()
  {
    // _battleTime grows on every Battle step, while play time and the raid limit pause during wave
    // bonus or before the first wave.
    float deltaTime = GetDeltaTime();
    _battleTime += deltaTime;

    if( ( false == _enemyManager.IsWaveBonus() ) && ( _enemyManager.GetCurrentWave() >= 0 ) )
    {
      _BattlePlayTime += deltaTime;
    }

    bool isRaidBoss = (_DataManager_battle.getBattleMode() == BattleMode.RaidBoss);
    if( isRaidBoss )
    {
      // Value from before this step's decrement, passed to the counter display alongside the
      // animated value.
      float rawTime = _limitTime;

      if( ( false == _enemyManager.IsWaveBonus() ) && ( _enemyManager.GetCurrentWave() >= 0 ) )
      {
        _limitTime -= deltaTime;
      }

      float addTime = 0.0f;
      // Count-up example with a 0.02 s step, 30 s added and MAX 0.7: after one step the timer is
      // 0.68, t is about 0.971, and addTime is about 29.1. The display therefore starts near the
      // old limit and climbs to the new one as t reaches 0.
      if( _fTimeCountupTimer > 0.0f ){
        _fTimeCountupTimer -= deltaTime;
        if( _fTimeCountupTimer > 0.0f ){
          float t = _fTimeCountupTimer / _fTimeCountupTimerMAX;
          addTime = _fContinueAddLimitTime * t;
        }
        else{
          _fTimeCountupTimer = -1.0f;
          _fTimeCountupTimerMAX = -1.0f;
        }
      }

      // Outside an animation addTime is 0, so the display shows the real limit.
      float nowTime = _limitTime - addTime;
      _interfaceManager.SetTimeCounter(nowTime, rawTime);
    }
  }

  protected virtual void UpdateBGM()
  {
    if( !_bBGMLoad ){
      return;
    }

    BgmPlayer player = SoundManager.GetBgmPlayer();

    string strIntro = null, strLoop = null;

    // Raid music takes priority over boss music, which takes priority over the main track.
    if( BattleMode.RaidBoss == _DataManager_battle.getBattleMode() ){
      strIntro = _bgmTable._raidIntro;
      strLoop = _bgmTable._raidLoop;
    }
    else if( _enemyManager.IsBossMode() ){
      strIntro = _bgmTable._bossIntro;
      strLoop = _bgmTable._bossLoop;
    }
    else{
      strIntro = _bgmTable._mainIntro;
      strLoop = _bgmTable._mainLoop;
    }

    // Compares against the playing name, so calling this every step does not restart a track that
    // is already playing. A null intro plays the loop alone.
    if( (null != strLoop) && ( player.GetPlayName() != strLoop ) )
    {
      if( null == strIntro )
      {
        player.Play( strLoop );
      }
      else{
        player.PlayIntroLoop( strIntro, strLoop, 1.0f );
      }
    }
  }

  // HUDやキャラを生成/破棄する場合に呼ぶ
  public virtual void addCharaBehavior(CharaBehavior chr, bool bActive = true)
  {
    // Duplicates are ignored. Characters of any type other than PLAYER or ENEMY go only into the
    // master list. OnAdd runs before SetActive.
    if (!_aChara.Contains(chr))
    {
      _aChara.Add(chr);
    }

    if (chr._type == eCharaType.PLAYER )
    {
      if (!_aChara_Player.Contains(chr))
      {
        _aChara_Player.Add(chr);
      }
    }
    else if (chr._type == eCharaType.ENEMY)
    {
      if (!_aChara_Enemy.Contains(chr))
      {
        _aChara_Enemy.Add(chr);
      }
    }
    chr.OnAdd();
		chr.SetActive(bActive);
  }

  /// <summary>
  /// A forced delete removes the character from all lists and destroys its GameObject. Otherwise an
  /// enemy leaves the lists and waits in the wave-dead list, while a player stays in both lists but
  /// is deactivated and replaced.
  /// </summary>
  public virtual void deleteCharaBehavior( CharaBehavior chr, bool forceDelete)
  {
    if (forceDelete)
    {
      chr.OnDelete();
      _aChara.Remove(chr);
      if (chr._type == eCharaType.ENEMY){
        _aChara_Enemy.Remove(chr);
      }
      else if( chr._type == eCharaType.PLAYER ){
        _aChara_Player.Remove( chr );
      }

      GameObject.Destroy(chr.gameObject);
    }
    else
    {
      chr.OnDelete();

      // The enemy's GameObject stays alive, inactive, until deleteAllWaveDeadEnemy destroys it.
      if (chr._type == eCharaType.ENEMY)
      {
        _aChara.Remove(chr);
        _aChara_Enemy.Remove(chr);

        if (!_aChara_EnemyWaveDead.Contains(chr)){
          _aChara_EnemyWaveDead.Add(chr);
        }

		chr.SetActive(false);
			
      }
      else if (chr._type == eCharaType.PLAYER)
      {
		chr.SetActive(false);
				
		// Lists alive players regardless of active state; the first inactive one is activated and
		// walks from ground cell (6, 0) toward (5, 1), and at most one is brought in.
		List<CharaBehavior> playerChara = GetMemberList(eCharaType.PLAYER, false, false, true, false);
		foreach(var cb in playerChara)
		{
		  if(cb._isActive == false)
		  {
			cb.SetActive(true);
			cb.SetState(eCharaState.Walk);
			cb._transform.position = GroundManager.GetPos(6, 0);
			cb._isMoveReq = true;
			cb._moveTarget = GroundManager.GetPos(5, 1);
			break;
		  }
		}

        // Rechecks party abilities after the change in active members, then records the removed
        // player in the wave-dead list.
        _playerManager.PartyAbilityCheck();

        if (!_aChara_PlayerWaveDead.Contains(chr))
        {
          _aChara_PlayerWaveDead.Add(chr);
        }
      }
    }
  }
    
  //Getter
  public eBattleSeq GetBattleSequence()
  {
    return _battleSeq;
  }

  /// <summary>
  /// Shows a text-only dialog. Closing it either opens the replay prompt (KamcordPrompt state) or
  /// calls NextScene(false) directly, and then plays the touch sound.
  /// </summary>
  protected virtual void ShowBattleCancelDialog()
  {
    GameObject dialogObj = NGUITools.AddChild( _interfaceManager._panelBattleGUI._parentResult, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject );
    dialogObj.transform.localPosition = new Vector3( 0.0f, 0.0f, -600.0f );

    // lambda capture .
    _cmnDialog = dialogObj.GetComponent<PanelCommonDialog> ();

    _cmnDialog.SetCommonDialog(
      (bool resultTmp)=>{
      DebugUtils.Assert(null != this, "Lambda execution , Object is NULL");
      if(null == this){ return; }

        if(false == TutorialManager.IsTutorial() && KamcordManager.mgr.IsDeviceSupported && (DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_KAMCORD)) ){
          _battleSeq = eBattleSeq.KamcordPrompt;
          GameObject panelCmn = NGUITools.AddChild( _interfaceManager._panelBattleGUI._parentResult, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject );
          panelCmn.transform.localPosition = new Vector3( 0.0f, 0.0f, -600.0f );
          _cmnDialog = panelCmn.GetComponent<PanelCommonDialog>();

          _cmnDialog.SetCommonDialog(
            (bool result)=>{
              if(result){
                KamcordManager.mgr.ShowView();  // バトル戦術動画の視聴を選択した場合は、動画ビューを表示
                NextScene(false);
              }
              else{
                NextScene(false);
              }
            }, PanelCommonDialog.TitleType.CommonBase, Text.Get("View_Replay_Title"), Text.Get("View_Replay_Body"), true, true );
        }
        else{
          NextScene(false);
        }

      SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
    }, PanelCommonDialog.TitleType.TextOnly, Text.Get("BattleManager_32"), NGUIFontColorTag.red + Text.Get("BattleManager_33"), true, false);
  }

  /// <summary>
  /// The message joins localized texts with the numeric result code, for example "(Err:7)" for a
  /// code of 7. An already-used-data error adds one more text, and closing the window ends the
  /// battle as a loss.
  /// </summary>
  protected virtual void ShowBattleErrorDialog(DP_RESULT result)
  {
		int resultInt = (int)(result);
		string sEL = Text.Get("BattleManager_34");
		if(result == DP_RESULT.ERR_BATTLE_ALREADY_USED_DATA )
		{
			sEL += Text.Get("BattleManager_35");
		}

		SequenceManager.SetErrorWindow(delegate(bool res)
		{
			DebugUtils.Assert(null != this, "Lambda execution , Object is NULL");
			if(null == this){ return; }

			NextScene( false /* isWin */ );
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		},
			Text.Get("BattleManager_36") + sEL + "(Err:" + resultInt + ")",Text.Get("U_Panel_Common_17"),null);
  }

  /// <summary>
  /// Stops both recordings, keeps the highest wave reached in waveMax, resets tryCount to 0 and
  /// reports a loss. After a successful report, a battle where continue is forbidden and the lose
  /// panel was shown goes straight to the next scene; otherwise the cancel dialog is shown.
  /// </summary>
  public virtual void RequestGiveUp()
  {
    KamcordManager.mgr.StopRecording();
    ReplayKit.rkMgr.StopRecording();

	_battleSeq = eBattleSeq.ReportWait;
    if( _bBGMLoad )
    {
      SoundManager.GetBgmPlayer().FadeOut( 0.3f );
    }

	int try_max = _enemyManager.GetCurrentWave();
	if( DataManager.battle.waveMax < try_max )
	{
		DataManager.battle.waveMax = try_max;
    }
	DataManager.battle.tryCount = 0;
	SequenceManager.ShowProgressIcon(true);

    // ミッション判定
    string text_mission = makeMissionBattle();

	DataManager.accessor.battleResult( (DP_RESULT result, daBattleEarning earning) => {
			SequenceManager.ShowProgressIcon( false );
		DebugUtils.Assert(null != this, "Lambda execution , Object is NULL");
		if(null == this){ return; }

		  if( result != DP_RESULT.SUCCESS )
		  {
			ShowBattleErrorDialog(result);
			return;
		  }
		  else
		  {
				// With continue forbidden after a loss, the cancel dialog is skipped.
				if( _bCanContinue.Value == 0 && _bLoseDialog == true )
				{
					NextScene(false);
				}
				else
		  		{
				  ShowBattleCancelDialog();
				}
		  }
	  }, BattleResult.LOSE, text_mission
    );
  }

  // 指定したキャラを返す
  public CharaBehavior FindCharaByName(string name)
  {
    // Linear search of the master list by GameObject name; returns the first match or null.
    List<CharaBehavior>.Enumerator it = _aChara.GetEnumerator();
    while (it.MoveNext())
    {
      if (it.Current.name == name)
      {
        return it.Current;
      }
    }
    return null;
  }
  /// <summary>
  /// Returns the first registered character whose cid matches, or null.
  /// </summary>
  public CharaBehavior FindChara( int charaID )
  {
    List<CharaBehavior>.Enumerator it = _aChara.GetEnumerator();
    while (it.MoveNext())
    {
      if ( it.Current._param.cid == charaID)
      {
        return it.Current;
      }
    }
    return null;
  }
  /// <summary>
  /// Searches only the enemy list and matches on _index.
  /// </summary>
  public CharaBehavior FindEnemy( int idx )
  {
    List<CharaBehavior>.Enumerator it = _aChara_Enemy.GetEnumerator();
    while( it.MoveNext() )
    {
      if((it.Current._type == eCharaType.ENEMY) && (it.Current._index == idx))
      {
        return it.Current;
      }
    }
    return null;
  }
  /// <summary>
  /// Returns the first player with isHelper set, or null.
  /// </summary>
  public CharaBehavior FindHelper()
  {
    List<CharaBehavior>.Enumerator it = _aChara_Player.GetEnumerator();
    while (it.MoveNext())
    {
			if (it.Current._param.isHelper)
      {
        return it.Current;
      }
    }
    return null;
  }

  /// <summary>
  /// Collects active, living, non-parachuting characters of the given type other than src, paired
  /// with their distance from src, and orders them with CompareFindList.
  /// </summary>
  public List<Pair<CharaBehavior, float>> FindNear(CharaBehavior src, eCharaType charaType, float fLength )
  {
		List<Pair<CharaBehavior, float>> result = new List<Pair<CharaBehavior, float>>(8);

		List<CharaBehavior> a = GetAllCharaList(charaType);
		a.ForEach(
			( chr ) =>
			{
			if(null == chr){
			return;
			}
			if(chr == src) {
			return;
			}
			if(!chr._isActive) {
			return;
			}
			if( !chr.IsAlive() ){
			return;
			}
			if( chr.isParachuting() ) {
			return;
			}
			Vector3	vec	= chr._transform.position - src._transform.position;
			float	len	= vec.magnitude;
			// The reach grows with the target's size. For example, fLength 2, bodyRadius 0.5 and
			// statusBodyRadius 2 accept targets closer than 3.
			if(len < fLength + chr._param.bodyRadius * chr._param.statusBodyRadius){
			result.Add(new Pair<CharaBehavior, float>(chr, len));
			}
			}
		);
		result.Sort(new CompareFindList());
		return result;
  }
  /// <summary>
  /// Same filters and radius rule as FindNear, but distances are measured from pos instead of from
  /// src.
  /// </summary>
  public List<Pair<CharaBehavior, float>> FindNearPosition(CharaBehavior src, eCharaType charaType, Vector3 pos, float fLength)
  {
		List<Pair<CharaBehavior, float>> result = new List<Pair<CharaBehavior, float>>(8);

		List<CharaBehavior> a = GetAllCharaList(charaType);
		a.ForEach(
			( chr ) =>
			{
			if(null == chr){
			return;
			}
			if(chr == src) {
			return;
			}
			if(!chr._isActive) {
			return;
			}
			if( !chr.IsAlive() ){
			return;
			}
			if( chr.isParachuting() ) {
			return;
			}
			Vector3	vec	= chr._transform.position - pos;
			float	len	= vec.magnitude;
			if(len < fLength + chr._param.bodyRadius * chr._param.statusBodyRadius){
			result.Add(new Pair<CharaBehavior, float>(chr, len));
			}
			}
		);
		result.Sort(new CompareFindList());
		return result;
  }

  /// <summary>
  /// Convenience overload that scans from src's own position.
  /// </summary>
  public List<Pair<CharaBehavior, float>> FindLine( CharaBehavior src, eCharaType charaType, float fLength, bool checkRight, bool checkLeft )
  {
    List<Pair<CharaBehavior, float>> result = FindLine( src, charaType, src._transform.position, fLength, checkRight, checkLeft );
    return result;
  }

  //引数の位置から周囲を走査するよ
  public List<Pair<CharaBehavior, float>> FindLine(CharaBehavior src, eCharaType charaType, Vector3 pos, float fLength, bool checkRight,  bool checkLeft )
  {
    // Unlike FindNear, the range test uses plain fLength without body radius, and only targets in
    // the same ground Z lane as pos are kept, except big bosses, which match any lane.
    List<Pair<CharaBehavior, float>> result = new List<Pair<CharaBehavior, float>>(8);

    List<CharaBehavior> a = GetAllCharaList( charaType );
    
    // X座標の判定だけだと敵が横に溜まった時のバグが生じるのでZも見ておく
    int line = GroundManager.GetGroundZ( pos.z );
    a.ForEach( (chr) =>
            {
              if(null == chr){
                return;
              }
              if (chr == src) {
                return;
              }
              if (!chr._isActive) {
                return;
        }
				if( !chr.IsAlive() ){
					return;
				}
				if( chr.isParachuting() ) {
					return;
				}
				if(( chr.GroundZ() != line ) && ( false == chr._param.isBigBossType() ) ){
                return;
              }
              if( false == GroundManager.isInboundX( chr._transform.position ) ){  // 画面外にいてもバリアには当たらないよ
                return;
              }
              Vector3	vec	= chr._transform.position - pos;
              // checkRight false drops targets with a larger x, and checkLeft false drops those
              // with a smaller x. A target at exactly the same x passes both tests.
              if( ( false == checkRight ) && ( vec.x > 0.0f ) ){
                return;
              }
              else if( ( false == checkLeft ) && ( vec.x < 0.0f ) ){
                return;
              }

              float	len	= vec.magnitude;
              if(len < fLength ){
                result.Add( new Pair<CharaBehavior, float>( chr, len ) );
              }
          } );
    result.Sort(new CompareFindList());
    return result;
  }

  /// <summary>
  /// Keeps targets in the same ground X column as src, within the screen's X bounds and closer than
  /// fLength.
  /// </summary>
  public List<Pair<CharaBehavior, float>> FindLineX(CharaBehavior src, eCharaType charaType, float fLength)
  {
    List<Pair<CharaBehavior, float>> result = new List<Pair<CharaBehavior, float>>(8);

    List<CharaBehavior> a = GetAllCharaList( charaType );
    a.ForEach( (chr) =>
      {
        if(null == chr){
          return;
        }
        if(chr == src) {
          return;
        }
        if(!chr._isActive) {
          return;
        }
				if( !chr.IsAlive() ){
					return;
				}
				if( chr.isParachuting() ) {
					return;
				}
				if( chr.GroundX() != src.GroundX() ){
          return;
        }
        if( false == GroundManager.isInboundX( chr._transform.position ) ){
          return;
        }
        Vector3	vec	= chr._transform.position - src._transform.position;
        float	len	= vec.magnitude;
        if(len < fLength ){
          result.Add( new Pair<CharaBehavior, float>( chr, len ) );
        }
      } );
    result.Sort( new CompareFindList() );
    return result;
  }

  // 魔法攻撃のターゲットを検索
  public List<Pair<CharaBehavior, float>> FindMagicTarget(CharaBehavior src, eCharaType charaType)
  {
    // Splits targets in src's Z lane into two groups by side. There is no distance limit; the
    // preferred group is returned if non-empty, otherwise the other.
    List<Pair<CharaBehavior, float>> resultF = new List<Pair<CharaBehavior, float>>(8);
    List<Pair<CharaBehavior, float>> resultB = new List<Pair<CharaBehavior, float>>(8);

	// dir is 1 when searching enemies and -1 otherwise.
	int dir = ((charaType == eCharaType.ENEMY) ? 1 : -1);

    List<CharaBehavior> a = GetAllCharaList(charaType);
    a.ForEach((chr) => {
      if (null == chr){
		return;
      }
      if (chr == src) {
		return;
      }
      if (!chr._isActive) {
		return;
      }
			if (!chr.IsAlive()) {
				return;
			}
			if (chr.isParachuting()) {
				return;
			}
			if( chr.GroundZ() != src.GroundZ() ){
          return;
      }
      if( false == GroundManager.isInboundX( chr._transform.position ) ){  // 画面外にいてもバリアには当たらないよ
          return;
      }
      Vector3 vec = chr._transform.position - src._transform.position;
      float len = vec.magnitude;
        
        // 向きと同方向を優先
		if ((src._transform.position.x - chr._transform.position.x) * dir < 0)
        {
        // For enemy targets (dir 1), src at x 2 and a target at x 5 give (2 - 5) * 1 = -3 < 0, so
        // the target lands in resultB, which is returned first.
        resultB.Add(new Pair<CharaBehavior, float>(chr, len));
        }
        else
        {
        resultF.Add(new Pair<CharaBehavior, float>(chr, len));
        }

    });
    if( resultB.Count > 0 ){
      resultB.Sort(new CompareFindList());
      return resultB;
    }
    resultF.Sort(new CompareFindList());
    return resultF;
  }

  /// <summary>
  /// Returns a new list that the caller may modify. onlyAlive defaults to true, and the list
  /// follows the stored order of the chosen team list.
  /// </summary>
  public List<CharaBehavior> GetMemberList(eCharaType type, bool onlyActive, bool onlyVisible = false, bool onlyAlive = true, bool onlyInGround = false)
  {
    List<CharaBehavior> hitlist = new List<CharaBehavior>(10);

    List<CharaBehavior> a = GetAllCharaList( type );
    a.ForEach( (chr) =>
      {
        if(null == chr){
          return;
        }
        // Each flag that is false skips its test, so passing all false returns every non-null
        // member.
        if (onlyActive && !chr._isActive) {
          return;
        }

        if (onlyAlive && !chr.IsAlive()) {
          return;
        }

        if (onlyInGround && !GroundManager.isInbound(chr._transform.position))
        {
          return;
        }
        
        hitlist.Add(chr);
      } );
    return hitlist;
  }

  /// <summary>
  /// Counts with the same filters as GetMemberList without building a list.
  /// </summary>
  public int GetMemberCount(eCharaType type, bool onlyActive, bool onlyVisible, bool onlyAlive, bool onlyInGround = false)
  {
    int ret = 0;
    List<CharaBehavior> a = GetAllCharaList( type );
    if (a.Count == 0){
      return ret;
    }

    a.ForEach( (chr) =>
      {
        if(null == chr){
          return;
        }
        if (onlyActive && !chr._isActive) {
          return;
        }

        if (onlyAlive && !chr.IsAlive()) {
          return;
        }

        if (onlyInGround && !GroundManager.isInbound(chr._transform.position))
        {
          return;
        }
        
        ret++;
      } );
    return ret;
  }

  
  /// <summary>
  /// Returns each element type at most once, in order of first appearance among alive players.
  /// containSub also counts inactive players.
  /// </summary>
  public List<ELEMENT_TYPE> GetActiveManaList(bool containSub = false)
  {
    List<ELEMENT_TYPE> hitlist = new List<ELEMENT_TYPE>(10);
    List<CharaBehavior> a = GetAllCharaList( eCharaType.PLAYER );
    a.ForEach( (chr) =>
      {
        if(null == chr){
          return;
        }
        if (!chr._isActive && !containSub) {
          return;
        }

		if (!chr.IsAlive()) {
			return;
		}

		  //ヘルパーは数を数えない
        if(chr._param.isHelper && !chr._param.isFriend){
          return;
        }
        
        // A helper that is also a friend passes the check above and counts.
        ELEMENT_TYPE eType = Constants.GetJobMana(chr._param.jobType);
        if(!hitlist.Contains(eType)){
          hitlist.Add(eType);
        }
      } );
    return hitlist;
  }

  /// <summary>
  /// Returns the stored list itself; changes made by the caller affect the manager.
  /// </summary>
  public List<CharaBehavior> GetAllCharaList()
  {
    return _aChara;
  }

  /// <summary>
  /// Any type other than PLAYER or ENEMY returns the master list.
  /// </summary>
  public List<CharaBehavior> GetAllCharaList( eCharaType type )
  {
    List<CharaBehavior> a = _aChara;
    switch( type )
    {
      case eCharaType.PLAYER: a = _aChara_Player; break;
      case eCharaType.ENEMY: a = _aChara_Enemy; break;
    }
    return a;
  }

  // =============================================================================
  // ウェーブ切り替えの際に消すキャラ
  // =============================================================================
  // Enemy
  public List<CharaBehavior> GetWaveDeadEnemy()
  {
    // Returns the stored list, not a copy.
    return _aChara_EnemyWaveDead;
  }

  public void deleteWaveDeadEnemy(CharaBehavior cb)
  {
    _aChara_EnemyWaveDead.Remove( cb );
  }

  /// <summary>
  /// Destroys each parked enemy's GameObject, then empties the list.
  /// </summary>
  public void deleteAllWaveDeadEnemy()
  {
    _aChara_EnemyWaveDead.ForEach(
      (cb)=>
      {
        GameObject.Destroy(cb.gameObject);
      }
    );
    _aChara_EnemyWaveDead.Clear();
  }

  // Player
  public List<CharaBehavior> GetWaveDeadPlayer()
  {
    return _aChara_PlayerWaveDead;
  }

  public void deleteWaveDeadPlayer(CharaBehavior cb)
  {
    _aChara_PlayerWaveDead.Remove( cb );
  }

  /// <summary>
  /// Only empties the list; players stay registered in the master and player lists.
  /// </summary>
  public void deleteAllWaveDeadPlayer()
  {
    _aChara_PlayerWaveDead.Clear();
  }

  public void ProduceTreasureBox(Vector3 pos, TreasureType type, int index, bool isRaid)
  {
		// Allows at most four boxes, numbered 0 to 3. A fifth call returns before the GUI call,
		// the count increase and the owner index are reached.
		if(_treasureNum == 4)
		return;
		
    _interfaceManager.GetBattleGUI().ProduceTreasureBox(_treasureNum, pos, type, isRaid);
    _treasureNum ++;

    // index は、データではなく、ウェーブや、座標をみて倒したenemyを指す。
  if( null != _DataManager_battle.treasureOwnerIndex ){
    // The owner index is recorded only when the battle data has an owner list.
    _DataManager_battle.treasureOwnerIndex.Add( index );  // どの敵からトレジャーボックスがでたか登録
  }
  }

  public int GetTreasureNum()
  {
    return _treasureNum;
  }

  public float GetBossLine()
  {
    return _bossLine;
  }

	/// <summary>
	/// Does nothing until a win panel exists.
	/// </summary>
	public void SetStartReqFriend()
	{
		if(_resultWin != null)
		{
			_resultWin.SetStartReqFriend();
		}
	}
	
  /// <summary>
  /// Outside the tutorial this always returns false.
  /// </summary>
  public bool IsWaitReqFriend() {
    bool bWait = false;
    if( null != _tutorial ){
      bWait = _tutorial.IsWaitReqFriend();
    }
    return bWait;
  }

  // オブジェクトが壁にあたるかどうかチェックに使用
  // 1.壁転送書き出し
  public void addWallTransform(Transform wall)
  {
    // Walls register here so that getWallTransform can list them for collision checks.
    _arrayWallTransform.Add(wall);
  }

  // 2.壁削除時
  public void deleteWallTransform(Transform wall)
  {
    _arrayWallTransform.Remove(wall);
  }

  // 3.参照
  public List<Transform> getWallTransform()
  {
    return _arrayWallTransform;
  }

  // 4.ウェーブバトル終了時（強制削除）
  public void forceClearWall()
  {
    // Destroys every wall still present and empties the list; UpdateResultLose calls it on each
    // continue.
    _arrayWallTransform.ForEach( (wall_trans) => {
      if( null != wall_trans ){
        GameObject.Destroy( wall_trans.gameObject );
      }
    });
    _arrayWallTransform.Clear();
  }
    
    
    /// <summary>
    /// Builds the mission report as JSON text by hand. For party cids 101 and 102 it begins
    /// {"cid":[101,102],"fid":...}, and an empty list gives "cid":[]. Note the key order: job key
    /// "1" holds _Mission_j_yu and key "4" holds _Mission_j_ki, and weapon keys jump from 5 to 8.
    /// </summary>
    internal string makeMissionBattle()
    {
        StringBuilder stbResult = new StringBuilder();
        stbResult.Append("{");
        stbResult.Append("\"cid\":[");
        // Puts a comma after every element except the last.
        for (int i = 0; i < _Mission_CIDList.Count; i++) {
            MemShuffle.ParamS_int data = _Mission_CIDList[i];
            if (i == _Mission_CIDList.Count-1) {
                stbResult.Append(data.Value);
            } else {
                stbResult.Append(data.Value + ",");
            }
        }
        stbResult.Append("],");
        stbResult.Append("\"fid\":" + _Mission_FID.Value + ",");
        stbResult.Append("\"ms\":" + _Mission_ms.Value + ",");
        stbResult.Append("\"md\":" + _Mission_md.Value + ",");
        stbResult.Append("\"sc\":{");
            stbResult.Append("\"1\":" + _Mission_sc1.Value + ",");
            stbResult.Append("\"2\":" + _Mission_sc2.Value + ",");
            stbResult.Append("\"3\":" + _Mission_sc3.Value + ",");
            stbResult.Append("\"4\":" + _Mission_sc4.Value);
            stbResult.Append("},");
        stbResult.Append("\"es\":" + _Mission_es.Value + ",");
        stbResult.Append("\"at\":" + _Mission_at.Value + ",");
        stbResult.Append("\"he\":" + _Mission_he.Value + ",");
        stbResult.Append("\"da\":" + _Mission_da.Value + ",");
        stbResult.Append("\"ba\":" + _Mission_ba.Value + ",");
        stbResult.Append("\"bu\":" + _Mission_bu.Value + ",");
        stbResult.Append("\"job\":{");
            stbResult.Append("\"0\":" + _Mission_j_se.Value + ",");
            stbResult.Append("\"1\":" + _Mission_j_yu.Value + ",");
            stbResult.Append("\"2\":" + _Mission_j_ma.Value + ",");
            stbResult.Append("\"3\":" + _Mission_j_so.Value + ",");
            stbResult.Append("\"4\":" + _Mission_j_ki.Value);
            stbResult.Append("},");
        stbResult.Append("\"weapon\":{");
            stbResult.Append("\"0\":" + _Mission_w_za.Value + ",");
            stbResult.Append("\"1\":" + _Mission_w_da.Value + ",");
            stbResult.Append("\"2\":" + _Mission_w_to.Value + ",");
            stbResult.Append("\"3\":" + _Mission_w_yu.Value + ",");
            stbResult.Append("\"4\":" + _Mission_w_ma.Value + ",");
            stbResult.Append("\"5\":" + _Mission_w_se.Value + ",");
            stbResult.Append("\"8\":" + _Mission_w_ke.Value + ",");
            stbResult.Append("\"9\":" + _Mission_w_ju.Value + ",");
            stbResult.Append("\"10\":" + _Mission_w_so.Value);
            stbResult.Append("},");
        // Uses _treasureNum directly, so "box" always matches the number of boxes produced.
        stbResult.Append("\"box\":" + _treasureNum);
        stbResult.Append("}");
        return stbResult.ToString();
    }
    
    /// <summary>
    /// Adds to the job and weapon counters without resetting them, so repeated calls accumulate;
    /// only the cid list is cleared.
    /// </summary>
    private void Mission_CountJobWeapon()
    {
    List<CharaBehavior> playerCharaList = GetAllCharaList(eCharaType.PLAYER);
    
    _Mission_CIDList.Clear();
    playerCharaList.ForEach((cb) =>
    {
      JOB_TYPE jData = cb._param.jobType;
      switch(jData)
      {
        case JOB_TYPE.WARRIOR:
          _Mission_j_se.Value = _Mission_j_se.Value + 1;
          break;
        case JOB_TYPE.SHIELD:
          _Mission_j_ki.Value = _Mission_j_ki.Value + 1;
          break;
        case JOB_TYPE.ARCHERY:
          _Mission_j_yu.Value = _Mission_j_yu.Value + 1;
          break;
        case JOB_TYPE.WIZARD:
          _Mission_j_ma.Value = _Mission_j_ma.Value + 1;
          break;
        case JOB_TYPE.HEALER:
          _Mission_j_so.Value = _Mission_j_so.Value + 1;
          break;
      }
      
      // Members whose weapon data is not found add nothing to the weapon counters.
      weaponParameter wData = DataManager.weapon.get(cb._param.weaponID);
      if (wData != null)
      {
        switch(wData.type)
        {
          case WeaponKind.SWORD:
            _Mission_w_za.Value = _Mission_w_za.Value + 1;
            break;
          case WeaponKind.AXE:
            _Mission_w_da.Value = _Mission_w_da.Value + 1;
            break;
          case WeaponKind.MACE:
            _Mission_w_to.Value = _Mission_w_to.Value + 1;
            break;
          case WeaponKind.BOW:
            _Mission_w_yu.Value = _Mission_w_yu.Value + 1;
            break;
          case WeaponKind.EVIL:
            _Mission_w_ma.Value = _Mission_w_ma.Value + 1;
            break;
          case WeaponKind.HOLY:
            _Mission_w_se.Value = _Mission_w_se.Value + 1;
            break;
          case WeaponKind.FIST:
            _Mission_w_ke.Value = _Mission_w_ke.Value + 1;
            break;
          case WeaponKind.GUN:
            _Mission_w_ju.Value = _Mission_w_ju.Value + 1;
            break;
          case WeaponKind.RIFLE:
            _Mission_w_so.Value = _Mission_w_so.Value + 1;
            break;
        }
      }
      
      // Helpers and friends go to _Mission_FID; with several, the last one in the list wins. Every
      // other member's cid is added to the list.
      if (cb._param.isHelper || cb._param.isFriend)
      {
          _Mission_FID.Value = cb._param.cid;
      }
      else
      {
          _Mission_CIDList.Add(new MemShuffle.ParamS_int(cb._param.cid));
      }
    });
    }

    internal void Mission_incManaSlot()
    {
        _Mission_ms.Value = _Mission_ms.Value + 1;
    }
    
    /// <summary>
    /// Keeps the largest damage seen; for example, 500 followed by 300 leaves 500.
    /// </summary>
    internal void Mission_damageValue(int damage)
    {
        int tmpDamage = _Mission_md.Value;
        if (tmpDamage < damage)
        {
            _Mission_md.Value = damage;
        }
    }
    
    /// <summary>
    /// Only chains 1 to 4 are counted; other values change nothing.
    /// </summary>
    internal void Mission_countChain(int chain)
    {
        if (chain == 1)
        {
            _Mission_sc1.Value = _Mission_sc1.Value + 1;
        }
        else if (chain == 2)
        {
            _Mission_sc2.Value = _Mission_sc2.Value + 1;
        }
        else if (chain == 3)
        {
            _Mission_sc3.Value = _Mission_sc3.Value + 1;
        }
        else if (chain == 4)
        {
            _Mission_sc4.Value = _Mission_sc4.Value + 1;
        }
    }
    
    /// <summary>
    /// Maps the character's active skill id to categories and increments one counter per category.
    /// One skill can count twice; for example, LOCKED_HEAL adds to da and he, and HEAL_POWER adds
    /// to he and bu. Types such as CREATE_TRAP or STEEL_GUARD count nothing.
    /// </summary>
    internal void Mission_execSkill(CharaBehavior cb)
    {
        SKILL_TYPE data = (SKILL_TYPE)cb._param.atvSkillID;
        bool isAttack = false;
        bool isShield = false;
        bool isSupport = false;
        bool isDebuff = false;
        bool isHealer = false;
        switch(data)
        {
            case SKILL_TYPE.ATTACK_NORMAL:
            case SKILL_TYPE.ATTACK_REPEAT:
            case SKILL_TYPE.ATTACK_DASH:
            case SKILL_TYPE.ATTACK_AREA:
            case SKILL_TYPE.ATTACK_ALL:
            case SKILL_TYPE.SHOOT_NORMAL:
            case SKILL_TYPE.SHOOT_BACK:
            case SKILL_TYPE.SHOOT_RANDOM:
                isAttack = true;
                break;
            case SKILL_TYPE.CREATE_TRAP:  //罠
            case SKILL_TYPE.CREATE_WALL:
                break;
            case SKILL_TYPE.HEAL_OWN:
            case SKILL_TYPE.HEAL_ALL:
                isHealer = true;
                break;
            case SKILL_TYPE.SUPPORT_OWN:
            case SKILL_TYPE.SUPPORT_ALL:
            case SKILL_TYPE.SUPPORT_RANDOM:
                isSupport = true;
                break;
            case SKILL_TYPE.SHIELD_OWN:
            case SKILL_TYPE.SHIELD_ALL:
                isShield = true;
                break;
            case SKILL_TYPE.GATHER_ENEMY:
            case SKILL_TYPE.SUMMON:
                break;
            // --------------- 自分専用 ----------------
            case SKILL_TYPE.DAMAGED_ATTACK:
            case SKILL_TYPE.DAMAGED_SHOOT:
                isAttack = true;
                break;
                
            case SKILL_TYPE.DAMAGED_SUPPORT:
                isSupport = true;
                break;
                
            case SKILL_TYPE.ATTACK_FRONT:
                isAttack = true;
                break;
                
            case SKILL_TYPE.LOCKED_SUPPORT:
            case SKILL_TYPE.LOCKED_CURSE:
                isDebuff = true;
                break;
                
            case SKILL_TYPE.ADDITION_OWN:
            case SKILL_TYPE.ADDITION_ALL:
                isSupport = true;
                break;
                
            case SKILL_TYPE.REGENERATION_ALL:
            case SKILL_TYPE.HEAL_WEAK:
                isHealer = true;
                break;
                
            case SKILL_TYPE.ATTACK_HIGHJUMP:
                isAttack = true;
                break;
                
            case SKILL_TYPE.LOCKED_HEAL:
                isDebuff = true;
                isHealer = true;
                break;
                
            case SKILL_TYPE.HEAL_POWER:
            case SKILL_TYPE.HEAL_DEFENSE:
                isHealer = true;
                isSupport = true;
                break;
                
            case SKILL_TYPE.FALL_AREA:
                isAttack = true;
                break;
                
            case SKILL_TYPE.STEEL_GUARD:
                break;
                
            case SKILL_TYPE.SHOOT_FRONT:
            case SKILL_TYPE.SNIPE_AREA:
                isAttack = true;
                break;
                
            case SKILL_TYPE.SHOOT_CURSE:
            case SKILL_TYPE.ATTACK_CURSE:
            case SKILL_TYPE.SHOOT_SET:
            case SKILL_TYPE.MAGIC_CIRCLE:
            case SKILL_TYPE.ATTACK_BREATH:
            case SKILL_TYPE.ARMOR_BREAK:
            case SKILL_TYPE.KNUCKLE_RUSH:
            case SKILL_TYPE.SHOOT_REPEAT:
                isAttack = true;
                break;
                
            case SKILL_TYPE.LOCKED_MAGNET:
                isDebuff = true;
                break;
                
            case SKILL_TYPE.HEAL_STRENGTH:
                isHealer = true;
                isSupport = true;
                break;
                
            case SKILL_TYPE.SHOOT_SPREAD:
            case SKILL_TYPE.ATTACK_THROW:
                isAttack = true;
                break;
        }
        
        if (isAttack)
        {
          _Mission_at.Value = _Mission_at.Value + 1;
        }
        if (isShield)
        {
          _Mission_ba.Value = _Mission_ba.Value + 1;
        }
        if (isSupport)
        {
          _Mission_bu.Value = _Mission_bu.Value + 1;
        }
        if (isDebuff)
        {
          _Mission_da.Value = _Mission_da.Value + 1;
        }
        if (isHealer)
        {
          _Mission_he.Value = _Mission_he.Value + 1;
        }
    }
}
