/*
 * Drives a chronicle page with two modes: a list of released cover events and, for one chosen
 * event, its quests framed by two cover-result rows beside a digest of title, rank and text.
 * SetScenarioPage picks the mode from a static requested event ID, the selected book index, or
 * neither. SelectMenu moves from the event list to the quest list and starts dramas, while Back
 * and ResetPanel return to the event list. Both lists reuse one pool of CampMenuItem rows,
 * creating rows only when the pool is too short and hiding the surplus. The selected book index
 * and its matching cover result are shared state read by the list builders, the digest and
 * PlayCoverResult.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Chronicleパネル
/// </summary>
public class PanelChronicle : PanelScenarioBase
{
	public UIDraggablePanel _panelCampaignList;
	public UIGrid _listRoot;
	public UIScrollBar _scrollBar;

	public UIDraggablePanel _panelTxtScroll;
	public UILabel _txtTitile;
	public UILabel _txtRankTag;
	public UILabel _txtRankNum;
	public UILabel _txtEventDigest;
	public GameObject _nullScrollTxt;
	public GameObject _nullRankBox;

	/// <summary>
	/// Static, so a caller can request an event before the panel builds its page; -1 means no
	/// request, and SetScenarioPage clears it after one use.
	/// </summary>
	public static int _targetEventID = -1;

	/// <summary>
	/// Pool of rows shared by the event list and the quest list; rows are reused in order and
	/// surplus rows are deactivated, never destroyed.
	/// </summary>
	List<CampMenuItem> _menuItems;

	/// <summary>
	/// Position of the selected event in the COVER book list, or -1 while the event list is shown.
	/// </summary>
	int _targetEventIdx;

	/// <summary>
	/// Scroll value of the event list saved on selection so the list reopens at the same place;
	/// Back from the event list resets it to 0.
	/// </summary>
	float _lastEpisodeScrollVal = 0f;
	bool _hideScrollBar;

	/// <summary>
	/// Cover result matching the selected event, or null when none matched; CreateEventDigest shows
	/// the not-yet-attempted text on null.
	/// </summary>
	CoverResult _result;

	float _borderTop;
	float _borderBtm;
	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize(PanelScenario panelScenario)
	{
		base.Initialize(panelScenario);

		_menuItems = new List<CampMenuItem>();
		_targetEventIdx = -1;
		_lastEpisodeScrollVal = 0f;
		_scrollBar.gameObject.SetActive(false);
		_hideScrollBar = false;
		_type = MenuType.SelectEpisode;

		GameObject go = GameObject.Find("UI_Root");
		float parentScale = go.transform.localScale.y;
		// Borders sit 400 units above and below centre in UI_Root's scale, e.g. a y scale of
		// 0.0025 gives 1.0 and -1.0, and each row receives them through InitMenuItem.
		_borderTop = 400f * parentScale;
		_borderBtm = -400f * parentScale;
	}

	/// <summary>
	/// シナリオ内容設定
	/// </summary>
	public override void SetScenarioPage()
	{
		// IDで指定
		if (_targetEventID >= 0) {
			// イベントが存在しない場合には、一覧を表示する
			FindTargetEvent(_targetEventID);
			// Cleared straight after the lookup so later page builds use the index-based branches
			// instead of searching again.
			_targetEventID = -1;
			if (_targetEventIdx >= 0) {
				// イベントが存在した場合
				_type = MenuType.SelectQuest;
				CreateQuestList();
			} else {
				CreateEventList();
			}
		} else if (_targetEventIdx < 0) {
			// 一覧表示
			CreateEventList();
		} else {
			// 選択中
			BookList bookList = DataManager.booklist.GetBookList(BOOK_TYPE.COVER);
			// Guards against an index left over from a longer earlier book list; with no book list
			// or an out-of-range index nothing is built.
			if (bookList != null && (_targetEventIdx < bookList.list.Length)) {
				// BookDataとCoverResultから_resultに該当するデータを探す
				BookData bookData = bookList.list[_targetEventIdx];
				_result = null;
				if (DataManager.cover != null && DataManager.cover.result != null) {
					CoverResult[] coverResults = DataManager.cover.result;
					for (int ii = 0; ii < coverResults.Length; ii++) {
						if (coverResults[ii].cover_id == bookData.id) {
							_result = coverResults[ii];
							break;
						}
					}
				}
				CreateQuestList();
			}
		}
	}

	/// <summary>
	/// ターゲットのイベントを検索
	/// coverIDから__targetEvendIdxと_resultを求める
	/// （_targetEvendIdx：bookListのどのstoryEventに該当するか、_result：推奨難易度を格納）
	/// </summary>
	/// <param name="targetEventID">Target event I.</param>
	void FindTargetEvent(int targetEventID)
	{
		// Both outputs are reset first so a failed search leaves -1 and null rather than values
		// from a previous event.
		_targetEventIdx = -1;
		_result = null;

		BookList bookList = DataManager.booklist.GetBookList(BOOK_TYPE.COVER);
		if (bookList != null) {
			BookData[] bookData = bookList.list;
			for (int i = 0; i < bookData.Length; i++) {
				if (bookData[i].id == targetEventID) {
					_targetEventIdx = i;
					break;
				}
			}
		}
		// The cover results are searched separately from the book list, so _result can be set even
		// when the ID is absent from the book list.
		if (DataManager.cover != null && DataManager.cover.result != null) {
			CoverResult[] coverResults = DataManager.cover.result;
			for (int i = 0; i < coverResults.Length; i++) {
				if (coverResults[i].cover_id == _targetEventID) {
					_result = coverResults[i];
					break;
				}
			}
		}
	}

	/// <summary>
	/// メニュー選択
	/// </summary>
	public override void SelectMenu(GameObject menuItem)
	{
		CampMenuItem campMenuItem = menuItem.GetComponent<CampMenuItem>();
		switch (_type) {
		case MenuType.SelectEpisode:
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			_targetEventIdx = campMenuItem.GetIndex();
			// Clearing the request makes SetScenarioPage take the selected-index branch instead of
			// an old ID lookup.
			_targetEventID = -1;
			_type = MenuType.SelectQuest;
			// Saved before the bar is hidden so CreateEventList can restore the position on
			// return.
			_lastEpisodeScrollVal = _scrollBar.scrollValue;
			_scrollBar.gameObject.SetActive(false);
			_panelScenario.ChangeScenario(PanelScenario.ScenarioType.Chronicle);
			break;
		case MenuType.SelectQuest:
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
			int idx = campMenuItem.GetIndex();
			// A negative row index routes to cover-result playback, with the row's quest ID passed
			// as the mode; other rows play the quest drama by ID.
			if (idx < 0) {
				PlayCoverResult(campMenuItem.GetQuestID());
			} else {
				int questID = campMenuItem.GetQuestID();
				_panelScenario.PlayQuestDrama(questID);
			}
			break;
		}
	}

	/// <summary>
	/// パネルリセット
	/// </summary>
	public override void ResetPanel()
	{
		_type = MenuType.SelectEpisode;
		_targetEventID = -1;
		_targetEventIdx = -1;
		_panelCampaignList.DisableSpring();
	}

	/// <summary>
	/// 戻るボタン
	/// </summary>
	public override bool Back()
	{
		// The current mode is captured first because ResetPanel overwrites _type with
		// SelectEpisode.
		MenuType backType = _type;
		ResetPanel();
		switch (backType) {
		case MenuType.SelectEpisode:
			_lastEpisodeScrollVal = 0f;
			break;
		case MenuType.SelectQuest:
			// ResetPanel has already cleared the index and the ID, so a following SetScenarioPage
			// builds the event list.
			_panelScenario.ChangeScenario(PanelScenario.ScenarioType.Chronicle);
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
		// Once set, neither list builder shows the bar again; only Initialize clears the flag.
		_hideScrollBar = true;
	}

	/// <summary>
	/// 左ページを表示
	/// </summary>
	public override void HideLeftPages(bool hide)
	{
		// Showing the left pages is ignored while the event list is displayed; hiding always
		// proceeds.
		if (!hide && _type == MenuType.SelectEpisode) {
			return;
		}
		_nullLeftPages.SetActive(!hide);
	}

	#region BookData & BookListに対応
	/// <summary>
	/// イベント一覧を生成
	/// </summary>
	void CreateEventList()
	{
		// 左のシナリオ欄の色
		_panelScenario.SetPageType(true);

		// 左のシナリオ欄のセレクトボタン
		_nullLeftPages.SetActive(false);

		_panelScenario.SetCategory(PanelScenario.ScenarioType.Chronicle, Text.Get("PanelChronicle_1090"));

		int listCount = _menuItems.Count;
		int eventCount = 0;
		CoverResult[] coverResults = DataManager.cover.result;
		BookList bookLists = DataManager.booklist.GetBookList(BOOK_TYPE.COVER);
		if (bookLists != null) {
			BookData[] bookDatas = bookLists.list;
			GameObject menuObj = null;
			CampMenuItem campMenuItem = null;
			for (int i = 0; i < bookDatas.Length; i++) {				// 開いているストーリーイベント数だけ
				// Only released entries are listed: a negative release_time, or one later than
				// server time, skips the entry, e.g. release_time 1000 at server time 900 is
				// skipped.
				if (bookDatas[i].release_time < 0 || bookDatas[i].release_time > DataManager.getServerTime()) {
					continue;
				}
				// eventCount counts visible rows, so a new row is created only after every pooled
				// row is in use.
				if (eventCount >= listCount) {
					menuObj = NGUITools.AddChild(_listRoot.gameObject,
					                             Resources.Load("2D/Prefab/Scenario/CampainMenuItem") as GameObject);
					campMenuItem = menuObj.GetComponent<CampMenuItem>();
					campMenuItem.InitMenuItem(this, _borderTop, _borderBtm);
					_menuItems.Add(campMenuItem);
				} else {
					campMenuItem = _menuItems[eventCount];
					campMenuItem.gameObject.SetActive(true);
				}
				campMenuItem.gameObject.name = string.Format("EventMenuItem_{0:D3}", eventCount);

				// Literal backslash-n sequences become real line breaks; the result is written
				// back into the book data itself.
				bookDatas[i].title = bookDatas[i].title.Replace("\\n", "\n");
				campMenuItem._txtLabel.lineWidth = 320;

				// The row gets the book-list position i, not eventCount, so the index SelectMenu
				// stores as _targetEventIdx still addresses the book list when earlier entries
				// were skipped.
				campMenuItem.SetEvent(i, bookDatas[i], CampMenuItem.MenuState.Active);
				eventCount++;
			}
		}
		// Rows left over from a longer earlier list are hidden.
		for (int i = eventCount; i < listCount; i++) {
			_menuItems[i].gameObject.SetActive(false);
		}

		_panelCampaignList.DisableSpring();
		// Repositioning is skipped when no entry is released.
		if (eventCount > 0) {
			_listRoot.Reposition();
			_panelCampaignList.ResetPosition();
		}
		if (!_hideScrollBar) {
			_scrollBar.gameObject.SetActive(true);
			_scrollBar.alpha = 0f;
			// Restores the position saved in SelectMenu; alpha 0 starts the bar invisible.
			_scrollBar.scrollValue = _lastEpisodeScrollVal;
		}
	}

	/// <summary>
	/// クエストリストを生成
	/// </summary>
	void CreateQuestList()
	{
		// 左のシナリオ欄の色
		_panelScenario.SetPageType(true);
		_panelScenario.HideCategory();

		// 左のシナリオ欄を表示できないように
		_nullLeftPages.SetActive(true);

		int listCount = _menuItems.Count;
		int questCount = 0;
		BookList chapterLists = DataManager.booklist.GetBookList(BOOK_TYPE.COVER);
		string eventDesc = string.Empty;
		if (chapterLists != null) {
			BookData bookData = chapterLists.list[_targetEventIdx];
			_txtTitile.text = bookData.title.Replace("\\n", "\n");
			eventDesc = bookData.desc;
			int[] chapterList = bookData.quest_list;
			// Two extra rows frame the quests: row 0 and the last row are cover-result rows, and
			// the rows between hold the quests in order. With 3 quests questCount is 5, rows 1 to
			// 3 take quests 0 to 2, and rows 0 and 4 are cover results.
			questCount = chapterList.Length + 2;
			int chapterCnt = 0;
			GameObject chapterObj = null;
			CampMenuItem campMenuItem = null;
			for (int i = 0; i < questCount; i++) {
				if (i >= listCount) {
					chapterObj = NGUITools.AddChild(_listRoot.gameObject,
					                                Resources.Load("2D/Prefab/Scenario/CampainMenuItem")
					                                as GameObject);
					campMenuItem = chapterObj.GetComponent<CampMenuItem>();
					campMenuItem.InitMenuItem(this, _borderTop, _borderBtm);
					_menuItems.Add(campMenuItem);
				} else {
					campMenuItem = _menuItems[i];
					campMenuItem.gameObject.SetActive(true);
				}
				campMenuItem.gameObject.name = string.Format("EventMenuItem_{0:D3}", i);

				// チャプター欄を1段階拡張
				Vector3 sc = campMenuItem._btnSprite.transform.localScale;
				// Widens each row's button sprite and sets the label to shrink into a 256 by 54
				// area.
				sc.x = 308f;
				campMenuItem._btnSprite.transform.localScale = sc;

				campMenuItem._txtLabel.lineWidth = 256;
				campMenuItem._txtLabel.lineHeight = 54;
				campMenuItem._txtLabel.shrinkToFit = true;

				// スキン・スターの表示を無効に
				campMenuItem.SetActiveBase(false);

				if (i == 0 || i == questCount - 1) {
					// The first argument is true only for row 0, which tells the two cover-result
					// rows apart.
					campMenuItem.SetCoverResult(i == 0, CampMenuItem.MenuState.Active);
				} else {
					campMenuItem.SetQuest(chapterCnt, chapterList[chapterCnt], CampMenuItem.MenuState.Active);
					chapterCnt++;
				}
			}
		}
		for (int i = questCount; i < listCount; i++) {
			_menuItems[i].gameObject.SetActive(false);
		}
		
		_listRoot.Reposition();
		_panelCampaignList.ResetPosition();
		if (!_hideScrollBar) {
			_scrollBar.gameObject.SetActive(true);
			_scrollBar.alpha = 0f;
		}

		// Called after the rows so the digest uses the _result found earlier; an empty description
		// is passed when there is no book list.
		CreateEventDigest(eventDesc);
	}

	/// <summary>
	/// イベント詳細生成
	/// </summary>
	/// <param name="eventDesc">Event desc.</param>
	void CreateEventDigest(string eventDesc)
	{
		if (_result == null) {
			// まだ挑戦していない
			_nullRankBox.SetActive(false);
			// With no result the rank box is hidden, a fixed prompt fills the rank tag, and the
			// book description becomes the body.
			_txtRankTag.text = Text.Get ("PanelChronicle_1091");
			_txtRankTag.lineWidth = 280;
			_txtRankTag.lineHeight = 62;
			_txtRankTag.shrinkToFit = true;
			_txtRankNum.text = string.Empty;

			_txtEventDigest.lineWidth = 282;
			_txtEventDigest.text = string.Empty;
			if (eventDesc != null) {
				_txtEventDigest.text = eventDesc.Replace("\\n", "\n");
			}
		} else {
			int rank = _result.rank;
			// A negative rank hides only the box; the body text still comes from the result.
			if (rank < 0) {
				// ランク指定なし
				_nullRankBox.SetActive(false);
			} else {
				_nullRankBox.SetActive(true);
				_txtRankTag.text = Text.Get("PanelChronicle_1092");
				_txtRankNum.text = rank.ToString();
			}

			string eventDigest = _result.text;
			// The <player_name> placeholder is replaced with the hero name before line breaks are
			// expanded.
			eventDigest = eventDigest.Replace ("<player_name>", DataManager.user.player.heroName);
			eventDigest = eventDigest.Replace ("\\n", "\n");
			_txtEventDigest.lineWidth = 282;
			_txtEventDigest.text = eventDigest;
			
			string txt = _txtEventDigest.processedText;
			txt = StringExtensions.ReProcessText(txt);
			// If ReProcessText changes the wrapped text, the label is widened by 0.7 times its x
			// scale, truncated, and shows the reprocessed text; e.g. an x scale of 24 adds 16 to
			// the width of 282.
			if (_txtEventDigest.processedText != txt) {
				// ラベルを拡張して再表示
				_txtEventDigest.lineWidth += (int)(_txtEventDigest.transform.localScale.x * 0.7f);
				_txtEventDigest.text = txt;
			}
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

	void PlayCoverResult(int mode)
	{
		// Does nothing until an event is selected.
		if (_targetEventIdx < 0) {
			return;
		}

		BookList chapterLists = DataManager.booklist.GetBookList(BOOK_TYPE.COVER);
		int eventId = -1;
		if (chapterLists != null) {
			BookData chapterData = chapterLists.list[_targetEventIdx];
			eventId = chapterData.id;
		}

		// Plays only when a book list supplied an ID; mode is passed through unchanged.
		if (eventId >= 0) {
			_panelScenario.PlayEventDrama(eventId, mode);
		} 
	}
}
