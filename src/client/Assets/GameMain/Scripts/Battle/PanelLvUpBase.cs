using UnityEngine;

// a level-up panel: shown until a touch after _waitTime (PanelLvUpUser, PanelLvUpChara)
public class PanelLvUpBase : MonoBehaviour
{
	// time before a touch is accepted
	public float		_waitTime = 1.0f;

	private float		_counter;
	private bool		_isShowing;
	private bool		_isDone;
	private float		_lastTapTime = -1f;

	protected void StartShowing()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		_counter = 0f;
		_isShowing = true;
		_isDone = false;
	}

	public bool IsDone()
	{
		return _isDone;
	}

	void Update()
	{
		if( ! _isShowing ) {
			return;
		}
		if( _counter < _waitTime ) {
			_counter += Time.deltaTime;
			if( _counter >= _waitTime ) {
				SequenceManager.ShowTouchPlease( true );
			}
		}
	}

	void OnClick()
	{
		Tap();
	}

	void OnEnable()
	{
		FingerGestures.OnFingerTap += LvUp_OnFingerTap;
	}

	void OnDisable()
	{
		FingerGestures.OnFingerTap -= LvUp_OnFingerTap;
	}

	private void LvUp_OnFingerTap( int fingerIndex, Vector2 fingerPos )
	{
		Tap();
	}

	// a touch on the screen (one per frame)
	private void Tap()
	{
		if( _lastTapTime == Time.time ) {
			return;
		}
		_lastTapTime = Time.time;
		if( ! _isShowing || _counter < _waitTime ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		SequenceManager.ShowTouchPlease( false );
		_isShowing = false;
		_isDone = true;
	}
}
