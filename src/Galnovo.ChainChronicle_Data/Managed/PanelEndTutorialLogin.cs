using UnityEngine;

public class PanelEndTutorialLogin : MonoBehaviour
{
	public UITweener _tweenPanel;

	public UIButton _btnClose;

	public UIButton _btnGameStart;

	public UILabel _descLabel;

	public UILabel _titleLabel;

	public string _funcToCall;

	private PanelFacebook _panelFacebook;

	private GameObject _seqObj;

	private bool _isPlayingTween;

	private bool _markForDeletion;

	private Galnovo.ChainChronicle.FBState fbState;

	private void Start()
	{
		_isPlayingTween = false;
	}

	public void SetDelete(bool delete)
	{
		_markForDeletion = delete;
	}

	public void Initialize(GameObject seqObj)
	{
		_seqObj = seqObj;
		_funcToCall = _funcToCall ?? "CloseFacebookMessage";	// the prefab's value
		_tweenPanel.Play(true);
		_isPlayingTween = true;
		// Closing now destroys the panel once its tween finishes.
		_markForDeletion = true;
		Vector3 localPosition = base.transform.localPosition;
		localPosition.z = -5f;
		base.transform.localPosition = localPosition;
	}

	private void Update()
	{
		// Back is ignored while a tween plays, so it cannot close the panel again mid-animation.
		if (SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag() && !_isPlayingTween)
		{
			OnClose(base.gameObject);
		}
	}

	public void EnableInputs(bool enable)
	{
		_btnClose.isEnabled = enable;
		_btnGameStart.isEnabled = enable;
	}

	private void OnClose(GameObject button)
	{
		// Inputs stay off until TweenEventReceiver runs.
		EnableInputs(false);
		_tweenPanel.Play(false);
		_isPlayingTween = true;
		_seqObj.SendMessage(_funcToCall, false);
		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
	}

	private void OpenPanelFacebook()
	{
		EventTracker.TrackEvent("Post Tutorial", "Facebook Login Clicked", 1L);
		_seqObj.SendMessage(_funcToCall, true);
		EnableInputs(false);
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
	}

	private void CloseFacebookMessage(bool accept)
	{
		if (_panelFacebook != null)
		{
			Object.Destroy(_panelFacebook.gameObject);
		}
		// A refusal keeps the panel open and makes it usable again.
		if (accept)
		{
			_tweenPanel.Play(false);
			_isPlayingTween = true;
			_seqObj.SendMessage(_funcToCall, true);
			return;
		}
		EnableInputs(true);
	}

	private void TweenEventReceiver()
	{
		_isPlayingTween = false;
		// Only the end of the reverse (closing) tween destroys the panel, and only while marked;
		// the end of the opening tween re-enables the buttons.
		if (_tweenPanel.direction != AnimationOrTween.Direction.Forward && _markForDeletion)
		{
			_seqObj = null;
			Object.Destroy(base.gameObject);
		}
		else
		{
			EnableInputs(true);
		}
	}
}
