using UnityEngine;
using System;

public class PromptEnterCode : TweenScalePrompt
{
    public delegate void SubmitCallback(string friendID, bool p_onSubmit);
    public static event SubmitCallback submitCallback;

    // Reference.
    [SerializeField]
    private UIInput      _inputField;

    // Local value.
    private string      _defaultLabel;
    private bool        _isSubmitted;

    public override void OnOK()
    {
        OnSubmit(_inputField.text);
    }

    public void OnSubmit(string pInput)
    {
        // Text identical to what was shown at full open is ignored, and the prompt stays open.
        if (!_inputField.text.Equals(_defaultLabel))
        {
            OnClose();
            _isSubmitted = true;
        }
    }

    // When fully opened, remember the default text; when fully closed,
    // pass the entered code to the subscriber and reset the input.
    public override void TweenCallback()
    {
        base.TweenCallback();
        if (transform.localScale.x == 1 && transform.localScale.y == 1)
            _defaultLabel = _inputField.text;

        // Without a subscriber nothing happens here: the prompt stays active and the input keeps
        // its text.
        if (transform.localScale.x == 0 && transform.localScale.y == 0 && submitCallback != null)
        {
			submitCallback(_inputField.text, _isSubmitted);
            // Cleared so a later cancel isn't reported as a submission.
            _isSubmitted = false;
            _inputField.text = _defaultLabel;
            gameObject.SetActive(false);
        }
    }
}
