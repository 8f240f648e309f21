/*
 * Builds and runs one town of the map: place name, background, and a list of quest items, or of
 * raid boss items in the raid town. The map polls GetCurrentState and reacts to the states the
 * panel reaches. List items report choices through messages to the private handlers, which act
 * only in Update. Update waits for the background and any item effects before leaving
 * PlayingEffects. Raid choices go through a boss window answered in OnRaidWindowSelect. The static
 * fields outlive the panel so that returning from a raid can reopen the same boss, and
 * ClearStaticValues resets them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Town view of the map: place name, background, quest list (or raid boss list in the raid town).
public class PanelTown : MonoBehaviour
{
	public enum LandmarkState
	{
		PlayingEffects,		// effects or loading
		Update,				// waiting for the player
		CardNumOver,		// a quest was chosen with too many cards
		CheckAP,			// a quest was chosen: the map checks the AP
		SelectItem,			// the map shows a dialog for the chosen item
		SelectQuest,		// the quest is decided
		CheckSoul,			// a raid boss was chosen with souls
		CheckSuperSoul,		// a raid boss was chosen with the super soul
		SelectRaid,			// the raid is decided
		ExitRaid,			// leave the raid town
		QuestClear,			// the clear effect of the last quest has ended
		Max,				// not shown
	}

	public enum LastMode
	{
		FromMap,
		AfterQuest,
		AfterRaid,
	}

	public static bool		_setQuestEffect = false;	// play the clear effect of the last played quest
	public static LastMode	lastMode = LastMode.FromMap;
	/// <summary>
	/// Kept static so BringIn can reopen the window for this boss when lastMode is AfterRaid; it is
	/// cleared on cancel and by ClearStaticValues.
	/// </summary>
	private static RaidInfo	_selectedRaidInfo = null;

	public GameObject		_nullPanel;
	public GameObject		_nullPlaceName;
	public UILabel			_txtPlaceName;
	public UITexture		_texBG;
	public GameObject		_nullList;
	public UIGrid			_listRoot;
	public GameObject		_btnBar;			// tavern (lottery)
	public GameObject		_btnRaidExit;
	public Transform		_effectTarget;		// where the mission effect flies to

	private int				_areaID = -1;
	private int				_townID = -1;
	/// <summary>
	/// Max marks a dismissed or not yet shown panel; BringIn turns it into PlayingEffects.
	/// </summary>
	private LandmarkState	_state = LandmarkState.Max;
	private MapTextureManager	_texManager;
	private List<QuestListItem>	_questItems = new List<QuestListItem>();
	private List<RaidListItem>	_raidItems = new List<RaidListItem>();
	private QuestDigest		_selectedQuest;
	private PanelRaidBossWindow	_raidWindow;
	private bool			_loadingBG;
	private bool			_playingClearEffect;	// a quest of the list was cleared (QuestClear follows)
	private bool			_stepEffectReady;		// the list items have step effects to play

	public static void ClearStaticValues()
	{
		_setQuestEffect = false;
		lastMode = LastMode.FromMap;
		_selectedRaidInfo = null;
	}

	public static RaidInfo GetSelectedRaidBossInfo()
	{
		return _selectedRaidInfo;
	}

	void Awake()
	{
		_state = LandmarkState.Max;
	}

	void Update()
	{
		if( _loadingBG ) {
			// The texture manager loads asynchronously, so the background is polled each frame and
			// enabled only once it arrives.
			Texture2D tex = _texManager.GetTownBGTex();
			if( tex != null ) {
				_texBG.mainTexture = tex;
				_texBG.enabled = true;
				_loadingBG = false;
			}
		}

		// Leaving PlayingEffects needs both the background and every quest item's effect to be
		// done; raid items are not checked.
		if( _state == LandmarkState.PlayingEffects && ! _loadingBG ) {
			bool playing = false;
			foreach( QuestListItem item in _questItems ) {
				if( item != null && item.IsEffectPlaying() ) {
					playing = true;
					break;
				}
			}
			if( ! playing ) {
				// The clear effect request is consumed here, so a later ResetQuestList does not
				// set up the step effects again.
				_setQuestEffect = false;
				// SetClearEffect leads to QuestClear once the effects end, so the map can react to
				// the cleared quest; any other effect ends in Update.
				if( _playingClearEffect ) {
					_playingClearEffect = false;
					_state = LandmarkState.QuestClear;
				}
				else {
					_state = LandmarkState.Update;
				}
			}
		}
	}

	public void Initialize( int areaID, int townID )
	{
		_areaID = areaID;
		_townID = townID;
		_selectedQuest = null;
		_state = LandmarkState.PlayingEffects;

		if( _texManager == null ) {
			// Looked up by object name once and kept; if it is missing, RequestBGLoad loads no
			// background and the list items are given a null manager.
			GameObject obj = GameObject.Find( "MapTextureManager" );
			if( obj != null ) {
				_texManager = obj.GetComponent<MapTextureManager>();
			}
		}

		daPlaceInfo place = GetPlace();
		// The raid town has no place, so it shows a fixed text instead.
		_txtPlaceName.text = ( place != null ) ? place.name : Text.Get( "PanelTown_Raid" );
		RequestBGLoad( place );

		_btnRaidExit.SetActive( SeqMap.isRaidTown );
		_btnBar.SetActive( ! SeqMap.isRaidTown );
		ResetQuestList();
	}

	// the place of this town (none for the raid town)
	private daPlaceInfo GetPlace()
	{
		if( SeqMap.isRaidTown ) {
			return null;
		}
		daAreaInfo area = DataManager.map.getAreaInfo( _areaID );
		return ( area != null ) ? area.getPlace( _townID ) : null;
	}

	private void RequestBGLoad( daPlaceInfo place )
	{
		// Falls back to background id 9000 when there is no place or no bg info; otherwise the bg
		// info's id names the texture, for example id 12 gives "TownBG_12".
		int bgTexId = 9000;
		if( place != null ) {
			daPlaceBGInfo bgInfo = DataManager.map.getBgInfo( place.bg );
			if( bgInfo != null ) {
				bgTexId = bgInfo.id;
			}
		}
		string texName = "TownBG_" + bgTexId;
		if( _texManager == null ) {
			_loadingBG = false;
			return;
		}
		// Hidden until Update sees the new texture, so the previous one is not shown while
		// loading.
		_texBG.enabled = false;
		_texManager.LoadTownBGTex( texName );
		_loadingBG = true;
	}

	// builds the list again from the data
	public void ResetQuestList()
	{
		ClearListItems();
		_playingClearEffect = false;
		_stepEffectReady = false;

		if( SeqMap.isRaidTown ) {
			if( DataManager.raid.raidEventList != null ) {
				foreach( RaidInfo info in DataManager.raid.raidEventList ) {
					GameObject obj = NGUITools.AddChild( _listRoot.gameObject, Resources.Load( "2D/Prefab/Map/RaidListItem" ) as GameObject );
					// Names get a two-digit index taken from the list count before the add, such
					// as "RaidListItem_03" for the fourth item.
					obj.name = string.Format( "RaidListItem_{0:D2}", _raidItems.Count );
					RaidListItem item = obj.GetComponent<RaidListItem>();
					item.InitRaidItem( _texManager, gameObject, info );
					_raidItems.Add( item );
				}
			}
		}
		else {
			daPlaceInfo place = GetPlace();
			QuestDigest[] quests = ( place != null ) ? place.getQuests() : null;
			if( quests != null ) {
				foreach( QuestDigest digest in quests ) {
					GameObject obj = NGUITools.AddChild( _listRoot.gameObject, Resources.Load( "2D/Prefab/Map/QuestListItem" ) as GameObject );
					obj.name = string.Format( "QuestListItem_{0:D2}", _questItems.Count );
					QuestListItem item = obj.GetComponent<QuestListItem>();
					item.InitQuestItem( _texManager, gameObject, digest );
					_questItems.Add( item );
					// Step effects are set up only when a clear effect was requested, and one item
					// accepting it is enough to hold the state in PlayingEffects.
					if( _setQuestEffect && item.SetStepEffect() ) {
						_stepEffectReady = true;
					}
				}
			}
		}
		// Called after all items are added so the grid lays them out in one pass.
		_listRoot.Reposition();
		if( _stepEffectReady ) {
			_state = LandmarkState.PlayingEffects;
		}
	}

	private void ClearListItems()
	{
		foreach( QuestListItem item in _questItems ) {
			if( item != null ) {
				item.DestroyItem();
			}
		}
		_questItems.Clear();
		foreach( RaidListItem item in _raidItems ) {
			if( item != null ) {
				item.DestroyItem();
			}
		}
		_raidItems.Clear();
	}

	public void BringIn( bool changeBgm )
	{
		gameObject.SetActive( true );
		_nullPanel.SetActive( true );
		if( changeBgm ) {
			SoundManager.GetBgmPlayer().FadeIn( 0.2f );
		}
		BringInList();
		// Max means the panel was dismissed without destroy, so showing it again goes through
		// PlayingEffects as after Initialize.
		if( _state == LandmarkState.Max ) {
			_state = LandmarkState.PlayingEffects;
		}
		if( lastMode == LastMode.AfterRaid && _selectedRaidInfo != null ) {	// back from a raid: its boss's window again
			OpenRaidWindow( _selectedRaidInfo );
		}
		if( _stepEffectReady ) {
			_stepEffectReady = false;
			for( int i = 0 ; i < _questItems.Count ; ++i ) {
				// Effects start 0.1 seconds apart in list order: the item at index 3 starts after
				// 0.3 seconds. Only quest items play them.
				_questItems[i].PlayStepEffect( 0.1f * i );
			}
		}
	}

	public void BringInList()
	{
		_nullList.SetActive( true );
		foreach( QuestListItem item in _questItems ) {
			item.BringIn();
		}
		foreach( RaidListItem item in _raidItems ) {
			item.BringIn();
		}
	}

	public void DismissList()
	{
		foreach( QuestListItem item in _questItems ) {
			item.Dismiss();
		}
		foreach( RaidListItem item in _raidItems ) {
			item.Dismiss();
		}
		_nullList.SetActive( false );
	}

	// destroy: also drop the list items
	public void Dismiss( bool destroy )
	{
		DismissList();
		if( _raidWindow != null ) {
			_raidWindow.Dismiss( true );
			_raidWindow = null;
		}
		if( destroy ) {
			ClearListItems();
			_texBG.mainTexture = null;
		}
		_nullPanel.SetActive( false );
		// leaving the town (destroy): the map waits for the out animation, which has none here, to end
		_state = destroy ? LandmarkState.PlayingEffects : LandmarkState.Max;
	}

	public void HidePlaceName( bool hide )
	{
		_nullPlaceName.SetActive( ! hide );
	}

	public LandmarkState GetCurrentState()
	{
		return _state;
	}

	public bool IsLoadingBG()
	{
		return _loadingBG;
	}

	public QuestDigest GetSelectedQuestDigest()
	{
		return _selectedQuest;
	}

	public void ClearSelectedState()
	{
		// Also clears the mission chosen through ShowMissionInfo, which is kept in a static field
		// of PanelMissionBase.
		PanelMissionBase._selectedQuestMission = -1;
		_selectedQuest = null;
		foreach( QuestListItem item in _questItems ) {
			// Re-enables the colliders of each quest item so all of them can be touched again.
			foreach( Collider col in item._colliders ) {
				col.enabled = true;
			}
		}
		_state = LandmarkState.Update;
	}

	// the map shows a dialog for the chosen quest or raid
	public void SelectItem()
	{
		_state = LandmarkState.SelectItem;
	}

	public void ExecQuest()
	{
		if( _selectedQuest == null ) {
			return;
		}
		_state = LandmarkState.SelectQuest;
	}

	public void ExecRaid()
	{
		if( _selectedRaidInfo == null ) {
			return;
		}
		// The chosen raid is handed over in the data manager before the window closes; the map
		// acts on SelectRaid.
		DataManager.raid.execCurrent = _selectedRaidInfo;
		if( _raidWindow != null ) {
			_raidWindow.Dismiss( true );
			_raidWindow = null;
		}
		_state = LandmarkState.SelectRaid;
	}

	public void BringBackRaidWindow()
	{
		if( _selectedRaidInfo != null ) {
			OpenRaidWindow( _selectedRaidInfo );
			// OpenRaidWindow reinitialises the window and its buttons are enabled again; without a
			// selected boss the town just returns to Update.
			_raidWindow.EnableButtons();
		}
		else {
			_state = LandmarkState.Update;
		}
	}

	public void ResetMissionFlg()
	{
		foreach( QuestListItem item in _questItems ) {
			item.ResetMissionFlgAnimation();
		}
	}

	public void UpdateMissionIcons()
	{
		foreach( QuestListItem item in _questItems ) {
			item.SetMissionIcon();
		}
	}

	public Transform GetEffectTargetTrans()
	{
		return _effectTarget;
	}

	// the list item of the main quest (the tutorial points at it)
	public GameObject GetMainQuestItem()
	{
		foreach( QuestListItem item in _questItems ) {
			if( item != null && item.GetQuestType() == QuestType.Main ) {
				return item.gameObject;
			}
		}
		// Without a main quest the first item is returned, and an empty list gives null.
		return ( _questItems.Count > 0 ) ? _questItems[0].gameObject : null;
	}

	public GameObject GetBarButton()
	{
		return _btnBar;
	}

	//------------------------------------
	// messages from the list items and buttons
	private void SelectQuest( QuestDigest digest )
	{
		if( _state != LandmarkState.Update ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		_selectedQuest = digest;
		// Holding more cards than allowed stops the quest at CardNumOver: 101 cards with a maximum
		// of 100 does, while exactly 100 goes on to CheckAP.
		if( DataManager.user.player.card.Length > DataManager.user.player.cardMax ) {
			_state = LandmarkState.CardNumOver;
		}
		else {
			_state = LandmarkState.CheckAP;
		}
	}

	private void SelectRaid( RaidInfo info )
	{
		if( _state != LandmarkState.Update ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		_selectedRaidInfo = info;
		OpenRaidWindow( info );
	}

	private void ShowMissionInfo( int missionId )
	{
		PanelMissionBase._selectedQuestMission = missionId;
	}

	private void SetClearEffect()
	{
		_playingClearEffect = true;
		_state = LandmarkState.PlayingEffects;
	}

	private void OnClickBar()
	{
		if( _state != LandmarkState.Update ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		// The lottery is told which area and town it was opened from before the sequence changes.
		SeqLottery.SetAreaPlaceMode( _areaID, _townID );
		SequenceManager.ChangeSequence( "Lottery" );
	}

	private void OnClickRaidExit()
	{
		if( _state != LandmarkState.Update ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		_state = LandmarkState.ExitRaid;
	}

	private void OpenRaidWindow( RaidInfo info )
	{
		// One window is reused for later selections; it is created only when none is open.
		if( _raidWindow == null ) {
			GameObject obj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Raid/Panel_RaidBossWindow" ) as GameObject );
			_raidWindow = obj.GetComponent<PanelRaidBossWindow>();
		}
		_state = LandmarkState.SelectItem;
		_raidWindow.InitWindow( _texManager, PanelRaidBossWindow.RaidBossWindowType.SelectSoulNum, info, OnRaidWindowSelect );
		_raidWindow.BringIn();
	}

	private void OnRaidWindowSelect( PanelRaidBossWindow.SelectType type )
	{
		switch( type ) {
		case PanelRaidBossWindow.SelectType.Soul_1:
		case PanelRaidBossWindow.SelectType.Soul_3:
			// Soul_3 spends 3 souls and Soul_1 spends 1. With powerNow 2, Soul_1 starts the raid
			// at once, while Soul_3 goes to CheckSoul for the map to handle.
			DataManager.raid.usingSoul = ( type == PanelRaidBossWindow.SelectType.Soul_3 ) ? 3 : 1;
			DataManager.raid.useSuperSoul = false;
			if( DataManager.user.player.powerNow >= DataManager.raid.usingSoul ) {	// enough souls: the raid starts
				ExecRaid();
				break;
			}
			_state = LandmarkState.CheckSoul;
			break;
		case PanelRaidBossWindow.SelectType.SuperSoul:
			DataManager.raid.usingSoul = 1;
			DataManager.raid.useSuperSoul = true;
			// The super soul is not checked here; the map decides in CheckSuperSoul.
			_state = LandmarkState.CheckSuperSoul;
			break;
		default:
			// Any other answer closes the window, forgets the boss and returns to Update.
			if( _raidWindow != null ) {
				_raidWindow.Dismiss( true );
				_raidWindow = null;
			}
			_selectedRaidInfo = null;
			_state = LandmarkState.Update;
			break;
		}
	}
}
