/*
 * Runs the arena lobby screen. Init finds the map texture manager, builds widget slots when the
 * prefab supplies none, loads the place background and asks the server for arena info. On success,
 * PopulateArenaInfo fills the labels and calls PopulateObjects, which builds the opponent list,
 * the reward icons and the defence team slots. FixedUpdate counts down the season reset and the
 * next battle refill using server-time deltas, and Update fades the timer colons while the reset
 * countdown runs. Most state comes from the shared DataManager.arenaInfo, and several handlers
 * change it and fetch it again from the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelArenaLobby : MonoBehaviour
{
	private const int SECONDS_IN_ONE_MINUTE = 60;

	[SerializeField]
	private UISprite[] m_rewardSprite;

	[SerializeField]
	private UILabel[] m_rewardCnt;

	[SerializeField]
	private UITexture[] m_rewardTex;

	[SerializeField]
	private UITexture[] m_charTex;

	[SerializeField]
	private UILabel[] m_lvl;

	[SerializeField]
	private UISprite[] m_plate;

	[SerializeField]
	private UISprite[] m_jobIcon;

	[SerializeField]
	private float m_blinkTime = 1f;

	[SerializeField]
	private Animation m_tutAnim;

	[SerializeField]
	private UILabel m_battleCount;

	[SerializeField]
	private UILabel m_timeDay;

	[SerializeField]
	private UILabel m_timeHR;

	[SerializeField]
	private UILabel m_timeMin;

	[SerializeField]
	private UILabel m_refreshLabel;

	[SerializeField]
	private UILabel m_refreshHr;

	[SerializeField]
	private UILabel m_refreshMin;

	[SerializeField]
	private UILabel m_refreshSec;

	[SerializeField]
	private UILabel[] m_refreshColons;

	[SerializeField]
	private UILabel m_colon;

	[SerializeField]
	private UILabel m_colon1;

	[SerializeField]
	private UILabel m_rank;

	[SerializeField]
	private UIButton m_claimButton;

	[SerializeField]
	private UIGrid m_grid;

	[SerializeField]
	private UITexture m_background;

	[SerializeField]
	private UILabel m_placeName;

	[SerializeField]
	private UILabel m_CostNum;

	[SerializeField]
	private UILabel m_challengeTimeLabel;

	[SerializeField]
	private UILabel m_currentGoldNum;

	[SerializeField]
	private UILabel m_points;

	[SerializeField]
	private UILabel m_winStreak;

	[SerializeField]
	private UILabel m_bonusPoints;

	[SerializeField]
	private UILabel m_defBonus;

	[SerializeField]
	private UILabel m_rankpct;

	[SerializeField]
	private TweenPosition m_leftpanel;

	[SerializeField]
	private TweenPosition m_rightpanel;

	/// <summary>
	/// Server time when the reset countdown was last advanced, so each FixedUpdate subtracts only
	/// the seconds since then.
	/// </summary>
	private int m_timeChecked;

	/// <summary>
	/// Same as m_timeChecked, but for the battle-refill countdown kept in m_battleRefreshCounter.
	/// </summary>
	private int m_timeChecked1;

	/// <summary>
	/// Seconds until one more battle is granted. It is seeded from battle_time_left and restarted
	/// from battle_interval after each refill.
	/// </summary>
	private int m_battleRefreshCounter;

	private int m_prysmaRefresh;

	private int m_timetoReward;

	private int m_areaID;

	private int m_townID;

	private int m_bgID;

	private float m_blinkCounter;

	private float m_blinkRefresh;

	private bool m_blink;

	private bool m_blinkR;

	/// <summary>
	/// True from the moment RequestBGLoad asks for a texture until SetBGTexture applies it.
	/// </summary>
	private bool m_loadingBg;

	/// <summary>
	/// Battles the player can still start. It is derived as limit minus used and raised locally as
	/// the refill timer expires.
	/// </summary>
	private int m_numOfBattleLeft;

	/// <summary>
	/// Opponent list items currently under the grid. Init replaces the list, so the old items must
	/// be destroyed first (see RefreshAll).
	/// </summary>
	private List<GameObject> m_oppObjList;

	private MapTextureManager m_texManager;

	private PartyManager _partyManager;

	/// <summary>
	/// Does nothing until arena info has arrived and the player has a rank. Rank 0 means unranked,
	/// and then neither countdown runs.
	/// </summary>
	private void FixedUpdate()
	{
		if (DataManager.arenaInfo == null || DataManager.arenaInfo.curr_rank == 0)
		{
			return;
		}
		if (DataManager.arenaInfo.reset_time_left > 0)
		{
			// The reset countdown is held in the shared arenaInfo and reduced in place by the
			// server seconds that passed since the last step. Each step subtracts only that gap
			// because m_timeChecked is moved to now afterwards.
			int elapsed = DataManager.getServerTime() - m_timeChecked;
			DataManager.arenaInfo.reset_time_left -= elapsed;
			// Splits the remaining seconds into days, hours and minutes. For example, 93784 s
			// gives 1563 min and 4 s, then 26 h and 3 min, then 1 d and 2 h, displayed as "01d",
			// "02h", "03m". Seconds are not displayed.
			int totalMinutes = DataManager.arenaInfo.reset_time_left / SECONDS_IN_ONE_MINUTE;
			int seconds = DataManager.arenaInfo.reset_time_left % SECONDS_IN_ONE_MINUTE;
			int totalHours = totalMinutes / 60;
			int minutes = totalMinutes % 60;
			int days = totalHours / 24;
			int hours = totalHours % 24;
			m_timeDay.text = $"{days:D2}d";
			m_timeHR.text = $"{hours:D2}h";
			m_timeMin.text = $"{minutes:D2}m";
			m_timeChecked = DataManager.getServerTime();
			m_colon.enabled = true;
			m_colon1.enabled = true;
			// Starts the colon fade in Update once a reset countdown is known to be running.
			m_blink = true;
		}
		// The refill timer only runs while battles are below the limit and time remains.
		if (m_numOfBattleLeft < DataManager.arenaInfo.battle_limit && m_battleRefreshCounter > 0)
		{
			int elapsed = DataManager.getServerTime() - m_timeChecked1;
			m_battleRefreshCounter -= elapsed;
			// Same split as above, for the refill timer. For example, 3725 s gives 62 min and 5 s,
			// then 1 h and 2 min, displayed as "01", "02", "05".
			int refreshTotalMinutes = m_battleRefreshCounter / SECONDS_IN_ONE_MINUTE;
			int refreshSeconds = m_battleRefreshCounter % SECONDS_IN_ONE_MINUTE;
			int refreshTotalHours = refreshTotalMinutes / 60;
			int refreshMinutes = refreshTotalMinutes % 60;
			int refreshDays = refreshTotalHours / 24;
			int refreshHours = refreshTotalHours % 24;
			m_refreshHr.text = $"{refreshHours:D2}";
			m_refreshMin.text = $"{refreshMinutes:D2}";
			m_refreshSec.text = $"{refreshSeconds:D2}";
			m_timeChecked1 = DataManager.getServerTime();
		}
		else if (m_battleRefreshCounter <= 0 && m_numOfBattleLeft < DataManager.arenaInfo.battle_limit)
		{
			// The timer ran out while below the limit. One battle is granted and the timer
			// restarts at battle_interval, so the branch above counts down again on the next step.
			m_numOfBattleLeft++;
			m_battleRefreshCounter = DataManager.arenaInfo.battle_interval;
			if (m_numOfBattleLeft >= 0 && m_battleCount != null)
			{
				m_battleCount.text = m_numOfBattleLeft.ToString() + "/" + DataManager.arenaInfo.battle_limit;
			}
		}
		else
		{
			// Reached once battles are at or above the limit. The counter is zeroed, and the
			// refresh label, its three time fields and both colons are hidden.
			m_battleRefreshCounter = 0;
			m_refreshLabel.enabled = (m_refreshSec.enabled = (m_refreshMin.enabled = (m_refreshHr.enabled = false)));
			m_refreshColons[0].enabled = (m_refreshColons[1].enabled = false);
		}
	}

	private void Update()
	{
		if (m_blink)
		{
			// The counter runs from m_blinkTime down to 0 and is then reset. alpha = sin(counter /
			// m_blinkTime * π) rises from 0 to 1 and falls back to 0 each cycle. With m_blinkTime
			// 1, a counter of 0.5 gives alpha 1 and a counter of 0.25 gives about 0.71.
			if ((m_blinkCounter -= Time.deltaTime) > 0f)
			{
				if (m_blinkCounter < m_blinkTime)
				{
					float alpha = Mathf.Sin(m_blinkCounter / m_blinkTime * (float)Math.PI);
					m_colon.alpha = alpha;
					m_colon1.alpha = alpha;
					m_refreshColons[0].alpha = alpha;
					m_refreshColons[1].alpha = alpha;
				}
			}
			else
			{
				m_blinkCounter = m_blinkTime;
			}
		}
	}

	private void Start()
	{
		// Hides every reward widget until PopulateObjects enables the slots that hold a reward.
		// The loop indexes all three reward arrays by the sprite array's length, so the three
		// arrays must be the same size.
		for (int i = 0; i < m_rewardSprite.Length; i++)
		{
			m_rewardSprite[i].enabled = false;
			m_rewardTex[i].enabled = false;
			m_rewardCnt[i].enabled = false;
		}
		// A zero counter makes the first blinking frame reset it to m_blinkTime.
		m_blinkCounter = 0f;
		m_blink = false;
	}

	private void OnDestroy()
	{
		if (DataManager.arenaInfo != null)
		{
			// Clears the shared reset countdown when the panel goes away.
			DataManager.arenaInfo.reset_time_left = 0;
		}
		m_blink = false;
	}

	private IEnumerator GetIconTextureFromManager(UITexture UITex, string name)
	{
		Texture2D tex = null;
		// StartCoroutine runs this up to the first yield at once, so the first lookup happens
		// before PopulateObjects calls CreateIconTextures. The loop keeps polling once per frame
		// for as long as the manager returns null.
		while (tex == null)
		{
			tex = m_texManager.GetIconTexture(name);
			yield return new WaitForEndOfFrame();
		}
		UITex.mainTexture = tex;
	}

	private IEnumerator LoadBGTexture()
	{
		Texture2D tex = null;
		// Polls each frame after RequestBGLoad has called LoadTownBGTex, then applies the texture.
		// It is started by name in RequestBGLoad.
		while (tex == null)
		{
			tex = m_texManager.GetTownBGTex();
			yield return null;
		}
		SetBGTexture(tex);
		yield return null;
	}

	private void SetBGTexture(Texture2D tex)
	{
		m_background.mainTexture = tex;
		m_background.enabled = true;
		// Scale and offset come from the background info for m_bgID. Without that info, the
		// existing transform is kept.
		daPlaceBGInfo bgInfo = DataManager.map.getBgInfo(m_bgID);
		if (bgInfo != null)
		{
			m_background.transform.localScale = new Vector3(bgInfo.x, bgInfo.y, 1f);
			Vector3 localPosition = m_background.transform.localPosition;
			localPosition.x = bgInfo.ofs_x;
			localPosition.y = bgInfo.ofs_y;
			m_background.transform.localPosition = localPosition;
		}
		m_loadingBg = false;
	}

	private void DisplayLabels()
	{
		if (m_battleCount != null)
		{
			// Remaining battles equal the limit minus the battles used. For example, limit 5 with
			// 2 used shows "3/5".
			m_numOfBattleLeft = DataManager.arenaInfo.battle_limit - DataManager.arenaInfo.battle_cnt;
			if (m_numOfBattleLeft >= 0)
			{
				m_battleCount.text = m_numOfBattleLeft.ToString() + "/" + DataManager.arenaInfo.battle_limit;
			}
			else if (m_numOfBattleLeft == DataManager.arenaInfo.battle_limit)
			{
				m_refreshHr.enabled = false;
				m_refreshMin.enabled = false;
				m_refreshSec.enabled = false;
			}
			else
			{
				// A negative remainder, meaning more battles used than the limit, is shown as
				// "0/limit".
				m_battleCount.text = 0 + "/" + DataManager.arenaInfo.battle_limit;
			}
		}
		if (m_rank != null)
		{
			// Unranked players get "0" here, which PopulateArenaInfo then replaces with "-".
			m_rank.text = DataManager.arenaInfo.curr_rank.ToString();
		}
	}

	private void PopulateObjects()
	{
		List<int> iconIds = new List<int>();
		daPlayerInfo[] challenge_list = DataManager.arenaInfo.challenge_list;
		// The opponent items are built only when the list is empty, so a repeated call from
		// PopulateArenaInfo does not duplicate them. Refresh rebuilds them itself.
		if (m_oppObjList.Count == 0)
		{
			for (int i = 0; i < challenge_list.Length; i++)
			{
				GameObject oppObj = NGUITools.AddChild(m_grid.gameObject, Resources.Load("2D/Prefab/Arena/OpponentListItem") as GameObject);
				oppObj.name = $"OpponentListItem_{challenge_list[i].rank:D2}";
				oppObj.transform.localPosition = new Vector3(0f, 0f, -1f);
				UIButtonMessage buttonMessage = oppObj.GetComponentInChildren<UIButtonMessage>();
				// The button object is renamed to the opponent's pos, and Challenge parses that
				// name back. This is how a click carries which opponent was picked.
				buttonMessage.gameObject.name = challenge_list[i].pos.ToString();
				buttonMessage.target = base.gameObject;
				buttonMessage.functionName = "Challenge";
				oppObj.GetComponent<OpponentListItem>().Init(challenge_list[i]);
				// Collects each opponent's first main card id for one batched icon request at the
				// end. It requires each opponent's party to have at least one main card.
				iconIds.Add(challenge_list[i].party.main[0].card_id);
				m_oppObjList.Add(oppObj);
			}
			m_grid.Reposition();
		}
		daArenaReward[] curr_rewards = DataManager.arenaInfo.curr_rewards;
		if (curr_rewards != null)
		{
			int rewardCount = curr_rewards.Length;
			string spriteName = string.Empty;
			string itemName = string.Empty;
			// Each reward fills the slot of the same index, so a reward array longer than the
			// three slots overruns the widget arrays.
			for (int j = 0; j < rewardCount; j++)
			{
				m_rewardCnt[j].enabled = true;
				ItemDetail itemDetail = new ItemDetail();
				itemDetail.treasure = TreasureType.None;
				// asset_type_id is shifted down by one to map onto TreasureKind.
				itemDetail.type = (TreasureKind)(curr_rewards[j].asset_type_id - 1);
				itemDetail.id = curr_rewards[j].asset_id;
				ItemTreasureBox.GetIconName(itemDetail, out spriteName, out itemName);
				// Items and stones use the atlas sprite name from GetIconName. Other kinds load a
				// character icon texture named by the id padded to five digits, for example id 123
				// gives "cha_2d_icon_00123".
				if (itemDetail.type != TreasureKind.item && itemDetail.type != TreasureKind.stone)
				{
					m_rewardTex[j].enabled = true;
					string iconName = $"cha_2d_icon_{itemDetail.id:D5}";
					// With a texture manager, the id joins the batch and a coroutine waits for it.
					// Without one, the texture is downloaded directly.
					if (m_texManager != null)
					{
						iconIds.Add(itemDetail.id);
						StartCoroutine(GetIconTextureFromManager(m_rewardTex[j], iconName));
					}
					else
					{
						StartCoroutine(Utility.DownloadTexture(iconName, m_rewardTex[j]));
					}
				}
				else
				{
					m_rewardSprite[j].enabled = true;
					m_rewardSprite[j].spriteName = spriteName;
				}
				m_rewardCnt[j].text = "x" + curr_rewards[j].asset_count.ToString();
			}
		}
		daPartyForm def_party = DataManager.arenaInfo.def_party;
		bool defendTeamMissing = false;
		// Team slots 0–3 show the defence party's main cards and slots 4–5 its sub cards. Slots
		// past the party's length are left untouched.
		if (def_party != null && def_party.main != null && def_party.sub != null)
		{
			for (int k = 0; k < 4; k++)
			{
				if (k >= def_party.main.Length)
				{
					continue;
				}
				m_lvl[k].enabled = true;
				m_jobIcon[k].enabled = true;
				CardInfo cardInfo = DataManager.user.player.GetCardInfoByIndex(def_party.main[k]);
				if (cardInfo != null)
				{
					// Each defence card found is flagged as DefSelect in the party manager.
					_partyManager.ChangeArenaTypeSelectFlag(cardInfo, PartyManager.ArenaType.DefSelect, true);
					charaParameter charaParameter = DataManager.chara.get(cardInfo.ID);
					m_plate[k].spriteName = Constants.JOB_PLATE_TABLE[charaParameter.jobtype];
					m_jobIcon[k].spriteName = Constants.JOB_ICON_TABLE[charaParameter.jobtype];
					m_lvl[k].text = cardInfo.lv.ToString();
					string iconName = $"cha_2d_icon_{cardInfo.ID:D5}";
					if (m_texManager != null)
					{
						iconIds.Add(cardInfo.ID);
						StartCoroutine(GetIconTextureFromManager(m_charTex[k], iconName));
					}
					else
					{
						// Without a texture manager, the card icon is requested from the
						// "Bundle/Card_Icon" asset bundle before the download coroutine starts.
						AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", iconName);
						StartCoroutine(Utility.DownloadTexture(iconName, m_charTex[k]));
					}
					continue;
				}
				// The stored index resolved to no card, so the slot shows an empty icon. The
				// Korean language uses one texture and every other language uses the "_fr" one.
				m_lvl[k].enabled = false;
				m_jobIcon[k].enabled = false;
				m_charTex[k].mainTexture = ((Text.Language != Language.Kr) ? (Resources.Load("2D/Texture/Card/cha_2d_icon_empty_fr") as Texture2D) : (Resources.Load("2D/Texture/Card/cha_2d_icon_empty") as Texture2D));
				// Only an empty leader slot (slot 0) of a ranked player opens the dialog below.
				// Its button leads to EditDefendTeam.
				if (k != 0 || DataManager.arenaInfo.curr_rank == 0)
				{
					continue;
				}
				defendTeamMissing = true;
				GameObject dialogObj = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				dialogObj.transform.localPosition = new Vector3(0f, 0f, -600f);
				PanelCommonDialog _cmnDialog = dialogObj.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetCommonDialog(delegate(bool result)
				{
					_cmnDialog.Dismiss(true);
					EditDefendTeam();
				}, PanelCommonDialog.TitleType.CommonBase, Text.Get("Arena_Label08"), Text.Get("Arena_Error_9"), true, false);
			}
			// Sub slots 4 and 5 map to sub[0] and sub[1]. They are filled the same way as the main
			// slots.
			int subSlot = 4;
			int slotEnd = 6;
			while (subSlot < slotEnd)
			{
				if (subSlot < def_party.sub.Length + 4)
				{
					m_lvl[subSlot].enabled = true;
					m_jobIcon[subSlot].enabled = true;
					CardInfo cardInfo = DataManager.user.player.GetCardInfoByIndex(def_party.sub[subSlot - 4]);
					if (cardInfo != null)
					{
						_partyManager.ChangeArenaTypeSelectFlag(cardInfo, PartyManager.ArenaType.DefSelect, true);
						charaParameter charaParameter = DataManager.chara.get(cardInfo.ID);
						m_plate[subSlot].spriteName = Constants.JOB_PLATE_TABLE[charaParameter.jobtype];
						m_jobIcon[subSlot].spriteName = Constants.JOB_ICON_TABLE[charaParameter.jobtype];
						m_lvl[subSlot].text = cardInfo.lv.ToString();
						string iconName = $"cha_2d_icon_{cardInfo.ID:D5}";
						if (m_texManager != null)
						{
							iconIds.Add(cardInfo.ID);
							StartCoroutine(GetIconTextureFromManager(m_charTex[subSlot], iconName));
						}
						else
						{
							AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", iconName);
							StartCoroutine(Utility.DownloadTexture(iconName, m_charTex[subSlot]));
						}
					}
					else
					{
						m_lvl[subSlot].enabled = false;
						m_jobIcon[subSlot].enabled = false;
						m_charTex[subSlot].mainTexture = ((Text.Language != Language.Kr) ? (Resources.Load("2D/Texture/Card/cha_2d_icon_empty_fr") as Texture2D) : (Resources.Load("2D/Texture/Card/cha_2d_icon_empty") as Texture2D));
					}
				}
				subSlot++;
			}
		}
		if (m_texManager != null)
		{
			// Asks for all collected icon ids in one call, after the coroutines that poll for them
			// have already started.
			m_texManager.CreateIconTextures(iconIds);
		}
	}

	private void PopulateArenaInfo()
	{
		// Both countdown anchors restart at now, so the first FixedUpdate subtracts only the time
		// since this population.
		m_timeChecked = DataManager.getServerTime();
		m_timeChecked1 = DataManager.getServerTime();
		DisplayLabels();
		if (m_rank != null && DataManager.arenaInfo.curr_rank == 0)
		{
			m_rank.text = "-";
		}
		if (m_points != null)
		{
			m_points.text = DataManager.arenaInfo.points.ToString();
		}
		if (m_bonusPoints != null)
		{
			m_bonusPoints.text = "+" + DataManager.arenaInfo.bonus_points.ToString() + " " + Text.Get("Arena_Label32");
		}
		if (m_winStreak != null)
		{
			m_winStreak.text = DataManager.arenaInfo.win_streak.ToString();
		}
		if (m_defBonus != null)
		{
			m_defBonus.text = Text.Get("ATK") + " +" + DataManager.arenaInfo.bonus_atk + "% " + Text.Get("HP") + " +" + DataManager.arenaInfo.bonus_hp + "%";
		}
		float rank_pct = DataManager.arenaInfo.rank_pct;
		// The rank percentage appears only when it is positive.
		if (m_rankpct != null && rank_pct > 0f)
		{
			m_rankpct.enabled = true;
			m_rankpct.text = "(" + DataManager.arenaInfo.rank_pct + "%)";
		}
		else
		{
			m_rankpct.enabled = false;
		}
		if (m_currentGoldNum != null)
		{
			m_currentGoldNum.text = DataManager.user.player.money + "G";
		}
		// The refill timer is shown only when time remains and battles are below the limit.
		// Otherwise the label, its fields and its colons are hidden.
		m_battleRefreshCounter = DataManager.arenaInfo.battle_time_left;
		if (m_battleRefreshCounter <= 0 || m_numOfBattleLeft == DataManager.arenaInfo.battle_limit)
		{
			m_refreshLabel.enabled = (m_refreshSec.enabled = (m_refreshMin.enabled = (m_refreshHr.enabled = false)));
			m_refreshColons[0].enabled = (m_refreshColons[1].enabled = false);
		}
		else
		{
			m_refreshLabel.enabled = (m_refreshSec.enabled = (m_refreshMin.enabled = (m_refreshHr.enabled = true)));
			m_refreshColons[0].enabled = (m_refreshColons[1].enabled = true);
		}
		// The claim button, hidden by Init, appears only when collect is 1 and the player is
		// ranked.
		if (DataManager.arenaInfo.collect == 1 && DataManager.arenaInfo.curr_rank > 0)
		{
			m_claimButton.gameObject.SetActive(value: true);
		}
		PopulateObjects();
	}

	private void OpenBattleEntryMenu()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("2D/Prefab/Arena/Panel_ArenaBattleEntry")) as GameObject;
		PanelArenaBattleEntry battleEntry = gameObject.GetComponentInChildren<PanelArenaBattleEntry>();
		battleEntry.gameObject.SetActive(value: true);
		// Passes the ChallengerPos set by Challenge. RevengeMode is cleared so a later Init does
		// not open the revenge menu.
		battleEntry.Init(DataManager.arenaInfo.ChallengerPos, m_texManager, base.gameObject);
		DataManager.arenaInfo.RevengeMode = false;
	}

	private void OpenRevengeEntryMenu()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("2D/Prefab/Arena/Panel_ArenaRevenge")) as GameObject;
		PanelArenaRevenge revengeEntry = gameObject.GetComponentInChildren<PanelArenaRevenge>();
		revengeEntry.gameObject.SetActive(value: true);
		// Passes the current revenge opponent's data held in arenaInfo.
		revengeEntry.Init(DataManager.arenaInfo.cur_opp, DataManager.arenaInfo.cur_oppID, DataManager.arenaInfo.cur_oppName, m_texManager, base.gameObject);
	}

	private void RequestBGLoad()
	{
		daPlaceBGInfo bgInfo = DataManager.map.getBgInfo(m_bgID);
		// Falls back to 9000 when the background info for m_bgID is missing. The texture name
		// becomes "TownBG_" followed by the id.
		int bgTexId = 9000;
		if (bgInfo != null)
		{
			bgTexId = bgInfo.id;
		}
		string texName = "TownBG_" + bgTexId;
		// If the displayed texture already has that name, it is reused without reloading.
		if (m_background.mainTexture != null && m_background.mainTexture.name == texName)
		{
			m_background.enabled = true;
			m_loadingBg = false;
			return;
		}
		// Hides the old background and clears it, then asks the manager to load the new one and
		// starts polling for it.
		m_background.enabled = false;
		m_background.mainTexture = null;
		m_texManager.LoadTownBGTex(texName);
		m_loadingBg = true;
		StartCoroutine("LoadBGTexture");
	}

	private void RefreshAll()
	{
		// Must run before Init, because Init swaps in a new list and would otherwise lose track of
		// the existing items.
		RemoveOppList();
		Init(m_areaID, m_townID);
	}

	private void RemoveOppList()
	{
		foreach (GameObject oppObj in m_oppObjList)
		{
			// DestroyImmediate removes the items at once rather than at the end of the frame, so
			// only the new items are under the grid when it next repositions.
			UnityEngine.Object.DestroyImmediate(oppObj);
		}
		m_oppObjList.Clear();
	}

	private void Transition(bool bringin)
	{
		if (m_leftpanel != null)
		{
			// UITweener.Play(true) plays the tweens forward and Play(false) plays them in reverse.
			m_leftpanel.Play(bringin);
		}
		if (m_rightpanel != null)
		{
			m_rightpanel.Play(bringin);
		}
	}

	public void Init(int areaID, int townID)
	{
		// The texture manager is looked up by GameObject name only once per panel and then kept.
		if (m_texManager == null)
		{
			GameObject texManagerObj = GameObject.Find("MapTextureManager");
			m_texManager = texManagerObj.GetComponent<MapTextureManager>();
		}
		m_oppObjList = new List<GameObject>();
		// Team, reward and colon widgets are created only when the prefab supplied no level
		// labels.
		if (m_lvl.Length == 0) MakeSlots();
		m_claimButton.gameObject.SetActive(value: false);
		if (m_CostNum != null)
		{
			m_CostNum.text = DataManager.gameinfo.arena.refresh_cost + "G";
		}
		// The area and town are stored so RefreshAll can call Init again with the same place.
		m_areaID = areaID;
		m_townID = townID;
		daPlaceInfo place = DataManager.map.getAreaInfo(areaID).getPlace(townID);
		m_bgID = place.bg;
		RequestBGLoad();
		m_placeName.text = place.name;
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.ArenaGetInfo(delegate(DP_RESULT result)
		{
			SequenceManager.ShowProgressIcon(false);
			if (result == DP_RESULT.SUCCEED)
			{
				// All of the following runs only after the server has refreshed arenaInfo.
				_partyManager = DataManager.arenaInfo.GetPartyManager();
				if (DataManager.arenaInfo.curr_rank == 0)
				{
					// Unranked players get the arena info web page and the tutorial animation, and
					// the claim button and challenge time are hidden.
					ClickedInfo();
					m_tutAnim.enabled = true;
					m_claimButton.gameObject.SetActive(value: false);
					m_challengeTimeLabel.enabled = false;
				}
				PopulateArenaInfo();
				// When a party selection ended on ATTACK outside revenge mode, the battle entry
				// menu reopens. Otherwise revenge mode opens the revenge menu. Either path resets
				// partySelecttype to NONE, so the reopening happens only once.
				if (DataManager.arenaInfo.partySelecttype == daArena.PARTYSELECT.ATTACK && !DataManager.arenaInfo.RevengeMode)
				{
					OpenBattleEntryMenu();
					DataManager.arenaInfo.partySelecttype = daArena.PARTYSELECT.NONE;
				}
				else if (DataManager.arenaInfo.RevengeMode)
				{
					OpenRevengeEntryMenu();
					DataManager.arenaInfo.partySelecttype = daArena.PARTYSELECT.NONE;
				}
				Transition(bringin: true);
			}
		});
	}

	// The prefab's six team slots, three reward slots and the two colons of the refresh time
	private void MakeSlots()
	{
		// Builds six team slots and three reward slots. Each widget is a child of an empty slot
		// object and is named after its field. The two refresh colons are parented under the
		// minute and second labels.
		m_charTex = new UITexture[6]; m_lvl = new UILabel[6]; m_plate = new UISprite[6]; m_jobIcon = new UISprite[6];
		for (int i = 0; i < 6; i++)
		{
			GameObject slot = NGUITools.AddChild(base.gameObject);
			slot.name = "_teamSlot" + i;
			m_charTex[i] = NGUITools.AddChild<UITexture>(slot); m_lvl[i] = NGUITools.AddChild<UILabel>(slot); m_plate[i] = NGUITools.AddChild<UISprite>(slot); m_jobIcon[i] = NGUITools.AddChild<UISprite>(slot);
			m_charTex[i].name = "m_charTex"; m_lvl[i].name = "m_lvl"; m_plate[i].name = "m_plate"; m_jobIcon[i].name = "m_jobIcon";
		}
		m_rewardSprite = new UISprite[3]; m_rewardCnt = new UILabel[3]; m_rewardTex = new UITexture[3];
		for (int i = 0; i < 3; i++)
		{
			GameObject slot = NGUITools.AddChild(base.gameObject);
			slot.name = "_rewardSlot" + i;
			m_rewardSprite[i] = NGUITools.AddChild<UISprite>(slot); m_rewardCnt[i] = NGUITools.AddChild<UILabel>(slot); m_rewardTex[i] = NGUITools.AddChild<UITexture>(slot);
			m_rewardSprite[i].name = "m_rewardSprite"; m_rewardCnt[i].name = "m_rewardCnt"; m_rewardTex[i].name = "m_rewardTex";
		}
		m_refreshColons = new UILabel[] { NGUITools.AddChild<UILabel>(m_refreshMin.gameObject), NGUITools.AddChild<UILabel>(m_refreshSec.gameObject) };
		m_refreshColons[0].name = m_refreshColons[1].name = "m_refreshColon";
	}

	private void Challenge(GameObject obj)
	{
		// obj is the button renamed to the opponent's pos in PopulateObjects or Refresh.
		// Convert.ToInt32 throws a FormatException if that name is not numeric.
		DataManager.arenaInfo.ChallengerPos = Convert.ToInt32(obj.name);
		OpenBattleEntryMenu();
	}

	private void EditDefendTeam()
	{
		// Marks the selection as DEFEND, then switches to the "Arena" sequence with a fade.
		DataManager.arenaInfo.partySelecttype = daArena.PARTYSELECT.DEFEND;
		if (m_tutAnim != null)
		{
			m_tutAnim.enabled = false;
		}
		SequenceManager.ChangeSequence("Arena", TransitionType.Fade);
	}

	private void ClickedShop()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// Gauntlet mode is set before the switch to the "Lottery" sequence.
		SeqLottery.SetGauntletMode();
		SequenceManager.ChangeSequence("Lottery");
	}

	private void ClickedLeaderBoard()
	{
		// The leaderboard, history and reward handlers load the same prefab at the same position.
		// Only the Selection passed to Init differs.
		GameObject gameObject = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Arena/Panel_ArenaLeaderBoard") as GameObject);
		gameObject.transform.localPosition = new Vector3(0f, 0f, -200f);
		gameObject.GetComponent<PanelLeaderHistoryBoard>().Init(PanelLeaderHistoryBoard.Selection.LEADER);
	}

	private void ClickedHistoryBoard()
	{
		GameObject gameObject = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Arena/Panel_ArenaLeaderBoard") as GameObject);
		gameObject.transform.localPosition = new Vector3(0f, 0f, -200f);
		gameObject.GetComponent<PanelLeaderHistoryBoard>().Init(PanelLeaderHistoryBoard.Selection.HISTORY);
	}

	private void ClickedRewardBoard()
	{
		GameObject gameObject = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Arena/Panel_ArenaLeaderBoard") as GameObject);
		gameObject.transform.localPosition = new Vector3(0f, 0f, -200f);
		gameObject.GetComponent<PanelLeaderHistoryBoard>().Init(PanelLeaderHistoryBoard.Selection.REWARD);
	}

	private void ClickedInfo()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("2D/Prefab/Common/Panel_Web")) as GameObject;
		gameObject.name = "Panel_Web";
		PanelWebDialog webDialog = gameObject.GetComponent<PanelWebDialog>();
		webDialog.SetWebViewDialog(delegate
		{
			// Unity's overloaded == reports a destroyed component as null. The dialog is dismissed
			// only while this panel still exists.
			DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			if (!(this == null))
			{
				webDialog.Dismiss(true);
			}
		}, Text.Get(string.Empty), DataManager.accessor.getWebURL("web/arena"));
	}

	private void RefreshSingle(int pos)
	{
		// Uses pos as an index into both the item list and challenge_list. This relies on the
		// items having been created in challenge_list order.
		if (m_oppObjList != null && m_oppObjList[pos] != null)
		{
			m_oppObjList[pos].GetComponent<OpponentListItem>().Init(DataManager.arenaInfo.challenge_list[pos]);
		}
	}

	private void RefreshBattleCount()
	{
		if (DataManager.arenaInfo == null)
		{
			return;
		}
		// Battles that are already full show an error and skip the purchase dialog.
		if (m_numOfBattleLeft == DataManager.arenaInfo.battle_limit)
		{
			SequenceManager.SetErrorWindow(delegate
			{
				DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
			}, Text.Get("Arena_Error_1"), "OK", null);
			return;
		}
		m_prysmaRefresh = DataManager.gameinfo.arena.refresh_battle_cost;
		GameObject gameObject = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		gameObject.transform.localPosition = new Vector3(0f, 0f, -600f);
		PanelCommonDialog _cmnDialog = gameObject.GetComponent<PanelCommonDialog>();
		// The confirmation shows refresh_battle_cost. Only a confirmed dialog contacts the server,
		// and cancelling just dismisses it.
		_cmnDialog.SetCommonDialog(delegate(bool result)
		{
			if (result)
			{
				m_prysmaRefresh = DataManager.gameinfo.arena.refresh_battle_cost;
				_cmnDialog.Dismiss(true);
				SequenceManager.ShowProgressIcon(true);
				DataManager.accessor.ArenaRefreshBattleCount(delegate(DP_RESULT res)
				{
					SequenceManager.ShowProgressIcon(false);
					if (res == DP_RESULT.SUCCEED)
					{
						EventTracker.TrackEvent("Colosseum:", "Refresh BattleCount", 1L);
						// On success the count jumps to the limit, and the refill timer is zeroed
						// and hidden as in FixedUpdate's last branch.
						m_numOfBattleLeft = DataManager.arenaInfo.battle_limit;
						if (m_numOfBattleLeft >= 0 && m_battleCount != null)
						{
							m_battleCount.text = m_numOfBattleLeft.ToString() + "/" + DataManager.arenaInfo.battle_limit;
						}
						m_battleRefreshCounter = 0;
						m_refreshLabel.enabled = (m_refreshSec.enabled = (m_refreshMin.enabled = (m_refreshHr.enabled = false)));
						m_refreshColons[0].enabled = (m_refreshColons[1].enabled = false);
					}
					else if (res == DP_RESULT.ERR_PURCHASE_LACK)
					{
						SequenceManager.SetErrorWindow(delegate
						{
							DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						}, Text.Get("PanelResultLose_359"), "OK", null);
					}
					else
					{
						SequenceManager.SetErrorWindow(delegate
						{
							DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						}, Text.Get("SeqPresent_1060"), "OK", null);
					}
				});
			}
			else
			{
				_cmnDialog.Dismiss(true);
			}
		}, PanelCommonDialog.TitleType.TextOnly, Text.Get("Global_Notice_Tab"), string.Format(Text.Get("Arena_Label33"), DataManager.gameinfo.arena.refresh_battle_cost), true, true);
		_cmnDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		_cmnDialog.SetCancelButtonTxt(Text.Get("FriendListItem_652"));
	}

	private void Refresh()
	{
		// Only ranked players can refresh the opponent list.
		if (DataManager.arenaInfo == null || DataManager.arenaInfo.curr_rank == 0)
		{
			return;
		}
		GameObject gameObject = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		gameObject.transform.localPosition = new Vector3(0f, 0f, -600f);
		PanelCommonDialog _cmnDialog = gameObject.GetComponent<PanelCommonDialog>();
		_cmnDialog.SetCommonDialog(delegate(bool result)
		{
			if (result)
			{
				_cmnDialog.Dismiss(true);
				SequenceManager.ShowProgressIcon(true);
				// The progress icon stays up through this call and is hidden only in the follow-up
				// ArenaGetInfo callback below.
				DataManager.accessor.ArenaChallengerRefresh(delegate(DP_RESULT res)
				{
					if (res == DP_RESULT.SUCCEED)
					{
						// On success the items are rebuilt here in challenge_list order. Unlike
						// PopulateObjects, their icons are not requested from the manager.
						RemoveOppList();
						daPlayerInfo[] challenge_list = DataManager.arenaInfo.challenge_list;
						for (int i = 0; i < challenge_list.Length; i++)
						{
							GameObject oppObj = NGUITools.AddChild(m_grid.gameObject, Resources.Load("2D/Prefab/Arena/OpponentListItem") as GameObject);
							oppObj.name = $"OpponentListItem_{challenge_list[i].rank:D2}";
							oppObj.transform.localPosition = new Vector3(0f, 0f, -1f);
							UIButtonMessage buttonMessage = oppObj.GetComponentInChildren<UIButtonMessage>();
							buttonMessage.gameObject.name = challenge_list[i].pos.ToString();
							buttonMessage.target = base.gameObject;
							buttonMessage.functionName = "Challenge";
							oppObj.GetComponent<OpponentListItem>().Init(challenge_list[i]);
							m_oppObjList.Add(oppObj);
						}
						// repositionNow lays out the grid on its next update, not immediately as
						// Reposition does.
						m_grid.repositionNow = true;
						if (m_currentGoldNum != null)
						{
							m_currentGoldNum.text = DataManager.user.player.money.ToString() + "G";
						}
					}
					else if (res == DP_RESULT.ERR_ITEM_CANNOT_USE)
					{
						SequenceManager.SetErrorWindow(delegate
						{
							DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						}, Text.Get("Arena_Error_3"), "OK", null);
					}
					else
					{
						SequenceManager.SetErrorWindow(delegate
						{
							DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
						}, Text.Get("SeqPresent_1060"), "OK", null);
					}
					// Arena info is fetched again whatever the refresh result was.
					// PopulateArenaInfo then refreshes the labels, rewards and defence team, and
					// after a successful rebuild it leaves the non-empty opponent list as it is.
					DataManager.accessor.ArenaGetInfo(delegate(DP_RESULT result1)
					{
						SequenceManager.ShowProgressIcon(false);
						if (result1 == DP_RESULT.SUCCEED)
						{
							_partyManager = DataManager.arenaInfo.GetPartyManager();
							if (m_CostNum != null)
							{
								m_CostNum.text = DataManager.gameinfo.arena.refresh_cost + "G";
							}
							if (DataManager.arenaInfo.curr_rank == 0)
							{
								ClickedInfo();
							}
							PopulateArenaInfo();
							// Unlike Init, this reopens the battle entry menu on ATTACK without
							// checking RevengeMode, then resets the selection to NONE.
							if (DataManager.arenaInfo.partySelecttype == daArena.PARTYSELECT.ATTACK)
							{
								OpenBattleEntryMenu();
								DataManager.arenaInfo.partySelecttype = daArena.PARTYSELECT.NONE;
							}
						}
					});
				});
			}
			else
			{
				_cmnDialog.Dismiss(true);
			}
		}, PanelCommonDialog.TitleType.TextOnly, Text.Get("Global_Notice_Tab"), string.Format(Text.Get("Arena_Label19"), DataManager.gameinfo.arena.refresh_cost), true, true);
		_cmnDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		_cmnDialog.SetCancelButtonTxt(Text.Get("FriendListItem_652"));
	}

	private void Dismiss()
	{
	}
}
