/*
 * Shows a scenario menu panel with a scrolling grid of playable characters, filtered by placement
 * or by a chosen voice artist or illustrator list entry. Initialize builds the filter name lists
 * once. SetScenarioPage and SelectFilter call CreateCharaList, which fills _charaDataList through
 * SetCharaListData and binds the first 21 entries to pooled CharaListItem slots. Between BringIn
 * and Dismiss, OnUpdate tracks one anchor slot against the screen borders and calls
 * ReplaceTexture, which moves a whole row of slots to the opposite edge and rebinds it, so the
 * pool never grows past 21. Dismiss unloads textures through the CardResourceManager, and
 * SelectMenu passes a CardInfo to the owning PanelScenario.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelCharacter : PanelScenarioBase
{
	// リストのキャラ表示スロット格納用
	private List<CharaListItem> _listItems;

	// スクロールビューのオブジェクト
	public UIDraggablePanel _charaListPanel;
	public UIGrid _rootCharaList;

	// 所持数表示とスクロールバー
	public UILabel			_txtCardNum;
	public GameObject		_nullScrollBar;
	public Transform		_transScrollBar;

	// ドラムロール
	public	GameObject		_nullSortDrum;
	private DrumRoll		_filterSelectRoll;
	private DrumRoll		_cvFilterDrum;
	private DrumRoll		_illustFilterDrum;
	private int				_filterIdx;
	private int				_cvFilterIdx;
	private int				_illustFilterIdx;
	public UILabel			_txtSortType;
	/// <summary>
	/// Full travel length of the scroll bar track; UpdateScrollBar and CreateCharaList divide it by
	/// the row count to get one row's step.
	/// </summary>
	private readonly float	_scrollBarSize = 520.0f;
	private readonly string[] _extrafilterText = { Text.Get("PanelCharacter_1081"),
												   Text.Get("PanelCharacter_1089")};
	private enum ExtraFilterType{
		All = 0,
		Other,
		CV,
		Illust,
		Max
	}
	// テクスチャ解放用
	// 現在表示しているテクスチャを格納している一時リストへの参照
	private CardResourceManager _texManager;

	/// <summary>
	/// Filtered and sorted rows for the current filter; list slot index i shows entry i, so
	/// ReplaceTexture reads it by row times _itemCol.
	/// </summary>
	private List<CharaListData> _charaDataList;
	/// <summary>
	/// Holds one listed character: its id, the rarity used for sorting, how many of its quests have
	/// a digest, and how many it has cleared.
	/// </summary>
	private struct CharaListData {
		public int _cid;
		public int _rarity;
		public int _questNum;
		public int _clearedNum;
		public CharaListData( int cid, int rarity, int questNum, int clearedNum ) 
		{
			_cid = cid;
			_rarity = rarity;
			_questNum = questNum;
			_clearedNum = clearedNum;
		}
	}

	// いずれにもあてはまらない場合表示する画像
	private Texture2D _unkonownIcon;
	// 自キャラの場合表示するロールの無い一律の画像
	private Texture2D _dummyIcon;
	/// <summary>
	/// Count of characters that pass the current filter, owned or not; SetCharaListData returns the
	/// owned count separately.
	/// </summary>
	private int _charaNum;
	// 実質的に縦一行に表示でき、セルのマスクの関係で必ず表示できる数
	private static readonly int _itemCol = 3;
	private static readonly int _itemRow = 7;
	/// <summary>
	/// Pool size, 7 rows of 3 = 21 slots; lists longer than this recycle rows while scrolling.
	/// </summary>
	private int _itemNum;
	private readonly float _defFontSize = 40.0f;
	/// <summary>
	/// Maps a placement id to its name, plus key -1 for the All entry; filters match by name, so
	/// placement names need to be unique for the reverse lookup in SetCharaListData.
	/// </summary>
	private Dictionary<int, string> _charaPlaceList;
	/// <summary>
	/// Entries shown on the main filter drum; _filterIdx indexes this list and drum item indices
	/// line up with it.
	/// </summary>
	private List<string> _filterList;
	private List<string> _cvList;
	private List<string> _illustList;

	// 表示の更新のために画面上の下の端と上の端の座標を取っておく
	private float _borderTop;
	private float _borderBtm;

	// 画面上の端に写っているものから順に並んでいるかを識別している
	private int _topMostRow;
	private int _btmMostRow;
	// スクロールビューの大きさに合わせて計算した何行に並べるか
	private int _maxRowNum;

	// テクスチャを預け入れるためだけの、タイトルおよびそのキャラの顔画像が入っていないスロットの添え字
	private int _anchorIdx;

	private bool _isSubFilterListIn;

	// 「もうテクスチャの初期化をしたかどうか」のフラグ
	private bool _updatePanel;
	// スクロールバーを更新するか
	private bool _updateScrollBar;

	// 画面左側のキャラの絵でできているスクロールバーの計算
	private float _scrollStep;
	private float _scrollPosMax;
	private Transform _listTrans;

	// Panel_Scenario側から呼ばれる初期化関数
	public override void Initialize( PanelScenario panelScenario )
	{
		base.Initialize( panelScenario );

		_texManager = this.gameObject.GetComponent<CardResourceManager>();

		// 下部に出現するドラムロール軍
		_filterSelectRoll = null;
		_cvFilterDrum = null;
		_illustFilterDrum = null;
		_charaPlaceList = new Dictionary<int, string>();
		_filterList = new List<string>();
		_charaPlaceList.Add(-1, _extrafilterText[(int)ExtraFilterType.All]);
		daCharaPlace[] places = DataManager.map.getCharaPlaceList();
		if(places != null){
			for(int i = 0; i < places.Length; i ++){
				// Placement ids must be unique and not -1, since Dictionary.Add throws on a
				// repeated key.
				_charaPlaceList.Add(places[i].id, places[i].name);
			}
		}
		
		//_charaPlaceListをIDで昇順にソートする。
		SortedDictionary<int, string> sList
			= new SortedDictionary<int, string>(_charaPlaceList);

		//ID順に_filterListに追加
		foreach(var p in sList){
			// A placement whose name equals the Other text is skipped here so that entry appears
			// once, at the end, from the loop below.
			if(p.Value.Equals(Text.Get("PanelCharacter_1089"))){
				continue;
			}

			_filterList.Add(p.Value);
		}

		// 「その他」に関するフィルタは別に追加する。
		for(var i = (int)ExtraFilterType.Other; i < _extrafilterText.Length; i ++){
			_filterList.Add(_extrafilterText[i]);
		}

		// Index 0 is the All entry as long as every placement id sorts above -1.
		_filterIdx = (int)ExtraFilterType.All;
		_cvFilterIdx = 0;
		_illustFilterIdx = 0;

		_isSubFilterListIn 		= false;

		// The voice artist and illustrator lists are built once here, so the sub filter indices
		// stay valid until the panel is initialized again.
		CreateSubFilterList();

		_topMostRow = 0; 
		_btmMostRow = 0; 
		_maxRowNum = 0;
		_anchorIdx = -1;
		_updatePanel = false;

		_charaDataList = new List<CharaListData>();

		// プールに入れて使い回す用のインスタンスリスト
		_listItems = new List<CharaListItem>();
		_itemNum = _itemRow * _itemCol;

		// 画面の上端と下端の座標を取る
		GameObject root = GameObject.Find("UI_Root");
		if(root != null) {
			// The borders are ±100 scaled by the UI root, so they follow the same scaling as the
			// slot positions read in OnUpdate.
			_borderTop = 100f * root.transform.localScale.y;
			_borderBtm = -100f * root.transform.localScale.y;
		} else {
			// Used only when no UI_Root object exists.
			_borderTop = 0.3125f;
			_borderBtm = -0.3125f;
		}

		_listTrans = _charaListPanel.transform;

		_updateScrollBar= false;
		_nullScrollBar.SetActive(false);

		_unkonownIcon = Resources.Load( "2D/Texture/Card/main_gui_question_02" ) as Texture2D;
		_dummyIcon = Resources.Load( "2D/Texture/Common/cha_2d_icon_Blank" ) as Texture2D;

		_type = PanelScenarioBase.MenuType.SelectEpisode;
	}

	public override void SetScenarioPage()
	{
		_panelScenario.SetCategory( PanelScenario.ScenarioType.Character ); 
		_panelScenario.SetPageType( true );
		string idxString = _filterList[_filterIdx];
		string filterString = string.Empty;

		// A placement name, including All, is shown on the label as is; when nothing matches, the
		// label is left empty.
		if(_charaPlaceList.ContainsValue(idxString)){
			filterString = idxString;
		}else if(idxString.Equals(_extrafilterText[(int)ExtraFilterType.CV])){
			string cv = _cvList[_cvFilterIdx];
			_txtSortType.text = cv;
			filterString = cv;
		}else if(idxString.Equals(_extrafilterText[(int)ExtraFilterType.Illust])){
			filterString = _illustList[_illustFilterIdx];
		}

		_txtSortType.text = filterString;
		SetFilterTxtSize();

		// 編成可能なキャラが増えているかもしれないのでリスト全体の再生成
		CreateCharaList();
	}
	
	public override void BringIn()
	{
		base.BringIn();

		// Enables row recycling in OnUpdate; Dismiss clears it again before releasing textures.
		_updatePanel = true;
	}

	public override void Dismiss()
	{
		base.Dismiss();

		_updatePanel = false;
		ReleaseTexture();
	}

	protected override void OnUpdate()
	{
		if(_updatePanel == false) return;

		// 並べているキャラの数が要素数より多ければスクロールが発生する
		if(_charaNum > _itemNum) {
			// The anchor is the first slot of the middle visible row; its screen Y tells which way
			// the list has moved. Example: 30 characters give 10 rows, rows 0 to 6 are bound, and
			// when the anchor rises above _borderTop the window becomes rows 1 to 7.
			float tmp = _listItems[_anchorIdx].GetCurrentPosY();

			// 下に余りがある場合
			if(_btmMostRow < _maxRowNum - 1 && tmp > _borderTop)
			{
				_topMostRow ++;
				_btmMostRow ++;
				ReplaceTexture( 1 );
			}
			// 上に余りがある場合
			else if(_topMostRow > 0 && tmp < _borderBtm)
			{
				_topMostRow --;
				_btmMostRow --;
				ReplaceTexture( -1 );
			}
		}

		if(_updateScrollBar == true)
			UpdateScrollBar() ;
	}

//------------------------------------------------------------------------------
// フィルタを行う用の処理
//------------------------------------------------------------------------------

	private void BringFilterPanel()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		// 一段目
		if( _filterSelectRoll == null ) {
			// The drum prefab is instantiated only on the first open; later opens reuse it through
			// BringIn.
			GameObject go = NGUITools.AddChild( _nullSortDrum, Resources.Load( "2D/Prefab/Scenario/Panel_ScenarioDrum" ) as GameObject ) as GameObject;
			go.name = "Panel_ScenarioDrum";
			// the three drums, as the prefab held them
			foreach( string n in new string[] { "Null_SortListMain", "Null_SortListCV", "Null_SortListIllust" } ) {
				// Any of the three drums the prefab lacks is added from the generic drum prefab
				// and named so the FindChild calls below find it.
				if( go.transform.FindChild( n ) == null ) {
					NGUITools.AddChild( go, Resources.Load( "2D/Prefab/Common/Panel_DrumRoll" ) as GameObject ).name = n;
				}
			}

			// メインフィルタ
			Transform trMainFilter = go.transform.FindChild( "Null_SortListMain" );
			_filterSelectRoll = trMainFilter.GetComponent<DrumRoll>();

			// サブフィルタ(CV順）
			Transform trCVFilter = go.transform.FindChild( "Null_SortListCV" );
			_cvFilterDrum = trCVFilter.GetComponent<DrumRoll>();

			// サブフィルタ(絵師)
			Transform trIllustFilter = go.transform.FindChild("Null_SortListIllust");
			_illustFilterDrum = trIllustFilter.GetComponent<DrumRoll>();

			//_filterList(キャラの配置先）を流し込んで初期化する
			string filterItemPrefabPass = "2D/Prefab/Party/DrumRollItem_Short";
			// The drum is filled from _filterList, so a selected item's index is also an index
			// into _filterList, and SelectFilter on this object is named as the handler.
			_filterSelectRoll.Initialize( _filterList, 0, this.gameObject, "SelectFilter", filterItemPrefabPass);

			//使用しないフィルタを非アクティブにする。
			_cvFilterDrum.gameObject.SetActive(false);
			_illustFilterDrum.gameObject.SetActive(false);

			_filterSelectRoll.changeIndexCallback = ( roll, nowItem ) =>
			{
			};

		}
		else
		{
			// 開始地点を更新してから出す
			_filterSelectRoll.BringIn( _filterIdx );
		}

		// The collider is on only while a drum is open; DismissFilterPanel and CreateCharaList
		// turn it off.
		_nullSortDrum.collider.enabled = true;
	}

	private void SelectFilter( DrumRollItem selectedItem )
	{
		// キャラの配置先を選択した場合の処理

		string idxString = selectedItem.GetText();
		// Entries that are not a placement name or All change nothing and leave the drum open.
		if(_charaPlaceList.ContainsValue(idxString) == false) return;

		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		// CV順をセットしたドラムロールが選ばれないようにしてあるので
		// Null_SortListMain(最初のDrumRoll)にセットされている値をそのまま使って良い。
		int select = selectedItem.GetIndex();
		// The list is rebuilt only when the choice differs; picking the current entry just closes
		// the drum.
		if(_filterIdx != select){
			_txtSortType.text = _filterList[select];
			_filterIdx = select;
			CreateCharaList();
		}

		SetFilterTxtSize();
		DismissFilterPanel();
	}

	private void SelectFilterSub( DrumRollItem selectedItem )
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		// The main drum's snapped entry decides whether select indexes the voice artist list or
		// the illustrator list.
		DrumRollItem filterCategory = _filterSelectRoll.GetSnappedItem();
		string idxString = filterCategory.GetText();
		int select = selectedItem.GetIndex();

		if(idxString.Equals(_extrafilterText[(int)ExtraFilterType.CV])){
			if(idxString.Equals(_filterList[_filterIdx]) == false || _cvFilterIdx != select){
				_txtSortType.text = _cvList[select];
				_cvFilterIdx = select;
				// The main filter is moved to the sub filter's category so SetCharaListData
				// applies the sub filter on the rebuild.
				_filterIdx = filterCategory.GetIndex();
				CreateCharaList();
			}
		}else if(idxString.Equals(_filterList[_filterIdx]) == false || _illustFilterIdx != select){
			_txtSortType.text = _illustList[select];
			_illustFilterIdx = select;
			_filterIdx = filterCategory.GetIndex();
			CreateCharaList();
		}

		SetFilterTxtSize();
		DismissFilterPanel();
	}

	private void SetFilterTxtSize(){
		//フィルタリング名からラベルのサイズを得る。
		string txt = _txtSortType.text;
		Vector2 printedSize = _txtSortType.font.CalculatePrintedSize(txt, true, UIFont.SymbolStyle.None);
		// The printed size is per unit of font scale, so multiplying by 40 gives the width at the
		// default scale.
		float sizeWidth = _defFontSize * printedSize.x;
		int lineWidth = _txtSortType.lineWidth;
		Vector3 size = _txtSortType.transform.localScale;
		// Example: printed width 10 gives 400; with lineWidth 300 the scale becomes 40 × 300 / 400
		// = 30.
		if( sizeWidth > lineWidth ){
			size.x = _defFontSize * ( lineWidth / sizeWidth );
		}else{
			size.x = _defFontSize;
		}
		// Because of this cap the scale never exceeds 30, even for short text that fits at 40.
		size.x = Mathf.Min(30f, size.x);
		//ラベルが大きすぎてレイアウトが崩れてしまっていたため、縦横の比率は残す。
		size.y = size.x;
		_txtSortType.transform.localScale = size;
	}

	private void DismissFilterPanel()
	{
		// キャラの配置先フィルタ
		if( _filterSelectRoll != null ) {
			_filterSelectRoll.Dismiss( false );
		}

		// The sub drums are deactivated when created, so they are dismissed only if something has
		// shown them.
		if(_cvFilterDrum != null && _cvFilterDrum.gameObject.activeSelf){
			_cvFilterDrum.Dismiss(false);
		}

		if(_illustFilterDrum != null && _illustFilterDrum.gameObject.activeSelf){
			_illustFilterDrum.Dismiss(false);
		}

		_nullSortDrum.collider.enabled = false;
	}

	//CV順、絵師順にフィルタリングするためのリストを作る。
	private void CreateSubFilterList(){
		charaParameter[] charaAll = DataManager.chara.charainfo;
		_cvList = new List<string>(charaAll.Length);
		_illustList = new List<string>(charaAll.Length);

		for(int i = 0; i < charaAll.Length; i ++){
			// Uses the same skip rule as SetCharaListData, so every collected name belongs to at
			// least one listable character.
			if(charaAll[i].is_enemy || charaAll[i].place < 0) continue;

			string cv = charaAll[i].voice_artist;
			// Contains keeps each name once, at the cost of a linear scan per character.
			if(!_cvList.Contains(cv)){
				_cvList.Add(cv);
			}

			string illust = charaAll[i].illustrator;
			if(!_illustList.Contains(illust)){
				_illustList.Add(illust);
			}
		}

		// String.CompareTo gives a culture-sensitive order; the stored filter indices point into
		// these sorted lists.
		_cvList.Sort((x, y) => x.CompareTo(y));
		_illustList.Sort((x, y) => x.CompareTo(y));
	}

//------------------------------------------------------------------------------
// リスト表示のための関数
//------------------------------------------------------------------------------

	// 敵以外の総キャラ数を計算
	private int GetTotalCharaCardNum()
	{
		int rv = 0;
		foreach(charaParameter info in DataManager.chara.charainfo)
		{
			// Unlike the list building, characters with a negative place are counted here.
			if(info.is_enemy) continue;
			rv++;
		}
		return rv;
	}

	// 64pixelのスロットを画面上に配置する処理
	private void CreateCharaList()
	{
		// Slots already in the pool are reused; only indices at or past this count are
		// instantiated.
		int idx = _listItems.Count;
		GameObject go = null;
		CharaListItem tmp = null;

		// 持っているキャラ数, フィルタリングされたキャラ数
		int num = this.SetCharaListData( );
		for( int i = 0; i < _itemNum; i ++ )
		{
			// Fewer characters than slots means only _charaNum slots are bound.
			if( i >= _charaNum ) break;

			if( i >= idx )
			{
				go = NGUITools.AddChild( _rootCharaList.gameObject, Resources.Load( "2D/Prefab/Scenario/CharaListItem" ) as GameObject ) as GameObject;
				tmp = go.GetComponent<CharaListItem>();
				tmp.Initialize( this, _texManager );
				_listItems.Add( tmp );
			}
			else
			{
				tmp = _listItems[i];
				tmp.EnableItem( true );
			}

			tmp.name = string.Format( "CharaListItem_{0:D3}", i );
			tmp.SetCharaInfo( _charaDataList[i]._cid, _charaDataList[i]._questNum, _charaDataList[i]._clearedNum );
		}

		// Removes slots beyond the character count; with 21 or more characters the whole pool is
		// kept.
		for( int i = _listItems.Count - 1; i >= _charaNum; i -- )
		{
			_listItems[i].gameObject.SetActive( false );
			NGUITools.Destroy( _listItems[i].gameObject );
			_listItems.RemoveAt( i );
		}
		// Lays the slots out on the grid again, undoing any positions ReplaceTexture set while
		// scrolling.
		_rootCharaList.Reposition();

		_charaListPanel.DisableSpring();
		_charaListPanel.ResetPosition();

		_topMostRow = 0;
		// 縦方向に表示する数. 端のボケた表示者も含めた本来画面に映る数を引いて一番下で描画できる要素数
		_btmMostRow = _itemRow - 1;
		// Example: 22 characters give ceil(22 / 3) = 8 rows.
		_maxRowNum =  Mathf.CeilToInt((float)_charaNum / (float)_itemCol);
		//枠の中で真ン中
		_anchorIdx = _itemCol * ((_itemRow - 1) / 2);

		_nullSortDrum.collider.enabled = false;

		// Shows owned count over listed count.
		_txtCardNum.text = num + "/" + _charaNum;
		//実質的に描画できる行数より本来の行数の方が多ければ
		if(_maxRowNum > 3) {
			_updateScrollBar = true;
			// Example: 10 rows give a step of 520 / 10 = 52, a thumb height of 52 × 3.2 = 166.4,
			// and a maximum scroll of 6.8 cell heights.
			_scrollStep = _scrollBarSize / (float)_maxRowNum;
			Vector3 scale = _transScrollBar.localScale;
			scale.y = _scrollStep * 3.2f;
			_transScrollBar.localScale = scale;
			_scrollPosMax = ((float)_rootCharaList.cellHeight * (float)_maxRowNum) - ((float)_rootCharaList.cellHeight * 3.2f);
		}
		else
			_updateScrollBar = false;

		_nullScrollBar.SetActive( _updateScrollBar );
	}

	private int SetCharaListData()
	{
		_charaDataList.Clear();
		int ownedNum = 0;
		_charaNum = 0;

		// キャラ所持数
		charaParameter[] charaIns = DataManager.chara.charainfo;
		int selectCID = 0;
		int questNum = 0;
		int clearedNum = 0;
		int[] clearedQuests;
		string filter = _filterList[_filterIdx];
		int placeIndex = -1;
		// The All entry maps to key -1, so placeIndex stays -1 when no placement restriction
		// applies.
		foreach(var place in _charaPlaceList) {
			if(place.Value.Equals(filter)){
				placeIndex = place.Key;
			}
		}

		for( int i = 0; i < charaIns.Length; i ++ )
		{
			// 敵キャラは弾く
			if(charaIns[i].is_enemy || charaIns[i].place < 0) continue;

			if(!_charaPlaceList.ContainsValue(filter)){
				if(filter.Equals(_extrafilterText[(int)ExtraFilterType.CV])
				   && _cvList[_cvFilterIdx] != charaIns[i].voice_artist)
				{
					continue;
				}
				
				if(filter.Equals(_extrafilterText[(int)ExtraFilterType.Illust])
				   && _illustList[_illustFilterIdx] != charaIns[i].illustrator)
				{
					continue;
				}

			}else if(placeIndex >= 0 && charaIns[i].place != placeIndex){
				continue;
			}

			selectCID = charaIns[i].cid;
			questNum = 0;
			clearedNum = 0;

			// 絶対にここでプレイヤーが持ってるカードだけを弾く
			if( DataManager.user.player.IsOwnedCard( selectCID ) )
			{
				// シナリオの総数はローカルにある情報から取得
				EpisodeInfo[] episodes = DataManager.episode.getCharaEpisode(selectCID);
				if (episodes != null) {
					foreach( var episode in episodes ){
						clearedQuests = episode.quest;
						if(clearedQuests == null) continue;
						for( int j = 0; j < clearedQuests.Length; j++ ) {
							// Only quests that have a digest are counted toward the total.
							QuestDigest digest = DataManager.quest.findDigest(clearedQuests[j]);
							if(digest != null) {
								questNum ++;
							}
						}
					}
				}
				CardProgress cardProgress = DataManager.user.player.GetCardProgress( selectCID );
				if( cardProgress != null && cardProgress.quest != null){
					// The cleared count is the length of the progress quest array, not checked
					// against the episode quests above.
					clearedNum = cardProgress.quest.Length;
				}
				ownedNum ++;
			}
			_charaDataList.Add(
				new CharaListData( selectCID,
								charaIns[i].rarity,
								questNum, 
								clearedNum));
			_charaNum ++ ;
		}
		// Sorting happens after filtering, so row positions refer to the filtered order.
		_charaDataList.Sort( CompareRarityAscending );

		return ownedNum;
	}

	// レアリティの昇順、同じならキャラIDの昇順
	private static int CompareRarityAscending( CharaListData a, CharaListData b )
	{
		// Example: two rarity-2 entries with ids 5 and 9 give -4, so id 5 comes first.
		if( a._rarity == b._rarity )
			return a._cid - b._cid;
		return a._rarity - b._rarity;
	}

	private void ReplaceTexture( int direction )
	{
		_texManager.UnloadResouces( 50, false );

		// 最終行の初めの添え字
		int resetBegin = 0;
		// ListItem自体の何番目にキャラの情報を入れるか
		int trueIdx = 0;

		// 絵を描く場所が active の座標から見て上に１行ずれる場合
		int overIdx = _itemCol * ((_itemRow - 1) / 2);
		CharaListItem item = null;
		// Scrolling down: the top slot row, overIdx slots before the anchor, moves one cell below
		// the bottom row. Example: anchor 9 moves slots 0 to 2 under slots 18 to 20, binds
		// characters 21 to 23 since _btmMostRow is already 7, and the anchor becomes 12.
		if(direction > 0) {
			resetBegin = (_itemNum + (_anchorIdx - overIdx)) % _itemNum;

			trueIdx = ( _btmMostRow ) * _itemCol;

			//移動先　今 - 2行分で取ってくる座標はしたから4行目
			int underItemPosIdx = (_anchorIdx + overIdx) % _itemNum;
			float warpPos = _listItems[underItemPosIdx].GetLocalPositionY();
			warpPos -= _rootCharaList.cellHeight;

			for(int i = 0; i < _itemCol; ++i) {
				item = _listItems[resetBegin + i];

				item.SetLocalPositionY( warpPos );
			}

			_anchorIdx = (_anchorIdx + _itemCol) % _itemNum;
		}
		else
		{
			// Scrolling up: the bottom slot row, overIdx slots after the anchor, moves one cell
			// above the top row. Example: anchor 12 moves slots 0 to 2 back above slots 3 to 5 and
			// rebinds characters 0 to 2.
			resetBegin = (_anchorIdx + overIdx) % _itemNum;

			trueIdx = ( _topMostRow ) * _itemCol;

			// 移動先
			int topItemPosIdx = (_itemNum + (_anchorIdx - overIdx)) % _itemNum;
			float warpPos = _listItems[topItemPosIdx].GetLocalPositionY();

			warpPos += _rootCharaList.cellHeight;

			for(int i = 0; i < _itemCol; ++i) {
				item = _listItems[resetBegin + i];

				item.SetLocalPositionY( warpPos );
			}

			_anchorIdx = (_itemNum + (_anchorIdx - _itemCol)) % _itemNum;
		}

		// 各行の実情報を入れる処理
		for(int i = 0; i < _itemCol; ++i) {
			item = _listItems[resetBegin + i];

			// Slots past the last character, as in a partly filled final row, are disabled instead
			// of bound.
			if(trueIdx + i < _charaNum) {
				item.EnableItem( true );

				item.gameObject.name = string.Format( "CharaListItem_{0:D3}", trueIdx + i );
				item.SetCharaInfo(_charaDataList[trueIdx + i]._cid, _charaDataList[trueIdx + i]._questNum, _charaDataList[trueIdx + i]._clearedNum);
			}
			else {
				item.EnableItem( false );
			}
		}
	}

	private void UpdateScrollBar()
	{
		float tmp = _listTrans.localPosition.y;
		Vector3 pos = _transScrollBar.localPosition;
		Vector3 scale = _transScrollBar.localScale;
		// Near the top the thumb stays at 0 and shrinks as the list is pulled past it. Example:
		// step 52 and tmp -104 give (1 - 0.2) × 166.4 ≈ 133.1, never below 20.
		if(tmp <= 10.0f){
			pos.y = 0.0f;
			float plus = 1.0f + (tmp/_scrollBarSize);
			plus *= _scrollStep * 3.2f;
			if(plus < 20.0f){
				plus = 20.0f;
			}
			scale.y = plus;
			_transScrollBar.localScale = scale;
		} else if( tmp >= _scrollPosMax ){
			float temp = 1.0f - ( Mathf.Abs(tmp - _scrollPosMax) / _scrollBarSize);
			temp *= _scrollStep * 3.2f;
			if(temp < 20.0f){
				temp = 20.0f;
			}
			scale.y = temp;
			_transScrollBar.localScale = scale;
			pos.y = -_scrollBarSize + scale.y;
		} else {
			// In between the thumb moves down one step per cell height scrolled. Example: two cell
			// heights with step 52 put it at -104.
			pos.y = -tmp/_rootCharaList.cellHeight * _scrollStep;
			float temp = _scrollStep * 3.2f;
			if(temp < 20.0f){
				temp = 20.0f;
			}
			scale.y = temp;
			_transScrollBar.localScale = scale;

		}
		_transScrollBar.localPosition = pos;
	}

	// テクスチャを完全に解放
	private void ReleaseTexture()
	{
		_texManager.UnloadResouces( 0, true );
	}

	// キャラアイコンの取得用関数
	public Texture2D GetUnknownIcon()
	{
		return _unkonownIcon;
	}
	
	public Texture2D GetDummyIcon()
	{
		return _dummyIcon;
	}

	/*
		スロットにタッチしたさいに呼ばれる処理
	 */
	public override void SelectMenu( GameObject menuItem )
	{
		CharaListItem item = menuItem.GetComponent<CharaListItem>();
		int cid = item.GetCharaID(); //取得
		
		// キャラパラメータを取得
		charaParameter param = DataManager.chara.get( cid );
		// The CardInfo below is built even if this assertion fails.
		DebugUtils.Assert( param != null, "Unable to get Character cid:" + cid );
		
		// カードインフォのインスタンスを取得
		CardInfo info = new CardInfo( cid, CardType.Chara );
		
		// スキルが上書きされている場合はそのIDを検索して入れる
		CardProgress cardProgress = DataManager.user.player.GetCardProgress( cid );
		if( cardProgress != null ) {
			// A skill override saved in the player's card progress replaces the default skill.
			info.skillid = cardProgress.skillid;
		}
		
		// 画面切り替えの前に指定したデータを入れる
		_panelScenario.SetCharaInfo( info );
	}

	/*
		戻るボタンを押した時に呼ばれる処理
	 */
	public override bool Back()
	{
		// ここで使えるのはドラムパネルだけ
		this.DismissFilterPanel();
		_nullScrollBar.SetActive( false );
		// Closes any open drum and hides the scroll bar, then reports that Back was handled.
		return true;
	}
}
