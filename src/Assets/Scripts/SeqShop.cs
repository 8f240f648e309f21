/*
 * Runs the shop screen. It loads the stone product list and the shop item list, shows one tab of
 * buttons, and drives every purchase through the state held in _state. Stone products go to
 * PurchaseDelegate.Buy, and Update then polls the store status and commits the purchase. Items are
 * first checked against the player's soul stones, confirmed in a dialog and bought on the server
 * with purchaseShopItem. Every outcome ends in ShowResult, and input is accepted only in Select,
 * so taps during a purchase are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

// Root of the Shop scene: soul stones (bought through the store billing) and the items of
// DataManager.shop (bought with stones on the server).
public class SeqShop : MonoBehaviour
{
	private enum ShopTab {
		Stone,
		Item,
	}

	private enum SeqState {
		Loading,
		Select,
		Purchasing,		// waiting for the store billing
		Committing,		// the server confirms the paid purchase
		Buying,			// waiting for the server
		Result,
		Exit,
	}

	public UIGrid		_listRoot;
	public UILabel		_txtStone;
	public UILabel		_txtGold;
	public UIButton		_btnTabStone;
	public UIButton		_btnTabItem;
	public UIButton		_btnExit;
	public GameObject	_nullCommonDialog;

	/// <summary>
	/// Result also covers the open confirm dialog, so no other input is taken while it is shown.
	/// </summary>
	private SeqState	_state = SeqState.Loading;
	private ShopTab		_tab = ShopTab.Stone;
	private List<GameObject>	_items = new List<GameObject>();
	private List<shopStoneInfo>	_stoneList = new List<shopStoneInfo>();
	private List<ShopItemDesc>	_itemList = new List<ShopItemDesc>();
	private PanelCommonDialog	_commonDialog;
	private PanelDisplayProfile	_panelProfile;
	/// <summary>
	/// Number of server loads still pending; OnLoaded opens the list only when this reaches zero.
	/// </summary>
	private int			_loadCount;

	void Start()
	{
		SoundManager.GetBgmPlayer().Play( "BGM_MENU" );
		SequenceManager.FinishTransition();
		UpdateMoney();

		// stone list and item list
		_state = SeqState.Loading;
		// Both requests run at once, and each callback counts down once whatever its result.
		_loadCount = 2;
		SequenceManager.ShowProgressIcon( true );
		DataManager.accessor.checkStoneList( (DP_RESULT result) => { OnLoaded(); } );
		DataManager.accessor.checkShopItem( (DP_RESULT result) => { OnLoaded(); } );
	}

	private void OnLoaded()
	{
		// A callback may arrive after this object was destroyed; Unity's == null comparison
		// catches that.
		if( this == null ) {
			return;
		}
		// Example: the first callback turns 2 into 1 and returns; the second reaches 0 and shows
		// the tab.
		if( --_loadCount > 0 ) {
			return;
		}
		SequenceManager.ShowProgressIcon( false );
		ShowTab( _tab );
		_state = SeqState.Select;
	}

	void Update()
	{
		switch( _state ) {
		case SeqState.Select:
			// Back exits only when input isn't blocked, no transition is running, and no dialog
			// named Panel_Common is open.
			if( SequenceManager.IsAndroidBack() && ! SequenceManager.GetBlockFlag() &&
			    SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max &&
			    GameObject.Find( "Panel_Common" ) == null ) {
				OnClickExit();
			}
			break;
		case SeqState.Purchasing:
			// the store answers: paid or not
			if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.Success ) {
				_state = SeqState.Committing;
				PurchaseDelegate.ExecTransactionCommit();
			}
			else if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.Fail ) {
				ShowResult( Text.Get( "PanelCoinShop_1102" ) );
			}
			break;
		case SeqState.Committing:
			if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.CommitSuccess ) {
				ShowResult( Text.Get( "PanelCoinShop_1101" ) );
			}
			else if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.CommitFail ) {
				ShowResult( Text.Get( "PanelCoinShop_1102" ) );
			}
			break;
		}
	}

	private void UpdateMoney()
	{
		_txtStone.text = DataManager.user.player.soulStone.ToString();
		// "#,0" groups thousands; for example, 12345 shows as 12,345 under a comma-grouping
		// culture.
		_txtGold.text = DataManager.user.player.money.ToString( "#,0" );
	}

	private void OnClickTabStone()
	{
		if( _state == SeqState.Select && _tab != ShopTab.Stone ) {
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			ShowTab( ShopTab.Stone );
		}
	}

	private void OnClickTabItem()
	{
		if( _state == SeqState.Select && _tab != ShopTab.Item ) {
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			ShowTab( ShopTab.Item );
		}
	}

	private void ShowTab( ShopTab tab )
	{
		_tab = tab;
		// The button of the tab already shown is disabled, so tapping it again does nothing.
		_btnTabStone.isEnabled = ( tab != ShopTab.Stone );
		_btnTabItem.isEnabled = ( tab != ShopTab.Item );

		// The list is rebuilt from scratch: old buttons and both index lists are cleared together,
		// keeping their positions aligned.
		foreach( GameObject obj in _items ) {
			Destroy( obj );
		}
		_items.Clear();
		_stoneList.Clear();
		_itemList.Clear();

		GameObject prefab = Resources.Load( "2D/Prefab/Shop/Item_Shop" ) as GameObject;
		if( tab == ShopTab.Stone ) {
			if( DataManager.shop.purchase != null && DataManager.shop.purchase.list != null ) {
				// The product list is handed to the store first; each label then reads its price
				// by product id.
				PurchaseDelegate.DownloadProducts( DataManager.shop.purchase.GetItems() );
				foreach( shopStoneInfo info in DataManager.shop.purchase.list ) {
					_stoneList.Add( info );
					AddItem( prefab, info.name + "  " + PurchaseDelegate.GetPrice( info.id ) );
				}
			}
		}
		else {
			if( DataManager.shop.list != null ) {
				foreach( ShopItemDesc desc in DataManager.shop.list ) {
					// Disabled items get neither a button nor a list entry, so indexes stay
					// matched.
					if( ! desc.enable ) {
						continue;
					}
					_itemList.Add( desc );
					AddItem( prefab, desc.title + "  " + desc.price );
				}
			}
		}
		_listRoot.Reposition();
	}

	private void AddItem( GameObject prefab, string text )
	{
		GameObject obj = NGUITools.AddChild( _listRoot.gameObject, prefab );
		// Buttons are named Item_00, Item_01, and so on, from the current button count.
		obj.name = string.Format( "Item_{0:D2}", _items.Count );
		obj.GetComponent<UILabel>().text = text;
		UIEventListener.Get( obj ).onClick = OnSelectItem;
		_items.Add( obj );
	}

	private void OnSelectItem( GameObject obj )
	{
		if( _state != SeqState.Select ) {
			return;
		}
		// A button's position in _items is also its index in _stoneList or _itemList, because
		// ShowTab fills them together.
		int index = _items.IndexOf( obj );
		if( index < 0 ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		if( _tab == ShopTab.Stone ) {
			_state = SeqState.Purchasing;
			PurchaseDelegate.Buy( _stoneList[index].id );
			return;
		}

		ShopItemDesc desc = _itemList[index];
		// Checked on the client: for example, 50 stones against a price of 80 shows a message
		// instead of the confirm dialog, without asking the server.
		if( DataManager.user.player.soulStone < desc.price ) {
			ShowResult( Text.Get( "SeqMapStatusCheck_865" ) );
			return;
		}
		ShowConfirm( desc );
	}

	private void ShowConfirm( ShopItemDesc desc )
	{
		_state = SeqState.Result;
		CreateCommonDialog();
		_commonDialog.SetCommonDialog( (bool sel) => {
			if( this == null ) {
				return;
			}
			_commonDialog.Dismiss( true );
			_commonDialog = null;
			// Cancel returns straight to Select without rebuilding the tab.
			if( ! sel ) {
				SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
				_state = SeqState.Select;
				return;
			}
			SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
			_state = SeqState.Buying;
			SequenceManager.ShowProgressIcon( true );
			// Buys one unit of goods_id; OK shows one message and any other result shows the
			// other.
			DataManager.accessor.purchaseShopItem( (DP_RESULT result) => {
				SequenceManager.ShowProgressIcon( false );
				if( this == null ) {
					return;
				}
				ShowResult( ( result == DP_RESULT.OK ) ? Text.Get( "PanelCoinShop_1101" ) : Text.Get( "PanelCoinShop_1102" ) );
			}, desc.goods_id, 1 );
		}, PanelCommonDialog.TitleType.None, desc.title, ( desc.text != null ) ? desc.text : string.Empty, true, true );
	}

	private void ShowResult( string msg )
	{
		_state = SeqState.Result;
		CreateCommonDialog();
		// Closing the result re-reads money and rebuilds the current tab, so the labels and lists
		// match the data after a purchase.
		_commonDialog.SetCommonDialog( (bool sel) => {
			if( this == null ) {
				return;
			}
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			_commonDialog.Dismiss( true );
			_commonDialog = null;
			UpdateMoney();
			ShowTab( _tab );
			_state = SeqState.Select;
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false );
	}

	private void CreateCommonDialog()
	{
		// The name Panel_Common lets Update's back-button check find the dialog while it is open.
		GameObject obj = NGUITools.AddChild( _nullCommonDialog, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
		obj.name = "Panel_Common";
		_commonDialog = obj.GetComponent<PanelCommonDialog>();
	}

	private void OnClickExit()
	{
		if( _state != SeqState.Select ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		_state = SeqState.Exit;
		string lastSeq = SequenceManager.GetLastSequenceName();
		// Falls back to Map when there is no previous scene or it was Shop itself, so leaving
		// never reopens this scene.
		if( string.IsNullOrEmpty( lastSeq ) || lastSeq == "Shop" ) {
			lastSeq = "Map";
		}
		SequenceManager.ChangeSequence( lastSeq );
	}

	private void DisplayUserProfile( string id )
	{
		// The profile panel is created once and reused on later calls.
		if( _panelProfile == null ) {
			GameObject obj = NGUITools.AddChild( _nullCommonDialog, Resources.Load( "2D/Prefab/Friend/Panel_DisplayProfile" ) as GameObject );
			_panelProfile = obj.GetComponent<PanelDisplayProfile>();
		}
		_panelProfile.Initialize( id );
		_panelProfile.BringIn();
	}
}
