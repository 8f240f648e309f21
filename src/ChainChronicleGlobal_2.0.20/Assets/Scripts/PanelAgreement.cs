/*
 * Shows a modal agree/disagree panel that tweens in, sends the player's one choice to the sequence
 * object, then tweens out and destroys itself. Initialize stores the receiver and plays the tween
 * forward. TweenEventReceiver, hooked up in Awake as the tween's finish callback, enables the
 * buttons after the forward play and destroys the panel after the reverse play. _decided lets only
 * the first choice through. _isPlayingTween keeps the Android back key, which counts as
 * disagreeing, from acting while a tween runs.
 */
using UnityEngine;

public class PanelAgreement : MonoBehaviour
{
	public UITweener	_tweenPanel;
	public UIButton		_btnAgree;
	public UIButton		_btnDisagree;
	public UILabel		_titleLabel;
	public UILabel		_descLabel;

	public string		_funcToCall = "CloseAgreementMessage";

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
		gameObject.SetActive( true );
		_titleLabel.text = Text.Get( "PanelAgreement_Title" );
		_descLabel.text = Text.Get( "PanelAgreement_Desc" );
		// The buttons stay off until the forward tween finishes and TweenEventReceiver turns them
		// on.
		EnableInputs( false );

		Vector3 pos = transform.localPosition;
		pos.z = -5f;
		transform.localPosition = pos;

		PlayTween( true );
	}

	void Update()
	{
		if( SequenceManager.IsAndroidBack() && ! SequenceManager.GetBlockFlag() && ! _isPlayingTween && ! _decided ) {
			OnClickDisagree();
		}
	}

	public void EnableInputs( bool enable )
	{
		_btnAgree.isEnabled = enable;
		_btnDisagree.isEnabled = enable;
	}

	// terms of use in the browser
	private void OnClickTerms()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		Application.OpenURL( DataManager.accessor.getWebURL( "web/support/agreement" ) );
	}

	private void OnClickAgree()
	{
		Decide( true );
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
	}

	private void OnClickDisagree()
	{
		Decide( false );
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
	}

	private void Decide( bool accept )
	{
		if( _decided ) {
			return;
		}
		_decided = true;
		EnableInputs( false );
		if( _seqObj != null ) {
			// The receiver gets accept as its only argument: true from Agree, and false from
			// Disagree or the back key.
			_seqObj.SendMessage( _funcToCall, accept );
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
			// With no tweener the finish step runs at once, so the inputs still turn on or the
			// panel still destroys itself.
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
