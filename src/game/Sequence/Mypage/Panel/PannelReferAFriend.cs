/*
 * Runs the enter-referrer-code flow. `PushReferAFriendInput` shows the code prompt and waits for
 * `PromptEnterCode.submitCallback`. A submitted code is checked with `addReferee`, which leads to
 * either the confirm prompt or an error dialog. Confirming calls `addReferee` again with the
 * stored id, and on success sets `ReferralSystemMgr.referrer`. Each handler unsubscribes itself.
 * Finishing hides this panel and raises `finishedReferralProgram`.
 */
using UnityEngine;


public class PannelReferAFriend : MonoBehaviour
{
    public delegate void ReferAFriendProgramFinished(bool p_ishandled);
    /// <summary>
    /// Static. `PanelReferral` subscribes before it opens this flow.
    /// </summary>
    public static event ReferAFriendProgramFinished finishedReferralProgram;
    [SerializeField]
    private GameObject _touchBlock;
    [SerializeField]
    private GameObject _referAFriendInput;
    [SerializeField]
    private GameObject _promptConfirmAFriend;

    private PanelCommonDialog _dialog;
    private bool _IsFbHandled;

    public bool FbHandled
    {
        set
        {
            _IsFbHandled = value;
        }

        get
        {
            return _IsFbHandled;
        }
    }

    private void Awake()
    {
        // as the prefab holds them: the prompts with their scripts, hidden with the touch block until pushed
        _referAFriendInput.GetComponent<PromptEnterCode>(); _promptConfirmAFriend.GetComponent<PromptConfirmFriend>();
        _touchBlock.SetActive(false); _referAFriendInput.SetActive(false); _promptConfirmAFriend.SetActive(false);
    }

    /// <summary>
    /// The event is raised without a null check, so a subscriber must exist when the flow ends.
    /// </summary>
    private void ReferralFinishedProgram()
    {
        this.gameObject.SetActive(false);
        _touchBlock.SetActive(false);
        finishedReferralProgram(_IsFbHandled);
    }

    public void PushReferAFriendInput()
    {
        SoundManager.GetSePlayer().PlaySE("SE_FIX");
        _touchBlock.SetActive(true);
        _referAFriendInput.SetActive(true);
        _referAFriendInput.GetComponent<UITweener>().Play(true);
        PromptEnterCode.submitCallback += CheckFriendID;
    }

    private void PushPromptConfirmAFriend(FriendInfo pFriendInfo)
    {
        _promptConfirmAFriend.GetComponent<PromptConfirmFriend>().UpdateUnitAvatar(pFriendInfo);
        _promptConfirmAFriend.SetActive(true);
        _promptConfirmAFriend.GetComponent<UITweener>().Play(true);
        _touchBlock.SetActive(true);
        PromptConfirmFriend.closeCallback += CloseConfirmReferrerCallback;
    }

    private void PushErrorDialog(string p_message)
    {
        _touchBlock.SetActive(true);
        GameObject panel = NGUITools.AddChild(this.gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
        panel.transform.localPosition = new Vector3(0, 0, -2);

        _dialog = panel.GetComponent<PanelCommonDialog>();
        // The dialog's OK button sends the message `PopErrorDialog` to this GameObject.
        _dialog.SetCommonDialog(gameObject, "PopErrorDialog", PanelCommonDialog.TitleType.CommonBase, Text.Get("Referral_Label19"), p_message, true, false);
        _dialog.SetOKButtonTxt("OK");
    }

    private void CallbackErrorBtn(bool p_bool)
    {
        PushReferAFriendInput();
    }

    public void CheckFriendID(string pFriendID, bool p_isSubmitted)
    {
        // Unsubscribes first, so each opening of the prompt handles one submission.
        PromptEnterCode.submitCallback -= CheckFriendID;
        if (p_isSubmitted)
        {
            // Kept so that the confirming request resends the same code.
            ReferralSystemMgr.instance.referrerID = pFriendID;
            // The last argument is true for this first lookup and false for the confirming call
            // below.
            DataManager.accessor.addReferee(delegate(DP_RESULT res, FriendInfo friendInfo, string message)
            {
                // Success is judged by whether a friend came back, not by `res`. When none does,
                // the server's message is shown.
                if (friendInfo != null)
                {
                    PushPromptConfirmAFriend(friendInfo);                   
                }
                else
                {
                    PushErrorDialog(message);
                }
           }, pFriendID, true);
        }
        else
        {
            ReferralFinishedProgram();
        }
    }

    public void CloseConfirmReferrerCallback(bool isConfirmed)
    {
        // The touch block is hidden before the confirming request goes out.
        _touchBlock.SetActive(false);
        PromptConfirmFriend.closeCallback -= CloseConfirmReferrerCallback;

        if (isConfirmed)
        {
            // Send a request to confirm this friend is the referrer.
            DataManager.accessor.addReferee(delegate (DP_RESULT res, FriendInfo friendInfo, string message) 
            {
                if (friendInfo != null)
                {
                    ReferralSystemMgr.instance.referrer = friendInfo;
                    ReferralFinishedProgram();
                }
                else
                {
                    PushErrorDialog(message);
                }
            }, ReferralSystemMgr.instance.referrerID, false);
        }
        else
        {
            ReferralFinishedProgram();
        }
    }

    /// <summary>
    /// Pressing OK on the error dialog ends the whole flow instead of going back to the input.
    /// </summary>
    private void PopErrorDialog()
    {
        if (_dialog != null)
        {
            _dialog.Dismiss(true);
            _dialog = null;
            ReferralFinishedProgram();
        }
    }   
}
