/*
 * Asks the player to choose between the social login and guest play, with the same lifecycle as
 * PanelAgreement. Initialize tweens the panel in, the tween's finish callback enables the buttons
 * or, after the reverse play, destroys the panel, and Decide reports only the first choice. Unlike
 * PanelAgreement, Initialize does not activate the GameObject, and nothing is sent when
 * _funcToCall is unset.
 */
using UnityEngine;

public class PanelLoginMethod : MonoBehaviour
{
	public UITweener	_tweenPanel;
	public UIButton		_btnFacebook;
	public UIButton		_btnGuest;
	public UILabel		_titleLabel;
	public UILabel		_descLabel;

	public string		_funcToCall;

	private GameObject	_seqObj;
	private bool		_isPlayingTween;
	private bool		_tweenForward;
	private bool		_decided;

	void Awake()
	{
		if( _tweenPanel != null ) {
			_tweenPanel.eventReceiver = gameObject;
			_tweenPanel.callWhenFinished = "TweenEventReceiver";
		}
	}

	public void Initialize( GameObject seqObj )
	{
		_seqObj = seqObj;
		_decided = false;
		_titleLabel.text = Text.Get( "Facebook_Login_Title" );
		_descLabel.text = Text.Get( "Facebook_Login_Prompt" );
		EnableInputs( false );

		Vector3 pos = transform.localPosition;
		pos.z = -5f;
		transform.localPosition = pos;

		PlayTween( true );
	}

	void Update()
	{
		// The back key picks guest play, but only once the panel is idle and undecided.
		if( SequenceManager.IsAndroidBack() && ! SequenceManager.GetBlockFlag() && ! _isPlayingTween && ! _decided ) {
			OnClickGuest();
		}
	}

	public void EnableInputs( bool enable )
	{
		_btnFacebook.isEnabled = enable;
		_btnGuest.isEnabled = enable;
	}

	// log in with Facebook
	private void OnClickFacebook()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		Decide( true );
	}

	// play as guest
	private void OnClickGuest()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		Decide( false );
	}

	private void Decide( bool useFacebook )
	{
		if( _decided ) {
			return;
		}
		_decided = true;
		EnableInputs( false );
		// With _funcToCall null or empty no message goes out, yet the panel still closes. The
		// argument is true only from the first button.
		if( _seqObj != null && ! string.IsNullOrEmpty( _funcToCall ) ) {
			_seqObj.SendMessage( _funcToCall, useFacebook );
		}
		PlayTween( false );
	}

	private void PlayTween( bool forward )
	{
		_tweenForward = forward;
		_isPlayingTween = true;
		if( _tweenPanel != null ) {
			_tweenPanel.Play( forward );
		}
		else {
			TweenEventReceiver();
		}
	}

	private void TweenEventReceiver()
	{
		_isPlayingTween = false;
		if( _tweenForward ) {
			EnableInputs( true );
		}
		else {
			_seqObj = null;
			Destroy( gameObject );
		}
	}
}
