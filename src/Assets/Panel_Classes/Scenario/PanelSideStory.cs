/*
 * Drives the side-story page of the scenario screen as a two-level menu: first a list of episodes,
 * then the quests of the chosen episode. Both lists reuse pooled MainMenuItem rows, add rows from
 * a prefab when more are needed and hide any spare ones. The static _targetQuestID outlives the
 * panel, so when the page is shown again it reopens the episode that holds that quest and focuses
 * its row. The effect methods move the Current marker one quest row forward. SetQuestInfo fills
 * the place label and Go button, and OnClickGo stores the quest's map location in SeqMap and
 * PlayerPrefs before handing off to the scenario panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelSideStory : PanelScenarioBase
{
	public GameObject _nullPlaceInfo;
	public UILabel _txtQuestPlace;
	public UIButton _goButton;
	public UIDraggablePanel _panelMenuList;
	public UIGrid _listRoot;
	public UIScrollBar _scrollBar;

	/// <summary>
	/// Row pool shared by both lists; rows past the current list length are kept but deactivated.
	/// </summary>
	private List<MainMenuItem> _menuItems;
	/// <summary>
	/// Index into the getSideStoryEpisode array, or -1 when no episode is open.
	/// </summary>
	private int _targetEpisodeIdx;
	/// <summary>
	/// Row index of the selected quest in the quest list, or -1 when none is selected.
	/// </summary>
	private int _targetQuestIdx;
	/// <summary>
	/// Scroll position of the episode list, saved when an episode is opened and put back when the
	/// list is rebuilt.
	/// </summary>
	private float _lastEpisodeScrollVal;
	private bool _hideScrollBar;
	/// <summary>
	/// Visible-area limits passed to each row's InitMenuItem, scaled by UI_Root; for example, a y
	/// scale of 0.0025 gives +1 and -1.
	/// </summary>
	private float _borderTop;
	private float _borderBtm;

	/// <summary>
	/// Static, so it survives panel rebuilds; -1 means there is no target quest.
	/// </summary>
	public static int _targetQuestID = -1;

	public override void Initialize (PanelScenario panelScenario)
	{
		base.Initialize (panelScenario);

		_menuItems = new List<MainMenuItem> ();
		_targetEpisodeIdx = -1;
		_targetQuestIdx = -1;
		_lastEpisodeScrollVal = 0.0f;

		_scrollBar.gameObject.SetActive (false);
		_hideScrollBar = false;

		_type = MenuType.SelectEpisode;

		GameObject UI_Root = GameObject.Find ("UI_Root");
		float scale = UI_Root.transform.localScale.y;
		_borderTop = 400 * scale;
		_borderBtm = -400 * scale;
	}

	public override void SetScenarioPage ()
	{
		_panelScenario.SetCategory (PanelScenario.ScenarioType.SideStory);

		// A target quest decides which episode opens; if no episode contains it, the target is
		// dropped and the episode list is built.
		if (_targetQuestID > 0) {
			_targetEpisodeIdx = FindTargetEpisodeIdx (_targetQuestID);
			if (_targetEpisodeIdx >= 0) {
				CreateQuestList ();
				return;
			}
			else {
				_targetQuestID = -1;
			}
		}
		else if (_targetEpisodeIdx >= 0) {
			CreateQuestList ();
			return;
		}

		CreateEpisodeList ();
	}

	public override void SelectMenu (GameObject menuItem)
	{
		MainMenuItem selected = menuItem.GetComponent<MainMenuItem> ();

		switch (_type) {
		// Opening an episode saves the scroll position and asks the scenario panel for the
		// SideStory page again, now in quest mode.
		case MenuType.SelectEpisode:
			SoundManager.GetSePlayer ().PlaySE ("SE_TOUCH");
			_targetEpisodeIdx = selected.GetIndex ();
			_targetQuestID = -1;
			_type = MenuType.SelectQuest;

			_lastEpisodeScrollVal = _scrollBar.scrollValue;
			_scrollBar.gameObject.SetActive (false);
			_panelScenario.ChangeScenario (PanelScenario.ScenarioType.SideStory);
			break;

		case MenuType.SelectQuest:
			int menuIdx = selected.GetIndex ();
			// A second tap on the already selected row plays the drama, but only for a cleared
			// quest; a tap on another row moves the highlight and shows its place info.
			if (_targetQuestIdx == menuIdx) {
				// go Drama
				int questID = _menuItems[menuIdx].GetQuestID ();
				if (DataManager.quest.isCleared (questID)) {
					SoundManager.GetSePlayer ().PlaySE ("SE_FIX");
					_targetQuestID = questID;
					_panelScenario.PlayQuestDrama (_targetQuestID);
				}
			}
			else {
				//select
				SoundManager.GetSePlayer ().PlaySE ("SE_TOUCH");
				if (_targetQuestIdx >= 0) {
					_menuItems[_targetQuestIdx].SetActiveBase (false);
				}
				_targetQuestID = _menuItems[menuIdx].GetQuestID ();
				_targetQuestIdx = menuIdx;
				_menuItems[menuIdx].SetActiveBase (true);
				SetQuestInfo (_targetQuestID, _menuItems[menuIdx].GetMenuState());
			}
			break;
		}
	}

	public override void ResetPanel ()
	{
		// _targetQuestIdx is kept here; CreateQuestList sets it again when it rebuilds the list.
		_type = MenuType.SelectEpisode;
		_targetEpisodeIdx = -1;
		_targetQuestID = -1;
		_panelMenuList.DisableSpring ();
	}

	public override bool Back ()
	{
		MenuType prevType = _type;
		ResetPanel ();

		switch (prevType) {
		case MenuType.SelectEpisode:
			// Leaving the episode list forgets its scroll position, so the next visit starts at
			// the top.
			_lastEpisodeScrollVal = 0.0f;		// reset
			break;

		case MenuType.SelectQuest:
			_panelScenario.ChangeScenario (PanelScenario.ScenarioType.SideStory);
			break;
		}		
		_scrollBar.gameObject.SetActive (false);
		return true;
	}

	public override void HideScrollBar ()
	{
		_scrollBar.gameObject.SetActive (false);
		_hideScrollBar = true;
	}

	public override void SetCurrentEffect ()
	{
		// Guards the index so an invalid selection gives an assertion instead of an out-of-range
		// access.
		if (_targetQuestIdx < 0 || _targetQuestIdx >= _menuItems.Count) {
			DebugUtils.Assert (false, "PanelSideStory.SetCurrentEffect(): idx = " + _targetQuestIdx);
			return;
		}

		_menuItems [_targetQuestIdx].SetEffect (0.05f, MainMenuItem.MenuState.Active);
	}

	public override bool SetNextEffect ()
	{
		// When isLastEpisode is true for the target quest, the marker is cleared, the list is
		// reset, and false tells the caller there is no next row.
		if (DataManager.episode.isLastEpisode (_targetQuestID)) {
			_targetQuestIdx = -1;
			_panelMenuList.ResetPosition ();
			return false;
		}

		EpisodeList[] episodeList = DataManager.episode.getSideStoryEpisode ();
		EpisodeInfo episodeInfo = episodeList[_targetEpisodeIdx].episode[0];

		int nextIdx = _targetQuestIdx + 1;
		// An invalid next row asserts but still returns true.
		if (episodeInfo == null || episodeInfo.title == null
		    || nextIdx < 0 || nextIdx >= _menuItems.Count || nextIdx >= episodeInfo.title.Length) {
			DebugUtils.Assert (false, "PanelSideStory.SetNextEffect(): idx = " + nextIdx);
			return true;
		}

		_menuItems [nextIdx].SetEffect ();
		_targetQuestIdx = nextIdx;

		_menuItems [nextIdx].SetMenuState (MainMenuItem.MenuState.Current, 
		                                   MainMenuItem.ButtonActiveState.ActiveOnly);
		// Example: nextIdx 2 shows the number 3, then a line break, then that quest's title.
		string title = Text.Get ("MainMenuItem_1079") + (int)(nextIdx + 1) + "\n";
		title += episodeInfo.title [nextIdx];
		_menuItems [nextIdx].SetTitle (title);

		SetQuestInfo (_menuItems [nextIdx].GetQuestID (), MainMenuItem.MenuState.Current);
		// SetQuestInfo shows the Go button for a Current row, so it must be hidden after that
		// call.
		_goButton.gameObject.SetActive (false);

		return true;
	}

	public override bool IsEffectDone ()
	{
		// An invalid index reports true instead of reading outside the pool.
		if (_targetQuestIdx < 0 || _targetQuestIdx >= _menuItems.Count) {
			DebugUtils.Assert (false, "PanelSideStory.IsEffectDone(): _targetQuestIdx = " + _targetQuestIdx);
			return true;
		}

		return _menuItems [_targetQuestIdx].IsEffectEnd ();
	}

	private void CreateEpisodeList ()
	{
		_panelScenario.SetPageType (true);
		_nullLeftPages.SetActive (true);
		_nullPlaceInfo.SetActive (false);

		EpisodeList[] episodeList = DataManager.episode.getSideStoryEpisode ();

		EpisodeInfo episodeInfo;
		int listMax = _menuItems.Count;
		int index = 0;
		MainMenuItem.MenuState state;

		GameObject newListItem = null;
		MainMenuItem newMenuItem = null;
		// Rows are filled densely while the original array index i is passed on; for example, if
		// only episodes 0 and 2 are shown, rows 0 and 1 carry indices 0 and 2.
		for (int i = 0; i < episodeList.Length; i++) {
			episodeInfo = episodeList [i].episode [0];		// only one side story
			if (episodeInfo.quest == null) {
				continue;
			}

			state = GetEpisodeMenuState (episodeInfo);
			if (state == MainMenuItem.MenuState.Disable) {
				continue;
			}

			if (index >= listMax) {
				newListItem = NGUITools.AddChild (_listRoot.gameObject, Resources.Load ("2D/Prefab/Scenario/MainMenuItem") as GameObject);
				newMenuItem = newListItem.GetComponent<MainMenuItem> ();
				newMenuItem.InitMenuItem (this, _borderTop, _borderBtm);
				_menuItems.Add (newMenuItem);
			}
			else {
				newMenuItem = _menuItems [index];
				newMenuItem.gameObject.SetActive (true);
			}
			newMenuItem.SetActiveBase (false);
			newMenuItem.name = string.Format ("MainMenuItem_{0:D3}", index);
			newMenuItem.SetEpisode (i, episodeInfo, state);
			index++;
		}

		// Spare rows left over from a longer earlier list are hidden.
		for (int i = index; i < listMax; i++) {
			_menuItems [i].gameObject.SetActive (false);
		}

		_listRoot.Reposition ();
		_panelMenuList.ResetPosition ();

		// The scroll bar starts fully transparent, at the saved position.
		if (_hideScrollBar == false) {
			_scrollBar.gameObject.SetActive (true);
			_scrollBar.alpha = 0;
			_scrollBar.scrollValue = _lastEpisodeScrollVal;
		}
	}

	/// <summary>
	/// The first uncleared quest decides the state: Current if it is playable, Disable if not. All
	/// cleared, or an empty list, gives Active.
	/// </summary>
	private MainMenuItem.MenuState GetEpisodeMenuState (EpisodeInfo episode)
	{
		int[] questList = episode.quest;
		MainMenuItem.MenuState state = MainMenuItem.MenuState.Active;

		for (int i = 0; i < questList.Length; i++) {
			if (DataManager.quest.isCleared (questList [i]) == false) {
				if (DataManager.quest.isPlayable (questList [i]) == true) {
					state = MainMenuItem.MenuState.Current;
				}
				else {
					state = MainMenuItem.MenuState.Disable;
				}
				break;
			}
		}

		return state;
	}

	private void CreateQuestList ()
	{
		_nullLeftPages.SetActive (true);
		_nullPlaceInfo.SetActive (false);

		EpisodeList[] episodeList = DataManager.episode.getSideStoryEpisode ();
		EpisodeInfo episodeInfo = episodeList[_targetEpisodeIdx].episode[0];
		_panelScenario.SetCategory (PanelScenario.ScenarioType.SideStory, episodeInfo.name);

		int[] questList = episodeInfo.quest;
		_targetQuestIdx = -1;
		bool clearedFlag = true;
		// maxActive is the last Active row, and the row after it becomes Current; if the loop
		// never breaks it stays at the list length, so every row is Active.
		int maxActive = questList.Length;		// Stopper

		for (int i = 0; i < questList.Length; i++) {
			// With a target quest its row becomes Current whether or not it is cleared; a target
			// not in this episode leaves every row Active and clearedFlag true.
			if (_targetQuestID > 0) {
				if (_targetQuestID == questList [i]) {
					_targetQuestIdx = i;
					maxActive = i - 1;		// index through to limit active index.
					clearedFlag = false;
					break;
				}
			}
			else if (DataManager.quest.isCleared (questList [i]) == false) {
				// Example: quests A, B and C with only A cleared give maxActive 0, so A is Active,
				// B is Current and C is Disable.
				maxActive = i - 1;
				clearedFlag = false;
				break;
			}
		}

		int listMax = _menuItems.Count;
		int index = 0;
		GameObject newListItem = null;

		MainMenuItem newMenuItem = null;
		MainMenuItem.MenuState state;
		for (int i = 0; i < questList.Length; i++) {
			if (i >= listMax) {
				newListItem = NGUITools.AddChild (_listRoot.gameObject, Resources.Load ("2D/Prefab/Scenario/MainMenuItem") as GameObject);
				newMenuItem = newListItem.GetComponent<MainMenuItem> ();
				newMenuItem.InitMenuItem (this, _borderTop, _borderBtm);
				_menuItems.Add (newMenuItem);
			}
			else {
				newMenuItem = _menuItems [i];
				newMenuItem.gameObject.SetActive (true);
			}
			newMenuItem.name = string.Format ("MainMenuItem_{0:D3}", i);
			newMenuItem.SetActiveBase (false);

			state = MainMenuItem.MenuState.Disable;
			if (i <= maxActive) {
				state = MainMenuItem.MenuState.Active;
			}
			else if (i == maxActive + 1) {
				state = MainMenuItem.MenuState.Current;
			}

			newMenuItem.SetQuest (i, questList [i], state, MainMenuItem.ButtonActiveState.ActiveAndCurrent, true);

			index++;
		}

		for (int i = index; i < listMax; i++) {
			_menuItems [i].gameObject.SetActive (false);
		}

		_listRoot.Reposition ();
		_panelMenuList.ResetPosition ();

		// Drama icons are turned off on every pooled row, and the Go button is hidden after
		// SetQuestInfo has shown it.
		if (_targetQuestIdx >= 0) {
			// come back from Open/PlaceDrama/CompDrama
			SetFocus (_targetQuestIdx);
			SetQuestInfo (_menuItems [_targetQuestIdx].GetQuestID (), MainMenuItem.MenuState.Current);
			_menuItems [_targetQuestIdx].SetMenuState (MainMenuItem.MenuState.Current,
			                                           MainMenuItem.ButtonActiveState.ActiveOnly);

			foreach (MainMenuItem menu in _menuItems) {
				menu.SetDramaIcon (false);
			}

			_goButton.gameObject.SetActive (false);
		}

		// The page type follows clearedFlag, which is true only when no row was marked Current.
		_panelScenario.SetPageType (clearedFlag);

		if (_hideScrollBar == false) {
			_scrollBar.gameObject.SetActive (true);
			_scrollBar.alpha = 0;
		}
	}

	void SetQuestInfo (int questID, MainMenuItem.MenuState state)
	{
		QuestDigest digest = DataManager.quest.findDigest (questID);
		// A quest without a digest hides the place block and leaves the Go button as it was.
		if (digest == null) {
			_nullPlaceInfo.SetActive (false);
			return;
		}

		if (_nullPlaceInfo.activeSelf == false) {
			_nullPlaceInfo.SetActive (true);
		}

		string placeName = string.Empty;
		bool targetFlag = false;
		int areaID = digest.area_id;
		int placeID = digest.place_id;

		daAreaInfo area = DataManager.map.getAreaInfo (areaID);
		if (area != null) {
			daPlaceInfo place = area.getPlace (placeID);
			if (place != null) {
				placeName = place.name;
				if (state == MainMenuItem.MenuState.Current) {
					// Go is enabled only for a Current quest whose area is not capped, whose place
					// is enabled and which is playable; a missing area or place gives an empty
					// name and a disabled button.
					bool result = (!area.isCapped && place.enable);
					if (result) {
						targetFlag = DataManager.quest.isPlayable (digest.quest_id);
					}
				}
			}
		}
		_txtQuestPlace.text = Text.Get ("CharaInfo_979") + placeName;

		if (state == MainMenuItem.MenuState.Current) {
			_goButton.gameObject.SetActive (true);
			_goButton.isEnabled = targetFlag;
		}
		else {
			_goButton.gameObject.SetActive (false);
		}
	}

	int FindTargetEpisodeIdx (int questID)
	{
		EpisodeList[] episodeList = DataManager.episode.getSideStoryEpisode ();
		if (episodeList == null) {
			return -1;
		}
		
		EpisodeInfo episodeInfo = null;
		int count = 0;
		// count always equals i, and episodes with no quests are still counted, so the result
		// indexes the same array that CreateQuestList reads.
		for (int i = 0; i < episodeList.Length; i++) {
			episodeInfo = episodeList [i].episode [0];
			for (int j = 0; episodeInfo.quest != null && j < episodeInfo.quest.Length; j++) {
				if (episodeInfo.quest [j] == questID) {
					return count;
				}
			}
			count++;
		}
		
		return -1;
	}

	void SetFocus (int index)
	{
		// The first three rows are not scrolled; for example, with a cell height of 100, index 5
		// moves the list by 100 times 4, less 10, which is 390.
		if (index <= 2) {
			return;
		}

		float move = _listRoot.cellHeight * (index - 1);
		move -= 10.0f;	// visual correction - message draggable panel spring adjust to cell head.
		_panelMenuList.MoveRelative (new Vector3 (0, move, 0));
	}

	// button callback
	void OnClickGo ()
	{
		QuestDigest digest = DataManager.quest.findDigest (_targetQuestID);
		if (digest == null) {
			return;
		}

		SoundManager.GetSePlayer ().PlaySE ("SE_FIX");
		// Stores the quest's town, and its world when the area is known, in SeqMap and PlayerPrefs
		// before the scenario panel takes over.
		SeqMap._currentMapType = SeqMap.MapType.Town;

		daAreaInfo daArea = DataManager.map.getAreaInfo (digest.area_id);
		if (daArea != null) {
			SeqMap._currentWorldID = daArea.worldId;
			PlayerPrefs.SetInt ("WorldId", daArea.worldId);
		}

		SeqMap._currentAreaID = digest.area_id;
		SeqMap._currentTownID = digest.place_id;

		// Per-area keys record the quest's place as LastFrom and clear LastTo to -1.
		PlayerPrefs.SetInt ("LastFrom" + digest.area_id.ToString (), digest.place_id);
		PlayerPrefs.SetInt ("LastTo" + digest.area_id.ToString (), -1);

		_panelScenario.OnClickGo ();
	}
}
