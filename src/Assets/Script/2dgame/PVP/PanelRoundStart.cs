/*
 * Runs a round's opening banner. Initialize shows "ready", plays a sound and starts the clock, and
 * Update does nothing until then. Update swaps to "fight" after _readyTime and destroys the whole
 * object once both times have passed.
 */
using UnityEngine;

public class PanelRoundStart : MonoBehaviour
{
	public UILabel		_txtRound;
	public UISprite		_sprReady;
	public UISprite		_sprFight;

	// seconds of "ready" and of "fight" (the battle counts 4 s before it starts)
	public float		_readyTime = 2.5f;
	public float		_fightTime = 1.0f;

	private float		_counter;
	private bool		_isPlaying;

	public void Initialize()
	{
		_txtRound.text = Text.Get( "PVP_RoundStart" );
		_sprReady.gameObject.SetActive( true );
		_sprFight.gameObject.SetActive( false );
		_counter = 0f;
		_isPlaying = true;
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
	}

	void Update()
	{
		if( ! _isPlaying ) {
			return;
		}
		_counter += Time.deltaTime;
		// The activeSelf test makes the swap happen once. With the defaults it fires at 2.5 s, and
		// destruction follows at 3.5 s.
		if( _counter >= _readyTime && ! _sprFight.gameObject.activeSelf ) {
			_sprReady.gameObject.SetActive( false );
			_sprFight.gameObject.SetActive( true );
			_txtRound.text = string.Empty;
		}
		if( _counter >= _readyTime + _fightTime ) {
			_isPlaying = false;
			Destroy( gameObject );
		}
	}
}
