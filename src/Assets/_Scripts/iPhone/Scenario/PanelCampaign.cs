/*
 * Drives the campaign page of the scenario screen in two modes: a list of episodes, and the quest
 * list of one chosen episode. SetScenarioPage picks the mode from the static _targetQuestID and
 * from _targetEpisodeIdx. Choosing an episode in SelectMenu records its index and asks the owning
 * PanelScenario to change scenario, which rebuilds the page through SetScenarioPage. Both lists
 * reuse one pool of CampMenuItem rows. Selecting a quest fills the info area, whose character
 * textures are requested from AssetBundleManager and polled for in coroutines until ReleaseTexture
 * stops them and frees the bundles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelCampaign : PanelScenarioBase
{
	/// <summary>
	/// Static, so it outlives this panel. A positive value makes SetScenarioPage open directly on
	/// the quest list of the episode holding that quest, with that quest focused; -1 means no
	/// target.
	/// </summary>
	public static int _targetQuestID = -1;

	public GameObject _nullClearIcons = null;

	/// <summary>
	/// InitClearIcons shows the first N icons, where N is the player's campaign value; for example,
	/// a value of 3 shows icons 0 to 2.
	/// </summary>
	public GameObject[] _clearIcons = null;

	public GameObject _nullTitle = null;
	public UILabel _txtTitle = null;

	public GameObject _nullQuestInfo = null;
	public UILabel _txtQuestPlace = null;
	public UIButton _goButton;

	public GameObject _nullKeyChara = null;
	public UITexture _keyCharaTex = null;

	public GameObject _nullRelation2 = null;
	public GameObject _nullTxtBox2 = null;
	public Transform[] _charaTex2 = null;
	public Transform _txtRelation2 = null;

	public GameObject _nullRelation3 = null;
	public GameObject _nullTxtBox3 = null;
	public Transform[] _charaTex3 = null;
	public Transform[] _txtRelation3 = null;

	public UITexture[] _spriteCharaIcon = null;
	public UILabel[] _txtRelations = null;

	public UIDraggablePanel _panelCampaignList;
	public UIGrid _listRoot;
	public UIScrollBar _scrollBar;

	/// <summary>
	/// Icon textures the SetCharaIcon coroutine has fetched. IsTextureExits searches this list by
	/// name so later quest selections can reuse them; ReleaseTexture empties it.
	/// </summary>
	private List<Texture2D> _charaIconTex = null;
	private Texture2D _dummyIcon;
	private Texture2D _dummyCard;

	/// <summary>
	/// Three slots, parallel to the first three _spriteCharaIcon entries. A non-empty name marks an
	/// icon that SetCharaIcon still has to fetch and assign.
	/// </summary>
	private string[] _charaIconName;
	/// <summary>
	/// Row pool shared by the episode list and the quest list; rows past the current list's length
	/// are deactivated, not destroyed.
	/// </summary>
	private List<CampMenuItem> _menuItems = null;

	/// <summary>
	/// Index into the getCampaginEpisode array, hidden episodes included; -1 when no episode is
	/// open.
	/// </summary>
	private int _targetEpisodeIdx = -1;
	/// <summary>
	/// Row index of the highlighted quest, or -1 when no quest row is highlighted.
	/// </summary>
	private int _targetQuestIdx = -1;

	/// <summary>
	/// Episode-list scroll position, saved when an episode is opened and restored when the episode
	/// list is rebuilt.
	/// </summary>
	private float _lastEpisodeScrollVal = 0;
	private bool _hideScrollBar = false;

	/// <summary>
	/// Vertical bounds handed to each row's InitMenuItem: 400 units scaled by UI_Root's y scale, so
	/// a scale of 0.0025 gives bounds of plus and minus 1.
	/// </summary>
	private float _borderTop;
	private float _borderBtm;

	#region virtual methods
	public override void Initialize(PanelScenario panelScenario)
	{
		base.Initialize(panelScenario);

		_menuItems = new List<CampMenuItem>();
		_charaIconTex = new List<Texture2D>();

		// Size 3 matches the three icon slots that SetQuestInfo fills.
		_charaIconName = new string[3];
		// the relation labels, as the prefab held them
		for (int i = _txtRelations.Length; i < 3; i++)
		{
			// Grows the array one slot at a time, so that indexes 0 to 2 always exist for
			// SetQuestInfo; a prefab holding one label gets two new ones.
			System.Array.Resize(ref _txtRelations, i + 1);
			_txtRelations[i] = NGUITools.AddWidget<UILabel>(gameObject);
			_txtRelations[i].name = "_txtRelations" + i;
		}

		_dummyIcon = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;
		_dummyCard = Resources.Load("2D/Texture/Card/card_reverse_v00_00") as Texture2D;

		_targetEpisodeIdx = -1;
		_targetQuestIdx = -1;

		_lastEpisodeScrollVal = 0;
		_scrollBar.gameObject.SetActive(false);
		_hideScrollBar = false;

		_type = MenuType.SelectEpisode;

		// Needs a scene object named UI_Root; its y scale is read straight away.
		GameObject galleryRoot = GameObject.Find("UI_Root");
		float scale = galleryRoot.transform.localScale.y;
		_borderTop = 400f * scale;
		_borderBtm = -400f * scale;
	}

	public override void SetScenarioPage()
	{
		_panelScenario.SetCategory(PanelScenario.ScenarioType.Campaign);

		// Jump to a target quest, return to the quest list of an already chosen episode, or show
		// the episode list, in that order of priority.
		if (_targetQuestID > 0)
		{
			_targetEpisodeIdx = FindTargetEpisodeIdx(_targetQuestID);
			CreateQuestList();
		}
		else if (_targetEpisodeIdx >= 0)
		{
			CreateQuestList();
		}
		else
		{
			InitClearIcons();
			CreateEpisodeList();
		}
	}

	public override void Dismiss()
	{
		base.Dismiss();
		ReleaseTexture();
	}
	#endregion

	#region public methods
	public override void SelectMenu(GameObject menuItem)
	{
		CampMenuItem item = menuItem.GetComponent<CampMenuItem>();
		switch (_type)
		{
			case MenuType.SelectEpisode:
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_targetEpisodeIdx = item.GetIndex();
				// Clears any target so that CreateQuestList derives row states from cleared quests
				// instead of focusing a quest.
				_targetQuestID = -1;

				_type = MenuType.SelectQuest;
				// Saved before the bar is hidden, so that Back can bring the episode list up at
				// the same place.
				_lastEpisodeScrollVal = _scrollBar.scrollValue;
				_scrollBar.gameObject.SetActive(false);

				// The rebuild goes through PanelScenario; _type already says SelectQuest by this
				// point.
				_panelScenario.ChangeScenario(PanelScenario.ScenarioType.Campaign);
				break;
			case MenuType.SelectQuest:
				int idx = item.GetIndex();
				// A second tap on the highlighted row replays its drama, and only for a cleared
				// quest; a tap on any other row moves the highlight and refreshes the info area.
				if (_targetQuestIdx == idx)
				{
					int questID = _menuItems[idx].GetQuestID();
					if (DataManager.quest.isCleared(questID))
					{
						SoundManager.GetSePlayer().PlaySE("SE_FIX");
						_targetQuestID = questID;
						_panelScenario.PlayQuestDrama(_targetQuestID);
					}
				}
				else
				{
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					if (_targetQuestIdx >= 0)
					{
						// Removes the highlight from the previously selected row before another
						// row gets it.
						_menuItems[_targetQuestIdx].SetActiveBase(false);
					}
					_targetQuestID = _menuItems[idx].GetQuestID();
					_targetQuestIdx = idx;
					_menuItems[idx].SetActiveBase(true);

					SetQuestInfo(_targetQuestID, _menuItems[idx].GetMenuState());
				}
				break;
		}
	}

	/// <summary>
	/// Returns to episode mode and clears both targets, so the next SetScenarioPage shows the
	/// episode list.
	/// </summary>
	public override void ResetPanel()
	{
		_type = MenuType.SelectEpisode;

		_targetQuestID = -1;
		_targetEpisodeIdx = -1;
		_panelCampaignList.DisableSpring();
	}

	public override bool Back()
	{
		// The mode is captured first because ResetPanel overwrites _type.
		MenuType type = _type;
		ResetPanel();

		switch (type)
		{
			case MenuType.SelectEpisode:
				_lastEpisodeScrollVal = 0;
				break;
			case MenuType.SelectQuest:
				// Leaving a quest list frees its textures, then rebuilds the page, which now shows
				// the episode list because ResetPanel cleared both targets.
				ReleaseTexture();
				_panelScenario.ChangeScenario(PanelScenario.ScenarioType.Campaign);
				break;
		}
		_scrollBar.gameObject.SetActive(false);
		return true;
	}

	public override void HideScrollBar()
	{
		_scrollBar.gameObject.SetActive(false);
		_hideScrollBar = true;
	}

	#region effect
	public override void SetCurrentEffect()
	{
		// Needs a highlighted row; otherwise it asserts and does nothing.
		if (_targetQuestIdx < 0 || _targetQuestIdx >= _menuItems.Count)
		{
			DebugUtils.Assert(false, "PanelCampaign.SetCurrentEffect(): idx = " + _targetQuestIdx);
			return;
		}

		_menuItems[_targetQuestIdx].SetEffect(0.05f, CampMenuItem.MenuState.Active);
	}

	public override bool SetNextEffect()
	{
		// When the target quest belongs to the last episode there is no next quest: the highlight
		// is cleared, the list scrolls back, and false tells the caller to stop.
		if(DataManager.episode.isLastEpisode(_targetQuestID))
		{
			_targetQuestIdx = -1;
			_panelCampaignList.ResetPosition();
			return false;
		}

		// Moves to the following row. An out-of-range index asserts but still returns true.
		int idx = _targetQuestIdx + 1;
		if (idx < 0 || idx >= _menuItems.Count)
		{
			DebugUtils.Assert(false, "PanelCampaign.SetNextEffect(): idx = " + idx);
			return true;
		}

		_menuItems[idx].SetEffect();
		_targetQuestIdx = idx;
		_menuItems[idx].SetMenuState(CampMenuItem.MenuState.Current);
		SetQuestInfo(_menuItems[idx].GetQuestID(), CampMenuItem.MenuState.Current);
		// Hidden after SetQuestInfo, which shows the go button for Current rows.
		_goButton.gameObject.SetActive(false);

		return true;
	}

	public override bool IsEffectDone()
	{
		if (_targetQuestIdx < 0 || _targetQuestIdx >= _menuItems.Count)
		{
			DebugUtils.Assert(false, "PanelCampaign.IsEffectDone(): idx = " + _targetQuestIdx);
			return true;
		}
		return _menuItems[_targetQuestIdx].IsEffectEnd();
	}
	#endregion
	#endregion

	#region private methods
	private void InitClearIcons()
	{
		int playerCampaign = DataManager.user.player.campaign;
		// Icons at indexes below the player's campaign value are shown and the rest are hidden.
		for (int i = 0; i < _clearIcons.Length; i++)
		{
			if (i < playerCampaign)
			{
				_clearIcons[i].SetActive(true);
			}
			else
			{
				_clearIcons[i].SetActive(false);
			}
		}
	}

	private void CreateEpisodeList()
	{
		_panelScenario.SetPageType(true);

		_nullTitle.SetActive(false);
		_nullQuestInfo.SetActive(false);
		_nullKeyChara.SetActive(false);
		_nullClearIcons.SetActive(true);

		// Rebuilds the rows from the campaign episodes, skipping hidden ones and reusing pooled
		// rows before creating new ones.
		EpisodeList[] epList = DataManager.episode.getCampaginEpisode();
		int prevCount = _menuItems.Count;
		int count = 0;
		// count numbers only the visible rows, while SetEpisode receives the epList index i. The
		// two differ once a hidden episode comes before a shown one.
		for (int i = 0; i < epList.Length; i++)
		{
			if (epList[i].hide)
			{
				continue;
			}

			GameObject go = null;
			CampMenuItem item = null;
			if (count >= prevCount)
			{
				go = NGUITools.AddChild(_listRoot.gameObject, Resources.Load("2D/Prefab/Scenario/CampainMenuItem") as GameObject);
				go.name = string.Format("CampainMenuItem_{0:D3}", count);

				item = go.GetComponent<CampMenuItem>();
				item.InitMenuItem(this, _borderTop, _borderBtm);
				_menuItems.Add(item);
			}
			else
			{
				item = _menuItems[count];
				item.gameObject.SetActive(true);
			}
			item.SetActiveBase(false);

			// An episode is Active when every quest of its first entry is cleared, and Current
			// otherwise. An empty quest array counts as cleared.
			bool clear = true;
			int[] questIDs = epList[i].episode[0].quest;
			for (int j = 0; j < questIDs.Length; j++)
			{
				if (!DataManager.quest.isCleared(questIDs[j]))
				{
					clear = false;
					break;
				}
			}
			CampMenuItem.MenuState state = clear ? CampMenuItem.MenuState.Active : CampMenuItem.MenuState.Current;

			item.SetEpisode(i, epList[i].episode[0], state);
			count++;
		}

		// Hides pooled rows left over from a longer previous list.
		for (int i = count; i < prevCount; i++)
		{
			_menuItems[i].gameObject.SetActive(false);
		}

		_listRoot.Reposition();
		_panelCampaignList.ResetPosition();

		if (!_hideScrollBar)
		{
			_scrollBar.gameObject.SetActive(true);
			// The bar starts transparent, and the saved scroll position is restored.
			_scrollBar.alpha = 0;
			_scrollBar.scrollValue = _lastEpisodeScrollVal;
		}
	}

	private void CreateQuestList()
	{
		_panelScenario.HideCategory();

		_nullClearIcons.SetActive(false);
		_nullQuestInfo.SetActive(false);

		EpisodeList[] epList = DataManager.episode.getCampaginEpisode();
		// Uses the first entry of the chosen episode for the title and the quest IDs.
		EpisodeInfo epInfo = epList[_targetEpisodeIdx].episode[0];

		_nullTitle.SetActive(true);
		_txtTitle.text = epInfo.name;

		int[] questList = epInfo.quest;
		_targetQuestIdx = -1;

		bool allCleared = true;
		// lastMenuState is the index of the last Active row, and the row after it is Current. If
		// the target quest, or in normal mode the first uncleared quest, sits at index 2, rows 0
		// and 1 are Active, row 2 is Current and later rows are Disable. If no match is found,
		// every row is Active and allCleared stays true.
		int lastMenuState = questList.Length;
		for (int i = 0; i < questList.Length; i++)
		{
			if (_targetQuestID > 0)
			{
				if (_targetQuestID == questList[i])
				{
					_targetQuestIdx = i;
					lastMenuState = i - 1;
					allCleared = false;
					break;
				}
			}
			else
			{
				if (!DataManager.quest.isCleared(questList[i]))
				{
					lastMenuState = i - 1;
					allCleared = false;
					break;
				}
			}
		}

		int prevCount = _menuItems.Count;
		int count = 0;
		for (int i = 0; i < questList.Length; i++)
		{
			GameObject go = null;
			CampMenuItem item = null;
			// Quest rows are indexed by quest position i, and rows are created only past the
			// pool's size.
			if (i >= prevCount)
			{
				go = NGUITools.AddChild(_listRoot.gameObject, Resources.Load("2D/Prefab/Scenario/CampainMenuItem") as GameObject);
				go.name = string.Format("CampainMenuItem_{0:D3}", i);

				item = go.GetComponent<CampMenuItem>();
				item.InitMenuItem(this, _borderTop, _borderBtm);
				_menuItems.Add(item);
			}
			else
			{
				item = _menuItems[i];
				item.gameObject.SetActive(true);
			}
			item.SetActiveBase(false);

			CampMenuItem.MenuState state = CampMenuItem.MenuState.Disable;
			if (i <= lastMenuState)
			{
				state = CampMenuItem.MenuState.Active;
			}
			else if (i == lastMenuState + 1)
			{
				state = CampMenuItem.MenuState.Current;
			}

			item.SetQuest(i, questList[i], state);
			// Only quests whose title entry is non-null add to count, and the loop below hides
			// pooled rows from count up to the previous pool size.
			if (epInfo.title[i] != null)
			{
				count++;
			}
		}

		for (int i = count; i < prevCount; i++)
		{
			_menuItems[i].gameObject.SetActive(false);
		}

		_listRoot.Reposition();
		_panelCampaignList.ResetPosition();

		// With a focused quest, the list scrolls to it and shows its info. Icons for it and for
		// the next quest are requested, drama icons are turned off and the go button is hidden.
		if (_targetQuestIdx >= 0)
		{
			SetFocus(_targetQuestIdx);
			SetQuestInfo(_menuItems[_targetQuestIdx].GetQuestID(), CampMenuItem.MenuState.Current);

			PreLoadCharaIcon(ref questList);

			_menuItems[_targetQuestIdx].SetMenuState(CampMenuItem.MenuState.Current);

			foreach (CampMenuItem item in _menuItems)
			{
				item.SetDramaIcon(false);
			}
			_goButton.gameObject.SetActive(false);
		}
		else
		{
			// Without a focused quest, the area shows the key character card of the episode's
			// first quest.
			QuestDigest qd = DataManager.quest.findDigest(epInfo.quest[0]);
			if (qd != null)
			{
				QDFlagChara[] chara = qd.flag.chara;
				if (chara != null)
				{
					_nullKeyChara.SetActive(true);

					// The character ID is zero-padded to five digits, so cid 42 gives
					// cha_2d_card_00042.
					string texName = string.Format("cha_2d_card_{0:D5}", chara[0].cid);
					// A load starts only when a different card is needed. The placeholder card is
					// shown until SetKeyCharaCard finds the loaded texture.
					if (_keyCharaTex.mainTexture == null || _keyCharaTex.mainTexture.name != texName)
					{
						LoadCardTexture(texName);

						_keyCharaTex.mainTexture = _dummyCard;
						_keyCharaTex.enabled = true;
						_keyCharaTex.MarkAsChangedLite();

						StartCoroutine("SetKeyCharaCard", texName);
					}
					// The card is tinted grey when the player doesn't own it.
					if (DataManager.user.player.IsOwnedCard(chara[0].cid))
					{
						_keyCharaTex.color = Color.white;
					}
					else
					{
						_keyCharaTex.color = Color.gray;
					}
				}
			}
			else
			{
				_nullKeyChara.SetActive(false);
			}
		}

		// The page type is true only when no row was found to stop the scan above.
		_panelScenario.SetPageType(allCleared);

		if (!_hideScrollBar)
		{
			_scrollBar.gameObject.SetActive(true);
			_scrollBar.alpha = 0;
		}
	}

	private void SetFocus(int index)
	{
		// Rows 0 to 2 need no scroll. Otherwise the list moves by (index - 1) cell heights minus
		// 10: with a cell height of 100 and index 5, that is 390.
		if (index <= 2)
		{
			return;
		}

		float posY = _listRoot.cellHeight * (index - 1);

		posY -= 10;

		_panelCampaignList.MoveRelative(new Vector3(0, posY, 0));

	}

	private void SetQuestInfo(int questID, CampMenuItem.MenuState state)
	{
		// Fills the place label, the go button, the relation layout and the character icons for
		// one quest, and hides the info area when the quest has no digest.
		QuestDigest qDigest = DataManager.quest.findDigest(questID);
		if (qDigest == null)
		{
			_nullQuestInfo.SetActive(false);
			return;
		}
		_nullKeyChara.SetActive(false);
		_nullQuestInfo.SetActive(true);

		string place = string.Empty;
		// canPlay is true only for a Current row whose area isn't capped, whose place is enabled
		// and whose quest DataManager reports as playable.
		bool canPlay = false;
		int areaId = qDigest.area_id;
		int townId = qDigest.place_id;
		daAreaInfo areaInfo = DataManager.map.getAreaInfo(areaId);
		if (areaInfo != null)
		{
			daPlaceInfo placeInfo = areaInfo.getPlace(townId);
			if (placeInfo != null)
			{
				place = placeInfo.name;

				if(state == CampMenuItem.MenuState.Current)
				{
					bool enable = !areaInfo.isCapped && placeInfo.enable;
					if(enable)
					{
						canPlay = DataManager.quest.isPlayable(qDigest.quest_id);
					}
				}
			}
		}
		_txtQuestPlace.text = place;

		if(state == CampMenuItem.MenuState.Current)
		{
			_goButton.gameObject.SetActive(true);
			_goButton.isEnabled = canPlay;
		}
		else
		{
			_goButton.gameObject.SetActive(false);
		}

		// Holds up to three IDs. When relation_id is present it replaces the flag characters, and
		// its length sets relNum.
		int[] charaIDs = new int[3] { -1, -1, -1 };
		int relNum = 0;
		for (int i = 0; i < 3; i++)
		{
			_charaIconName[i] = string.Empty;
			_txtRelations[i].text = string.Empty;
		}

		QDFlagChara[] chara = qDigest.flag.chara;
		if (chara != null)
		{
			relNum = chara.Length;
			for (int i = 0; i < relNum; i++)
			{
				if (i >= 3) break;
				charaIDs[i] = chara[i].cid;
			}
		}
		if (qDigest.relation_id != null)
		{
			relNum = qDigest.relation_id.Length;
			for (int i = 0; i < relNum; i++)
			{
				if (i >= 3) break;
				charaIDs[i] = qDigest.relation_id[i];
			}
		}

		// Two or three characters use the matching template positions; any other count hides both
		// layouts.
		if (relNum == 2)
		{
			_nullRelation2.SetActive(true);
			_nullRelation3.SetActive(false);

			for (int i = 0; i < 2; i++)
			{
				_spriteCharaIcon[i].transform.localPosition = _charaTex2[i].localPosition;
			}

			// Relation text is hidden on Disable rows. A missing or empty relation string falls
			// back to a localized default.
			if (state != CampMenuItem.MenuState.Disable)
			{
				_nullTxtBox2.SetActive(true);
				string text = (qDigest.relation != null && qDigest.relation[0] != null && qDigest.relation[0].Length > 0) ? qDigest.relation[0] : Text.Get("PanelCampaign_1080");
				_txtRelations[0].transform.localPosition = _txtRelation2.localPosition;
				_txtRelations[0].text = text;
			}
			else
			{
				_nullTxtBox2.SetActive(false);
			}
		}
		else if (relNum == 3)
		{
			_nullRelation2.SetActive(false);
			_nullRelation3.SetActive(true);

			for (int i = 0; i < 3; i++)
			{
				_spriteCharaIcon[i].transform.localPosition = _charaTex3[i].localPosition;

				if (state != CampMenuItem.MenuState.Disable)
				{
					_nullTxtBox3.SetActive(true);
					string text = (qDigest.relation != null && qDigest.relation[i] != null && qDigest.relation[i].Length > 0) ? qDigest.relation[i] : Text.Get("PanelCampaign_1080");
					_txtRelations[i].transform.localPosition = _txtRelation3[i].localPosition;
					_txtRelations[i].text = text;
				}
				else
				{
					_nullTxtBox3.SetActive(false);
				}
			}
		}
		else
		{
			_nullRelation2.SetActive(false);
			_nullRelation3.SetActive(false);
		}

		// Stopped before _charaIconName is rewritten, so an earlier request can't place icons into
		// the new quest's slots.
		StopCoroutine("SetCharaIcon");

		string texName2 = string.Empty;
		bool load = false;
		Texture2D tex2 = null;
		for (int i = 0; i < _spriteCharaIcon.Length; i++)
		{
			if (i >= relNum)
			{
				_spriteCharaIcon[i].enabled = false;
				continue;
			}

			texName2 = string.Format("cha_2d_icon_{0:D5}", charaIDs[i]);
			tex2 = IsTextureExits(texName2);
			// A cached texture is shown at once. Otherwise the placeholder is shown, a load is
			// requested, and the name is queued for SetCharaIcon.
			if (tex2 != null)
			{
				_spriteCharaIcon[i].mainTexture = tex2;
			}
			else
			{
				_spriteCharaIcon[i].mainTexture = _dummyIcon;

				LoadIconTexture(texName2);
				_charaIconName[i] = texName2;
				load = true;
			}
			_spriteCharaIcon[i].enabled = true;
			_spriteCharaIcon[i].MarkAsChangedLite();
		}

		if (load)
		{
			StartCoroutine("SetCharaIcon");
		}
	}

	private int FindTargetEpisodeIdx(int questID)
	{
		// The index counts every episode, hidden ones included, so it matches the epList index
		// that CreateQuestList uses.
		int idx = 0;
		EpisodeList[] epList = DataManager.episode.getCampaginEpisode();
		EpisodeInfo epInfo = null;
		foreach (EpisodeList eps in epList)
		{
			epInfo = eps.episode[0];
			foreach (int quest in epInfo.quest)
			{
				if (quest == questID)
				{
					return idx;
				}
			}
			idx++;
		}
		return -1;
	}

	/// <summary>
	/// Requests icons for the target quest's characters and, unless the quest is in the last
	/// episode or is the last in the list, for the next quest's too. That way they are already
	/// requested when SetNextEffect moves the highlight.
	/// </summary>
	private void PreLoadCharaIcon(ref int[] questList)
	{
		int[] chara = new int[10];
		int idx = 0;

		QuestDigest qd = DataManager.quest.findDigest(_targetQuestID);
		if (qd != null)
		{
			QDFlagChara[] dc = qd.flag.chara;
			if (dc != null)
			{
				for (int j = 0; j < dc.Length; j++)
				{
					chara[idx] = dc[j].cid;
					idx++;
				}
			}
			if (qd.relation_id != null)
			{
				for (int j = 0; j < qd.relation_id.Length; j++)
				{
					chara[idx] = qd.relation_id[j];
					idx++;
				}
			}
		}

		if (!DataManager.episode.isLastEpisode(_targetQuestID) && (_targetQuestIdx + 1 < questList.Length))
		{
			qd = DataManager.quest.findDigest(questList[_targetQuestIdx + 1]);
			if (qd != null)
			{
				QDFlagChara[] dc = qd.flag.chara;
				if (dc != null)
				{
					for (int j = 0; j < dc.Length; j++)
					{
						chara[idx] = dc[j].cid;
						idx++;
					}
				}
				if (qd.relation_id != null)
				{
					for (int j = 0; j < qd.relation_id.Length; j++)
					{
						chara[idx] = qd.relation_id[j];
						idx++;
					}
				}
			}
		}

		string texName = string.Empty;
		for (int i = 0; i < idx; i++)
		{
			texName = string.Format("cha_2d_icon_{0:D5}", chara[i]);
			LoadIconTexture(texName);
		}
	}

	private void ReleaseTexture()
	{
		// The coroutines are stopped first, so neither goes on polling for objects from bundles
		// that are about to be released.
		StopCoroutine("SetCharaIcon");
		StopCoroutine("SetKeyCharaCard");

		_charaIconTex.Clear();

		// Resetting to the placeholder makes CreateQuestList's texture-name check load the card
		// again next time.
		_keyCharaTex.mainTexture = _dummyCard;

		AssetBundleManager.Get().ReleaseAll(false);
	}

	private void LoadIconTexture(string texName)
	{
		// Only queues the request; the texture is fetched later by polling GetObject in a
		// coroutine.
		string bundleFileName = "Bundle/Card_Icon";
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), bundleFileName, texName);
	}

	private void LoadCardTexture(string texName)
	{
		string bundleFileName = "Bundle/Card_OrgSize";
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), bundleFileName, texName);
	}

	private Texture2D IsTextureExits(string name)
	{
		// Linear search by texture name; returns null when the texture hasn't been fetched yet.
		foreach (Texture2D tex in _charaIconTex)
		{
			if (tex.name == name)
			{
				return tex;
			}
		}

		return null;
	}
	#endregion

	#region callback
	private void OnClickGo()
	{
		// Sets the map sequence to the quest's town and stores per-area keys before handing off to
		// PanelScenario. For area 12 and place 3 it writes LastFrom12 = 3 and LastTo12 = -1.
		QuestDigest qDigest = DataManager.quest.findDigest(_targetQuestID);
		if (qDigest == null)
		{
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		SeqMap._currentMapType = SeqMap.MapType.Town;
		daAreaInfo ai = DataManager.map.getAreaInfo(qDigest.area_id);
		if (ai != null)
		{
			SeqMap._currentWorldID = ai.worldId;
			PlayerPrefs.SetInt("WorldId", ai.worldId);
		}
		SeqMap._currentAreaID = qDigest.area_id;
		SeqMap._currentTownID = qDigest.place_id;
		PlayerPrefs.SetInt("LastFrom" + qDigest.area_id.ToString(), qDigest.place_id);
		PlayerPrefs.SetInt("LastTo" + qDigest.area_id.ToString(), -1);

		_panelScenario.OnClickGo();
	}
	#endregion

	#region Coroutine
	private IEnumerator SetCharaIcon()
	{
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		Texture2D tex = null;

		for (int i = 0; i < _charaIconName.Length; i++)
		{
			// Empty names mark slots whose texture was cached or that have no character.
			if (_charaIconName[i].Length == 0)
			{
				continue;
			}

			tex = null;
			// Polls once per frame until the bundle manager returns the loaded texture, then
			// caches it and assigns it to the matching icon slot.
			while (tex == null)
			{
				tex = bundleManager.GetObject(typeof(Texture2D), _charaIconName[i], null) as Texture2D;

				yield return null;
			}
			_charaIconTex.Add(tex);

			yield return null;

			_spriteCharaIcon[i].mainTexture = tex;
			_spriteCharaIcon[i].enabled = true;
			_spriteCharaIcon[i].MarkAsChangedLite();

			yield return null;
		}
		yield return null;
	}

	private IEnumerator SetKeyCharaCard(string texName)
	{
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		Texture2D tex = null;

		// Polls once per frame for the requested card and swaps it in for the placeholder when it
		// arrives.
		while (tex == null)
		{
			tex = bundleManager.GetObject(typeof(Texture2D), texName, null) as Texture2D;

			yield return null;
		}

		_keyCharaTex.mainTexture = tex;
		_keyCharaTex.enabled = true;
		_keyCharaTex.MarkAsChangedLite();

		yield return null;
	}
	#endregion
}
