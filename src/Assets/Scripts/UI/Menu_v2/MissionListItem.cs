/*
 * Drives one row of a mission list: Initialize fills it in from a MissionDigest according to its
 * clear state, and the parent PanelMissionBase then moves it through a small state machine. The
 * normal add path is SetReady (NewItem), BringIn (Open), then TweenDummyEnd (SlideIn), SlideIn,
 * and TweenRootEnd (Stay). The clear path is SetClearEffect (Effect), Update calling Dismiss
 * (SlideOut), TweenRootEnd (Close), then TweenDummyEnd (EffectEnd). Throughout, _dummyObj holds
 * the row's space in the table while _itemRoot is hidden or sliding. Update also hides rows that
 * scroll past the parent's border.
 */
using UnityEngine;

/// <summary>
/// ミッションリストアイテム
/// </summary>
public class MissionListItem : MonoBehaviour {
	public enum ClearState {
		Active = 0,
		Cleared,
		Finished,
		Max
	}

	private enum ItemState {
		Open = 0,		// パネルイン中(文字のポップ)
		SlideIn,		// スライドイン中
		Stay,			// パネル表示中(待機状態)
		Effect,			// クリア時のエフェクト表示中
		EffectEnd,      // エフェクト終了後の余韻時間中 (エフェクト停止後、しばらくは描画前に再度エフェクト再生する可能性があるため)
		Close,			// スライド中(主にクリア時のスライドアウト処理)
		SlideOut,		// スライドアウト開始
		Disabled,		// 非表示(対象外の状態)
		NewItem,		// 新規追加この後表示される
		Max,
	}



	// スライドコンポーネント
	public SpringPosition _itemRoot;
	// クリア演出位置確保用
	public GameObject _nullEffect;
	// OpenTable後の再配置用
	public GameObject _dummyObj;
	// イベント受信用ボタン
	public UIButton _btnItem;
	public UIButtonOffset _btnOffset;
	public UIButtonTween _btnTween;
	// ボタン部分
	public UISprite _base;
	public UISprite _icon;
	public UISprite _rewardIcon;
	public UILabel _title;
	public UILabel _subId;
	public UILabel _success;
	public UILabel[] _detail;
	public UILabel _clearItemName;
	// 表示制御
	public GameObject _nullSubId;
	// クリア時に表示するメッセージ部分
	public GameObject _nullClearMsg;
	// 未クリア時に表示する進捗
	public GameObject _nullProgressBar;
	public Transform _progressBar;
	// ヘルプボタン配置用
	public GameObject _nullInfoIcon;
	// Goボタン
	public UIButton _btnGo;
	// 詳細ウィンドウ
	public Transform _detailWindow;


	// 対象ミッション
	MissionDigest	_missionData;
	// 丸ごと移動用
	Transform		_myTrans;
	// リストボタンアニメーション制御用
	UITweener		_tweenTarget;
	// OpenTable後のダミー配置アニメーション制御用
	TweenScale		_dummyTween;
	// クリアエフェクト
	ParticleSystem	_particle;
	// 親のミッション一覧パネル
	PanelMissionBase	_parentPanel;
	// ミッションアイテムの状態
	ItemState _state;

	/// <summary>
	/// リストのインデックス
	/// </summary>
	int _myIdx;
	int _worldId;
	int _areaId;
	int _placeId;

	// クリア状態
	ClearState _clearState;

	// エフェクト表示の残り時間
	float _effectTime;

	// サイズ固定用
	readonly float _defaultTitleFontSize = 33.0f;
	readonly float _maxProgressScale = 335.0f;

	// ベースボタン画像
	readonly string _baseNormal = "mission_buttonPlate_03";
	readonly string _baseClear = "mission_buttonPlate_04";
	// アイコン左画像
	readonly string _iconFlag = "mission_icon_flag02";
	readonly string _iconClown = "mission_icon_crown02";

	// 開閉制御用
	readonly Vector3 _inPos = new Vector3(-700, 0, 0);
	readonly Vector3 _outPos = new Vector3(750, 0, 0);

	readonly Color _lightGray = new Color(0.63f, 0.63f, 0.63f, 1.0f);
	
	// 詳細表示ウィンドウの最小サイズ
	readonly float _minDetailWindowSizeY = 80.0f;

	// 開始時にパーティクルを破棄する
	void Awake()
	{
		_particle = null;
		// what the prefab held: the two detail layouts, the detail window's tween, the slide and dummy tweens' receivers
		if( _detail.Length == 0 ) _detail = new UILabel[] { NGUITools.AddChild<UILabel>( _detailWindow.gameObject ), NGUITools.AddChild<UILabel>( _detailWindow.gameObject ) };
		// When the button tween has no target, the detail window becomes its target and gets a
		// disabled TweenScale, so Initialize's GetComponent<UITweener> on that target finds a
		// tweener.
		if( _btnTween.tweenTarget == null ) { _btnTween.tweenTarget = _detailWindow.gameObject; _detailWindow.gameObject.AddComponent<TweenScale>().enabled = false; }
		// The spring reports completion by method name, so renaming TweenRootEnd breaks the
		// slide-in and slide-out transitions.
		_itemRoot.eventReceiver = gameObject; _itemRoot.callWhenFinished = "TweenRootEnd";
		// Each finished dummy scale tween calls TweenDummyEnd, which advances Open and Close and
		// repositions the table.
		TweenScale dummy = _dummyObj.GetComponent<TweenScale>(); dummy.eventReceiver = gameObject; dummy.callWhenFinished = "TweenDummyEnd";
	}

	/// <summary>
	/// 初期状態設定
	/// </summary>
	public void Initialize(PanelMissionBase parent, int idx, MissionDigest mission, ClearState state) {
		_myTrans = transform;
		_missionData = mission;
		// 親パネル
		_parentPanel = parent;
		// 配置インデックス
		_myIdx = idx;
		// クリア状態
		_clearState = state;
		// デフォルト値
		_worldId = -1;
		_areaId = -1;
		_placeId = -1;

		// A freshly initialised row starts in Stay, so Update's scroll culling applies to it at
		// once.
		_state = ItemState.Stay;

		// A row being reinitialised may already hold a particle from SetReady; it is stopped and
		// hidden so it plays only after a later slide-in.
		if( _particle != null )
		{
			_particle.Stop();
			_particle.gameObject.SetActive( false );
		}

		// リストボタン制御用
		_tweenTarget = _btnTween.tweenTarget.GetComponent<UITweener>();
		// 初期状態　内容なし
		_tweenTarget.Play( false );

		// 全体を表示状態にする
		_itemRoot.gameObject.SetActive( true );
		// 位置移動用コンポーネントを無効に
		_itemRoot.enabled = false;
		// 親の座標をリセットし、子要素の位置確認を容易にする(要素は親と相対的な座標を保持する)
		_itemRoot.transform.localPosition = Vector3.zero;


		// ダミー
		_dummyTween = _dummyObj.GetComponent<TweenScale>();
		_dummyTween.enabled = false;
		_dummyObj.transform.localScale = Vector3.one;

		// リワード表示
		string rewardName = string.Empty;
		string rewardIconName = string.Empty;

        // With no reward, both names stay empty, so the reward sprite is disabled and no reward
        // line is added to the detail text.
        if (mission.reward != null)
        {
            // The first out value is used as a sprite name; the second is used as display text in
            // the detail and clear messages.
            ItemTreasureBox.GetIconName(mission.reward, out rewardName, out rewardIconName);
			// For chara_rf rewards, the job type name from the reinforce data is appended in
			// full-width parentheses, looked up by crp.jobtype as an index.
			if( mission.reward.type == TreasureKind.chara_rf )
			{
				charaReinParam		crp = DataManager.chara.getReinforce( mission.reward.id );
				if( crp != null ){
					rewardIconName += "（"+Text.Get( ItemTreasureBox._jobTypeName[crp.jobtype] )+"）";
				}
			}
        }
        int max_num = mission.max_num;
		int cur_num = mission.cur_num;

// ミッションクリア
		switch(_clearState)
		{
		// An active mission keeps the button, offset and detail tween enabled and builds the
		// detail window text from its quests.
		case ClearState.Active:
			{
		_btnItem.enabled = true;
		_btnOffset.enabled = true;
		_btnTween.enabled = true;
		// 標準の状態
		_base.color = Color.white;
		_base.spriteName = _baseNormal;
		_icon.spriteName = _iconFlag;
		_base.MarkAsChangedLite();

		_nullProgressBar.SetActive( true );
		_nullClearMsg.SetActive( false );

	//	クエスト名をマップ名から取得
		string	_detailMsg = string.Empty;
		bool	_play = false;
		int		_questNum = 0;
		// Quests are skipped when the digest is missing, the area id is not positive, or the area
		// or place is missing. The first listed quest gets the header text and later ones are
		// indented with full-width spaces.
		if(mission.quest_id != null && mission.quest_id.Length > 0){
			for(int i=0; i<mission.quest_id.Length; i++){
				QuestDigest questD = DataManager.quest.findDigest(mission.quest_id[i]);
				if( questD != null ){
					int	areaId = questD.area_id;	//エリアIDを取得
					if(areaId>0){
						// エリア名
						daAreaInfo areaI = DataManager.map.getAreaInfo(areaId);
						if( areaI != null){
							// 場所名
							daPlaceInfo placeI = areaI.getPlace(questD.place_id);
							if( placeI != null ){
						// クエスト（場所）を含めたマップ名
								if(_questNum==0){
									_detailMsg += Text.Get("MissionListItem_v2_532") + questD.name + "\n";	//"●クエストID\n"
								}else{
									_detailMsg += "　　　　　　　" + questD.name + "\n";
								}
								_questNum++;
						// クエストが進行可能なら、詳細Window操作時にこのクエストを表示させる
							bool capped = areaI.isCapped;
							bool opened = placeI.enable;
								// Only the first playable quest in an uncapped area with an
								// enabled place records world, area and place. Once _play is true,
								// later quests are not checked, and the ids stay -1 if none
								// qualifies.
								if((capped==false)&&(opened==true)&&(_play==false)){
									_play = DataManager.quest.isPlayable(questD.quest_id);	//クエストを発見したか
									if(_play==true){
										_worldId = areaI.worldId;
										_areaId = areaId;
										_placeId = questD.place_id;
									}
								}
							}
						}
					}
				}
			}
		}
	// 報酬の内容を一緒に表示
		if(rewardIconName.Length>0){
			// The reward line follows the quest lines; the colour tag is closed by "[-]" before
			// the quantity.
			_detailMsg = _detailMsg + Text.Get("MissionListItem_v2_533") + NGUIFontColorTag.red + rewardIconName + "[-] x "+mission.reward.val; //"●報酬："
		}

		// The Go button appears only when at least one quest was listed. Its collider and colour
		// follow whether a playable quest was found, so a listed but unplayable quest shows a
		// disabled button.
		bool showQuestInfo = (_questNum>0);
		_btnGo.gameObject.SetActive( showQuestInfo );
		if( showQuestInfo ) {
			_btnGo.gameObject.collider.enabled = _play;
			_btnGo.UpdateColor(_play, true);
			_detail[0].gameObject.SetActive(false);
			_detail[1].gameObject.SetActive(true);
			_detail[1].text = _detailMsg;
		} else {
			// 内容を変更し、レイアウトを切り替える
			_detail[1].gameObject.SetActive(false);
			_detail[0].gameObject.SetActive(true);
			_detail[0].text = _detailMsg;
		}
	// 詳細ウィンドウサイズ変更（内容に応じて）
		Vector3	wSc = _detailWindow.localScale;
		// The window grows by one detail[1] height per extra quest. For example, 3 quests with a
		// label scale y of 30 give 80 + 30 × 2 = 140, while 0 or 1 quest keeps 80.
		if(_questNum > 1) {
			// ＜対象クエスト数検索処理が変更されたら変更し、ボタンの高さが変わらないようにする＞
			float		wSy = _minDetailWindowSizeY;
			wSy += _detail[1].transform.localScale.y*(_questNum-1);
			wSc.y = wSy;
		}else{
			wSc.y = _minDetailWindowSizeY;
		}
		_detailWindow.localScale = wSc;
			}
			break;
		// A cleared but unclaimed mission keeps the button clickable for claiming, but disables
		// the detail tween so the window cannot open.
		case ClearState.Cleared:
			{
		_btnItem.enabled = true;
		_btnOffset.enabled = true;
		_btnTween.enabled = false;
		// クリア済みの状態
		_base.color = Color.white;
		_base.spriteName = _baseClear;
		_icon.spriteName = _iconClown;
		_base.MarkAsChangedLite();

		_nullProgressBar.SetActive( false );
		_nullClearMsg.SetActive( true );

		_clearItemName.text = ( mission.reward != null ) ? rewardIconName + " x "+ mission.reward.val : string.Empty ;
			}
			break;
		// Claimed missions disable all input and are tinted gray, so OnSelectItem is not reached
		// from the button.
		case ClearState.Finished:
			{
		_btnItem.enabled = false;
		_btnOffset.enabled = false;
		_btnTween.enabled = false;
		// リワード受取済みの状態
		_base.color = _lightGray;
		_base.spriteName = _baseNormal;
		_icon.spriteName = _iconClown;
		_base.MarkAsChangedLite();
		
		_nullProgressBar.SetActive( false );
		_nullClearMsg.SetActive( true );

		_clearItemName.text = Text.Get( "Mission_Cleared_Text" );
			}
			break;
		}

		_icon.MakePixelPerfect();

		_title.text = mission.title;

		if(mission.sub_id != null && mission.sub_id.Length > 0)
		{
			// サブ条件あり
			_nullSubId.SetActive( true );
			_subId.text = mission.sub_id;
		}
		else
		{
			// サブ条件なし
			_nullSubId.SetActive( false );
		}
		
		if(rewardName.Length > 0 )
		{
			_rewardIcon.enabled = true;
			_rewardIcon.spriteName = rewardName;
			_rewardIcon.MakePixelPerfect();
		}
		else
		{
			_rewardIcon.enabled = false;
		}

		// タイトル文字拡大処理
		var titleSize = _title.font.CalculatePrintedSize( mission.title, true, UIFont.SymbolStyle.None );
		// The printed size is in font units and is multiplied by 33 to get width. For example, a
		// width of 12 gives 396; against a lineWidth of 330, the x scale becomes 33 × 330 / 396 =
		// 27.5. Y is left unchanged.
		float titleWidth = _defaultTitleFontSize * titleSize.x;
		// ラインワイド制限などを取得
		int lineWidth = _title.lineWidth;
		Vector3 titleScale = _title.transform.localScale;
		if( titleWidth > lineWidth )
		{
			titleScale.x = _defaultTitleFontSize * (lineWidth / titleWidth);
		}
		else
		{
			titleScale.x = _defaultTitleFontSize;
		}

		_title.transform.localScale = titleScale;

		// クリア状態により挙動を変更する
		switch(_clearState)
		{
		case ClearState.Active:
			{
			// 達成文字設定
			_success.text = Text.Get("MissionListItem_v2_534") + cur_num + "/" + max_num;

			// 進捗率設定
			if(cur_num == 0)
			{
				// At zero progress the bar is hidden rather than drawn at zero width.
				_progressBar.gameObject.SetActive( false );
			}
			else
			{
				_progressBar.gameObject.SetActive( true );
				Vector3 progScale = _progressBar.localScale;
				// Progress is clamped at the full width of 335. For example, 3 of 10 gives 100.5.
				// This branch also catches max_num of 0 with progress above zero, so no division
				// by zero happens.
				if(cur_num >= max_num)
				{
					progScale.x = _maxProgressScale;
				}
				else
				{
					progScale.x = _maxProgressScale * ( cur_num / (float)max_num );
				}
				_progressBar.localScale = progScale;
			}
			// The info icon shows only when help text exists. Its visibility also gates OnTapInfo
			// and decides whether SelectItem shows or dismisses help.
			bool helpable = (mission.help != null && mission.help.Length > 0);
			_nullInfoIcon.SetActive( helpable );
			}
			break;
		case ClearState.Cleared:
		// 右部分
			{
			_nullInfoIcon.SetActive( false );
			}
			break;
		case ClearState.Finished:
		// 右部分
			{
			_nullInfoIcon.SetActive( false );
			}
			break;
		}

		// 移動演出用
		_dummyObj.SetActive( false );
	}

	// 状態管理
	void Update() {
		switch(_state)
		{
		case ItemState.Stay:
		{
			// Culling runs only in Stay and compares world y against a symmetric ±border from the
			// parent.
			float posY = _myTrans.position.y;
			float border = _parentPanel.GetListBorderPosY();
			// 表示状態での要素位置チェック
			if(_itemRoot.gameObject.activeSelf)
			{
				// パネルの表示範囲を超えた場合
				if(posY > border || posY < -border) {
					// 詳細表示が開いていれば閉じる
					if( _tweenTarget.direction == AnimationOrTween.Direction.Forward ) {
						// Before hiding, an open detail window is toggled closed and help is
						// dismissed, so no window stays attached to an invisible row.
						_tweenTarget.Toggle();
						_parentPanel.DismissHelp();
					}
					_itemRoot.gameObject.SetActive(false);
					// The dummy stays active while the root is hidden, so the row keeps its slot
					// in the table.
					_dummyObj.SetActive(true);
				}
			}
			else
			{
				// パネルの表示範囲を超えていない
				if(posY < border && posY > -border ) {
					// 要素を表示
					_itemRoot.gameObject.SetActive(true);
					_dummyObj.SetActive(false);
				}
			}

		}
		break;
		case ItemState.Effect:
			{
				// 余韻時間が経過するまでは、次の段階に進まないようにする
				_effectTime -= Time.deltaTime;
				// The countdown starts from the duration returned by the parent in SetClearEffect;
				// when it runs out, Dismiss starts the slide-out.
				if( _effectTime < 0 )
				{
					Dismiss();
				}
			}
			break;
		// While the dummy grows in Open, the table is repositioned every frame so the rows below
		// move with it.
		case ItemState.Open:
			// -------------- 表示開始	（文字表示終了後） -----------
			_parentPanel.RepositionTable();
			break;
		// Close also repositions every frame while the dummy shrinks.
		case ItemState.Close:
			// 移動中は常にRepositionTableを行って位置調整(操作中ボタンは移動が止まるため)
			_parentPanel.RepositionTable();
			break;
		}
	}

	/// <summary>
	/// ID返却
	/// </summary>
	public int GetMissionId()
	{
		// Returns -1 before Initialize has run.
		if(_missionData == null){
			return -1;
		}
		return _missionData.id;
	}

	/// <summary>
	/// 報酬アイテムの詳細情報の取得
	/// </summary>
	/// <returns></returns>
	public ItemDetail GetRewardItemDetail()
	{
		// Returns null before Initialize or when the mission has no reward.
		if(_missionData == null){
			return null;
		}
		return _missionData.reward;
	}

	/// <summary>
	/// 位置リセット
	/// </summary>
	public void ResetItem()
	{
		_tweenTarget.ResetForward();
	}

	/// <summary>
	/// ヘルプボタン操作無しで詳細ウィンドウを閉じる時の処理
	/// </summary>
	public void CloseDetail() 
	{
		// Only a window in the forward (open) direction is toggled, so calling this on a closed
		// row does nothing.
		if(_tweenTarget.direction == AnimationOrTween.Direction.Forward)
			_tweenTarget.Toggle();
	}

	/// <summary>
	/// 対象の情報を破棄
	/// </summary>
	public void DestroyItem()
	{
		// Deactivating first hides the row and stops its Update immediately, even if destruction
		// completes later.
		gameObject.SetActive( false );
		NGUITools.Destroy( gameObject );
	}

	public void SetClearEffect()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_MISSION_CLEAR" );

		var pos = _myTrans.position;
		// Z is zeroed before the position is passed to the parent, which places the clear effect
		// and returns its duration.
		pos.z = 0;
		float time = _parentPanel.SetClearEffect( pos );

		_state = ItemState.Effect;
		_effectTime = time;
	}

	public bool IsEffectEnd()
	{
		// True from Close onward. This includes the dummy's shrink tween, not only after it has
		// finished.
		return ( _state == ItemState.Close || _state == ItemState.EffectEnd );
	}

	public void BringIn()
	{
		_state = ItemState.Open;

		// The dummy tween set up by SetReady now plays forward; its finish moves Open to SlideIn
		// through TweenDummyEnd.
		_dummyTween.Play( true );
	}

	public void Dismiss()
	{
	    // The dummy is shown before the root springs to x = 750, so the slot stays reserved during
	    // the slide-out.
	    _state = ItemState.SlideOut;

		// ダミー表示
		_dummyObj.SetActive( true );

		// 移動アニメーション開始
		_itemRoot.target = _outPos;
		_itemRoot.enabled = true;
	}

	public void SetReady()
	{
		// The particle is created here ahead of time, because TweenRootEnd plays it after the
		// slide-in.
		CreateParticleEffect();

		_state = ItemState.NewItem;
		
		// パネル非表示
		_dummyObj.SetActive( true );
		_itemRoot.gameObject.SetActive( false );
		_dummyObj.SetActive( true );
		
		// リストに追加表示する演出
		_dummyObj.transform.localScale = Vector3.one;
		_dummyTween.enabled = true;
		// The dummy is reset to its tween's start and stays there until BringIn plays it.
		_dummyTween.ResetForward();
	}

	/// <summary>
	/// 追加用演出中か
	/// </summary>
	public bool IsNewItem()
	{
		return _state == ItemState.NewItem;
	}

	public bool IsItemOut()
	{
		return _state == ItemState.Disabled;
	}

	public bool IsItemReady()
	{
		return _state == ItemState.Stay;
	}

	public bool IsReadyToSlideIn()
	{
		return _state == ItemState.SlideIn;
	}

	public void SlideIn()
	{
		// スライドイン待ちでなければ何もしない
		if( _state != ItemState.SlideIn )
		{
			// The guard makes calls outside SlideIn harmless, so the parent can call this on every
			// row.
			return;
		}
		_dummyObj.SetActive( false );
		_itemRoot.gameObject.SetActive( true );
		// The root starts 700 to the left and springs back to its rest position at zero; on
		// arrival TweenRootEnd sets Stay.
		_itemRoot.transform.localPosition = _inPos;
		_itemRoot.target = Vector3.zero;
		_itemRoot.enabled = true;
	}

	public void ShowItem()
	{
		// The tween target is activated first, because the reset and play must act on an active
		// object.
		if( !_tweenTarget.gameObject.activeSelf )
		{
			_tweenTarget.gameObject.SetActive( true );
		}
		_tweenTarget.ResetForward();
		// アニメーション開始
		_tweenTarget.Play ( true );
		// After opening, the detail window is in the forward direction, so SelectItem reports the
		// row as opened.
		SelectItem( false );
	}
	
	// ParticleEffectはローカル座標で配置されるように中間のempty設定を作る
	void CreateParticleEffect()
	{
		// プレファブ読み込み
		if( _particle == null )
		{
			// The effect prefab is loaded only once, under _nullEffect, so the particle sits in
			// that holder's local space.
			var effect = NGUITools.AddChild( _nullEffect, Resources.Load( "2D/Prefab/Map/Effect_MissionBox_kira" ) as GameObject );
			_particle = effect.GetComponent<ParticleSystem>();
		}

		_particle.Stop();
		_particle.gameObject.SetActive( false );
	}

	private void OnSelectItem()
	{
		if( !PanelQuickInfo.onShow )
		{
			return;
		}
		// Claimed rows ignore taps. Cleared rows hand themselves to the parent to claim the
		// reward; active rows toggle their detail.
		if( _clearState == ClearState.Finished )
		{
			return;
		}
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		if( _clearState == ClearState.Cleared )
		{
			// クリア済みのものを受け取る
			_parentPanel.RecieveReward( this );
		}
		else
		{
			SelectItem( false );
		}
	}

	private void OnTapInfo()
	{
		// Taps are ignored while the info icon is hidden, so missions without help cannot open the
		// help panel.
		if( !PanelQuickInfo.onShow || !_nullInfoIcon.activeSelf )
		{
			return;
		}
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// The detail window is forced open if it is not already, so SelectItem takes its opened
		// branch and calls OnTapHelp with showInfo true.
		if( _tweenTarget.direction != AnimationOrTween.Direction.Forward )
		{
			if( !_tweenTarget.gameObject.activeSelf )
			{
				_tweenTarget.gameObject.SetActive( true );
			}
			_tweenTarget.ResetForward();
			_tweenTarget.Play (true);
		}

		SelectItem( true );
	}

	private void SelectItem( bool showInfo )
	{
		bool opened = false;

		// Here "opened" means the detail tweener is in its forward direction when the row is
		// selected. Help is re-shown only when the row has help; otherwise it is dismissed, and
		// the parent is notified either way.
		if(_tweenTarget.direction == AnimationOrTween.Direction.Forward)
		{
			opened = true;
			
			// ヘルプが閉じられていなかったら閉じ、新たに開く
			if( _nullInfoIcon.activeSelf )
			{
				_parentPanel.OnTapHelp( _missionData.help, showInfo );
			}
			else
			{
				// ヘルプは出ていなかったら、ただ閉めるだけでよし
				_parentPanel.DismissHelp();	
			}
		}
		else
		{
			_parentPanel.DismissHelp();
		}
		// アイテムが押されたことを伝える
		_parentPanel.OnSelectMission( this, opened );
	}

	private void OnClickGo()
	{
		if( !PanelQuickInfo.onShow )
		{
			return;
		}
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		// Navigation needs a positive area and a non-negative place, which Initialize sets only
		// when a playable quest was found; this keeps the -1 defaults from being sent.
		if(_parentPanel != null && _areaId > 0 && _placeId >= 0){
			// The mission id is stored in the parent's static field before the parent is asked to
			// navigate.
			PanelMissionBase._selectedQuestMission = GetMissionId();
			_parentPanel.OnClickGo(_worldId, _areaId, _placeId);
		}
	}

	private void TweenRootEnd()
	{
		if( _state == ItemState.SlideIn )
		{
			SoundManager.GetSePlayer().PlaySE( "SE_MISSION_CLEAR" );
	
			// _particle is set only by CreateParticleEffect, so this branch relies on SetReady
			// having run before the slide-in.
			_particle.gameObject.SetActive(true);
			_particle.Play();

			// ダミーパネルは非表示
			_dummyObj.SetActive( false );
			_state = ItemState.Stay;
		}
		else if( _state == ItemState.SlideOut )
		{
			_itemRoot.gameObject.SetActive( false );

			// The state becomes Close before the dummy shrinks, so Update repositions the table
			// every frame and IsEffectEnd already reports true.
			_state = ItemState.Close;

			_dummyObj.SetActive(true);
			// ダミーパネル拡大
			_dummyTween.enabled = true;
			_dummyTween.ResetForward( false );	// 最終地点に設定するために必要
			_dummyTween.Play( false );
		}
	}


	private void TweenDummyEnd()
	{
		if(_state == ItemState.Close)
		{
			_state = ItemState.EffectEnd;
		}
		else if(_state == ItemState.Open)
		{

			_state = ItemState.SlideIn;
		}

		// Every finished dummy tween triggers a reposition, including finishes in states that do
		// not change here.
		_parentPanel.RepositionTable();
	}
}
