/*
 * Builds and runs an area map screen on an NGUI panel. It loads the area texture and spawns
 * landmark, gauntlet and path icons from DataManager area data. It places the character icon and
 * reacts to landmark and route target selections. CreateAreaMap or CreatePVPAreaMap must run
 * first; they fill the icon lists and set _state, which callers read through GetCurrentState to
 * choose the next step. Animation runs each frame in Update as a state machine on _effectState: it
 * moves the character along a MapPath, then shows a target banner or a route-open effect, and the
 * character's last landmark or route is saved in PlayerPrefs per area so it can be restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelAreaMap : MonoBehaviour
{
	/// <summary>
	/// Phase of the map reported by GetCurrentState. Update is idle, the Select* values record what
	/// was picked, PlayingEffects marks a running animation, and Max means nothing is built (set in
	/// Awake and DestroyMapItems).
	/// </summary>
	public enum AreaMapState
	{
		PlayingEffects,
		Update,
		SelectLandmark,
		SelectGauntletLandmark,
		SelectGauntletOpponent,
		SelectGauntletTreasure,
		CardNumOver,
		CheckAP,
		SelectItem,
		SelectBattleTarget,
		TreasureGet,
		GauntletTreasureGet,
		SelectBlacksmith,
		SelectArena,
		Max
	}

	/// <summary>
	/// Step of the per-frame animation driven by Update; Max means no animation is in progress.
	/// </summary>
	public enum EffectState
	{
		CharaMoving,
		CharaMovingGauntlet,
		TargetEffect,
		TargetInfo,
		RouteEffect,
		RouteOpenEffect,
		NewBarOpen,
		Max
	}

	public UIPanel _panelMap;

	public UITexture _mapTex;

	public GameObject _nullAreaName;

	public UILabel _areaName;

	public GameObject _mapDragRoot;

	public CharaIcon _charaIcon;

	public GameObject _rootPath;

	public GameObject _rootLandmark;

	public GameObject _rootMapItems;

	public GameObject _nullPanelName;

	public GameObject _nullEffect;

	public GameObject _nullEffectEvent;

	public UISprite _eventEffectSprite;

	public GameObject _nullMapBase;

	/// <summary>
	/// Found by name in the scene on the first CreateAreaMap or CreatePVPAreaMap call and reused
	/// afterwards.
	/// </summary>
	private MapTextureManager _mapTexManager;

	/// <summary>
	/// True from the start of a texture load until LoadMapTexture has applied the texture.
	/// </summary>
	private bool _isLoadingTexture;

	private UIDragObject _dragObj;

	private BoxCollider _mapCollider;

	private daAreaInfo _areaInfo;

	private PanelQuestDigest _digestPanel;

	private List<LandmarkIcon> _landmarkList;

	private List<GauntletOpponentIcon> _gauntletOpponentList;

	public List<GauntletTreasureIcon> _gauntletTreasureList;

	private List<MapPath> _pathList;

	private List<TargetIcon> _targetList;

	/// <summary>
	/// Parent objects for spawned icons. They are created lazily under the root objects, destroyed
	/// in DestroyMapItems and reset to null there.
	/// </summary>
	private GameObject _nullTowns;

	private GameObject _nullPath;

	private GameObject _nullTargetIcon;

	private AreaMapState _state;

	private int _areaID;

	/// <summary>
	/// Place id of the last open landmark chosen in SelectTown, or -1 when none.
	/// </summary>
	private int _selectedTownID;

	/// <summary>
	/// Route target being acted on. Set by SelectTarget or CreateOpenTargets; cleared when its
	/// route-open effect starts or in ClearSelectedState.
	/// </summary>
	private TargetIcon _currentTarget;

	/// <summary>
	/// Set by CheckRouteOpen when the newly opened landmark has a gacha; read once the route-open
	/// effect ends to show a notice.
	/// </summary>
	private bool _bInformNewGacha;

	/// <summary>
	/// Path walked while claiming a gauntlet treasure; cleared by SetEffectRouteOpen when the walk
	/// ends.
	/// </summary>
	private MapPath _currentGauntletPath;

	private EffectState _effectState;

	/// <summary>
	/// Seconds left in the RouteEffect and RouteOpenEffect waits, counted down by Time.deltaTime.
	/// </summary>
	private float _counter;

	/// <summary>
	/// Map size in panel units, taken from the area's sx and sy; used for the clip range and the
	/// clamp in AdjustMapPos.
	/// </summary>
	private float _mapWidth;

	private float _mapHeight;

	private GameObject _nullCommonDialog;

	private PanelCommonDialog _commonDialog;

	/// <summary>
	/// Banner sprite names indexed by the integer value of the current target's RouteStepType in
	/// Update, so only types whose value is 0 to 2 can reach TargetEffect.
	/// </summary>
	private readonly string[] _targetInfoTex = new string[3]
	{
		"main_gui_logo_map_Quest_01",
		"main_gui_logo_map_Battle_01",
		"main_gui_logo_map_Bonus_01"
	};

	/// <summary>
	/// Makes LoadMapTexture rebuild the texture geometry only on the first load.
	/// </summary>
	private bool _firstTime = true;

	/// <summary>
	/// Static, so all instances share it and it survives a reload of the map. While true,
	/// CheckRouteOpen may choose the last played quest's route for the open animation. It is
	/// cleared once that animation ends or cannot play, and ExecTreasure sets it again.
	/// </summary>
	public static bool _setRouteOpenEffect = true;

	/// <summary>
	/// Area and place ids of a landmark that CreateAreaMap hides, together with its routes, unless
	/// the place is enabled or IsSpLotteryExist finds events on those routes.
	/// </summary>
	private readonly int _spLotteryAreaId = 4;

	private readonly int _spLotteryPlaceId = 9;

	/// <summary>
	/// Character position. A _lastToId of -1 means standing on landmark _lastFromId, both set means
	/// on the route between them, and -1 for both means unknown. Mirrored into PlayerPrefs keys
	/// such as LastFrom4 and LastTo4 for area 4.
	/// </summary>
	private int _lastFromId = -1;

	private int _lastToId = -1;

	/// <summary>
	/// Resets to the empty state. Max in both state fields and -1 in _areaID make the next
	/// CreateAreaMap or CreatePVPAreaMap do a full build.
	/// </summary>
	private void Awake()
	{
		_mapTexManager = null;
		_mapTex.mainTexture = null;
		_mapTex.enabled = false;
		_isLoadingTexture = false;
		_dragObj = _nullMapBase.GetComponent<UIDragObject>();
		_mapCollider = _nullMapBase.GetComponent<BoxCollider>();
		_digestPanel = null;
		_landmarkList = new List<LandmarkIcon>();
		_gauntletOpponentList = new List<GauntletOpponentIcon>();
		_gauntletTreasureList = new List<GauntletTreasureIcon>();
		_pathList = new List<MapPath>();
		_targetList = new List<TargetIcon>();
		_nullTowns = null;
		_nullPath = null;
		_nullTargetIcon = null;
		_state = AreaMapState.Max;
		_areaID = -1;
		_selectedTownID = -1;
		_bInformNewGacha = false;
		_currentTarget = null;
		_effectState = EffectState.Max;
		_nullCommonDialog = null;
		_commonDialog = null;
		_firstTime = true;
		_nullEffectEvent.SetActive(false);
	}

	/// <summary>
	/// Advances the animation by one frame. An ordinary target runs CharaMoving, TargetEffect,
	/// TargetInfo. An opened route runs CharaMoving, RouteEffect, RouteOpenEffect. A gauntlet
	/// treasure runs CharaMovingGauntlet and then goes straight to Max.
	/// </summary>
	private void Update()
	{
		switch (_effectState)
		{
		case EffectState.CharaMoving:
		{
			// Follows the path's moving edge each frame until the path stops animating, then
			// records where the character stopped.
			if (!(_currentTarget == null))
			{
				MapPath path = _currentTarget.GetPath();
				bool isAnimating = path.IsAnimating();
				Vector3 currentEdgePos = path.GetCurrentEdgePos();
				CharaIcon.CharaType chara = (CharaIcon.CharaType)_areaInfo.chara;
				_charaIcon.SetCharacter(chara, currentEdgePos, true);
				if (!isAnimating)
				{
					_charaIcon.StopCharacter();
					// A route-open walk ends on the destination landmark, so that landmark is
					// opened and becomes the position. Otherwise the character stays on the route
					// between its two ends.
					if (_setRouteOpenEffect)
					{
						_lastFromId = path.GetToID();
						_lastToId = -1;
						SetLandmarkState(_lastFromId, LandmarkIcon.OpenState.Open);
						SetEffectRouteOpen(path, EffectState.CharaMoving);
						_effectState = EffectState.RouteEffect;
					}
					else
					{
						_lastFromId = path.GetFromID();
						_lastToId = path.GetToID();
						_effectState = EffectState.TargetEffect;
					}
					// Saved at once, so a reload puts the character where the walk ended.
					PlayerPrefs.SetInt("LastFrom" + _areaID, _lastFromId);
					PlayerPrefs.SetInt("LastTo" + _areaID, _lastToId);
				}
			}
			break;
		}
		case EffectState.CharaMovingGauntlet:
		{
			// Waits until both the path and the PvP data are present.
			if (_currentGauntletPath == null || DataManager.pvpInfo == null)
			{
				break;
			}
			MapPath currentGauntletPath = _currentGauntletPath;
			bool isAnimating = currentGauntletPath.IsAnimating();
			Vector3 currentEdgePos = currentGauntletPath.GetCurrentEdgePos();
			CharaIcon.CharaType chara = (CharaIcon.CharaType)_areaInfo.chara;
			_charaIcon.SetCharacter(chara, currentEdgePos, true);
			if (!isAnimating)
			{
				_charaIcon.StopCharacter();
				_lastFromId = currentGauntletPath.GetToID();
				_lastToId = -1;
				// Fades out the treasure icon that matches the finished gauntlet state, marks it
				// closed and moves the outer state to GauntletTreasureGet.
				GauntletTreasureIcon gauntletTreasureIcon = SearchForGauntletTreasure(DataManager.pvpInfo.finished_state);
				if (gauntletTreasureIcon != null)
				{
					TweenAlpha itemTweenAlpha = gauntletTreasureIcon.GetItemTweenAlpha();
					if (itemTweenAlpha != null)
					{
						gauntletTreasureIcon.GetItemTweenAlpha().Play(isForward: true);
						gauntletTreasureIcon.SetState(LandmarkIcon.OpenState.Closed);
					}
					_state = AreaMapState.GauntletTreasureGet;
				}
				// With more than one current treasure, the other branch's treasure at the same
				// step is hidden too. Its id has the form step.subStep.subSubStep, with the
				// sub-step flipped by %2+1: 1 becomes 2 and 2 becomes 1. So step 3, sub-step 1,
				// sub-sub-step 2 looks up 3.2.2.
				if (DataManager.pvpInfo.curr_treasures.Length > 1)
				{
					int otherSubStep = DataManager.pvpInfo.FinishedSubStep % 2 + 1;
					int finishedStep = DataManager.pvpInfo.FinishedStep;
					int finishedSubSubStep = (int)DataManager.pvpInfo.FinishedSubSubStep;
					string target = finishedStep + "." + otherSubStep + "." + finishedSubSubStep;
					gauntletTreasureIcon = SearchForGauntletTreasure(target);
					if (gauntletTreasureIcon != null)
					{
						TweenAlpha itemTweenAlpha = gauntletTreasureIcon.GetItemTweenAlpha();
						if (itemTweenAlpha != null)
						{
							gauntletTreasureIcon.GetItemTweenAlpha().Play(isForward: true);
							gauntletTreasureIcon.SetState(LandmarkIcon.OpenState.Closed);
						}
					}
				}
				// Removes the targets on the gauntlet path and plays its open effect. The effect
				// state goes straight to Max, so the RouteEffect wait is not used here.
				SetEffectRouteOpen(currentGauntletPath, EffectState.CharaMovingGauntlet);
				_effectState = EffectState.Max;
			}
			break;
		}
		// Shows the banner for the current target's type; TargetInfo then waits for its animation.
		case EffectState.TargetEffect:
			SoundManager.GetSePlayer().PlaySE("SE_MAP_POINT");
			_nullEffectEvent.SetActive(true);
			_eventEffectSprite.spriteName = _targetInfoTex[(int)_currentTarget.GetTargetType()];
			_effectState = EffectState.TargetInfo;
			break;
		case EffectState.TargetInfo:
			// When the banner animation ends, a treasure target asks the server for its reward,
			// and any other target is handed to the outer flow as SelectBattleTarget.
			if (!_nullEffectEvent.animation.isPlaying)
			{
				_nullEffectEvent.SetActive(false);
				if (_currentTarget.GetTargetType() == RouteStepType.Treasure)
				{
					ExecTreasure();
				}
				else
				{
					_state = AreaMapState.SelectBattleTarget;
				}
				_effectState = EffectState.Max;
			}
			break;
		// Waits the 0.5 s set by SetEffectRouteOpen, then spawns the route-open effect and waits
		// for the length of its clip. The wait is 1.3 s when the clip length is zero or less. The
		// spawned object is destroyed after 3 s whatever the clip length.
		case EffectState.RouteEffect:
			_counter -= Time.deltaTime;
			if (!(_counter <= 0f))
			{
				break;
			}
			GameObject effectObj = NGUITools.AddChild(_nullEffect, Resources.Load("2D/Prefab/Map/Effect_RouteOpen") as GameObject);
			_counter = effectObj.animation.clip.length;
			if (_counter <= 0f)
			{
				_counter = 1.3f;
			}
			UnityEngine.Object.Destroy(effectObj, 3f);
			_effectState = EffectState.RouteOpenEffect;
			break;
		case EffectState.RouteOpenEffect:
			_counter -= Time.deltaTime;
			if (!(_counter <= 0f))
			{
				break;
			}
			// Cleared first so that ClearSelectedState, called here or from the dialog, resets the
			// state to Update.
			_setRouteOpenEffect = false;
			// When CheckRouteOpen found a gacha at the new landmark, a notice is shown and the
			// selection is cleared only when it closes. Update has no case for NewBarOpen, so it
			// stays idle meanwhile.
			if (_bInformNewGacha)
			{
				_bInformNewGacha = false;
				_effectState = EffectState.NewBarOpen;
				CreateCommonDialog();
				_commonDialog.SetCommonDialog(delegate(bool ret)
				{
					// Unity objects compare equal to null once destroyed, so the callback does
					// nothing if the panel is gone when the dialog closes.
					DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
					if (!(this == null))
					{
						SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
						_commonDialog.Dismiss(true);
						_commonDialog = null;
						ClearSelectedState();
					}
				}, PanelCommonDialog.TitleType.Texture, "com_gui_Caption_GachaOpen", Text.Get("PanelAreaMap_703"), true, false);
				_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
			}
			else
			{
				ClearSelectedState();
			}
			break;
		}
	}

	/// <summary>
	/// Polls the texture manager once per frame until it returns the area texture, then applies it.
	/// After that it clears the loading flag and finishes the scene transition, one frame apart. It
	/// is started by name so that Dismiss and DestroyMapItems can stop it with
	/// StopCoroutine(string).
	/// </summary>
	private IEnumerator LoadMapTexture()
	{
		Texture2D map = null;
		while (map == null)
		{
			map = _mapTexManager.GetAreaMapTex();
			yield return null;
		}
		_mapTex.mainTexture = map;
		_mapTex.enabled = true;
		_mapTex.MarkAsChangedLite();
		yield return null;
		if (_firstTime)
		{
			_mapTex.UpdateGeometry(_panelMap, true);
			_firstTime = false;
		}
		_isLoadingTexture = false;
		yield return null;
		SequenceManager.FinishTransition();
		yield return null;
	}

	public bool IsLoadingTexture()
	{
		return _isLoadingTexture;
	}

	/// <summary>
	/// Builds the map for a gauntlet area. It works like CreateAreaMap but also spawns gauntlet
	/// opponent and treasure icons, and reads the saved position only after the routes are built.
	/// The full build runs only when id differs from the loaded area; otherwise only the texture
	/// check and, outside raid towns, the character placement are repeated.
	/// </summary>
	public void CreatePVPAreaMap(int id)
	{
		base.gameObject.SetActive(true);
		if (_digestPanel != null)
		{
			_digestPanel.Dismiss();
		}
		if (_nullPanelName != null)
		{
			_nullPanelName.SetActive(value: false);
		}
		_areaInfo = DataManager.map.getAreaInfo(id);
		GameObject gameObject = null;
		if (_mapTexManager == null)
		{
			gameObject = GameObject.Find("MapTextureManager");
			_mapTexManager = gameObject.GetComponent<MapTextureManager>();
		}
		// Reuses the current texture when its name matches the area's texture name. Otherwise a
		// load starts, and IsLoadingTexture reports true until it ends.
		if (_mapTex.mainTexture != null && _mapTex.mainTexture.name == _areaInfo.tex)
		{
			_mapTex.enabled = true;
			_mapTex.MarkAsChangedLite();
			_isLoadingTexture = false;
		}
		else
		{
			_isLoadingTexture = true;
			_mapTex.enabled = false;
			_mapTexManager.LoadAreaMapTex(_areaInfo.tex);
			StartCoroutine("LoadMapTexture");
		}
		if (id != _areaID)
		{
			_areaID = id;
			// Example: a 1600 by 800 map on a 1136 by 640 screen with manualHeight 640 has a
			// visible width of 1136. That gives clipWidth 1600 + (1600 - 1136) = 2064 and
			// clipHeight 800 + (800 - 640) = 960. AdjustMapPos takes its scroll limits from these
			// values.
			Vector3 mapSize = new Vector3(_areaInfo.sx, _areaInfo.sy, 1f);
			_mapTex.transform.localScale = mapSize;
			_mapCollider.size = mapSize;
			_mapWidth = mapSize.x;
			_mapHeight = mapSize.y;
			float clipHeight = _mapHeight;
			float baseHeight = 640f;
			if (_mapHeight > baseHeight)
			{
				clipHeight += _mapHeight - baseHeight;
			}
			GameObject mapBaseRoot = GameObject.Find("MapBase_Root");
			UIRoot uiRoot = mapBaseRoot.GetComponent<UIRoot>();
			float manualHeight = uiRoot.manualHeight;
			float clipWidth = _mapWidth + (_mapWidth - (float)Screen.width * manualHeight / (float)Screen.height);
			_panelMap.clipRange = new Vector4(0f, 0f, clipWidth, clipHeight);
			_areaName.text = _areaInfo.name;
			if (_nullTowns == null)
			{
				_nullTowns = NGUITools.AddChild(_rootLandmark);
				_nullTowns.name = "Null_Towns";
			}
			_landmarkList.Clear();
			_gauntletOpponentList.Clear();
			_gauntletTreasureList.Clear();
			// During the tutorial the next-quest marker appears only after the CutinMap step.
			QuestDigest questDigest = null;
			if (SequenceManager.IsTutorial())
			{
				TutorialManager.TutorialStep currentTutorialStep = TutorialManager.GetCurrentTutorialStep();
				if (currentTutorialStep > TutorialManager.TutorialStep.CutinMap)
				{
					questDigest = DataManager.quest.nextMainQuest;
				}
			}
			else
			{
				questDigest = DataManager.quest.nextMainQuest;
			}
			// Place that gets the next-quest marker: the destination landmark for a route quest,
			// otherwise the quest's own place. It is -1 when the quest is in another area or there
			// is none.
			int nextPlaceId = -1;
			if (questDigest != null && questDigest.area_id == _areaID)
			{
				nextPlaceId = ((!questDigest.isRouteQuest) ? questDigest.place_id : questDigest.to);
			}
			LandmarkIcon landmarkIcon = null;
			GauntletOpponentIcon gauntletOpponentIcon = null;
			GauntletTreasureIcon gauntletTreasureIcon = null;
			foreach (daPlaceInfo place in _areaInfo.places)
			{
				// Gauntlet opponents and treasures use their own prefabs and lists and skip the
				// landmark setup below.
				if (place.placeType == PlaceType.GauntletOpponent)
				{
					gameObject = NGUITools.AddChild(_nullTowns, Resources.Load("2D/Prefab/PVP/GauntletOppIcon") as GameObject);
					gameObject.name = "GauntletOpp_" + place.placeId;
					gameObject.transform.localPosition = _areaInfo.getLandmarkPos(place.placeId);
					gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
					gauntletOpponentIcon = gameObject.GetComponent<GauntletOpponentIcon>();
					if (gauntletOpponentIcon != null)
					{
						gauntletOpponentIcon.Initialize(base.gameObject, place);
					}
					_gauntletOpponentList.Add(gauntletOpponentIcon);
					continue;
				}
				if (place.placeType == PlaceType.GauntletTreasure)
				{
					gameObject = NGUITools.AddChild(_nullTowns, Resources.Load("2D/Prefab/PVP/GauntletTreasureIcon") as GameObject);
					gameObject.name = "GauntletTreasureIcon_" + place.placeId;
					gameObject.transform.localPosition = _areaInfo.getLandmarkPos(place.placeId);
					gauntletTreasureIcon = gameObject.GetComponent<GauntletTreasureIcon>();
					if (gauntletTreasureIcon != null)
					{
						gauntletTreasureIcon.Initialize(_mapTexManager, base.gameObject, place);
					}
					_gauntletTreasureList.Add(gauntletTreasureIcon);
					continue;
				}
				gameObject = NGUITools.AddChild(_nullTowns, Resources.Load("2D/Prefab/Map/LandmarkIcon") as GameObject);
				gameObject.name = "Landmark_" + place.placeId;
				gameObject.transform.localPosition = _areaInfo.getLandmarkPos(place.placeId);
				landmarkIcon = gameObject.GetComponent<LandmarkIcon>();
				landmarkIcon.Initialize(base.gameObject, place, _dragObj.target);
				if (nextPlaceId == place.placeId)
				{
					landmarkIcon.SetNextIcon(true, _rootMapItems);
				}
				else
				{
					landmarkIcon.SetNextIcon(false, null);
				}
				// Outside the tutorial, a landmark holding any quest of type Other shows the event
				// effect; one match is enough.
				if (!SequenceManager.IsTutorial())
				{
					QuestDigest[] quests = place.getQuests();
					if (quests != null)
					{
						foreach (QuestDigest quest in quests)
						{
							if (quest.type == QuestType.Other)
							{
								landmarkIcon.SetEventEffect();
								break;
							}
						}
					}
				}
				_landmarkList.Add(landmarkIcon);
			}
			if (_nullPath == null)
			{
				_nullPath = NGUITools.AddChild(_rootPath);
				_nullPath.name = "Null_Path";
			}
			// On a rebuild, the old target icons are destroyed before new ones are created for the
			// new routes.
			if (_nullTargetIcon == null)
			{
				_nullTargetIcon = NGUITools.AddChild(_rootMapItems);
				_nullTargetIcon.name = "Null_TargetIcon";
			}
			else
			{
				foreach (TargetIcon target in _targetList)
				{
					target.DestroyItem();
				}
				_targetList.Clear();
			}
			// Update doubles as a flag while routes are processed. The first enabled, event-free
			// route that CheckRouteOpen accepts switches it to PlayingEffects, and later routes
			// then take the else branch and open fully.
			_state = AreaMapState.Update;
			MapPath mapPath = null;
			float openRatio = 0f;
			bool routeOpen = false;
			foreach (daRouteInfo route in _areaInfo.routes)
			{
				route.getPathInfo(out var fromPt, out var toPt, out var stepInterval, out var angle);
				gameObject = NGUITools.AddChild(_nullPath, Resources.Load("2D/Prefab/Map/MapPath") as GameObject);
				gameObject.name = "Path_" + route.from + "_" + route.to;
				gameObject.transform.localPosition = fromPt;
				gameObject.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
				mapPath = gameObject.GetComponent<MapPath>();
				mapPath.Initialize(route, fromPt, toPt, stepInterval);
				openRatio = 0f;
				// Open ratio per route: an enabled route is fully open (1) unless it is the route
				// being opened now, which starts at its last created target's ratio. A disabled
				// route with events opens up to its last cleared target; a disabled route without
				// events stays at 0.
				if (route.enable)
				{
					if (_state == AreaMapState.Update && route.events == 0)
					{
						routeOpen = CheckRouteOpen(route);
						if (routeOpen && DataManager.quest.lastPlayedQuest != null)
						{
							int stepMax = DataManager.quest.lastPlayedQuest.stepMax;
							openRatio = CreateOpenTargets(mapPath, stepMax);
							_state = AreaMapState.PlayingEffects;
						}
						else
						{
							openRatio = 1f;
						}
					}
					else
					{
						openRatio = 1f;
						if (route.events > 0)
						{
							CreateTarget(route, mapPath);
						}
					}
				}
				else if (route.events > 0)
				{
					openRatio = CreateTarget(route, mapPath);
				}
				// Set with false here, while WalkToGoalPt and EnableNextTarget pass true before
				// Update polls IsAnimating.
				mapPath.SetOpenPathRatio(openRatio, false);
				_pathList.Add(mapPath);
			}
			// Read after the routes exist, because RestoreCharaPos searches _pathList.
			_lastFromId = PlayerPrefs.GetInt("LastFrom" + id, -1);
			_lastToId = PlayerPrefs.GetInt("LastTo" + id, -1);
			RestoreCharaPos();
			// When a route is being opened, the character walks that path. Otherwise no open
			// effect can play now, so the flag is cleared.
			if (_state == AreaMapState.PlayingEffects)
			{
				WalkToGoalPt();
			}
			else
			{
				_setRouteOpenEffect = false;
			}
		}
		else if (!SeqMap.isRaidTown)
		{
			RestoreCharaPos();
		}
	}

	/// <summary>
	/// Builds the map for an ordinary area. The order matters: landmarks, then paths and targets,
	/// then the character, whose restore step searches _pathList, and last the walk if a route is
	/// being opened. As in CreatePVPAreaMap, the full build runs only when the area id changes.
	/// </summary>
	public void CreateAreaMap(int id)
	{
		base.gameObject.SetActive(true);
		if (_digestPanel != null)
		{
			_digestPanel.Dismiss();
		}
		_areaInfo = DataManager.map.getAreaInfo(id);
		GameObject gameObject = null;
		if (_mapTexManager == null)
		{
			gameObject = GameObject.Find("MapTextureManager");
			_mapTexManager = gameObject.GetComponent<MapTextureManager>();
		}
		if (_mapTex.mainTexture != null && _mapTex.mainTexture.name == _areaInfo.tex)
		{
			_mapTex.enabled = true;
			_mapTex.MarkAsChangedLite();
			_isLoadingTexture = false;
		}
		else
		{
			_isLoadingTexture = true;
			_mapTex.enabled = false;
			_mapTexManager.LoadAreaMapTex(_areaInfo.tex);
			StartCoroutine("LoadMapTexture");
		}
		if (id != _areaID)
		{
			// Read before the build; PlayerPrefs returns -1 when this area has no saved position
			// yet.
			_lastFromId = PlayerPrefs.GetInt("LastFrom" + id, -1);
			_lastToId = PlayerPrefs.GetInt("LastTo" + id, -1);
			_areaID = id;
			Vector3 mapSize = new Vector3(_areaInfo.sx, _areaInfo.sy, 1f);
			_mapTex.transform.localScale = mapSize;
			_mapCollider.size = mapSize;
			_mapWidth = mapSize.x;
			_mapHeight = mapSize.y;
			float clipHeight = _mapHeight;
			float baseHeight = 640f;
			if (_mapHeight > baseHeight)
			{
				clipHeight += _mapHeight - baseHeight;
			}
			GameObject mapBaseRoot = GameObject.Find("MapBase_Root");
			UIRoot uiRoot = mapBaseRoot.GetComponent<UIRoot>();
			float manualHeight = uiRoot.manualHeight;
			float clipWidth = _mapWidth + (_mapWidth - (float)Screen.width * manualHeight / (float)Screen.height);
			_panelMap.clipRange = new Vector4(0f, 0f, clipWidth, clipHeight);
			_areaName.text = _areaInfo.name;
			LandmarkIcon landmarkIcon = null;
			if (_nullTowns == null)
			{
				_nullTowns = NGUITools.AddChild(_rootLandmark);
				_nullTowns.name = "Null_Towns";
			}
			_landmarkList.Clear();
			QuestDigest questDigest = null;
			if (SequenceManager.IsTutorial())
			{
				TutorialManager.TutorialStep currentTutorialStep = TutorialManager.GetCurrentTutorialStep();
				if (currentTutorialStep > TutorialManager.TutorialStep.CutinMap)
				{
					questDigest = DataManager.quest.nextMainQuest;
				}
			}
			else
			{
				questDigest = DataManager.quest.nextMainQuest;
			}
			int nextPlaceId = -1;
			if (questDigest != null && questDigest.area_id == _areaID)
			{
				nextPlaceId = ((!questDigest.isRouteQuest) ? questDigest.place_id : questDigest.to);
			}
			bool spLotteryShown = false;
			foreach (daPlaceInfo place in _areaInfo.places)
			{
				// The lottery landmark and its routes are left out unless the place is enabled or
				// a route touching it has events. spLotteryShown carries that decision into the
				// route loop.
				if (_areaInfo.areaId == _spLotteryAreaId && place.placeId == _spLotteryPlaceId)
				{
					spLotteryShown = (place.enable || IsSpLotteryExist(_areaInfo));
					if (!spLotteryShown)
					{
						continue;
					}
				}
				gameObject = NGUITools.AddChild(_nullTowns, Resources.Load("2D/Prefab/Map/LandmarkIcon") as GameObject);
				gameObject.name = "Landmark_" + place.placeId;
				gameObject.transform.localPosition = _areaInfo.getLandmarkPos(place.placeId);
				landmarkIcon = gameObject.GetComponent<LandmarkIcon>();
				landmarkIcon.Initialize(base.gameObject, place, _dragObj.target);
				if (nextPlaceId == place.placeId)
				{
					landmarkIcon.SetNextIcon(true, _rootMapItems);
				}
				else
				{
					landmarkIcon.SetNextIcon(false, null);
				}
				if (!SequenceManager.IsTutorial())
				{
					QuestDigest[] quests = place.getQuests();
					if (quests != null)
					{
						foreach (QuestDigest quest in quests)
						{
							if (quest.type == QuestType.Other)
							{
								landmarkIcon.SetEventEffect();
								break;
							}
						}
					}
				}
				_landmarkList.Add(landmarkIcon);
			}
			if (_nullPath == null)
			{
				_nullPath = NGUITools.AddChild(_rootPath);
				_nullPath.name = "Null_Path";
			}
			if (_nullTargetIcon == null)
			{
				_nullTargetIcon = NGUITools.AddChild(_rootMapItems);
				_nullTargetIcon.name = "Null_TargetIcon";
			}
			else
			{
				foreach (TargetIcon target in _targetList)
				{
					target.DestroyItem();
				}
				_targetList.Clear();
			}
			_state = AreaMapState.Update;
			MapPath mapPath = null;
			float openRatio = 0f;
			bool routeOpen = false;
			foreach (daRouteInfo route in _areaInfo.routes)
			{
				if (_areaInfo.areaId == _spLotteryAreaId && ((route.to == _spLotteryPlaceId || route.from == _spLotteryPlaceId) && !spLotteryShown))
				{
					continue;
				}
				route.getPathInfo(out var fromPt, out var toPt, out var stepInterval, out var angle);
				gameObject = NGUITools.AddChild(_nullPath, Resources.Load("2D/Prefab/Map/MapPath") as GameObject);
				gameObject.name = "Path_" + route.from + "_" + route.to;
				gameObject.transform.localPosition = fromPt;
				gameObject.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
				mapPath = gameObject.GetComponent<MapPath>();
				mapPath.Initialize(route, fromPt, toPt, stepInterval);
				openRatio = 0f;
				if (route.enable)
				{
					if (_state == AreaMapState.Update && route.events == 0)
					{
						routeOpen = CheckRouteOpen(route);
						if (routeOpen && DataManager.quest.lastPlayedQuest != null)
						{
							int stepMax = DataManager.quest.lastPlayedQuest.stepMax;
							openRatio = CreateOpenTargets(mapPath, stepMax);
							_state = AreaMapState.PlayingEffects;
						}
						else
						{
							openRatio = 1f;
						}
					}
					else
					{
						openRatio = 1f;
						if (route.events > 0)
						{
							CreateTarget(route, mapPath);
						}
					}
				}
				else if (route.events > 0)
				{
					openRatio = CreateTarget(route, mapPath);
				}
				mapPath.SetOpenPathRatio(openRatio, false);
				_pathList.Add(mapPath);
			}
			RestoreCharaPos();
			if (_state == AreaMapState.PlayingEffects)
			{
				WalkToGoalPt();
			}
			else
			{
				_setRouteOpenEffect = false;
			}
		}
		else if (!SeqMap.isRaidTown)
		{
			RestoreCharaPos();
		}
	}

	/// <summary>
	/// True when any route of the area starts or ends at the lottery place and has events; false
	/// otherwise.
	/// </summary>
	private bool IsSpLotteryExist(daAreaInfo areaInfo)
	{
		List<daRouteInfo> routes = areaInfo.routes;
		for (int i = 0; i < routes.Count; i++)
		{
			if ((routes[i].from == _spLotteryPlaceId || routes[i].to == _spLotteryPlaceId) && routes[i].events > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Places the character icon from _lastFromId and _lastToId and scrolls the map to it. A route
	/// position counts only if the path exists and is partly open; the character then stands on its
	/// moving edge, facing right when the destination lies to the right. A landmark position counts
	/// only if that place is enabled. Failing both, it uses the saved landmark, then the place with
	/// the smallest id.
	/// </summary>
	private void RestoreCharaPos()
	{
		Vector3 position = Vector3.zero;
		int charaDirection = -1;
		bool posFound = false;
		if (_lastFromId >= 0 && _lastToId >= 0)
		{
			MapPath mapPath = _pathList.Find((MapPath p) => p.isMatch(_lastFromId, _lastToId));
			if (mapPath != null)
			{
				if (mapPath.GetOpenPathRatio() > 0f)
				{
					position = mapPath.GetCurrentEdgePos();
					if (_areaInfo.getLandmarkPos(mapPath.GetToID()).x > position.x)
					{
						charaDirection = 1;
					}
					posFound = true;
				}
				else
				{
					// The route is not open at all, so the character stands on its start landmark.
					daPlaceInfo place = _areaInfo.getPlace(_lastFromId);
					if (place != null && place.enable)
					{
						position = _areaInfo.getLandmarkPos(_lastFromId);
						posFound = true;
					}
				}
			}
		}
		else if (_lastToId < 0 && _lastFromId >= 0)
		{
			daPlaceInfo place = _areaInfo.getPlace(_lastFromId);
			if (place != null && place.enable)
			{
				position = _areaInfo.getLandmarkPos(_lastFromId);
				posFound = true;
			}
		}
		if (!posFound)
		{
			// Gauntlet areas key the saved position by the sub-area id rather than the area id.
			_lastFromId = ((SeqMap._currentMapType != SeqMap.MapType.GauntletArea) ? PlayerPrefs.GetInt("LastFrom" + _areaInfo.areaId, -1) : PlayerPrefs.GetInt("LastFrom" + SeqMap._currentSubAreaID, -1));
			if (_lastFromId < 0)
			{
				// Example: places with ids 5, 2 and 7 give minIndex 1 and a start at place 2.
				int minPlaceId = int.MaxValue;
				int minIndex = 0;
				int index = 0;
				foreach (daPlaceInfo place in _areaInfo.places)
				{
					if (place.placeId < minPlaceId)
					{
						minIndex = index;
						minPlaceId = place.placeId;
					}
					index++;
				}
				_lastFromId = _areaInfo.places[minIndex].placeId;
			}
			_lastToId = -1;
			position = _areaInfo.getLandmarkPos(_lastFromId);
		}
		CharaIcon.CharaType chara = (CharaIcon.CharaType)_areaInfo.chara;
		_charaIcon.SetCharacter(chara, position);
		_charaIcon.SetCharaDirection(charaDirection);
		AdjustMapPos(position);
		// Gauntlet positions are not written back here.
		if (SeqMap._currentMapType != SeqMap.MapType.GauntletArea)
		{
			PlayerPrefs.SetInt("LastFrom" + _areaID, _lastFromId);
			PlayerPrefs.SetInt("LastTo" + _areaID, _lastToId);
		}
	}

	/// <summary>
	/// Scrolls the drag root so that charaPos is centred, clamped so the map stays within the clip
	/// area. limitX is half the map width minus the visible width: with a 2064-wide clip and a
	/// 1600-wide map it is 1032 - 800 = 232, so a character at x = 600 gives posX -600, clamped to
	/// -232. limitY is zero for maps 640 high or less. Any SpringPosition on the root is disabled
	/// first, so the root stays at the new position.
	/// </summary>
	private void AdjustMapPos(Vector3 charaPos)
	{
		SpringPosition springPos = _mapDragRoot.GetComponent<SpringPosition>();
		if (springPos != null)
		{
			springPos.enabled = false;
		}
		Vector4 clipRange = _panelMap.clipRange;
		float limitX = clipRange.z / 2f - _mapWidth / 2f;
		float limitY = clipRange.w / 2f - _mapHeight / 2f;
		float posX = 0f - charaPos.x;
		if (posX > limitX)
		{
			posX = limitX;
		}
		if (posX < 0f - limitX)
		{
			posX = 0f - limitX;
		}
		float posY = 0f - charaPos.y;
		if (posY > limitY)
		{
			posY = limitY;
		}
		if (posY < 0f - limitY)
		{
			posY = 0f - limitY;
		}
		_mapDragRoot.transform.localPosition = new Vector3(posX, posY, 0f);
	}

	public void BringIn()
	{
		base.gameObject.SetActive(value: true);
	}

	/// <summary>
	/// Hides the panel and stops a pending texture load. The built icons are kept, so reopening the
	/// same area skips the rebuild.
	/// </summary>
	public void Dismiss()
	{
		StopCoroutine("LoadMapTexture");
		base.gameObject.SetActive(value: false);
	}

	public void HideAreaName(bool hide)
	{
		_nullAreaName.SetActive(!hide);
	}

	/// <summary>
	/// Tears down everything the create methods built and resets the state as in Awake, so the next
	/// create call does a full build. Landmark icons are destroyed one by one; path, target and
	/// gauntlet icons go with their parent objects.
	/// </summary>
	public void DestroyMapItems()
	{
		StopCoroutine("LoadMapTexture");
		base.gameObject.SetActive(value: false);
		if (_digestPanel != null)
		{
			_digestPanel.Dismiss();
			_digestPanel.DestroyItems();
		}
		_mapTex.enabled = false;
		_mapTex.mainTexture = null;
		foreach (LandmarkIcon landmark in _landmarkList)
		{
			landmark.DestroyIcon();
		}
		_landmarkList.Clear();
		_gauntletOpponentList.Clear();
		_gauntletTreasureList.Clear();
		NGUITools.Destroy(_nullTowns);
		_nullTowns = null;
		NGUITools.Destroy(_nullPath);
		_nullPath = null;
		_pathList.Clear();
		NGUITools.Destroy(_nullTargetIcon);
		_nullTargetIcon = null;
		_targetList.Clear();
		_state = AreaMapState.Max;
		_areaID = -1;
		_selectedTownID = -1;
		_currentTarget = null;
		_effectState = EffectState.Max;
	}

	public AreaMapState GetCurrentState()
	{
		return _state;
	}

	public int GetSelectedLandmark()
	{
		return _selectedTownID;
	}

	/// <summary>
	/// Null when no target is selected.
	/// </summary>
	public QuestDigest GetSelectedQuest()
	{
		if (_currentTarget == null)
		{
			return null;
		}
		return _currentTarget.GetRouteInfo().getQuest();
	}

	public RouteStepType GetTargetType()
	{
		if (_currentTarget == null)
		{
			return RouteStepType.None;
		}
		return _currentTarget.GetTargetType();
	}

	/// <summary>
	/// Read from map data; this panel holds no copy of its own.
	/// </summary>
	public ItemDetail GetEarnedItem()
	{
		return DataManager.map.lastRouteTreasure;
	}

	/// <summary>
	/// Returns the map to idle after the outer flow is done with a selection. If a relogin check is
	/// pending, the Map sequence is restarted instead. Otherwise it undoes what the chosen state
	/// left behind. While _setRouteOpenEffect is set it keeps the current states, so a queued route
	/// walk can play.
	/// </summary>
	public void ClearSelectedState()
	{
		PanelMissionBase._selectedQuestMission = -1;
		if (SeqMap._checkReloginAfter)
		{
			_state = AreaMapState.Max;
			SequenceManager.ChangeSequence("Map");
			return;
		}
		DataManager.quest.updateMap();
		if ((_state == AreaMapState.SelectItem || _state == AreaMapState.CardNumOver) && _currentTarget != null)
		{
			_currentTarget.EnableCollider(enable: true);
		}
		else if (_state == AreaMapState.SelectBattleTarget)
		{
			_currentTarget.SetState(TargetIcon.TargetState.Active);
			MapPath path = _currentTarget.GetPath();
			daRouteInfo routeInfo = path.GetRouteInfo();
			if (path.GetOpenPathRatio() < 1f)
			{
				int index = -1;
				float openPathRatio = 0f;
				if (routeInfo.stepNow > 0)
				{
					for (int i = 0; i < _targetList.Count - 1; i++)
					{
						if (_targetList[i + 1] == _currentTarget)
						{
							index = i;
							break;
						}
					}
					if (index >= 0)
					{
						openPathRatio = _targetList[index].GetRatio();
					}
				}
				path.SetOpenPathRatio(openPathRatio, false);
			}
			_lastFromId = path.GetFromID();
			_lastToId = path.GetToID();
			_currentTarget.EnableCollider(enable: true);
		}
		else if (_state == AreaMapState.TreasureGet)
		{
			EnableNextTarget();
		}
		if (!_setRouteOpenEffect)
		{
			_state = AreaMapState.Update;
			_effectState = EffectState.Max;
			_currentTarget = null;
		}
		_selectedTownID = -1;
	}

	/// <summary>
	/// Tells the player that the cover event has ended. On close it clears the current area and
	/// town and reloads the Map sequence on the world map.
	/// </summary>
	private void ShowCoverEventIsOver()
	{
		CreateCommonDialog();
		_commonDialog.SetCommonDialog(delegate(bool result)
		{
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if (!(this == null))
			{
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_commonDialog.Dismiss(true);
				_commonDialog = null;
				SeqMap._currentAreaID = -1;
				SeqMap._currentTownID = -1;
				SeqMap._currentMapType = SeqMap.MapType.World;
				SequenceManager.ChangeSequence("Map");
			}
		}, PanelCommonDialog.TitleType.None, string.Empty, Text.Get("PanelAreaMap_704"), true, false);
		_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
	}

	/// <summary>
	/// Handles a landmark selection. objectsArr holds the place info, its LandmarkIcon.OpenState
	/// and, for gauntlet treasures, the treasure icon. Open places set a Select* state for the
	/// outer flow and become the saved position. InfoOnly places show the quest digest panel, and
	/// closed gauntlet and arena places show why they are locked.
	/// </summary>
	private void SelectTown(object[] objectsArr)
	{
		daPlaceInfo placeInfo = objectsArr[0] as daPlaceInfo;
		LandmarkIcon.OpenState openState = (LandmarkIcon.OpenState)objectsArr[1];
		if (SeqMap.isCoverEventArea && !DataManager.gameinfo.cover.isPlayable)
		{
			ShowCoverEventIsOver();
		}
		else if (openState == LandmarkIcon.OpenState.Open)
		{
			bool saveLastPos = true;
			_selectedTownID = placeInfo.placeId;
			switch (placeInfo.placeType)
			{
			case PlaceType.Landmark:
			case PlaceType.BlacksmithQuest:
				_state = AreaMapState.SelectLandmark;
				break;
			case PlaceType.Blacksmith:
				_state = AreaMapState.SelectBlacksmith;
				break;
			case PlaceType.Arena:
				_state = AreaMapState.SelectArena;
				break;
			case PlaceType.GauntletLandmark:
				_state = AreaMapState.SelectGauntletLandmark;
				break;
			case PlaceType.GauntletOpponent:
				// When isWipe() is true, only a notice is shown and the state stays as it was.
				if (DataManager.pvpInfo.isWipe())
				{
					CreateCommonDialog();
					_commonDialog.SetCommonDialog(delegate(bool res)
					{
						_commonDialog.Dismiss(true);
					}, PanelCommonDialog.TitleType.None, string.Empty, Text.Get("PVP_Gauntlet_Wipeout"), true, false);
					return;
				}
				_state = AreaMapState.SelectGauntletOpponent;
				DataManager.pvpInfo.SelectedGauntletPath = placeInfo.gauntletPath;
				// Gauntlet opponent picks are not written to PlayerPrefs.
				saveLastPos = false;
				break;
			case PlaceType.GauntletTreasure:
			{
				GauntletTreasureIcon landmark = objectsArr[2] as GauntletTreasureIcon;
				SelectGauntletTreasure(landmark);
				return;
			}
			default:
				break;
			}
			// Choosing the raid boss town leaves the saved position unchanged.
			if (_selectedTownID != SeqMap._raidBossTownID)
			{
				_lastFromId = _selectedTownID;
				_lastToId = -1;
				if (saveLastPos)
				{
					PlayerPrefs.SetInt("LastFrom" + _areaID, _lastFromId);
					PlayerPrefs.SetInt("LastTo" + _areaID, _lastToId);
				}
			}
			if (placeInfo.placeType != PlaceType.GauntletTreasure)
			{
				_setRouteOpenEffect = false;
			}
		}
		else if (openState == LandmarkIcon.OpenState.InfoOnly)
		{
			// The digest panel is created on first use under the scene's Null_QuestDigest object
			// and reused afterwards.
			if (_digestPanel == null)
			{
				GameObject nullQuestDigest = GameObject.Find("Null_QuestDigest");
				GameObject child = NGUITools.AddChild(nullQuestDigest, Resources.Load("2D/Prefab/Map/Panel_QuestDigest") as GameObject);
				child.name = "Panel_QuestDigest";
				_digestPanel = child.GetComponent<PanelQuestDigest>();
			}
			InitQuestDigest(placeInfo);
		}
		else if (openState == LandmarkIcon.OpenState.Closed)
		{
			string message = string.Empty;
			SeqMap seqMap = UnityEngine.Object.FindObjectOfType<SeqMap>();
			switch (placeInfo.placeType)
			{
			case PlaceType.GauntletLandmark:
			{
				// The message is the closed-status text when status is 0, the rank text when the
				// required rank is above the player's level, and empty otherwise. These dialogs
				// are created under SeqMap's dialog parent and are not tracked in _commonDialog.
				if (DataManager.gameinfo.gauntlet.status == 0)
				{
					message = DataManager.gameinfo.gauntlet.message;
				}
				else if (DataManager.gameinfo.gauntlet.rank > DataManager.user.player.lv)
				{
					message = DataManager.gameinfo.gauntlet.rank_message;
				}
				GameObject dialogObj = NGUITools.AddChild(seqMap._nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				PanelCommonDialog _cmnDialog = dialogObj.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetCommonDialog(delegate(bool result)
				{
					if (result)
					{
						_cmnDialog.Dismiss(true);
					}
				}, PanelCommonDialog.TitleType.None, string.Empty, message, true, false);
				break;
			}
			case PlaceType.Arena:
			{
				if (DataManager.gameinfo.arena.statusv2 == 0)
				{
					message = DataManager.gameinfo.arena.message;
				}
				else if (DataManager.gameinfo.arena.rank > DataManager.user.player.lv)
				{
					message = DataManager.gameinfo.arena.rank_message;
				}
				GameObject dialogObj = NGUITools.AddChild(seqMap._nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				PanelCommonDialog _cmnDialog = dialogObj.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetCommonDialog(delegate(bool result)
				{
					if (result)
					{
						_cmnDialog.Dismiss(true);
					}
				}, PanelCommonDialog.TitleType.None, string.Empty, message, true, false);
				break;
			}
			default:
				break;
			}
		}
	}

	private void SelectGauntletTreasure(GauntletTreasureIcon landmark)
	{
		ExecGauntletTreasure(landmark);
	}

	/// <summary>
	/// Handles a route target selection. A card count above cardMax gives CardNumOver before
	/// anything else. A treasure target starts its walk at once through ExecTarget, and any other
	/// target waits in CheckAP for the outer flow.
	/// </summary>
	private void SelectTarget(TargetIcon target)
	{
		if (SeqMap.isCoverEventArea && !DataManager.gameinfo.cover.isPlayable)
		{
			ShowCoverEventIsOver();
			return;
		}
		_currentTarget = target;
		int cardNum = DataManager.user.player.card.Length;
		int cardMax = DataManager.user.player.cardMax;
		if (cardNum > cardMax)
		{
			_state = AreaMapState.CardNumOver;
		}
		else if (target.GetTargetType() == RouteStepType.Treasure)
		{
			ExecTarget();
		}
		else
		{
			_state = AreaMapState.CheckAP;
		}
	}

	public void SelectItem()
	{
		_state = AreaMapState.SelectItem;
	}

	/// <summary>
	/// Claims a gauntlet treasure from the server. On success it walks the character from its
	/// current landmark to the treasure, but only if a path in _pathList matches that pair. A
	/// maintenance error instead shows the server's msg and text and leaves the map on OK.
	/// </summary>
	public void ExecGauntletTreasure(GauntletTreasureIcon landmark)
	{
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.getPVPTreasure(delegate(object[] res)
		{
			SequenceManager.ShowProgressIcon(false);
			DP_RESULT dpResult = (DP_RESULT)res[0];
			Dictionary<string, object> resDict = res[1] as Dictionary<string, object>;
			if (dpResult == DP_RESULT.SUCCESS)
			{
				// Read when the response arrives, so it is the position at that moment.
				int fromID = _lastFromId;
				int toID = landmark.GetID();
				GauntletTreasureIcon gauntletTreasureIcon = SearchForGauntletTreasure(DataManager.pvpInfo.finished_state);
				if (gauntletTreasureIcon != null)
				{
					// Analytics events are sent only when the treasure icon for the finished state
					// is found.
					GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Gauntlet").SetEventAction("Treasure Claims").SetEventLabel("Gauntlet Stage #" + DataManager.pvpInfo.finished_state)
						.SetEventValue(1L));
					GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Gauntlet").SetEventAction("Treasure Claims").SetEventLabel("Treasure ID #" + gauntletTreasureIcon._pvpTreasureInfo.asset_id)
						.SetEventValue(1L));
					GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Gauntlet").SetEventAction("Claimed Treasure Type #" + gauntletTreasureIcon._pvpTreasureInfo.asset_type_id).SetEventLabel("Claimed Treasure ID #" + gauntletTreasureIcon._pvpTreasureInfo.asset_id)
						.SetEventValue(1L));
					EventTracker.TrackEvent("Gauntlet", "TreasureClaimType", gauntletTreasureIcon._pvpTreasureInfo.asset_type_id.ToString(), gauntletTreasureIcon._pvpTreasureInfo.asset_id.ToString(), 1L);
					EventTracker.TrackEvent("Gauntlet", "TreasureClaimStage", DataManager.pvpInfo.finished_state, gauntletTreasureIcon._pvpTreasureInfo.asset_type_id.ToString(), 1L);
					EventTracker.TrackEventMetaps("Gauntlet Type: " + gauntletTreasureIcon._pvpTreasureInfo.asset_type_id, "TreasureClaimType", 1L);
					EventTracker.TrackEventMetaps("Gauntlet Claim Stage: " + DataManager.pvpInfo.currentStep, "TreasureClaimStage", 1L);
				}
				// The claimed icon stops taking taps.
				if (gauntletTreasureIcon != null && string.Equals(gauntletTreasureIcon.gauntlet_id, DataManager.pvpInfo.finished_state))
				{
					gauntletTreasureIcon.DisableCollider();
				}
				foreach (MapPath path in _pathList)
				{
					if (path.isMatch(fromID, toID))
					{
						_currentGauntletPath = path;
						break;
					}
				}
				if (_currentGauntletPath != null)
				{
					// Opens the path fully with true; Update then follows the walk under
					// CharaMovingGauntlet.
					_currentGauntletPath.SetOpenPathRatio(1f, true);
					_effectState = EffectState.CharaMovingGauntlet;
					_charaIcon.AnimateCharacter();
				}
			}
			else if (dpResult == DP_RESULT.ERR_CODE_GAUNTLET_MAINT)
			{
				string title = string.Empty;
				string message = string.Empty;
				if (resDict.ContainsKey("msg"))
				{
					title = (string)resDict["msg"];
				}
				if (resDict.ContainsKey("text"))
				{
					message = (string)resDict["text"];
				}
				SeqMap seqMap = UnityEngine.Object.FindObjectOfType<SeqMap>();
				GameObject dialogObj = NGUITools.AddChild(seqMap._nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				PanelCommonDialog _cmnDialog = dialogObj.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetCommonDialog(delegate(bool result)
				{
					if (result)
					{
						_cmnDialog.Dismiss(true);
						seqMap.OnTapExit();
					}
				}, PanelCommonDialog.TitleType.CommonBase, title, message, true, false);
			}
		});
	}

	/// <summary>
	/// Marks the current target done and moves the character to it by a jump or a walk. If the
	/// target's ratio is already within the open part of the path, the character is placed there
	/// and the banner plays at once. Otherwise the path opens up to the target and Update follows
	/// the walk. Example: open 0.5 with target 0.75 walks; open 0.75 with target 0.5 jumps.
	/// </summary>
	public void ExecTarget()
	{
		_currentTarget.SetState(TargetIcon.TargetState.Done);
		MapPath path = _currentTarget.GetPath();
		float ratio = _currentTarget.GetRatio();
		float openPathRatio = path.GetOpenPathRatio();
		_lastFromId = path.GetFromID();
		_lastToId = path.GetToID();
		if (ratio <= openPathRatio)
		{
			Vector3 positionOnPath = path.GetPositionOnPath(ratio);
			CharaIcon.CharaType chara = (CharaIcon.CharaType)_areaInfo.chara;
			_charaIcon.SetCharacter(chara, positionOnPath);
			_effectState = EffectState.TargetEffect;
		}
		else
		{
			path.SetOpenPathRatio(ratio);
			_effectState = EffectState.CharaMoving;
			_charaIcon.AnimateCharacter();
		}
		_state = AreaMapState.PlayingEffects;
		// A target walk never turns into a route-open walk.
		_setRouteOpenEffect = false;
	}

	/// <summary>
	/// First target in the Active state, or null.
	/// </summary>
	public GameObject GetActiveTargetIcon()
	{
		foreach (TargetIcon target in _targetList)
		{
			if (target.GetState() == TargetIcon.TargetState.Active)
			{
				return target.gameObject;
			}
		}
		return null;
	}

	public LandmarkIcon GetLandmarkIcon(int placeID)
	{
		foreach (LandmarkIcon landmark in _landmarkList)
		{
			if (landmark.GetID() == placeID)
			{
				return landmark;
			}
		}
		return null;
	}

	public GauntletOpponentIcon GetGauntletOpponentIcon(int placeID)
	{
		foreach (GauntletOpponentIcon gauntletOpponent in _gauntletOpponentList)
		{
			if (gauntletOpponent.GetID() == placeID)
			{
				return gauntletOpponent;
			}
		}
		return null;
	}

	public GauntletTreasureIcon GetGauntletTreasureIcon(int placeID)
	{
		foreach (GauntletTreasureIcon gauntletTreasure in _gauntletTreasureList)
		{
			if (gauntletTreasure.GetID() == placeID)
			{
				return gauntletTreasure;
			}
		}
		return null;
	}

	public bool IsDigestPanelIn()
	{
		if (_digestPanel != null)
		{
			return _digestPanel.IsPanelIn();
		}
		return false;
	}

	public void DismissDigestPanel()
	{
		if (!(_digestPanel == null))
		{
			_digestPanel.Dismiss();
		}
	}

	/// <summary>
	/// Changes only the first landmark with that id.
	/// </summary>
	private void SetLandmarkState(int placeID, LandmarkIcon.OpenState state)
	{
		foreach (LandmarkIcon landmark in _landmarkList)
		{
			if (landmark.GetID() == placeID)
			{
				landmark.SetState(state);
				break;
			}
		}
	}

	/// <summary>
	/// Changes only the first opponent with that id, updating its portrait before its state.
	/// </summary>
	private void SetGauntletOpponentState(int placeID, LandmarkIcon.OpenState state)
	{
		foreach (GauntletOpponentIcon gauntletOpponent in _gauntletOpponentList)
		{
			if (gauntletOpponent.GetID() == placeID)
			{
				gauntletOpponent.SetOpponentPortrait(state);
				gauntletOpponent.SetState(state);
				break;
			}
		}
	}

	/// <summary>
	/// Sets the state of the first treasure icon with that id, then reloads its treasure info and
	/// icon.
	/// </summary>
	private void SetGauntletIconState(int placeID, LandmarkIcon.OpenState state)
	{
		foreach (GauntletTreasureIcon gauntletTreasure in _gauntletTreasureList)
		{
			if (gauntletTreasure.GetID() == placeID)
			{
				gauntletTreasure.SetState(state);
				gauntletTreasure.InitializeTreasureInfo();
				gauntletTreasure.SetIcon();
				break;
			}
		}
	}

	/// <summary>
	/// Asks SeqMap for the next opponents, retrying without limit. It then opens the opponents of
	/// the section after FinishedStep, shows that section's treasures as closed with fresh info,
	/// and refreshes the treasures of the finished section. Example: FinishedStep 2 opens section 3
	/// and refreshes section 2. If the check fails, the map is exited.
	/// </summary>
	public void EnableNextOpponentLandmarks()
	{
		SeqMap seqMap = UnityEngine.Object.FindObjectOfType<SeqMap>();
		seqMap.CheckForOpponents(delegate(bool result)
		{
			if (result)
			{
				int finishedStep = DataManager.pvpInfo.FinishedStep;
				foreach (GauntletOpponentIcon gauntletOpponent in _gauntletOpponentList)
				{
					daPlaceInfo placeInfo = gauntletOpponent.GetPlaceInfo();
					if (placeInfo.gauntletSection == finishedStep + 1)
					{
						SetGauntletOpponentState(placeInfo.placeId, LandmarkIcon.OpenState.Open);
					}
				}
				foreach (GauntletTreasureIcon gauntletTreasure in _gauntletTreasureList)
				{
					daPlaceInfo placeInfo = gauntletTreasure.GetPlaceInfo();
					if (placeInfo.gauntletSection == finishedStep + 1)
					{
						SetGauntletIconState(placeInfo.placeId, LandmarkIcon.OpenState.Closed);
					}
					else if (placeInfo.gauntletSection == finishedStep)
					{
						gauntletTreasure.InitializeTreasureInfo();
						gauntletTreasure.SetIcon();
					}
				}
			}
			else
			{
				seqMap.OnTapExit();
			}
		}, ErrorRetry.Infinite);
	}

	/// <summary>
	/// Runs after a treasure target is collected. If the route is enabled and every step is done,
	/// or it has none, the destination landmark opens. When CheckRouteOpen also accepts the route,
	/// the character walks the rest of it. Otherwise the route's targets get new states by index.
	/// </summary>
	private void EnableNextTarget()
	{
		daRouteInfo routeInfo = _currentTarget.GetRouteInfo();
		int steps = routeInfo.steps;
		int stepNow = routeInfo.stepNow;
		if (routeInfo.enable && (steps == 0 || stepNow == steps))
		{
			SetLandmarkState(routeInfo.to, LandmarkIcon.OpenState.Open);
			MapPath path = _currentTarget.GetPath();
			bool routeOpen = CheckRouteOpen(routeInfo);
			if (routeOpen)
			{
				_charaIcon.AnimateCharacter();
				_effectState = EffectState.CharaMoving;
				_state = AreaMapState.PlayingEffects;
			}
			else
			{
				_setRouteOpenEffect = false;
			}
			path.SetOpenPathRatio(1f, routeOpen);
		}
		else
		{
			TargetIcon.TargetState targetState = TargetIcon.TargetState.Disabled;
			MapPath routePath = _currentTarget.GetPath();
			// Relies on _targetList holding at least steps targets for this path, in creation
			// order, so that index i matches step i. Example: steps 3 and stepNow 1 give Done,
			// Active, Waiting.
			List<TargetIcon> routeTargets = _targetList.FindAll((TargetIcon t) => t.GetPath() == routePath);
			for (int i = 0; i < steps; i++)
			{
				if (i < stepNow)
				{
					targetState = TargetIcon.TargetState.Done;
				}
				else if (i == stepNow)
				{
					targetState = TargetIcon.TargetState.Active;
				}
				else
				{
					targetState = TargetIcon.TargetState.Waiting;
				}
				routeTargets[i].SetState(targetState);
			}
			_setRouteOpenEffect = false;
		}
	}

	/// <summary>
	/// Creates one icon per step, spaced evenly along the path. It returns the ratio of the last
	/// completed step, or 0 if none is done or the route has no events. Example: steps 3 gives
	/// ratios 0.25, 0.5 and 0.75; with stepNow 2 the first two are Done, the third is Active, and
	/// 0.5 is returned.
	/// </summary>
	private float CreateTarget(daRouteInfo route, MapPath path)
	{
		if (route.events == 0)
		{
			return 0f;
		}
		float result = 0f;
		int steps = route.steps;
		GameObject targetObj = null;
		TargetIcon targetIcon = null;
		float ratioStep = 1f / (float)(steps + 1);
		float ratio = 0f;
		int from = route.from;
		int to = route.to;
		int stepNow = route.stepNow;
		for (int i = 0; i < steps; i++)
		{
			ratio += ratioStep;
			targetObj = NGUITools.AddChild(_nullTargetIcon, Resources.Load("2D/Prefab/Map/TargetIcon") as GameObject);
			targetObj.name = "TargetIcon_" + from + "_" + to + "_" + i;
			targetIcon = targetObj.GetComponent<TargetIcon>();
			TargetIcon.TargetState state = TargetIcon.TargetState.Disabled;
			if (i < stepNow)
			{
				state = TargetIcon.TargetState.Done;
				result = ratio;
			}
			else if (i == stepNow)
			{
				state = TargetIcon.TargetState.Active;
			}
			else
			{
				state = TargetIcon.TargetState.Waiting;
			}
			targetIcon.Initialize(base.gameObject, route, path, ratio, i, state);
			_targetList.Add(targetIcon);
		}
		return result;
	}

	/// <summary>
	/// Creates targetNum icons spaced as in CreateTarget, but all Done and with no route info. The
	/// last one becomes the current target and its ratio is returned. Example: targetNum 4 gives
	/// 0.2 to 0.8 and returns 0.8. targetNum 0 creates nothing, returns 0 and leaves _currentTarget
	/// unchanged.
	/// </summary>
	private float CreateOpenTargets(MapPath path, int targetNum)
	{
		float ratioStep = 1f / (float)(targetNum + 1);
		float ratio = 0f;
		GameObject targetObj = null;
		TargetIcon targetIcon = null;
		for (int i = 0; i < targetNum; i++)
		{
			ratio += ratioStep;
			targetObj = NGUITools.AddChild(_nullTargetIcon, Resources.Load("2D/Prefab/Map/TargetIcon") as GameObject);
			targetObj.name = "TargetIcon_" + path.GetFromID() + "_" + path.GetToID() + "_" + i;
			targetIcon = targetObj.GetComponent<TargetIcon>();
			targetIcon.Initialize(base.gameObject, null, path, ratio, i, TargetIcon.TargetState.Done);
			_targetList.Add(targetIcon);
			if (i == targetNum - 1)
			{
				_currentTarget = targetIcon;
			}
		}
		return ratio;
	}

	private void InitQuestDigest(daPlaceInfo info)
	{
		_digestPanel.InitDigest(_mapTexManager, info);
		_digestPanel.BringIn();
	}

	/// <summary>
	/// Asks the server for the current target's treasure. The callback sets TreasureGet and sets
	/// _setRouteOpenEffect, so the next ClearSelectedState runs EnableNextTarget and keeps the
	/// states while a route walk plays.
	/// </summary>
	private void ExecTreasure()
	{
		QuestDigest selectedQuest = GetSelectedQuest();
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.getTreasure(delegate
		{
			SequenceManager.ShowProgressIcon(false);
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if (!(this == null))
			{
				_state = AreaMapState.TreasureGet;
				_setRouteOpenEffect = true;
				DataManager.quest.updateMap();
			}
		}, selectedQuest.type, selectedQuest.quest_id);
	}

	/// <summary>
	/// Decides whether route is the one the last played quest just opened. The answer is no while a
	/// town is selected, when the quest was not a route-open quest, or once _setRouteOpenEffect is
	/// cleared; otherwise the route must match the quest's area, from and to. A match whose
	/// destination has a gacha, outside the tutorial, also queues the gacha notice.
	/// </summary>
	private bool CheckRouteOpen(daRouteInfo route)
	{
		if (SeqMap._currentTownID >= 0)
		{
			return false;
		}
		bool isRouteOpenQuest = DataManager.quest.isRouteOpenQuest;
		if (isRouteOpenQuest && _setRouteOpenEffect)
		{
			QuestDigest lastPlayedQuest = DataManager.quest.lastPlayedQuest;
			if (lastPlayedQuest != null && route.areaId == lastPlayedQuest.area_id && route.from == lastPlayedQuest.from && route.to == lastPlayedQuest.to)
			{
				daPlaceInfo place = DataManager.map.getAreaInfo(route.areaId).getPlace(route.to);
				if (place.gacha > 0 && !TutorialManager.IsTutorial())
				{
					_bInformNewGacha = true;
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Opens the current target's path fully with true, and Update moves the character along it.
	/// Expects CreateOpenTargets to have set _currentTarget.
	/// </summary>
	private void WalkToGoalPt()
	{
		MapPath path = _currentTarget.GetPath();
		path.SetOpenPathRatio(1f, true);
		_effectState = EffectState.CharaMoving;
		_charaIcon.AnimateCharacter();
	}

	/// <summary>
	/// Removes every target icon on path, walking the list backwards so that RemoveAt skips
	/// nothing. It then clears the reference that led here, plays the path's open effect and sets
	/// the 0.5 s wait used by RouteEffect.
	/// </summary>
	private void SetEffectRouteOpen(MapPath path, EffectState effectState)
	{
		MapPath pathObj = path;
		for (int i = _targetList.Count - 1; i >= 0; i--)
		{
			if (_targetList[i].GetPath() == pathObj)
			{
				_targetList[i].DestroyItem();
				_targetList.RemoveAt(i);
			}
		}
		if (effectState == EffectState.CharaMoving)
		{
			_currentTarget = null;
		}
		else if (effectState == EffectState.CharaMovingGauntlet)
		{
			_currentGauntletPath = null;
		}
		pathObj.SetOpenEffect();
		_counter = 0.5f;
	}

	/// <summary>
	/// Creates the shared dialog only when none is open; callers set _commonDialog to null on close
	/// so the next one can be made. The parent is found by name once and cached.
	/// </summary>
	private void CreateCommonDialog()
	{
		DebugUtils.Assert(_commonDialog == null, "CommonDialog is already showing");
		if (_nullCommonDialog == null)
		{
			_nullCommonDialog = GameObject.Find("Null_CommonDialog");
		}
		if (_commonDialog == null)
		{
			GameObject child = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			_commonDialog = child.GetComponent<PanelCommonDialog>();
		}
	}

	public void SetStateToUpdate()
	{
		_state = AreaMapState.Update;
	}

	/// <summary>
	/// Disables every place of the loaded area and clears its saved position, so RestoreCharaPos
	/// then falls back to the lowest place id.
	/// </summary>
	public void ResetCurrentPlaces()
	{
		foreach (daPlaceInfo place in _areaInfo.places)
		{
			place.enable = false;
		}
		PlayerPrefs.SetInt("LastTo" + _areaID, -1);
		PlayerPrefs.SetInt("LastFrom" + _areaID, -1);
	}

	/// <summary>
	/// Returns the first treasure whose gauntlet_id equals stepState, by ordinal comparison, or
	/// null.
	/// </summary>
	public GauntletTreasureIcon SearchForGauntletTreasure(string stepState)
	{
		foreach (GauntletTreasureIcon gauntletTreasure in _gauntletTreasureList)
		{
			if (string.Equals(gauntletTreasure.gauntlet_id, stepState))
			{
				return gauntletTreasure;
			}
		}
		return null;
	}
}
