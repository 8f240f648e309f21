/*
 * Runs the map scene as a per-frame state machine. Start decides whether a server day check has to
 * run first. StartMap and CreateMap then build the panel for the static _currentMapType (world,
 * area, gauntlet, blacksmith, arena or town), and Update polls that panel's state each frame to
 * move between maps, open treasure, pick helpers, enter quests or raids and hand off to battle.
 * The static map type and area and town IDs survive scene reloads, so callers set _currentMapType
 * before calling CreateMap, which takes the type being left as its argument. A second machine,
 * _notifyMode, walks CheckNotification through queued dialogs one step per idle frame, mostly
 * advancing in enum order. The shared _commonDialog links the two: while it is set, notifications
 * pause, and the stamina, soul and card-box checks all build their dialogs through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SeqMap : MonoBehaviour {
	/// <summary>
	/// Set when a town or area selection opens helper selection. On Decide, the SelectHelper state
	/// reads it to choose between ExecRaid and ExecQuest.
	/// </summary>
	private TownExecMode _execMode;
	
	/// <summary>
	/// Values Update switches on. Max doubles as the idle value: Update returns at once while it is
	/// set, so any path that hands off to another sequence or waits on a server reply sets Max.
	/// FadeWait, InfoWait and BlacksmithInfoWait have no case in the switch, so they hold until a
	/// callback changes the state.
	/// </summary>
	public enum MapSeqState : int
	{
		GetMapInfo = 0,
		WorldMap,
		AreaMap,
		GauntletAreaMap,
		GauntletDisplayOpponent,
		SelectQuest,
		SelectSmith,
		SelectArena,
		SelectHelper,
		TreasureOpen,
		ItemGetEffect,
		RaidBossEffect,
		CoverFeverEffect,
		GauntletClearEffect,
		FadeWait,
		TownAnimWait,
		BlacksmithAnimWait,
		BlacksmithInfoWait,
		ArenaAnimWait,
		InfoWait,
		DecAP,
		ForceBattle,
		Max,
	}
	private MapSeqState _state;
	
	/// <summary>
	/// Picks which panel CreateMap builds. Blacksmith, Arena and Town still draw the area map
	/// behind their own panel when an area ID is set.
	/// </summary>
	public enum MapType : int
	{
		World = 0, //地図
		Area, //地域
		GauntletArea,
		Blacksmith,
		Arena,
		Town, //街
		Max
	}
	/// <summary>
	/// _currentMapType and the ID fields below are static, so they outlast reloads of the map scene
	/// after a battle or another sequence. -1 marks no area, sub-area or town selected.
	/// ClearMapStaticValues resets them.
	/// </summary>
	public static MapType _currentMapType = MapType.World;
	
	/// <summary>
	/// Raised when a gauntlet card reward sends the player to Reward after the gauntlet finished.
	/// CreateMap for the gauntlet area clears it and plays the clear effect once on return.
	/// </summary>
	public static bool _gauntletEndAnimation = false;
	
	public static int _currentWorldID = 1;
	public static int _currentSubAreaID = -1;
	public static int _currentAreaID = -1;
	public static int _currentTownID = -1;
	/// <summary>
	/// Town ID of the raid town. Landmark choices with this ID are not saved to the LastFrom
	/// preference, and every *AnimWait state routes through SelectRaidBoss when the town ID equals
	/// it.
	/// </summary>
	public static readonly int _raidBossTownID = 999;
	
	public static bool isRaidTown 
	{
		get
		{
			return _currentTownID == _raidBossTownID;
		}
	}
	
	/// <summary>
	/// Area IDs of 1000 and up count as cover-event areas. CreateMap gives them the AreaCompState
	/// window and hides their area and place names.
	/// </summary>
	public static bool isCoverEventArea
	{
		get
		{
			return _currentAreaID >= 1000;
		}
	}
	
	public Camera		_camera	= null;
	public PanelMainMenu _mainMenu;
	public PanelGameInfo _gameInfo;
	public PanelQuickInfo _quickInfo;
	public SeqMapTutorial _mapTutorial;
	
	public GameObject _nullWorldMap;
	public GameObject _nullAreaMap;
	public GameObject _nullTown;
	public GameObject _nullHelperSelect;
	public GameObject _nullEarlybird;
	public GameObject _nullItemGetEffect;
	public GameObject _nullCommonDialog;
	[SerializeField] private GameObject _nullDailyLogin;
	
	public GameObject _nullBoosterGroup;
	public GameObject _nullResetInstant;
	public BoosterIndicator _boosterIndicator;
	
	public UIButton _btnExit;
	public UISprite _exitBtnSprite;
	public GameObject _nullRaidBossItem;
	public GameObject _nullAreaCompItem;
	public GameObject _nullEventEffect;
	
	/// <summary>
	/// Collider switched on while fades, effects and loads run. SeqMap_OnFingerDown ignores taps
	/// while it is enabled, and each Update state turns it off again once its panel is idle.
	/// </summary>
	public Collider _touchBlock;
	/// <summary>
	/// Awake fills an empty array with two children. SetSideCover toggles elements 0 and 1
	/// together.
	/// </summary>
	public GameObject[] _sideCover;
	
	private PanelHome 		   _panelWorldMap;
	private PanelAreaMap       _panelAreaMap;
	private PanelTown          _panelTown;
	
	private PanelGetItem       _panelGetItem;
	private ItemTreasureBox    _treasureBox;
	
	/// <summary>
	/// Each selection path sets either _selectedQuest or _selectedRaidInfo and nulls the other.
	/// CreateHelperSelect uses the raid form whenever _selectedRaidInfo is set.
	/// </summary>
	private QuestDigest        _selectedQuest = null;
	private RaidInfo           _selectedRaidInfo = null;
	
	/// <summary>
	/// The single shared dialog. CreateCommonDialog reuses it, DismissCommonDialog nulls it, and
	/// CheckNotification does nothing but the purchase wait while it is set.
	/// </summary>
	private PanelCommonDialog       _commonDialog;
	
	private RaidBossIcon       _raidBossIcon;
	private PanelRaidBossEffect _raidBossEffect;
	/// <summary>
	/// Set by UpdateMapDispStatus when a newly owned boss appears before the raid closes. On the
	/// next idle area or town frame Update plays the raid start effect instead of notifications.
	/// </summary>
	private bool               _showRaidBossEffect = false;

	private AreaCompState      _areaCompState;
	
	/// <summary>
	/// Computed in UpdateMapInfo and false unless cover is playable. While it is set,
	/// ShowCoverStatus keeps the fever info hidden and Update plays the fever effect before
	/// anything else.
	/// </summary>
	private bool               _showCoverFeverEffect = false;
	
	private bool               _showCloudEffect = true;
	
	private PanelCoinShop      _panelCoinShop;
	/// <summary>
	/// Becomes true once an item, recovery or shop step has succeeded. RecoverAPCancel and
	/// RecoverSoulCancel then leave the panel's selection in place.
	/// </summary>
	private bool               _shopPurchased = false;
	
	/// <summary>
	/// Seconds left, counted down in the DecAP state. ExecQuest_sub and ExecRaid set it to 1.5 when
	/// stamina dropped and to 0 otherwise. CreateRouteOpenEffect also writes it.
	/// </summary>
	private float              _counter;
	
	private int _staminaPre;
	/// <summary>
	/// Stamina value drawn during the DecAP countdown, and -1 whenever no countdown runs.
	/// UpdateMapDispStatus passes it to _gameInfo every frame.
	/// </summary>
	private int _staminaDisp = -1;
	
	/// <summary>
	/// These static hint flags are read and cleared here. When one is set, the next idle town frame
	/// shows the matching next-quest hint in place of the notification chain.
	/// </summary>
	public static bool        _showNextMainInfo = false;
	public static bool        _showNextChainInfo = false;
	public static bool        _showNextCoverInfo = false;
	public static bool        _showNextSideInfo = false;
	private List<int>          _newCampaignQuestList;
	
	/// <summary>
	/// Static. Start sets it when a day check is due but a quest or raid result is about to
	/// animate, which moves the server check to the following Start.
	/// </summary>
	public static bool		_checkReloginAfter = false;
	
	/// <summary>
	/// Server time at which AsyncReceiver next calls refreshTmpData. checkRefreshTmpData sets it to
	/// 0 so that the next poll refreshes.
	/// </summary>
	private static int _nextTmpUpdateTime = 0;
	
	//Fever mode check
	private bool               _isFeverTime = false;
	
	/// <summary>
	/// Guards ResetPVP so a second request is ignored while its confirmation dialog is open.
	/// </summary>
	private bool              _isShowingReset = false;
	
	private GameObject _atlasReplacer;
	public  GameObject _AtlasPrefab;
	
	[SerializeField] private GameObject _saleObj;
	[SerializeField] private UILabel _saleLabel;
	public  GameObject _earlyBirdButton;
	
	private PanelCommonDialog dialog;
	
	void ShowDebugMenu()
	{
	}
	
	/// <summary>
	/// Clears the panel references and disables the touch block. Start then turns the block back on
	/// until CreateMap picks the first map state.
	/// </summary>
	void Awake()
	{
		_panelWorldMap = null;
		_panelAreaMap = null;
		_panelTown = null;
		_panelHelperSelect = null;
		
		_panelGetItem = null;
		_panelCoinShop = null;
		_treasureBox = null;
		
		_selectedQuest = null;
		_selectedRaidInfo = null;
		
		_commonDialog = null;
		_raidBossIcon = null;
		_raidBossEffect = null;
		_areaCompState = null;
		_showCloudEffect = true;
		
		_touchBlock.enabled = false;
		// Starting at CheckEntry makes the first idle map frame begin the notification chain.
		_notifyMode = NotifyMode.CheckEntry;
		_staminaDisp = -1;
		if (_sideCover.Length == 0) _sideCover = new GameObject[] { NGUITools.AddChild(gameObject), NGUITools.AddChild(gameObject) };	// the scene's two side covers
		if (XMPPWrapper.inst == null) gameObject.AddComponent<XMPPWrapper>();	// the scene's chat notifier
		NGUITools.AddChild(gameObject).AddComponent<MapTextureManager>().gameObject.name = "MapTextureManager";	// scene objects the panels find by name
		NGUITools.AddChild(gameObject).AddComponent<UIRoot>().gameObject.name = "MapBase_Root";
		
		ShowDebugMenu();
	}
	
	/// <summary>
	/// Runs once the startup checks pass, either straight from Start or from the day-check
	/// callback. It loads the party, refreshes quest and player data, applies tutorial limits,
	/// builds the current map and starts temp-data polling.
	/// </summary>
	void StartMap()
	{
		CharacterFactory.LoadParty();
		UpdateMapInfo();
		
		// The cloud effect preference defaults to on (1). CreateMap writes 0 to it when it builds
		// the gauntlet area.
		_showCloudEffect = (PlayerPrefs.GetInt("cloudfx",1)==1) ? true : false;
		
		bool bTutorial = SequenceManager.IsTutorial();
		
		// Outside the world map the main menu comes in at once. On the world map CreateMap leaves
		// it in standby.
		if (_currentMapType != MapType.World && !bTutorial)
			_mainMenu.BringIn();
		
		// A tutorial run switches the notification chain off and greys out the exit button.
		// NextNotifyMode also returns None for the whole tutorial.
		if (bTutorial)
		{
			_mapTutorial.StartTutorial();
			_notifyMode = NotifyMode.None;
			
			_btnExit.isEnabled = false;
			_btnExit.UpdateColor(false, true);
		}
		else
		{
			// Early-bird time is refreshed first so that timeLeft reflects the current moment
			// before the button is shown.
			EarlyBird.UpdateElapsedTime();
			
			if(EarlyBird.timeLeft > 0)
				_earlyBirdButton.SetActive(true);
			
			_btnExit.isEnabled = true;
		}
		
		_isFeverTime = false;
		
		CreateMap(_currentMapType);
		// The coroutine is started by name so that OnDestroy can stop it with the same string.
		StartCoroutine("AsyncReceiver");
	}
	
	/// <summary>
	/// Sets the state to Max so Update stays idle until CreateMap picks a state, blocks touch and
	/// restores the saved world ID, where a value of 0 or less falls back to 1. It then decides
	/// whether a server day check must run before StartMap.
	/// </summary>
	void Start()
	{
		PlayBGM();
		
		_state = MapSeqState.Max;
		_touchBlock.enabled = true;
		SetSideCover(false);
		
		_currentWorldID = PlayerPrefs.GetInt("WorldId", 1);
		if (_currentWorldID <= 0)
			_currentWorldID = 1;
		
		bool needsServerCall = true;
		// Trace: with the flag false and a relogin due, NeedCheckReloginAfter returning true sets
		// the flag and skips the call, so this Start shows the pending route or treasure effect
		// first. The next Start finds the flag true, leaves needsServerCall true, runs the check
		// and clears the flag. Whenever the flag is already true, the server call runs.
		if (!_checkReloginAfter)
		{
			needsServerCall = DataManager.accessor.isNeedRelogin();
			
			if (needsServerCall)
			{
				_checkReloginAfter = NeedCheckReloginAfter();
				
				needsServerCall = !_checkReloginAfter;
			}
		}
		
		if (needsServerCall)
		{
			DebugUtils.LogError("Relogin");
			_checkReloginAfter = false;
			
			SequenceManager.ShowProgressIcon(true);
			// On ERR_MASTER_NEEDUPDATE the map is still built, but StartMap is skipped. The
			// master-data dialog opens at once, and its only button sends the player to the title.
			DataManager.accessor.checkDayProceed((DP_RESULT result) =>
			{
				SequenceManager.ShowProgressIcon(false);
				
				if (result == DP_RESULT.ERR_MASTER_NEEDUPDATE)
				{
					SequenceManager.FinishTransition();
					_gameInfo.UpdatePlayerInfo();
					
					CreateMap(_currentMapType);
					
					_notifyMode = NotifyMode.MasterDataUpdate;
					showUpdateMasterData(false);
				}
				else
					StartMap();
			});
		}
		else
			StartMap();
	}
	
	/// <summary>
	/// Stops the polling coroutine by the name StartMap started it with.
	/// </summary>
	void OnDestroy()
	{
		StopCoroutine("AsyncReceiver");
	}
	
	/// <summary>
	/// Returns true when the map is about to show the result of the last quest or raid, so Start
	/// can postpone the day check. In the raid town this needs a return from a raid while the raid
	/// is open and a boss is selected. For a town quest it needs a treasure that was closed and is
	/// now open in the fresh progress, or, when the quest has no treasures, a higher step. For an
	/// area route quest it needs a route-opening quest whose area, from and to match an event-free
	/// route. The tutorial, no area, or an unplayable cover area all give false.
	/// </summary>
	bool NeedCheckReloginAfter()
	{
		if (isRaidTown)
		{
			if (PanelTown.lastMode == PanelTown.LastMode.AfterRaid && DataManager.gameinfo.raid.isOpen && PanelTown.GetSelectedRaidBossInfo() != null)
				return true;
			else
				return false;
		}
		
		if (SequenceManager.IsTutorial() || _currentAreaID < 0)
			return false;
		
		if (isCoverEventArea && !DataManager.gameinfo.cover.isPlayable)
			return false;
		
		daAreaInfo     areaInfo = DataManager.map.getAreaInfo(_currentAreaID);
		QuestDigest lastQuest   = DataManager.quest.lastPlayedQuest;
		
		if (areaInfo == null || lastQuest == null)
			return false;
		
		//if town quest
		if (_currentTownID >= 0)
		{
			if (!PanelTown._setQuestEffect)
				return false;
				
			QuestDigest qinfoNew = DataManager.quest.getDigestProgress(lastQuest.quest_id);
			
			//宝箱があればそれで判別
			if (lastQuest.eneset_treasure != null)
			{
				// Treasures are compared index by index between the stored snapshot and the fresh
				// progress. One that flipped from closed to open means the town will animate it.
				for (int ii=0; ii<lastQuest.eneset_treasure.Length; ++ii)
				{
					if (lastQuest.eneset_treasure[ii].isClosed
					&& !qinfoNew.eneset_treasure[ii].isClosed)
					{
						return true;
					}
				}
			}
			//宝箱がない場合はstepで判別する
			else
			{
				if (qinfoNew.stepCurrent > lastQuest.stepCurrent)
				{
					return true;
				}
			}
		}
		//if area route quest
		else
		{
			//NOTE::ルートオープンを通知するフラグがオフになっていたらエフェクトは出ない
			if (!PanelAreaMap._setRouteOpenEffect)
				return false;
				
			// Routes count only when they have no events and match the last quest's area and
			// endpoints exactly. Example: a quest from 2 to 3 in area 5 matches only a route with
			// areaId 5, from 2 and to 3.
			if (DataManager.quest.isRouteOpenQuest)
			{
				daRouteInfo route = null;
				for (int ii=0; ii<areaInfo.routes.Count; ii++)
				{
					route = areaInfo.routes[ii];
					
					if (route.events == 0 &&
						route.areaId == lastQuest.area_id &&
						route.from == lastQuest.from &&
						route.to == lastQuest.to)
					{
						return true;
					}
				}
			}
		}

		return false;
	}
	
	/// <summary>
	/// A single-button notice whose OK only dismisses it with the touch sound.
	/// </summary>
	void ShowCoverEventIsOver()
	{
		CreateCommonDialog();
		_commonDialog.SetCommonDialog((bool result) => {
			
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			// Unity's overloaded == reports a destroyed component as null, so a callback that
			// arrives after the scene is gone returns here without touching its fields.
			if(this == null) {
				return;
			}			
			DismissCommonDialog(SeDef.SE_TOUCH);
		}, 
		PanelCommonDialog.TitleType.None, 
		string.Empty, 
		Text.Get("SeqMap_753"), 
		true, false);
		_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
	}

	/// <summary>
	/// Refreshes quest map data and the player HUD. It recomputes the fever-effect flag, which is
	/// false unless cover is playable, and empties the static list of new-quest characters.
	/// </summary>
	void UpdateMapInfo()
	{
		DataManager.quest.updateMap();
		
		_gameInfo.UpdatePlayerInfo();
		
		_showCoverFeverEffect = false;
		if (DataManager.cover.isPlayable)
			_showCoverFeverEffect = DataManager.cover.hasFeverEffect();
		
		PanelLvUpChara._newQuestCharaList.Clear();
	}
	
	/// <summary>
	/// The finger-down hook is paired with OnDisable, so a disabled map stops closing the menu on
	/// taps.
	/// </summary>
	void OnEnable()
	{
		FingerGestures.OnFingerDown += SeqMap_OnFingerDown;
	}

	void OnDisable()
	{
		FingerGestures.OnFingerDown -= SeqMap_OnFingerDown;
	}
	
	/// <summary>
	/// The world map plays the menu track. Elsewhere the area's worldId picks the track. World 1
	/// uses an intro-then-loop pair, and if the loop is already playing it only fades back in, so
	/// returning from a town does not restart it. Any other world, or an area that is not found
	/// (worldId stays -1), plays the second field track.
	/// </summary>
	void PlayBGM()
	{
		if (_currentMapType == MapType.World)
		{
			SoundManager.GetBgmPlayer().Play("BGM_MENU");
		}
		//外
		else
		{
			int area_world = -1;
			daAreaInfo area_info = DataManager.map.getAreaInfo(SeqMap._currentAreaID);
			if (area_info != null)
				area_world = area_info.worldId;
			
			//帝都外
			if (area_world == 1)
			{
				if (SoundManager.GetBgmPlayer().IsPlaying("BGM_FIELD_01_LOOP"))
					SoundManager.GetBgmPlayer().FadeIn(0.3f);
				else
					SoundManager.GetBgmPlayer().PlayIntroLoop("BGM_FIELD_01_INTRO","BGM_FIELD_01_LOOP");
			}
			else//それ以降
			{
				SoundManager.GetBgmPlayer().Play("BGM_FIELD_02");
			}
		}
	}
	
	/// <summary>
	/// Builds the icon under _nullRaidBossItem only when none exists. Callers can run it every
	/// frame and then use _raidBossIcon without a null check.
	/// </summary>
	void CreateRaidBossIcon()
	{
		if (_raidBossIcon != null)
			return;
		
		GameObject icon = NGUITools.AddChild(_nullRaidBossItem, Resources.Load("2D/Prefab/NetEvent/Button_BossIcon") as GameObject);
		icon.name = "Button_BossIcon";
		_raidBossIcon = icon.GetComponent<RaidBossIcon>();
		_raidBossIcon.Initialize(gameObject);
	}
	
	/// <summary>
	/// Does nothing until CreateRaidEventItem has built the effect. Once it has, this fades the
	/// music, blocks touch and starts the effect, and parks Update in RaidBossEffect, whose case is
	/// empty until EndRaidEffect runs.
	/// </summary>
	void ShowRaidBossEffect()
	{
		if (_raidBossEffect == null)
			return;
		
		SoundManager.GetBgmPlayer().FadeOut(0.2f, 0.3f);
		SoundManager.GetSePlayer().PlaySE(SeDef.SE_EVENT_OPEN);

		_touchBlock.enabled = true;
		_raidBossEffect.StartEffect();
		
		_showRaidBossEffect = false;
		_state = MapSeqState.RaidBossEffect;
	}
	
	/// <summary>
	/// CreateRaidEventItem names this method as the effect's end callback. It destroys the effect,
	/// clears the new-boss marker, unblocks touch, shows an active icon and returns to AreaMap on
	/// area maps or to SelectQuest elsewhere.
	/// </summary>
	void EndRaidEffect()
	{
		_raidBossEffect.gameObject.SetActive(false);
		NGUITools.Destroy(_raidBossEffect.gameObject);
		_raidBossEffect = null;
		_showRaidBossEffect = false;
		
		DataManager.raid.clearNewOwnedBossEffect();

		_touchBlock.enabled = false;
		
		CreateRaidBossIcon();
		_raidBossIcon.ShowButton(true);
		_raidBossIcon.SetInactiveMode(false);
		if (_currentMapType == MapType.Area)
		{
			_state = MapSeqState.AreaMap;
		}
		else
		{
			_state = MapSeqState.SelectQuest;
		}
		SoundManager.GetBgmPlayer().FadeIn(0.2f);
	}
	
	/// <summary>
	/// Builds the fever panel with EndFeverEffect as its callback name, blocks touch and parks
	/// Update in CoverFeverEffect. It raises _isFeverTime, which CheckAP later tests before using
	/// the stamina item.
	/// </summary>
	void ShowCoverFeverEffect()
	{
		SoundManager.GetBgmPlayer().FadeOut(0.2f, 0.3f);
		SoundManager.GetSePlayer().PlaySE(SeDef.SE_EVENT_OPEN);

		GameObject obj = NGUITools.AddChild(_nullEventEffect, Resources.Load("2D/Prefab/NetEvent/Panel_Travel_Fever") as GameObject);
		PanelFeverEffect feverEff = obj.GetComponent<PanelFeverEffect>();
		
		feverEff.Initialize(DataManager.cover.fever.type, DataManager.cover.feverText, gameObject, "EndFeverEffect");
		
		_touchBlock.enabled = true;
		_state = MapSeqState.CoverFeverEffect;
		_isFeverTime = true;
	}
	
	/// <summary>
	/// Clears both the local flag and the data-side marker before unblocking touch, then returns to
	/// AreaMap or SelectQuest the same way EndRaidEffect does.
	/// </summary>
	void EndFeverEffect()
	{
		_showCoverFeverEffect = false;
		DataManager.cover.clearFeverModeEffect();
		
		_touchBlock.enabled = false;
		
		if (_currentMapType == MapType.Area)
		{
			_state = MapSeqState.AreaMap;
		}
		else
		{
			_state = MapSeqState.SelectQuest;
		}
		SoundManager.GetBgmPlayer().FadeIn(0.2f);
	}
	
	/// <summary>
	/// On resume the notification chain restarts from CheckEntry, except in the tutorial or while a
	/// purchase check or login wait is in progress, because a restart would drop those steps. If
	/// the config asks for it, the temp-data refresh is also brought forward.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if (pause == false)
		{
			if (!SequenceManager.IsTutorial() &&
				_notifyMode != NotifyMode.PurchaseCheckShow &&
				_notifyMode != NotifyMode.FacebookLoginWait)
			{
				_notifyMode = NotifyMode.CheckEntry;
			}
			
			if (DataManager.config.resume_update)
			{
				checkRefreshTmpData();
			}
		}
	}
	
	/// <summary>
	/// Per-frame driver. It stays idle while the state is Max, then handles the Android back key,
	/// then refreshes the HUD and raid icon, then runs the state switch.
	/// </summary>
	void Update()
	{
		if (_state == MapSeqState.Max)
			return;
		
		// Back is ignored while input is blocked, while a transition runs, or while a web or
		// common panel exists. Those panels are found by their object names.
		if (SequenceManager.IsAndroidBack())
		{
			if (!SequenceManager.GetBlockFlag() &&
				(SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max) &&
				(GameObject.Find("Panel_Web") == null) &&
				(GameObject.Find("Panel_Common") == null))
			{
				//マップ上にいる時のバックキー設定
				if (_state == MapSeqState.WorldMap)
				{
					// On the world map, back leaves for the title only when the quick info, daily
					// login and early-bird panels are all closed.
					if (!PanelQuickInfo.onShow)
					{
						//Login Bonus
						if ((loginUI == null) ||
							((loginUI != null) && (loginUI._isActive == false)))
						{
							if((_panelEarlyBird == null) ||
							   ((_panelEarlyBird != null) && (_panelEarlyBird._isActive == false)))
							{
								DataManager.dailylogin.UnLoadPool();
								SequenceManager.ChangeSequence("TitleTop");
								return;
							}
						}
					}
				}
				else if (_state == MapSeqState.AreaMap ||
				    	 _state == MapSeqState.SelectQuest  ||
				    	 _state == MapSeqState.SelectSmith  ||
				    	 _state == MapSeqState.SelectArena)
				{
					//探索出発アイコンのパネルが出ていたら戻す
					if (_state == MapSeqState.AreaMap && _panelAreaMap != null && _panelAreaMap.IsDigestPanelIn()) 
					{
						SoundManager.GetSePlayer().PlaySE(SeDef.SE_CANCEL);
						_panelAreaMap.DismissDigestPanel();
						return;
					}
					else
					{
						// The exit button is ray-cast from its own screen position. Exit runs only
						// when the first hit is the button itself, so a panel covering it swallows
						// the back press.
						if (_btnExit.gameObject.activeSelf &&
						    _btnExit.isEnabled)
						{
							Vector3 screenPos = _camera.WorldToScreenPoint(_btnExit.transform.position);
				    		Ray ray = _camera.ScreenPointToRay(screenPos);
			    			RaycastHit hit = new RaycastHit();
			    			if (Physics.Raycast(ray, out hit))
			    			{
							    if (hit.collider != null && hit.collider.name == "Button_Exit")
							    {
							    	SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
							    	Exit();
							    	return;
							    }
							}
				    	}
						// As in OnTapExit, the arena state tears down the arena party manager.
						if(DataManager.arenaInfo != null && _state == MapSeqState.SelectArena)
						{
							DebugUtils.LogError("Exiting Arena");
							DataManager.arenaInfo.DestroyPartyManager();
						}
					}
				}
				else if (_state == MapSeqState.GauntletAreaMap)
				{
					OnTapExit();
				}
				else if (_state == MapSeqState.GauntletDisplayOpponent)
				{
					if (_panelGBEntry != null)
					{
						_panelGBEntry.SendMessage("OnClickCancel");
					}
				}
			}
		}
		
		// Runs on every non-idle frame, including effect and wait states.
		UpdateMapDispStatus();
		
		switch (_state)
		{
			case MapSeqState.WorldMap://地図
				// Input stays blocked until the fade transition has finished. After that,
				// notifications are polled only while the home panel reports Update.
				if (_panelWorldMap == null)
					break;
				
				if (!SequenceManager.IsFinishTransition(TransitionType.FadeWait))
				{
					_touchBlock.enabled = true;
				}
				else
				{
					_touchBlock.enabled = false;
					PanelHome.HomeState home_state = _panelWorldMap.GetCurrentState();
					if (home_state == PanelHome.HomeState.Update)
					{
						CheckNotification();
					}
					UpdateWorldMap(home_state);
				}
				break;
				
			case MapSeqState.AreaMap:
			case MapSeqState.GauntletAreaMap:
				if (_panelAreaMap == null)
					break;
				
				// A texture still loading, or a panel state of Max, counts as busy and keeps touch
				// blocked.
				PanelAreaMap.AreaMapState state = _panelAreaMap.GetCurrentState();
				if (!SequenceManager.IsFinishTransition(TransitionType.FadeWait) || _panelAreaMap.IsLoadingTexture() || state == PanelAreaMap.AreaMapState.Max)
				{
					_touchBlock.enabled = true;
				}
				else
				{
					_touchBlock.enabled = false;
					// Order on an idle area map: raid effect, then fever effect, then
					// notifications. Each effect step breaks out, so only one thing starts per
					// frame. A fever flag with no fever mode left is cleared without playing and
					// the chain runs instead.
					if (state == PanelAreaMap.AreaMapState.Update)
					{
						//Raid boss event
						if (_showRaidBossEffect)
						{
							ShowRaidBossEffect();
							break;
						}
						//Cover event
						if (_showCoverFeverEffect)
						{
							if (DataManager.cover.feverMode != FeverType.None)
							{
								ShowCoverFeverEffect();
							}
							else
							{
								_showCoverFeverEffect = false;
								DataManager.cover.clearFeverModeEffect();
								CheckNotification();
							}
							break;
						}
						CheckNotification();
					}
					UpdateAreaMap(state);
				}
				break;
				
			case MapSeqState.SelectSmith:
				if (_panelCrafting == null)
					break;
				
				PanelCrafting.CraftingState smith_state = _panelCrafting.GetCurrentState();
				// The crafting panel blocks touch only while its effects play. Otherwise the exit
				// button is restored if it was hidden.
				if (smith_state == PanelCrafting.CraftingState.PlayingEffects)
				{
					_touchBlock.enabled = true;
				}
				else
				{
					_touchBlock.enabled = false;
					if (!_btnExit.gameObject.activeSelf)
						_btnExit.gameObject.SetActive(true);
				}
				break;
				
			case MapSeqState.SelectArena:
				_touchBlock.enabled = false;
				break;
				
			case MapSeqState.SelectQuest://街
				if (_panelTown == null)
					break;
				
				PanelTown.LandmarkState town_state = _panelTown.GetCurrentState();
				if (!SequenceManager.IsFinishTransition(TransitionType.FadeWait) || town_state == PanelTown.LandmarkState.Max)
				{
					_touchBlock.enabled = true;
				}
				else
				{
					_touchBlock.enabled = false;
					if (!_btnExit.gameObject.activeSelf)
						_btnExit.gameObject.SetActive(true);
					
					// In the raid town with a playable cover event, InitCoverInfo runs on every
					// idle frame to keep the window current.
					if (isRaidTown && DataManager.gameinfo.cover != null && DataManager.gameinfo.cover.isPlayable)
					{
						InitCoverInfo();
					}
					
					// Idle town order: raid effect, fever effect, then one next-quest hint (main,
					// chain, cover, side) or the notification chain. The cover hint breaks out
					// before the mission icon refresh and UpdateTown. The other hints fall through
					// to both.
					if (town_state == PanelTown.LandmarkState.Update)
					{
						//Raid boss event
						if (_showRaidBossEffect)
						{
							ShowRaidBossEffect();
							break;
						}
						//Cover event
						if (_showCoverFeverEffect)
						{
							ShowCoverFeverEffect();
							break;
						}
						//Next main
						if (_showNextMainInfo)
						{
							InformNextMain();
						}
						else if (_showNextChainInfo)
						{
							InfoNextChain();
						}
						else if (_showNextCoverInfo)
						{
							InformNextCoverEvent();
							break;
						}
						//Side story info
						else if (_showNextSideInfo)
						{
							InfoNextSide();
						}
						else
						{
							CheckNotification();
						}
						//2012/10/03 for Mission system
						if (_quickInfo._updateMissionIcon == true)
						{
							// The mission icon refresh is requested through _quickInfo's flag and
							// cleared here once applied.
							_panelTown.UpdateMissionIcons();
							_quickInfo._updateMissionIcon = false;
						}
					}
					UpdateTown(town_state);
				}
				break;
				
			case MapSeqState.SelectHelper://サポートキャラ選択
				if (_panelHelperSelect == null)
					break;
				
				PanelHelperSelect.eHelperSelectState select_state = _panelHelperSelect.GetState();
				// Decide commits the selection. The last-mode marker set here tells the town what
				// to show on return, and the state becomes Max so nothing else runs while the
				// entry request is out.
				if (select_state == PanelHelperSelect.eHelperSelectState.Decide)
				{
					if (_execMode == TownExecMode.Raid)
					{
						DebugUtils.Assert(_selectedRaidInfo != null, "SeqMap: RaidInfo is null for Raid is selected");
						PanelTown.lastMode = PanelTown.LastMode.AfterRaid;
						ExecRaid();
					}
					else
					{
						DebugUtils.Assert(_selectedQuest != null, "SeqMap: though Quest is selected, _selectedQuest is null");
						PanelTown.lastMode = PanelTown.LastMode.AfterQuest;
						ExecQuest();
					}
					
					_state = MapSeqState.Max;
				}
				else if (select_state == PanelHelperSelect.eHelperSelectState.Exit ||
				         select_state == PanelHelperSelect.eHelperSelectState.Max)
				{
					CloseHelperSelect();
				}
				
				// Side covers show only while the character-check view is up. SetSideCover skips
				// the change when it is already in that state.
				if (select_state == PanelHelperSelect.eHelperSelectState.CheckChara)
				{
					SetSideCover(true);
				}
				else
				{
					SetSideCover(false);
				}
				
				break;
				
			case MapSeqState.TreasureOpen:
				// When the box animation ends, a card goes to the Reward sequence, flagging the
				// gauntlet clear for CreateMap if the gauntlet has finished. Any other item plays
				// the item-get effect, and the box is destroyed so the next reward builds a fresh
				// one.
				if (_treasureBox.IsAnimationEnd())
				{
					ItemDetail item = _treasureBox.GetTreasureItem();
					if (item.isCardType)
					{
						_touchBlock.enabled = false;
						_selectedQuest = null;
						_state = MapSeqState.Max;
						if (_currentMapType == MapType.GauntletArea &&
							DataManager.pvpInfo != null &&
							DataManager.pvpInfo.IsGauntletFinished())
						{
							_gauntletEndAnimation = true;
						}
						SequenceManager.ChangeSequence("Reward");
					}
					else
					{
						CreateItemGetEffect(item);
						_treasureBox.gameObject.SetActive(false);
						NGUITools.Destroy(_treasureBox.gameObject);
						_treasureBox = null;
					}
				}
				break;
				
			case MapSeqState.ItemGetEffect:
				// After the item effect, the map type picks the state to return to. On the
				// gauntlet map a finished gauntlet also plays the clear effect, and the next
				// opponent landmarks are enabled.
				if (_panelGetItem.IsEffectEnd())
				{
					_touchBlock.enabled = false;
					_panelGetItem.DestroyEffect();
					_panelGetItem = null;
					if (_currentMapType == MapType.Area)
					{
						_panelAreaMap.ClearSelectedState();
						_state = MapSeqState.AreaMap;
					}
					else if (_currentMapType == MapType.GauntletArea)
					{
						_panelAreaMap.ClearSelectedState();
						_state = MapSeqState.GauntletAreaMap;
						if (DataManager.pvpInfo.IsGauntletFinished())
						{
							OnGauntletClear();
						}
						_panelAreaMap.EnableNextOpponentLandmarks();
					}
					else
					{
						_panelTown.ClearSelectedState();
						_state = MapSeqState.SelectQuest;
					}
					_selectedQuest = null;
				}
				break;
				
			case MapSeqState.RaidBossEffect:
				break;
				
			case MapSeqState.CoverFeverEffect:
				break;
				
			case MapSeqState.GauntletClearEffect:
				// Waits for the clear logo's animation to stop, then leaves the gauntlet through
				// OnTapExit.
				if(_gauntletClearEffect != null)
				{
					Animation effAnim  = _gauntletClearEffect.gameObject.GetComponentInChildren<Animation>();
					if(!effAnim.isPlaying)
					{
						_touchBlock.enabled = false;
						_state = MapSeqState.Max;
						
						OnTapExit();
					}
				}
				break;
				
			// Entered after a town is dismissed with animation. Once the town panel leaves state
			// Max, a town ID equal to the raid town means a raid switch was asked for, so
			// SelectRaidBoss opens it. Otherwise Exit has already set the type to Area, so
			// CreateMap rebuilds the area map and is passed Town as the type being left.
			case MapSeqState.TownAnimWait:
				if (_panelTown == null)
					break;
				
				_touchBlock.enabled = true;
				PanelTown.LandmarkState town_state2 = _panelTown.GetCurrentState();
				if (town_state2 != PanelTown.LandmarkState.Max)
				{
					_touchBlock.enabled = false;
					if (_currentTownID == _raidBossTownID)
					{
						_currentMapType = MapType.Area;
						SelectRaidBoss();
					}
					else
					{
						if (_currentMapType == MapType.Area)
						{
							if (_raidBossIcon != null)
							{
								bool enabled = DataManager.raid.listEnable;
								_raidBossIcon.SetButtonActive(enabled);
								_raidBossIcon.SetInactiveMode(!enabled);
							}
							CreateMap(MapType.Town);
						}
					}
				}
				break;
				
			// The same hand-off as TownAnimWait, except that it waits for the crafting effects to
			// end. A missing crafting panel counts as finished.
			case MapSeqState.BlacksmithAnimWait:
				_touchBlock.enabled = true;
				
				PanelCrafting.CraftingState crafting_state = PanelCrafting.CraftingState.Max;
				if (_panelCrafting != null)
				{
					crafting_state = _panelCrafting.GetCurrentState();
				}
				
				if (crafting_state != PanelCrafting.CraftingState.PlayingEffects)
				{
					_gameInfo.SetActive(true);
					
					_touchBlock.enabled = false;
					if (_currentTownID == _raidBossTownID)
					{
						_currentMapType = MapType.Area;
						SelectRaidBoss();
					}
					else
					{
						if (_currentMapType == MapType.Area)
						{
							if (_raidBossIcon != null)
							{
								bool enabled = DataManager.raid.listEnable;
								_raidBossIcon.SetButtonActive(enabled);
								_raidBossIcon.SetInactiveMode(!enabled);
							}
							CreateMap(MapType.Town);
						}
					}
				}
				break;
				
			// The arena has no leave animation to wait for. The lobby is destroyed at once and the
			// same hand-off follows.
			case MapSeqState.ArenaAnimWait:
				_gameInfo.SetActive(true);
				
				_touchBlock.enabled = false;
				Destroy(_panelArena.gameObject);
				_panelArena = null;
				if (_currentTownID == _raidBossTownID)
				{
					_currentMapType = MapType.Area;
					SelectRaidBoss();
				}
				else
				{
					if (_currentMapType == MapType.Area)
					{
						if (_raidBossIcon != null)
						{
							bool enabled = DataManager.raid.listEnable;
							_raidBossIcon.SetButtonActive(enabled);
							_raidBossIcon.SetInactiveMode(!enabled);
						}
						CreateMap(MapType.Town);
					}
				}
				break;
				
			// Animates the stamina drop before battle with rate = clamp((counter - 0.5) / 0.5, 0,
			// 1). Starting from 1.5, the display holds the old value for 0.5 s, slides for 0.5 s,
			// then holds the new value. Example: old 30, new 20 and counter 0.75 give rate 0.5, so
			// 25 is shown. Starting from 0, the first frame goes straight to the next sequence.
			case MapSeqState.DecAP:
				_counter -= Time.deltaTime;
				
				if (_counter > 0)
				{
					float rate = Mathf.Clamp(((_counter - 0.5f) / 0.5f), 0.0f, 1.0f);
					_staminaDisp = DataManager.user.player.staminaNow + (int)((float)(_staminaPre - DataManager.user.player.staminaNow) * rate);
				}
				else
				{
					_staminaDisp = -1;
					
					_state = MapSeqState.Max;
					
					// A pending drama plays in the Event sequence first. Otherwise Battle starts
					// directly.
					bool hasDrama = DataManager.battle.hasDrama;
					
					if (hasDrama)
					{
						SeqEvent.SetDramaInfo(DataManager.battle.drama.dramaID, DataManager.battle.drama.chapter, false, DataManager.battle.drama, null);
						SequenceManager.ChangeSequence("Event", TransitionType.FadeWait);
					}
					else
					{
						SequenceManager.ChangeSequence("Battle");
					}
				}
				break;
				
			// Switches straight to the Battle sequence.
			case MapSeqState.ForceBattle:
				SequenceManager.ChangeSequence("Battle");
				break;
		}
	}
	
	/// <summary>
	/// Acts on the home panel's selection. For area and banner choices the target map type is set
	/// inside the fade callback, and CreateMap is passed World as the type being left, which also
	/// changes the music.
	/// </summary>
	void UpdateWorldMap(PanelHome.HomeState state)
	{
		switch (state)
		{
			//地域マップへ
			case PanelHome.HomeState.SelectArea:
				// The state goes to FadeWait first, so Update stops polling the home panel until
				// the fade callback has destroyed it and built the next map.
				_state = MapSeqState.FadeWait;
				// Brings the temp-data refresh forward if it is close to due.
				checkRefreshTmpData();
				SequenceManager.StartTransition(TransitionType.FadeWait, () => {
					_currentAreaID = _panelWorldMap.GetSelectedArea();
					_panelWorldMap.DestroyWorldMap();
					_panelWorldMap = null;
					_mainMenu.BringIn();
					_currentMapType = MapType.Area;
					CreateMap(MapType.World);
				});
				break;
			
			//バナーへ
			case PanelHome.HomeState.SelectBanner:
				_state = MapSeqState.FadeWait;
				SequenceManager.StartTransition(TransitionType.FadeWait, () => {
					_panelWorldMap.DestroyWorldMap();
					_panelWorldMap = null;
					_mainMenu.BringIn();
					_currentMapType = MapType.Town;
					CreateMap(MapType.World);
				});
				break;
				
			//プレゼントボックスへ
			case PanelHome.HomeState.SelectPresent:
				// In the tutorial the present tap also advances the tutorial GUI before the
				// Present sequence loads.
				if (SequenceManager.IsTutorial())
				{
					_mapTutorial.OnTapGUI();
				}
				_state = MapSeqState.Max;
				SequenceManager.ChangeSequence("Present");
				break;
				
			case PanelHome.HomeState.CoverOpeningDrama:
				_state = MapSeqState.Max;
				SequenceManager.ChangeSequence("Event", TransitionType.FadeWait);
				break;
		}
	}
	
	/// <summary>
	/// Acts on the area panel's state. Landmark choices record the town ID and rebuild into the
	/// arena, blacksmith, gauntlet or town map. Battle targets go through the stamina check and
	/// helper selection, and treasures open the box.
	/// </summary>
	void UpdateAreaMap(PanelAreaMap.AreaMapState state)
	{
		switch (state)
		{
			//アリーナロビーへ
			case PanelAreaMap.AreaMapState.SelectArena:
				// Landmark choices remember the chosen town per area in the PlayerPrefs key
				// LastFrom followed by the area ID, except for the raid town. Example: area 12 and
				// town 3 store 3 under LastFrom12.
				_currentTownID = _panelAreaMap.GetSelectedLandmark();
				if (_currentTownID != _raidBossTownID)
				{
					PlayerPrefs.SetInt("LastFrom"+_currentAreaID.ToString(), _currentTownID);
				}
				_btnExit.gameObject.SetActive(false);
				_currentMapType = MapType.Arena;
				CreateMap(MapType.Area);
				checkRefreshTmpData();
				break;
				
			//ブラックスミスロビーへ
			case PanelAreaMap.AreaMapState.SelectBlacksmith:
				_currentTownID = _panelAreaMap.GetSelectedLandmark();
				if (_currentTownID != _raidBossTownID)
				{
					PlayerPrefs.SetInt("LastFrom"+_currentAreaID.ToString(), _currentTownID);
				}
				// Cached crafting data is reused while it holds weapons and the server time is
				// below lastCheckedTime + 1800. Example: data checked at 10000 is reused up to
				// 11799 and fetched again from 11800.
				int lastcheck_dis = 1800;
				
				if (DataManager.craftingInfo != null &&
					DataManager.craftingInfo.weapons.Length > 0 &&
					(DataManager.getServerTime() < DataManager.craftingInfo.lastCheckedTime + lastcheck_dis))
				{
					_btnExit.gameObject.SetActive(false);
					_currentMapType = MapType.Blacksmith;
					CreateMap(MapType.Area);
					checkRefreshTmpData();
				}
				else
				{
					// While the crafting request is out the state holds BlacksmithInfoWait, which
					// Update has no case for. On failure the selection is cleared and the area map
					// resumes. When no weapons come back, a separate dialog rather than
					// _commonDialog says so.
					_state = MapSeqState.BlacksmithInfoWait;
					SequenceManager.ShowProgressIcon(true);
					DataManager.accessor.GetCraftingInfo((DP_RESULT result) => 
					{
						if (result == DP_RESULT.SUCCESS)
						{
							_state = MapSeqState.Max;
							SequenceManager.ShowProgressIcon(false);
							bool needDialog = false;
							string dialogText = string.Empty;
							
							if (DataManager.craftingInfo.weapons.Length > 0)
							{
								_btnExit.gameObject.SetActive(false);
								_currentMapType = MapType.Blacksmith;
								CreateMap(MapType.Area);
								checkRefreshTmpData();
							}
							else
							{
								needDialog = true;
								dialogText = Text.Get("Crafting_No_Weapon_Available");
							}
							if (needDialog)
							{
								GameObject _commonDialogObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
								PanelCommonDialog _cmnDialog = _commonDialogObj.GetComponent<PanelCommonDialog>();
								_cmnDialog.SetCommonDialog((bool res) => 
								{
								    if (res)
									{
										_cmnDialog.Dismiss();
								    }
								},
								PanelCommonDialog.TitleType.None,
								string.Empty,
								dialogText,
								true, false);
							}
						}
						else
						{
							SequenceManager.ShowProgressIcon(false);
							_panelAreaMap.ClearSelectedState();
							_state = MapSeqState.AreaMap;
						}
					});
				}
				break;
				
			//ギャントレットロビーへ
			case PanelAreaMap.AreaMapState.SelectGauntletLandmark:
				// StartGauntlet can wait on server replies, and FadeWait holds Update until one of
				// them sets a state.
				checkRefreshTmpData();
				_currentTownID = _panelAreaMap.GetSelectedLandmark();
				StartGauntlet();
				_state = MapSeqState.FadeWait;
				break;

			case PanelAreaMap.AreaMapState.SelectGauntletOpponent:
				// Choosing an opponent hands input to the battle-entry panel. The back key sends
				// that panel OnClickCancel.
				_panelAreaMap.ClearSelectedState();
				_state = MapSeqState.GauntletDisplayOpponent;
				BeginGauntletBattleEntry();
				break;
			
			case PanelAreaMap.AreaMapState.SelectGauntletTreasure:
				break;
			
			//街へ
			case PanelAreaMap.AreaMapState.SelectLandmark:
				checkRefreshTmpData();
				if (SequenceManager.IsTutorial())
				{
					_mapTutorial.OnTapGUI();
				}
				_currentTownID = _panelAreaMap.GetSelectedLandmark();
				if (_currentTownID != _raidBossTownID)
				{
					PlayerPrefs.SetInt("LastFrom"+_currentAreaID.ToString(), _currentTownID);
				}
				_btnExit.gameObject.SetActive(false);
				_currentMapType = MapType.Town;
				CreateMap(MapType.Area);
				break;
			
			//クエスト起動、タウン起動、
			case PanelAreaMap.AreaMapState.CardNumOver:
				_panelAreaMap.ClearSelectedState();
				SetCardNumOverWarning();
				break;
				
			// The quest cost is the base stamina times the AP bonus rate, truncated: 20 at rate
			// 0.5 costs 10, and 15 at 0.5 costs 7. Passing isFever as CheckAP's second argument
			// means the STAMINA_02 offer appears only during a fever. If stamina covers the cost
			// the panel executes; otherwise SelectItem runs and the recovery dialog takes over.
			case PanelAreaMap.AreaMapState.CheckAP:
				_selectedQuest = _panelAreaMap.GetSelectedQuest();
				_selectedRaidInfo = null;
				
				//フィーバー中
				bool isFever = false;
				if (DataManager.gameinfo.cover != null &&
					DataManager.gameinfo.cover.isPlayable &&
					DataManager.cover.feverMode != FeverType.None)
				{
					isFever = true;
				}
				
				float apRate = DataManager.various.GetAPBonus(_selectedQuest.quest_id);
				int stamina = (int)((float)_selectedQuest.stamina * apRate);
				bool ok = CheckAP(stamina, isFever);
				
				if (ok)
				{
					_panelAreaMap.ExecTarget();
				}
				else
				{
					_panelAreaMap.SelectItem();
				}
				
				if (SequenceManager.IsTutorial())
				{
					_mapTutorial.OnTapGUI();
				}
				break;
				
			case PanelAreaMap.AreaMapState.SelectBattleTarget:
				_selectedQuest = _panelAreaMap.GetSelectedQuest();
				_selectedRaidInfo = null;
				if (_selectedQuest == null)
				{
					break;
				}
				_execMode = TownExecMode.Quest;
				// Tutorial steps before FIRST_HELPER skip helper selection: the helper is cleared
				// and the quest entry is sent at once.
				bool sh_helper = true;
				if (SequenceManager.IsTutorial())
				{
					TutorialManager.TutorialStep tutorialStep = TutorialManager.GetCurrentTutorialStep();
					if (tutorialStep < TutorialManager.TutorialStep.FIRST_HELPER)
					{
						sh_helper = false;
					}
				}
				
				// The cover window is hidden so it does not sit over the helper panel. CreateMap
				// shows it again when the map is rebuilt.
				if(_areaCompState!=null)
					_areaCompState.gameObject.SetActive(false);
				
				if (sh_helper)
				{
					_mainMenu.Dismiss();
					_state = MapSeqState.FadeWait;
					// Helper selection opens behind a fade. The area panel is dismissed and the
					// helper panel built inside the callback.
					SequenceManager.StartTransition(TransitionType.Fade, (System.Action)(() => 
					{
						SequenceManager.FinishTransition();
						_panelAreaMap.Dismiss();
						CreateHelperSelect();
					}));
				}
				else
				{
					DebugUtils.Assert(_selectedQuest != null, "SeqMap: though Quest is selected, _selectedQuest is null");
					PanelTown.lastMode = PanelTown.LastMode.AfterQuest;
					DataManager.battle.selectedHelper = null;
					ExecQuest();
				}
				break;
				
			case PanelAreaMap.AreaMapState.TreasureGet:
				ItemDetail item = _panelAreaMap.GetEarnedItem();
				OpenTreasureBox(item);
				break;
				
			// Looks up the treasure icon for the finished step. Without one the selection is
			// simply cleared.
			case PanelAreaMap.AreaMapState.GauntletTreasureGet:
				daPVPTreasure treasure = null;
				GauntletTreasureIcon gti = _panelAreaMap.SearchForGauntletTreasure(DataManager.pvpInfo.finished_state);
				if (gti != null)
				{
					treasure = gti._pvpTreasureInfo;
				}
				if (treasure == null)
				{
					_panelAreaMap.ClearSelectedState();
					break;
				}
				
				ItemDetail ID = new ItemDetail();
				ID.treasure = TreasureType.None;
				// Server asset type IDs are one above TreasureKind values, so asset_type_id 1 maps
				// to kind 0.
				ID.type = (TreasureKind)(treasure.asset_type_id - 1);
				ID.id = treasure.asset_id;
				ID.val = treasure.asset_count;
				
				// フルスクリーンイベントをするかどうか
				if (ID.type == TreasureKind.chara
				||  ID.type == TreasureKind.chara_rf
				||  ID.type == TreasureKind.weapon_rf
				||  ID.type == TreasureKind.weapon_ev)
				{
					// カード情報を作ってイベント表示をする
					int itemID = treasure.asset_id;
					int itemType;
					if (ID.type == TreasureKind.chara)
					{
						itemType = (int)CardType.CHARA;
					}
					else if (ID.type == TreasureKind.chara_rf)
					{
						itemType = (int)CardType.CHARA_RF;
					}
					else if (ID.type == TreasureKind.weapon_rf)
					{
						itemType = (int)CardType.WEAPON_RF;
					}
					else
					{
						itemType = (int)CardType.WEAPON_EV;
					}
					
					CardInfo exGUIItem = new CardInfo(itemID, (CardType)itemType);
					exGUIItem.idx = -2; // NOTE:引数のデータはごまかし
					exGUIItem.is_new = false; // NOTE:引数のデータはごまかし
					
					SeqReward.CreateNewCardList();
					SeqReward.AddCardList(exGUIItem);
				}
				
				OpenTreasureBox(ID);
				break;
		}
	}
	
	/// <summary>
	/// Acts on the town panel's state: card box full, stamina check, quest selection, soul checks,
	/// raid selection, leaving the raid town and quest clear.
	/// </summary>
	void UpdateTown(PanelTown.LandmarkState state)
	{
		
		switch(state)
		{
			//クエスト起動、タウン起動
			case PanelTown.LandmarkState.CardNumOver:
				_panelTown.ClearSelectedState();
				SetCardNumOverWarning();
				break;
				
			case PanelTown.LandmarkState.CheckAP:
				_selectedQuest = _panelTown.GetSelectedQuestDigest();
				_selectedRaidInfo = null;
				
				//フィーバー中
				bool isFever = false;
				if (DataManager.gameinfo.cover != null &&
					DataManager.gameinfo.cover.isPlayable &&
					DataManager.cover.feverMode != FeverType.None)
				{
					isFever = true;
				}
				
				float apRate = DataManager.various.GetAPBonus(_selectedQuest.quest_id);
				int stamina = (int)((float)_selectedQuest.stamina * apRate);
				bool ok = CheckAP(stamina, isFever);
				
				if (ok)
				{
					_panelTown.ExecQuest();
				}
				else
				{
					_panelTown.SelectItem();
				}
				
				if (SequenceManager.IsTutorial())
				{
					_mapTutorial.OnTapGUI();
				}
				break;
				
			case PanelTown.LandmarkState.SelectQuest:
				_selectedQuest = _panelTown.GetSelectedQuestDigest();
				_selectedRaidInfo = null;
				if (_selectedQuest == null)
				{
					break;
				}
				_execMode = TownExecMode.Quest;
				// In the town, every tutorial step skips helper selection.
				bool shw_helper = true;
				if (SequenceManager.IsTutorial())
				{
					TutorialManager.TutorialStep _tutorialStep = TutorialManager.GetCurrentTutorialStep();
					shw_helper = false;
				}
				
				if(_areaCompState!=null)
					_areaCompState.gameObject.SetActive(false);
				
				if (shw_helper)
				{
					_mainMenu.Dismiss();
					_state = MapSeqState.FadeWait;
					SequenceManager.StartTransition(TransitionType.Fade, (System.Action)(() => 
					{
						SequenceManager.FinishTransition();
						if (_panelAreaMap != null)
						{
							_panelAreaMap.Dismiss();
						}
						_panelTown.Dismiss(false);
						CreateHelperSelect();
					}));
				}
				else
				{
					DebugUtils.Assert(_selectedQuest != null, "SeqMap: though Quest is selected, _selectedQuest is null");
					PanelTown.lastMode = PanelTown.LastMode.AfterQuest;
					DataManager.battle.selectedHelper = null;
					ExecQuest();
				}
				break;
				
			// Soul and super-soul checks need a selected raid boss. Afterwards the panel is put
			// into SelectItem while the dialog is open.
			case PanelTown.LandmarkState.CheckSoul:
			case PanelTown.LandmarkState.CheckSuperSoul:
				_selectedRaidInfo = PanelTown.GetSelectedRaidBossInfo();
				_selectedQuest = null;
				if (_selectedRaidInfo != null)
				{
					if (state == PanelTown.LandmarkState.CheckSoul)
					{
						CheckSoul();
					}
					else
					{
						CheckSuperSoul();
					}
					_panelTown.SelectItem();
				}
				break;
				
			// For a raid choice, _execMode is set to Raid inside the fade callback, and then
			// helper selection opens with the boss parameters.
			case PanelTown.LandmarkState.SelectRaid:
				_selectedRaidInfo = PanelTown.GetSelectedRaidBossInfo();
				_selectedQuest = null;
				if (_selectedRaidInfo != null)
				{
					_mainMenu.Dismiss();
					_state = MapSeqState.FadeWait;
					SequenceManager.StartTransition(TransitionType.Fade, (System.Action)(() => 
					{
						SequenceManager.FinishTransition();
						_execMode = TownExecMode.Raid;
						_panelTown.Dismiss(false);
						if (_panelAreaMap != null)
						{
							_panelAreaMap.Dismiss();
						}
						if(_areaCompState != null)
							_areaCompState.gameObject.SetActive(false);
						
						CreateHelperSelect();
					}));
				}
				break;
				
			case PanelTown.LandmarkState.ExitRaid:
				Exit();
				break;
				
			// After a cleared quest, its reward, if any, opens as a treasure box. Without one the
			// town goes back to selection.
			case PanelTown.LandmarkState.QuestClear:
				QuestDigest digest = DataManager.quest.lastPlayedQuest;
				if (digest == null || digest.reward == null)
				{
					_panelTown.ClearSelectedState();
					_state = MapSeqState.SelectQuest;
				}
				else if (digest.reward != null)
				{
					OpenTreasureBox(digest.reward);
				}
				break;
		}
	}
	
	/// <summary>
	/// Records stamina before entry so the DecAP countdown can animate from it, then sends the
	/// entry with the selected helper's uid, or -1 when there is no helper.
	/// </summary>
	void ExecQuest()
	{
		_state = MapSeqState.Max;
		SequenceManager.ShowProgressIcon(true);
		int hid = -1;
		if (DataManager.battle.selectedHelper != null)
		{
			hid = DataManager.battle.selectedHelper.uid;
		}
		_staminaPre = DataManager.user.player.staminaNow;
		ExecQuest_sub(_selectedQuest.type,
					  _selectedQuest.quest_id, hid,
					  DataManager.battle.partyIdx,
					  MapSeqState.DecAP);
	}
	
	/// <summary>
	/// On success it re-arms the town and route result effects, may trigger the first limited deal,
	/// fades the music and moves to next_state, with a 1.5 s countdown if stamina dropped and 0
	/// otherwise. On failure the tutorial throws ReturnToTitle. Elsewhere an error window opens:
	/// its OK resets to the world map after a finished cover event, and otherwise closes helper
	/// selection.
	/// </summary>
	void ExecQuest_sub(QuestType qtype, int qid, int hid, int pindex, MapSeqState next_state)
	{
		DataManager.accessor.questEntry((DP_RESULT result) => 
		{
			SequenceManager.ShowProgressIcon(false);
			
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}			
			if (result == DP_RESULT.SUCCESS)
			{
				PanelTown._setQuestEffect = true;
				PanelAreaMap._setRouteOpenEffect = true;
				
				//Limited deal
				if (!SequenceManager.IsTutorial())
				{
					// Only the first limited-deal condition is checked here. Example: with
					// threshold 5, stamina 4 after entry marks it and stamina 6 does not.
					int dealIndex = 0;
					if (DataManager.limitedDealConditions[dealIndex].IsActive() &&
						DataManager.user.player.staminaNow <= DataManager.limitedDealConditions[dealIndex]._condition)
					{
						DataManager.limitedDealConditions[dealIndex].UpdateCondition(true);
					}
				}
				
				SoundManager.GetBgmPlayer().FadeOut(0.3f);
				_state = next_state;
				_counter = 0.0f;
				if (DataManager.user.player.staminaNow < _staminaPre)
				{
					_gameInfo.ShowInfoPanelOnly();
					_counter = 1.5f;
				}
			}
			else
			{
				if(SequenceManager.IsTutorial())
				{
					throw new Exception("ReturnToTitle");
				}
				
				String errMsg;
				if (result == DP_RESULT.ERR_COVER_FINISHED)
				{
					errMsg = Text.Get("PanelAreaMap_704");
				}
				else if(result == DP_RESULT.ERR_USER_NOT_ENOUGH_STAMINA)
				{
					errMsg = Text.Get("SeqMap_754");
				}
				else
				{
					// Unknown failures append the numeric result code and a closing parenthesis to
					// the text.
					errMsg = Text.Get("SeqMap_755" )+ ((int)result) + ")";
				}
				SequenceManager.SetErrorWindow((System.Action<bool>)((bool res) => 
				{
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null) {
						return;
					}					
					if (result ==DP_RESULT.ERR_COVER_FINISHED)
					{
						_currentAreaID = -1;
						_currentTownID = -1;
						_currentMapType = MapType.World;
						SequenceManager.ChangeSequence("Map");
					}
					else
					{
						CloseHelperSelect();
					}
				}), errMsg, Text.Get("U_Panel_Common_17"), null);
			}
		}, qtype, qid, hid, pindex); 
	}
	
	/// <summary>
	/// If the raid has closed in the meantime, a dialog removes the raid icon and leaves: back to
	/// the area through CloseHelperSelect when an area is set, otherwise out through Exit. An open
	/// raid sends raidEntry with the current boss, soul choices, helper and party, then handles
	/// success and errors the same way ExecQuest_sub does.
	/// </summary>
	void ExecRaid()
	{
		if (!DataManager.gameinfo.raid.isOpen)
		{
			CreateCommonDialog();
			_commonDialog.SetCommonDialog((bool result) => {
				
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}				
				DismissCommonDialog(SeDef.SE_TOUCH);
				
				if (_raidBossIcon != null)
				{
					_raidBossIcon.ShowButton(false);
					NGUITools.Destroy(_raidBossIcon.gameObject);
					_raidBossIcon = null;
				}
				
				PanelTown.lastMode = PanelTown.LastMode.FromMap;
				
				if (_currentAreaID > 0)
				{
					_currentMapType = MapType.Area;
					CloseHelperSelect();
				}
				else
				{
					if (_panelHelperSelect != null)
					{
						_panelHelperSelect.DismissPartyCheck();
					}
					_gameInfo.SetActive(true);
					Exit();
				}
			}, 
			PanelCommonDialog.TitleType.None, 
			string.Empty, 
			Text.Get("PanelTown_717"), 
			true, false);
			_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
			return;
		}
		
		SequenceManager.ShowProgressIcon(true);
		_staminaPre = DataManager.user.player.staminaNow;
		
		int _hid = -1;
		if (DataManager.battle.selectedHelper != null)
		{
			_hid = DataManager.battle.selectedHelper.uid;
		}
		
		DataManager.accessor.raidEntry((DP_RESULT result) => {
			SequenceManager.ShowProgressIcon(false);
			
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}			
			if (result == DP_RESULT.SUCCESS)
			{
				PanelTown._setQuestEffect = true;
				PanelAreaMap._setRouteOpenEffect = true;
				
				SoundManager.GetBgmPlayer().FadeOut(0.3f);
				
				_state = MapSeqState.DecAP;
				_counter = 0.0f;
				if (DataManager.user.player.staminaNow < _staminaPre)
				{
					_gameInfo.SetActive(true);
					_counter = 1.5f;
				}
			}
			else
			{
				String err_msg;
				if(result == DP_RESULT.ERR_RAID_FINISHED || result == DP_RESULT.ERR_RAID_EVENT_FINISHED)
				{
					err_msg = Text.Get("SeqMap_756") ;
				}
				else if(result == DP_RESULT.ERR_RAID_TIMEOUT)
				{
					err_msg = Text.Get("SeqMap_757");
				}
				else if(result == DP_RESULT.ERR_USER_NOT_ENOUGH_POWER)
				{
					err_msg = Text.Get("SeqMap_758");
				}
				else
				{
					err_msg = Text.Get("SeqMap_759")+((int)result) + ")";
				}
				
				SequenceManager.SetErrorWindow((System.Action<bool>)((bool res) => {
					
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null) {
						return;
					}					
					CloseHelperSelect();
				}), err_msg, Text.Get("U_Panel_Common_17"), null);
			}
		}, DataManager.raid.execCurrent.boss_id, DataManager.raid.usingSoul, DataManager.raid.useSuperSoul, _hid, DataManager.battle.partyIdx); 
	}
	
	/// <summary>
	/// Called on every non-idle frame. It pushes the stamina display value, hides the early-bird
	/// button when there are no sale packs, and on non-world maps keeps the raid icon and cover
	/// window in step with server data.
	/// </summary>
	void UpdateMapDispStatus()
	{
		if (SequenceManager.IsTutorial())
			_gameInfo.UpdateMapDispStatus(_staminaDisp);
		else
		{
			_gameInfo.UpdateMapDispStatus(_staminaDisp);
		}
		
		if (DataManager.sale.packCount > 0)
		{
		}
		else
		{
			_earlyBirdButton.SetActive(false);
		}
		
		if (_currentMapType == MapType.World)
			return;
		
		// The raid icon is removed in the tutorial, when the raid is closed, on the gauntlet map
		// and on area 101's area map. Otherwise hidden becomes true once the server time reaches
		// the raid close time.
		if (!TutorialManager.IsTutorial() 
		&&  DataManager.gameinfo.raid.isOpen 
		&&  _currentMapType != MapType.GauntletArea)
		{
			//レガシーストーリー
			if (_currentAreaID != 101 || _currentMapType != MapType.Area)
			{
				//レイドイベント開催終了を検知
				bool hidden = (DataManager.getServerTime() >= DataManager.gameinfo.raid.close);
				
				//閲覧できるボスがいる場合だけ
				if (DataManager.raid.listEnable || isRaidTown)
				{
					CreateRaidBossIcon();
					
					//新しく倒したボスがいるかチェック
					if (DataManager.raid.hasNewOwnedBoss() || (!DataManager.raid.active && _showRaidBossEffect == false))
					{
						if (DataManager.raid.hasNewOwnedBoss() && !hidden)
						{
							_showRaidBossEffect = true;
						}
						
						CreateRaidEventItem();
					}
					else if (DataManager.raid.active)
					{
						_raidBossIcon.ShowButton(true);
						_raidBossIcon.SetInactiveMode(false);
					}
					// The icon stays visible in the raid town but cannot be tapped there.
					_raidBossIcon.SetButtonActive(!isRaidTown);
				}
				else if (!hidden)
				{
					CreateRaidBossIcon();
					_raidBossIcon.ShowButton(true);
					_raidBossIcon.SetInactiveMode(true);
				}
				else if (_raidBossIcon != null)
				{
					_raidBossIcon.ShowButton(false);
					NGUITools.Destroy(_raidBossIcon.gameObject);
					_raidBossIcon = null;
				}
				
				if(_raidBossIcon != null)
					_raidBossIcon.UpdateRaidSoulInfo();
			}
			else if (_raidBossIcon != null)
			{
				_raidBossIcon.ShowButton(false);
				NGUITools.Destroy(_raidBossIcon.gameObject);
				_raidBossIcon = null;
			}
		}
		else if (_raidBossIcon != null)
		{
			_raidBossIcon.ShowButton(false);
			NGUITools.Destroy(_raidBossIcon.gameObject);
			_raidBossIcon = null;
		}
		
		// The instant reset group shows only on the gauntlet map.
		if (_currentMapType != MapType.GauntletArea)
		{
			_nullResetInstant.SetActive(false);
		}
		
		// A visible cover window is refreshed each frame while the cover event is open and hidden
		// once it closes.
		if (_areaCompState != null &&
			_areaCompState.gameObject.activeSelf)
		{
			if (DataManager.gameinfo.cover != null &&
					DataManager.gameinfo.cover.isOpen == true)
			{
				ShowCoverStatus();
			}
			else
			{
				_areaCompState.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Creates the cover window once and shows it again on later calls, then refreshes its name and
	/// points. The info button is hidden in the raid town.
	/// </summary>
	void InitCoverInfo()
	{
		if (_areaCompState == null)
		{
			GameObject compObj = NGUITools.AddChild(_nullAreaCompItem, Resources.Load("2D/Prefab/NetEvent/Panel_Travel_Window") as GameObject);
			_areaCompState = compObj.GetComponent<AreaCompState>();
			_areaCompState.HideFeverInfo();
		}
		else
		{
			_areaCompState.gameObject.SetActive(true);
		}
		
		_areaCompState.Initialize(DataManager.gameinfo.cover.name);
		_areaCompState.SetVictoryPoint(DataManager.cover.point);
		
		if (isRaidTown)
		{
			_areaCompState.HideInfoButton(true);
		}
		else
		{
			_areaCompState.HideInfoButton(false);
		}
	}
	
	/// <summary>
	/// Fever info is hidden while the fever effect is still pending, when no fever runs, or when
	/// cover is not playable. Otherwise it shows the fever type and the time left.
	/// </summary>
	void ShowCoverStatus()
	{
		if (_areaCompState == null)
			return;
		
		_areaCompState.SetVictoryPoint(DataManager.cover.point);
		if (DataManager.gameinfo.cover.isPlayable)
		{
			FeverType mode = DataManager.cover.feverMode;
			if (_showCoverFeverEffect || mode == FeverType.None)
			{
				_areaCompState.HideFeverInfo();
			}
			else
			{
				_areaCompState.SetFeverInfo(DataManager.cover.fever.type, DataManager.cover.timeLeft);
			}
		}
		else
		{
			_areaCompState.HideFeverInfo();
		}
	}
	
	/// <summary>
	/// Polls about once per second. When the server time passes _nextTmpUpdateTime it sends
	/// refreshTmpData and pauses polling until the reply, whatever its result, schedules the next
	/// run interval seconds later. The interval is read once, when the coroutine starts.
	/// </summary>
	private IEnumerator AsyncReceiver()
	{
		bool isExec = true;
		int interval = DataManager.gameinfo.TmpDataRefreshInterval;
		_nextTmpUpdateTime = DataManager.getServerTime() + interval;
		
		while (true)
		{
			if (isExec)
			{
				yield return new WaitForSeconds(1.0f);
				if (_nextTmpUpdateTime < DataManager.getServerTime())
				{
					isExec = false;
					DataManager.accessor.refreshTmpData((DP_RESULT result) => {
						isExec = true;
						_nextTmpUpdateTime = DataManager.getServerTime() + interval;
					});
				}
			}
			// This null yield keeps the loop giving up each frame while a request is in flight and
			// the timed wait is skipped.
			yield return null;
		}
	}
	
	/// <summary>
	/// Forces an early refresh once about 30 percent of the interval has passed since the last one.
	/// The border is next - interval / 10 * 7 with integer division. Interval 600 gives 420, so
	/// with next = last + 600 the border is last + 180. Past that point next drops to 0 and
	/// AsyncReceiver refreshes at its next check. Interval 25 gives 2 * 7 = 14.
	/// </summary>
	private void checkRefreshTmpData()
	{
		int borderTime = _nextTmpUpdateTime - DataManager.gameinfo.TmpDataRefreshInterval / 10 * 7;
		if (borderTime < DataManager.getServerTime())
		{
			_nextTmpUpdateTime = 0;
		}
	}
	
	/// <summary>
	/// Builds or reuses the panel for _currentMapType and sets the matching Update state, with
	/// lastMapType as the map being left, so callers set _currentMapType first. Music changes only
	/// when crossing to or from the world map, and the town uses lastMapType to decide whether its
	/// own music changes. At the end the notification chain restarts outside the tutorial.
	/// </summary>
	void CreateMap(MapType lastMapType)
	{
		// The gauntlet HUD is visible only on the gauntlet area.
		_gauntletHud.gameObject.SetActive(_currentMapType == MapType.GauntletArea);
		
		switch (_currentMapType)
		{
			case MapType.GauntletArea:
				Debug.Log("Creating PVP AREA");
				if (_panelAreaMap == null)
				{
					GameObject obj = NGUITools.AddChild(_nullAreaMap, Resources.Load("2D/Prefab/Map/Panel_AreaMap") as GameObject);
					obj.name = "Panel_AreaMap";
					_panelAreaMap = obj.GetComponent<PanelAreaMap>();
				}
				
				PlayerPrefs.SetInt("cloudfx",0);
				PlayerPrefs.Save();
				_showCloudEffect = false;
				// The sub-area is looked up by area and town joined with an underscore. Example:
				// area 4 and town 2 use key 4_2.
				_currentSubAreaID = DataManager.map._subAreaMapping[_currentAreaID.ToString()+"_"+_currentTownID.ToString()];
				_panelAreaMap.CreatePVPAreaMap(_currentSubAreaID);
				_gauntletHud.Initialize(gameObject);
				_btnExit.gameObject.SetActive(true);
				_state = MapSeqState.GauntletAreaMap;
				
				// The clear effect plays once on return from Reward after the gauntlet finished.
				// The flag is cleared first so it cannot repeat.
				if (DataManager.pvpInfo.IsGauntletFinished() && _gauntletEndAnimation == true)
				{
					_gauntletEndAnimation = false;
					OnGauntletClear();
				}
				
				// The next opponent landmarks open only when the last finished sub-step was a
				// treasure and the gauntlet is not over.
				if (DataManager.pvpInfo.FinishedSubSubStep == daPVP.GauntletStepType.GAUNTLET_TREASURE && !DataManager.pvpInfo.IsGauntletFinished())
				{
					_panelAreaMap.EnableNextOpponentLandmarks();
				}
				
				_earlyBirdButton.SetActive(false);
				
				break;
			
			case MapType.World: //地図
				if (_panelWorldMap == null)
				{
					GameObject ptn = NGUITools.AddChild(_nullWorldMap, Resources.Load( "2D/Prefab/Map/Panel_Home") as GameObject );
					ptn.name = "Panel_Home";
					_panelWorldMap = ptn.GetComponent<PanelHome>();
				}
				_panelWorldMap.Initialize();
				_mainMenu.StandBy();
				_btnExit.gameObject.SetActive(false);
				_nullRaidBossItem.SetActive(false);
				_nullResetInstant.SetActive(false);
				// Going to the world map destroys the cover window, so the next cover area builds
				// a fresh one.
				if(_areaCompState != null)
				{
					_areaCompState.gameObject.SetActive(false);
					NGUITools.Destroy(_areaCompState.gameObject);
					_areaCompState = null;
				}
				
				UpdateEarlyBirdButton();
				_nullBoosterGroup.SetActive(false);
				_boosterIndicator.Show(false);
				
				_state = MapSeqState.WorldMap;
				break;
				
			case MapType.Area: //地域
				if (_panelAreaMap == null)
				{
					GameObject _map_item = NGUITools.AddChild(_nullAreaMap, Resources.Load("2D/Prefab/Map/Panel_AreaMap") as GameObject);
					_map_item.name = "Panel_AreaMap";
					_panelAreaMap = _map_item.GetComponent<PanelAreaMap>();
				}
				_panelAreaMap.CreateAreaMap(_currentAreaID);
				_btnExit.gameObject.SetActive(true);
				// The exit button's art and scale depend on where it leads: the top-level variant
				// on the area map and in towns without an area, the map variant elsewhere.
				_exitBtnSprite.spriteName = "main_gui_logo_Tophe_01";
				_exitBtnSprite.transform.localScale = new Vector3(82f, 25f);
				
				_nullRaidBossItem.SetActive(true);
				
				if (_raidBossIcon != null)
				{
					bool enabled = DataManager.raid.listEnable;
					_raidBossIcon.SetButtonActive(enabled);
					_raidBossIcon.SetInactiveMode(!enabled);
				}
				
				if (isCoverEventArea)
				{
					InitCoverInfo();
					_panelAreaMap.HideAreaName(true);
				}
				else
				{
					_panelAreaMap.HideAreaName(false);
					if(_areaCompState != null)
						_areaCompState.gameObject.SetActive(false);
				}

				_state = MapSeqState.AreaMap;
				
				UpdateEarlyBirdButton();
				_nullBoosterGroup.SetActive(true);
				_boosterIndicator.Show(true);
				// The booster indicator is anchored bottom right on the area map. Towns anchor it
				// on the left side instead.
				UIAnchor _b_anchor = _boosterIndicator.GetComponent<UIAnchor>();
				if (_b_anchor != null)
				{
					_b_anchor.side = UIAnchor.Side.BottomRight;
					_b_anchor.relativeOffset = new Vector2(-0.19f, 0.19f);
				}
				break;
				
			case MapType.Blacksmith:
				// Blacksmith, arena and town draw the area map behind them only when an area ID is
				// set.
				if (_currentAreaID >= 0)
				{
					if (_panelAreaMap == null)
					{
						GameObject _map_item = NGUITools.AddChild(_nullAreaMap, Resources.Load("2D/Prefab/Map/Panel_AreaMap") as GameObject);
						_map_item.name = "Panel_AreaMap";
						_panelAreaMap = _map_item.GetComponent<PanelAreaMap>();
					}
					_panelAreaMap.CreateAreaMap(_currentAreaID);
				}
				
				CreateCraftingPanel();
				
				_exitBtnSprite.spriteName = "main_gui_logo_Maphe_01";
				_exitBtnSprite.transform.localScale = new Vector3(57f, 25f);
				
				_earlyBirdButton.SetActive(false);
				
				_boosterIndicator.Show(false);
				
				_state = MapSeqState.SelectSmith;
				
				_nullRaidBossItem.SetActive(true);
				if (_raidBossIcon != null)
				{
					// The raid icon can be tapped only when a boss list exists and this is not the
					// raid town. It shows inactive when there is no list.
					bool enabled = DataManager.raid.listEnable && !isRaidTown;
					_raidBossIcon.SetButtonActive(enabled);
					_raidBossIcon.SetInactiveMode(!DataManager.raid.listEnable);
				}
				break;
				
			case MapType.Arena:
				if (_currentAreaID >= 0)
				{
					if (_panelAreaMap == null)
					{
						GameObject _map_item = NGUITools.AddChild(_nullAreaMap, Resources.Load("2D/Prefab/Map/Panel_AreaMap") as GameObject);
						_map_item.name = "Panel_AreaMap";
						_panelAreaMap = _map_item.GetComponent<PanelAreaMap>();
					}
					_panelAreaMap.CreateAreaMap(_currentAreaID);
				}
			
				CreateArenaLobby();
				
				_exitBtnSprite.spriteName = "main_gui_logo_Maphe_01";
				_exitBtnSprite.transform.localScale = new Vector3(57f, 25f);
				
				_earlyBirdButton.SetActive(false);
				
				_boosterIndicator.Show(false);
				
				_state = MapSeqState.SelectArena;
				_mainMenu.StandBy();
				_btnExit.gameObject.SetActive(true);
				
				_nullRaidBossItem.SetActive(false);
				break;
				
			case MapType.Town: //街
				if (_currentAreaID >= 0)
				{
					if (_panelAreaMap == null)
					{
						GameObject _map_item = NGUITools.AddChild(_nullAreaMap, Resources.Load("2D/Prefab/Map/Panel_AreaMap") as GameObject);
						_map_item.name = "Panel_AreaMap";
						_panelAreaMap = _map_item.GetComponent<PanelAreaMap>();
					}
					_panelAreaMap.CreateAreaMap(_currentAreaID);
				}
				
				if (_panelTown == null)
				{
					GameObject _town_obj = NGUITools.AddChild(_nullTown, Resources.Load("2D/Prefab/Map/Panel_Town") as GameObject);
					_town_obj.name = "Panel_Town";
					_panelTown = _town_obj.GetComponent<PanelTown>();
				}
				
				_panelTown.Initialize(_currentAreaID, _currentTownID);
				
				_earlyBirdButton.SetActive(false);
				
				_nullBoosterGroup.SetActive(true);
				Vector3 posVec = new Vector3(-320f, 120f, -1f);
				_nullBoosterGroup.transform.localPosition = posVec;
				_boosterIndicator.Show(true);
				UIAnchor _t_anchor = _boosterIndicator.GetComponent<UIAnchor>();
				if (_t_anchor != null)
				{
					_t_anchor.side = UIAnchor.Side.Left;
					_t_anchor.relativeOffset = new Vector2(0.17f, 0.15f);
				}
				
				// Returning from a raid brings the town in without a music change and with its
				// list dismissed, leaving the main menu in standby.
				if (PanelTown.lastMode == PanelTown.LastMode.AfterRaid)
				{
					_panelTown.BringIn(false);
					_panelTown.DismissList();
					_mainMenu.StandBy();
				}
				else
				{
					bool is_change_bgm = false;
					if (lastMapType != MapType.Town)
					{
						is_change_bgm = true;
					}
					_panelTown.BringIn(is_change_bgm);
				}
				// A town with no area is reached from the world side, so the transition is
				// finished here rather than by a fade callback.
				if (_currentAreaID < 0)
				{
					_exitBtnSprite.spriteName = "main_gui_logo_Tophe_01";
					_exitBtnSprite.transform.localScale = new Vector3(82f, 25f);
					SequenceManager.FinishTransition();
				}
				else
				{
					_exitBtnSprite.spriteName = "main_gui_logo_Maphe_01";
					_exitBtnSprite.transform.localScale = new Vector3(57f, 25f);
				}
				
				_nullRaidBossItem.SetActive(true);
				if (_raidBossIcon != null)
				{
					bool enabled = DataManager.raid.listEnable && !isRaidTown;
					_raidBossIcon.SetButtonActive(enabled);
					_raidBossIcon.SetInactiveMode(!DataManager.raid.listEnable);
				}
				
				// Cover areas and the raid town hide place names. Ordinary towns show them and
				// hide the cover window.
				if (isCoverEventArea)
				{
					InitCoverInfo();
					if (_panelAreaMap != null)
					{
						_panelAreaMap.HideAreaName(true);
					}
					_panelTown.HidePlaceName(true);
				}
				else if (isRaidTown)
				{
					_panelTown.HidePlaceName(true);
				}
				else
				{
					if(_panelAreaMap != null)
						_panelAreaMap.HideAreaName(false);
					
					_panelTown.HidePlaceName(false);
				}
				
				if (_areaCompState != null && !isCoverEventArea)
				{
					_areaCompState.gameObject.SetActive(false);
				}
				
				_state = MapSeqState.SelectQuest;
				break;
		}
		
		// Music changes only when one side of the switch is the world map, so moves between area
		// and town keep the field track.
		if (lastMapType != _currentMapType)
		{
			if ((lastMapType == MapType.World) ||
				(_currentMapType == MapType.World))
			{
				PlayBGM();
			}
		}
		
		// Every map change restarts the notification chain outside the tutorial.
		if (!SequenceManager.IsTutorial())
		_notifyMode = NotifyMode.CheckEntry;
	}
	
	/// <summary>
	/// With the effect queued, this hides the icon and builds the effect once, naming EndRaidEffect
	/// as its callback. Otherwise it shows an active icon that can be tapped everywhere except the
	/// raid town.
	/// </summary>
	void CreateRaidEventItem()
	{
		if (_showRaidBossEffect)
		{
			if (_raidBossIcon != null)
			{
				_raidBossIcon.ShowButton(false);
			}
			
			if (_raidBossEffect == null)
			{
				GameObject effObj = NGUITools.AddChild(_nullEventEffect, Resources.Load("2D/Prefab/NetEvent/Panel_RaidBoss_start") as GameObject);
				_raidBossEffect = effObj.GetComponent<PanelRaidBossEffect>();
				_raidBossEffect.Initialize(DataManager.raid.ownedBossID, DataManager.raid.ownedBossLV, gameObject, "EndRaidEffect");
			}
		}
		else
		{
			CreateRaidBossIcon();
			_raidBossIcon.ShowButton(true);
			_raidBossIcon.SetButtonActive(!isRaidTown);
			_raidBossIcon.SetInactiveMode(false);
		}
	}
	
	public GameObject _ReplenishEnergyBtn;
	public GameObject _DebugMenuBtn;
	public GameObject _PanelDebugMenu;
	
	private PanelHelperSelect _panelHelperSelect;
	/// <summary>
	/// Shows the helper panel for the raid boss when one is selected and for _selectedQuest
	/// otherwise. It hides the HUD, the exit button and the raid icon, and parks Update in
	/// SelectHelper.
	/// </summary>
	void CreateHelperSelect()
	{
		_boosterIndicator.Show(false);
		if (_panelHelperSelect == null)
		{
			GameObject helperObj = (GameObject)Resources.Load("2D/Prefab/Map/Panel_HelperSelect");
			GameObject item = NGUITools.AddChild(_nullHelperSelect, helperObj);
			item.name = "Panel_HelperSelect";
			_panelHelperSelect = item.GetComponent<PanelHelperSelect>();
		}
		_panelHelperSelect.BringIn();
		if (_selectedRaidInfo != null)
		{
			_panelHelperSelect.Initialize(_selectedRaidInfo.boss_param);
		}
		else
		{
			_panelHelperSelect.Initialize(_selectedQuest);
		}
		
		_gameInfo.SetActive(false);
		_btnExit.gameObject.SetActive(false);
		
		_nullRaidBossItem.SetActive(false);
		
		
		_state = MapSeqState.SelectHelper;
	}
	
	private PanelDailyLogin loginUI;
	/// <summary>
	/// Builds the daily login panel once and opens it through InitializeDebug. showLoginBonus
	/// builds the same panel with Initialize instead.
	/// </summary>
	private void CreateDailyLoginPanel()
	{
		if (loginUI == null)
		{
            GameObject item = NGUITools.AddChild(_nullDailyLogin, Resources.Load("2D/Prefab/Map/Panel_DailyLogin") as GameObject);
			loginUI = item.GetComponent<PanelDailyLogin>();
		}
		loginUI.InitializeDebug(gameObject);
		loginUI.BringIn();
	}
	
	/// <summary>
	/// Spawns the route-open effect and stores its clip length in _counter, using 1.3 when the clip
	/// reports zero or less. The object is destroyed after 3 seconds.
	/// </summary>
	void CreateRouteOpenEffect()
	{
		GameObject routeObj = NGUITools.AddChild(_nullEarlybird, Resources.Load("2D/Prefab/Map/Effect_RouteOpen") as GameObject);
		_counter = routeObj.animation.clip.length;
		if (_counter <= 0.0f)
			_counter = 1.3f;
		Destroy(routeObj, 3.0f);
	}

	private PanelOneTimeDeal _panelOneTimeDeal = null;
	/// <summary>
	/// Reuses the one-time deal panel and opens it through InitDebug. CheckLimitedDealConditions
	/// opens the same panel with real deal data.
	/// </summary>
	void CreateOneTimeDeal()
	{
		if(_panelOneTimeDeal == null)
		{
			GameObject _obj = (GameObject)Resources.Load("2D/Prefab/Map/Panel_OneTimeDeal");
			GameObject _item = NGUITools.AddChild(_nullEarlybird, _obj);
			_panelOneTimeDeal = _item.GetComponent<PanelOneTimeDeal>();
		}
		_panelOneTimeDeal.InitDebug();
		_panelOneTimeDeal.BringIn();
	}
	
	/// <summary>
	/// Asks for confirmation first. OK sends the non-instant reset and cancel only closes.
	/// _isShowingReset is cleared on both paths so the dialog can open again.
	/// </summary>
	void ResetPVP()
	{
		if (_isShowingReset)
			return;
		
		_isShowingReset = true;
		GameObject cObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		cObj.transform.localPosition = new Vector3(0, 0, -200);
		PanelCommonDialog _cmDialog = cObj.GetComponent<PanelCommonDialog>();
		_cmDialog.SetCommonDialog((bool result) => {
			if (result)
			{
				SoundManager.GetSePlayer().PlaySE(SeDef.SE_TOUCH);
				_cmDialog.Dismiss();
				_isShowingReset = false;
				ResetPVP(false);
			}
			else
			{
				SoundManager.GetSePlayer().PlaySE(SeDef.SE_CANCEL);
				_cmDialog.Dismiss();
				_isShowingReset = false;
			}
		}, 
		PanelCommonDialog.TitleType.CommonBase, 
		Text.Get("GAUNTLET_RESET_TITLE"), 
		Text.Get("GAUNTLET_RESET_BODY"), 
		true, true);
		_cmDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
		_cmDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
	}
	
	/// <summary>
	/// Resets the gauntlet with no confirmation dialog.
	/// </summary>
	void InstantResetPVP()
	{
		ResetPVP(true);
	}
	
	/// <summary>
	/// res[0] holds the result code and res[1] a dictionary with server text. Success forgets the
	/// cached gauntlet info, resets the map's places and leaves the gauntlet. Maintenance shows the
	/// server's msg and text, other errors show localized text, and the dialog's OK also leaves the
	/// gauntlet.
	/// </summary>
	void ResetPVP(bool instant)
	{
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.resetPVP((object[] res) => 
		{
			SequenceManager.ShowProgressIcon(false);
			
			DP_RESULT err_code = (DP_RESULT)((int)res[0]);
			
			Dictionary<string, object> result_dict = (res[1] as Dictionary<string, object>);
			
			bool showMsgBox = false;
			string msgHeader = string.Empty;
			string msgBody = string.Empty;
			
			if (err_code == DP_RESULT.SUCCESS)
			{
				DataManager.pvpInfo = null;
				_panelAreaMap.ResetCurrentPlaces();
				OnTapExit();
			}
			else
			{
				showMsgBox = true;
				if (err_code == DP_RESULT.ERR_CODE_GAUNTLET_MAINT)
				{
					if (result_dict.ContainsKey("msg"))
						msgHeader = (string)result_dict["msg"];
					
					if (result_dict.ContainsKey("text"))
						msgBody = (string)result_dict["text"];
				}
				else if (err_code == DP_RESULT.ERR_CODE_GAUNTLET_RESET_INSUFF)
				{
					msgHeader = Text.Get("GAUNTLET_RESET_INSUFF_ERR_TITLE");
					msgBody   = Text.Get("GAUNTLET_RESET_INSUFF_ERR_BODY");
				}
				else
				{
					msgHeader = Text.Get("GAUNTLET_RESET_INSUFF_ERR_TITLE");
					msgBody   = Text.Get("GAUNTLET_RESET_UNK_ERR_BODY");
				}
			}
			
			if (showMsgBox)
			{
				GameObject cObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				cObj.transform.localPosition = new Vector3(0, 0, -200);
				PanelCommonDialog _cmDialog = cObj.GetComponent<PanelCommonDialog>();
				
				_cmDialog.SetCommonDialog((bool result) => {
					SoundManager.GetSePlayer().PlaySE(SeDef.SE_TOUCH);
					_cmDialog.Dismiss();
					// The dialog callback finds the map component again by type instead of using
					// this instance.
					SeqMap mp = UnityEngine.Object.FindObjectOfType<SeqMap>();
					mp.OnTapExit();
				}, 
				PanelCommonDialog.TitleType.CommonBase, 
				msgHeader, 
				msgBody, 
				true, false);
				_cmDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
			}
		}, instant); 
	}
	
	private PanelGauntletBattleEntry _panelGBEntry;
	
	/// <summary>
	/// Builds the battle-entry panel once and initializes it with this object, which it can message
	/// back, for example with OnClickCancel from the back key.
	/// </summary>
	void BeginGauntletBattleEntry()
	{
		if (_panelGBEntry == null)
		{
			GameObject entryObj = (GameObject)Resources.Load("2D/Prefab/PVP/Panel_GauntletBattleEntry");
			GameObject item = NGUITools.AddChild(_nullCommonDialog, entryObj);
			_panelGBEntry = item.GetComponent<PanelGauntletBattleEntry>();
		}
		
		_panelGBEntry.Initialize(gameObject);
	}
	
	/// <summary>
	/// Puts Update back into the AreaMap state.
	/// </summary>
	void ResumeOpponentSelect()
	{
		_state = MapSeqState.AreaMap;
	}
	
	[SerializeField] private PanelGauntletHud _gauntletHud;
	
	/// <summary>
	/// Plays the clear sound and the clear logo animation. The logo is created once and pushed
	/// forward to z -2. Only that first call switches Update to GauntletClearEffect and unblocks
	/// touch; later calls replay the existing animation.
	/// </summary>
	void OnGauntletClear()
	{
		SoundManager.GetSePlayer().PlaySE(SeDef.SE_CHARA_QUEST_CLEAR);
		
		if (_gauntletClearEffect == null)
		{
			_gauntletClearEffect = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Clear_Logo") as GameObject);
			Vector3 cordinates = _gauntletClearEffect.transform.localPosition;
			cordinates.z = -2f;
			_gauntletClearEffect.transform.localPosition = cordinates;
			_state = MapSeqState.GauntletClearEffect;
			_touchBlock.enabled = false;
		}
		
		Animation effAnim  = _gauntletClearEffect.gameObject.GetComponentInChildren<Animation>();
		effAnim.Play();
	}
	
	GameObject _gauntletClearEffect = null;
	
	/// <summary>
	/// Fetches gauntlet info when none is cached, retrying without limit on errors. A maintenance
	/// reply shows the server's own header and body, and OK returns to the area map. Cached or
	/// fetched info continues to CheckForGauntletHeros.
	/// </summary>
	void StartGauntlet()
	{
		if (DataManager.pvpInfo == null)
		{
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.getPVPInfo((object[] res) => {
				SequenceManager.ShowProgressIcon(false);
				
				DP_RESULT err_code = (DP_RESULT)((int)res[0]);
				Dictionary<string, object> result_dict = (res[1] as Dictionary<string, object>);
				
				if (err_code == DP_RESULT.SUCCESS)
				{
					CheckForGauntletHeros();
				}
				else if (err_code == DP_RESULT.ERR_CODE_GAUNTLET_MAINT)
				{
					string msgHeader = string.Empty;
					string msgBody = string.Empty;
					
					if (result_dict.ContainsKey("msg"))
						msgHeader = (string)result_dict["msg"];
					
					if (result_dict.ContainsKey("text"))
						msgBody = (string)result_dict["text"];
					
					GameObject cObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
					cObj.transform.localPosition = new Vector3(0, 0, 10);
					PanelCommonDialog _cmnDialog = cObj.GetComponent<PanelCommonDialog>();
					
					_cmnDialog.SetCommonDialog((bool result) => {
						if (result)
						{
							_state = MapSeqState.AreaMap;
							_panelAreaMap.SetStateToUpdate();
							_cmnDialog.Dismiss();
						}
					}, 
					PanelCommonDialog.TitleType.CommonBase, 
					msgHeader, 
					msgBody, true, false);
				}
			}, ErrorRetry.Infinite); //エラーでも続行できるように infinite retry
		}
		else
		{
			CheckForGauntletHeros();
		}
	}
	
	/// <summary>
	/// With no heroes chosen yet, the player goes to the GauntletEntry sequence. Otherwise
	/// opponents are checked first, and on success a fade swaps the area map for the gauntlet map,
	/// passing Area as the type being left.
	/// </summary>
	void CheckForGauntletHeros()
	{
		if (DataManager.pvpInfo.pvp_heroes == null || DataManager.pvpInfo.pvp_heroes.Length == 0)
		{
			TestGauntletEntry();
		}
		else
		{
			CheckForOpponents((resultOpp) => {
				if (resultOpp)
        		{
					SequenceManager.StartTransition(TransitionType.Fade, (System.Action)(() => 
					{
						SequenceManager.FinishTransition();
						_panelAreaMap.DestroyMapItems();
						_mainMenu.StandBy();
						_currentMapType = MapType.GauntletArea;
						CreateMap(MapType.Area);
					}));
        		}
				else
				{
					_state = MapSeqState.AreaMap;
					_panelAreaMap.SetStateToUpdate();
				}
			}, ErrorRetry.Normal);
		}
	}
	
	/// <summary>
	/// Calls callback(true) at once when opponents are cached or the last finished sub-step already
	/// is the opponent step. Otherwise it fetches them. A reply without opponents, or an error,
	/// shows a dialog whose OK calls callback(false).
	/// </summary>
	public void CheckForOpponents(System.Action<bool> callback, ErrorRetry errorRetryType)
	{
		if (DataManager.pvpInfo.opponents == null || DataManager.pvpInfo.opponents.Length == 0)
		{
			if (DataManager.pvpInfo.FinishedSubSubStep != daPVP.GauntletStepType.GAUNTLET_OPPONENT)
			{
				SequenceManager.ShowProgressIcon(true);
				DataManager.accessor.getPVPOpponents((object[] res) => {
					SequenceManager.ShowProgressIcon(false);
					bool showMsgBox = false;
					string msgHeader = string.Empty;
					string msgBody = string.Empty;
					
					DP_RESULT err_code = (DP_RESULT)((int)res[0]);
					Dictionary<string, object> result_dict = (res[1] as Dictionary<string, object>);
					
					if (err_code == DP_RESULT.SUCCESS)
					{
						if(DataManager.pvpInfo.opponents == null)
						{
							showMsgBox = true;
							msgHeader = Text.Get("GAUNTLET_ERR_OPP_HEADER");
							msgBody   = Text.Get("GAUNTLET_ERR_OPP_BODY");
						}
						else
						{
							callback(true);
						}
					}
					else
					{
						showMsgBox = true;
						if (err_code == DP_RESULT.ERR_CODE_GAUNTLET_MAINT)
						{
							if (result_dict.ContainsKey("msg"))
								msgHeader = (string)result_dict["msg"];
							
							if (result_dict.ContainsKey("text"))
								msgBody = (string)result_dict["text"];
						}
						else
						{
							msgHeader = Text.Get("GAUNTLET_ERR_OPP_HEADER");
							msgBody   = Text.Get("GAUNTLET_ERR_OPP_BODY");
						}
					}
					
					if (showMsgBox)
					{
						GameObject cObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
						cObj.transform.localPosition = new Vector3(0, 0, 10);
						PanelCommonDialog _cmnDialog = cObj.GetComponent<PanelCommonDialog>();
						
						_cmnDialog.SetCommonDialog((bool result) => {
							if (result)
							{
								_cmnDialog.Dismiss();
								
								callback(false);
							}
						}, 
						PanelCommonDialog.TitleType.CommonBase, 
						msgHeader, 
						msgBody, 
						true, false);
					}
				}, errorRetryType);
			}
			else
			{
				callback(true);
			}
		} 
		else 
		{
			callback(true);
		}
	}
	
	private PanelCrafting _panelCrafting;
	/// <summary>
	/// Builds the crafting panel once, then initializes it for the current area and town each time.
	/// The HUD is hidden while it is shown, and BlacksmithAnimWait turns the HUD back on.
	/// </summary>
	public void CreateCraftingPanel()
	{
		if (_panelCrafting == null)
		{
			GameObject crafting_obj = NGUITools.AddChild(_nullTown, Resources.Load("2D/Prefab/Crafting/Panel_Crafting") as GameObject);
			crafting_obj.name = "Panel_Crafting";
			_panelCrafting = crafting_obj.GetComponent<PanelCrafting>();
		}
		_panelCrafting.Initialize(_currentAreaID, _currentTownID);
		
		_panelCrafting.BringIn(true);
		_panelCrafting.HidePlaceName(false);
		
		_gameInfo.SetActive(false);
	}
	
	private PanelArenaLobby _panelArena;
	/// <summary>
	/// Builds the arena lobby once, initializes it for the current area and town and hides the HUD.
	/// ArenaAnimWait destroys it and turns the HUD back on.
	/// </summary>
	public void CreateArenaLobby()
	{
		if (_panelArena == null)
		{
			GameObject alObj = NGUITools.AddChild(_nullTown, Resources.Load("2D/Prefab/Arena/Panel_ArenaLobby") as GameObject);
			alObj.name = "Panel_ArenaLobby";
			_panelArena = alObj.GetComponent<PanelArenaLobby>();
		}
		_panelArena.Init(_currentAreaID, _currentTownID);
		
		_gameInfo.SetActive(false);
	}
	
	/// <summary>
	/// Leaves the map for the GauntletEntry sequence.
	/// </summary>
	static void TestGauntletEntry()
	{
		SequenceManager.ChangeSequence("GauntletEntry");
	}
	
	private PanelEarlyBird _panelEarlyBird;
	/// <summary>
	/// Opens the early-bird promotion only when no one-time deal panel exists, and hides its button
	/// while the panel is up. OnEarlyBirdClose destroys the panel and restores the button.
	/// </summary>
	void CreateEarlyBirdPromo()
	{
		if(_panelOneTimeDeal == null)
		{
			SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
			
			if(_panelEarlyBird == null)
			{
				GameObject _charaObj = (GameObject)Resources.Load("2D/Prefab/Map/Panel_EarlyBirdPromo");
				GameObject _item = NGUITools.AddChild(_nullEarlybird, _charaObj);
				_item.name = "Panel_EarlyBirdPromo";
				_panelEarlyBird = _item.GetComponent<PanelEarlyBird>();
			}
			_earlyBirdButton.SetActive(false);
			_panelEarlyBird.Initialize(gameObject);
			_panelEarlyBird.BringIn();
		}
	}
	
	private PanelVIP _panelVIP;
	
	/// <summary>
	/// With sale packs, the button's anchor is disabled so the fixed local position holds: x 450 on
	/// the world map and 310 elsewhere, with y 80. The badge shows the pack count only above one,
	/// so 3 packs show 3.
	/// </summary>
	void UpdateEarlyBirdButton()
	{
		if(DataManager.sale.packCount > 0)
		{
			_earlyBirdButton.SetActive(true);
			UIAnchor _e_anchor = _earlyBirdButton.GetComponent<UIAnchor>();
			_e_anchor.enabled = false;
			
			_saleObj.SetActive(false);
			if(DataManager.sale.packCount > 1)
			{
				_saleObj.SetActive(true);
				_saleLabel.text = DataManager.sale.packCount.ToString();
			}
			
			Vector3 _position = _earlyBirdButton.transform.localPosition;
			if(_currentMapType == MapType.World)
			{
				_position.x = 450f;
				_position.y = 80f;
			}
			else
			{
				_position.x = 310f;
				_position.y = 80f;
			}
			_earlyBirdButton.transform.localPosition = _position;
		}
		else
		{
			_earlyBirdButton.SetActive(false);
		}
	}
	/// <summary>
	/// Destroys the promotion panel and re-evaluates the button against the current pack count.
	/// </summary>
	void OnEarlyBirdClose(bool in_purchased)
	{
		if (_panelEarlyBird != null)
		{
			Destroy(_panelEarlyBird.gameObject);
		}
		UpdateEarlyBirdButton();
	}
	/// <summary>
	/// Closes the promotion, then, if VIP status data exists, fetches VIP info and opens the VIP
	/// panel on success. The progress icon is switched on after the request is issued and switched
	/// off in its callback.
	/// </summary>
	void OnEarlyBirdPurchase()
	{
		OnEarlyBirdClose(false);
		if (DataManager.gameinfo.vipStatus != null)
		{
			DataManager.accessor.GetVIPInfo((DP_RESULT res) => {
				SequenceManager.ShowProgressIcon(false);
				if (res == DP_RESULT.SUCCESS)
				{
					if (_panelVIP == null)
					{
						GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/VIP/Panel_VIP") as GameObject);
						_panelVIP = obj.GetComponent<PanelVIP>();
						_panelVIP.Initialize(gameObject);
						obj.transform.localPosition = new Vector3(0, 0, -13);
					}
					_panelVIP.BringIn();
				}
			});
			SequenceManager.ShowProgressIcon(true);
		}
	}
	/// <summary>
	/// Closing the VIP panel is handled the same way as closing the promotion.
	/// </summary>
	void OnVIPClose()
	{
		OnEarlyBirdClose(true);
	}
	
	/// <summary>
	/// Fades back out of helper selection. It clears the selection on the area or town panel, drops
	/// the selected quest, restores the HUD and menu, and rebuilds the same map type.
	/// </summary>
	void CloseHelperSelect()
	{
		if (_panelHelperSelect != null)
		{
			_panelHelperSelect.DismissPartyCheck();
		}
		_state = MapSeqState.FadeWait;
		SequenceManager.StartTransition(TransitionType.Fade, (System.Action)(() => 
		{
			SequenceManager.FinishTransition();
			if (_currentMapType == MapType.Area)
			{
				_panelAreaMap.ClearSelectedState();
			}
			else
			{
				_panelTown.ClearSelectedState();
			}
			_selectedQuest = null;
			_mainMenu.StandBy();
			_gameInfo.SetActive(true);
			CreateMap(_currentMapType);
		}));
	}
	
	/// <summary>
	/// Exit entry point used by the button and the gauntlet flows. It plays the confirm sound,
	/// releases the arena party manager when leaving the arena, then runs Exit.
	/// </summary>
	public void OnTapExit()
	{
		SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
		
		if(DataManager.arenaInfo != null && _state == MapSeqState.SelectArena)
		{
			DebugUtils.LogError("Exiting Arena");
			DataManager.arenaInfo.DestroyPartyManager();
		}
		
		Exit();
	}

	/// <summary>
	/// Leaves the current map one level up. The gauntlet returns to its area map and the area
	/// returns to the world map, both through fades that rebuild in their callbacks. Town,
	/// blacksmith and arena set the type to Area and hand off to their *AnimWait states, which
	/// rebuild once the leaving panel has finished. A town without an area fades to the world map
	/// instead.
	/// </summary>
	void Exit()
	{
		switch (_currentMapType)
		{
			case MapType.GauntletArea:
				_state = MapSeqState.FadeWait;
				SequenceManager.StartTransition(TransitionType.Fade, (System.Action)(() => 
				{
					SequenceManager.FinishTransition();
					_panelAreaMap.DestroyMapItems();
					_currentTownID = -1;
					_mainMenu.StandBy();
					_currentMapType = MapType.Area;
					CreateMap(MapType.Area);
				}));
				break;
				
			case MapType.Area:
				_state = MapSeqState.FadeWait;
				SequenceManager.StartTransition(TransitionType.FadeWait, (System.Action)(() => 
				{
					_panelAreaMap.DestroyMapItems();
					_currentAreaID = -1;
					_currentTownID = -1;
					_mainMenu.StandBy();
					_currentMapType = MapType.World;
					CreateMap(MapType.Area);
				}));
				break;
				
			case MapType.Town: 
				_currentTownID = -1;
				_btnExit.gameObject.SetActive(false);
				if (_currentAreaID < 0)
				{
					//地図へ
					_state = MapSeqState.FadeWait;
					SequenceManager.StartTransition(TransitionType.Fade, (System.Action)(() => 
					{
						SequenceManager.FinishTransition();
						
						if (_panelTown != null)
						{
							_panelTown.Dismiss(false);
						}
						
						_mainMenu.StandBy();
						_currentMapType = MapType.World;
						CreateMap(MapType.Area);
					}));
				}
				else
				{
					//地域に戻る
					_panelAreaMap.ClearSelectedState();
					if (_panelTown != null)
					{
						_panelTown.Dismiss(true);
					}
					if(_areaCompState != null)
						_areaCompState.gameObject.SetActive(false);
					_state = MapSeqState.TownAnimWait;
					_currentMapType = MapType.Area;
				}
				break;
			case MapType.Blacksmith:
				_currentTownID = -1;
				_btnExit.gameObject.SetActive(false);
				_panelAreaMap.ClearSelectedState();
				if (_panelCrafting != null)
				{
					_panelCrafting.Dismiss(true);
				}
				if(_areaCompState != null)
					_areaCompState.gameObject.SetActive(false);
				
				_state = MapSeqState.BlacksmithAnimWait;
				_currentMapType = MapType.Area;
				
				break;
			
			case MapType.Arena:
				_currentTownID = -1;
				_btnExit.gameObject.SetActive(false);
				_panelAreaMap.ClearSelectedState();
				if(_areaCompState != null)
					_areaCompState.gameObject.SetActive(false);
				_state = MapSeqState.ArenaAnimWait;
				_currentMapType = MapType.Area;
				break;
		}

		// In the tutorial, leaving also hides the tutorial GUI and greys the button. If the end
		// message is due, a login call runs first and then starts the notification chain at
		// LoginBonus.
		if (SequenceManager.IsTutorial())
		{
			//非表示にするのみ
			_mapTutorial.OnTapGUI();
			
			_btnExit.isEnabled = false;
			_btnExit.UpdateColor(false, true);
			
			if (TutorialManager._showTutorialEndMsg == true)
			{
				SequenceManager.ShowProgressIcon(true);
				DataManager.accessor.startLogin((DP_RESULT res) => {
					SequenceManager.ShowProgressIcon(false);
					
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null) {
						return;
					}					
					TutorialManager.NextTutorialSequence(false);
					_notifyMode = NotifyMode.LoginBonus;
					CheckNotification();
				}, true, true);
			}
		}
	}
	
	/// <summary>
	/// If the raid is closed, a dialog removes the raid icon. If it is open, the area map enters
	/// the raid town directly, while another town or the blacksmith stores the raid town ID and
	/// dismisses its panel. The matching *AnimWait state then calls back here once the map type is
	/// Area.
	/// </summary>
	void SelectRaidBoss()
	{
		if (!DataManager.gameinfo.raid.isOpen)
		{
			CreateCommonDialog();
			_commonDialog.SetCommonDialog((bool result) => {
				
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}				
				DismissCommonDialog(SeDef.SE_TOUCH);
				
				if (_raidBossIcon != null)
				{
					_raidBossIcon.ShowButton(false);
					NGUITools.Destroy(_raidBossIcon.gameObject);
					_raidBossIcon = null;
				}
			}, 
			PanelCommonDialog.TitleType.None, 
			string.Empty,
			Text.Get("PanelTown_717"),
			true, false);
			_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
			return;
		}
		
		switch (_currentMapType)
		{
			case MapType.Area:
				_currentTownID = _raidBossTownID;
				if (_raidBossIcon != null)
				{
					_raidBossIcon.SetButtonActive(false);
				}
				_btnExit.gameObject.SetActive(false);
				_currentMapType = MapType.Town;
				CreateMap(MapType.Area);
				break;
			case MapType.Town:
				if (_currentTownID != _raidBossTownID)
				{
					_panelAreaMap.ClearSelectedState();
					_currentTownID = _raidBossTownID;
					_panelTown.Dismiss(true);
					_state = MapSeqState.TownAnimWait;
				}
				break;
			case MapType.Blacksmith:
				_panelAreaMap.ClearSelectedState();
				_currentTownID = _raidBossTownID;
				_panelCrafting.Dismiss(true);
				_state = MapSeqState.BlacksmithAnimWait;
				break;
		}
		
		if(_areaCompState != null)
			_areaCompState.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Fragment items need their icon from the Bundle/Card_Icon bundle, so the load is requested
	/// and LoadTreasureFragmentIcon fills it in when it is ready. Update then waits in TreasureOpen
	/// for the animation to end.
	/// </summary>
	void OpenTreasureBox(ItemDetail item)
	{
		if (_treasureBox == null)
		{
			GameObject treasureObj = NGUITools.AddChild(_nullItemGetEffect, Resources.Load("2D/Prefab/Common/Panel_TreasureBox") as GameObject);
			treasureObj.name = "Panel_TreasureBox";
			_treasureBox = treasureObj.GetComponent<ItemTreasureBox>();
		}
		
		_treasureBox.Initialize(item, true, false);
		
		if (item.isFragment)
		{
			string texname, bundlename;
			ItemTreasureBox.GetIconName(item, out texname, out bundlename);
			AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", texname);
			StartCoroutine("LoadTreasureFragmentIcon", texname);
		}
		
		_treasureBox.StartAnimation();
		_state = MapSeqState.TreasureOpen;
		_touchBlock.enabled = true;
		_mainMenu.StandBy();
	}
	
	/// <summary>
	/// Polls the bundle manager once per frame until the texture exists. There is no time limit on
	/// the wait.
	/// </summary>
	private IEnumerator LoadTreasureFragmentIcon(string texName)
	{
		Texture2D icon = null;
		while(icon == null)
		{
			icon = (AssetBundleManager.Get().GetObject(typeof(Texture2D), texName) as Texture2D);
			yield return null;
		}
		
		_treasureBox.SetFragmentTexture(icon);
		yield return null;
	}
	
	/// <summary>
	/// Reuses the effect panel, shifted to y -45, and picks one text on the area map and another
	/// elsewhere. It then moves Update to ItemGetEffect.
	/// </summary>
	void CreateItemGetEffect(ItemDetail item)
	{
		if (_panelGetItem == null)
		{
			GameObject effObj = NGUITools.AddChild(_nullItemGetEffect, Resources.Load("2D/Prefab/Map/Panel_ObtainedItem") as GameObject);
			Vector3 _itemVector = effObj.transform.localPosition;
			_itemVector.y = -45f;
			effObj.transform.localPosition = _itemVector; //-45するのは中央に表示するように
			effObj.name = "Panel_GetItem";
			_panelGetItem = effObj.GetComponent<PanelGetItem>();
		}
		
		string text = string.Empty;
		if (_currentMapType == MapType.Area)
		{
			text = Text.Get("SeqMap_760");
		}
		else
		{
			text = Text.Get("SeqMap_761");
		}
		
		_panelGetItem.InitEffect(item, text);
		
		_panelGetItem.SetEffect();
		_state = MapSeqState.ItemGetEffect;
	}

	/// <summary>
	/// Closes the dialog with the cancel sound. Unless a recovery already succeeded, it clears the
	/// pending selection on whichever panel the state names and re-enables the tutorial's current
	/// collider.
	/// </summary>
	void RecoverAPCancel()
	{
		DismissCommonDialog(SeDef.SE_CANCEL);
		if (!_shopPurchased)
		{
			if (_state == MapSeqState.AreaMap)
			{
				_panelAreaMap.ClearSelectedState();
			}
			else if(_state == MapSeqState.SelectQuest)
			{
				_panelTown.ClearSelectedState();
			}
		
			if (SequenceManager.IsTutorial())
			{
				_mapTutorial.EnableCurrentCollider(true);
			}
		}
	}
	
	/// <summary>
	/// Runs the pending quest once stamina has been restored, on the area or town panel according
	/// to the state.
	/// </summary>
	void UseAP()
	{
		DismissCommonDialog();
		if (_state == MapSeqState.AreaMap)
		{
			_panelAreaMap.ExecTarget();
		}
		else if (_state == MapSeqState.SelectQuest)
		{
			_panelTown.ExecQuest();
		}
	}
	
	/// <summary>
	/// Closes the dialog and runs the pending raid once souls have been restored.
	/// </summary>
	void UseSoul()
	{
		DismissCommonDialog();
		_panelTown.ExecRaid();
	}
	
	/// <summary>
	/// Brings the raid window back without closing any dialog.
	/// </summary>
	void UseSoulCancel()
	{
		_panelTown.BringBackRaidWindow();
	}

	/// <summary>
	/// Closes the dialog and, unless a recovery already succeeded, clears the town's selection.
	/// </summary>
	void RecoverSoulCancel()
	{
		DismissCommonDialog();
		if (!_shopPurchased)
		{
			_panelTown.ClearSelectedState();
		}
	}

	/// <summary>
	/// Localized name of the recovery option last offered, and empty for the shop path. CheckAP's
	/// callback compares it with the STAMINA_02 text to tell which option was shown, and the error
	/// texts include it.
	/// </summary>
	string _usedRecoverItem = string.Empty;
	enum CoinShopMode
	{
		MODE_STAMINA = 0,
		MODE_SOUL,
		MODE_CARD_EXPAND,
		MAX,
	}
	/// <summary>
	/// Creates the shared dialog only when none exists. If one exists it is reused as it is, and
	/// the debug assert reports this.
	/// </summary>
	void CreateCommonDialog()
	{
		DebugUtils.Assert(_commonDialog == null, "CommonDialog is Showing");
		if (_commonDialog == null)
		{
			GameObject commonObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			commonObj.name = "Panel_Common";
			_commonDialog = commonObj.GetComponent<PanelCommonDialog>();
		}
	}
	void DismissCommonDialog()
	{
		DismissCommonDialog(string.Empty);
	}
	/// <summary>
	/// Plays the given sound effect unless the name is empty, then dismisses and forgets the shared
	/// dialog so the next CreateCommonDialog builds a new one and CheckNotification can resume.
	/// </summary>
	void DismissCommonDialog(string seName)
	{ 
		if (seName.Length > 0)
		{
			SoundManager.GetSePlayer().PlaySE(seName);
		}
		if (_commonDialog != null)
		{
			_commonDialog.Dismiss();
			_commonDialog = null;
		}
	}

	/// <summary>
	/// Changes both covers only when the first one differs from the request.
	/// </summary>
	void SetSideCover(bool set)
	{
		if (_sideCover[0].activeSelf != set)
		{
			_sideCover[0].SetActive(set);
			_sideCover[1].SetActive(set);
		}
	}

	enum TownExecMode
	{
		Quest = 0,
		Raid,
	}
	
	/// <summary>
	/// Steps of the notification chain. The values are explicit because NextNotifyMode advances
	/// with ++, so each check is followed by its *Show value and then by the next check, and
	/// inserting a value shifts every successor. CheckEntry and TutorialMsg share 0.
	/// </summary>
	public enum NotifyMode : int
	{
		CheckEntry = 0,
		TutorialMsg = 0,
		TutorialMsgShow = 1,
		FacebookLoginMsg = 2,
		FacebookLoginShow = 3,
		FacebookLoginWait = 4,
		FacebookBindWait = 5,
		FacebookBindMessage = 6,
		PurchaseCheck = 7,
		PurchaseCheckShow = 8,
		PurchaseCheckShow2 = 9,
		ApplicationUpdate = 10,
		ApplicationUpdateShow = 11,
		MasterDataUpdate = 12,
		MasterDataUpdateShow = 13,
		APRecover = 14,
		APRecoverShow = 15,
		LoginNews = 16,
		LoginNewsShow = 17,
		LoginBonus = 18,
		LoginBonusShow = 19,
		OneTimeDeal = 20,
		OneTimeDealShow = 21,
		HelpBonus = 22,
		HelpBonusShow = 23,
		MainStoryCapCheck = 24,
		MainStoryCapCheckShow = 25,
		NewMissionInfo = 26,
		NewMissionInfoShow = 27,
		CampaignClearPresent = 28,
		CampaignClearPresentShow = 29,
		NewCampaignInfo = 30,
		NewCampaignInfoLoop = 31,
		NewCampaginInfoShow = 32,
		FirstCampaginInfo = 33,
		FirstCampaginInfoShow = 34,
		ReviewRequestInfo = 35,
		ReviewRequestInfoShow = 36,
		CheckFileDownload = 37,
		CheckFileDownloadShow = 38,
		None = 39,
	}
	
	private SeqMap.NotifyMode _notifyMode;
	
	/// <summary>
	/// A tap anywhere except on a collider tagged MapButton puts an open main menu back into
	/// standby. Taps are ignored while touch is blocked or during the tutorial.
	/// </summary>
	void SeqMap_OnFingerDown(int fingerIndex, Vector2 fingerPos)
	{
		if (!_mainMenu.IsMenuIn() || _touchBlock.enabled == true)
			return;
		if (SequenceManager.IsTutorial())
			return;
		
		Ray ray = _camera.ScreenPointToRay(fingerPos);
    	RaycastHit hit = new RaycastHit();
    	if (Physics.Raycast(ray, out hit))
    	{
		    if (hit.collider != null && hit.collider.tag == "MapButton")
		    {
		    	return;
		    }
		}
		
		_mainMenu.StandBy();
	}
	
	/// <summary>
	/// Resets the statics that otherwise persist across loads of the map scene, together with
	/// related statics on the quick info, area map and town panels.
	/// </summary>
	public static void ClearMapStaticValues()
	{
		_currentMapType = MapType.World;
		_currentAreaID = -1;
		_currentTownID = -1;
		_showNextMainInfo = false;
		_showNextChainInfo = false;
		_showNextCoverInfo = false;
		_showNextSideInfo = false;
		_checkReloginAfter = false;
		PanelQuickInfo.onShow = false;
		PanelAreaMap._setRouteOpenEffect = false;
		PanelTown.ClearStaticValues();
	}
	
	/// <summary>
	/// Rebuilds the town's quest list before bringing it in.
	/// </summary>
	public void BringQuestListIn()
	{
		_panelTown.ResetQuestList();
		_panelTown.BringInList();
	}
	
	public void BringMainMenuIn()
	{
		_mainMenu.BringIn();
	}
	
	public MapSeqState GetMapSeqState()
	{
		return _state;
	}

	public PanelHome.HomeState GetWorldMapState()
	{
		if (_panelWorldMap == null)
			return PanelHome.HomeState.Max;
		else
			return _panelWorldMap.GetCurrentState();
	}
	
	/// <summary>
	/// Reports PlayingEffects while the area map is loading textures, so callers wait for the load
	/// as they would for an effect.
	/// </summary>
	public PanelAreaMap.AreaMapState GetAreaMapState()
	{
		if (_panelAreaMap == null)
			return PanelAreaMap.AreaMapState.Max;
		else
		{
			PanelAreaMap.AreaMapState state = _panelAreaMap.GetCurrentState();
			if (_panelAreaMap.IsLoadingTexture())
				state = PanelAreaMap.AreaMapState.PlayingEffects;
			return state;
		}
	}
	
	/// <summary>
	/// Reports PlayingEffects while the town background is loading, in the same way as
	/// GetAreaMapState.
	/// </summary>
	public PanelTown.LandmarkState GetTownState()
	{
		if (_panelTown == null)
			return PanelTown.LandmarkState.Max;
		else
		{
			PanelTown.LandmarkState state = _panelTown.GetCurrentState();
			if (_panelTown.IsLoadingBG())
				state = PanelTown.LandmarkState.PlayingEffects;
			return state;
		}
	}
	
	public GameObject GetCurrentTargetIcon()
	{
		if (_panelAreaMap != null)
			return _panelAreaMap.GetActiveTargetIcon();
		else
			return null;
	}
	
	public GameObject GetLandmarkIcon(int placeID)
	{
		if (_panelAreaMap != null)
		{
			LandmarkIcon obj = _panelAreaMap.GetLandmarkIcon(placeID);
			if (obj != null)
				return obj.gameObject;
		}
		return null;
	}
	
	public GameObject GetMainQuestItem()
	{
		if (_panelTown != null)
			return _panelTown.GetMainQuestItem();
		else
			return null;
	}
	
	public GameObject GetBarButton()
	{
		if (_panelTown != null)
			return _panelTown.GetBarButton();
		else
			return null;
	}
	
	public GameObject GetExitButton()
	{
		return _btnExit.gameObject;
	}
	
	public Vector3 GetMenuBtnPos(PanelMainMenu.MainMenuType type)
	{
		return _mainMenu.GetMenuPos(type);
	}
	
	public GameObject GetMenuBtnObj(PanelMainMenu.MainMenuType type)
	{
		return _mainMenu.GetMenuBtnObj(type);
	}
	
	public GameObject GetPresentIcon()
	{
		if (_panelWorldMap != null)
			return _panelWorldMap.GetPresentIcon();
		else
			return null;
	}

	private PanelDisplayProfile _panelProfile;
	/// <summary>
	/// Builds the profile panel once, then loads and shows the requested profile ID.
	/// </summary>
	private void DisplayUserProfile(string id)
	{
		if (_panelProfile == null)
		{
			GameObject profileObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Friend/Panel_DisplayProfile") as GameObject);
			_panelProfile = profileObj.GetComponent<PanelDisplayProfile>();
		}
		
		_panelProfile.Initialize(id);
		_panelProfile.BringIn();
	}

	private PanelEndTutorialLogin _panelEndTutorialLogin;
	/// <summary>
	/// Builds the end-of-tutorial panel once. Where the title and body labels were set to localize,
	/// it switches that off and writes the text directly. It then sets the mode to TutorialMsgShow
	/// and reports achievement progress of 100.
	/// </summary>
	private void showTutorialEndMsg()
	{
		if (_panelEndTutorialLogin == null)
		{
			GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Tutorial/Panel_EndTutorialLogin") as GameObject);
			_panelEndTutorialLogin = obj.GetComponent<PanelEndTutorialLogin>();
			_panelEndTutorialLogin.Initialize(gameObject);
			
			if(_panelEndTutorialLogin._titleLabel.Localize == true)
			{
				_panelEndTutorialLogin._titleLabel.Localize = false;
				_panelEndTutorialLogin._titleLabel.text = Text.Get("Facebook_Login_Title");
			}
			
			if(_panelEndTutorialLogin._descLabel.Localize == true)
			{
				string descText = Text.Get("SeqMapNotify_762");
				descText = descText + Text.Get("SeqMapNotify_763");
				
				_panelEndTutorialLogin._descLabel.Localize = false;
				_panelEndTutorialLogin._descLabel.text = descText;
			}
			
			_panelEndTutorialLogin.SetDelete(true);
		}
		_notifyMode = NotifyMode.TutorialMsgShow;
		AchievementManager.UpdateAchievementProgress(AchievementManager.AchievementTag.achievement_1, 100);
	}
	
	/// <summary>
	/// Skipped in the tutorial, while a deal panel is already open, or when there are no
	/// conditions. The first triggered condition asks the server for a deal and advances to
	/// OneTimeDealShow at once. The reply either opens the deal panel, only in the Map scene and
	/// with no early-bird panel, or advances to HelpBonus. With no triggered condition the chain
	/// jumps to HelpBonus.
	/// </summary>
	private void CheckLimitedDealConditions()
	{
		if (SequenceManager.IsTutorial() ||
			_panelOneTimeDeal != null ||
			DataManager.limitedDealConditions == null ||
			DataManager.limitedDealConditions.Length == 0)
		{
			return;
		}
		
		foreach(LimitedDealCondition info in DataManager.limitedDealConditions)
		{
			if (info.IsTriggered())
			{
				DataManager.accessor.checkLimitedDeal((shopStoneInfo packageInfo, bool isDiscount, string image) => {
					
					string plname = Application.loadedLevelName;
					if (plname != "Map") {return;}
					
					if (this != null && _panelEarlyBird == null) //NOTE:アーリーバードがないときのみ
					{
						if (packageInfo != null)
						{
							if(_panelOneTimeDeal == null)
							{
								GameObject _obj = (GameObject)Resources.Load("2D/Prefab/Map/Panel_OneTimeDeal");
								GameObject _item = NGUITools.AddChild(_nullEarlybird, _obj);
								_panelOneTimeDeal = _item.GetComponent<PanelOneTimeDeal>();
							}
							_panelOneTimeDeal.InitDeal(packageInfo, isDiscount, image); 
							_panelOneTimeDeal.BringIn();
							_panelOneTimeDeal._owner = gameObject;
						}
						else
						{
							_notifyMode = NextNotifyMode();
						}
					}
					else
					{
						_notifyMode = NextNotifyMode();
					}
				}, info.key);
				
				_notifyMode = NextNotifyMode();
				return;
			}
		}
		
		_notifyMode = NotifyMode.HelpBonus;
	}
	
	/// <summary>
	/// Given as the callback name on the already-bound account panel. Accepting returns to the
	/// title. Declining logs out, advances the chain and restores the SID saved under Old_SID.
	/// </summary>
	void ReloginWithFacebookID(bool accept)
	{
		if (accept)
		{
			SequenceManager.ChangeSequence("TitleTop");
		}
		else
		{
			FacebookClass.Logout();
			_notifyMode = NextNotifyMode();
			PlayerPrefs.SetString("SID", PlayerPrefs.GetString("Old_SID"));
		}
	}
	
	private PanelFacebook _panelFacebook;
	/// <summary>
	/// Destroys the login and tutorial-end panels. Accepting starts the login and waits in
	/// FacebookLoginWait. Declining offers the referral input when the referral program is enabled
	/// and not expired, and otherwise continues at PurchaseCheck.
	/// </summary>
	public void CloseFacebookMessage(bool accept)
	{
		if (_panelFacebook != null)
		{
			GameObject.Destroy(_panelFacebook.gameObject);
			_panelFacebook = null;
		}
		
		if(_panelEndTutorialLogin != null)
		{
			GameObject.Destroy(_panelEndTutorialLogin.gameObject);
			_panelEndTutorialLogin = null;
		}
		
		if (accept)
		{
			FacebookClass.Login();
			_notifyMode = NotifyMode.FacebookLoginWait;
			PlayerPrefs.SetInt("AcceptFacebook", 1);
		}
		else
		{
			PlayerPrefs.SetInt("AcceptFacebook", 0);
			
			if (ReferralSystemMgr.instance.referralIsExpired == false && ReferralSystemMgr.instance.Enabled)
			{
				ShowReferralInput(false);
			}
			else
			{
				_notifyMode = NotifyMode.PurchaseCheck;
			}
		}
	}
	
	/// <summary>
	/// A player already logged in skips ahead to PurchaseCheck. Otherwise the panel opens and the
	/// mode moves from FacebookLoginMsg to FacebookLoginShow.
	/// </summary>
	void showFBLoginMsg()
	{
		if (!FacebookClass.IsLoggedIn())
		{
			if (_panelFacebook == null)
			{
				GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Facebook") as GameObject);
				_panelFacebook = obj.GetComponent<PanelFacebook>();
				_panelFacebook.SetDelete(true);
			}
			_panelFacebook.Initialize(gameObject);
			_panelFacebook._titleLabel.text = Text.Get("Facebook_Login_Title");
			_panelFacebook._descLabel.text = Text.Get("Facebook_Bind_Prompt");
			_notifyMode = NextNotifyMode();
		}
		else
		{
			_notifyMode = NotifyMode.PurchaseCheck;
		}
	}
	
	/// <summary>
	/// Polled in FacebookLoginWait until the login is no longer processing. Rejected continues at
	/// PurchaseCheck. Logged in advances to FacebookBindWait and binds the account. The reply
	/// advances to FacebookBindMessage and either offers to switch to the already-bound account or
	/// shows the result, whose OK moves on to the referral input or to PurchaseCheck.
	/// </summary>
	void handleFBLogin()
	{
		if (FacebookClass.getLoginStatus() != FacebookClass.FBLoginResult.Processing)
		{
			if (FacebookClass.getLoginStatus() == FacebookClass.FBLoginResult.Rejected)
			{
				_notifyMode = NotifyMode.PurchaseCheck;
				PlayerPrefs.SetInt("AcceptFacebook", 0);
			}
			else if (FacebookClass.IsLoggedIn())
			{
				_notifyMode = NextNotifyMode();
				PlayerPrefs.SetInt("AcceptFacebook", 1);
				
				DataManager.accessor.bindAccountToFacebook((DP_RESULT res) => {
					
					_notifyMode = NextNotifyMode();
					
					if (res == DP_RESULT.ERR_FBID_ALREADY_BINDED)
					{
						if (_panelFacebook == null)
						{
							GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Facebook") as GameObject);
							_panelFacebook = obj.GetComponent<PanelFacebook>();
						}
						_panelFacebook.Initialize(gameObject);
						_panelFacebook._funcToCall = "ReloginWithFacebookID";
						_panelFacebook._titleLabel.text = Text.Get("Facebook_Login_Title");
						_panelFacebook._descLabel.text = Text.Get("Facebook_Bind_Prompt");
						_panelFacebook.SetDelete(true); //アカウント切り替えパネルを切り替えた場合は削除させます
					}
					else
					{
						CreateCommonDialog();
						_commonDialog.SetCommonDialog((bool sel) => 
						{
							
							DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
							if(this == null) {
								return;
							}
							_commonDialog.Dismiss();
							_commonDialog = null;
							SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
							
							if (ReferralSystemMgr.instance.referralIsExpired == false && ReferralSystemMgr.instance.Enabled)
							{
								ShowReferralInput(false);
							}
							else
							{
								_notifyMode = NextNotifyMode();
							}
							
						}, 
						PanelCommonDialog.TitleType.CommonBase,
						Text.Get("Facebook_Login_Title"),
						(res == DP_RESULT.OK) ? Text.Get("Facebook_Login_Successful") : (WebClient.isServerError(res) ? AppInit.serverErrorMsg : Text.Get("SeqTitle_1136")),
						true, false);
						_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
					}

				}, false);
			}
		}
	}
	
	/// <summary>
	/// Opens only when no login panel is open. The static finishedReferralProgram event is
	/// subscribed here, and HandlefinishedReferralProgram unsubscribes itself after one call, so
	/// each opening gets one handler.
	/// </summary>
	private void ShowReferralInput(bool p_fbHandle)
	{
		if (_panelFacebook == null)
		{
			GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Friend/Panel_Refer_Friend") as GameObject);
			obj.SetActive(true);
			PannelReferAFriend referAFrienUI = obj.GetComponent<PannelReferAFriend>();
			referAFrienUI.FbHandled = p_fbHandle;
			referAFrienUI.PushReferAFriendInput();
			PannelReferAFriend.finishedReferralProgram += HandlefinishedReferralProgram;
		}
	}

	/// <summary>
	/// A handled referral advances the chain. Otherwise the chain continues at PurchaseCheck.
	/// </summary>
	private void HandlefinishedReferralProgram(bool p_ishandled)
	{
		if (p_ishandled == true)
		{
			_notifyMode = NextNotifyMode();
		}
		else	
		{
			_notifyMode = NotifyMode.PurchaseCheck;
		}
		
		PannelReferAFriend.finishedReferralProgram -= HandlefinishedReferralProgram;
	}
	
	/// <summary>
	/// Commits pending store transactions and shows a dialog with no buttons. The mode moves to
	/// PurchaseCheckShow, where CheckNotification calls waitPurchaseCheck every frame while the
	/// dialog stays up.
	/// </summary>
	void showPurchaseCheck()
	{
		PurchaseDelegate.ExecTransactionCommit();
		SequenceManager.ShowProgressIcon (true);
		CreateCommonDialog();
		_commonDialog.SetCommonDialog((bool sel) => 
		{ // Dummy function, no use
		}, 
		PanelCommonDialog.TitleType.None,
		string.Empty,
		Text.Get("SeqMapNotify_766") + Text.Get("SeqMapNotify_767"),
		false, false);
		_notifyMode = NextNotifyMode();
	}
	
	/// <summary>
	/// Three outcomes replace the wait dialog with an OK dialog and advance to PurchaseCheckShow2:
	/// a store error, whose text carries three error numbers, no commits left, or a transaction
	/// still verifying. Until one of these applies it keeps waiting. OK then advances to
	/// ApplicationUpdate.
	/// </summary>
	void waitPurchaseCheck()
	{
		SequenceManager.ShowProgressIcon(false);
		if (PurchasePlugin.isIAPError())
		{
			string msg = PurchasePlugin.getIAPErrorMessage();
			int err = PurchasePlugin.getIAPErrorCode();
			int errCodeResponse = PurchasePlugin.getIAPErrorCodeResponse();
			int errTotalErrorGroup = PurchasePlugin.getIAPErrorTotal();
			PurchasePlugin.clearIAPError();
			
			_notifyMode = NextNotifyMode();
			_commonDialog.Dismiss();
			_commonDialog = null;
			CreateCommonDialog();
			_commonDialog.SetCommonDialog((bool sel) => 
			{
				
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}
				_commonDialog.Dismiss();
				_commonDialog = null;
				_notifyMode = NextNotifyMode();
				SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
				
			}, 
			PanelCommonDialog.TitleType.None,
			string.Empty,
			Text.Get("SeqMapNotify_v2_514") +	err + "-" + errCodeResponse + "-" + errTotalErrorGroup,
			true, false);
			_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		}
		else if(PurchaseDelegate.GetCommitingNum () <= 0)
		{
			_notifyMode = NextNotifyMode();
			_commonDialog.Dismiss();
			_commonDialog = null;
			CreateCommonDialog();
			_commonDialog.SetCommonDialog((bool sel) => 
			{
				
				DebugUtils.Assert(this != null, Text.Get("EventViewer_v2_30"));
				if(this == null) {
					return;
				}
				_commonDialog.Dismiss();
				_commonDialog = null;
				_notifyMode = NextNotifyMode();
				SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
				
			}, 
			PanelCommonDialog.TitleType.None,
			string.Empty,
			Text.Get("SeqMapNotify_768"),
			true, false);
			_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		}
		else if(PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.TRANSACTION_VERIFYING)
		{
			// Timeouted transaction
			_notifyMode = NextNotifyMode();
			_commonDialog.Dismiss();
			_commonDialog = null;
			CreateCommonDialog();
			_commonDialog.SetCommonDialog((bool sel) => 
			{
				
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}
				_commonDialog.Dismiss();
				_commonDialog = null;
				_notifyMode = NextNotifyMode();
				SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
				
			}, 
			PanelCommonDialog.TitleType.None,
			string.Empty,
			Text.Get("SeqMapNotify_769"),
			true, false);
			_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		}
	}

	
	
	/// <summary>
	/// Advances the chain one step from outside this class. The switch has no case for the *Show
	/// values, so a step waiting on such a value moves on only through a dialog callback or a call
	/// like this one.
	/// </summary>
	public void GoToNextNotification()
	{
		_notifyMode = NextNotifyMode();
	}
	
	/// <summary>
	/// Uses the server's message when one was sent. The OK callback opens the store page but
	/// neither dismisses the dialog nor advances the chain, so the map stays behind it.
	/// </summary>
	void showNeedAppUpdate()
	{
		CreateCommonDialog();
		string msg = Text.Get("SeqMapNotify_770") + string.Empty +
					 Text.Get("SeqMapNotify_771");
		if(AppInit.serverErrorMsg != string.Empty)
		{
			msg = AppInit.serverErrorMsg;
		}
		_commonDialog.SetCommonDialog((bool sel) => 
		{
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
			
		}, 
		PanelCommonDialog.TitleType.Texture,
		"com_gui_Caption_Caution",
		msg,
		true, false);
		_commonDialog.SetOKButtonTxt(Text.Get("SeqMapNotify_772"));
		_notifyMode = NextNotifyMode();
	}
	
	/// <summary>
	/// The cancelEnable argument is overwritten with false, so the dialog has only OK. OK clears
	/// the map position and returns to the title.
	/// </summary>
	void showUpdateMasterData(bool cancelEnable)
	{
		CreateCommonDialog();
		string msg = Text.Get("SeqMapNotify_773") + 
						Text.Get("SeqMapNotify_774") +
						Text.Get("SeqMapNotify_775");
		
		cancelEnable = false;
		
		_commonDialog.SetCommonDialog((bool sel) => 
		{
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			_commonDialog.Dismiss();
			_commonDialog = null;
			if (sel)
			{
				SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
				
				//タイトルに戻る
				_currentAreaID = -1;
				_currentTownID = -1;
				_currentMapType = MapType.World;
				SequenceManager.ChangeSequence("TitleTop");
			}
			else
			{
				_notifyMode = NextNotifyMode();
			}
			
		}, 
		PanelCommonDialog.TitleType.Texture,
		"com_gui_Caption_Caution",
		msg,
		true, cancelEnable);
		_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		
		_notifyMode = NextNotifyMode();
	}

	/// <summary>
	/// Shows the stamina recovered during the last battle. OK zeroes the amount so it shows once.
	/// Trace: mode 14 becomes 15 here and 16, LoginNews, in the callback.
	/// </summary>
	void showRecoverAPSkill()
	{
		CreateCommonDialog();
		_commonDialog.SetCommonDialog((bool sel) =>
		{
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
			
			_commonDialog.Dismiss();
			_commonDialog = null;
			DataManager.battle.earning.recoverAP = 0;
			_notifyMode = NextNotifyMode();
		},
		PanelCommonDialog.TitleType.None,
		string.Empty,
		Text.Get("SeqMapNotify_778") + DataManager.battle.earning.recoverAP +
		Text.Get("SeqMapNotify_779"),
		true, false);
		_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		
		_notifyMode = NextNotifyMode();
	}

	private PanelWebDialog _webDialog;
	/// <summary>
	/// Opens the news web view, dismissing any earlier one, and marks the news as shown. Closing it
	/// shows a profile requested earlier, initializes the chat wrapper with the player's open ID
	/// and an MD5 of that ID joined to the session uid, and advances from LoginNewsShow to
	/// LoginBonus.
	/// </summary>
	void showLoginNews()
	{
		GameObject web = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("2D/Prefab/Common/Panel_Web"));
		web.name = "Panel_Web";
		
		// Kill any existing web panels.
		if (_webDialog != null)
		{
			_webDialog.Dismiss();
		}
		
		_webDialog = web.GetComponent<PanelWebDialog>();
		_webDialog.SetWebViewDialog((bool sel) => {
			
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			_webDialog.Dismiss();
			_webDialog = null;
			
			// Display the profile that was requested before the login process finished.
			if (FelloplayWrapper.IsProfilePending())
			{
				DisplayUserProfile(FelloplayWrapper._requestedFriendID);
				FelloplayWrapper._requestedFriendID = null;
			}
			
			string app_uid = DataManager.user.player.open_id;
			string app_token = DataManager.accessor.provider.Md5Sum(app_uid + DataManager.session.uid);
			XMPPWrapper.inst.Initialize(app_uid, app_token, _panelWorldMap._messageHandler);
			_notifyMode = NextNotifyMode();
		}, 
		Text.Get("SeqMapNotify_780"),  
		DataManager.accessor.getWebURL("web/info"));
		
		DataManager.session.setNewsShown();
		_notifyMode = NextNotifyMode();
	}
	
	/// <summary>
	/// Outside the tutorial and when a login check is due, it asks the server and advances to
	/// LoginBonusShow at once. The reply, in the Map scene only, refreshes the early-bird button,
	/// skips ahead when there is no login bonus and no available bonus, or shows the daily login
	/// panel and sets _bAfterLoginBonus. Otherwise the chain jumps to OneTimeDeal.
	/// </summary>
	void showLoginBonus()
	{
		if (!SequenceManager.IsTutorial() && DataManager.dailylogin.ReadyForLoginCheck())
		{
            DataManager.accessor.checkLoginBonus((bool isLoginBonus) => {
				
				string plname = Application.loadedLevelName;
				if (plname != "Map") {return;}
                
				if(DataManager.sale.packCount > 0)
				{
					_earlyBirdButton.SetActive(true);
					UIAnchor _e_anchor = _earlyBirdButton.GetComponent<UIAnchor>();
					_e_anchor.enabled = false;
					
					_saleObj.SetActive(false);
					if(DataManager.sale.packCount > 1)
					{
						_saleObj.SetActive(true);
						_saleLabel.text = DataManager.sale.packCount.ToString();
					}
					
					Vector3 _position = _earlyBirdButton.transform.localPosition;
					_position.x = 450f;
					_position.y = 80f;
					_earlyBirdButton.transform.localPosition = _position;
				}
			
				if (!isLoginBonus)
				{
					DataManager.dailylogin.LoadPool();
					if (DataManager.dailylogin.available_bonus == null)
					{
						_notifyMode = NextNotifyMode();
						return;
					}
				}
				
                if (loginUI == null)
				{
					GameObject loginObj = NGUITools.AddChild(_nullDailyLogin, Resources.Load("2D/Prefab/Map/Panel_DailyLogin") as GameObject);
					loginUI = loginObj.GetComponent<PanelDailyLogin>();
				}
                loginUI.Initialize(gameObject);
                
                _bAfterLoginBonus = true;
            });
			
			_notifyMode = NextNotifyMode();
		}
		else
		{
			_notifyMode = NotifyMode.OneTimeDeal;
		}
	}
	
	/// <summary>
	/// Shows the server's help-bonus text and marks it as shown. CheckNotification's HelpBonus case
	/// moves on to MainStoryCapCheck without calling this method.
	/// </summary>
	void showHelpBonus()
	{
		CreateCommonDialog();
		_commonDialog.SetCommonDialog((bool sel) =>
		{
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
			
			_commonDialog.Dismiss();
			_commonDialog = null;
			DataManager.session.setHelpBonusShown();
			_notifyMode = NextNotifyMode();
		},
		PanelCommonDialog.TitleType.Texture,
		"com_gui_Caption_Friend",
		DataManager.session.help_bonus, 
		true, false);
		_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		
		_notifyMode = NextNotifyMode();
	}

	/// <summary>
	/// PlayerPrefs key CappedArea holds the area of the next main quest last seen capped. When the
	/// area is capped and not yet stored, it is stored and false is returned. When it is uncapped
	/// and matches the stored value, the key is reset to -1 and true is returned once. Example:
	/// area 7 capped stores 7, and later, once uncapped, returns true.
	/// </summary>
	bool isCappedQuestOpened()
	{
		QuestDigest nqd = DataManager.quest.nextMainQuest;
		if (nqd == null)
		{
			return false;
		}
		
		daAreaInfo area_info = DataManager.map.getAreaInfo(nqd.area_id);
		if (area_info == null)
		{
			return false;
		}
		
		int cappedID = -1;
		if (PlayerPrefs.HasKey("CappedArea"))
		{
			cappedID = PlayerPrefs.GetInt("CappedArea");
		}
		
		//キャップ済み
		if (area_info.isCapped)
		{
			if (cappedID != area_info.areaId)
			{
				PlayerPrefs.SetInt("CappedArea", area_info.areaId);
				return false;
			}
		}
		else
		{
			//アリアがオープンしたかをチェック
			if (cappedID >= 0 && cappedID == area_info.areaId)
			{
				PlayerPrefs.SetInt("CappedArea", -1);
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// OK opens the store page and, if the review-present flag is unset, asks for the review
	/// incentive and sets the flag on success. Either button advances the chain.
	/// </summary>
	void showReviewRequestInfo()
	{
		CreateCommonDialog();
		_commonDialog.SetCommonDialog((bool sel) =>
		{
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
			
			_commonDialog.Dismiss();
			_commonDialog = null;
			
			if(sel)
			{
				Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
				if (!DataManager.user.player.CheckClientFlag(USER_FLAGS.GET_REVIEW_PRESENT))
				{
					SequenceManager.ShowProgressIconNonBlock(true);
					DataManager.accessor.getIncentive((DP_RESULT res) => {
						SequenceManager.ShowProgressIconNonBlock(false);
						
						if (res == DP_RESULT.SUCCESS)
						{
							DataManager.accessor.updateUserFlag((DP_RESULT r) => {
							}, USER_FLAGS.GET_REVIEW_PRESENT);
						}
					}, "review");
				}
			}
			_notifyMode = NextNotifyMode();
		},
		PanelCommonDialog.TitleType.None,
		string.Empty,
		Text.Get("SeqMapNotify_781") +
		Text.Get("SeqMapNotify_782") +
		Text.Get("SeqMapNotify_783") +
		NGUIFontColorTag.red + Text.Get("SeqMapNotify_784"),
		true, true);
		_commonDialog.SetOKButtonTxt(Text.Get("SeqMapNotify_785"));
		_commonDialog.SetCancelButtonTxt(Text.Get("SeqMapNotify_786"));
		
		_notifyMode = NextNotifyMode();
	}
	
	/// <summary>
	/// Accepting opens the Option sequence on its download page and switches the chain off.
	/// Declining advances it.
	/// </summary>
	void showFileDownloadRecommend()
	{
		CreateCommonDialog();
		_commonDialog.SetCommonDialog((bool sel) =>
		{
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
			
			_commonDialog.Dismiss();
			_commonDialog = null;
			
			if(sel)
			{
				PanelOption._initialPage = PanelOption.OptionType.Download;
				PanelMenu._initialPage = PanelMenu.MenuType.Update;
				SequenceManager.ChangeSequence("Option");
				_notifyMode = NotifyMode.None;
			}
			else
			{
				_notifyMode = NextNotifyMode();
			}
			
		}, 
		PanelCommonDialog.TitleType.TextOnly,
		Text.Get("SeqMapNotify_787"),
		Text.Get("SeqMapNotify_788") +
		Text.Get("SeqMapNotify_789") +
		Text.Get("SeqMapNotify_790") +
		NGUIFontColorTag.green + Text.Get("SeqMapNotify_791") +
		Text.Get("SeqMapNotify_792"),
		true, true);
		_commonDialog.SetOKButtonTxt(Text.Get("SeqMapNotify_793"));
		_commonDialog.SetCancelButtonTxt(Text.Get("SeqMapNotify_794"));
		
		_notifyMode = NextNotifyMode();
	}
    
    /// <summary>
    /// Takes the first new campaign quest ID off the list and announces it with its area and place
    /// names. OK returns to NewCampaignInfoLoop for the next ID. When the digest, area or place
    /// cannot be found, it logs an error and sets the mode back to the loop.
    /// </summary>
    void showNewCampaignShow()
    {
        CreateCommonDialog();
        int qid = _newCampaignQuestList[0];
        _newCampaignQuestList.RemoveAt(0);
        
        QuestDigest qdg = DataManager.quest.findDigest(qid);
		daAreaInfo area = (qdg != null)?DataManager.map.getAreaInfo(qdg.area_id):null;
        daPlaceInfo place = (area != null)?area.getPlace(qdg.place_id):null;
        if(qdg == null || area == null || place == null)
        {
            DebugUtils.LogError("Can't obtain chain story quest information qid: " + qid);
            _notifyMode = NotifyMode.NewCampaignInfoLoop;
            return;
        }
		
		string mes = Text.Get("NewComer_ChainStory_Unlock");
		mes = mes.Replace("<area_name>", NGUIFontColorTag.blue + area.name + NGUIFontColorTag.close);
		mes = mes.Replace("<place_name>", NGUIFontColorTag.red + place.name + NGUIFontColorTag.close);
		
        _commonDialog.SetCommonDialog((bool sel) =>
        {
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
			
			_commonDialog.Dismiss();
			_commonDialog = null;
			
			_notifyMode = NotifyMode.NewCampaignInfoLoop;
        },
        PanelCommonDialog.TitleType.Texture,
        "com_gui_Caption_Quest",
        mes,
        true, false);
        _commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
        
        _notifyMode = NextNotifyMode();
    }
    
	/// <summary>
	/// Announces the campaign clear present. OK advances from CampaignClearPresentShow to
	/// NewCampaignInfo.
	/// </summary>
	void showCampaignClearPresent()
	{
		CreateCommonDialog();
		string addText = Text.Get("SeqMapNotify_799");
		addText = addText + Text.Get("SeqMapNotify_800");
		addText = addText + Text.Get("SeqMapNotify_801");
		
		_commonDialog.SetCommonDialog((bool sel) =>
		{
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
			
			_commonDialog.Dismiss();
			_commonDialog = null;
			_notifyMode = NextNotifyMode();
		},
		PanelCommonDialog.TitleType.None,
		string.Empty,
		addText,
		true, false);
		_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		
		_notifyMode = NextNotifyMode();
	}
	
	/// <summary>
	/// Sets READ_CHAIN_QUEST on the server and shows the title and message of the fourth FirstDesc
	/// entry. OK advances past FirstCampaginInfoShow to ReviewRequestInfo.
	/// </summary>
	void showFirstCampaignInfo()
	{
		CreateCommonDialog();
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.updateUserFlag((DP_RESULT res) => {
			SequenceManager.ShowProgressIcon(false);
			
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
		}, USER_FLAGS.READ_CHAIN_QUEST);
		_commonDialog.SetCommonDialog((System.Boolean ret) => {
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SeDef.SE_TOUCH);
			_commonDialog.Dismiss();
			_commonDialog = null;
			_notifyMode = NextNotifyMode();
		},
		PanelCommonDialog.TitleType.TextOnly,
		FirstDesc._itemList[3].title,
		FirstDesc._itemList[3].message,
		true, false);
		_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		
		_notifyMode = NextNotifyMode();
	}
	
	/// <summary>
	/// Announces that a capped main-story area has opened. OK refreshes the world map's area icons
	/// when the world map is showing.
	/// </summary>
	void showCappedQuestOpened()
	{
		CreateCommonDialog();
		_commonDialog.SetCommonDialog((bool sel) =>
		{
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
			
			_commonDialog.Dismiss();
			_commonDialog = null;
			if (_state == MapSeqState.WorldMap && _panelWorldMap != null)
			{
				_panelWorldMap.InitAreaIcons();
			}
			_notifyMode = NextNotifyMode();
		},
		PanelCommonDialog.TitleType.Texture,
		"com_gui_Caption_Quest",
		Text.Get("SeqMapNotify_802"),
		true, false);
		_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		
		_notifyMode = NextNotifyMode();
	}
	
	/// <summary>
	/// OK clears both new-mission lists. The two flags only decide whether this method is called.
	/// </summary>
	void showNewMissionAdded(bool existNewNormal, bool existNewEvent)
	{
		CreateCommonDialog();
		_commonDialog.SetCommonDialog((bool sel) =>
		{
			DebugUtils.Assert(this != null, Text.Get("EventViewer_v2_30"));
			if(this == null) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
			
			_commonDialog.Dismiss();
			_commonDialog = null;
			DataManager.missionlist.ClearNewMissionList(MissionType.NormalMission);
			DataManager.missionlist.ClearNewMissionList(MissionType.EventMission);
			_notifyMode = NextNotifyMode();
		},
		PanelCommonDialog.TitleType.CommonBase,
		"New Mission!!",
		Text.Get("SeqMapNotify_v2_517"),//新たなミッションが追加されました。
		true, false);
		_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
			
		_notifyMode = NextNotifyMode();
	}
	
	bool _bAfterLoginBonus = false;
	/// <summary>
	/// Runs one step of the chain per call. A showing dialog pauses everything except the purchase
	/// wait. Each check either shows something and advances to its *Show value or jumps to the next
	/// check. Example: with no purchases, no update, valid master data and no recovered AP,
	/// successive calls go from CheckEntry to PurchaseCheck, ApplicationUpdate, MasterDataUpdate,
	/// APRecover and LoginNews.
	/// </summary>
	void CheckNotification()
	{
		if (_commonDialog != null)
		{
			// 課金チェック中
			if (_notifyMode == NotifyMode.PurchaseCheckShow)
			{
				waitPurchaseCheck();
			}
			return;
		}
		
		// _bAfterLoginBonus is reset at every restart. showLoginBonus sets it, and only then does
		// CheckFileDownload look for missing files.
		if (_notifyMode == NotifyMode.CheckEntry)
		{
			_bAfterLoginBonus = false;
		}
		
		switch (_notifyMode)
		{
			case NotifyMode.CheckEntry:
				if (TutorialManager._showTutorialEndMsg == true)
				{
					TutorialManager._showTutorialEndMsg = false;
					showTutorialEndMsg();
				}
				else
				{
					_notifyMode = NotifyMode.PurchaseCheck;
				}
				break;
				
			case NotifyMode.FacebookLoginMsg:
				showFBLoginMsg();
				break;
				
			case NotifyMode.FacebookLoginWait:
				handleFBLogin();
				break;
				
			case NotifyMode.PurchaseCheck:
				if (PurchasePlugin.GetPurchaseItemNum() > 0)
				{
					showPurchaseCheck();
				}
				else
				{
					_notifyMode = NotifyMode.ApplicationUpdate;
				}
				break;
				
			case NotifyMode.ApplicationUpdate:
				if (AppInit.needSoftUpdate)
				{
					showNeedAppUpdate();
				}
				else
				{
					_notifyMode = NotifyMode.MasterDataUpdate;
				}
				break;
				
			case NotifyMode.MasterDataUpdate:
				if (!DataManager.MasterDataVersionValid)
				{
					showUpdateMasterData(true);
				}
				else
				{
					_notifyMode = NotifyMode.APRecover;
				}
				break;
				
			case NotifyMode.APRecover:
				if (DataManager.battle.earning != null &&
					DataManager.battle.earning.recoverAP > 0)
				{
					showRecoverAPSkill();
				}
				else
				{
					_notifyMode = NotifyMode.LoginNews;
				}
				break;
				
			case NotifyMode.LoginNews:
				if (DataManager.session.news != null)
				{
					showLoginNews();
				}
				else
				{
					_notifyMode = NotifyMode.LoginBonus;
				}
				break;
				
			case NotifyMode.LoginBonus:
				showLoginBonus();
				break;
				
			//Limited one time deal
			case NotifyMode.OneTimeDeal:
				CheckLimitedDealConditions();
				break;
				
			case NotifyMode.HelpBonus:
				_notifyMode = NotifyMode.MainStoryCapCheck;
				break;
				
			case NotifyMode.MainStoryCapCheck:
				if (isCappedQuestOpened())
				{
					showCappedQuestOpened();
				}
				else
				{
					_notifyMode = NotifyMode.NewMissionInfo;
				}
				break;
				
			case NotifyMode.NewMissionInfo:
				bool existNewNormal = DataManager.missionlist.IsExistNewMission(MissionType.NormalMission);
				bool existNewEvent = DataManager.missionlist.IsExistNewMission(MissionType.EventMission);
				if(existNewNormal || existNewEvent)
				{
					showNewMissionAdded(existNewNormal, existNewEvent);
				}
				else
				{
					_notifyMode = NotifyMode.CampaignClearPresent;
				}
				break;
				
			case NotifyMode.CampaignClearPresent:
				if(DataManager.quest.hasCampaignPresent == true)
				{
					DataManager.quest.hasCampaignPresent = false;
					showCampaignClearPresent();
				}
				else
				{
					_notifyMode = NotifyMode.NewCampaignInfo;
				}
				break;
				
            case NotifyMode.NewCampaignInfo:
                // The quest list is copied, so taking entries off it leaves the source list
                // untouched.
                _newCampaignQuestList = new List<int>(DataManager.quest.getNewCampaignQuestList());
                if(_newCampaignQuestList == null || _newCampaignQuestList.Count == 0)
                {
					_notifyMode = NotifyMode.ReviewRequestInfo;
                }
                else
                {
                    // A non-empty list moves to NewCampaignInfoLoop, which announces one ID per
                    // pass.
                    _notifyMode = NextNotifyMode();
                }
                break;
                
            case NotifyMode.NewCampaignInfoLoop:
                if(_newCampaignQuestList.Count == 0)
                {
                    // Once every ID has been shown, the data-side list is cleared. Players who
                    // have not read the chain-quest intro see it next.
                    DataManager.quest.clearNewChampaignQuestList();
					
					if (!DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_CHAIN_QUEST))
					{
						_notifyMode = NotifyMode.FirstCampaginInfo;
					}
					else
					{
						_notifyMode = NotifyMode.ReviewRequestInfo;
					}
                }
                else
                {
                    showNewCampaignShow();
                }
                break;
				
			case NotifyMode.FirstCampaginInfo:
				showFirstCampaignInfo();
				break;
			
			case NotifyMode.ReviewRequestInfo:
				// The review offer shows once, after the last episode of a main quest whose
				// episode index is 0, and only when enabled and not yet confirmed. The read flag
				// is sent before the dialog opens.
				if (DataManager.gameinfo.settings.review && !DataManager.user.player.CheckClientFlag(USER_FLAGS.CONFIRMED_REVIEW_OFFER))
				{
					int qid = DataManager.quest.lastClearedQuestID;
					if (DataManager.episode.isLastEpisode(qid))
					{
						QuestDigest qdg = DataManager.quest.findDigest(qid);
						EpisodeDesc epsd = DataManager.episode.getEpisodeDesc(qid);
						if (qdg.type == QuestType.Main && epsd.index == 0)
						{
							DataManager.accessor.updateUserFlag((DP_RESULT r) => {
							}, USER_FLAGS.READ_REVIEW_OFFER);
							showReviewRequestInfo();
							break;
						}
					}
				}
				_notifyMode = NotifyMode.CheckFileDownload;
				break;
				
			case NotifyMode.CheckFileDownload:
				// More than 30 missing weapon files prompt the download offer, checked only after
				// the login bonus ran in this pass.
				if (_bAfterLoginBonus)
				{
					List<string> nonExistList = new List<string>();
					nonExistList = new List<string>();
					nonExistList.Add("Weapon");
					
					List<string> weaponList = DataManager.file.getNonExistFileList(null, nonExistList,null, false);
					if (weaponList.Count > 30)
					{
						showFileDownloadRecommend();
						break;
					}
				}
				_notifyMode = NotifyMode.None;
				break;
				
			default:
				break;
		}
	}
	
	/// <summary>
	/// Returns None for the whole tutorial. Otherwise it increments _notifyMode and returns it,
	/// relying on declaration order. Callers assign the result back, so the field ends up advanced
	/// by exactly one.
	/// </summary>
	NotifyMode NextNotifyMode()
	{
		if (SequenceManager.IsTutorial())
		{
			return NotifyMode.None;
		}
		return ++_notifyMode;
	}

	/// <summary>
	/// Tells the player where the next main quest is after a main quest. It shows the
	/// end-of-content text when there is no next quest or its area is unopened. It shows a level
	/// requirement when the area rank exceeds the player level, a place hint within the same area,
	/// and an area hint for another area. With no text it returns to SelectQuest; otherwise
	/// InfoWait holds until OK.
	/// </summary>
	void InformNextMain()
	{
		_showNextMainInfo = false;
		
		if (SequenceManager.IsTutorial())
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		QuestDigest lastQuest = DataManager.quest.lastPlayedQuest;
		QuestDigest mainQuest = DataManager.quest.nextMainQuest;
		
		if (lastQuest == null || lastQuest.type != QuestType.Main)
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		string mes = string.Empty;
		if (mainQuest == null)
		{
			mes = Text.Get("SeqMapNotify_803");
			mes = mes + Text.Get("SeqMapNotify_804");
			mes = mes + Text.Get("SeqMapNotify_805");
			mes = mes + Text.Get("SeqMapNotify_806");
		}
		else
		{
			int open = 0, rank = 0;
			daAreaInfo area_main = DataManager.map.getAreaInfo(mainQuest.area_id);
			if (area_main != null)
			{
				open = area_main.open;
				rank = area_main.rank;
			}

			// An open time below 0, or one still ahead of the server time, counts as unopened.
			if (open < 0 || open > DataManager.getServerTime())
			{
				mes = Text.Get("SeqMapNotify_803");
				mes = mes + Text.Get("SeqMapNotify_804");
				mes = mes + Text.Get("SeqMapNotify_805");
				mes = mes + Text.Get("SeqMapNotify_806");
			}
			else if (rank > DataManager.user.player.lv)
			{
				// Example: rank 30 against player level 25 produces the level text with 30 in
				// green.
				mes = Text.Get("PanelWorldMap_720") + NGUIFontColorTag.green + rank + Text.Get("PanelWorldMap_721");
				mes = mes + Text.Get("PanelWorldMap_722");
				mes = mes + Text.Get("PanelWorldMap_723");
			}
			else if (lastQuest.area_id == mainQuest.area_id)
			{
				// Within one area a hint appears only when the last quest was not a route quest
				// and the next one is at another place or is a route quest.
				if (lastQuest.isRouteQuest == false && (lastQuest.place_id != mainQuest.place_id || mainQuest.isRouteQuest == true))
				{
					mes = Text.Get("SeqMapNotify_807");
					mes = mes + Text.Get("SeqMapNotify_808");
				}
				else
				{
					_state = MapSeqState.SelectQuest;
				}
			}
			else
			{
				mes = Text.Get("SeqMapNotify_809");
				mes = mes + Text.Get("SeqMapNotify_810");
			}
		}
		
		if (mes.Length > 0)
		{
			_state = MapSeqState.InfoWait;
			CreateCommonDialog();
			_commonDialog.SetCommonDialog((System.Boolean ret) => {
				
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}
				SoundManager.GetSePlayer().PlaySE(SeDef.SE_TOUCH);
				_commonDialog.Dismiss();
				_commonDialog = null;
				_state = MapSeqState.SelectQuest;
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			mes,
			true, false);
			_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		}
		else
		{
			_state = MapSeqState.SelectQuest;
		}
	}
	
	/// <summary>
	/// Finds the last side quest in the side-story episode lists and takes the ID after it in the
	/// same quest array. Example: with [10, 11, 12], last 11 gives 12, while last 12 ends without a
	/// hint. The same rules as in InformNextMain then pick the same-area or other-area text.
	/// </summary>
	void InfoNextSide()
	{
		_showNextSideInfo = false;
		
		if (SequenceManager.IsTutorial())
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		QuestDigest lastQuest = DataManager.quest.lastPlayedQuest;
		if (lastQuest == null || lastQuest.type != QuestType.Side)
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		int nextQID = -1;
		EpisodeList[] eps = DataManager.episode.getSideStoryEpisode();
		for (int j=0; j<eps.Length; ++j)
		{
			EpisodeInfo[] infos = eps[j].episode;
			for (int ii=0; ii<infos.Length; ++ii)
			{
				int[] qids = infos[ii].quest;
				for (int jj=0; jj<qids.Length; ++jj)
				{
					if (qids[jj] == lastQuest.quest_id)
					{
						int idx = jj + 1;
						if (idx >= qids.Length)
						{
							_state = MapSeqState.SelectQuest;
							return;
						}
						nextQID = qids[idx];
						break;
					}
				}
				// nextQID > 0 doubles as the found marker and breaks all three loops.
				if (nextQID > 0)
					break;
			}
			if (nextQID > 0)
				break;
		}
		
		QuestDigest nextQuest = null;
		if (nextQID > 0)
		{
			nextQuest = DataManager.quest.findDigest(nextQID);
		}
		
		if (nextQuest == null)
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		daAreaInfo area = DataManager.map.getAreaInfo(nextQuest.area_id);
		daPlaceInfo place = area.getPlace(nextQuest.place_id);
		
		string mes = string.Empty;
		if (lastQuest.area_id == nextQuest.area_id)
		{
			if (lastQuest.isRouteQuest == false && (lastQuest.place_id != nextQuest.place_id || nextQuest.isRouteQuest == true))
			{
				string placeName = NGUIFontColorTag.red + place.name + NGUIFontColorTag.close;
				mes = Text.Get("SeqMapNotify_811");
				mes += placeName;
			}
			else
			{
				_state = MapSeqState.SelectQuest;
			}
		}
		else
		{
			string areaName  = NGUIFontColorTag.blue + Text.Get("CharaInfo_989") + area.name + Text.Get("SeqMapNotify_795") + NGUIFontColorTag.red + place.name + NGUIFontColorTag.close;
			mes  = Text.Get("SeqMapNotify_811");
			mes += areaName;
		}
		
		if (mes.Length > 0)
		{
			_state = MapSeqState.InfoWait;
			CreateCommonDialog();
			_commonDialog.SetCommonDialog((System.Boolean ret) => {
				
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}
				SoundManager.GetSePlayer().PlaySE(SeDef.SE_TOUCH);
				_commonDialog.Dismiss();
				_commonDialog = null;
				_state = MapSeqState.SelectQuest;
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			mes,
			true, false);
			_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		}
		else
		{
			_state = MapSeqState.SelectQuest;
		}
	}
	
	/// <summary>
	/// Runs the same search as InfoNextSide over campaign episodes after a Campaign quest. The
	/// other-area text fills its &lt;place_name&gt; and &lt;area_name&gt; placeholders.
	/// </summary>
	void InfoNextChain()
	{
		_showNextChainInfo = false;
		
		if (SequenceManager.IsTutorial())
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		QuestDigest lastQuest = DataManager.quest.lastPlayedQuest;
		if (lastQuest == null || lastQuest.type != QuestType.Campaign)
		{
			_state = MapSeqState.SelectQuest;
			return;
		}

		int nextQID = -1;
		EpisodeList[] eps = DataManager.episode.getCampaginEpisode();
		for (int j=0; j<eps.Length; ++j)
		{
			EpisodeInfo[] infos = eps[j].episode;
			for (int ii=0; ii<infos.Length; ++ii)
			{
				int[] qids = infos[ii].quest;
				for (int jj=0; jj<qids.Length; ++jj)
				{
					if (qids[jj] == lastQuest.quest_id)
					{
						int idx = jj + 1;
						if (idx >= qids.Length)
						{
							_state = MapSeqState.SelectQuest;
							return;
						}
 						nextQID = qids[idx];
						break;
					}
				}
				if (nextQID > 0)
					break;
			}
			if (nextQID > 0)
				break;
		}
		
		QuestDigest nextQuest = null;
		if (nextQID > 0)
		{
			nextQuest = DataManager.quest.findDigest(nextQID);
		}
		
		if (nextQuest == null)
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		daAreaInfo area = DataManager.map.getAreaInfo(nextQuest.area_id);
		daPlaceInfo place = area.getPlace(nextQuest.place_id);
		
		string mes = string.Empty;
		if (lastQuest.area_id == nextQuest.area_id)
		{
			if (lastQuest.isRouteQuest == false && (lastQuest.place_id != nextQuest.place_id || nextQuest.isRouteQuest == true))
			{
				string placeName = NGUIFontColorTag.red + place.name + NGUIFontColorTag.close;
				
				mes = Text.Get("SeqMapNotify_815");
				mes = mes + placeName;
			}
			else
			{
				_state = MapSeqState.SelectQuest;
			}
		}
		else
		{
			mes = Text.Get("ChainStory_NextArea");
			mes = mes.Replace("<place_name>", NGUIFontColorTag.red + place.name + NGUIFontColorTag.close);
			mes = mes.Replace("<area_name>", NGUIFontColorTag.blue + area.name + NGUIFontColorTag.close);
		}
		
		if (mes.Length > 0)
		{
			_state = MapSeqState.InfoWait;
			CreateCommonDialog();
			_commonDialog.SetCommonDialog((System.Boolean ret) => {
				
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}
				SoundManager.GetSePlayer().PlaySE(SeDef.SE_TOUCH);
				_commonDialog.Dismiss();
				_commonDialog = null;
				_state = MapSeqState.SelectQuest;
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			mes,
			true, false);
			_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		}
		else
		{
			_state = MapSeqState.SelectQuest;
		}
	}
	
	/// <summary>
	/// After an Event quest without treasures, scans all event quests for one in the same area that
	/// also has no treasures and is not a route. The first match decides: the same place as the
	/// last quest means nothing new, and another place shows the next-event dialog.
	/// </summary>
	void InformNextCoverEvent()
	{
		_showNextCoverInfo = false;
		_state = MapSeqState.InfoWait;
		
		QuestDigest lastQuest = DataManager.quest.lastPlayedQuest;
		
		if (lastQuest == null || lastQuest.type != QuestType.Event || lastQuest.eneset_treasure != null)
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		QuestCurrent[] cq    = DataManager.quest.getAllQuest(QuestType.Event);
		QuestDigest    qdgst = null;
		bool isOpend = false;
		if (cq != null)
		{
			for (int ii=0; ii<cq.Length; ++ii)
			{
				qdgst = DataManager.quest.findDigest(cq[ii].id);
				if (qdgst != null)
				{
					//NOTE::エリアとイベント種別が同じ
					//ボスキルエリアと、その他のエリアを区別する
					//（片方のエリアが全クリしてたら、次のエリアお知らせが表示されてしまうのを防ぐ
					if (lastQuest.area_id == qdgst.area_id
					&&  qdgst.eneset_treasure == null
					&&	qdgst.kind != QuestKind.Route)
					{
						//クリア直後のをチェック
						if (lastQuest.place_id == qdgst.place_id)
						{
							_state = MapSeqState.SelectQuest;
							return;
						}
						//クリア直後のじゃない場合
						else
						{
							isOpend = true;
							break;
						}
					}
				}
			}
		}
		
		if (!isOpend)
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		string mes = Text.Get("SeqMapNotify_816");
		mes = mes + Text.Get("SeqMapNotify_817");
		CreateCommonDialog();
		_commonDialog.SetCommonDialog((System.Boolean ret) => {
			
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE(SeDef.SE_TOUCH);
			_commonDialog.Dismiss();
			_commonDialog = null;
			_state = MapSeqState.SelectQuest;
		},
		PanelCommonDialog.TitleType.None,
		string.Empty,
		mes,
		true, false);
		_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
	}
	
	/// <summary>
	/// The public form always allows the STAMINA_02 offer.
	/// </summary>
	public bool CheckAP(int useVal)
	{
		return CheckAP(useVal, true);
	}
	
	/// <summary>
	/// Returns true when useVal is 0 or less or stamina covers it. Otherwise it opens the recovery
	/// dialog and returns false. Example: stamina 8 against cost 10 fails, and a cost above the
	/// stamina maximum only explains that recovery cannot help. Offers follow a fixed priority:
	/// STAMINA_02 when useSuperItem is set, then MASTERPIECE, then soul stones covering
	/// gp_recoverap, then the shop when purchases are allowed, and otherwise a plain OK.
	/// </summary>
	bool CheckAP(int useVal, bool useSuperItem)
	{
		if (useVal > 0 && DataManager.user.player.staminaNow - useVal < 0)
		{
			CreateCommonDialog();
			string mes, okBtn, cancelBtn = string.Empty;
			ITEMUSE_TYPE recovertype = ITEMUSE_TYPE.USE_STONE;
			_usedRecoverItem = string.Empty;
			_shopPurchased = false;
			if (useVal > DataManager.user.player.staminaMax)
			{
				mes = Text.Get("SeqMapStatusCheck_818");
				okBtn = Text.Get("U_Panel_Common_17");
			}
			else
			{
				int staminaItem = 0;
				if (DataManager.user.player.item.ContainsKey((int)ItemCode.STAMINA_02))
				{
					staminaItem = DataManager.user.player.item[(int)ItemCode.STAMINA_02];	
				}				
				int masterpieceItem = 0;
				if (DataManager.user.player.item.ContainsKey((int)ItemCode.MASTERPIECE))
				{
					masterpieceItem = DataManager.user.player.item[(int)ItemCode.MASTERPIECE];
				}				
				int soulStone = DataManager.user.player.soulStone;
				mes = NGUIFontColorTag.red + Text.Get("SeqMapStatusCheck_819");
				okBtn = Text.Get("SeqMapStatusCheck_820");
				cancelBtn = Text.Get("SeqLottery_697");
				
				string itemInfo, addMsg;

				if (useSuperItem && staminaItem > 0)
				{
					mes += NGUIFontColorTag.green + Text.Get("SeqMapStatusCheck_821");
					
					// The fever state is sampled when the offer is built, so the callback can tell
					// if fever ended while the dialog was open.
					_isFeverTime = !(DataManager.cover.feverMode == FeverType.None);
					if (_isFeverTime == true)
					{
						mes += Text.Get("SeqMapStatusCheck_v2_521");
					}
					else
					{
						mes += Text.Get("SeqMapStatusCheck_v2_522");
						mes += Text.Get("SeqMapStatusCheck_v2_523");
					}
					
					addMsg = mes;
					mes = addMsg + Text.Get("PanelResultLose_352") +
									staminaItem +
									Text.Get("SeqMapStatusCheck_825");
					
					if (_isFeverTime == true)
					{
						if (DataManager.cover.feverMode == FeverType.GreatFever)
						{
							mes += NGUIFontColorTag.red + Text.Get("SeqMapStatusCheck_v2_524");
						}
						else
						{
							mes += NGUIFontColorTag.red + Text.Get("SeqMapStatusCheck_v2_525");
						}
					}
					else
					{
						mes += NGUIFontColorTag.red + Text.Get("SeqMapStatusCheck_v2_526");
					}
					
					recovertype = ITEMUSE_TYPE.USE_ITEM;
					_usedRecoverItem = Text.Get("SeqMapStatusCheck_829");
				}
				else if (masterpieceItem > 0)//Masterpiece(代行券)の使用
				{
					itemInfo = NGUIFontColorTag.green + "1"+NGUIFontColorTag.close;
					mes += Text.Get("SeqMapStatusCheck_830");
					mes += Text.Get(		 "SeqMapStatusCheck_831");
					addMsg = mes;
					
					mes = addMsg + Text.Get("PanelResultLose_352") +
									masterpieceItem +
									Text.Get("PanelResultLose_353");
					mes = mes.Replace("{number}", itemInfo);
					recovertype = ITEMUSE_TYPE.USE_ITEM;
					_usedRecoverItem = Text.Get("SeqMapStatusCheck_832");
				}
				else if (soulStone >= DataManager.gp_recoverap)
				{
					mes			   += Text.Get("SeqMapStatusCheck_833");
					mes			   += Text.Get("SeqMapStatusCheck_831");
					addMsg = mes;
					
					mes = addMsg + Text.Get("PanelResultLose_352") +
				    			   soulStone +
					    		   Text.Get("PanelResultLose_353");
					mes = mes.Replace("{gp_recoverap}", NGUIFontColorTag.green + DataManager.gp_recoverap + NGUIFontColorTag.close);
					recovertype = ITEMUSE_TYPE.USE_STONE;
					_usedRecoverItem = Text.Get("ItemTreasureBox_594");
				}
				else if (DataManager.gameinfo.settings.purchase)
				{
					mes += Text.Get("SeqMapStatusCheck_834");
					okBtn = Text.Get("SeqMapStatusCheck_835");
				}
				else
				{
					okBtn = Text.Get("U_Panel_Common_17");
					cancelBtn = string.Empty;
				}
			}
			
			_commonDialog.SetCommonDialog((bool sel) => {
				
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}
				// OK on a two-button dialog takes the offer. Cancelling the STAMINA_02 offer
				// reopens the check with useSuperItem false, so the next option is offered. Any
				// other cancel, or a single OK, calls RecoverAPCancel.
				if (sel && cancelBtn.Length > 0)
				{
					if (_usedRecoverItem.Length == 0)
					{
						CoinShop(CoinShopMode.MODE_STAMINA);
					}
					else if (_usedRecoverItem == Text.Get("SeqMapStatusCheck_829"))
					{
						SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
						
						// If fever ended while the dialog was up, the item is not used and an
						// error window leads to RecoverAPCancel.
						if (_isFeverTime && DataManager.cover.feverMode == FeverType.None)
						{
							DismissCommonDialog();
							_isFeverTime = false;
							
							SequenceManager.SetErrorWindow((bool isOK) => {
								
								DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
								if(this == null) {
									return;
								}
								RecoverAPCancel();
							}, 
							Text.Get("SeqMapStatusCheck_v2_527") +
							_usedRecoverItem + Text.Get("SeqMapStatusCheck_837"),
							Text.Get("U_Panel_Common_17"), null);
						}
						else
						{
							UseItem(ItemCode.STAMINA_02);
						}
					}
					else
					{
						SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
						
						RecoverAP(recovertype);
					}
				}
				else if (_usedRecoverItem == Text.Get("SeqMapStatusCheck_829"))
				{
					DismissCommonDialog(SeDef.SE_CANCEL);
						
					CheckAP(useVal, false);
				}
				else
				{
					RecoverAPCancel();
				}
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			mes,
			true, cancelBtn != string.Empty);
			_commonDialog.SetOKButtonTxt(okBtn);
			_commonDialog.SetCancelButtonTxt(cancelBtn);
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Soul recovery dialog: GUTS_01 items first, then stones covering gp_recoverbp, then the shop,
	/// and otherwise a plain OK. The shared text's {gp_recoverap} placeholder receives the BP cost.
	/// </summary>
	void CheckSoul()
	{
		CreateCommonDialog();
		string mes, okBtn, cancelBtn = string.Empty;
		
		int soulItem = 0;
		if(DataManager.user.player.item.ContainsKey((int)ItemCode.GUTS_01))
		{
			soulItem = DataManager.user.player.item[(int)ItemCode.GUTS_01];
		}
		
		int soulStone = DataManager.user.player.soulStone;
		mes = NGUIFontColorTag.red + Text.Get("SeqMapStatusCheck_838");
		okBtn = Text.Get("SeqMapStatusCheck_820");
		cancelBtn = Text.Get("SeqLottery_697");
		
		string itemInfo, addMsg;
		ITEMUSE_TYPE recovertype = ITEMUSE_TYPE.USE_STONE;
		_usedRecoverItem = string.Empty;
		_shopPurchased = false;
		if(soulItem > 0) // guts_01 = 2
		{
			itemInfo = NGUIFontColorTag.green + "1" + NGUIFontColorTag.close;
			mes += Text.Get("SeqMapStatusCheck_839");
			mes += Text.Get("SeqMapStatusCheck_840");
			addMsg = mes;
			mes = addMsg + Text.Get("PanelResultLose_352") +
				soulItem +
				Text.Get("PanelResultLose_353");
			mes = mes.Replace("{number}", itemInfo);
			
			recovertype = ITEMUSE_TYPE.USE_ITEM;
			_usedRecoverItem = Text.Get("SeqMapStatusCheck_841");
		}
		else if (soulStone >= DataManager.gp_recoverbp)
		{
			mes += Text.Get("SeqMapStatusCheck_833");
			mes += Text.Get("SeqMapStatusCheck_840");
			addMsg = mes;
			
			mes = addMsg + Text.Get("PanelResultLose_352") +
				soulStone +
				Text.Get("PanelResultLose_353");
			
			recovertype = ITEMUSE_TYPE.USE_STONE;
			mes = mes.Replace("{gp_recoverap}", NGUIFontColorTag.green + DataManager.gp_recoverbp + NGUIFontColorTag.close);
			_usedRecoverItem = Text.Get("ItemTreasureBox_594");
		}
		else if (DataManager.gameinfo.settings.purchase)
		{
			mes += Text.Get("SeqMapStatusCheck_834");
			okBtn = Text.Get("SeqMapStatusCheck_835");
		}
		else
		{
			okBtn = Text.Get("U_Panel_Common_17");
			cancelBtn = string.Empty;
		}
		
		_commonDialog.SetCommonDialog((bool sel) => {
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			// The dialog is dismissed before any choice is acted on, so a retry can create a fresh
			// one.
			DismissCommonDialog();
			
			if (sel && cancelBtn.Length > 0)
			{
				if (_usedRecoverItem.Length == 0)
				{
					CoinShop(CoinShopMode.MODE_SOUL);
				}
				else
				{
					SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
					RecoverSoul(recovertype);
				}
			}
			else
			{
				SoundManager.GetSePlayer().PlaySE(SeDef.SE_CANCEL);
				RecoverSoulCancel();
			}
		},
		PanelCommonDialog.TitleType.None,
		string.Empty,
		mes,
		true, cancelBtn != string.Empty);
		_commonDialog.SetOKButtonTxt(okBtn);
		_commonDialog.SetCancelButtonTxt(cancelBtn);
	}
	
	/// <summary>
	/// With a GUTS_02 item, it confirms and starts the raid through execRaidBoss with the selected
	/// boss. Without one, it offers the Shop sequence when the item can be bought. Every decline
	/// brings the raid window back.
	/// </summary>
	void CheckSuperSoul()
	{
		CreateCommonDialog();
		string mes;
		
		RaidInfo info = PanelTown.GetSelectedRaidBossInfo();
		System.Collections.Generic.Dictionary<int, int> itemBag = DataManager.user.player.item;
		string addMsg = string.Empty;
		
		if (itemBag[(int)ItemCode.GUTS_02] > 0)
		{
			mes = Text.Get("SeqMapStatusCheck_843");
			addMsg = mes;
			mes = addMsg + Text.Get("SeqMapStatusCheck_844");
			
			_commonDialog.SetCommonDialog((bool sel) => {
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}
				DismissCommonDialog();	
					
				if (sel)
				{
					SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
				
					DataManager.raid.execRaidBoss(info, 3, true);
					_panelTown.ExecRaid();
				}
				else
				{
					SoundManager.GetSePlayer().PlaySE(SeDef.SE_CANCEL);
					_panelTown.BringBackRaidWindow();
				}
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			mes,
			true, true);
			_commonDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
			_commonDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
		}
		else
		{
			mes = NGUIFontColorTag.green + Text.Get("SeqMapStatusCheck_845");
			
			string okBtn = string.Empty, cancelBtn = string.Empty;
			bool isItemForSale = DataManager.shop.isItemBuyable(ItemCode.GUTS_02);
			
			if (isItemForSale == true)
			{
				mes += Text.Get("SeqMapStatusCheck_846");
				okBtn = Text.Get("PanelBattleGUI_345");
				cancelBtn = Text.Get("PanelBattleGUI_346");
			}
			else
			{
				okBtn = Text.Get("U_Panel_Common_17");
			}
			
			_commonDialog.SetCommonDialog((bool sel) => {
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}
				DismissCommonDialog();		
				_shopPurchased = false;
				
				if (sel)
				{
					if (isItemForSale == true)
					{
						SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
						SequenceManager.ChangeSequence("Shop");
					}
					else
					{
						SoundManager.GetSePlayer().PlaySE(SeDef.SE_TOUCH);
						_panelTown.BringBackRaidWindow();
					}
				}
				else
				{
					SoundManager.GetSePlayer().PlaySE(SeDef.SE_CANCEL);
					_panelTown.BringBackRaidWindow();
				}
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			mes,
			true, cancelBtn != string.Empty);
			_commonDialog.SetOKButtonTxt(okBtn);
			_commonDialog.SetCancelButtonTxt(cancelBtn);
		}
	}
	
	/// <summary>
	/// When the card box is already at the configured limit, only the Compose sequence is offered.
	/// Below the limit the player may expand the box or go to Compose.
	/// </summary>
	void SetCardNumOverWarning()
	{
		CreateCommonDialog();
		
		int num  = DataManager.user.player.cardMax;
		int max  = DataManager.config.card_limit;
		string mes = string.Empty;
		
		if (num >= max)
		{
			mes = Text.Get("SeqMapStatusCheck_847");
			mes = mes + Text.Get("SeqMapStatusCheck_867");
			_commonDialog.SetCommonDialog((System.Boolean ret) => {
				
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}
				DismissCommonDialog(SeDef.SE_FIX);                
                SequenceManager.ChangeSequence("Compose");
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			mes,
			true, false);
			_commonDialog.SetOKButtonTxt(Text.Get("SeqMapStatusCheck_869"));
		}
		else
		{
			mes = Text.Get("SeqMapStatusCheck_848");
			mes = mes + Text.Get("SeqMapStatusCheck_849");
			mes = mes + Text.Get("SeqMapStatusCheck_868");
			
			_commonDialog.SetCommonDialog((bool sel) => {
				
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}
				DismissCommonDialog(SeDef.SE_FIX);
				if (sel)
				{
					ExpandCardMaxNum();
				}
				else
				{
                    SequenceManager.ChangeSequence("Compose");
				}
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			mes,
			true, true);
			_commonDialog.SetOKButtonTxt(Text.Get("SeqMapStatusCheck_850"));
			_commonDialog.SetCancelButtonTxt(Text.Get("SeqMapStatusCheck_869"));
		}
	}
	
	/// <summary>
	/// Opens the coin shop with a close callback named by mode: ExpandCardMaxNum for the card box
	/// and OnCoinShopClose otherwise. The mode is stored for that callback.
	/// </summary>
	void CoinShop(CoinShopMode mode)
	{
		DismissCommonDialog();
		if (_panelCoinShop == null)
		{
			GameObject shopObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Shop/Null_CoinShop") as GameObject);
			_panelCoinShop = shopObj.GetComponent<PanelCoinShop>();
		}
		if (mode == CoinShopMode.MODE_CARD_EXPAND)
		{
			_panelCoinShop.setCloseCallback(gameObject, "ExpandCardMaxNum");
		}
		else
		{
			_panelCoinShop.setCloseCallback(gameObject, "OnCoinShopClose");
		}
		_panelCoinShop.BringIn();
		_modeCoinShop = mode;
	}
	
	private CoinShopMode _modeCoinShop;
	/// <summary>
	/// If any stones remain after closing, the matching check reopens, either CheckAP with the
	/// selected quest's adjusted cost or CheckSoul. With none, the selection is cancelled. Stamina
	/// mode needs _selectedQuest to be set.
	/// </summary>
	void OnCoinShopClose()
	{
		int soulStone = DataManager.user.player.soulStone;
		//stamina
		if (_modeCoinShop == CoinShopMode.MODE_STAMINA)
		{
			if (soulStone > 0)
			{
				//フィーバー中
				bool isFever = false;
				if (DataManager.gameinfo.cover != null &&
					DataManager.gameinfo.cover.isPlayable &&
					DataManager.cover.feverMode != FeverType.None)
				{
					isFever = true;
				}
				
				float apRate = DataManager.various.GetAPBonus(_selectedQuest.quest_id);
				int stamina = (int)((float)_selectedQuest.stamina * apRate);
				CheckAP(stamina, isFever);
			}
			else
			{
				RecoverAPCancel();
			}
		}
		else
		{
			if (soulStone > 0)
			{
				CheckSoul();
			}
			else
			{
				RecoverSoulCancel();
			}
		}
	}
	
	/// <summary>
	/// When stones do not cover gp_cardextend, it offers the shop, or shows an error when purchases
	/// are off. Otherwise it confirms growing the box by 5, for example from 100 to 105, and calls
	/// extendCardBox. Success shows the new maximum, the over-limit error offers Compose, and other
	/// errors show the stone shortage text.
	/// </summary>
	void ExpandCardMaxNum()
	{
		CreateCommonDialog();
		int soulStone = DataManager.user.player.soulStone;
		if (soulStone < DataManager.gp_cardextend)
		{
			if (DataManager.gameinfo.settings.purchase)
			{
				_commonDialog.SetCommonDialog((bool ret) => {
					
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null) {
						return;
					}
					DismissCommonDialog();
					if (ret)
					{
						SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
						CoinShop(CoinShopMode.MODE_CARD_EXPAND);
					}
					else
					{
						SoundManager.GetSePlayer().PlaySE(SeDef.SE_CANCEL);
					}
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				Text.Get("SeqMapStatusCheck_851"),
				true, true);
				_commonDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
				_commonDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
			}
			else
			{
				ErrorStoneShortage();
			}
		}
		else
		{
			int num  = DataManager.user.player.cardMax;
			int last = num + 5;
			
			// The before and after counts are wrapped in NGUI color markup, and {gp_cardextend} is
			// replaced with the stone cost.
			string msg = Text.Get("SeqMapStatusCheck_852")+
						 "[32CD32]" + num + "[-] -> [DC143C]" + last + "[-]"+Text.Get("SeqMapStatusCheck_855")+
						 soulStone + 
						 Text.Get("SeqMapStatusCheck_825") +
						 Text.Get("SeqMapStatusCheck_856");
			msg = msg.Replace("{gp_cardextend}", DataManager.gp_cardextend.ToString());
			_commonDialog.SetCommonDialog((System.Boolean sel) => {
				
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
				if(this == null) {
					return;
				}
				DismissCommonDialog();
				if (sel)
				{
					SoundManager.GetSePlayer().PlaySE(SeDef.SE_FIX);
					
					SequenceManager.ShowProgressIcon(true);
					DataManager.accessor.extendCardBox((DP_RESULT res) => {
						SequenceManager.ShowProgressIcon(false);
						
						DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						if(this == null) {
							return;
						}
						
						if (res == DP_RESULT.SUCCESS)
						{
							CreateCommonDialog();
							_commonDialog.SetCommonDialog((bool r) => {
								DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
								if(this == null) {
									return;
								}
								DismissCommonDialog();
							},
							PanelCommonDialog.TitleType.None,
							string.Empty,
							Text.Get("SeqMapStatusCheck_857") + DataManager.user.player.cardMax + Text.Get("SeqMapStatusCheck_858"),
							true, false);
							_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
						}
						else if (res == DP_RESULT.ERR_USER_OVER_CARD_MAX_LIMIT)
						{
							msg = Text.Get("SeqMapStatusCheck_847");
							msg = msg + Text.Get("SeqMapStatusCheck_868");
							
							CreateCommonDialog();
							_commonDialog.SetCommonDialog((System.Boolean ret) => {
								
								DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
								if(this == null) {
									return;
								}
								DismissCommonDialog();
								SequenceManager.ChangeSequence("Compose");
							},
							PanelCommonDialog.TitleType.None,
							string.Empty,
							msg,
							true, false);
							_commonDialog.SetOKButtonTxt(Text.Get("SeqMapStatusCheck_v2_529"));
						}
						else
						{
							ErrorStoneShortage();
						}
					});
				}
				else
				{
					SoundManager.GetSePlayer().PlaySE(SeDef.SE_CANCEL);
				}
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			msg,
			true, true);
			_commonDialog.SetOKButtonTxt(Text.Get("SeqMapStatusCheck_850"));
			_commonDialog.SetCancelButtonTxt(Text.Get("SeqLottery_697"));
		}
	}
	
	/// <summary>
	/// Consumes the item on the server. Success runs the pending quest and marks the recovery as
	/// done. Failure shows an error that names the item when one was offered, and its OK runs the
	/// stamina check again for the selected quest.
	/// </summary>
	void UseItem(ItemCode itemCode)
	{
		_shopPurchased = false;
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.useItem((DP_RESULT res) => {
			SequenceManager.ShowProgressIcon(false);
			
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			DismissCommonDialog();
			if (res == DP_RESULT.SUCCESS)
			{
				UseAP();
				_shopPurchased = true;
			}
			else
			{
				String err_msg = Text.Get("SeqMapStatusCheck_859" ) + ((int)res) + ")";
				if (_usedRecoverItem.Length > 0)	// masterpieceとstaminaグレードアップ
				{
					err_msg = _usedRecoverItem + Text.Get("SeqMapStatusCheck_860");
				}
				
				SequenceManager.SetErrorWindow((bool isOK) => {
					
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null) {
						return;
					}
					bool isFever = false;
					if (DataManager.gameinfo.cover != null && DataManager.gameinfo.cover.isPlayable && DataManager.cover.feverMode != FeverType.None)
					{
						isFever = true;
					}
					float apRate = DataManager.various.GetAPBonus(_selectedQuest.quest_id);
					int stamina = (int)((float)_selectedQuest.stamina * apRate);
					CheckAP(stamina, isFever);
				}, 
				err_msg,
				Text.Get("U_Panel_Common_17"), null);
			}
		}, (int)itemCode);
	}
	
	/// <summary>
	/// Success and the full-stamina reply both continue to the pending quest, the latter after an
	/// error window. Any other failure cancels the selection.
	/// </summary>
	void RecoverAP(ITEMUSE_TYPE recovertype)
	{
		_shopPurchased = false;
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.recoverAP((DP_RESULT res) => {
			SequenceManager.ShowProgressIcon(false);
			
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			DismissCommonDialog();
			
			if (res == DP_RESULT.SUCCESS)
			{
				UseAP();
				_shopPurchased = true;
			}
			else if (res == DP_RESULT.ERR_USER_FULL_STAMINA)
			{
				SequenceManager.SetErrorWindow((bool isOK) => {
					
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null) {
						return;
					}
					UseAP();
				}, 
				Text.Get("SeqMapStatusCheck_861")
				+_usedRecoverItem
				+Text.Get("SeqMapStatusCheck_837"),
				Text.Get("U_Panel_Common_17"), null);
			}
			else
			{
				SequenceManager.SetErrorWindow((bool isOK) => {
					
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null) {
						return;
					}
					RecoverAPCancel();
				}, 
				_usedRecoverItem
				+Text.Get("SeqMapStatusCheck_862"),
				Text.Get("U_Panel_Common_17"), null);
			}
		}, recovertype);
	}
	
	/// <summary>
	/// Success and the full-power reply both continue to the pending raid, the latter after an
	/// error window. Any other failure cancels the town selection.
	/// </summary>
	void RecoverSoul(ITEMUSE_TYPE recovertype)
	{
		_shopPurchased = false;
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.recoverBP((DP_RESULT res) => {
			SequenceManager.ShowProgressIcon(false);
			
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			if (res == DP_RESULT.SUCCESS)
			{
				UseSoul();
				_shopPurchased = true;
			}
			else if (res == DP_RESULT.ERR_USER_FULL_POWER)
			{
				SequenceManager.SetErrorWindow((bool isOK) => {
					
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null) {
						return;
					}
					UseSoul();
				}, 
				Text.Get("SeqMapStatusCheck_863")
				+_usedRecoverItem
				+Text.Get("SeqMapStatusCheck_837"),
				Text.Get("U_Panel_Common_17"), null);
			}
			else
			{
				SequenceManager.SetErrorWindow((bool isOK) => {
					
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if(this == null) {
						return;
					}
					RecoverSoulCancel();
				}, 
				_usedRecoverItem
				+Text.Get("SeqMapStatusCheck_864"),
				Text.Get("U_Panel_Common_17"), null);
			}
		}, recovertype);
	}
	
	/// <summary>
	/// Tells the player they lack stones, adding the purchase hint only when purchases are allowed.
	/// OK dismisses the dialog with the touch sound.
	/// </summary>
	void ErrorStoneShortage()
	{
		CreateCommonDialog();
		string mes = Text.Get("SeqMapStatusCheck_865");
		if (DataManager.gameinfo.settings.purchase)
		{
			mes = mes + Text.Get("SeqMapStatusCheck_866");
		}
		_commonDialog.SetCommonDialog((bool res) => {
			
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if(this == null) {
				return;
			}
			DismissCommonDialog(SeDef.SE_TOUCH);
		},
		PanelCommonDialog.TitleType.None,
		string.Empty,
		mes,
		true, false);
		_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
	}
}
