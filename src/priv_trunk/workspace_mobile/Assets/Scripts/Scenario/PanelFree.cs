/*
 * Builds the free-scenario panel in two levels from the FREE book list: area entries that pass the
 * area checks, then the quests of the chosen entry, each with a state. Quest selection takes two
 * taps. The first tap highlights a row and fills the place label and GO button through
 * SetQuestInfo. A second tap on the same row plays the drama, but only when that row reports
 * Current. OnClickGo writes the chosen quest's area and town into SeqMap statics and PlayerPrefs
 * before handing over to the parent PanelScenario. Rows come from one pooled list of MainMenuItem
 * objects that is reused by both levels.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// フリーシナリオ画面
/// </summary>
public class PanelFree : PanelScenarioBase
{
	public UILabel			_txtQuestPlace; 
	public UIButton			_goButton;
	public UIDraggablePanel _panelMenuList; 
	public UIGrid			_listRoot;
	public UIScrollBar		_scrollBar;

	//チャプター一覧
	private List<MainMenuItem> _menuItems;
	private int				_targetEpisodeIdx;
	/// <summary>
	/// Stores what the selected episode row's GetQuestID returns.
	/// </summary>
	private int				_targetEpisodeArea;
	/// <summary>
	/// Row of the highlighted quest, or -1 if none. CreateQuestList clears it, because rows are
	/// reused between builds.
	/// </summary>
	private int				_targetQuestIdx;
	/// <summary>
	/// Quest ID of the highlighted row. OnClickGo uses it to find the destination.
	/// </summary>
	private int				_targetQuestID;
	private float			_lastEpisodeScrollVal;

	// スクロールバー非表示
	private bool			_hideScrollBar;

	//アクティブ状態のメニュアイテムY座標境界値
	private float	_borderTop;
	private float	_borderBtm;
	
	//----------------------------------------------------
	// 初期設定
	//----------------------------------------------------
	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize(PanelScenario panelScenario)
	{
		base.Initialize(panelScenario);
		
		_menuItems = new List<MainMenuItem>();
		_targetEpisodeIdx = -1;
		_targetEpisodeArea = 0;
		_targetQuestIdx = -1;
		_targetQuestID = 0;
		_lastEpisodeScrollVal = 0.0f;
		_scrollBar.gameObject.SetActive(false);
		_hideScrollBar = false;
		// 選択状態はエピソード
		_type = MenuType.SelectEpisode;
		
		//メニュアイテムの境界値を計算
		GameObject uiRoot = GameObject.Find("UI_Root");
		// UI_Root must exist when Initialize runs. If Find returns null, reading its transform
		// throws.
		float uiScaleY = uiRoot.transform.localScale.y;
		_borderTop = 400.0f * uiScaleY;
		_borderBtm = -400.0f * uiScaleY;
	}
	
	//----------------------------------------------------
	// ページの作成
	//----------------------------------------------------
	/// <summary>
	/// ページ作成
	/// </summary>
	public override void SetScenarioPage()
	{
		// A non-negative episode index means an area was selected, so its quest list is built.
		if (_targetEpisodeIdx >= 0)
		{
			CreateQuestList();
			return;
		}
		
		CreateEpisodeList();
	}

	//----------------------------------------------------
	// メニュアイテムが選択された
	//----------------------------------------------------
	/// <summary>
	/// 何らかのメニュアイテムが選択された
	/// </summary>
	public override void SelectMenu(GameObject menuItem)
	{
		MainMenuItem item = menuItem.GetComponent<MainMenuItem>();
		switch(_type)
		{
			case MenuType.SelectEpisode:
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_targetEpisodeIdx = item.GetIndex();
				_targetEpisodeArea = item.GetQuestID();
				_type = MenuType.SelectQuest;
				// The scroll value is saved before the bar is deactivated, so CreateEpisodeList
				// can apply it again.
				_lastEpisodeScrollVal = _scrollBar.scrollValue;
				_scrollBar.gameObject.SetActive(false);
				_panelScenario.ChangeScenario(PanelScenario.ScenarioType.Free);
				break;
			
			case MenuType.SelectQuest:
				int idx = item.GetIndex();
				// A second tap on the highlighted row starts the drama, but only if the row's
				// current menu state is Current. Otherwise the tap does nothing and plays no
				// sound.
				if (_targetQuestIdx == idx)
				{
					if (_menuItems[idx].GetCurrentMenuState() == MainMenuItem.MenuState.Current)
					{
						SoundManager.GetSePlayer().PlaySE("SE_FIX");
						_targetQuestID = _menuItems[idx].GetQuestID();
						_panelScenario.PlayQuestDrama(_targetQuestID);
					}
				}
				else
				{
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					if (_targetQuestIdx >= 0)
					{
						// Only one row is highlighted at a time, so the previous highlight is
						// cleared first.
						_menuItems[_targetQuestIdx].SetActiveBase(false);
					}
					_targetQuestID = _menuItems[idx].GetQuestID();
					_targetQuestIdx = idx;
					_menuItems[idx].SetActiveBase(true);
					// The detail pane is driven by the row's GetMenuState, which decides whether
					// the GO button appears.
					SetQuestInfo( _targetQuestID, _menuItems[idx].GetMenuState());
				}
				break;
		}
	}
	
	/// <summary>
	/// Only the level and episode index are reset. _targetQuestIdx is cleared the next time
	/// CreateQuestList runs.
	/// </summary>
	public override void ResetPanel()
	{
		_type = MenuType.SelectEpisode;
		_targetEpisodeIdx = -1;
		
		_panelMenuList.DisableSpring();
	}
	
	//----------------------------------------------------
	// 戻るボタンが押された時の処理(親メソッドをオーバーライド)
	// falseがPanelScenarioに帰る
	//----------------------------------------------------
	/// <summary>
	/// 戻るボタンが押された
	/// </summary>
	public override bool Back()
	{
		// The current level is captured first because ResetPanel overwrites _type.
		MenuType currentType = _type;
		ResetPanel();
		
		switch(currentType)
		{
			case MenuType.SelectEpisode:
				// Backing out of the episode list discards its saved scroll position.
				_lastEpisodeScrollVal = 0.0f;
				break;
			
			case MenuType.SelectQuest:
				_panelScenario.ChangeScenario(PanelScenario.ScenarioType.Free);
				break;
		}
		
		_scrollBar.gameObject.SetActive(false);
		// Always returns true.
		return true;
	}
	
	//----------------------------------------------------
	// スクロールバー非表示
	//----------------------------------------------------
	/// <summary>
	/// スクロールバー非表示
	/// </summary>
	public override void HideScrollBar()
	{
		_scrollBar.gameObject.SetActive(false);
		// Only Initialize sets the flag back to false, so later episode lists keep the bar hidden.
		_hideScrollBar = true;
	}

	//----------------------------------------------------
	// エピソードリスト作成
	//----------------------------------------------------
	/// <summary>
	/// エピソードリスト作成
	/// </summary>
	private void CreateEpisodeList()
	{
		_panelScenario.SetPageType(true);


		_panelScenario.SetCategory(PanelScenario.ScenarioType.Free, Text.Get("PanelFree_1098"));

		_nullLeftPages.SetActive(false);

		BookList l = DataManager.booklist.GetBookList(BOOK_TYPE.FREE);
		BookData[] qa = null;
		int itemPoolCnt = _menuItems.Count;
		int createCount = 0;
		if(null!=l) {
			qa = l.list;
		}

		if (qa != null) {
			GameObject obj = null;
			MainMenuItem mainMenuItem = null;
			daAreaInfo areaInfo = null;

			int area_id = 0;
			int index = 0;
			for (int questNo = 0; questNo < qa.Length; questNo++) {
				// The book entry's id is used as an area id.
				area_id = qa[questNo].id;

				// Entries with a negative id skip every area check and always get a row, named
				// with index 0.
				if(area_id < 0){
					index = 0;

				}else{
					// normal
					areaInfo = DataManager.map.getAreaInfo(area_id);
					// Entries are skipped when the area info is missing or disabled. They are also
					// skipped when the area is capped and its open time is negative, lies in the
					// future, or its rank exceeds the player level. Uncapped, enabled areas always
					// pass.
					if(null == areaInfo || false==areaInfo.enable || (true == areaInfo.isCapped && (areaInfo.open < 0 || 
					                                                                                areaInfo.open > DataManager.getServerTime() || areaInfo.rank > DataManager.user.player.lv)) ){
						continue;
					}

					// Named rows are offset by 10. For example, area 3 gives MainMenuItem_013,
					// while negative ids give MainMenuItem_000.
					index = 10 + area_id;
				}

				if (createCount >= itemPoolCnt) {
					obj = NGUITools.AddChild(_listRoot.gameObject, Resources.Load("2D/Prefab/Scenario/MainMenuItem") as GameObject);
					mainMenuItem = obj.GetComponent<MainMenuItem>();
					mainMenuItem.InitMenuItem(this, _borderTop, _borderBtm);
					_menuItems.Add(mainMenuItem);
				} else {
					mainMenuItem = _menuItems[createCount];
					mainMenuItem.gameObject.SetActive(true);
				}
				
				mainMenuItem.SetActiveBase(false);
				mainMenuItem.name = string.Format("MainMenuItem_{0:D3}", index);
				// questNo is the unfiltered array position, which CreateQuestList later uses to
				// index l.list.
				mainMenuItem.SetEpisode(questNo, qa[questNo], MainMenuItem.MenuState.Active);

				createCount++;
			}

			// Leftover pooled items are hidden so they can be reused later.
			for (int i = createCount; i < itemPoolCnt; ++i) {
				_menuItems[i].gameObject.SetActive(false);
			}

			_listRoot.Reposition();
			_panelMenuList.ResetPosition();
		}

		// スクロールバー表示
		if (!_hideScrollBar)
		{
			_scrollBar.gameObject.SetActive(true);
			// The bar is activated with alpha 0 and the saved scroll value.
			_scrollBar.alpha = 0.0f;
			_scrollBar.scrollValue = _lastEpisodeScrollVal;
		}
	}
	
	//----------------------------------------------------
	// クエストリスト作成
	//----------------------------------------------------
	/// <summary>
	/// クエストリスト作成
	/// </summary>
	private void CreateQuestList()
	{
		_nullLeftPages.SetActive(false);

		int[] quest_array = null;
		// The highlight is cleared because row indices from a previous build no longer apply.
		_targetQuestIdx = -1;
		bool isAnomaly = false;
		BookList  l = DataManager.booklist.GetBookList(BOOK_TYPE.FREE);
		if(null != l)
		{
			BookData targetEpisode = l.list[_targetEpisodeIdx];
			quest_array = targetEpisode.quest_list;

			int areaId = targetEpisode.id;
			// Area ids 1 to 6 give isAnomaly = false. Any other id, such as 0 or 7, gives true.
			if(1 <= areaId && 7 > areaId){
				isAnomaly = false;
			}else{
				isAnomaly = true;
			}

			// The entry's title, with literal backslash-n turned into line breaks, becomes the
			// category header.
			string txt = targetEpisode.title.Replace("\\n", "\n");
			_panelScenario.SetCategory( PanelScenario.ScenarioType.Free, txt);
		}

		// ここからメニューリスト
		int itemPoolCnt = _menuItems.Count;
		int createCount = 0;

		if (quest_array != null)
		{
			GameObject obj = null;
			MainMenuItem mainMenuItem = null;

			// ここからメニューリストを作る
			MainMenuItem.MenuState state;

			for (int i = 0; i < quest_array.Length; i++)
			{
				if (i >= itemPoolCnt)
				{
					obj = NGUITools.AddChild(_listRoot.gameObject, Resources.Load("2D/Prefab/Scenario/MainMenuItem") as GameObject);
					mainMenuItem = obj.GetComponent<MainMenuItem>();
					mainMenuItem.InitMenuItem(this, _borderTop, _borderBtm);
					_menuItems.Add(mainMenuItem);
				}
				else
				{
					mainMenuItem = _menuItems[i];
					mainMenuItem.gameObject.SetActive(true);
				}

				mainMenuItem.name = string.Format("MainMenuItem_{0:D3}", i);

				mainMenuItem.SetActiveBase(false);

				// State derivation: a cleared quest is Active. An uncleared quest is Current only
				// when its digest, area and place are all found, the area is not capped, the place
				// is enabled, and isPlayable is true. Every other case stays Disable.
				state = MainMenuItem.MenuState.Disable;
				if (DataManager.quest.isCleared(quest_array[i])) {
					state = MainMenuItem.MenuState.Active;
				} else {
					QuestDigest digest = DataManager.quest.findDigest(quest_array[i]);
					if(null != digest){
						daAreaInfo areaInfo = DataManager.map.getAreaInfo(digest.area_id);
						if(null != areaInfo){
							daPlaceInfo placeInfo = areaInfo.getPlace(digest.place_id);
							if(null != placeInfo && false == areaInfo.isCapped && true==placeInfo.enable){
								if(DataManager.quest.isPlayable(digest.quest_id)){
									state = MainMenuItem.MenuState.Current;
								}else{
									state = MainMenuItem.MenuState.Disable;
								}
							}
						}
					}
				}

				// When isAnomaly is true, rows use ButtonActiveState.ActiveAndCurrent and are
				// passed true. Otherwise they use All and false.
				if(isAnomaly == true){
					mainMenuItem.SetQuest(i, quest_array[i], state, MainMenuItem.ButtonActiveState.ActiveAndCurrent, true);
				}else{
					mainMenuItem.SetQuest(i, quest_array[i], state, MainMenuItem.ButtonActiveState.All, false);
				}

				createCount++;
			}
		}

		// The bar is shown only for 7 or more rows, regardless of _hideScrollBar. This method
		// never hides it, so it stays as SelectMenu or Back left it.
		if(6 < createCount){
			_scrollBar.gameObject.SetActive(true);
		}

		// 使われていないアイテムを非表示にする
		for (int i = createCount; i < itemPoolCnt; ++i)
		{
			_menuItems[i].gameObject.SetActive(false);
		}
		
		// リストを正しい位置に整列させ、ドラッグパネルをリセットする。
		_listRoot.Reposition();
		_panelMenuList.ResetPosition();
	}
	
	//----------------------------------------------------
	// 詳細情報セット
	//----------------------------------------------------
	/// <summary>
	/// 詳細情報セット
	/// </summary>
	private void SetQuestInfo(int questID, MainMenuItem.MenuState state)
	{
		// A quest without a digest hides the whole left page and leaves the label and button
		// untouched.
		QuestDigest digest = DataManager.quest.findDigest(questID);
		
		// なし
		if (null == digest)
		{
			_nullLeftPages.SetActive(false);
			return;
		}
		else
		{
			if (!_nullLeftPages.activeSelf)
			{
				_nullLeftPages.SetActive(true);
			}
		}
		
		string doPlace = string.Empty;
		int areaId = digest.area_id;
		int placeId = digest.place_id;

		// If the area or place lookup fails, doPlace stays empty and the label shows only the
		// prefix text.
		daAreaInfo areaInfo = DataManager.map.getAreaInfo(areaId);
		if(null != areaInfo){
			daPlaceInfo placeInfo = areaInfo.getPlace(placeId);
			if(null != placeInfo){
				doPlace = placeInfo.name;
			}
		}

		_txtQuestPlace.text = Text.Get("CharaInfo_979") + doPlace;

		// The GO button is shown and enabled only for Current. Every other state hides it.
		switch (state)
		{
			case MainMenuItem.MenuState.Current:
				_goButton.gameObject.SetActive(true);
				_goButton.isEnabled = true;
				break;

			default:
				_goButton.gameObject.SetActive(false);
				break;
		}
	}
	

	//----------------------------------------------------
	// GOボタン押下
	//----------------------------------------------------
	/// <summary>
	/// GOボタン
	/// </summary>
	private void OnClickGo()
	{
		// Acts on the last quest highlighted in SelectMenu. It returns silently if that quest has
		// no digest.
		QuestDigest digest = DataManager.quest.findDigest(_targetQuestID);
		
		if (digest == null)
			return;
		
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		// The map type is set to Town before the area and town IDs are filled in.
		SeqMap._currentMapType = SeqMap.MapType.Town;

		daAreaInfo areaInfo = DataManager.map.getAreaInfo(digest.area_id);
		if(null != areaInfo){
			// The world id is stored only when the area info exists. Otherwise the previous SeqMap
			// world id and PlayerPrefs value stay in place.
			SeqMap._currentWorldID = areaInfo.worldId;
			PlayerPrefs.SetInt("WorldId", areaInfo.worldId);
		}

		SeqMap._currentAreaID = digest.area_id;
		SeqMap._currentTownID = digest.place_id;
		// Keys are built from the area id. For example, area 5 writes LastFrom5 with the place id
		// and LastTo5 with -1.
		PlayerPrefs.SetInt("LastFrom" + digest.area_id.ToString(),digest.place_id);
		PlayerPrefs.SetInt("LastTo" + digest.area_id.ToString(),-1);
		_panelScenario.OnClickGo();
	}
}
