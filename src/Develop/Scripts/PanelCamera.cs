using UnityEngine;

// Photo mode of the character info: slides in over the card, snap / back buttons.
public class PanelCamera : MonoBehaviour
{
	public GameObject	_nullPanel;
	public UITweener	_tweenSlide;
	public UIButton		_btnSnap;
	public UIButton		_btnBack;

	// the character info that receives CameraSnap / CameraBack
	public GameObject	_target;

	private bool		_isIn;

	void Awake()
	{
		_isIn = false;
		_nullPanel.SetActive( false );
	}

	// in: true slides the panel in, false out
	void SlidePanel( bool slideIn )
	{
		_isIn = slideIn;
		if( slideIn ) {
			_nullPanel.SetActive( true );
		}
		_btnSnap.isEnabled = slideIn;
		_btnBack.isEnabled = slideIn;
		if( _tweenSlide != null ) {
			_tweenSlide.Play( slideIn );
		}
		if( ! slideIn ) {
			_nullPanel.SetActive( false );
		}
	}

	private void OnClickSnap()
	{
		if( ! _isIn ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		GetTarget().SendMessage( "CameraSnap", SendMessageOptions.DontRequireReceiver );
	}

	private void OnClickBack()
	{
		if( ! _isIn ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		GetTarget().SendMessage( "CameraBack", SendMessageOptions.DontRequireReceiver );
	}

	private GameObject GetTarget()
	{
		if( _target != null ) {
			return _target;
		}
		return ( transform.parent != null ) ? transform.parent.gameObject : gameObject;
	}
}
