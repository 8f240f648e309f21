/*
 * In-battle sound and effect settings panel. Initialize loads the BGM, SE and voice volumes from
 * PlayerPrefs into the sliders and shows each one as a step from 0 to 10; it also reads the effect
 * toggle from the player's option flags. Slider callbacks apply each volume to the sound players
 * at once. Closing, by button or by the Android back key, saves the volumes, calls
 * updateOptionFlag, plays the closing tween and sends false to the sequence object. The panel
 * destroys itself when that tween ends.
 */
using UnityEngine;

public class PanelBattleOptions : MonoBehaviour {
	public UITweener _tweenPanel;

	public UIButton _btnClose;

	public string _funcToCall;

	private GameObject	_seqObj;
	private bool _isDecided;
	private bool _isPlayingTween;

	public UISlider _volBGM;
	public UISlider _volSE;
	public UISlider _volVoice;

	public UILabel _volBGMLabel;
	public UILabel _volSELabel;
	public UILabel _volVoiceLabel;

	/// <summary>
	/// Last displayed volume step, round(value × 10); labels and sound are updated only when this
	/// step changes.
	/// </summary>
	private int _curBGMVol;
	private int _curSEVol;
	private int _curVoiceVol;
	
	public UILabel _labelOnEffects;
	public UIButton _btnOnEffect;
	private bool onEffect;
	readonly Color _colDisable = new Color( 0.19f, 0.07f, 0, 1 );
	readonly Color _colEnable = new Color( 0.23f, 0.23f, 0.23f, 1 );

	void Start()
	{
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
		
		//読み取りを行う
		onEffect = DataManager.user.player.CheckOptionFlag( OPTION_FLAGS.ON_EFFECT );
		UpdateEffectButton();

		float bgm = PlayerPrefs.GetFloat( "BGMVol" );
		float se = PlayerPrefs.GetFloat( "SEVol" );
		float voice = PlayerPrefs.GetFloat ( "VoiceVol" );

		_volBGM.sliderValue = bgm;
		_volSE.sliderValue = se;
		_volVoice.sliderValue = voice;

		// Example: a stored 0.46 becomes 4.6 and rounds to step 5.
		_curBGMVol = (int)Mathf.Round( bgm * 10.0f );
		_curSEVol = (int)Mathf.Round ( se * 10.0f );
		_curVoiceVol = (int)Mathf.Round ( voice * 10.0f );

		_volBGMLabel.text = _curBGMVol.ToString();
		_volSELabel.text = _curSEVol.ToString();
		_volVoiceLabel.text = _curVoiceVol.ToString();
	}
	public void SaveSetting()
	{
		// Without the accessor nothing is saved, not even the PlayerPrefs volumes.
		if (DataManager.accessor == null) {
			return;
		}
		
		PlayerPrefs.SetFloat("BGMVol", _volBGM.sliderValue);
		PlayerPrefs.SetFloat("SEVol", _volSE.sliderValue);
		PlayerPrefs.SetFloat("VoiceVol", _volVoice.sliderValue);
		PlayerPrefs.Save ();

		// The progress icon stays up until the callback of updateOptionFlag runs.
		SequenceManager.ShowProgressIconNonBlock(true);
		DataManager.accessor.updateOptionFlag(res => 
		                                      {
			SequenceManager.ShowProgressIconNonBlock(false);
		});		
	}
	void Update()
	{
		if( SequenceManager.IsAndroidBack() 
		    && !SequenceManager.GetBlockFlag() 
		    && !_isPlayingTween )
		{
			Close();
		}
	}
	private void EnableInputs( bool enable )
	{
		_btnClose.isEnabled = enable;
	}
	private void Close()
	{
		if( _isDecided ) {
			return;
		}
		// Saving comes before the close, so the values set on this panel are written even if the
		// back key closed it.
		SaveSetting();
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );

		_tweenPanel.Play(false);
		_isPlayingTween = true;

		// Sends false to the method named by _funcToCall on the sequence object.
		_seqObj.SendMessage( _funcToCall, false );

		EnableInputs( false );
		_isDecided = true;
	}
	public void OnBGMSliderChange(float vol)
	{
		int newVol = (int)Mathf.Round(vol * 10.0f);
		if (_curBGMVol != newVol)
		{
			_curBGMVol = (int)Mathf.Round(vol * 10.0f);
			_volBGMLabel.text = _curBGMVol.ToString();
			_volBGM.sliderValue = vol;
			SoundManager.GetBgmPlayer().SetUserBGMVolume( vol );
		}
	}
	public void OnSESliderChange(float vol)
	{
		int newVol = (int)Mathf.Round(vol * 10.0f);
		// Dragging from 0.46 to 0.49 stays at step 5 and does nothing. Reaching 0.56 moves to step
		// 6, which updates the label and volume and plays a touch sound as a sample.
		if (_curSEVol != newVol)
		{
			_curSEVol = newVol;
			_volSELabel.text = _curSEVol.ToString();
			_volSE.sliderValue = vol;
			SoundManager.GetSePlayer().SetUserSEVolume(vol);
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH",1.0f,false);
		}
	}
	public void OnVoiceSliderChange(float vol)
	{
		int newVol = (int)Mathf.Round(vol * 10.0f);
		if (_curVoiceVol != newVol)
		{
			_curVoiceVol = newVol;
			_volVoiceLabel.text = _curVoiceVol.ToString();
			_volVoice.sliderValue = vol;
			SoundManager.GetSePlayer().SetUserVoiceVolume(vol);
		}
	}


	/// <summary>
	/// Only the backward tween destroys the panel; when the opening tween ends it just clears the
	/// busy flag, so the back key starts working.
	/// </summary>
	void TweenEventReceiver()
	{
		_isPlayingTween = false;
		if( _tweenPanel.direction != AnimationOrTween.Direction.Forward ) {
			_seqObj = null;
			gameObject.SetActive( false );
			GameObject.Destroy( gameObject );
		}		
	}
	
	void UpdateEffectButton() {
		_btnOnEffect.UpdateColor (onEffect, true);
		// The label picks one of two localized texts depending on onEffect.
		_labelOnEffects.text = onEffect ?  Text.Get("U_PanelSoundSetting_159") : Text.Get("U_PanelSoundSetting_158");
	}
	
	void SelectPerformance(GameObject obj) {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// Toggles the flag and stores it both in the player's option flags and as 1 or 0 under the
		// OnEffect PlayerPrefs key, then refreshes the button.
		onEffect = !onEffect;
		DataManager.user.player.SetOptionFlag( OPTION_FLAGS.ON_EFFECT, onEffect );
		PlayerPrefs.SetInt("OnEffect", onEffect == true ? 1 : 0);
		UpdateEffectButton ();
	}
}
