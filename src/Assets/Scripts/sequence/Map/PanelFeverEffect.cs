/*
 * Shows a fever banner, normal or great, with an optional message. After _displayTime seconds, or
 * on a touch once 0.5 seconds have passed, it sends the method named by function to the target and
 * destroys itself. Initialize must run first, since Update does nothing until it sets _isPlaying.
 */
using UnityEngine;

public class PanelFeverEffect : MonoBehaviour
{
	public UILabel		_txtFever;
	public UILabel		_txtMessage;
	public UISprite		_sprFever;

	public float		_displayTime = 2.5f;

	private GameObject	_target;
	private string		_function;
	private float		_counter;
	private bool		_isPlaying;

	public void Initialize( FeverType type, string message, GameObject target, string function )
	{
		_target = target;
		_function = function;

		if( type == FeverType.GreatFever ) {
			_sprFever.spriteName = "fever_great";
			_txtFever.text = Text.Get( "Fever_Great" );
		}
		else {
			_sprFever.spriteName = "fever";
			_txtFever.text = Text.Get( "Fever_Normal" );
		}
		_txtMessage.text = ( message != null ) ? message : string.Empty;

		_counter = 0f;
		_isPlaying = true;
		gameObject.SetActive( true );
	}

	void Update()
	{
		if( ! _isPlaying ) {
			return;
		}
		_counter += Time.deltaTime;
		if( _counter >= _displayTime ) {
			Finish();
		}
	}

	// a touch skips the rest of the effect
	void OnClick()
	{
		if( _isPlaying && _counter > 0.5f ) {
			Finish();
		}
	}

	private void Finish()
	{
		// Cleared before the message is sent because Destroy only takes effect at the end of the
		// frame, so Update or OnClick could otherwise finish a second time.
		_isPlaying = false;
		if( _target != null && ! string.IsNullOrEmpty( _function ) ) {
			_target.SendMessage( _function, SendMessageOptions.DontRequireReceiver );
		}
		Destroy( gameObject );
	}
}
