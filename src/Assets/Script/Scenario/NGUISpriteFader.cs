/*
 * Drives one sprite's alpha. FadeIn, FadeOut, Hide and SetVisible set the state, and Update
 * advances a running fade each frame, waiting out the delay before lerping. Awake falls back to
 * the UISprite on the same object when none is assigned.
 */
using UnityEngine;

// Fades one sprite in or out over time, after a delay.
public class NGUISpriteFader : MonoBehaviour
{
	public UISprite		_sprite;

	private float		_from;
	private float		_to;
	private float		_duration;
	private float		_delay;
	private float		_counter;
	private bool		_isFading;

	void Awake()
	{
		if( _sprite == null ) {
			_sprite = GetComponent<UISprite>();
		}
	}

	public void FadeIn( float duration, float delay )
	{
		StartFade( 0f, 1f, duration, delay );
	}

	public void FadeOut( float duration, float delay )
	{
		// Starts from the current alpha, so it can take over a half-finished fade in without a
		// visible jump.
		StartFade( _sprite.alpha, 0f, duration, delay );
	}

	public void Hide()
	{
		_isFading = false;
		_sprite.alpha = 0f;
		_sprite.enabled = false;
	}

	public void SetVisible()
	{
		_isFading = false;
		_sprite.alpha = 1f;
		_sprite.enabled = true;
	}

	public bool IsFading()
	{
		return _isFading;
	}

	void Update()
	{
		if( ! _isFading ) {
			return;
		}
		_counter += Time.deltaTime;
		if( _counter < _delay ) {
			return;
		}
		// A zero or negative duration jumps straight to the target alpha once the delay has
		// passed.
		float t = ( _duration > 0f ) ? Mathf.Clamp01( ( _counter - _delay ) / _duration ) : 1f;
		_sprite.alpha = Mathf.Lerp( _from, _to, t );
		if( t >= 1f ) {
			_isFading = false;
			_sprite.enabled = _to > 0f;
		}
	}

	private void StartFade( float from, float to, float duration, float delay )
	{
		_from = from;
		_to = to;
		_duration = duration;
		_delay = delay;
		_counter = 0f;
		_isFading = true;
		_sprite.enabled = true;
		_sprite.alpha = from;
	}
}
