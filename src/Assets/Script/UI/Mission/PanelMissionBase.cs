/*
 * A base panel for a scrolling list of mission items that also runs the flow for claiming a
 * mission reward. RecieveReward blocks touch and sends an asynchronous request through GetReward.
 * Update then moves _state through several steps: wait for the item's clear effect, show a reward
 * effect or an error dialog, rebuild the list through the virtual CreateMissionList, then scroll
 * to and slide in any new items. Touch is released only when the flow returns to Update. Alongside
 * this, Update plays a per-frame scroll that FocusOnItem starts through _moveItem, _moveTotal and
 * _moveDelta. Subclasses supply the list contents and the last-item check.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelMissionBase : MonoBehaviour {

	public Transform		_rootTrans;					// rootのトランスフォーム.
	public PanelQuickInfo	_parentPanel;				// 親に該当するパネル.

	public GameObject		_nullCommonDialog;			// common_dialog生成用.
	public GameObject		_nullEffect;				// エフェクト生成用.
	public GameObject		_nullPanel;					// パネル生成用.

	public UIDraggablePanel	_dragPanel;						// リストスクローラ.
	public UITable			_uiTable;						// UITable.
	public GameObject		_nullClearEffect;				// クリア報酬獲得アニメーション生成用.
	public PanelMissionHelp	_panelHelp;						// ヘルプパネル.

	protected PanelCommonDialog	_commonDialog;					// コモンダイアログ(クラッシュ防止用).
	protected PanelGetItem		_itemGetEffect;					// エフェクト(クラッシュ防止用).

	protected List<MissionListItem>	_missionItem;				// 内部で生成するリスト君.

	/// <summary>
	/// BringIn moves the panel to this local position, and Dismiss moves it back to Vector3.zero.
	/// </summary>
	private readonly Vector3 _activePos = new Vector3( 0.0f, 0.0f, -1.0f );
	
	private Transform		_myTrans;							// 自身のトランスフォーム.
	/// <summary>
	/// Update only advances states that have a case in its switch. GetReward and InfoDialog are
	/// left only from the request callback and the dialog callback.
	/// </summary>
	private PanelState		_state;								// 状態制御

	/// <summary>
	/// While true, Update scrolls the list by _moveDelta each frame until _moveTotal is used up.
	/// _scrollVal is 1 when the focused item is the last table child, which makes WaitSlide pin the
	/// scrollbar.
	/// </summary>
	private bool			_moveItem;							// アイテム画面に持ってくる動作.
	private float			_moveDelta;
	private float			_moveTotal;
	private float			_scrollVal;

	protected MissionListItem	_lastSelected;					// リストで一番最後に選んだ君へのリファレンス.
	/// <summary>
	/// A value of -1 means no mission has been claimed since Awake or Initialize.
	/// </summary>
	protected int				_clearedMissionId;				// クリアした君のID.

	/// <summary>
	/// Holds indices into _missionItem of items that report IsNewItem. FocusOnNewItem fills it
	/// after each rebuild, and WaitFocus, WaitSlide and SlideIn walk it.
	/// </summary>
	private List<int>		_newItemIdx;						// 該当Indexの新規君検出用.
	/// <summary>
	/// Stored by the GetReward callback and read by GetRewardResult once the clear effect has
	/// ended.
	/// </summary>
	private DP_RESULT		_getRewardResult;					// データ処理の結果.

	private PanelTown		_panelTown;							// 町パネルに戻る用.

	/// <summary>
	/// This is static, so every panel instance shares it. Initialize resets it to -1.
	/// </summary>
	public static int		_selectedQuestMission = -1;			// 対象ミッションが選択されていたらセットする.

	//--------------------
	//
	// --- 以下、MonoBehaviour ---
	//
	//--------------------
	protected void Awake()
	{
		_commonDialog = null;
		_itemGetEffect = null;
		
		_myTrans				= this.transform;
		// The panel stays hidden until BringIn.
		_nullPanel.SetActive( false );
		
		_missionItem			= null;
		_moveItem				= false;
		_moveDelta				= 0.0f;
		_moveTotal				= 0.0f;
		_lastSelected			= null;
		_clearedMissionId		= -1;
		// Created once here. _missionItem is instead created lazily in Initialize so that it
		// survives repeated BringIn calls.
		_newItemIdx				= new List<int>();
		_getRewardResult		= DP_RESULT.OK;
		_panelTown				= null;
		_state					= PanelState.Update;
	}

	// Update is called once per frame
	protected void Update()
	{
		//アイテム持ってくるやつ.
		if( _moveItem )
		{
			// Each frame moves at most _moveDelta, clamped to what remains. Example: with
			// _moveTotal 50 and _moveDelta 20, the moves are 20 and 20, then 10, after which
			// _moveTotal reaches -10 and dragging is re-enabled.
			if( _moveTotal > 0.0f)
			{
				float delta = _moveDelta;
				if( _moveTotal < delta)
				{
					delta = _moveTotal;
				}
				_dragPanel.MoveRelative(new Vector3( 0.0f, delta, 0.0f) );
				_moveTotal -= _moveDelta;
				if( _moveTotal <= 0.0f )
				{
					_dragPanel.enabled = true;

					_moveTotal = 0.0f;
					_moveItem = false;
				}
			}
			else if( !_dragPanel.enabled )
			{
				if( _state != PanelState.WaitFocus )
				{
					_dragPanel.enabled = true;
				}
				_moveItem = false;
			}
		}

		switch( _state )
		{
		// Processes the stored server result only after the selected item's clear effect has
		// finished playing.
		case PanelState.ClearEffect:
			if( _lastSelected.IsEffectEnd() )
			{
				GetRewardResult( _lastSelected.GetMissionId(), _lastSelected.GetRewardItemDetail() );
			}
			break;
			
		// After the reward effect ends, it is destroyed, the parent refreshes, and the list is
		// rebuilt before new items are located.
		case PanelState.GetEffect:
			if( _itemGetEffect.IsEffectEnd() )
			{
				//クリアした新規君をリスト上に持ってくる.
				
				// エフェクトを消去.
				_itemGetEffect.DestroyEffect();
				_itemGetEffect = null;
				
				//アイテム更新.
				_parentPanel.UpdateMission();
				
				CreateMissionList();
				
				_state = PanelState.ResetList;
			}
			break;
			
		// Recollects new items and may start a scroll toward the one with the lowest id. With no
		// new items, the table is repositioned and touch is released at once.
		case PanelState.ResetList:
			_newItemIdx.Clear();
			
			//リストの位置を調整.
			FocusOnNewItem();
			
			if( _newItemIdx.Count > 0 )
			{
				_state = PanelState.WaitFocus;
			}
			else
			{
				RepositionTable();
				_parentPanel.SetTouchBlock( false );
				
				_state = PanelState.Update;
			}
			break;
			
		// Waits for the focus scroll to finish, then calls BringIn on every new item.
		case PanelState.WaitFocus:
			if( !_moveItem )
			{
				int idx = 0;
				for( int i = 0; i < _newItemIdx.Count; i++ )
				{
					idx = _newItemIdx[i];
					_missionItem[idx].BringIn();
				}
				_state = PanelState.WaitSlide;
			}
			break;
			
		case PanelState.WaitSlide:
			// ret stays true only if every new item is ready to slide in. With no new items it is
			// true at once.
			bool ret = true;
			int id = 0;
			for( int i = 0; i < _newItemIdx.Count; i++ )
			{
				id = _newItemIdx[i];
				if( !_missionItem[id].IsReadyToSlideIn() )
				{
					ret = false;
					break;
				}
			}

			//最後のやつで、スクロールの下限をカバーしてないやつはトップにもっていく.
			if( _scrollVal > 0.0f )
			{
				_dragPanel.verticalScrollBar.scrollValue = 1.0f;
			}
			
			if( ret )
			{
				_state = PanelState.SlideIn;
			}
			break;
			
		case PanelState.SlideIn:
			int itemId = 0;
			for( int i = 0; i < _newItemIdx.Count; i++ )
			{
				itemId = _newItemIdx[i];
				_missionItem[itemId].SlideIn();
			}
			_state = PanelState.ListChangeEffect;
			break;
			
		// IsListReady checks every item in the list, not only the new ones, before dragging and
		// touch are restored.
		case PanelState.ListChangeEffect:
			if( IsListReady() )
			{
				RepositionTable();
				_parentPanel.SetTouchBlock( false );
				
				_dragPanel.enabled = true;
				
				_state = PanelState.Update;
			}
			break;
		}

		// Subclass hook that runs every frame after the state machine.
		OnUpdate();
    }

	/// <summary>
	/// 画面表示.
	/// </summary>
	public void BringIn()
	{
		// Initialize is virtual, and subclasses use it to build the list each time the panel is
		// shown.
		_myTrans.localPosition = _activePos;
		_nullPanel.SetActive( true );

		Initialize();
	}
	
	/// <summary>
	/// パネルをしまう.
	/// </summary>
	public void Dismiss()
	{
		// リストを戻す.
		ResetList();

		_myTrans.localPosition = Vector3.zero;
		_nullPanel.SetActive( false );
	}

	/// <summary>
	/// リストの状態を戻す.
	/// </summary>
	public void ResetList()
	{
		// リストを戻す.
		if( _lastSelected != null )
		{
			_lastSelected.CloseDetail();
		}

		if( _panelHelp.IsHelpIn() )
		{
			_panelHelp.Dismiss();
		}

		_dragPanel.ResetPosition();
	}
	
	/// <summary>
	/// テーブル上で選択された時.
	/// </summary>
	public void OnSelectMission( MissionListItem item, bool focus ) {
		
		// スプリング無効(念のためスクロールを止める).
		DisableScrollSpring();
		
		// 最後に選択した君だと閉じません.
		if( _lastSelected != null && _lastSelected != item )
		{
			_lastSelected.CloseDetail();
		}

		if( focus )
		{
			FocusOnItem( item );
		}

		_lastSelected = item;
    }
	
	/// <summary>
	/// 報酬を受け取る.
	/// </summary>
	public void RecieveReward( MissionListItem item )
	{
		// タッチブロック.
		_parentPanel.SetTouchBlock( true );
		
		// スプリング無効.
		DisableScrollSpring();
		
		// ヘルプ閉じる.
		if( _lastSelected != null )
		{
			_lastSelected.CloseDetail();
		}
		
		if( _panelHelp.IsHelpIn() )
		{
			_panelHelp.Dismiss();
		}
		
		//報酬はミッションからだけタッチ受信できるので他は考えない.
		
		// クリアした君を格納.
		_clearedMissionId = item.GetMissionId();
		_lastSelected = item;
		
		// ちかちかエフェクト.
		item.SetClearEffect();
		
		// 報酬データ受信.
		GetReward( _lastSelected.GetMissionId() );
    }

	/// <summary>
	/// 報酬データの要求.
	/// </summary>
	/// <param name="missionId">Mission identifier.</param>
	private void GetReward( int missionId )
	{
		// No Update case handles GetReward, so the state machine idles here until the callback
		// fires.
		_state = PanelState.GetReward;
		
		// アイコンの挿入.
		SequenceManager.ShowProgressIcon(true);
		
		DataManager.accessor.setMissionRecord(
			( ret ) => {
				
				// The progress icon is hidden before the guard, so it disappears even if this
				// panel was destroyed meanwhile.
				SequenceManager.ShowProgressIcon(false);
				
				// ガード.

				DebugUtils.Assert( this != null, Text.Get("EventViewer_v2_30"));
				// Unity's overloaded equality makes a destroyed component compare equal to null,
				// so a late callback does nothing.
				if( this == null )
				{
					return;
				}

				_getRewardResult = ret;
				_state = PanelState.ClearEffect;
			}
		, missionId );
	}

	/// <summary>
	/// 報酬データの結果が帰ってきた.
	/// </summary>
	/// <param name="missionId">Mission identifier.</param>
	private void GetRewardResult( int missionId, ItemDetail rewardItem )
	{
		// On success, only a digest found with type 0 increments the clear count, and the reward
		// effect follows in either case.
		if( _getRewardResult == DP_RESULT.OK )
		{
			// ミッションID.
			int missionID = DataManager.user.player.mission;

			// リストから見つける.
			MissionDigest md = DataManager.missionlist.FindDigest( missionId );
			if( md != null && md.type == 0 )
			{
				DataManager.user.player.IncrementMissionClearCnt();
			}

			// 報酬ゲットダイアログ.
			ShowRewardGetDialog( rewardItem );
		}
		else
		{
			// A default error text, replaced for two specific results. Those two also update the
			// local mission list, so the rebuilt list reflects the server.
			string dialogTxt = Text.Get("PanelMissionBase_v2_536");
			if( _getRewardResult == DP_RESULT.ERR_MISSION_ALREADY_COMPLETED ) // 報酬受取済み.
			{
				dialogTxt = Text.Get("PanelMissionBase_v2_537");
				DataManager.missionlist.ChangeStatus( missionId, MissionStatus.GotReward );
			}
			else if( _getRewardResult == DP_RESULT.ERR_MISSION_ALREADY_ENDED ) // ミッション終了済み.
			{
				dialogTxt = Text.Get("PanelMissionBase_v2_538");
				DataManager.missionlist.RemoveMission( missionId );
			}
			
			ShowErrorDialog( dialogTxt );
		}
	}

	/// <summary>
	/// エラーダイアログの表示.
	/// </summary>
	private void ShowErrorDialog( string txt )
	{
		// No Update case handles InfoDialog. The dialog callback moves the flow to ResetList.
		_state = PanelState.InfoDialog;
		
		//共通ダイアログ表示.
		CreateCommonDialog();
		// Closing the dialog follows the same ending as the GetEffect path: refresh the parent,
		// rebuild the list, then locate new items.
		_commonDialog.SetCommonDialog(
			( ret ) => {

				// ガード.
				DebugUtils.Assert( this != null, Text.Get("EventViewer_v2_30"));
				if( this == null )
				{
					return;
				}

				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				_commonDialog.Dismiss( true );
				// Cleared so that CreateCommonDialog instantiates a fresh dialog next time.
				_commonDialog = null;
				
				_parentPanel.UpdateMission();
				
				CreateMissionList();
				
				_state = PanelState.ResetList;
			}
		,PanelCommonDialog.TitleType.None
		,string.Empty
		,txt
		,true
		,false
		);
	}

	/// <summary>
	/// 報酬獲得アイコンエフェクト表示.
	/// </summary>
	private void ShowRewardGetDialog( ItemDetail item )
	{
		// The state is set first, and Update polls IsEffectEnd on the effect created below.
		_state = PanelState.GetEffect;
		
		//報酬獲得エフェクト表示.
		CreateItemGetEffect();
		_itemGetEffect.InitEffect( item, Text.Get("PanelMissionBase_v2_539") );
		_itemGetEffect.SetEffect();
	}

	/// <summary>
	/// アイテムリストのリポジョン.
	/// </summary>
	public void RepositionTable()
	{
		RepositionTable( true );
	}

	/// <summary>
	/// アイテムリストのリポジョンスイッチ.
	/// </summary>
	public void RepositionTable( bool reposition )
	{
		_uiTable.repositionNow = reposition;
	}

	/// <summary>
	/// タッチ操作フィールドのDisableスプリング.
	/// </summary>
	public void DisableScrollSpring()
	{
		_dragPanel.DisableSpring();
	}

	/// <summary>
	/// 該当位置にクリア記念エフェクトを挿入.
	/// </summary>
	/// <returns>The clear effect.</returns>
	/// <param name="pos">Position.</param>
	public float SetClearEffect( Vector3 pos )
	{
		// リソースの読み込み.
		GameObject pefClear = Resources.Load( "2D/Prefab/Map/Effect_MissionClear" ) as GameObject;

		// The effect is placed at the given world position, then its local z is zeroed. It is
		// destroyed after its clip length, or after 1 second if it has no animation clip, and that
		// same time is returned so the caller can wait.
		GameObject effObj = NGUITools.AddChild( _nullClearEffect, pefClear );

		// ポジション変更.
		effObj.transform.position = pos;

		// Z軸を前に持ってくる.
		Vector3 localPos = effObj.transform.localPosition;
		localPos.z = 0.0f;
		effObj.transform.localPosition = localPos;

		// アニメーション再生時間の取得.
		float animTime = 1.0f;
		if( effObj.animation != null && effObj.animation.clip != null )
		{
			animTime = effObj.animation.clip.length;
		}

		// 該当時間で消去.
		Destroy( effObj, animTime );
		
		return animTime;
	}
	
	/// <summary>
	/// リストのスクロール条件の境界座標Y値.
	/// </summary>
	/// <returns>The list border position y.</returns>
	public float GetListBorderPosY()
	{
		// Localスケーリング倍.
		return 400.0f * _rootTrans.localScale.y;
	}
	
	/// <summary>
	/// 該当の世界に持ってく.
	/// </summary>
	public void OnClickGo( int worldId, int areaId, int placeId )
	{
		// 同じエリア内の町の条件ならそのまま去る.
		if( SeqMap._currentAreaID == areaId && SeqMap._currentTownID == placeId )
		{
			// When the target is the current area and town, the Panel_Town lookup happens once and
			// is cached, its mission flag is reset, and only the parent panel is dismissed, with
			// no sequence change.
			if( _panelTown == null )
			{
				GameObject obj = GameObject.Find( "Panel_Town" );
				_panelTown = obj.GetComponent<PanelTown>();
			}

			if( _panelTown != null )
			{
				_panelTown.ResetMissionFlg();
			}
			
			// 親パネルを引っ込める.
			_parentPanel.Dismiss();

			return;
		}
		
		//移動指示.
		SeqMap._currentMapType = SeqMap.MapType.Town;
		
		// Otherwise it records the destination in the SeqMap statics and in PlayerPrefs, then
		// switches to the Map sequence. Example: areaId 3 and placeId 7 write LastFrom3 = 7 and
		// LastTo3 = -1.
		SeqMap._currentWorldID = worldId;
		SeqMap._currentAreaID = areaId;
		SeqMap._currentTownID = placeId;
		
		PlayerPrefs.SetInt("WorldId", worldId);
		
		// ミッションは移動開始座標を次に繋げるようにする！
		PlayerPrefs.SetInt("LastFrom" + SeqMap._currentAreaID, placeId );
		PlayerPrefs.SetInt("LastTo" + SeqMap._currentAreaID, -1 );
		
		// ここで直接遷移.
		SequenceManager.ChangeSequence("Map");
	}


	/// <summary>
	/// 該当ミッションにフォーカス.
	/// </summary>
	public virtual void FocusOnItem( int missionId )
	{
		// An unknown id yields null, which the overload below ignores.
		MissionListItem item = FindListItem( missionId );

		FocusOnItem( item );
	}
	
	/// <summary>
	/// 該当アイテムにフォーカス.
	/// </summary>
	public virtual void FocusOnItem( MissionListItem item )
	{
		if( item == null )
		{
			return ;
		}
		
		Vector3 itemPos = item.transform.position;
		
		// Items at or above world y 0 need no scroll.
		if( itemPos.y >= 0.0f )
		{
			return ;
		}
		
		// 画面下の君はスクロール位置を最下層まで持っていく.
		_scrollVal = 0.0f;
		if( IsLastItem( item ) )
		{
			_scrollVal = 1.0f;
		}
		
		Vector3 scale = _rootTrans.localScale;
		
		// -1をかませないと逆になるよ！
		_moveTotal = -1.0f * ( itemPos.y / scale.y  );
		
		// Speed is 2000 units per second for this frame, capped at a tenth of the distance.
		// Example: a distance of 200 at 60 fps gives min(33.3, 20) = 20, so about 10 frames.
		_moveDelta = 2000.0f * Time.deltaTime;
		
		float itemDistance = ( _moveTotal / 10.0f );
		if( itemDistance < _moveDelta )
		{
			_moveDelta = itemDistance;
		}
		
		_dragPanel.DisableSpring();
		// Dragging and the spring are turned off so user input cannot fight the scripted scroll,
		// and Update turns dragging back on.
		_dragPanel.enabled = false;
		
		_moveItem = true;
	}

	/// <summary>
	/// ミッションをアイテムの無いリストにも表示.
	/// </summary>
	public virtual void ShowMissionItem( int missionId )
	{
		MissionListItem item = FindListItem( missionId );
		if( item != null )
		{
			item.ShowItem();
		}
	}

	/// <summary>
	/// コモンダイアログの動的生成.
	/// </summary>
	protected void CreateCommonDialog()
	{
		// Reuses an existing dialog. Only the dialog callback clears it.
		if( _commonDialog != null )
		{
			return ;
		}
		
		GameObject dialogObj = NGUITools.AddChild( _nullCommonDialog,
												  Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject
												  );
		dialogObj.name = "Panel_Common";
		_commonDialog = dialogObj.GetComponent<PanelCommonDialog>();
	}

	/// <summary>
	/// ゲットアイテムエフェクトの動的生成.
	/// </summary>
	protected void CreateItemGetEffect()
	{
		// Reuses an existing effect. The GetEffect case destroys it and clears the reference.
		if( _itemGetEffect != null )
		{
			return ;
		}
		
		GameObject effectObj = NGUITools.AddChild( _nullEffect,
												  Resources.Load("2D/Prefab/Map/Panel_ObtainedItem") as GameObject
												  );
		effectObj.name = "Panel_GetItem";
		_itemGetEffect = effectObj.GetComponent<PanelGetItem>();
	}

	/// <summary>
	/// ヘルプ画面を出現させる.
	/// </summary>
	public void OnTapHelp( string helpTxt, bool showTxt )
	{
		_panelHelp.BringIn( helpTxt, showTxt );
	}

	/// <summary>
	/// ヘルプ画面を引っ込ませる.
	/// </summary>
	public void DismissHelp()
	{
		_panelHelp.Dismiss();
	}


	/// <summary>
	/// 初期化.
	/// </summary>
	public virtual void Initialize()
	{
		// リスト生成.
		if( _missionItem == null )
		{
			// Existing items are kept, so CreateMissionList in subclasses can reinitialize them
			// instead of instantiating new ones.
			_missionItem = new List<MissionListItem>();
		}

		// 最後に選択された君.
		_lastSelected = null;
	
		// クリアされた君.
		_clearedMissionId = -1;
		
		// ポップアップ表示は一度きり.
		_selectedQuestMission = -1;
	}

	/// <summary>
	/// ミッション(アイテム)が使用可能かどうか.
	/// </summary>
	public virtual bool IsMissionOpen()
	{
		// The base panel reports closed. Subclasses decide whether their list is available.
		return false;
	}

	/// <summary>
	/// クリアされたミッションがあるかどうか.
	/// </summary>
	public virtual bool IsExistClearedMission()
	{
		return false;
	}

	/// <summary>
	/// Update画面.
	/// </summary>
	protected virtual void OnUpdate()
	{

	}

	/// <summary>
	/// ミッションリストの作成.
	/// </summary>
	protected virtual void CreateMissionList()
	{

	}

	/// <summary>
	/// リストからIDで探す.
	/// </summary>
	protected virtual MissionListItem FindListItem( int missionId )
	{
		// Linear search that returns the first item with a matching id, or null.
		for( int i = 0; i < _missionItem.Count; i++ )
		{
			if( _missionItem[i].GetMissionId() == missionId )
			{
				return _missionItem[i];
			}
		}
		
		return null;
	}

	/// <summary>
	/// 自身がリストの子要素で最後に入ってる君だったらtrue(下限でスクロールしてない子).
	/// </summary>
	protected virtual bool IsLastItem( MissionListItem item )
	{
		// The base returns false, so _scrollVal stays 0 unless a subclass matches the table's last
		// child.
		return false;
	}

	/// <summary>
	/// 新規君をみっける.
	/// </summary>
	protected virtual void FocusOnNewItem()
	{
		// Records every new item's index, then focuses the one with the smallest mission id.
		// Example: new items at index 2 (id 15) and index 5 (id 9) give [2, 5] and focus index 5.
		if( _missionItem == null || _missionItem.Count == 0 )
		{
			return;
		}
		
		int targetIdx = -1;
		int minId = int.MaxValue;
		for( int i = 0; i < _missionItem.Count; i++ )
		{
			if( _missionItem[i].IsNewItem() )
			{
				_newItemIdx.Add( i );
				
				if( _missionItem[i].GetMissionId() < minId )
				{
					targetIdx = i;
					
					minId = _missionItem[i].GetMissionId();
				}
			}
		}
		
		if( targetIdx >= 0 )
		{
			FocusOnItem( _missionItem[targetIdx] );
		}
	}

	/// <summary>
	/// 全てのリストが状態クリアになったか.
	/// </summary>
	protected virtual bool IsListReady()
	{
		// Returns true for an empty list.
		for( int i = 0; i < _missionItem.Count; i++ )
		{
			if( !_missionItem[i].IsItemReady() )
			{
				return false;
			}
		}
		
		return true;
	}

	//パネルの状態
	protected enum PanelState
	{
		/// <summary>
		/// Update is the idle state. The remaining states are entered in sequence by the reward
		/// flow.
		/// </summary>
		Update = 0,
		ClearEffect,
		GetReward,	
		InfoDialog,
		GetEffect,	
		UpdateList,
		ResetList,
		WaitFocus,	
		WaitSlide,
		SlideIn,
		ListChangeEffect,
		Max,
	}
}
