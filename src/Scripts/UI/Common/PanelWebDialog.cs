/*
 * A modal panel that shows a page in a web view. SetWebViewDialog stores the callback and URL,
 * blocks sequence input and tweens the panel in. Only when that tween ends does the close button
 * enable and the web view open, unless a close was already chosen. Close, or the Android back key,
 * shuts the web view once and calls the callback with true. Dismiss restores input and tweens the
 * panel out, then destroys the panel or just hides it.
 */
using UnityEngine;

public class PanelWebDialog : MonoBehaviour
{
	public UITweener		_tweenPanel;
	public UILabel			_titleLabel;
	public UILabel			_urlLabel;
	public UIButton			_closeButton;
	public UIButton			_reloadButton;
	public Transform		_nullWebTopLeft;
	public Transform		_nullWebBottomRight;

	private System.Action<bool>	_callback;
	private GameObject		_webViewObject;
	private string			_url;
	private bool			_isPlayingTween;
	private bool			_tweenForward;
	private bool			_destroyOnDismiss;
	private bool			_decided;

	void Awake()
	{
		if( _tweenPanel != null ) {
			_tweenPanel.eventReceiver = gameObject;
			_tweenPanel.callWhenFinished = "TweenEventReceiver";
		}
		_reloadButton.gameObject.SetActive( false );
	}

	void Update()
	{
		if( SequenceManager.IsAndroidBack() && ! SequenceManager.GetBlockFlag() && ! _isPlayingTween && ! _decided ) {
			OnClickClose();
		}
	}

	// callback(true) when the page is closed
	public void SetWebViewDialog( System.Action<bool> callback, string title, string url )
	{
		_callback = callback;
		_url = url;
		_decided = false;
		_destroyOnDismiss = false;
		_titleLabel.text = title;
		_urlLabel.text = url;
		_closeButton.isEnabled = false;

		gameObject.SetActive( true );
		Vector3 pos = transform.localPosition;
		pos.z = -10f;
		transform.localPosition = pos;

		SequenceManager.EnableInput( false );
		PlayTween( true );
	}

	public void Dismiss()
	{
		Dismiss( true );
	}

	public void Dismiss( bool destroy )
	{
		// Dismiss() destroys the panel, while Dismiss(false) only deactivates it, so
		// SetWebViewDialog can show it again.
		_destroyOnDismiss = destroy;
		_closeButton.isEnabled = false;
		CloseWebView();
		SequenceManager.EnableInput( true );
		PlayTween( false );
	}

	private void OpenWebView()
	{
		// Any earlier view is closed first, so only one instance is held.
		CloseWebView();
		Rect rect = new Rect( 0, 0, Screen.width, Screen.height );
		_webViewObject = WebViewer.CreateWebViewInstance( rect, _url, gameObject );
	}

	private void CloseWebView()
	{
		if( _webViewObject != null ) {
			WebViewer.DestroyWebViewInstance();
			_webViewObject = null;
		}
	}

	private void OnClickClose()
	{
		if( _decided ) {
			return;
		}
		_decided = true;
		_closeButton.isEnabled = false;
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		CloseWebView();
		// This only ends the web view; the panel stays until Dismiss is called.
		if( _callback != null ) {
			_callback( true );
		}
	}

	private void OnClickReload()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		if( _webViewObject != null ) {
			_webViewObject.SendMessage( "Reload", SendMessageOptions.DontRequireReceiver );
		}
		else {
			OpenWebView();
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
			TweenEventReceiver();
		}
	}

	private void TweenEventReceiver()
	{
		_isPlayingTween = false;
		if( _tweenForward ) {
			_closeButton.isEnabled = true;
			// No web view opens once a close has been chosen.
			if( ! _decided ) {
				OpenWebView();
			}
		}
		else if( _destroyOnDismiss ) {
			_callback = null;
			Destroy( gameObject );
		}
		else {
			gameObject.SetActive( false );
		}
	}
}
