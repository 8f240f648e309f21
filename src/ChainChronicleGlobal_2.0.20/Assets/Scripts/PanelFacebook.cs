/*
 * Shows a yes/no panel that tweens in, enables its buttons when the tween ends, and reports the
 * choice by SendMessage to the object given to Initialize. TweenEventReceiver is the tween's
 * finish callback: after the forward tween it enables input, and after the backward tween it
 * destroys the panel if SetDelete(true) was called. The Android back key acts as reject only while
 * the reject button is enabled and no tween is running.
 */
using UnityEngine;

public class PanelFacebook : MonoBehaviour
{
	public UITweener	_tweenPanel;
	public UIButton		_btnAccept;
	public UIButton		_btnReject;
	public GameObject	_fbIcon;
	public UILabel		_titleLabel;
	public UILabel		_descLabel;

	// method of _seqObj that receives the answer (bool)
	public string		_funcToCall = "CloseFacebookMessage";

	private GameObject	_seqObj;
	private bool		_isPlayingTween;
	private bool		_tweenForward;
	private bool		_markForDeletion;
	private bool		_hideReject;

	void Awake()
	{
		if( _tweenPanel != null ) {
			_tweenPanel.eventReceiver = gameObject;
			_tweenPanel.callWhenFinished = "TweenEventReceiver";
		}
	}

	public void SetDelete( bool delete )
	{
		_markForDeletion = delete;
	}

	public void HideFBIcon( bool hide )
	{
		_fbIcon.SetActive( ! hide );
	}

	public void HideRejectButton( bool hide )
	{
		_hideReject = hide;
		_btnReject.gameObject.SetActive( ! hide );
	}

	public void Initialize( GameObject seqObj )
	{
		_seqObj = seqObj;
		gameObject.SetActive( true );
		// The buttons stay disabled until the forward tween finishes, so a tap cannot land during
		// the slide-in.
		EnableInputs( false );

		Vector3 pos = transform.localPosition;
		pos.z = -5f;
		transform.localPosition = pos;

		PlayTween( true );
	}

	void Update()
	{
		if( SequenceManager.IsAndroidBack() && ! SequenceManager.GetBlockFlag() && ! _isPlayingTween && _btnReject.isEnabled ) {
			OnClickReject();
		}
	}

	public void EnableInputs( bool enable )
	{
		_btnAccept.isEnabled = enable;
		// A hidden reject button is never enabled, which also stops the back key from rejecting.
		_btnReject.isEnabled = enable && ! _hideReject;
	}

	private void OnClickAccept()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		Decide( true );
	}

	private void OnClickReject()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		Decide( false );
	}

	private void Decide( bool accept )
	{
		EnableInputs( false );
		// the receiver may show this panel again with new text (Initialize)
		GameObject seqObj = _seqObj;
		PlayTween( false );
		if( seqObj != null && ! string.IsNullOrEmpty( _funcToCall ) ) {
			seqObj.SendMessage( _funcToCall, accept );
		}
	}

	private void PlayTween( bool forward )
	{
		_tweenForward = forward;
		_isPlayingTween = true;
		if( _tweenPanel != null ) {
			_tweenPanel.Play( forward );
		}
		else {
			// Without a tween, the finish step runs at once.
			TweenEventReceiver();
		}
	}

	private void TweenEventReceiver()
	{
		_isPlayingTween = false;
		if( _tweenForward ) {
			EnableInputs( true );
		}
		else if( _markForDeletion ) {
			_seqObj = null;
			Destroy( gameObject );
		}
	}
}
