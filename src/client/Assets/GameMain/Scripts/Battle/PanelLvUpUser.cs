using UnityEngine;

public class PanelLvUpUser : MonoBehaviour
{
	public UILabel		_txtLvPrev;
	public UILabel		_txtLvNow;
	public UILabel		_txtStamina;
	public UILabel		_txtCost;
	public UILabel		_txtFriendMax;

	// time before a touch is accepted
	public float		_waitTime = 1.0f;

	private float		_counter;
	private bool		_isShowing;
	private bool		_isDone;
	private float		_lastTapTime = -1f;

	public void SetLevelUpInfo( daBattleEarning earning )
	{
		_txtLvPrev.text = earning.prevLv.ToString();
		_txtLvNow.text = earning.nowLv.ToString();
		_txtStamina.text = earning.prevStamina + " > " + earning.nowStamina;
		_txtCost.text = earning.prevCost + " > " + earning.nowCost;
		_txtFriendMax.text = earning.prevFriendMax + " > " + earning.nowFriendMax;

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
		FingerGestures.OnFingerTap += LvUpUser_OnFingerTap;
	}

	void OnDisable()
	{
		FingerGestures.OnFingerTap -= LvUpUser_OnFingerTap;
	}

	private void LvUpUser_OnFingerTap( int fingerIndex, Vector2 fingerPos )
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
