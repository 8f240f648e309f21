/*
 * Builds the main-story panel: a chapter list split into two parts at episode index 10, and the
 * quest steps of one chapter, with states derived from the next main quest. The static
 * _targetQuestID carries a quest across panel rebuilds. When it is positive, SetScenarioPage
 * reopens that quest's chapter and focuses its row. SetCurrentEffect, SetNextEffect and
 * IsEffectDone then work on _targetQuestIdx to play the unlock effect on the current row and
 * advance to the next one. Rows come from a pool of MainMenuItem objects shared by both levels,
 * and leftover rows are hidden.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// メインストーリー
/// </summary>
public class PanelMainStory : PanelScenarioBase
{
	/// <summary>
	/// Static, so its value outlives this instance. A positive value makes SetScenarioPage open the
	/// chapter containing this quest. ResetPanel and episode selection set it back to -1.
	/// </summary>
	public static int _targetQuestID = -1;
	/// <summary>
	/// Part number shown in the header: 1 covers chapter indices 0 to 9, and 2 covers index 10
	/// onward. SetScenarioPage sets it to 2, and nothing in this class sets it back to 1.
	/// </summary>
	public static int _targetMainStory = 1;
	public UILabel			_txtMainNo;
	public GameObject		_chapterLabel;
	public UILabel			_txtEpisode;	//章数
	public GameObject       _nullEpisodeNum;
	public UIDraggablePanel _panelScrollMenu;
	public UIGrid 			_scrollGrid;
	public UIScrollBar 		_scrollBar;
	
	//チャプター一覧
	private List<MainMenuItem> _menuItems;
	private int				_targetEpisodeIdx;
	/// <summary>
	/// Row of _targetQuestID in the current quest list, or -1. SetNextEffect moves it one row
	/// forward.
	/// </summary>
	private int				_targetQuestIdx;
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
		_targetEpisodeIdx = -1;	//最新話｛チャプター未選択値}
		_targetQuestIdx = -1;	//セクション未選択値
		_lastEpisodeScrollVal = 0.0f;
		_scrollBar.gameObject.SetActive(false);
		_hideScrollBar = false;
		// 選択状態はエピソード
		_type = MenuType.SelectEpisode;
		
		//メニュアイテムの境界値を計算
		GameObject uiRoot = GameObject.Find("UI_Root");
		float uiScaleY = uiRoot.transform.localScale.y;
		// Both borders are 400 times UI_Root's Y scale, positive for the top and negative for the
		// bottom. Each pooled item receives them in InitMenuItem.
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
		// ストーリー再生に遷移した場合
		if (_targetQuestID > 0)
		{
			// The chapter index is derived from the target quest. This overrides any index chosen
			// earlier, so the list opens on the chapter of the quest just played.
			EpisodeDesc episodeDesc = DataManager.episode.getEpisodeDesc(_targetQuestID);
			_targetEpisodeIdx = episodeDesc.index;
		}
		
		// ストーリーセクション作成
		if (_targetEpisodeIdx >= 0)
		{
			// エピソード10以降の場合はメインストーリー第二部とする
			if(_targetEpisodeIdx >= 10){
				// Opening a chapter at index 10 or above switches the header to part 2.
				_targetMainStory = 2;
			}

			CreateQuestList();
		}
		// ストーリーリスト作成
		else
		{
			CreateEpisodeList();
		}
		
		// The category is set after either list is built, whichever level was shown.
		_panelScenario.SetCategory (PanelScenario.ScenarioType.MainStory);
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
				// The target quest is cleared so SetScenarioPage uses the tapped chapter instead
				// of recomputing one from an older quest.
				_targetQuestID = -1;	//Questを未選択に合わせる
				_type = MenuType.SelectQuest;
				_lastEpisodeScrollVal = _scrollBar.scrollValue;
				_scrollBar.gameObject.SetActive(false);
				_panelScenario.ChangeScenario(PanelScenario.ScenarioType.MainStory);
				break;
			
			case MenuType.SelectQuest:
				int idx = item.GetIndex();
				// Rows whose IsDramaPlayable is false ignore the tap without any sound.
				if (_menuItems[idx].IsDramaPlayable())
				{
					SoundManager.GetSePlayer().PlaySE("SE_FIX");
					_targetQuestID = _menuItems[idx].GetQuestID();
					_panelScenario.PlayQuestDrama(_targetQuestID);
				}
				break;
		}
	}
	
	public override void ResetPanel()
	{
		_type = MenuType.SelectEpisode;
		// The static quest target is reset too, so the next SetScenarioPage shows the chapter
		// list.
		_targetQuestID = -1;	//クエスト未選択値
		_targetEpisodeIdx = -1;	//最新話未選択値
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
		MenuType currentType = _type;
		// The current level is captured first because ResetPanel overwrites _type.
		ResetPanel();
		
		switch(currentType)
		{
			case MenuType.SelectEpisode:
				_lastEpisodeScrollVal = 0.0f;
				break;
			
			case MenuType.SelectQuest:
				_panelScenario.ChangeScenario(PanelScenario.ScenarioType.MainStory);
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
		// Only Initialize sets the flag back to false.
		_hideScrollBar = true;
	}
	
	//----------------------------------------------------
	// 演出用 エフェクト
	//----------------------------------------------------
	/// <summary>
	/// 開放エフェクト
	/// </summary>
	public override void SetCurrentEffect()
	{
		// This needs a valid target row, which CreateQuestList sets only when _targetQuestID
		// appears in the chapter. An out-of-range index asserts and does nothing.
		if (_targetQuestIdx < 0 || _targetQuestIdx >= _menuItems.Count)
		{
			DebugUtils.Assert(false, "PanelMainStory.SetCurrentEffect(): idx = " + _targetQuestIdx);
			return;
		}
		
		_menuItems[_targetQuestIdx].SetEffect(0.05f, MainMenuItem.MenuState.Active);
	}

	//----------------------------------------------------
	// 演出用 エフェクト
	//----------------------------------------------------
	/// <summary>
	/// 次章開放演出
	/// </summary>
	//  戻り値がfalseなら終了
	public override bool SetNextEffect()
	{
		// After the last episode there is nothing to unlock. The target row is cleared, the list
		// is scrolled back, and false ends the sequence.
		if (DataManager.episode.isLastEpisode(_targetQuestID))
		{
			EpisodeDesc desc = DataManager.episode.getEpisodeDesc(_targetQuestID);
			
			_targetQuestIdx = -1;
			_panelScrollMenu.ResetPosition();
			return false;
		}
		
		EpisodeInfo info = DataManager.episode.getMainEpisodeInfo(_targetEpisodeIdx);
		// The next step is the row after the target. For example, a target at row 2 makes row 3
		// Current with the title MainMenuItem_1079 text, then 4, a line break and info.title[3].
		int idx = _targetQuestIdx + 1;
		if (info == null || idx < 0 || idx >= _menuItems.Count)
		{
			DebugUtils.Assert(false, "PanelMainStory.SetNextEffect(): idx = " + idx);
			// Returns true on a missing chapter or a bad row, after the assert, so this path does
			// not end the sequence.
			return true;
		}
		
		_menuItems[idx].SetEffect();

		// The target advances, so IsEffectDone and any later SetNextEffect call act on the newly
		// unlocked row.
		_targetQuestIdx = idx;
		_menuItems[idx].SetMenuState(MainMenuItem.MenuState.Current, MainMenuItem.ButtonActiveState.ActiveOnly);
		string strBuf = Text.Get("MainMenuItem_1079") + (idx + 1) + "\n";
		strBuf += info.title[idx];
		_menuItems[idx].SetTitle(strBuf);
		
		return true;
	}
	
	//----------------------------------------------------
	// 演出用 エフェクト
	//----------------------------------------------------
	/// <summary>
	/// 演出用 エフェクト
	/// </summary>
	//  trueでエフェクト終了
	public override bool IsEffectDone()
	{
		// An invalid row counts as finished, so callers waiting on the effect are not held up.
		if (_targetQuestIdx < 0 || _targetQuestIdx >= _menuItems.Count)
		{
			DebugUtils.Assert(false, "PanelMainStory.IsEffectDone(): _targetQuestIdx = " + _targetQuestIdx);
			return true;
		}

		return _menuItems[_targetQuestIdx].IsEffectEnd();
	}

	/// <summary>
	/// ルートクエストの最終章かどうか調べる
	/// </summary>
	bool isClearedRouteQuest(QuestDigest quest)
	{
		// True only for a route quest that is also its last chapter.
		return (quest.isRouteQuest && quest.isLastChapter());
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

		// 部数
		_txtMainNo.text = string.Format(Text.Get("MainStory_Part"),_targetMainStory);

		// チャプターラベル テキスト無し
		_chapterLabel.SetActive(false);
		
		EpisodeInfo[] a = DataManager.episode.getMainEpisode();
		
		//最新メインストーリー取得
		QuestDigest nextMainStory = DataManager.quest.nextMainQuest;
		// The default a.Length shows every chapter in range, none of them Current, when there is
		// no next main quest or it has no episode description.
		int iCurrentEpisode = a.Length;
		if (nextMainStory != null)
		{
			EpisodeDesc desc = DataManager.episode.getEpisodeDesc(nextMainStory.quest_id);
			if (desc != null)
			{
				iCurrentEpisode = desc.index;
				// When the next quest is the cleared last chapter of a route quest and the last
				// episode, the current index moves one past its chapter. For example, index 12
				// becomes 13, so chapter 12 is listed as Active.
				if (isClearedRouteQuest(nextMainStory) && DataManager.episode.isLastEpisode(nextMainStory.quest_id))
				{
					iCurrentEpisode++;	//すべてクリアした場合の対処
				}
			}
			else
			{
				nextMainStory = null;
			}
		}
		
		int itemPoolCnt = _menuItems.Count;
		int createCount = 0;
		
		GameObject obj = null;
		MainMenuItem mainMenuItem = null;

		// 最初と最後のID
		int StartNo = 0;
		int lastNo = a.Length;

		// Part 1 lists indices 0 to 9. Part 2 lists 10 up to the end of the array.
		if(1 == _targetMainStory){
			lastNo = 10;
		}else{
			StartNo = 10;
		}

		for (int questNo = StartNo; questNo < lastNo; ++questNo)
		{
			// 混乱防止
			if(questNo > iCurrentEpisode){
				break;
			}

			if (createCount >= itemPoolCnt)
			{
				obj = NGUITools.AddChild(_scrollGrid.gameObject, Resources.Load("2D/Prefab/Scenario/MainMenuItem") as GameObject);
				mainMenuItem = obj.GetComponent<MainMenuItem>();
				mainMenuItem.InitMenuItem(this, _borderTop, _borderBtm);
				_menuItems.Add(mainMenuItem);
			}
			else
			{
				mainMenuItem = _menuItems[createCount];
				mainMenuItem.gameObject.SetActive(true);
			}
			
			mainMenuItem.name = string.Format("MainMenuItem_{0:D3}", questNo);
			mainMenuItem.SetActiveBase(false);
			MainMenuItem.MenuState state = MainMenuItem.MenuState.Active;

			// 次のメインストーリーが現在のメインストーリーの場合
			if (questNo == iCurrentEpisode)
			{
				state = MainMenuItem.MenuState.Current;
			}
			
			// The row gets the chapter's array index questNo, not its pool position, so in part 2
			// pool row 0 carries index 10. SelectMenu stores that index for CreateQuestList.
			mainMenuItem.SetEpisode(questNo, a[questNo], state);

			createCount++;
		}
		
		for (int i = createCount; i < itemPoolCnt; ++i)
		{
			_menuItems[i].gameObject.SetActive(false);
		}
		
		_scrollGrid.Reposition();
		_panelScrollMenu.ResetPosition();
		
		// スクロールバー表示
		if (!_hideScrollBar)
		{
			_scrollBar.gameObject.SetActive(true);
			_scrollBar.alpha = 0.0f;
			// The bar is activated with alpha 0 and the saved scroll value.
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
		EpisodeInfo[] arr = DataManager.episode.getMainEpisode();
		// _targetEpisodeIdx indexes the full main-episode array and must be within its bounds.
		EpisodeInfo targetEpisode = arr[_targetEpisodeIdx];

		// 部数
		_txtMainNo.text = string.Format(Text.Get("MainStory_Part"),_targetMainStory);

		// チャプターラベル
		_chapterLabel.SetActive(true);

		// 表示補正
		int chapterNo = _targetEpisodeIdx + 1;
		// Part 2 chapters are renumbered from 1. For example, index 12 gives 13, then 3. Index 9
		// stays 10.
		if(chapterNo > 10){
			chapterNo -= 10;
		}
		_txtEpisode.text = Text.Get("Panel_MainStory_Chapter") + ' ' + chapterNo.ToString();
		
		int[] quest_array = targetEpisode.quest;
		
		//クリアしている最大ステップ数（クエストは0から始まり、ステップは1から始まる）
		bool isClearedAll = false;
		int iClearedMaxStep = 0;
		
		//この章の最大ステップ数　chapter内で消化しているステップ数
		QuestDigest nextMainStory = DataManager.quest.nextMainQuest;
		
		EpisodeDesc desc = null;

		int chapterMax = arr.Length;
		if (nextMainStory != null)
		{
			desc = DataManager.episode.getEpisodeDesc(nextMainStory.quest_id);
			if (desc != null)
			{
				chapterMax = desc.index;
				
				// The route-clear bump is skipped when the target quest is the next main quest
				// itself.
				if (_targetQuestID != nextMainStory.quest_id && isClearedRouteQuest(nextMainStory) && DataManager.episode.isLastEpisode(nextMainStory.quest_id))
				{
					chapterMax++;	//routeStoryをすべてクリアした場合の対処
				}
			}
			else
			{
				nextMainStory = null;
			}
		}
		
		// A chapter before chapterMax is fully cleared, so every step is below iClearedMaxStep and
		// shown as Active.
		if (_targetEpisodeIdx < chapterMax)
		{
			isClearedAll = true;
			iClearedMaxStep = quest_array.Length;
		}
		else if (desc != null)
		{
			// In the chapter in progress, step counts from 1, so desc.step rows are below it and
			// row desc.step becomes Current. A cleared final route quest adds one more.
			iClearedMaxStep = desc.step;
			if (isClearedRouteQuest(nextMainStory))
			{
				iClearedMaxStep++;	//routeStoryをすべてクリアした場合の対処
			}
		}
		
		_targetQuestIdx = -1;
		int itemPoolCnt = _menuItems.Count;
		int createCount = 0;
		
		GameObject obj = null;
		MainMenuItem mainMenuItem = null;
		
		for (int i = 0; i < quest_array.Length; i++)
		{
			if (i >= itemPoolCnt)
			{
				obj = NGUITools.AddChild(_scrollGrid.gameObject, Resources.Load("2D/Prefab/Scenario/MainMenuItem") as GameObject);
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
			MainMenuItem.MenuState state = MainMenuItem.MenuState.Disable;
			
			// The target quest's row is Current, and one step is removed from the cleared count.
			// For example, a cleared chapter of 5 steps with the target at row 2 gives rows 0, 1
			// and 3 Active, row 2 Current, and row 4 Current (since 4 == 4).
			if (_targetQuestID == quest_array[i])
			{
				state = MainMenuItem.MenuState.Current;
				_targetQuestIdx = i;
				--iClearedMaxStep;
				isClearedAll = false;	//該当エピソードの場合circle表記にする
			}
			else if (i < iClearedMaxStep)
			{
				state = MainMenuItem.MenuState.Active;
			}
			else if (i == iClearedMaxStep)
			{
				state = MainMenuItem.MenuState.Current;
			}
			
			mainMenuItem.SetQuest(i, quest_array[i], state);
			
			createCount++;
		}
		
		// 使われていないアイテムを非表示にする
		for (int i = createCount; i < itemPoolCnt; ++i)
		{
			_menuItems[i].gameObject.SetActive(false);
		}
		
		// リストを正しい位置に整列させ、ドラッグパネルをリセットする。
		_scrollGrid.Reposition();
		_panelScrollMenu.ResetPosition();
		
		// 既読クエストだった場合は点滅アイコンを消す
		if (_targetQuestIdx >= 0)
		{
			// A target row is scrolled into view and made Current with ActiveOnly buttons. Every
			// pooled item, hidden ones included, has its drama icon turned off.
			SetFocus(_targetQuestIdx);
			_menuItems[_targetQuestIdx].SetMenuState(MainMenuItem.MenuState.Current, MainMenuItem.ButtonActiveState.ActiveOnly);
			foreach (MainMenuItem item in _menuItems)
			{
				item.SetDramaIcon(false);
			}
		}

		// The page type reflects whether the whole chapter is treated as cleared. Finding the
		// target quest forces false.
		_panelScenario.SetPageType(isClearedAll);
		
		// スクロールバー表示
		if (!_hideScrollBar)
		{
			_scrollBar.gameObject.SetActive(true);
			// Unlike the chapter list, no saved scroll value is applied here, because SetFocus or
			// ResetPosition decides the position.
			_scrollBar.alpha = 0.0f;
		}
	}
	
	//----------------------------------------------------
	// スクロールリストの位置を調整
	//----------------------------------------------------
	/// <summary>
	/// 現在クエストにフォーカスを合わせる
	/// </summary>
	private void SetFocus(int index)
	{
		// Rows 0 to 2 are left where ResetPosition put them.
		if (index <= 2)
			return;
		
		// The offset is cellHeight times (index - 1), minus 10. For example, a cellHeight of 100
		// and index 5 move the panel by 390.
		float moveDistance = _scrollGrid.cellHeight * (index - 1);
		// 微調整
		moveDistance -= 10.0f;
		
		_panelScrollMenu.MoveRelative(new Vector3(0f, moveDistance, 0f));
	}
	
	//----------------------------------------------------
	// 破棄
	//----------------------------------------------------
	/// <summary>
	/// 破棄
	/// </summary>
	private void DestroyMenuItems()
	{
		// Each item's GameObject is destroyed, and then the list is cleared, so the next build
		// instantiates fresh rows.
		for (int i = _menuItems.Count - 1; i >= 0; --i)
		{
			DestroyImmediate(_menuItems[i].gameObject);
		}
		
		_menuItems.Clear();
	}
}
