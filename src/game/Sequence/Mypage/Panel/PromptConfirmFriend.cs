/*
 * Prompt that shows the friend found for an entered code. `OnOK` marks the choice as confirmed.
 * When the scale tween ends at zero, the prompt hides itself and raises the static `closeCallback`
 * with that choice. `UpdateUnitAvatar` resets the flag, so a reused prompt starts unconfirmed.
 */
using UnityEngine;

public class PromptConfirmFriend : TweenScalePrompt
{
    public delegate void CloseCallback(bool isConfirmed);
    public static event CloseCallback closeCallback;

    [SerializeField]
    private GameObject _friendUnitAvatar;
    [SerializeField]
    private UILabel _friendName;
    [SerializeField]
    private UILabel _rankLabel;

    private bool isConfirmed = false;

    public void UpdateUnitAvatar(FriendInfo pFriendInfo)
    {
        isConfirmed = false;
        _friendUnitAvatar.GetComponent<UnitAvatar>().Initialize(pFriendInfo);
        _friendName.text = pFriendInfo.name;
        _rankLabel.text = pFriendInfo.lv.ToString();
    }

    public override void OnOK()
    {
        base.OnOK();
        isConfirmed = true;
    }

    public override void TweenCallback()
    {
        base.TweenCallback();
        // Only the fully closed state, with both axes at 0, ends the prompt. The end of the
        // opening tween is ignored.
        if (transform.localScale.x == 0) 
        {
            if (transform.localScale.y == 0)
            {
                gameObject.SetActive(false);
                if (closeCallback != null)
                    closeCallback(isConfirmed);
            }
        }
    }
}
