/*
 * Runs the referral panel on the my page screen. It slides the panel in and out with its tweener,
 * and it picks which state the code controller shows. It also opens the referee list after
 * fetching it from the server, and it starts the enter-code flow. `_isPanelIn` keeps `BringIn` and
 * `Dismiss` from replaying their tweens. Handlers attach to the static events
 * `PanelReferralList.closeCallback` and `PannelReferAFriend.finishedReferralProgram`. When the
 * list closes, `CloseReferralListCallback` can send the friend sequence to search for the referrer
 * picked in the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelReferral : MonoBehaviour
{
    /// <summary>
    /// True between `BringIn` and `Dismiss`. Each of them returns early when the panel is already
    /// in the state it would set.
    /// </summary>
    private bool _isPanelIn;
    private UITweener _myTweener;
    private PanelCommonDialog _dialog;

    [SerializeField]
    private GameObject _referalList;
    [SerializeField]
    private GameObject _blackLayer;
    [SerializeField]
    private SeqFriend _seqfriend;
    [SerializeField]
    private UILabel _friendName;
    [SerializeField]
    private UILabel _referralFriendDesc;
    [SerializeField]
    private GameObject _infoButton;
    [SerializeField]
    private PanelReferralCodeController _referalCodeController;
    [SerializeField]
    private RewardsInfo[] _referralRewards;
    [SerializeField]
    private PannelReferAFriend _panelReferAFriend;

    /// <summary>
    /// Set once the referee list has been fetched and shown. It is cleared half a second after the
    /// list closes, and it is readable through `ReferralListActive`.
    /// </summary>
    private bool _isReferralListActive;
    public bool ReferralListActive
    {
        get
        {
            return _isReferralListActive;
        }
    }

    void Awake()
    {
        _isReferralListActive = false;
        _isPanelIn = false;
        _myTweener = GetComponent<UITweener>();
        _referalList.SetActive(false); _blackLayer.SetActive(false); _panelReferAFriend.gameObject.SetActive(false); // hidden in the prefab until opened
    }

    /// <summary>
    /// An expired referral wins over a known referrer, and it greys out every reward cell. With
    /// neither, the controller shows the days left and the enter-code button.
    /// </summary>
    private void UpdateReferrerUIInfo()
    {
        if (ReferralSystemMgr.instance.referralIsExpired)
        {
            _referalCodeController.ActiveExpiredOn();
            foreach (RewardsInfo info in _referralRewards)
            {
                info.SetRewardsDisable();
            }
        }
        else if (ReferralSystemMgr.instance.referrer != null)
        {
            // A referrer is present on this branch, so `UpdateName` can read its name.
            _referalCodeController.ActivatReferralOn();
            UpdateName();
        }
        else
        {
            _referalCodeController.ActivatExpireOn();
        }
    }

    /// <summary>
    /// Plays the tween in reverse but leaves the GameObject active. The info button is hidden at
    /// once instead of waiting for the tween.
    /// </summary>
    public void Dismiss()
    {
        if (!_isPanelIn)
            return;

        _myTweener.Play(false);
        _isPanelIn = false;
        _infoButton.SetActive(false);
    }

    public void BringIn(SeqFriend.SortType sortType)
    {
        if (_isPanelIn)
            return;

        // Activated before the state refresh and the tween, because both work on children of this
        // object.
        gameObject.SetActive(true);
        UpdateReferrerUIInfo();
        _myTweener.Play(true);
        _isPanelIn = true;

        if (ReferralSystemMgr.instance.referrer != null)
            UpdateName();

        _infoButton.SetActive(true);
    }

    /// <summary>
    /// The black layer blocks input while the request is pending. It stays up while the list is
    /// open, and it is hidden again if the request fails.
    /// </summary>
    public void OnReferralLIstClick()
    {
        SoundManager.GetSePlayer().PlaySE("SE_FIX");

        _blackLayer.SetActive(true);

        // `ERR_API_NOT_MODIFIED` counts as success, and the returned data still fills the list.
        // The request asks for page 1, sorted by name, with 0 as the inactive flag.
        DataManager.accessor.getRefereeList(delegate(DP_RESULT res, ReferalData friendInfo)
        {
            if (res == DP_RESULT.OK || res == DP_RESULT.ERR_API_NOT_MODIFIED)
            {
                _isReferralListActive = true;
                _referalList.SetActive(true);
                _referalList.GetComponent<UITweener>().Play(true);
                _referalList.GetComponent<PanelReferralList>().SetFriendInfo(friendInfo);
                // `CloseReferralListCallback` removes itself, so each successful open adds exactly
                // one handler and the close after it removes it.
                PanelReferralList.closeCallback += CloseReferralListCallback;
            }
            else
            {
                _blackLayer.SetActive(false);
            }
        }, 1, PanelReferralList.SORT_NAME, 0);
    }

    private void DissmisDialog()
    {
        if (_dialog != null)
        {
            _dialog.Dismiss();
        }
    }

    /// <summary>
    /// `p_confirm` is true when a list row was accepted. That row stored its friend id in
    /// `searchReferrerID`, which is then looked up through the friend sequence's search.
    /// </summary>
    public void CloseReferralListCallback(bool p_confirm)
    {
        if (p_confirm)
        {
            _seqfriend.OnClickFriendSearch();
            _seqfriend.OnFelloplayFriend(ReferralSystemMgr.instance.searchReferrerID);
        }
        _blackLayer.SetActive(false);
        // Keeps `ReferralListActive` true for 0.5 seconds after the list closes.
        StartCoroutine(DelayActiveReferral());
        PanelReferralList.closeCallback -= CloseReferralListCallback;
    }

    IEnumerator DelayActiveReferral()
    {
        yield return new WaitForSeconds(0.5f);
        _isReferralListActive = false;
    }

    /// <summary>
    /// Shows the enter-code flow. When the flow finishes, the referrer state is redrawn through
    /// `HandlefinishedReferralProgram`.
    /// </summary>
    private void OnEnterCodeClick(GameObject p_obj)
    {
        _panelReferAFriend.gameObject.SetActive(true);
        _panelReferAFriend.PushReferAFriendInput();
        PannelReferAFriend.finishedReferralProgram += HandlefinishedReferralProgram;
    }

    /// <summary>
    /// The flag is ignored. The state is re-read so that a referrer set by the flow appears.
    /// </summary>
    private void HandlefinishedReferralProgram(bool p_ishandled)
    {
        UpdateReferrerUIInfo();
    }

   
    /// <summary>
    /// Needs a non-null referrer. The avatar and the name label are both filled from it.
    /// </summary>
    private void UpdateName()
    {
        _referalCodeController.Avatar.Initialize(ReferralSystemMgr.instance.referrer);
        _referalCodeController.SetName(ReferralSystemMgr.instance.referrer.name);
    }

    private void PostOnFB()
    {
        ReferralSystemMgr.instance.Feed();
    }

    private void PostInTwitter()
    {
        ReferralSystemMgr.instance.Tweet();
    }
}
