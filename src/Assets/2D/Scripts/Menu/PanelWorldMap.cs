/*
 * Runs the world map panel: it lays out the area icons, builds a row of event banners, keeps the
 * present counter current and turns taps into a state change that the owning code reads back.
 * Initialize shows the panel, sets up the area icons, asks for event banner data (rebuilding the
 * banner row only if that request succeeds) and switches to the Update state. In that state,
 * Update refreshes the present badge every frame. The select handlers store a result in _state and
 * _selectedArea, which are read through GetCurrentState and GetSelectedArea. The Cover states
 * follow the cover event's chain of data requests.
 */
using UnityEngine;

// using Text = UIDataManager.Text;

public class PanelWorldMap : MonoBehaviour
{
	// エリアアイコンのボタン（表示優先度順）
	public UIButton[]				_btnAreaIcon = null;
	// エリアアイコン
	public Transform[]				_areaIcon = null;
	// クエストの数アイコン
	public GameObject[]				_questNumIcon = null;
	// クエストの数テキスト
	public UILabel[]				_questNumTxt = null;
	// エリア名ラベル
	public GameObject[]				_areaNameLabel = null;
	// プレゼントボタン
	public UIButton					_presentIcon = null;
	// プレゼントアニメ
	public GameObject				_presentAnim = null;
	// プレゼント総数
	public UILabel					_presentNum = null;
	// プレゼント数アイコン
	public GameObject 				_presentNumIcon = null;
	// 仮アイコン
	private GameObject				_nextIcon = null;
	// Banner上部配置
	public UITable					_nullEventBanner = null;

	/// <summary>
	/// Used only for capped areas that are already open but need a higher player level; such
	/// buttons stay tappable but tinted, while areas not yet open are shrunk instead.
	/// </summary>
	private readonly Color			_disabledColor = new Color(0.35f, 0.35f, 0.35f, 1.0f);	// 開放されていないエリアの色

	/// <summary>
	/// Max means not running: Update does nothing until Initialize sets the Update state, and
	/// DestroyWorldMap sets Max again.
	/// </summary>
	private WorldMapState			_state = WorldMapState.Max;
	/// <summary>
	/// -1 means no area chosen; SelectArea and SelectEventArea set it, and InitAreaIcons resets it.
	/// </summary>
	private int						_selectedArea = -1;
	/// <summary>
	/// Area of the next main quest, which gets the next icon; InitAreaIcons clears it to -1 when
	/// that area is capped, so no icon is placed there.
	/// </summary>
	private int						_nextMainAreaID = -1;

	/// <summary>
	/// Loaded on first use and then passed to every simple banner item.
	/// </summary>
	private Texture2D				_dummyBannerTex = null;
	/// <summary>
	/// The dialog parent is found by object name once and cached; _commonDialog stays non-null only
	/// while a dialog is open.
	/// </summary>
	private GameObject				_nullCommonDialog = null;
	private PanelCommonDialog		_commonDialog = null;

	/// <summary>
	/// Bit tested against a banner's target flags: a banner whose target is 0 is shown, and
	/// otherwise it is shown only when this bit is set.
	/// </summary>
	private readonly int targetFlag = 0x0002;

	/// <summary>
	/// Update is the idle polling state; SelectArea, SelectPresent and SelectBanner report a choice
	/// to the owner; Hidden follows Dismiss; the Cover states track the cover event's async
	/// loading.
	/// </summary>
	public enum WorldMapState
	{
		Update,
		SelectArea,
		SelectPresent,
		SelectBanner,
		Hidden,
		CoverInfoUpdate,
		CoverDramaLoading,
		CoverOpeningDrama,
		Max,
	}
	
	private void Awake()
	{
		_nextIcon = null;
		_state = WorldMapState.Max;
		_selectedArea = -1;
		_nextMainAreaID = -1;
		_dummyBannerTex = null;
		
		// Starting hidden matters because UpdatePresentNum plays the animation only when the badge
		// goes from hidden to shown.
		_presentNumIcon.SetActive(false);
	}

	private void Start()
	{
	}

	private void Update()
	{
		// Any state other than Update freezes the present badge, so after a selection it stays as
		// it was until Initialize runs again.
		if(_state != WorldMapState.Update)
		{
			return;
		}

		UpdatePresentNum();
	}

	public void Initialize()
	{
		// Steps run in this order: activate the panel, build the icons, request banners, then
		// start polling; the banner callback may arrive after this method returns.
		gameObject.SetActive(true);
		
		InitAreaIcons();

		// BannerInfoのみ裏ダウンロードは完了している前提で進める
		DataManager.accessor.getEventBanner(
			(res) => {
				// A destroyed Unity object compares equal to null, so a reply that arrives after
				// DestroyWorldMap builds nothing.
				if(this == null)
				{
					return;
				}
				if(res == DP_RESULT.DP_RESULT_SUCCESS)
				{
					CreateTopBanner();
				}
			}
		);

		// Set whether or not the banner request succeeds, so the present badge updates even when
		// no banners are built.
		_state = WorldMapState.Update;
	}

	public WorldMapState GetCurrentState()
	{
		return _state;
	}
	
	public int GetSelectedArea()
	{
		return _selectedArea;
	}

	public void DestroyWorldMap()
	{
		gameObject.SetActive(false);
		_state = WorldMapState.Max;	
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Unlike DestroyWorldMap, this keeps the object, so Initialize can show the same panel again.
	/// </summary>
	public void Dismiss()
	{
		gameObject.SetActive(false);
		_state = WorldMapState.Hidden;
	}

	public void InitAreaIcons()
	{
		// Areas are matched to the UI arrays by index: areas[i] drives _btnAreaIcon[i],
		// _areaIcon[i], _questNumIcon[i], _questNumTxt[i] and _areaNameLabel[i].
		daAreaInfo[] areas = DataManager.map.getAreas();
		
		// 仮アイコンの削除
		if(_nextIcon != null)
		{
			// Removing the old next icon first keeps repeated calls from stacking icons.
			_nextIcon.SetActive(false);
			NGUITools.Destroy(_nextIcon);
			_nextIcon = null;
			_nextMainAreaID = -1;
		}
		QuestDigest nextMainQuest = DataManager.quest.nextMainQuest;
		if(nextMainQuest != null)
		{
			_nextMainAreaID = nextMainQuest.area_id;
		}

		// 全エリアアイコンの設定
		for(int i = 0; i < areas.Length; i ++)
		{
			// Areas past the end of _questNumIcon get no icon; the other per-area arrays are
			// indexed on the assumption that they are at least as long.
			if(i >= _questNumIcon.Length)
			{
				break;
			}

			// クエストの数を表示
			int notifications = areas[i].notifications;
			if(notifications > 0)
			{
				_questNumIcon[i].SetActive(true);
				_questNumTxt[i].text = notifications.ToString();
				
				Vector3 fontScale = _questNumTxt[i].transform.localScale;
				// Three-digit counts get a smaller font so they fit the badge; for example 99 uses
				// scale 28 and 100 uses 20.
				if(notifications < 100)
				{
					fontScale.x = fontScale.y = 28.0f;
				}
				else
				{
					fontScale.x = fontScale.y = 20.0f;
				}
				_questNumTxt[i].transform.localScale = fontScale;
			}
			else
			{
				_questNumIcon[i].SetActive(false);
			}
			
			bool enableAreaButton = areas[i].enable;
			bool isAreaCap = areas[i].isCapped;
				
			// アイコンのスケールを設定
			Vector3 iconScale = _btnAreaIcon[i].transform.localScale;
			Color labelColor = Color.white;
			if(enableAreaButton && isAreaCap)
			{
				// Only enabled, capped areas get these checks: an area not yet open (open below 0
				// or after server time) is disabled, while an open area above the player's level
				// stays enabled but is tinted and gets a key icon showing the required level.
				daAreaInfo info = DataManager.map.getAreaInfo(areas[i].areaId);
				
				// 開放時間前
				if(info.open < 0 || info.open > DataManager.getServerTime())
				{
					enableAreaButton = false;
				}
				// レベル制限あり
				else if(info.rank > DataManager.user.player.lv)
				{
					labelColor = _disabledColor;
					SetKeyIcon(i, info.rank);
				}
				
				// A capped area never shows the next icon, even when the level check passed.
				if(areas[i].areaId == _nextMainAreaID)
				{
					// 仮アイコンの削除(レベル制限があるなど)
					// 仮アイコンが作られているかのチェック
					_nextMainAreaID = -1;
				}
			}
			
			// Enabled areas show at full scale with their name; disabled ones are halved and lose
			// their name label.
			if(enableAreaButton)
			{
				iconScale = Vector3.one;
				_areaNameLabel[i].SetActive(true);
				_btnAreaIcon[i].defaultColor = labelColor;
			}
			else
			{
				iconScale.x = 0.5f;
				iconScale.y = 0.5f;
				_areaNameLabel[i].SetActive(false);
			}
			
			// Turning off the collider is what stops taps on a disabled area.
			_btnAreaIcon[i].gameObject.collider.enabled = enableAreaButton;
			_btnAreaIcon[i].UpdateColor(enableAreaButton, true);
			_btnAreaIcon[i].transform.localScale = iconScale;			

			// 次に進むマップの設定
			if(areas[i].areaId == _nextMainAreaID)
			{
				_nextIcon = NGUITools.AddChild(_btnAreaIcon[i].gameObject, Resources.Load("2D/Prefab/Map/Null_NextIcon") as GameObject);
				_nextIcon.name = "NextIcon";
				
				Vector3 pos = _nextIcon.transform.localPosition;
				pos.x = _areaIcon[i].localPosition.x;
				// Puts the icon at the area's x, above its centre: for y 100 and height scale 80,
				// y = 100 + 40 - 70 = 70.
				pos.y = (_areaIcon[i].localPosition.y + _areaIcon[i].localScale.y / 2) - 70;
				_nextIcon.transform.localPosition = pos;
			}
		}

		_selectedArea = -1;
	}

	// 背景上部装飾アイコンの配置
	private void CreateTopBanner()
	{
		if(_dummyBannerTex == null)
		{
			_dummyBannerTex = Resources.Load("2D/Texture/Common/banner_Blank") as Texture2D;
		}

		// Only items this method created carry the suffix; walking from the last child keeps
		// indices valid while children are removed.
		for(int c = _nullEventBanner.transform.childCount - 1; c >= 0; c--)
		{
			Transform child = _nullEventBanner.transform.GetChild(c);
			if(child.name.EndsWith("_TopBannerItem"))
			{
				NGUITools.Destroy(child.gameObject);
			}
		}

		// プレハブは最初からActiveであることが前提
		int objIdx = 1;
		bool isExistRaid = false;
		bool isExistCover = false;
		bool isExistSP = false;
		BannerInfo[] bnrs = DataManager.gameinfo.banner;
		if(bnrs == null)
		{
			// A null list is treated as empty.
			bnrs = new BannerInfo[0];
		}
		foreach(var bi in bnrs)
		{
			TopBannerItem tbi = null;
			// システムバナーは無視
			if(bi.type == BannerType.NONE)
			{
				continue;
			}
			
			// 開催前
			if(bi.start > 0 && DataManager.getServerTime() < bi.start)
			{
				continue;
			}
			// 開催終了
			if(bi.end > 0 && DataManager.getServerTime() > bi.end)
			{
				// A start or end of 0 marks that side of the window as open; otherwise banners
				// outside the window, by server time, are skipped.
				continue;
			}

			if(bi.type == BannerType.CompMapEvent)
			{
				// イベント有効か
				if(!DataManager.cover.isOpen)
				{
					continue;
				}
				isExistCover = true;
			}
			if(bi.type == BannerType.RaidBoss)
			{
				isExistRaid = true;
				if(DataManager.raid.listEnable)
				{
					// bi is an element of the stored banner array, so the renamed banner name and
					// the raid start and end times stay in the game info.
					bi.name = "banner_MajinShurai_01";
				}
				bi.start = DataManager.gameinfo.raid.event_start;
				bi.end = DataManager.gameinfo.raid.event_end;
			}
			if(bi.type == BannerType.SpecialQuest)
			{
				isExistSP = true;
			}
			
			// 表示対象チェック
			int targetFlags = (int)bi.target;
			// Example: target 0 is shown, target 3 passes because 3 & 2 = 2, and target 1 is
			// skipped because 1 & 2 = 0.
			if(targetFlags != 0 && (targetFlags & targetFlag) == 0)
			{
				continue;
			}
			
			GameObject banner = NGUITools.AddChild(_nullEventBanner.gameObject, (GameObject)Resources.Load("2D/Prefab/Map/TopBanner_SimpleTex"));
			// Zero-padded numbering gives "001_TopBannerItem", "002_TopBannerItem" and so on; the
			// suffix lets the next rebuild find and remove them.
			banner.name = string.Format("{0:D3}_TopBannerItem", objIdx++);
			tbi = banner.GetComponent<TopBannerItem>();
			tbi.Initialize(this.gameObject, _dummyBannerTex, bi);
		}

		// Only the first episode of each visible list is read (an empty episode array would
		// throw). Each of its quests that is playable, whose place is enabled and whose area is
		// not capped gets its own chain banner.
		EpisodeList[] ch = DataManager.episode.getCampaginEpisode();
		if(ch != null)
		{
			for(int i = 0; i < ch.Length; i++)
			{
				if(ch[i].hide)
				{
					continue;
				}

				EpisodeInfo ei = ch[i].episode[0];
				int[] qis = ei.quest;
				if (qis == null)
				{
					continue;
				}

				for (int j = 0; j < qis.Length; j++)
				{
					QuestDigest quest = DataManager.quest.findDigest(qis[j]);

					if (quest == null)
					{
						continue;
					}
					else
					{
						daAreaInfo area = DataManager.map.getAreaInfo(quest.area_id);
						if(area == null)
						{
							continue;
						}
						daPlaceInfo place = area.getPlace(quest.place_id);
						if(place == null)
						{
							continue;
						}

						bool questPlaybale = DataManager.quest.isPlayable(quest.quest_id);
						bool enablePlace = place.enable;
						bool isCap = area.isCapped;
						if(questPlaybale && enablePlace && !isCap)
						{
							// 背景上部装飾アイコンの配置
							GameObject banner = NGUITools.AddChild(_nullEventBanner.gameObject, (GameObject)Resources.Load("2D/Prefab/Map/TopBanner_Common"));
							banner.name = string.Format("{0:D3}_TopBannerItem", objIdx++);
							TopBannerChain tbi = banner.GetComponent<TopBannerChain>();
							BannerInfo bi = new BannerInfo();
							bi.type = BannerType.ChainQuest;
							bi.quest_id = quest.quest_id;
							bi.area_id = quest.area_id;
							bi.place_id = quest.place_id;
							tbi.Initialize(this.gameObject, bi);
						}
					}
				}
			}
		}

		// Same rules as the campaign loop, but the banners made here are typed SideStory.
		EpisodeList[] sse = DataManager.episode.getSideStoryEpisode();
		if(sse != null)
		{
			for(int i = 0; i < sse.Length; i++)
			{
				if(sse[i].hide)
				{
					continue;
				}

				EpisodeInfo ei = sse[i].episode[0];
				int[] qis = ei.quest;
				if (qis == null)
				{
					continue;
				}
				
				for (int j = 0; j < qis.Length; j++)
				{
					QuestDigest quest = DataManager.quest.findDigest(qis[j]);
					
					if (quest == null)
					{
						continue;
					}
					else
					{
						daAreaInfo area = DataManager.map.getAreaInfo(quest.area_id);
						if(area == null)
						{
							continue;
						}
						daPlaceInfo place = area.getPlace(quest.place_id);
						if(place == null)
						{
							continue;
						}
						
						bool questPlaybale = DataManager.quest.isPlayable(quest.quest_id);
						bool enablePlace = place.enable;
						bool isCap = area.isCapped;
						if(questPlaybale && enablePlace && !isCap)
						{
							// 背景上部装飾アイコンの配置
							GameObject banner = NGUITools.AddChild(_nullEventBanner.gameObject, (GameObject)Resources.Load("2D/Prefab/Map/TopBanner_Common"));
							banner.name = string.Format("{0:D3}_TopBannerItem", objIdx++);
							TopBannerChain tbi = banner.GetComponent<TopBannerChain>();
							BannerInfo bi = new BannerInfo();
							bi.type = BannerType.SideStory;
							bi.quest_id = quest.quest_id;
							bi.area_id = quest.area_id;
							bi.place_id = quest.place_id;
							tbi.Initialize(this.gameObject, bi);
						}
					}
				}
			}
		}

		// PRですが、バナーにない場合レイドバナー作成
		if(!isExistRaid && DataManager.gameinfo.raid.isOpen)
		{
			// バナー情報擬似生成
			BannerInfo bi = new BannerInfo();
			// Built only when the raid is open and the server list had no raid banner; the image
			// name depends on whether the raid list is enabled.
			bi.type = BannerType.RaidBoss;
			bi.name = DataManager.raid.listEnable ? "banner_MajinShurai_01" : "banner_Rade_event_01";
			bi.start = DataManager.gameinfo.raid.event_start;
			bi.end = DataManager.gameinfo.raid.event_end;

			GameObject banner = NGUITools.AddChild(_nullEventBanner.gameObject, (GameObject)Resources.Load("2D/Prefab/Map/TopBanner_SimpleTex"));
			banner.name = string.Format("{0:D3}_TopBannerItem", objIdx++);
			TopBannerItem tbraid = banner.GetComponent<TopBannerItem>();
			tbraid.Initialize(this.gameObject, _dummyBannerTex, bi);

		}

		if(!isExistCover && DataManager.gameinfo.cover.isOpen)
		{
			// バナー情報擬似生成
			BannerInfo bi = new BannerInfo();
			bi.type = BannerType.CompMapEvent;
			bi.name = "banner_travel_event_01";
			bi.start = DataManager.gameinfo.cover.dist_start;
			bi.end = DataManager.gameinfo.cover.dist_end;

			GameObject banner = NGUITools.AddChild(_nullEventBanner.gameObject, (GameObject)Resources.Load("2D/Prefab/Map/TopBanner_SimpleTex"));
			banner.name = string.Format("{0:D3}_TopBannerItem", objIdx++);
			TopBannerItem tbevent = banner.GetComponent<TopBannerItem>();
			tbevent.Initialize(this.gameObject, _dummyBannerTex, bi);
		}

		// SPがない場合
		if(!isExistSP)
		{
			// Only the first quest of type Other is used, with its own start and end times.
			QuestCurrent[] spQuests = DataManager.quest.getAllQuest(QuestType.Other);
			if(spQuests.Length > 0)
			{
				QuestDigest quest = DataManager.quest.findDigest(spQuests[0].id);
				if(quest != null)
				{
					BannerInfo bi = new BannerInfo();
					bi.type = BannerType.SpecialQuest;
					bi.quest_id = quest.quest_id;
					bi.name = "banner_SpecialQuest_01";
					bi.start = spQuests[0].start;
					bi.end = spQuests[0].end;
					bi.area_id = quest.area_id;
					bi.place_id = quest.place_id;
										
					GameObject banner = NGUITools.AddChild(_nullEventBanner.gameObject, (GameObject)Resources.Load("2D/Prefab/Map/TopBanner_SimpleTex"));
					banner.name = string.Format("{0:D3}_TopBannerItem", objIdx++);
					TopBannerItem tbsp = banner.GetComponent<TopBannerItem>();
					tbsp.Initialize(this.gameObject, _dummyBannerTex, bi);
				}
			}
		}

		// Called once after all items are added so the table lays out the new children.
		_nullEventBanner.Reposition();
	}

	private void UpdatePresentNum()
	{
		// Runs every frame in the Update state, so it compares against the badge's current
		// visibility to act only when the count crosses zero.
		int presentCnt = DataManager.user.player.presentCnt;
		if(presentCnt > 0)
		{
			// BOX内に保持しているプレゼントアイテムが一つでもあるならばアニメーションを再生
			if(!_presentNumIcon.activeSelf)
			{
				// Starting only on the hidden-to-shown change keeps the animation from restarting
				// every frame.
				_presentAnim.animation.Play();
			}
			
			_presentIcon.isEnabled = true;
			_presentNumIcon.SetActive(true);
			_presentNum.text = presentCnt.ToString();
			
			Vector3 fontScale = _presentNum.transform.localScale;
			// Example: 99 uses scale 20, 100 uses 15.
			if(presentCnt < 100)
			{
				fontScale.x = fontScale.y = 20.0f;
			}
			else
			{
				fontScale.x = fontScale.y = 15.0f;
			}
			_presentNum.transform.localScale = fontScale;
		}
		else
		{
			if(_presentNumIcon.activeSelf)
			{
				// BOX内にプレゼントがなくなったのでアニメーションを停止
				_presentAnim.animation.Stop();
				// Sampling frame 0 after stopping returns the animated object to its starting
				// pose.
				_presentAnim.SampleAnimation(_presentAnim.animation.clip, 0.0f);
			}
			
			_presentIcon.isEnabled = false;
			_presentNumIcon.SetActive(false);
		}
	}
	
	// キー アイコンの設定
	private void SetKeyIcon(int idx, int rank)
	{
		// 開放制限国
		GameObject key = NGUITools.AddChild(_btnAreaIcon[idx].gameObject, Resources.Load("2D/Prefab/Map/Null_CapIcon") as GameObject);
		// The first label found in the prefab, inactive ones included, receives the required
		// level.
		UILabel[] labels = key.GetComponentsInChildren<UILabel>(true);
		labels[0].text = rank.ToString();
		
		Vector3 parentPos = _areaIcon[idx].transform.localPosition;
		Vector3 keyPos = key.transform.localPosition;
		keyPos.x = parentPos.x;
		// Puts the key just inside the icon's bottom edge: for y 100 and height scale 80, y = 100
		// - 40 + 5 = 65.
		keyPos.y = (parentPos.y - _areaIcon[idx].localScale.y / 2) + 5;
		key.transform.localPosition = keyPos;
	}

	public GameObject GetPresentIcon()
	{
		return _presentIcon.gameObject;
	}

	private void SelectArea(GameObject obj)
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		
		string name = obj.name;
		// The area id is the text after the last underscore of the tapped object's name, for
		// example "Area_12" gives 12; a failed parse leaves 0.
		string id = name.Substring(name.LastIndexOf('_') + 1);
		int areaID = 0;
		int.TryParse(id, out areaID);
		daAreaInfo info = DataManager.map.getAreaInfo(areaID);
		// レベル制限
		if(info != null && info.rank > DataManager.user.player.lv)
		{
			string limitLv = Text.Get("PanelWorldMap_720") + NGUIFontColorTag.green + info.rank
					+ Text.Get("PanelWorldMap_721") + Text.Get("PanelWorldMap_722") + Text.Get("PanelWorldMap_723");
			
			CreateCommonDialog();
			_commonDialog.SetCommonDialog((ret) => {
				DebugUtils.Assert(this != null, "Lambda式で使えるが、なぜここでこれが出てくるのか???????????????????????????????????????????????");
				if(this == null)
				{
					return;
				}
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				// Clearing the reference lets CreateCommonDialog build a fresh dialog next time.
				_commonDialog.Dismiss(true);
				_commonDialog = null;
			}
			, PanelCommonDialog.TitleType.Texture, "com_gui_Caption_Caution"
			, limitLv, true, false);
			_commonDialog.SetOKButtonTxt("OK");
		}
		else
		{
			_selectedArea = areaID;
			_state = WorldMapState.SelectArea;			
		}
	}
	private void SelectEventArea()
	{
		// Between the event's end and the distribution end, the banner stays visible but entry is
		// refused with an error window.
		if(DataManager.gameinfo.cover.event_end < DataManager.getServerTime()
			 && DataManager.gameinfo.cover.dist_end > DataManager.getServerTime() )
		{
			SequenceManager.SetErrorWindow((ret) => {
				if(ret)
				{
					return;
				}
			}, Text.Get("PanelWorldMap_724"), "OK", null);
			return;
		}

		// Captured now so the callbacks below use the area id read at tap time.
		int id = DataManager.gameinfo.cover.area_id;
		// A negative point triggers a fetch: the cover data is updated, then the opening drama is
		// requested, and the state moves from CoverInfoUpdate to CoverDramaLoading and, on
		// success, to CoverOpeningDrama.
		if(DataManager.cover.point < 0)
		{
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.updateCoverData(
				(ret) => {
					// The time window is checked again because time has passed while the request
					// ran.
					if(DataManager.gameinfo.cover.event_end < DataManager.getServerTime()
						 && DataManager.gameinfo.cover.dist_end > DataManager.getServerTime() )
					{
						SequenceManager.ShowProgressIcon(false);
						SequenceManager.SetErrorWindow((r) => {
							if(r)
							{
								return;
							}
						}, Text.Get("PanelWorldMap_724"), "OK", null);
						return;
					}
					if(ret != DP_RESULT.DP_RESULT_SUCCESS)
					{
						SequenceManager.ShowProgressIcon(false);
						SequenceManager.SetErrorWindow((r) => {
							if(r)
							{
								return;
							}
						}, Text.Get("PanelWorldMap_725") + (int)ret + ")", "OK", null);
						return;
					}
					
					DataManager.accessor.getCoverOpeninng(
						(res, dramaData) => {
							if(res != DP_RESULT.DP_RESULT_SUCCESS)
							{
								SequenceManager.ShowProgressIcon(false);
								SequenceManager.SetErrorWindow((r) => {
									if(r)
									{
										return;
									}
								}, Text.Get("PanelWorldMap_725") + (int)res + ")", "OK", null);
								return;
							}

							SequenceManager.ShowProgressIcon(false);

							DebugUtils.Assert(this != null, "Lambda式で使えるが、なぜここでこれが出てくるのか???????????????????????????????????????????????");
							if(this == null)
							{
								return;
							}
						
							// The map sequence globals are set before the state changes so the
							// owner finds the target area once it sees CoverOpeningDrama.
							SeqEvent.SetDramaInfo(dramaData, "Map");
							SeqMap._currentAreaID = id;
							SeqMap._currentMapType = SeqMap.MapType.Area;
							_state = WorldMapState.CoverOpeningDrama;
						}
					);
					_state = WorldMapState.CoverDramaLoading;
					
				}
			);
			_state = WorldMapState.CoverInfoUpdate;
		}
		else
		{
			// Cover data is already present, so this acts like tapping the event area directly.
			_selectedArea = id;
			_state = WorldMapState.SelectArea;
		}
	}
	private void SelectPresent()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		_state = WorldMapState.SelectPresent;
	}
	private void ResetBannerPosition()
	{
		_nullEventBanner.Reposition();
	}
	
	private void SelectBanner(BannerInfo info)
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		// Every type plays the confirm sound; types without a case do nothing else.
		switch(info.type)
		{
		case BannerType.Gacha:
			SeqLottery.SetGlobalMode();
			SequenceManager.ChangeSequence("Lottery");
			break;

		case BannerType.CompMapEvent:
			// When the cover event is not playable, a web page opens instead, using the banner's
			// url or, failing that, the default cover page.
			if(DataManager.cover.isPlayable)
			{
				SelectEventArea();
			}else{
				string url = (info.url != null) ? info.url : DataManager.accessor.getWebURL("web/cover");
				ShowWebDialog(Text.Get("AreaCompState_701"), url);
			}
			break;

		case BannerType.RaidBoss:
			// A closed raid shows a dialog whose text depends on whether the raid has not yet
			// begun.
			if(!DataManager.gameinfo.raid.isOpen)
			{
				CreateCommonDialog();
				_commonDialog.SetCommonDialog((result) => {
					DebugUtils.Assert(this != null, "Lambda式で使えるが、なぜここでこれが出てくるのか???????????????????????????????????????????????");
					if(this == null)
					{
						return;
					}
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					_commonDialog.Dismiss(true);
					_commonDialog = null;
				}
				, PanelCommonDialog.TitleType.None, string.Empty
				, DataManager.gameinfo.raid.isBefore ? Text.Get("PanelTown_716") : Text.Get("PanelTown_717"), true, false);
				_commonDialog.SetOKButtonTxt("OK");
			}
			else{
				if(DataManager.raid.listEnable)
				{
					// Area -1 with the raid boss town tells the map sequence to open the town
					// directly.
					SeqMap._currentAreaID = -1;
					SeqMap._currentTownID = SeqMap._raidBossTownID;

					// ここでエリアに移行させる
					_state = WorldMapState.SelectBanner;
				}else{
					string url = (info.url != null) ? info.url : DataManager.accessor.getWebURL("web/raid");
					ShowWebDialog(Text.Get("PanelWorldMap_726"), url);
				}
			}
			break;

		case BannerType.SpecialQuest:
		case BannerType.ChainQuest:
		case BannerType.SideStory:
			daAreaInfo area = DataManager.map.getAreaInfo(info.area_id);
			// Quest banners move only when their area and place exist. For area 5 and place 3,
			// this stores LastFrom5 = 3 and LastTo5 = -1 in PlayerPrefs.
			if(area != null && area.getPlace(info.place_id)!=null)
			{
				SeqMap._currentAreaID = info.area_id;
				SeqMap._currentTownID = info.place_id;
				PlayerPrefs.SetInt("LastFrom" + info.area_id.ToString(), info.place_id);
				PlayerPrefs.SetInt("LastTo" + info.area_id.ToString(), -1); 
				_state = WorldMapState.SelectBanner;
			}else{
				// With no place and no url, the tap only plays the sound.
				if (info.url != null)
				{
					ShowWebDialog(Text.Get("PanelWorldMap_727"), info.url);
				}
			}
			break;
			
		case BannerType.Information:
			int targetFlags = (int)info.target;
			// Same target filter as CreateTopBanner, checked again here on tap.
			if(targetFlags == 0 || (targetFlag & targetFlags) != 0)
			{
				if(info.url != null)
				{
					ShowWebDialog("【Information】", info.url);
				}
			}
			break;
		case BannerType.InfoExt:
			int targetFlags2 = (int)info.target;
			if(targetFlags2 == 0 || ((targetFlag) & targetFlags2) != 0)
			{
				if(info.url != null)
				{
					// Unlike Information, this opens the url in the external browser rather than
					// the in-game web dialog.
					Application.OpenURL(info.url);
				}
			}
			break;
		case BannerType.Shop:
			SequenceManager.ChangeSequence("Shop");
			break;

		case BannerType.Compose:
			SequenceManager.ChangeSequence("Compose");
			break;
			
		case BannerType.Present:
			SequenceManager.ChangeSequence("Present");
			break;
		}
	}

	/*
	 * Information[INFORMATION]
	 */
	private void OnTapInformation()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		// URLはもう取得してるので、そっちを使う
		string url = DataManager.accessor.getWebURL("web/info");
		// Uses the same URL lookup as the cover and raid fallbacks.
		ShowWebDialog(Text.Get("PanelWorldMap_728"), url);
	}

	// WebDialog表示
	private void ShowWebDialog(string header, string src)
	{
		// The web panel is instantiated at the scene root, not under this panel.
		GameObject obj = Instantiate(Resources.Load("2D/Prefab/Common/Panel_Web")) as GameObject;
		obj.name = "Panel_Web";
		PanelWebDialog webDialog = obj.GetComponent<PanelWebDialog>();
		
		string url = src;
		if(!src.Contains("http://") && !src.Contains("https://"))
		{
			url = DataManager.accessor.getWebURL(src);
		}

		webDialog.SetWebViewDialog((sel) => {
			DebugUtils.Assert(this != null, "Lambda式で使えるが、なぜここでこれが出てくるのか???????????????????????????????????????????????");
			if(this == null)
			{
				return ;
			}
			webDialog.Dismiss(true);
			// Closing any web dialog opened here marks the news as shown.
			DataManager.session.setNewsShown();
		}, header, url);
	}
	
	
	private void CreateCommonDialog()
	{
		DebugUtils.Assert(_commonDialog == null, "同時にもう一つのCommonDialogを生成して問題ないか？？");
		if(_nullCommonDialog == null)
		{
			_nullCommonDialog = GameObject.Find("Null_CommonDialog");
		}
		// While a dialog is still open it is reused rather than replaced; the caller then
		// configures it again with SetCommonDialog.
		if(_commonDialog == null)
		{
			GameObject dialog = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			_commonDialog = dialog.GetComponent<PanelCommonDialog>();
		}	
	}
}
