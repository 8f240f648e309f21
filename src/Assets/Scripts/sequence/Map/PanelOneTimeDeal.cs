/*
 * Offers a single store package. InitDeal or InitDebug fills the labels, and BringIn enters
 * Select. Update then polls PurchaseDelegate each frame: Purchasing waits for the store,
 * Committing waits for the server, and either outcome opens a result dialog. After a completed
 * purchase the dialog closes the panel; otherwise it returns to Select. Close reports the outcome,
 * tells _owner to go on and destroys the panel.
 */
using UnityEngine;

public class PanelOneTimeDeal : MonoBehaviour
{
	private enum DealState {
		Idle,
		Select,
		Purchasing,
		Committing,		// the server confirms the paid purchase
		Result,
	}

	public GameObject	_nullPanel;
	public UILabel		_txtName;
	public UILabel		_txtPrice;
	public UILabel		_txtBonus;
	public UILabel		_txtSale;
	public UITexture	_texDeal;
	public UIButton		_btnBuy;
	public UIButton		_btnClose;

	// receives GoToNextNotification when the deal closes
	public GameObject	_owner;

	private shopStoneInfo	_packageInfo;
	private DealState	_state;
	/// <summary>
	/// Set only when the commit succeeds; it decides whether the result dialog closes the panel and
	/// is the value Close passes on.
	/// </summary>
	private bool		_purchased;
	private PanelCommonDialog	_dialog;

	void Awake()
	{
		_state = DealState.Idle;
		_nullPanel.SetActive( false );
	}

	public void InitDeal( shopStoneInfo packageInfo, bool isDiscount, string image )
	{
		_packageInfo = packageInfo;
		_purchased = false;
		_txtName.text = packageInfo.name;
		_txtPrice.text = packageInfo.price.ToString();
		_txtBonus.text = ( packageInfo.bonus != null ) ? packageInfo.bonus : string.Empty;
		// The sale label shows only for a discounted deal, and stays empty when the package has no
		// sale text.
		_txtSale.text = ( isDiscount && packageInfo.sale != null ) ? packageInfo.sale : string.Empty;
		_txtSale.gameObject.SetActive( isDiscount );
		_texDeal.mainTexture = string.IsNullOrEmpty( image ) ? null : Resources.Load( image ) as Texture2D;
		_btnBuy.gameObject.SetActive( true );
	}

	// shows the panel without a deal (debug menu)
	public void InitDebug()
	{
		_packageInfo = null;
		_purchased = false;
		_txtName.text = "One Time Deal (debug)";
		_txtPrice.text = "0";
		_txtBonus.text = string.Empty;
		_txtSale.text = string.Empty;
		_texDeal.mainTexture = null;
		_btnBuy.gameObject.SetActive( false );
	}

	public void BringIn()
	{
		gameObject.SetActive( true );
		_nullPanel.SetActive( true );
		_btnBuy.isEnabled = true;
		_btnClose.isEnabled = true;
		_state = DealState.Select;
	}

	void Update()
	{
		switch( _state ) {
		case DealState.Select:
			// The Android back key closes the deal like the close button, except while the
			// manager's block flag is set.
			if( SequenceManager.IsAndroidBack() && ! SequenceManager.GetBlockFlag() ) {
				OnClickClose();
			}
			break;
		case DealState.Purchasing:
			// the store answers: paid or not
			if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.Success ) {
				_state = DealState.Committing;
				PurchaseDelegate.ExecTransactionCommit();
			}
			else if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.Fail ) {
				ShowResult( Text.Get( "PanelCoinShop_1102" ) );
			}
			break;
		case DealState.Committing:
			if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.CommitSuccess ) {
				_purchased = true;
				ShowResult( Text.Get( "PanelCoinShop_1101" ) );
			}
			else if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.CommitFail ) {
				ShowResult( Text.Get( "PanelCoinShop_1102" ) );
			}
			break;
		}
	}

	private void OnClickBuy()
	{
		if( _state != DealState.Select || _packageInfo == null ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		// Both buttons stay disabled until the result dialog is answered, and OnClickClose also
		// requires Select, so the panel cannot close during a purchase.
		_btnBuy.isEnabled = false;
		_btnClose.isEnabled = false;
		_state = DealState.Purchasing;
		PurchaseDelegate.Buy( _packageInfo.id );
	}

	private void ShowResult( string msg )
	{
		_state = DealState.Result;
		GameObject obj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
		_dialog = obj.GetComponent<PanelCommonDialog>();
		_dialog.SetCommonDialog( (bool sel) => {
			// The callback can run after the panel was destroyed; Unity's overloaded equality then
			// makes this compare equal to null.
			if( this == null ) {
				return;
			}
			_dialog.Dismiss( true );
			_dialog = null;
			if( _purchased ) {
				Close();
			}
			else {
				_btnBuy.isEnabled = true;
				_btnClose.isEnabled = true;
				_state = DealState.Select;
			}
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false );
	}

	private void OnClickClose()
	{
		if( _state != DealState.Select ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		Close();
	}

	private void Close()
	{
		_state = DealState.Idle;
		// Called on both paths, with false when the player closed without buying.
		DataManager.accessor.confirmLimitedDeal( _purchased );
		if( _owner != null ) {
			_owner.SendMessage( "GoToNextNotification", SendMessageOptions.DontRequireReceiver );
		}
		Destroy( gameObject );
	}
}
