/*
 * Builds the event-scenario panel as two levels that share one pool of MainMenuItem rows: a list
 * of released event episodes, and the quest list of the chosen episode with its title and digest
 * on the left page. SetScenarioPage picks the level from _targetEpisodeIdx. SelectMenu and Back
 * therefore update that index and _type before asking the parent PanelScenario to change to the
 * Event scenario. The episode list's scroll value is saved when a quest list is opened and applied
 * again when the episode list is rebuilt.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// アナザーシナリオ画面
/// </summary>
public class PanelEvent : PanelScenarioBase
{
	public UIDraggablePanel _panelMenuList;
	public UIGrid 			_listRoot;
	public UIScrollBar 		_scrollBar;
	public UILabel 			_txtTitile;
	public UILabel 			_txtEventDigest;
	public UIDraggablePanel _panelTxtScroll;
	public GameObject       _nullScrollTxt;

	//チャプター一覧
	private List<MainMenuItem> _menuItems;
	/// <summary>
	/// Position of the chosen episode in the event book list, or -1 while the episode list is
	/// shown. CreateQuestList uses it to index l.list directly. It comes from item.GetIndex(), and
	/// CreateEpisodeList passes each row the episode's position in the unfiltered array, not its
	/// row number.
	/// </summary>
	private int				_targetEpisodeIdx;
	/// <summary>
	/// Holds the scroll bar value from the moment an episode was selected. CreateEpisodeList
	/// applies it again, and Back at the episode level sets it to 0.
	/// </summary>
	private float			_lastEpisodeScrollVal;

	// スクロールバー非表示
	private bool			_hideScrollBar;

	//アクティブ状態のメニュアイテムY座標境界値
	private float	_borderTop;
	/// <summary>
	/// Both borders are 400 times UI_Root's Y scale, positive for the top and negative for the
	/// bottom. For example, a scale of 0.0025 gives 1.0 and -1.0. Each pooled item receives them
	/// once, in InitMenuItem.
	/// </summary>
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
		_lastEpisodeScrollVal = 0.0f;
		// The scroll bar stays hidden until CreateEpisodeList shows it.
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
		// A non-negative index means an episode was selected, so the quest list is built instead
		// of the episode list.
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
				_type = MenuType.SelectQuest;
				// The value is read before the scroll bar is deactivated, so the position can be
				// applied again on return.
				_lastEpisodeScrollVal = _scrollBar.scrollValue;
				_scrollBar.gameObject.SetActive(false);
				// _type and _targetEpisodeIdx are already updated at this point, so the page built
				// for the Event scenario is the quest list.
				_panelScenario.ChangeScenario(PanelScenario.ScenarioType.Event);
				break;
		
			case MenuType.SelectQuest:
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				int idx = item.GetIndex();
				// Quest rows are created at pool position i and given index i in SetQuest, so the
				// selected index maps straight into _menuItems.
				int questID = _menuItems[idx].GetQuestID();
				_panelScenario.PlayQuestDrama(questID);
				break;
		}
	}
	
	/// <summary>
	/// Returns to the episode level but keeps _lastEpisodeScrollVal, so leaving a quest list
	/// restores the previous episode scroll position.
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
				// Backing out of the episode list itself discards the saved scroll, so the next
				// visit starts from the saved default of 0.
				_lastEpisodeScrollVal = 0.0f;
				break;
			
			case MenuType.SelectQuest:
				_panelScenario.ChangeScenario(PanelScenario.ScenarioType.Event);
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
		// Only Initialize sets the flag back to false. Until then, every later CreateEpisodeList
		// skips showing the scroll bar.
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

		_panelScenario.SetCategory(PanelScenario.ScenarioType.Event,Text.Get("PanelEvent_1097"));

		_nullLeftPages.SetActive(false);

		// Pooled items from earlier builds are reused first. New ones are instantiated only when
		// the pool runs out.
		int itemPoolCnt = _menuItems.Count;
		int createCount = 0;

		BookList l = DataManager.booklist.GetBookList(BOOK_TYPE.EVENT);
		BookData[] episodeArray = null;
		if(null != l)
		{
			episodeArray = l.list;
		}

		if (episodeArray != null)
		{
			GameObject obj = null;
			MainMenuItem mainMenuItem = null;

			for (int episodeNo = 0; episodeNo < episodeArray.Length; episodeNo++)
			{
				// Episodes with a negative release_time, or one later than the server time, get no
				// row.
				if(episodeArray[episodeNo].release_time < 0 || episodeArray[episodeNo].release_time > DataManager.getServerTime()){
					continue;
				}

				if (createCount >= itemPoolCnt)
				{
					obj = NGUITools.AddChild(_listRoot.gameObject, Resources.Load("2D/Prefab/Scenario/MainMenuItem") as GameObject);
					mainMenuItem = obj.GetComponent<MainMenuItem>();
					mainMenuItem.InitMenuItem(this, _borderTop, _borderBtm);
					_menuItems.Add(mainMenuItem);
				}
				else
				{
					mainMenuItem = _menuItems[createCount];
					mainMenuItem.gameObject.SetActive(true);
				}
				
				mainMenuItem.SetActiveBase(false);
				// The row is named after the episode id, zero-padded to three digits. For example,
				// id 7 gives MainMenuItem_007.
				mainMenuItem.name = string.Format("MainMenuItem_{0:D3}", episodeArray[episodeNo].id);
				mainMenuItem.SetEpisode(episodeNo, episodeArray[episodeNo], MainMenuItem.MenuState.Active);
				
				createCount++;
			}
			
			// Pooled items beyond this build's count are hidden rather than destroyed, so a later,
			// longer list can reuse them.
			for (int i = createCount; i < itemPoolCnt; ++i)
			{
				_menuItems[i].gameObject.SetActive(false);
			}
			
			_listRoot.Reposition();
			_panelMenuList.ResetPosition();
		}
		
		// スクロールバー表示
		if (!_hideScrollBar)
		{
			_scrollBar.gameObject.SetActive(true);
			// The bar is activated with alpha 0, and the saved scroll value is applied to it.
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
		_panelScenario.HideCategory();

		int[] quest_array = null;
		BookList l = DataManager.booklist.GetBookList(BOOK_TYPE.EVENT);
		if(null != l)
		{
			// l.list is indexed with the unfiltered episode position stored by SelectMenu.
			BookData targetEpisode = l.list[_targetEpisodeIdx];
			quest_array = targetEpisode.quest_list;
			
			CreateEventDigest(targetEpisode);
		}
		
		// If the book list is missing, quest_array stays null, no rows are built, and the loop
		// below hides every pooled item.
		int itemPoolCnt = _menuItems.Count;
		int createCount = 0;
		
		if (quest_array != null)
		{
			GameObject obj = null;
			MainMenuItem mainMenuItem = null;
			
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
				
				mainMenuItem.name = string.Format("MainMenuItem_{0:D3}", quest_array[i]);

				mainMenuItem.SetActiveBase(false);
				MainMenuItem.MenuState state = MainMenuItem.MenuState.Active;
				// Every quest row here is Active, uses ButtonActiveState.All, and is passed false.
				mainMenuItem.SetQuest(i, quest_array[i], state, MainMenuItem.ButtonActiveState.All, false);

				createCount++;
			}
		}
		
		for (int i = createCount; i < itemPoolCnt; ++i)
		{
			_menuItems[i].gameObject.SetActive(false);
		}
		
		_listRoot.Reposition();
		_panelMenuList.ResetPosition();
	}
	
	//----------------------------------------------------
	// イベント情報
	//----------------------------------------------------
	/// <summary>
	/// イベント情報作成
	/// </summary>
	private void CreateEventDigest(BookData targetEpisode)
	{
		_nullLeftPages.SetActive(true);

		// Literal backslash-n sequences in the title become real line breaks.
		string txt = targetEpisode.title.Replace("\\n", "\n");
		_txtTitile.text = txt;
		
		string txt2 = string.Empty;
		if(targetEpisode.desc != null){
			txt2 = targetEpisode.desc;
		}
		txt2 = txt2.Replace("\\n","\n");
		// The digest is first laid out at width 282. If StringExtensions.ReProcessText changes the
		// wrapped text, the label is widened by 0.7 of its X scale and shows the reprocessed text
		// instead.
		_txtEventDigest.lineWidth = 282;
		_txtEventDigest.text = txt2;
		string checkText = _txtEventDigest.processedText;
		checkText = StringExtensions.ReProcessText(checkText);
		if (_txtEventDigest.processedText != checkText)
		{
			_txtEventDigest.lineWidth = _txtEventDigest.lineWidth + (int)(_txtEventDigest.transform.localScale.x * 0.7f);
			_txtEventDigest.text = checkText;
		}
		
		// A collider is added to _nullScrollTxt, and its center is moved to z = 0 while X and Y
		// are kept.
		BoxCollider bc = NGUITools.AddWidgetCollider(_nullScrollTxt);
		Vector3 center = bc.center;
		center.z = 0.0f;
		bc.center = center;
		
		// The digest scroll view is put back to its start for each newly shown episode.
		_panelTxtScroll.DisableSpring();
		_panelTxtScroll.ResetPosition();
	}
}
