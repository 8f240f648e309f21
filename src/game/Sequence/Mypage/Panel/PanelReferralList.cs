/*
 * Popup that lists the people who entered this player's referral code. Data arrives through
 * `SetFriendInfo`, either from `PanelReferral`'s first fetch or from this panel's own
 * `ServerCall`, and each arrival rebuilds the rows. Picking a sort in the drum roll, or toggling
 * hide-inactive, requests page 1 again with the current sort and inactive flag. Closing raises the
 * static `closeCallback` with whether a row was accepted, then runs `OnClose`.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelReferralList : TweenScalePrompt
{

    /// <summary>
    /// Sort keys sent to the server. Their order matches `_sortItems`, so a drum-roll index maps
    /// straight to a key.
    /// </summary>
    public const string SORT_NAME = "name";
    public const string SORT_RANK = "rank";
    public const string SORT_LASTPLAYED = "lastplayed";
    public const int DEFAULT_PAGE = 1;
    public const int DEFAULT_SORT_INACTIVE = 0;

    public delegate void CloseCallback(bool p_bwillSearch);
    /// <summary>
    /// Static, so a handler is shared across every instance. `PanelReferral` adds its handler when
    /// it opens the list and removes it on close.
    /// </summary>
    public static event CloseCallback closeCallback;

    [SerializeField]
    private UILabel _labelHasNoReferral;
    [SerializeField]
    private NGUIGridClipping _uiGrid;
    [SerializeField]
    private UILabel _sortLabel;
    [SerializeField]
    private UILabel _hideInactiveLabel;
    [SerializeField]
    private GameObject _blackBackground;
    [SerializeField]
    private UIButton    _btnRankSort;
    [SerializeField]
    private UIButton    _btnHideInactive;

    private List<GameObject> _tableItems;
    private UITweener _myTweener;
    private string _selection;
    private string _sortType = SORT_NAME;
    private ReferalData _referalData;
    private bool _sortInactive = false;
    private DrumRoll _drumRoll;
    /// <summary>
    /// Display names in the same order as the sort keys. Index 0, name, is the label shown at
    /// start.
    /// </summary>
    List<string> _sortItems;

    private void Awake()
    {
        _myTweener = GetComponent<UITweener>();
        _tableItems = new List<GameObject>();
        _sortItems = new List<string>();
        _sortItems.Add(Text.Get("PartyManager_1021"));
        _sortItems.Add(Text.Get("U_FriendlListItem_51"));
        _sortItems.Add(Text.Get("U_FriendlListItem_52"));

        _sortLabel.text = Text.Get("PartyManager_1021");
        _hideInactiveLabel.text = Text.Get("Referral_Label21");
    }

    /// <summary>
    /// Reached from the close button or from Escape. False tells the subscriber not to start a
    /// friend search.
    /// </summary>
    public void ReferalListOnClose(GameObject p_object)
    {
        if (closeCallback != null)
            closeCallback(false);
        OnClose();
    }

    /// <summary>
    /// Called by an accepted row, after that row has stored the friend id to search for.
    /// </summary>
    public void OnCloseFriendCallback()
    {
        if (closeCallback != null)
            closeCallback(true);
        OnClose();
    }

    public void SetFriendInfo(ReferalData p_info)
    {
        _referalData = p_info;
        PopulateList();
    }

    /// <summary>
    /// Clears first so that a refetch does not stack new rows on top of the old ones.
    /// </summary>
    private void PopulateList()
    {
        ClearList();
        // Expects `friendInfo` to be non-null, since its length is read.
        FriendInfo[] frinedInfo = _referalData.friendInfo;

        for (int i = 0; i < frinedInfo.Length; ++i)
        {
            // Each row is a fresh instance of the prefab, placed under the clipping grid.
            GameObject item = NGUITools.AddChild(_uiGrid.gameObject, Resources.Load("2D/Prefab/Friend/ReferralListV2") as GameObject);
            PanelReferralListItem comp = item.GetComponent<PanelReferralListItem>();
            comp.UpdateUnitAvatar(frinedInfo[i] );
            comp.SetPanelReferal(this);
            _tableItems.Add(item);
        }

        // With zero referees, the sort and hide buttons are disabled and the empty-list label
        // appears.
        bool isEnabled = frinedInfo.Length != 0;
        _btnRankSort.isEnabled = isEnabled;
        _btnHideInactive.isEnabled = isEnabled;

        _labelHasNoReferral.gameObject.SetActive(!isEnabled);
    }

    private void ClearList()
    {
        for (int i = 0; i < _tableItems.Count; i++)
        {
            Destroy(_tableItems[i]);
        }
        _tableItems.Clear();
    }

    private void OnSelectionChange()
    {
        // Placed at z -500 so that the drum roll sits in front of the list.
        GameObject panel = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_DrumRoll") as GameObject);
        panel.transform.localPosition = new Vector3(0, 0, -500);
        panel.name = "Panel_DrumRoll";
        _drumRoll = panel.GetComponent<DrumRoll>();
        // The drum roll reports the choice by sending the message `OnSelectSort` to this
        // GameObject. It always opens at index 0.
        _drumRoll.Initialize(_sortItems, 0, gameObject, "OnSelectSort");
        _blackBackground.SetActive(true);
    }

    private void OnSelectSort(DrumRollItem selectedItem)
    {
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

        int index = selectedItem.GetIndex();
        _drumRoll.Dismiss(false);

		_sortLabel.text = _sortItems[index];

        // The index picks the key, so index 1 gives "rank".
        string[] strType = new string[3] { SORT_NAME, SORT_RANK, SORT_LASTPLAYED };
        _sortType = strType[index];
        ServerCall(DEFAULT_PAGE, _sortType);

        _blackBackground.SetActive(false);
    }

    public string GetSortType()
    {
        return _sortType;
    }

    private void Update()
    {
        // Repositions every frame, so rows that were added or destroyed settle without an explicit
        // call.
        _uiGrid.Reposition();

        // Escape, which is the Android back key, closes the list like the close button does.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ReferalListOnClose(null);
        }
    }

    public void ServerCall(int p_page, string p_sort)
    {
        SoundManager.GetSePlayer().PlaySE("SE_FIX");

        DataManager.accessor.getRefereeList(delegate(DP_RESULT res, ReferalData friendInfo)
        {
            if (res == DP_RESULT.OK || res == DP_RESULT.ERR_API_NOT_MODIFIED)
            {
                SetFriendInfo(friendInfo);
            }
        }, p_page, p_sort, GetSortInactive());
    }

    private void OnActivate()
    {
        // Flips the hide-inactive state, swaps the label text and refetches page 1.
        _sortInactive = !_sortInactive;

        if (_sortInactive)
        {
            _hideInactiveLabel.text = Text.Get("Referral_Label22");
        }
        else
        {
            _hideInactiveLabel.text = Text.Get("Referral_Label21");
        }

        ServerCall(DEFAULT_PAGE, GetSortType());
    }

    public ReferalData GetReferalData()
    {
        return _referalData;
    }

    /// <summary>
    /// Inverted: 0 is sent while hiding inactive referees, 1 otherwise. After the first toggle the
    /// server receives 0.
    /// </summary>
    public int GetSortInactive()
    {
        return _sortInactive ? 0 : 1;
    }
}
