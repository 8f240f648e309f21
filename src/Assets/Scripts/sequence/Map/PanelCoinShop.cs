/*
 * A pop-up soul stone shop. BringIn shows the panel, fetches the stone product list from the
 * server and builds one button per product. Picking a button calls PurchaseDelegate.Buy, and
 * Update polls the store until it reports success, which is then committed, or failure. Each
 * outcome shows a result dialog that refreshes the stone count and returns to Select. Dismiss
 * clears the buttons, hides the panel and notifies the target set with setCloseCallback.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelCoinShop : MonoBehaviour
{
	private enum ShopState {
		Idle,
		Loading,
		Select,
		Purchasing,
		Committing,		// the server confirms the paid purchase
		Result,
	}

	public GameObject	_nullPanel;
	public UIGrid		_gridItems;
	public UILabel		_txtTitle;
	public UILabel		_txtStone;
	public UIButton		_btnClose;

	private GameObject	_target;
	private string		_function;
	private ShopState	_state;
	private List<GameObject>	_items = new List<GameObject>();
	private PanelCommonDialog	_dialog;

	void Awake()
	{
		// The panel starts hidden and idle; nothing shows until BringIn.
		_state = ShopState.Idle;
		_nullPanel.SetActive( false );
	}

	// target.SendMessage(function) when the shop closes
	public void setCloseCallback( GameObject target, string function )
	{
		_target = target;
		_function = function;
	}

	public void BringIn()
	{
		gameObject.SetActive( true );
		_nullPanel.SetActive( true );
		_txtTitle.text = Text.Get( "PanelCoinShop_Title" );
		UpdateStone();
		// Close stays disabled until the list loads, and again during a purchase, so the panel
		// can't be closed midway.
		_btnClose.isEnabled = false;
		_state = ShopState.Loading;

		SequenceManager.ShowProgressIcon( true );
		DataManager.accessor.checkStoneList( (DP_RESULT result) => {
			SequenceManager.ShowProgressIcon( false );
			// The server answer may come after this object was destroyed.
			if( this == null ) {
				return;
			}
			CreateItemList();
			_btnClose.isEnabled = true;
			_state = ShopState.Select;
		} );
	}

	public void Dismiss()
	{
		ClearItemList();
		_nullPanel.SetActive( false );
		_state = ShopState.Idle;
		if( _target != null && ! string.IsNullOrEmpty( _function ) ) {
			// DontRequireReceiver avoids an error when the target has no method of that name.
			_target.SendMessage( _function, SendMessageOptions.DontRequireReceiver );
		}
	}

	void Update()
	{
		switch( _state ) {
		case ShopState.Select:
			// The back button acts like Close, and only in Select.
			if( SequenceManager.IsAndroidBack() && ! SequenceManager.GetBlockFlag() ) {
				OnClickClose();
			}
			break;
		case ShopState.Purchasing:
			// the store answers: paid or not
			if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.Success ) {
				_state = ShopState.Committing;
				PurchaseDelegate.ExecTransactionCommit();
			}
			else if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.Fail ) {
				ShowResult( Text.Get( "PanelCoinShop_1102" ) );
			}
			break;
		case ShopState.Committing:
			if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.CommitSuccess ) {
				ShowResult( Text.Get( "PanelCoinShop_1101" ) );
			}
			else if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.CommitFail ) {
				ShowResult( Text.Get( "PanelCoinShop_1102" ) );
			}
			break;
		}
	}

	private void UpdateStone()
	{
		_txtStone.text = DataManager.user.player.soulStone.ToString();
	}

	private void CreateItemList()
	{
		// Old buttons are removed first, so reopening the shop doesn't duplicate entries.
		ClearItemList();
		if( DataManager.shop.purchase == null || DataManager.shop.purchase.list == null ) {
			return;
		}
		GameObject prefab = Resources.Load( "2D/Prefab/Shop/Item_CoinShop" ) as GameObject;
		for( int i = 0 ; i < DataManager.shop.purchase.list.Length ; ++i ) {
			shopStoneInfo info = DataManager.shop.purchase.list[i];
			GameObject item = NGUITools.AddChild( _gridItems.gameObject, prefab );
			item.name = "Item_" + i;
			UILabel label = item.GetComponent<UILabel>();
			// The price shown comes from the server list, not from the store.
			label.text = info.name + "  " + info.price;
			UIEventListener.Get( item ).onClick = OnSelectItem;
			_items.Add( item );
		}
		_gridItems.Reposition();
	}

	private void ClearItemList()
	{
		foreach( GameObject item in _items ) {
			// Skips buttons that were already destroyed elsewhere.
			if( item != null ) {
				Destroy( item );
			}
		}
		_items.Clear();
	}

	private void OnSelectItem( GameObject item )
	{
		if( _state != ShopState.Select ) {
			return;
		}
		// A button's index equals its index in DataManager.shop.purchase.list, because
		// CreateItemList builds them in the same order.
		int index = _items.IndexOf( item );
		if( index < 0 ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		_btnClose.isEnabled = false;
		_state = ShopState.Purchasing;
		PurchaseDelegate.Buy( DataManager.shop.purchase.list[index].id );
	}

	private void ShowResult( string msg )
	{
		_state = ShopState.Result;
		// The dialog is created as a child of this panel, so it appears within the shop.
		GameObject obj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
		_dialog = obj.GetComponent<PanelCommonDialog>();
		_dialog.SetCommonDialog( (bool sel) => {
			if( this == null ) {
				return;
			}
			_dialog.Dismiss( true );
			_dialog = null;
			UpdateStone();
			_btnClose.isEnabled = true;
			_state = ShopState.Select;
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false );
	}

	private void OnClickClose()
	{
		if( _state != ShopState.Select ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		Dismiss();
	}
}
