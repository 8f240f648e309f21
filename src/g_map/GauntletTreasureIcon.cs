/*
 * Runs one treasure spot on the gauntlet map. Initialize builds this spot's gauntlet_id and reads
 * progress from DataManager.pvpInfo. From that it sets the open or closed tint, the collider and
 * info.enable. It then calls InitializeTreasureInfo, which picks a display mode and the matching
 * treasure, and SetIcon, which shows the widgets for that mode. SetIcon depends on both values
 * InitializeTreasureInfo leaves behind, so they must run in that order. Taps report the place, its
 * current state and this component to the parent through SelectTown.
 */
using UnityEngine;
using System.Collections;

public class GauntletTreasureIcon : MonoBehaviour
{
	/// <summary>
	/// Set by InitializeTreasureInfo and turned into widget visibility by SetIcon.
	/// </summary>
	private enum GauntletTreasureIconState
	{
		NONE = 0,                              // 何も表示しない
		GAUNTLET_TREASURE_BLANK,               // 「あけられていない宝箱」を表示する
		GAUNTLET_TREASURE_QUESTION_MARK,       // 「?宝箱」を表示する
		GAUNTLET_TREASURE_SHOW_ITEM,           // 「中身が表示されている宝箱」を表示する
		GAUNTLET_TREASURE_SHOW_CHEST,          // 「宝箱にふたをした図」を表示する
		
		MAX
	}

	public UIAtlas			_mapAtlas;
	public UIAtlas			_itemAtlas;
	public UIAtlas			_pvpAtlas;
	public UISprite			_itemImg;
	public UISprite			_itemBox;
	public UISprite			_itemQuestionMark;
	public UITexture		_charaImg;
	public UISprite			_itemBackground;
	
	/// <summary>
	/// The treasure whose pos equals this spot's gauntletPath, or null when none matched.
	/// </summary>
	public daPVPTreasure	_pvpTreasureInfo;

	private MapTextureManager _txtMgr;
	private GameObject		_parentObj;
	private Texture2D		_txt;
	public daPlaceInfo		_placeInfo;
	private LandmarkIcon.OpenState	_curState;
	private GauntletTreasureIconState	iconTreasureState;
	private Animation _animationItem;

	/// <summary>
	/// Grey tint applied to all five widgets when the spot is Closed or InfoOnly.
	/// </summary>
	private readonly Color _disabledColor = new Color( 0.353f, 0.353f, 0.353f, 1.0f );
	/// <summary>
	/// Built in Initialize; used for the opponent lookup and compared with finished_state in
	/// CheckCharPosition.
	/// </summary>
	public string gauntlet_id = string.Empty;
	
	void Start ()
	{
	
	}

	// Update is called once per frame
	void Update ()
	{
	
	}

	/********************/
	/* 初期化           */
	/********************/
	public void Initialize(MapTextureManager txtMgr, GameObject parent, daPlaceInfo info) {
		_parentObj = parent;
		_placeInfo = info;
		_txtMgr = txtMgr;

		_animationItem = GetComponent<Animation>();
		
		// Example: section 3 and path 1 give "3.1.2"; the substep part is always 2.
		int section = info.gauntletSection;
		int series = info.gauntletPath;
		int substep = 2;
		gauntlet_id = section.ToString() + "." + series.ToString() + "." + substep.ToString();
		
		if(DataManager.pvpInfo == null ) {
			// Returning here means InitializeTreasureInfo and SetIcon never run, so the widgets
			// keep their prefab setup.
			SetState(LandmarkIcon.OpenState.Closed);
			return;
		}
		
		daPVP.GauntletStepType finishedSubSubStep = DataManager.pvpInfo.FinishedSubSubStep;
		// With nothing finished yet, the working step is raised to 1 so that section 1 counts as
		// reached.
		bool isNotInit = (DataManager.pvpInfo.FinishedStep == 0 ) ;
		int finishedStep = DataManager.pvpInfo.FinishedStep;
		if( isNotInit ){
			finishedStep++;
		}
		if (DataManager.pvpInfo == null ){
			info.enable = false;
			SetState(LandmarkIcon.OpenState.Closed);
			return;
		}
		
		LandmarkIcon.OpenState state ;
		// Only the spot on the current section, at the current substep path, with an opponent as
		// the last finished step type, opens with its collider on. Any other reached spot is
		// greyed out and cannot be tapped.
		if( info.gauntletSection <= finishedStep ){
			if( info.gauntletSection == DataManager.pvpInfo.FinishedStep &&
				DataManager.pvpInfo.FinishedSubSubStep == daPVP.GauntletStepType.GAUNTLET_OPPONENT &&
				info.gauntletPath == DataManager.pvpInfo.currentSubStep){
				state = LandmarkIcon.OpenState.Open;
				collider.enabled = true;
			}else{
				state = LandmarkIcon.OpenState.Closed;
				collider.enabled = false;
			}
			daPVPOpponent tmpOpponent = DataManager.pvpInfo.SearchForOpponent(false, gauntlet_id);
			// The spot is enabled for an earlier section whose opponent was cleared, or for the
			// current section when a treasure was the last finished step type.
			if((info.gauntletSection < DataManager.pvpInfo.FinishedStep && tmpOpponent.cleared == true )
				|| ( info.gauntletSection == DataManager.pvpInfo.FinishedStep && finishedSubSubStep == daPVP.GauntletStepType.GAUNTLET_TREASURE )){
				info.enable = true;
			}else{
				info.enable = false;
			}
		}else{
			// Sections beyond the reached step are always disabled and closed.
			info.enable = false;
			collider.enabled = false;
			state = LandmarkIcon.OpenState.Closed;
		}

		CheckCharPosition();
		SetState(state);

		InitializeTreasureInfo();
		SetIcon();
	}

	/// <summary>
	/// Open whitens every widget and plays the animation; Closed and InfoOnly share the grey tint.
	/// The state is kept for Tap.
	/// </summary>
	public void SetState(LandmarkIcon.OpenState state)
	{
		switch(state)
		{
		case LandmarkIcon.OpenState.Open:
			_itemBox.color = Color.white;
			_itemImg.color = Color.white;
			_itemBackground.color = Color.white;
			_charaImg.color = Color.white;
			_itemQuestionMark.color = Color.white;
			if(_animationItem != null )
				_animationItem.Play();
			break;
		case LandmarkIcon.OpenState.Closed:
		case LandmarkIcon.OpenState.InfoOnly:
			_itemBox.color = _disabledColor;
			_itemImg.color = _disabledColor;
			_itemBackground.color = _disabledColor;
			_charaImg.color = _disabledColor;
			_itemQuestionMark.color = _disabledColor;
			if(_animationItem != null )
				_animationItem.Stop();
			break;
		}
		
		_curState = state;
	}

	// お宝アイコンの初期化状態の設定
	public void InitializeTreasureInfo() {
		// 討伐済みSubStepを取得します
		int finishedStep = DataManager.pvpInfo.FinishedStep;
		// Unlike Initialize, the branches below test currentSubSubStep, and finishedStep here is
		// the raw value without the +1. Requires pvpInfo to be non-null; Initialize only calls
		// this after checking it.
		daPVP.GauntletStepType finishedSubSubStep = DataManager.pvpInfo.FinishedSubSubStep;
		
		int gauntletSection = _placeInfo.gauntletSection;
		int gauntletPath = _placeInfo.gauntletPath;
		
		// リセットしておく
		_pvpTreasureInfo = null;
		iconTreasureState = GauntletTreasureIconState.NONE;
		
		// 通常の宝箱攻略済み及び「戦闘後、トレジャー」の場合
		if(gauntletSection < finishedStep || (gauntletSection == finishedStep && DataManager.pvpInfo.currentSubSubStep == daPVP.GauntletStepType.GAUNTLET_TREASURE) ) {
			iconTreasureState = GauntletTreasureIconState.GAUNTLET_TREASURE_BLANK;
			return;
		}

		// 宝箱を開ける前の場合
		if(gauntletSection == finishedStep && DataManager.pvpInfo.currentSubSubStep == daPVP.GauntletStepType.GAUNTLET_OPPONENT){
			daPVPTreasure[] pvpTreasure = DataManager.pvpInfo.curr_treasures	;	// 宝箱の情報を入れます
			if( pvpTreasure == null || pvpTreasure.Length == 0) {
				// データが無い場合は何もしない
				iconTreasureState = GauntletTreasureIconState.GAUNTLET_TREASURE_BLANK;
				return;
			}
			
			// The first treasure with a matching pos wins. If none matches, the state stays NONE
			// and SetIcon hides everything.
			foreach(daPVPTreasure item in pvpTreasure ) {
				if(item.pos == _placeInfo.gauntletPath) {
					_pvpTreasureInfo = item;
					
					// BossBonusとClothBonus
					if( pvpTreasure.Length == 2) {
						iconTreasureState = GauntletTreasureIconState.GAUNTLET_TREASURE_SHOW_ITEM;
					}
					// それ以外
					else {
						iconTreasureState = GauntletTreasureIconState.GAUNTLET_TREASURE_SHOW_ITEM;
					}
					break;
				}
			}
			return;
		}

		// 次にいる場合
		if(gauntletSection == finishedStep + 1 && DataManager.pvpInfo.currentSubSubStep == daPVP.GauntletStepType.GAUNTLET_TREASURE	|| gauntletSection == 1 && finishedStep == 0 ){
			daPVPTreasure[] pvpTreasure = DataManager.pvpInfo.curr_treasures	;	// 宝箱の情報を入れます
			if( pvpTreasure == null || pvpTreasure.Length == 0) {
				// データが無い場合は何もしない
				iconTreasureState = GauntletTreasureIconState.GAUNTLET_TREASURE_BLANK;
				return;
			}
			
			foreach(daPVPTreasure item in pvpTreasure ) {
				if(item.pos == _placeInfo.gauntletPath) {
					_pvpTreasureInfo = item;
					// BossBonusとClothBonus
					if( pvpTreasure.Length == 2) {
						iconTreasureState = GauntletTreasureIconState.GAUNTLET_TREASURE_SHOW_ITEM;
					}
					// それ以外
					else {
						iconTreasureState = GauntletTreasureIconState.GAUNTLET_TREASURE_SHOW_ITEM;
					}
					break;
				}
			}
			return;
		}
		
		// それ以外
		iconTreasureState = GauntletTreasureIconState.GAUNTLET_TREASURE_QUESTION_MARK;
	}

	// お宝アイコンの画像を設定
	public void SetIcon()
	{
		string atlasName = string.Empty;
		string spriteName = string.Empty;

		// NONEの場合
		if(iconTreasureState == GauntletTreasureIconState.NONE) {
			_itemImg.gameObject.SetActive(false);		// アイコンを使わない
			_charaImg.gameObject.SetActive(false);		// アイコンを使わない
			_itemBox.gameObject.SetActive(false);		// 宝箱を表示しない
			_itemQuestionMark.gameObject.SetActive(false);	// ?マークを表示しない
			return;
		}

		// 空の宝箱を表示する場合
		if(iconTreasureState == GauntletTreasureIconState.GAUNTLET_TREASURE_BLANK) {
			// All three outcomes below show the same open-chest sprite, whatever the opponent
			// lookup returns.
			daPVPOpponent tmpOpponent = DataManager.pvpInfo.SearchForOpponent(false, gauntlet_id);
			_itemImg.gameObject.SetActive(false);		// アイコンを使わない
			_charaImg.gameObject.SetActive(false);		// アイコンを使わない
			if( tmpOpponent != null ){
				if( tmpOpponent.cleared ) {
					_itemBox.gameObject.SetActive(true);		// 宝箱を表示する
					_itemBox.spriteName = "btl_gui_tresuer_info_01_open";		// 開いた宝箱を表示する
				}else{
					_itemBox.gameObject.SetActive(true);		// 宝箱を開けるまたは攻略する可能性のある宝箱を表示する
					_itemBox.spriteName = "btl_gui_tresuer_info_01_open";		// 開いた宝箱を表示する
				}
			}else{
				_itemBox.gameObject.SetActive(true);		// 宝箱を開けるまたは攻略する可能性のある宝箱を表示する
				_itemBox.spriteName = "btl_gui_tresuer_info_01_open";		// 開いた宝箱を表示する
			}
			_itemQuestionMark.gameObject.SetActive(false);	// ?マークを表示しない
			return;
		}
		// 隠されている宝箱を表示する場合
		else if(iconTreasureState == GauntletTreasureIconState.GAUNTLET_TREASURE_QUESTION_MARK) {
			_itemImg.gameObject.SetActive(false);		// アイコンを使わない
			_charaImg.gameObject.SetActive(false);		// アイコンを使わない
			_itemBox.gameObject.SetActive(false);		// 宝箱を表示しない
			_itemQuestionMark.gameObject.SetActive(true);	// ?マークを表示する
			return;
		}
		
		// 上記以外はお宝アイコンを表示する必要性も有り、まず内容物の有無をチェックする
		// 内容物が無い場合は何も表示しない
		if(_pvpTreasureInfo == null) {
			_itemImg.gameObject.SetActive(false);		// アイコンを使わない
			_charaImg.gameObject.SetActive(false);		// アイコンを使わない
			_itemBox.gameObject.SetActive(false);		// 宝箱を表示しない
			_itemQuestionMark.gameObject.SetActive(false);	// ?マークを表示しない
			return;
		}

		// 中身が表示されている宝箱を表示する場合
		if(iconTreasureState == GauntletTreasureIconState.GAUNTLET_TREASURE_SHOW_ITEM) {
			_itemImg.atlas = _itemAtlas;
			
			// カードとキャラの場合
			if( _pvpTreasureInfo.asset_type_id == System.Convert.ToInt32(TreasureKind.card) + 1 ||
				_pvpTreasureInfo.asset_type_id == System.Convert.ToInt32(TreasureKind.chara_rf) + 1 ||
				_pvpTreasureInfo.asset_type_id == System.Convert.ToInt32(TreasureKind.weapon_ev) + 1 ||
				_pvpTreasureInfo.asset_type_id == System.Convert.ToInt32(TreasureKind.weapon_rf) + 1 ) {
				// テクスチャを仮の画像にして入れ替えする
				if (_txt == null)
					_txt = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;
				_itemImg.gameObject.SetActive(false);		// spriteは使わない

				_charaImg.gameObject.SetActive(true);		// テクスチャを使う
				_charaImg.mainTexture = _txt;

				_itemBox.gameObject.SetActive(true);		// 宝箱を表示する
				_itemBox.spriteName = "btl_gui_tresuer_info_01_open";	// 開いた宝箱を表示する
				_itemQuestionMark.gameObject.SetActive(false);	// ?マークを表示しない
				
				// icon set
				atlasName = string.Format("cha_2d_icon_{0:D5}", _pvpTreasureInfo.asset_id);
				StartCoroutine(LoadTreasureIcon("Bundle/Card_Icon", atlasName));
				
				return;
			}
			// それ以外の場合
			else {
				// スプライトを入れ替えに使うアトラスの取得
				ItemTreasureBox.GetIconName( _pvpTreasureInfo, out atlasName, out spriteName );
				
				_itemImg.gameObject.SetActive(true);		// spriteを使う
				_itemImg.spriteName = atlasName;	// 持ってくるスプライト名を設定
				// MakePixelPerfect resets the scale to the sprite's native size, so the 0.42
				// reduction must come after it.
				_itemImg.MakePixelPerfect();
				
				Vector3 tempImgScale = _itemImg.transform.localScale;
				tempImgScale *= 0.42f;
				_itemImg.transform.localScale = tempImgScale;
				
				_charaImg.gameObject.SetActive(false);		// テクスチャは使わない
				
				_itemBox.gameObject.SetActive(true);		// 宝箱を表示する
				_itemBox.spriteName = "btl_gui_tresuer_info_01_open";	// 開いた宝箱を表示する
				_itemQuestionMark.gameObject.SetActive(false);	// ?マークを表示しない
				return;
			}
		}

		// 宝箱を開けた後を表示する場合（内容物も表示して無い宝箱の状態）
		else if(iconTreasureState == GauntletTreasureIconState.GAUNTLET_TREASURE_SHOW_CHEST) {
			_itemImg.gameObject.SetActive(false);		// アイコンを使わない
			_charaImg.gameObject.SetActive(false);		// アイコンを使わない
			_itemBox.gameObject.SetActive(true);		// 宝箱を表示する
			_itemBox.spriteName = "btl_gui_tresure_info_01";		// 閉じた宝箱を表示する
			_itemQuestionMark.gameObject.SetActive(false);	// ?マークを表示しない
			return;
		}
	}
	
	public int GetID() {
		return _placeInfo.placeId;
	}
	
	// アイテムアイコンのTweenAlpha取得
	public TweenAlpha GetItemTweenAlpha()
	{
		if(_pvpTreasureInfo == null) {
			return null;
		}
		// カードとキャラの場合
		if( _pvpTreasureInfo.asset_type_id == System.Convert.ToInt32(TreasureKind.card) ||
			_pvpTreasureInfo.asset_type_id == System.Convert.ToInt32(TreasureKind.chara_rf) ||
			_pvpTreasureInfo.asset_type_id == System.Convert.ToInt32(TreasureKind.weapon_ev) ||
			_pvpTreasureInfo.asset_type_id == System.Convert.ToInt32(TreasureKind.weapon_rf) ) {
			return _charaImg.GetComponent<TweenAlpha>();
		}
		// それ以外の場合
		else {
			return _itemImg.GetComponent<TweenAlpha>();
		}
	}
	
	public void DisableCollider() {
		collider.enabled = false;
	}
	
	/// <summary>
	/// DontRequireReceiver avoids an error when the parent has no SelectTown handler; _parentObj
	/// must already be set by Initialize.
	/// </summary>
	void Tap() 
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		object[] args = new object[]{ _placeInfo ,_curState, this };
		_parentObj.SendMessage("SelectTown" , args, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// The load request must be issued before SetTreasureIcon starts polling for the object.
	/// </summary>
	IEnumerator LoadTreasureIcon(string path, string name)
	{
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), path, name);
		yield return StartCoroutine(SetTreasureIcon(name));
	}

	/// <summary>
	/// Polls once per frame and never finishes if the texture never loads, leaving the placeholder
	/// in place.
	/// </summary>
	IEnumerator SetTreasureIcon(string objname)
	{
		Texture2D txt = null;
		while(txt == null){
			txt = AssetBundleManager.Get().GetObject(typeof(Texture2D), objname, null) as Texture2D;
			yield return null;
		}
		_charaImg.mainTexture = txt;
	}

	/// <summary>
	/// When the last finished state names this spot, its place id is saved as the sub-area's
	/// LastFrom and LastTo is set to -1. Requires pvpInfo to be non-null.
	/// </summary>
	private void CheckCharPosition(){
		if(string.Equals(DataManager.pvpInfo.finished_state , gauntlet_id ) ){
			PlayerPrefs.SetInt( "LastFrom" + SeqMap._currentSubAreaID.ToString() , _placeInfo.placeId);
			PlayerPrefs.SetInt( "LastTo" + SeqMap._currentSubAreaID.ToString() , -1);
		}
	}
	public daPlaceInfo GetPlaceInfo(){
		return _placeInfo;
	}
}
