/*
 * Pause menu shown during battle. Initialize stores the sequence object and plays the panel tween
 * forward. A choice (resume, option, give up, or the Android back key as resume) plays the tween
 * backward and sends the chosen MenuOption by SendMessage to the method named by _funcToCall on
 * that object. When the backward tween ends, the panel destroys itself.
 */
using UnityEngine;

public class PanelBattleMenu : MonoBehaviour {
	public UITweener _tweenPanel;

	public UIButton _btnGiveup;
	public UIButton _btnResume;
	public UIButton _btnQuickOptions;

	private GameObject	_seqObj;
	/// <summary>
	/// Name of the method on the sequence object that receives the MenuOption chosen here.
	/// </summary>
	public string _funcToCall;
	private PanelWebDialog	_webDialog;
	/// <summary>
	/// Set by the first choice, so any later button or back-key press is ignored while the panel
	/// closes.
	/// </summary>
	private bool _isDecided;
	private bool _isPlayingTween;
	public enum MenuOption
	{
		Resume,
		Option,
		Giveup,
	}
	void Start()
	{
		_webDialog = null;
		_isDecided = false;
		_isPlayingTween = false;
	}
	public void Initialize( GameObject seqObj )
	{
		_seqObj = seqObj;
		_tweenPanel.eventReceiver = gameObject; _tweenPanel.callWhenFinished = "TweenEventReceiver";	// as the prefab set it
		_tweenPanel.Play( true );
		_isPlayingTween = true;

		Vector3 pos = transform.localPosition;
		transform.localPosition = pos;
	}
	void Update()
	{
		// The back key resumes only once the opening tween has finished and no global input block
		// is active.
		if( SequenceManager.IsAndroidBack() 
		    && !SequenceManager.GetBlockFlag() 
		    && !_isPlayingTween )
		{
			Accept();
		}
	}
	private void EnableInputs( bool enable )
	{
		_btnGiveup.isEnabled = enable;
		_btnResume.isEnabled = enable;
		_btnQuickOptions.isEnabled = enable;
	}
	private void Decline()
	{
		if( _isDecided ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );

		_tweenPanel.Play(false);
		_isPlayingTween = true;

		_seqObj.SendMessage( _funcToCall, MenuOption.Giveup );

		EnableInputs( false );
		_isDecided = true;
	}
	private void Accept()
	{
		if( _isDecided ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );

		_tweenPanel.Play(false);
		_isPlayingTween = true;

		_seqObj.SendMessage( _funcToCall, MenuOption.Resume );

		EnableInputs( false );
		_isDecided = true;
	}
	private void Option()
	{
		if( _isDecided ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );

		_tweenPanel.Play(false);
		_isPlayingTween = true;

		_seqObj.SendMessage( _funcToCall, MenuOption.Option );

		EnableInputs( false );
		_isDecided = true;
	}
	void TweenEventReceiver()
	{
		_isPlayingTween = false;
		if( _tweenPanel.direction != AnimationOrTween.Direction.Forward ) {
			_seqObj = null;
			gameObject.SetActive( false );
			GameObject.Destroy( gameObject );
		}		
	}
}
