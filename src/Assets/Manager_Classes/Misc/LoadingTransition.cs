using System;
using UnityEngine;

// The screen cover that SequenceManager keeps across scenes: fades, loading / connecting / touch-please indicators.
public class LoadingTransition : MonoBehaviour
{
	public enum TransitionState {
		FadeOut,	// covering the screen
		Wait,		// covered: the action has run, waiting for the load (or FinishTransition)
		FadeIn,		// uncovering the screen
		Max,		// no transition
	}

	public enum ProgressTxtType {
		Connecting,
		Downloading,
		Max,
	}

	public UISprite		_fadeSprite;			// full screen cover
	public Collider		_touchBlock;			// takes the touches while input is disabled
	public GameObject	_nullLoading;
	public GameObject	_nullConnecting;
	public GameObject	_connectingIcon;
	public UILabel		_txtProgress;
	public GameObject	_nullTouchPlease;
	public GameObject	_nullDebugLabels;

	public float		_fadeTime = 0.3f;

	private TransitionType	_transitionType = TransitionType.None;
	private TransitionState	_state = TransitionState.Max;
	private Action		_action;
	private float		_counter;
	private bool		_inputEnabled = true;
	private bool		_connectBlock;

	public TransitionType TransitionType {
		get { return _transitionType; }
		set { _transitionType = value; }
	}

	void Awake()
	{
		_state = TransitionState.Max;
		SetFadeAlpha( 0f );
		_nullLoading.SetActive( false );
		_nullConnecting.SetActive( false );
		_connectingIcon.SetActive( false );
		_nullTouchPlease.SetActive( false );
		SetProgressText( ProgressTxtType.Connecting );
		UpdateTouchBlock();
	}

	void Update()
	{
		switch( _state ) {
		case TransitionState.FadeOut:
			_counter += Time.deltaTime;
			if( _counter < _fadeTime ) {
				// With a fade time of 0.3, a counter of 0.15 gives alpha 0.5.
				SetFadeAlpha( _counter / _fadeTime );
				break;
			}
			SetFadeAlpha( 1f );
			_state = TransitionState.Wait;
			if( _action != null ) {
				// The action is cleared before it runs, so a ShowTransition called from inside it
				// keeps its new action.
				Action act = _action;
				_action = null;
				act();
			}
			break;

		case TransitionState.Wait:
			// This poll also starts and advances the scene load in SequenceManager.
			if( SequenceManager.IsFinishTransition( _transitionType ) ) {
				ShowLoading( false );
				_counter = 0f;
				_state = TransitionState.FadeIn;
			}
			break;

		case TransitionState.FadeIn:
			_counter += Time.deltaTime;
			if( _counter < _fadeTime ) {
				// The reverse of the fade out: a counter of 0.15 of 0.3 gives alpha 0.5.
				SetFadeAlpha( 1f - _counter / _fadeTime );
				break;
			}
			SetFadeAlpha( 0f );
			_state = TransitionState.Max;
			// The touch block is lifted only after the screen is fully uncovered.
			UpdateTouchBlock();
			break;
		}
	}

	// fades the screen out, runs act once it is covered, and fades back in when the transition is finished
	public void ShowTransition( TransitionType type, Action act )
	{
		_transitionType = type;
		_action = act;
		// None removes the cover at once and runs act right away.
		if( type == TransitionType.None ) {
			_state = TransitionState.Max;
			SetFadeAlpha( 0f );
			UpdateTouchBlock();
			_action = null;
			if( act != null ) {
				act();
			}
			return;
		}

		// already covered: only the action is left to run
		if( _state == TransitionState.Wait || _state == TransitionState.FadeIn ) {
			// A half-finished fade in jumps back to full cover instead of fading out again.
			_counter = _fadeTime;
		}
		else if( _state != TransitionState.FadeOut ) {
			// A fade out already in progress keeps its counter; only the action is replaced.
			_counter = 0f;
		}
		_state = TransitionState.FadeOut;
		UpdateTouchBlock();
	}

	public TransitionState GetTransitionState()
	{
		return _state;
	}

	public void EnableInput( bool enable )
	{
		_inputEnabled = enable;
		UpdateTouchBlock();
	}

	public void ShowLoading( bool show )
	{
		_nullLoading.SetActive( show );
	}

	// show: the connecting indicator; block: touches are taken while it shows
	public void ShowConnecting( bool show, bool block )
	{
		_nullConnecting.SetActive( show );
		// The block only counts while the indicator is shown.
		_connectBlock = show && block;
		UpdateTouchBlock();
	}

	public void ShowConnectingIcon( bool show )
	{
		_connectingIcon.SetActive( show );
	}

	public void SetProgressText( ProgressTxtType type )
	{
		switch( type ) {
		case ProgressTxtType.Downloading:
			_txtProgress.text = Text.Get( "LoadingTransition_Downloading" );
			break;
		default:
			_txtProgress.text = Text.Get( "LoadingTransition_Connecting" );
			break;
		}
	}

	public void ShowTouchPlease( bool show )
	{
		_nullTouchPlease.SetActive( show );
	}

	public void HideDebugLabels( bool hide )
	{
		_nullDebugLabels.SetActive( ! hide );
	}

	private void SetFadeAlpha( float alpha )
	{
		_fadeSprite.alpha = alpha;
		// At alpha 0 the sprite is disabled and not drawn.
		_fadeSprite.enabled = alpha > 0f;
	}

	private void UpdateTouchBlock()
	{
		// Touches are blocked while input is off, while a blocking connect indicator is shown, or
		// during any transition.
		_touchBlock.enabled = ! _inputEnabled || _connectBlock || _state != TransitionState.Max;
	}
}
