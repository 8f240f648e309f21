/*
 * Panel for an existing user that offers an account transfer or a Facebook login. Initialize
 * slides it in, and each choice, or the Android back key, slides it out and forwards the choice to
 * the sequence object by SendMessage. The panel destroys itself once the outgoing tween has
 * finished.
 */
using UnityEngine;

public class PanelExistingUser : MonoBehaviour
{
	public UITweener _tweenPanel;
	[SerializeField]
	private UIButton			_fbButton;

	private GameObject		_seqObj;
	private PanelWebDialog	_webDialog;
	private bool			_isDecided;
	private bool			_isPlayingTween;

	
	private void Start()
	{
		_webDialog = null;
		_isDecided = false;
		_isPlayingTween = false;
		return;
	}

	public void Initialize( GameObject seqObj )
	{
		_seqObj = seqObj;
		_tweenPanel.eventReceiver = gameObject;	// as the prefab set it
		// TweenEventReceiver clears _isPlayingTween and, on a reverse finish, destroys the panel.
		_tweenPanel.callWhenFinished = "TweenEventReceiver";
		_tweenPanel.Play(true);
		_isPlayingTween = true;

		Vector3 pos = transform.localPosition;
		pos.z = -5.0f;
		transform.localPosition = pos;

		_isDecided = false;
		if ( FacebookClass.IsLoggedIn() )
		{
			// Facebook login is offered only when no session is logged in.
			_fbButton.isEnabled = false;
		}
	}

	private void Update()
	{
		// Back closes the panel only when input is not blocked and no tween is running, so the
		// slide-out can't be restarted mid-animation.
		if ( SequenceManager.IsAndroidBack () &&
			 SequenceManager.GetBlockFlag  () == false &&
			 _isPlayingTween == false )
		{
			OnClose();
		}
	}


	private void OnClose()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		_tweenPanel.Play( false );
		_isPlayingTween = true;
	}

	private void OnClickTransfer()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		_tweenPanel.Play( false );
		_isPlayingTween = true;
		_seqObj.SendMessage( "OnClickTransfer" );

		EventTracker.TrackEvent("Pre Tutorial", "Transfer Button Clicked", 1L);
	}

	private void OnClickFB()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		_tweenPanel.Play( false );
		_isPlayingTween = true;
		_seqObj.SendMessage( "OnClickFacebook" );

		EventTracker.TrackEvent("Pre Tutorial", "Facebook Login Clicked", 1L);
	}

	private void TweenEventReceiver()
	{
		_isPlayingTween = false;
		if ( _tweenPanel.direction != AnimationOrTween.Direction.Forward )
		{
			_seqObj = null;
			Destroy( gameObject );
		}
		else
		{
		}
	}
}
