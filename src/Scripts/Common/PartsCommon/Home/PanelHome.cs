/*
 * Drives the home screen: it picks and shows a world map, lists the event banners, keeps the
 * present counter current and turns taps into state changes. Initialize fixes the current world
 * ID, sets up the world list and map through SelectWorld, and asks the server for banners, which
 * CreateTopBanner then rebuilds. _state is what other code reads through GetCurrentState and
 * GetSelectedArea. LoadWait is cleared by Update once PanelHomeMap reports its texture ready. The
 * Select* and Cover* values are set here after taps or server replies and are not cleared by this
 * class. The current world ID is written to PlayerPrefs when the panel is disabled or the app
 * pauses.
 */
using System;
using UnityEngine;

public class PanelHome : MonoBehaviour
{
	/// <summary>
	/// Awake and DestroyWorldMap use Max for a panel with no active state, and Update only polls
	/// the present count while the state is Update.
	/// </summary>
	public enum HomeState
	{
		LoadWait,
		Update,
		SelectArea,
		SelectPresent,
		SelectBanner,
		Hidden,
		CoverInfoUpdate,
		CoverDramaLoading,
		CoverOpeningDrama,
		Max
	}

	public PanelHomeMap	_panelMap;

	public UILabel		_homeName;
	public UIButton		_presentIcon;
	public GameObject	_presentAnim;
	public UILabel		_presentNum;
	public GameObject	_presentNumIcon;
	public GameObject	_messageHandler;
	public UITable		_nullEventBanner;

	public PanelWorldList _panelWorldList;

	private PanelHome.HomeState		_state;
	/// <summary>
	/// Stays -1 until SelectArea or SelectEventArea stores an area ID for the SelectArea state.
	/// </summary>
	private int						_selectedArea;
	private int						_nextMainAreaID;
	/// <summary>
	/// Loaded once, on the first CreateTopBanner call, and then handed to every TopBannerItem.
	/// </summary>
	private Texture2D				_dummyBannerTex;

	private GameObject				_nullCommonDialog;
	/// <summary>
	/// At most one dialog is open at a time: CreateCommonDialog sets this, and the dialog's close
	/// callback sets it back to null.
	/// </summary>
	private PanelCommonDialog		_commonDialog;

	private readonly Color	_disabledColor = new Color(0.35f, 0.35f, 0.35f, 1);
	/// <summary>
	/// Platform bit tested against BannerInfo.target, where a target of 0 means all platforms. For
	/// example, target 3 passes because 3 &amp; 2 = 2, while target 1 is filtered out because 1
	/// &amp; 2 = 0.
	/// </summary>
	private readonly int	targetFlag		= 2;

	#region MonoBehaviour Events
	void Awake()
	{
		_state			= HomeState.Max;
		_selectedArea	= -1;
		_nextMainAreaID	= -1;
		_dummyBannerTex	= null;

		// The badge starts hidden, so the first positive count in UpdatePresentNum sees it
		// inactive and plays the animation.
		_presentNumIcon.SetActive(false);
	}

	void Start()
	{
	}

	void Update()
	{
		// SelectWorld enters LoadWait when the map texture is still loading from the bundle, and
		// this block polls for it every frame.
		if(_state == HomeState.LoadWait)
		{
			bool bMapReady = _panelMap.IsMapReady();
			if(bMapReady == true)
			{
				// Moving to Update below means the transition is finished and the world list is
				// swiped out once only.
				SequenceManager.FinishTransition();

				_panelWorldList.Swipe(PanelWorldList.SwipeState.Out);
				_state = HomeState.Update;
			}
		}

		if(_state != HomeState.Update)
			return;

		UpdatePresentNum();
	}

	void OnDisable()
	{
		// Saving on disable and on pause keeps the last world even if the app is closed while it
		// is in the background.
		SaveLastWorldId();
	}

	void OnApplicationPause(bool paused)
	{
		if(paused)
			SaveLastWorldId();
	}
	#endregion	// MonoBehaviour

	/// <summary>
	/// Stores at least 1: a zero or negative world ID is first written back to SeqMap as 1 and then
	/// saved.
	/// </summary>
	private void SaveLastWorldId()
	{
		// 初期不正対応
		if(SeqMap._currentWorldID <= 0){
			SeqMap._currentWorldID = 1;
		}
		PlayerPrefs.SetInt("WorldId", SeqMap._currentWorldID);
	}

	public void Initialize()
	{
		this.gameObject.SetActive(true);

		// 次のメインクエストからグローバルの最終ワールドを算出する処理
		QuestDigest nextMQ = DataManager.quest.nextMainQuest;
		// Stays -1 when there is no next main quest.
		int maxWorldId = -1;
		if(nextMQ != null){
			daAreaInfo areaInfo = DataManager.map.getAreaInfo(nextMQ.area_id);
			maxWorldId = areaInfo.worldId;
		}

		// 初期不正対応
		if(SeqMap._currentWorldID <= 0){
			SeqMap._currentWorldID = 1;
		}
		daWorldInfo worldInfo = DataManager.map.getWorldInfo(SeqMap._currentWorldID);

		// 初期不正対応
		if(worldInfo == null){
			return;
		}
		
		// A world whose areaId is 0 or less keeps the current world ID. Any other world is
		// replaced by the world of the next main quest, which is -1 when there is none, and
		// SelectWorld treats -1 as world 1.
		if(worldInfo.areaId <= 0)
		{
			// 魔都東京過去、未来を表示
			_panelWorldList.Initialize(SeqMap._currentWorldID, maxWorldId);
			SelectWorld(SeqMap._currentWorldID);
		} else {
			// 魔都東京以外は
			SeqMap._currentWorldID = maxWorldId;
			_panelWorldList.Initialize(SeqMap._currentWorldID, maxWorldId);
			SelectWorld(SeqMap._currentWorldID);
		}

		DataManager.accessor.getEventBanner(delegate(DP_RESULT res)
		{
			// The reply can arrive after the panel is destroyed. Unity's overloaded == makes a
			// destroyed component compare equal to null.
			if(this == null)
				return;
			if(res == DP_RESULT.DP_RESULT_SUCCESS)
			{
				CreateTopBanner();
			}
		});

		// If the texture was already cached, the transition finishes here. Otherwise SelectWorld
		// has set LoadWait and Update finishes it later.
		bool bMapReady = _panelMap.IsMapReady();
		if(bMapReady == true)
		{
			SequenceManager.FinishTransition();
			_state = HomeState.Update;
		}
	}

	public void InitAreaIcons()
	{
		_panelMap.InitAreaIcons();
	}

	public HomeState GetCurrentState()
	{
		return _state;
	}

	public int GetSelectedArea()
	{
		return _selectedArea;
	}

	public void DestroyWorldMap()
	{
		this.gameObject.SetActive(false);

		_state = HomeState.Max;
		GameObject.Destroy(this.gameObject);
	}

	public void Dismiss()
	{
		this.gameObject.SetActive(false);
		_state = HomeState.Hidden;
	}

	public void DismissHomeSelect()
	{
		_panelWorldList.Dismiss();
	}

	/// <summary>
	/// Banners are created in this order: starter sale, server banners, campaign chains, side
	/// stories, fallback raid, fallback cover event, special quest. Each one is named with a
	/// three-digit creation index, such as 001_TopBannerItem.
	/// </summary>
	private void CreateTopBanner()
	{
		int bannerIdx = 1;

		if(_dummyBannerTex == null)
			_dummyBannerTex = Resources.Load("2D/Texture/Common/banner_Blank") as Texture2D;

		// Children are walked backwards so that destroying one doesn't shift the ones still to be
		// visited. Only children whose names end in _TopBannerItem are removed.
		for(int c = _nullEventBanner.transform.childCount - 1; c >= 0; c--)
		{
			Transform child = _nullEventBanner.transform.GetChild(c);
			if(child.name.EndsWith("_TopBannerItem"))
			{
				NGUITools.Destroy(child.gameObject);
			}
		}

		// IDよりtypeを逆引きする必要がある
		BannerInfo[] banners = DataManager.gameinfo.banner;
		if(banners == null){
			// A missing server list is treated as empty, so only the locally built banners appear.
			banners = new BannerInfo[0];
		}

		// These flags record which banner kinds the server list supplied, so the fallback banners
		// after the loop aren't added twice.
		bool isScheduleRaid = false;
		bool isCoverEvent = false;
		bool isSpecialQuest = false;

		// 初心者応援セール
		if(DataManager.user.player.startsale_expire > DataManager.getServerTime()){
			BannerInfo banner = new BannerInfo();
			banner.type = BannerType.Shop;
			banner.name = "shosin_sale_01";

			GameObject newBannerObject = NGUITools.AddChild(_nullEventBanner.gameObject, Resources.Load("2D/Prefab/Map/TopBanner_SimpleTex") as GameObject);
			newBannerObject.name = string.Format("{0:D3}_TopBannerItem", bannerIdx++);
			TopBannerItem item = newBannerObject.GetComponent<TopBannerItem>();
			item.Initialize(this.gameObject, _dummyBannerTex, banner);
		}

		foreach(BannerInfo info in banners) {
			TopBannerItem item = null;

			// アクティブなものしか表示しない
			if(info.type == BannerType.None)
				continue;
			// 連鎖クエ
			if(info.type == BannerType.Mission)
				continue;

			// アクティブな期間を見る
			if(info.start > 0 && DataManager.getServerTime() < info.start)
				continue;
			if(info.end > 0 && DataManager.getServerTime() > info.end)
				continue;

			// バナーと個別イベントは重複表示を防ぐ
			// 召喚の出現条件は結局複雑すぎて無理だったので総当たりで潰しました。
			if(info.type == BannerType.CompMapEvent){
				// 召喚クリア済なら個別イベントを出さない
				if(DataManager.cover.isOpen == false)
					continue;
				// The flag is set before the platform filter below. A cover banner removed by that
				// filter still stops the fallback cover banner from being added.
				isCoverEvent = true;
			}
			// 個別イベント
			// 予定(開催前はもちろん、選択可能でも)なら、
			// Barvanに出すがBoss予告(未来のいずれかまで挑戦できない)かどうか、別途MDから判定する
			if(info.type == BannerType.RaidBoss){
				// The name, start and end are written into the element of
				// DataManager.gameinfo.banner itself, so the changes stay in the shared data.
				// Start and end are set after the period check above, so they only reach the
				// banner item in this pass.
				isScheduleRaid = true;
				if(DataManager.raid.listEnable){
					// Message.xlsに依存する質感のため、手抜き
					info.name		= "banner_MajinShurai_01";					
				}
				// 出現判定修正
				// ボスが発現してから	raids_schedule.xlsのevent_start
				// ボスが未選択になってから	raids_schedule.xlsのevent_end
				info.start = DataManager.gameinfo.raid.event_start;
				info.end   = DataManager.gameinfo.raid.event_end;
			}

			// スペシャルクエの重複表示防止
			if(info.type == BannerType.SpecialQuest) {
				isSpecialQuest = true;
			}

			// プラットフォームによる区別 現在はWPだけ
			int target = (int)info.target;
			// This is the same platform test as targetFlag: 0 passes, and otherwise the bit in
			// targetFlag must be set.
			if((target != 0) && ((target & targetFlag) == 0))
				continue;

			GameObject bannerObject = NGUITools.AddChild(_nullEventBanner.gameObject, Resources.Load("2D/Prefab/Map/TopBanner_SimpleTex") as GameObject);
			bannerObject.name = string.Format("{0:D3}_TopBannerItem", bannerIdx++);
			item = bannerObject.GetComponent<TopBannerItem>();
			item.Initialize(this.gameObject, _dummyBannerTex, info);
		}
		

		// キャンペーンシナリオ
		EpisodeList[] episodeList = DataManager.episode.getCampaginEpisode();
		if(episodeList != null){
			for(int ii=0; ii<episodeList.Length; ii++){
				if(episodeList[ii].hide)
					continue;
				EpisodeInfo info = episodeList[ii].episode[0];
				int[] src = info.quest;
				if(src != null){
					for(int jj=0;jj<src.Length;jj++){
						QuestDigest quest = DataManager.quest.findDigest(src[jj]);
						if(quest != null){
							// エリアが選択可能かどうか
							daAreaInfo area = DataManager.map.getAreaInfo(quest.area_id);
							if(area == null)
								continue;
							// プレイスが選択可能かどうか
							daPlaceInfo place = area.getPlace(quest.place_id);
							if(place == null)
								continue;

							bool QuestEnabled	= DataManager.quest.isPlayable(quest.quest_id);
							bool PlaceEnabled	= place.enable;
							bool AreaCaped		= area.isCapped;

							if(QuestEnabled == true && PlaceEnabled == true && AreaCaped == false){
								GameObject bannerObject = NGUITools.AddChild(_nullEventBanner.gameObject, Resources.Load("2D/Prefab/Map/TopBanner_Common") as GameObject);
								bannerObject.name = string.Format("{0:D3}_TopBannerItem", bannerIdx++);
								TopBannerChain banner = bannerObject.GetComponent<TopBannerChain>();
								BannerInfo bannerInfo = new BannerInfo();
								bannerInfo.type = BannerType.ChainQuest;
								bannerInfo.quest_id = quest.quest_id;
								bannerInfo.area_id = quest.area_id;
								bannerInfo.place_id = quest.place_id;
								banner.Initialize(this.gameObject, bannerInfo);
							}
						}
					}
				}
			}
		}

		// サイドストーリー
		episodeList = DataManager.episode.getSideStoryEpisode();
		if(episodeList != null){
			for(int ii=0; ii<episodeList.Length; ii++){
				if(episodeList[ii].hide)
					continue;
				EpisodeInfo info = episodeList[ii].episode[0];
				int[] src = info.quest;
				if(src != null){
					for(int jj=0;jj<src.Length;jj++){
						QuestDigest quest = DataManager.quest.findDigest(src[jj]);
						if(quest != null){
							// エリアが選択可能かどうか
							daAreaInfo area = DataManager.map.getAreaInfo(quest.area_id);
							if(area == null)
								continue;
							// プレイスが選択可能かどうか
							daPlaceInfo place = area.getPlace(quest.place_id);
							if(place == null)
								continue;

							bool QuestEnabled	= DataManager.quest.isPlayable(quest.quest_id);
							bool PlaceEnabled	= place.enable;
							bool AreaCaped		= area.isCapped;

							if(QuestEnabled == true && PlaceEnabled == true && AreaCaped == false){
								GameObject bannerObject = NGUITools.AddChild(_nullEventBanner.gameObject, Resources.Load("2D/Prefab/Map/TopBanner_Common") as GameObject);
								bannerObject.name = string.Format("{0:D3}_TopBannerItem", bannerIdx++);
								TopBannerChain banner = bannerObject.GetComponent<TopBannerChain>();
								BannerInfo bannerInfo = new BannerInfo();
								bannerInfo.type = BannerType.SideStory;
								bannerInfo.quest_id = quest.quest_id;
								bannerInfo.area_id = quest.area_id;
								bannerInfo.place_id = quest.place_id;
								banner.Initialize(this.gameObject, bannerInfo);
							}
						}
					}
				}
			}
		}

		// Boss予告
		if(isScheduleRaid == false && DataManager.gameinfo.raid.isOpen == true)
		{
			BannerInfo bannerinfo = new BannerInfo();
			bannerinfo.type = BannerType.RaidBoss;
			bannerinfo.name = DataManager.raid.listEnable? "banner_MajinShurai_01":"banner_Rade_event_01";
			bannerinfo.start = DataManager.gameinfo.raid.event_start;
			bannerinfo.end   = DataManager.gameinfo.raid.event_end;

			GameObject bannerObject = NGUITools.AddChild(_nullEventBanner.gameObject, Resources.Load("2D/Prefab/Map/TopBanner_SimpleTex") as GameObject);
			bannerObject.name = string.Format("{0:D3}_TopBannerItem", bannerIdx++);
			TopBannerItem item = bannerObject.GetComponent<TopBannerItem>();
			item.Initialize(this.gameObject, _dummyBannerTex, bannerinfo);
		}

		// 開催イベント
		if(isCoverEvent == false && DataManager.gameinfo.cover.isOpen == true)
		{
			BannerInfo bannerinfo = new BannerInfo();
			bannerinfo.type = BannerType.CompMapEvent;
			bannerinfo.name = "banner_travel_event_01";
			bannerinfo.start = DataManager.gameinfo.cover.dist_start;
			bannerinfo.end = DataManager.gameinfo.cover.dist_end;

			GameObject bannerObject = NGUITools.AddChild(_nullEventBanner.gameObject, Resources.Load("2D/Prefab/Map/TopBanner_SimpleTex") as GameObject);
			bannerObject.name = string.Format("{0:D3}_TopBannerItem", bannerIdx++);
			TopBannerItem item = bannerObject.GetComponent<TopBannerItem>();
			item.Initialize(this.gameObject, _dummyBannerTex, bannerinfo);
		}

		// スペシャルクエ
		if(isSpecialQuest == false){
			// Only the first QuestType.Other entry is used, and its start and end become the
			// banner's period.
			QuestCurrent[] qcur = DataManager.quest.getAllQuest(QuestType.Other);
			if(0 < qcur.Length){
				QuestDigest quest = DataManager.quest.findDigest(qcur[0].id);
				if(quest != null){
					// 表示 スペシャルクエスト
					BannerInfo binfo = new BannerInfo();
					binfo.type = BannerType.SpecialQuest;
					binfo.quest_id = quest.quest_id;		// BannerInfo
					binfo.name = "banner_SpecialQuest_01"; 	// BannerInfo
					binfo.start = qcur[0].start;
					binfo.end = qcur[0].end;
					binfo.area_id = quest.area_id;
					binfo.place_id = quest.place_id;
					GameObject bannerObj = NGUITools.AddChild(_nullEventBanner.gameObject, Resources.Load("2D/Prefab/Map/TopBanner_SimpleTex") as GameObject);
					bannerObj.name = string.Format("{0:D3}_TopBannerItem", bannerIdx++);
					TopBannerItem bannerItem = bannerObj.GetComponent<TopBannerItem>();
					bannerItem.Initialize(this.gameObject, _dummyBannerTex, binfo);
				}
			}
		}

		// The table is laid out again after all items have been added.
		_nullEventBanner.Reposition();
	}

	/// <summary>
	/// Runs every frame in the Update state. The animation starts only when the badge goes from
	/// hidden to shown. The label scale is 20 below 100 and 15 from 100 up, so 99 gives 20 and 120
	/// gives 15.
	/// </summary>
	private void UpdatePresentNum()
	{
		// 受け取りボタン表示枚数更新
		int presentCount = DataManager.user.player.presentCnt;
		if(0 < presentCount)
		{
			if(!_presentNumIcon.activeSelf)
			{
				_presentAnim.animation.Play();
			}

			_presentIcon.isEnabled = true;
			_presentNumIcon.SetActive(true);
			_presentNum.text = presentCount.ToString();

			Vector3	scale = _presentNum.transform.localScale;
			if(presentCount < 100)
			{
				scale.x = scale.y = 20f;
			}
			else
			{
				scale.x = scale.y = 15f;
			}
			_presentNum.transform.localScale = scale;
		}
		else 
		{
			// At a count of 0 with the badge showing, the animation is stopped and rewound to its
			// first frame.
			if(_presentNumIcon.activeSelf)
			{
				_presentAnim.animation.Stop();
				_presentAnim.SampleAnimation(_presentAnim.animation.clip, 0);
			}
		}
	}

	public GameObject GetPresentIcon()
	{
		return _presentIcon.gameObject;
	}

	/// <summary>
	/// A zero or negative ID is clamped to 1. CreateMap does nothing for the world already shown.
	/// An unknown world gets a fallback name from Text.
	/// </summary>
	public void SelectWorld(int worldID)
	{
		// 初期不正対応
		if(worldID <= 0){
			worldID = 1;
		}
		_panelMap.CreateMap(worldID);

		daWorldInfo info = DataManager.map.getWorldInfo(worldID);
		if(info != null)
		{
			_homeName.text = info.name;
		}
		else
		{
			_homeName.text = Text.Get("PanelHome_v2_500");
		}

		bool bMapReady = _panelMap.IsMapReady();
		if(bMapReady == true)
		{
			_panelWorldList.Swipe(PanelWorldList.SwipeState.Out);
		}
		else
		{
			// Update finishes the transition when PanelHomeMap reports the texture ready.
			_state = HomeState.LoadWait;
		}
	}

	public void SelectArea(int areaID)
	{
		daAreaInfo area = DataManager.map.getAreaInfo(areaID);
		// An area above the player's level opens a warning instead. For example, rank 30 against
		// level 25 shows the dialog. An area that can't be found skips this check and is selected
		// anyway.
		if(area != null && area.rank > DataManager.user.player.lv)
		{
			string message = Text.Get("PanelWorldMap_720") + NGUIFontColorTag.green + area.rank + Text.Get("PanelWorldMap_721"); 
			message += Text.Get("PanelWorldMap_722");
			message += Text.Get("PanelWorldMap_723");

			// CreateCommonDialog asserts that no dialog is already open. The callback below closes
			// the dialog and clears the field so the next call can create a new one.
			CreateCommonDialog();
			_commonDialog.SetCommonDialog(delegate(bool ret){
				DebugUtils.Assert(this != null, Text.Get("EventViewer_v2_30"));
				if(this == null)
					return;
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_commonDialog.Dismiss(true);
				_commonDialog = null;
			}, PanelCommonDialog.TitleType.Texture, "com_gui_Caption_Caution", message, true, false);
			_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		}
		else
		{
			_selectedArea = areaID;
			_state = HomeState.SelectArea;
		}
	}

	// 魔都東京召喚の処理
	private void SelectEventArea()
	{
		// その他の確認事項はSelectBanner()内で行われます

		// 終了日時を過ぎたらアクセスさせない
		if(DataManager.gameinfo.cover.event_end < DataManager.getServerTime() && DataManager.gameinfo.cover.dist_end > DataManager.getServerTime()){
			SequenceManager.SetErrorWindow(delegate(bool res) {
					return;
			}, Text.Get("PanelWorldMap_724") , Text.Get("U_Panel_Common_17"), null);
			return;
		}
		int eventAreaID	= DataManager.gameinfo.cover.area_id;

		// 初めてエリアを選択する時は免疫情報を取得する(データキャッシュ)
		if(DataManager.cover.point < 0)
		{
			SequenceManager.ShowProgressIcon(true);
			// 免疫情報取得
			DataManager.accessor.updateCoverData(delegate(DP_RESULT ret) {

				// 終了日時を過ぎたらアクセスさせない
				if(DataManager.gameinfo.cover.event_end < DataManager.getServerTime() && DataManager.gameinfo.cover.dist_end > DataManager.getServerTime()){
					SequenceManager.ShowProgressIcon(false);
					SequenceManager.SetErrorWindow(delegate(bool res) {
							return;
					}, Text.Get("PanelWorldMap_724") , Text.Get("U_Panel_Common_17"), null);
					return;
				}
				// 免疫情報取得失敗
				if(ret != DP_RESULT.DP_RESULT_SUCCESS)
				{
					SequenceManager.ShowProgressIcon(false);
					SequenceManager.SetErrorWindow(delegate(bool res) {
							return;
					}, Text.Get("PanelWorldMap_725") + (int)ret + ")", Text.Get("U_Panel_Common_17"), null);
					return;
				}

				// 召喚オープニングドラマ情報取得
				DataManager.accessor.getCoverOpeninng(delegate(DP_RESULT res, daDrama dramaData) {

					// オープニングドラマ情報取得失敗
					if(res != DP_RESULT.DP_RESULT_SUCCESS){
						SequenceManager.ShowProgressIcon(false);
						SequenceManager.SetErrorWindow(delegate(bool result) {
								return;
						}, Text.Get("PanelWorldMap_725") + (int)res + ")", Text.Get("U_Panel_Common_17"), null);
						return;
					}

					SequenceManager.ShowProgressIcon(false);
					DebugUtils.Assert(this != null, Text.Get("EventViewer_v2_30"));
					if(this == null)
						return;
					SeqEvent.SetDramaInfo(dramaData,"Map");
					SeqMap._currentAreaID = eventAreaID;
					SeqMap._currentMapType = SeqMap.MapType.Area;
					_state = HomeState.CoverOpeningDrama;
				});
				_state = HomeState.CoverDramaLoading;
			});
			// Set right after the cover request is issued. The callback moves the state on to
			// CoverDramaLoading, and then to CoverOpeningDrama.
			_state = HomeState.CoverInfoUpdate;
		}
		else
		{
			// Cover data is already cached, so the event area is selected directly.
			_selectedArea = eventAreaID;
			_state = HomeState.SelectArea;
		}
	}

	private void SelectPresent() {
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		_state = HomeState.SelectPresent;
	}

	private void SelectPullTab()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		_panelWorldList.BringIn(SeqMap._currentWorldID);
	}

	void ResetBannerPosition()
	{
		_nullEventBanner.Reposition();
	}

	/// <summary>
	/// Each banner type maps to a sequence change, a state for other code to poll, or a web page.
	/// Types that no case handles only play the sound.
	/// </summary>
	private void SelectBanner(BannerInfo info)
	{
		// de2323 イベントバナーのタップ音を統一
		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		switch (info.type)
		{
			case BannerType.Gacha:
			{
				bool bDecideAreaID = false;
				// The lottery is tied to an area only when area_id is above 0, place_id is 0 or
				// more, the area is enabled and not capped, and the place is enabled. In every
				// other case the global lottery is used.
				if(info.area_id > 0 && info.place_id >= 0)
				{
					daAreaInfo area = DataManager.map.getAreaInfo(info.area_id);
					// エリアが選択可能かどうか
					if(area != null && area.enable && !area.isCapped)
					{
						// プレイスが選択可能かどうか
						daPlaceInfo place = area.getPlace(info.place_id);
						if(place != null && place.enable)
						{
							SeqLottery.SetAreaPlaceMode(info.area_id, info.place_id);
							bDecideAreaID = true;
						}
					}
				}

				if(!bDecideAreaID)
				{
					// エリアとプレイスを決定できなかった
					// グローバルな召喚にシフト
					SeqLottery.SetGlobalMode();
				}


				SequenceManager.ChangeSequence("Lottery");
				break;
			}
			case BannerType.CompMapEvent:
			{
				if(DataManager.cover.isPlayable)
				{
					SelectEventArea();
				}
				else
				{
					string url = info.url != null ? info.url : DataManager.accessor.getWebURL("web/cover");
					ShowWebDialog(Text.Get("AreaCompState_701"), url);
				}
				break;
			}
			case BannerType.RaidBoss:
			{
				// Before the raid opens, the notice text depends on isBefore. While the raid list
				// is enabled, SeqMap moves to the raid boss town with area -1. Otherwise the raid
				// web page opens.
				if(DataManager.gameinfo.raid.isOpen == false)
				{
					// 告知バナー
					CreateCommonDialog();
					_commonDialog.SetCommonDialog(delegate(bool result){
						DebugUtils.Assert(this != null, Text.Get("EventViewer_v2_30"));
						if(this == null)
							return;
						SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
						_commonDialog.Dismiss(true);
						_commonDialog = null;
					}, PanelCommonDialog.TitleType.None, string.Empty, DataManager.gameinfo.raid.isBefore ? Text.Get("PanelTown_716") : Text.Get("PanelTown_717"), true, false);
					_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
				}
				else if(DataManager.raid.listEnable == true)
				{
					// 発現中
					SeqMap._currentAreaID = -1;
					SeqMap._currentTownID = SeqMap._raidBossTownID;
					_state = HomeState.SelectBanner;
				}
				else
				{
					string url = info.url != null ? info.url : DataManager.accessor.getWebURL("web/raid");
					ShowWebDialog(Text.Get("PanelWorldMap_726"), url);
				}
				break;
			}
			case BannerType.SpecialQuest:
			case BannerType.ChainQuest:
			case BannerType.SideStory:
			{
				// Stores the target world, area and town and saves them to PlayerPrefs. For
				// example, area 12 with place 3 writes LastFrom12 = 3 and LastTo12 = -1. If the
				// place can't be found, the banner's URL is shown instead, when it has one.
				daAreaInfo area = DataManager.map.getAreaInfo(info.area_id);
				if(area != null && area.getPlace(info.place_id) != null){
					SeqMap._currentWorldID = area.worldId;
					SeqMap._currentAreaID = info.area_id;
					SeqMap._currentTownID = info.place_id;
					PlayerPrefs.SetInt("WorldId", area.worldId);
					PlayerPrefs.SetInt("LastFrom"+info.area_id.ToString(), info.place_id);
					PlayerPrefs.SetInt("LastTo"+info.area_id.ToString(), -1);
					_state = HomeState.SelectBanner;
				} else {
					if(info.url != null){
						ShowWebDialog(Text.Get("PanelWorldMap_727"), info.url);
					}
				}
			}
			break;

			case BannerType.Information: {
				// Uses the same platform filter as CreateTopBanner. Information opens in the
				// in-app web dialog, and InfoExt opens in the external browser.
				int target = (int)info.target;
				if((target == 0) || ((targetFlag & target) != 0)){
					if(info.url != null){
						ShowWebDialog("【Information】", info.url);
					}
				}
			}
			break;
			case BannerType.InfoExt: {
				int target = (int)info.target;
				if((target == 0) || ((targetFlag & target) != 0)){
					if(info.url != null){
						Application.OpenURL(info.url);
					}
				}
			}

			break;

			case BannerType.Shop:
			{
				SequenceManager.ChangeSequence("Shop");
				break;
			}
			case BannerType.Compose:
			{
				SequenceManager.ChangeSequence("Compose");
				break;
			}
			case BannerType.Present:
			{
				SequenceManager.ChangeSequence("Present");
				break;
			}
		}
	}

	private void OnTapInformation()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		string url = DataManager.accessor.getWebURL("web/info");
		ShowWebDialog(Text.Get("PanelWorldMap_728"), url);
	}

	private void ShowWebDialog(string header, string src)
	{
		// WebViewDialog表示
		GameObject go = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("2D/Prefab/Common/Panel_Web")) as GameObject;
		go.name = "Panel_Web";
		PanelWebDialog webDialog = go.GetComponent<PanelWebDialog>();

		string url = src;
		if(!src.Contains("http://") && !src.Contains("https://")){
			url = DataManager.accessor.getWebURL(src);
		}

		webDialog.SetWebViewDialog(delegate(bool sel){
			DebugUtils.Assert(this != null, Text.Get("EventViewer_v2_30"));
			if(this == null)
				return;
			webDialog.Dismiss(true);

			// NEWをOFFにする
			DataManager.session.setNewsShown();
		}, header, url);
	}

	/// <summary>
	/// The parent is found by name once and cached. A new dialog is added only when none is held.
	/// </summary>
	private void CreateCommonDialog()
	{
		DebugUtils.Assert(_commonDialog == null, Text.Get("PanelHome_v2_501"));

		if(_nullCommonDialog == null)
			_nullCommonDialog = GameObject.Find("Null_CommonDialog");

		if(_commonDialog == null)
		{
			GameObject newDialogObj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			_commonDialog = newDialogObj.GetComponent<PanelCommonDialog>();
		}
	}
}
