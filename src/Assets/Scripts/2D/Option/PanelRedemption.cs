/*
 * Shows a redemption-code popup: BringIn routes the tween and input events to this object and
 * plays the popup in, and Dismiss plays it out. When the tween finishes, TweenEventReceiver
 * destroys the popup after a reverse play or enables the close button after a forward one.
 * OnClickRedeem sends the code to the server and maps the result to a message dialog.
 */
using UnityEngine;

public class PanelRedemption : MonoBehaviour {
    public UIButton		btnClose;
    public UIButton		btnAccept;
	public UIInput		redemptionCode;
	public TweenScale	_tweener;

	public void	Dismiss ()
	{
		_tweener.Play (false);
	}

	void OnSubmit(string inputTxt)
	{
		if(string.IsNullOrEmpty(inputTxt))
		{
			redemptionCode.text = string.Empty;
		}
		else
		{
			redemptionCode.text = inputTxt;
		}
	}

	void Update()
	{
        // Checked every frame, so Accept is enabled only while the field has text.
        btnAccept.isEnabled = !string.IsNullOrEmpty(redemptionCode.text);
	}

	void TweenEventReceiver()
	{
		if (_tweener.direction != AnimationOrTween.Direction.Forward) {
			Destroy( gameObject );
		} 
		else 
		{
           btnClose.isEnabled = true;
		}
	}

	public	void	BringIn()
	{
		// Routing the input's events here is what lets OnSubmit receive the submitted code.
		_tweener.eventReceiver = redemptionCode.eventReceiver = gameObject; _tweener.callWhenFinished = "TweenEventReceiver";	// as the prefab sets them
		_tweener.Play (true);
	}

	void OnClickExit()
	{
        ((UIButton)btnClose).enabled = false;
		Dismiss ();
		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
	}

	void ShowResultPopup( string title, string body )
	{
		// The dialog is added to this popup's parent rather than to the popup itself, so
		// destroying this popup on Dismiss doesn't take the dialog with it; its z is then set to
		// -5.
		GameObject commonObj = NGUITools.AddChild(this.gameObject.transform.parent.gameObject , Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		commonObj.name = "Panel_Common";
		PanelCommonDialog panel = commonObj.GetComponent<PanelCommonDialog>();
		Vector3 localPos = commonObj.transform.localPosition;
		localPos.z = -5;
		commonObj.transform.localPosition = localPos;
		panel.SetCommonDialog( (bool ret) => {
			DebugUtils.Assert ( this != null, "Lambda execution , Object is NULL" );
			if ( this == null ) return;

			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			panel.Dismiss(true);
			panel = null;
		}, PanelCommonDialog.TitleType.CommonBase, title, body, true, false);
		
		panel.SetOKButtonTxt( Text.Get("U_Panel_Common_17") );
	}

	void OnClickRedeem()
	{
		// Check we have a code.
		if( redemptionCode.text == null || redemptionCode.text.Length == 0 || redemptionCode.text == string.Empty )
		{
			ShowResultPopup( Text.Get("Error_Common"), Text.Get("Redemption_Failure_Code_Invalid") );
			return;
		}

		DataManager.accessor.checkRedemptionCode( 
		                                         (DP_RESULT res) => {
			SequenceManager.ShowProgressIcon(false);
				
			string body = string.Empty;
			string title = string.Empty;
				
			if( res == DP_RESULT.SUCCESS ){
				title = Text.Get( "Redemption_Success_Title" );
				body = Text.Get( "Redemption_Success_Body" );
			}else{
				title = Text.Get( "Error_Common" );
				// An error code not listed here leaves body empty, so the dialog shows only the
				// common error title.
				if( res == DP_RESULT.ERR_CODE_CLAIMED ){
					body = Text.Get( "Redemption_Failure_Code_Claimed" );
				}else if( res == DP_RESULT.ERR_CODE_INVALID ){
					body = Text.Get( "Redemption_Failure_Code_Invalid" );
				}else if( res == DP_RESULT.ERR_CODE_EXPIRED ){
					body = Text.Get( "Redemption_Failure_Code_Expired" );
				}else if( res == DP_RESULT.ERR_CODE_CLAIMED_ANOTHER ){
					body = Text.Get( "Redemption_Failure_Promotion_Claimed" );
				}
			}

			ShowResultPopup( title, body );
		}, redemptionCode.text );
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
	}
}
