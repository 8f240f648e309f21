/*
 * Shows collaboration episodes from the COLLABO book list and, once one is picked, that episode's
 * quests next to its title and description. SetScenarioPage chooses between the two lists from
 * _targetEpisodeIdx. SelectMenu sets that index on the episode list and plays a quest drama on the
 * quest list, and Back or ResetPanel return to the episode list. Both lists share one pool of
 * MainMenuItem rows that grows on demand and hides surplus rows.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Collaborationパネル
/// </summary>
public class PanelCollaboration : PanelScenarioBase
{
	public UIDraggablePanel _panelMenuList;
	public UIGrid _listRoot;
	public UIScrollBar _scrollBar;

	public UILabel _txtTitile;
	public UILabel _txtEventDigest;
	public UIDraggablePanel _panelTxtScroll;
	public GameObject _nullScrollTxt;

	/// <summary>
	/// Pool reused in order by both lists; rows are deactivated when not needed, never destroyed.
	/// </summary>
	List<MainMenuItem> _menuItems;

	/// <summary>
	/// Position of the selected episode in the COLLABO book list; -1 means the episode list is
	/// shown.
	/// </summary>
	int _targetEpisodeIdx;

	float _lastEpisodeScrollVal = 0f;
	bool _hideScrollBar;

	float _borderTop;
	float _borderBtm;

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize(PanelScenario panelScenario)
	{
		base.Initialize(panelScenario);

		_menuItems = new List<MainMenuItem>();
		_targetEpisodeIdx = -1;
		_lastEpisodeScrollVal = 0f;
		_scrollBar.gameObject.SetActive(false);
		_hideScrollBar = false;
		_type = MenuType.SelectEpisode;

		GameObject go = GameObject.Find("UI_Root");
		float parentScale = go.transform.localScale.y;
		_borderTop = 400f * parentScale;
		_borderBtm = -400f * parentScale;
	}

	/// <summary>
	/// シナリオ内容設定
	/// </summary>
	public override void SetScenarioPage()
	{
		if (_targetEpisodeIdx >= 0) {
			CreateQuestList();
		} else {
			CreateEpisodeList();
		}
	}

	/// <summary>
	/// メニュー選択
	/// </summary>
	public override void SelectMenu(GameObject menuItem)
	{
		MainMenuItem mainMenuItem = menuItem.GetComponent<MainMenuItem>();
		switch (_type) {
		case MenuType.SelectEpisode:
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			_targetEpisodeIdx = mainMenuItem.GetIndex();
			_type = MenuType.SelectQuest;
			// Saved before the bar is hidden so CreateEpisodeList can restore it.
			_lastEpisodeScrollVal = _scrollBar.scrollValue;
			_scrollBar.gameObject.SetActive(false);
			_panelScenario.ChangeScenario(PanelScenario.ScenarioType.Collaboration);
			break;
		case MenuType.SelectQuest:
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
			int idx = mainMenuItem.GetIndex();
			// The quest ID is read from the pool entry at the clicked row's index; CreateQuestList
			// gives each row its own pool position as the index.
			int questID = _menuItems[idx].GetQuestID();
			_panelScenario.PlayQuestDrama(questID);
			break;
		}
	}

	/// <summary>
	/// パネルリセット
	/// </summary>
	public override void ResetPanel()
	{
		_type = MenuType.SelectEpisode;
		_targetEpisodeIdx = -1;
		_panelMenuList.DisableSpring();
	}

	/// <summary>
	/// 戻るボタン
	/// </summary>
	public override bool Back()
	{
		// Captured first because ResetPanel sets _type back to SelectEpisode.
		MenuType backType = _type;
		ResetPanel();
		switch (backType) {
		case MenuType.SelectEpisode:
			_lastEpisodeScrollVal = 0f;
			break;
		case MenuType.SelectQuest:
			_panelScenario.ChangeScenario(PanelScenario.ScenarioType.Collaboration);
			break;
		}
		_scrollBar.gameObject.SetActive(false);
		
		return true;
	}

	/// <summary>
	/// スクロールバーを非表示にする
	/// </summary>
	public override void HideScrollBar()
	{
		_scrollBar.gameObject.SetActive(false);
		// Once set, CreateEpisodeList no longer shows the bar; only Initialize clears the flag.
		_hideScrollBar = true;
	}

	#region BookData & BookListに対応
	/// <summary>
	/// エピソード一覧を作成
	/// </summary>
	void CreateEpisodeList()
	{
		// 左のシナリオ欄の色
		_panelScenario.SetPageType(true);

		_panelScenario.SetCategory(PanelScenario.ScenarioType.Collaboration, Text.Get("PanelCollaboration_1094"));

		_nullLeftPages.SetActive(false);

		int listCount = _menuItems.Count;
		int episodeCount = 0;

		BookList collaboList = DataManager.booklist.GetBookList(BOOK_TYPE.COLLABO);
		BookData[] mqLists = null;
		if (collaboList != null) {
			mqLists = collaboList.list;
		}

		if (mqLists != null) {
			GameObject menuObj = null;
			MainMenuItem mainMenuItem = null;
			for (int i = 0; i < mqLists.Length; i++) {
				// Unreleased entries are skipped: a negative release_time, or one later than the
				// server time.
				if (mqLists[i].release_time < 0 || mqLists[i].release_time > DataManager.getServerTime()) {
					continue;
				}
				if (episodeCount >= listCount) {
					menuObj = NGUITools.AddChild(_listRoot.gameObject,
					                             Resources.Load("2D/Prefab/Scenario/MainMenuItem") as GameObject);
					mainMenuItem = menuObj.GetComponent<MainMenuItem>();
					mainMenuItem.InitMenuItem(this, _borderTop, _borderBtm);
					_menuItems.Add(mainMenuItem);
				} else {
					mainMenuItem = _menuItems[episodeCount];
					mainMenuItem.gameObject.SetActive(true);
				}

				// スキン・スターの表示を無効に
				mainMenuItem.SetActiveBase(false);

				// エピソードを表示
				mainMenuItem.gameObject.name = string.Format("MainMenuItem_{0:D3}", mqLists[i].id);

				// The row gets the book-list position i rather than episodeCount, so the stored
				// index still addresses the book list when earlier entries were skipped; rows are
				// named by episode ID, e.g. 7 gives MainMenuItem_007.
				mainMenuItem.SetEpisode(i, mqLists[i], MainMenuItem.MenuState.Active);
				episodeCount++;
			}
			// Reached only when a list exists; surplus pooled rows are hidden, then the grid and
			// panel are reset.
			for (int i = episodeCount; i < listCount; i++) {
				_menuItems[i].gameObject.SetActive(false);
			}
			_listRoot.Reposition();
			_panelMenuList.ResetPosition();
		}

		if (!_hideScrollBar) {
			_scrollBar.gameObject.SetActive(true);
			_scrollBar.alpha = 0f;
			// Restores the value saved in SelectMenu, or 0 after Back from the episode list.
			_scrollBar.scrollValue = _lastEpisodeScrollVal;
		}
	}

	/// <summary>
	/// クエスト一覧を作成
	/// </summary>
	void CreateQuestList()
	{
		// 左のシナリオ欄を消す
		_panelScenario.HideCategory();

		int[] chapterList = null;
		BookList collaboList = DataManager.booklist.GetBookList(BOOK_TYPE.COLLABO);
		if (collaboList != null) {
			// Title and description come from the same book entry and are filled before the rows.
			BookData bookData = collaboList.list[_targetEpisodeIdx];
			chapterList = bookData.quest_list;
			// イベントに書かれているタイトルと説明文を作成
			CreateEventDigest(bookData);
		}

		int listCount = _menuItems.Count;
		int questCount = 0;

		if(chapterList != null)	{
			GameObject menuObj = null;
			MainMenuItem mainMenuItem = null;
			// Quests are not filtered by release time; every ID in quest_list gets a row named
			// from the quest ID, e.g. 12 gives MainMenuItem_012.
			for (int i = 0; i < chapterList.Length; i++) {
				if (i >= listCount) {
					menuObj = NGUITools.AddChild(_listRoot.gameObject,
					                             Resources.Load("2D/Prefab/Scenario/MainMenuItem") as GameObject);
					mainMenuItem = menuObj.GetComponent<MainMenuItem>();
					mainMenuItem.InitMenuItem(this, _borderTop, _borderBtm);
					_menuItems.Add(mainMenuItem);
				} else {
					mainMenuItem = _menuItems[i];
					mainMenuItem.gameObject.SetActive(true);
				}
				mainMenuItem.gameObject.name = string.Format("MainMenuItem_{0:D3}", chapterList[i]);

				// スキン・スターの表示を無効に
				mainMenuItem.SetActiveBase(false);
				MainMenuItem.MenuState menuState = MainMenuItem.MenuState.Active;

				// chapter.bookData.questList内のデータを1つずつ入力している
				mainMenuItem.SetQuest(i, chapterList[i], menuState, MainMenuItem.ButtonActiveState.All, false);
				questCount++;
			}
		}
		// With no quest list questCount stays 0, so every pooled row is hidden.
		for (int i = questCount; i < listCount; i++) {
			_menuItems[i].gameObject.SetActive(false);
		}

		_listRoot.Reposition();
		_panelMenuList.ResetPosition();
	}

	/// <summary>
	/// イベント詳細生成
	/// </summary>
	/// <param name="targetEpisode">Target episode.</param>
	void CreateEventDigest(BookData targetEpisode)
	{
		// 左のシナリオ欄を表示できるように
		_nullLeftPages.SetActive(true);

		string episodeTitle = targetEpisode.title.Replace("\\n", "\n");
		_txtTitile.text = episodeTitle;
		string txtDigest = string.Empty;
		// A null description becomes an empty string so the Replace below has a string to work on.
		if (targetEpisode.desc != null) {
			txtDigest = targetEpisode.desc;
		}
		txtDigest = txtDigest.Replace("\\n", "\n");

		_txtEventDigest.lineWidth = 282;
		_txtEventDigest.text = txtDigest;

		string txt = _txtEventDigest.processedText;
		txt = StringExtensions.ReProcessText(txt);
		// When ReProcessText changes the wrapped text, the width grows by 0.7 times the x scale,
		// truncated, and the reprocessed text is shown; e.g. an x scale of 30 gives 282 + 21 =
		// 303.
		if (_txtEventDigest.processedText != txt) {
			// ラベルを拡張して再表示
			_txtEventDigest.lineWidth += (int)(_txtEventDigest.transform.localScale.x * 0.7f);
			_txtEventDigest.text = txt;
		}

		// ドラッグ出来るようにする
		BoxCollider bc = NGUITools.AddWidgetCollider(_nullScrollTxt);
		Vector3 v = bc.center;
		v.z = 0f;
		bc.center = v;
		_panelTxtScroll.DisableSpring();
		_panelTxtScroll.ResetPosition();
	}
	#endregion
}
