/*
 * Drives the panel where the player picks a helper before a quest or raid, as a state machine held
 * in _state. Initialize decides whether cached helper and friend data can be reused; if not,
 * Update sees QueryList and starts two chained server requests whose callbacks either ask for the
 * list to be built or open a retry-or-exit error window. Building the list loads icon textures,
 * adds one item per helper and sorts friends ahead of others by the chosen key. Picking a helper
 * opens a party check panel, and deciding there stores the party index, the helper and the sort
 * type for the battle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PanelHelperSelect : MonoBehaviour
{
    /// <summary>
    /// Values are the order that OnClickDisp cycles through, and each value is also the digit in
    /// the sort icon sprite name, so Hp (2) shows "main_gui_sort_02". Max is only the wrap bound.
    /// </summary>
    public enum eSortType
    {
        Time = 0,
        Attack,
        Hp,
        Level,
        Username,
        Rank,
        Job,

        Max
    }

    /// <summary>
    /// Which stat each list item shows; only Attack and Hp sorting select their own stat, and every
    /// other sort shows Level.
    /// </summary>
    public enum eInfoType
    {
        Level = 0,
        Hp,
        Attack,
        
        Max
    }

    /// <summary>
    /// Network states (UpdateFriendList, UpdateHelperList) and FadeWait are set while a callback is
    /// pending, so the click handlers, which only act in SelectHelper, CheckParty or CheckChara,
    /// ignore input in the meantime.
    /// </summary>
    public enum eHelperSelectState
    {
        Disable = 0,
        QueryList,
        CheckError,
        UpdateFriendList,
        UpdateHelperList,
        SelectHelper,
        CheckParty,
        CheckChara,
        Decide,
        Exit,
        FadeWait,
        Max
    }

    /// <summary>
    /// Indexed by a character's jobtype to give its rank in Job sorting: jobtype 4 maps to 1, so it
    /// sorts right after jobtype 0 and ahead of jobtypes 1 to 3.
    /// </summary>
    private static readonly int[] _jobSort = new int[] { 0, 2, 3, 4, 1 };

    private readonly string[] _sortTxt = new string[5] { Text.Get("SeqFriend_672"), Text.Get("SeqFriend_673"), Text.Get("SeqFriend_674"), Text.Get("SeqFriend_675"), Text.Get("SeqFriend_676") };
    private readonly string _helperInfo = Text.Get("U_Panel_HelperSelect_64");
    private readonly string _spGuestInfo = Text.Get("PanelHelperSelect_v2_499");

    public GameObject _rootObject = null;
    public UIDraggablePanel _listPanel = null;
    public NGUIGridClipping _helperListRoot = null;
    public UITweener _tweener = null;
    public UIButton _btnExit = null;
    public GameObject _btnSort = null;
    public UILabel _txtSortType = null;
    public UISprite _spriteSortType = null;
    public GameObject _fixedHelperInfo = null;
    public UILabel _infoTxt = null;

    private PanelHelperSelect.eHelperSelectState _state = PanelHelperSelect.eHelperSelectState.Disable;
    private PanelHelperSelect.eSortType _sortType = PanelHelperSelect.eSortType.Time;

    private MapTextureManager _texManager;
    private List<HelperInfoItem> _helperItems;

    private GameObject _charaInfoObj = null;
    private PanelPartyCheck _panelParty = null;

    /// <summary>
    /// Set by Initialize or the helper-list callback and consumed once in Update, so the list is
    /// built on the main loop rather than inside a network callback.
    /// </summary>
    private bool _reqCreateList = false;
    /// <summary>
    /// True when the quest supplies a fixed helper; the list then holds a single item built from
    /// the quest data and sorting is turned off.
    /// </summary>
    private bool _existFixedHelper = false;

    private QuestDigest _selectedQuest;
    private BossParam _selectedRaid;

    /// <summary>
    /// Only the list is created here; _texManager is looked up on first use in LoadAllCharaIcons.
    /// </summary>
    private void Awake()
    {
        _texManager = null;
        _helperItems = new List<HelperInfoItem>();
        _state = PanelHelperSelect.eHelperSelectState.Disable;
        _reqCreateList = false;
        _existFixedHelper = false;

        _charaInfoObj = null;
        _rootObject.SetActive(false);
    }

    private void Update()
    {
        // QueryFriendList moves the state to UpdateFriendList at once, so this starts only one
        // request; a retry from the error window sets QueryList again and the next frame
        // re-queries.
        if (_state == eHelperSelectState.QueryList)
        {
            QueryFriendList();
        }

        if (_reqCreateList == true)
        {
            LoadAllCharaIcons();
            CreateHelperList();
            _reqCreateList = false;
        }

        // The back key maps to the cancel action of whichever view is open: the helper list, the
        // party check, or the character info.
        if (SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag())
        {
            if (_state == PanelHelperSelect.eHelperSelectState.SelectHelper)
            {
                // The exit button is disabled during tutorials and while dismissing, so back is
                // ignored then too.
                if (_rootObject.activeSelf == true && _btnExit.isEnabled == true)
                {
                    OnClickHelperSelectExit();
                }
            }
            else if (_state == PanelHelperSelect.eHelperSelectState.CheckParty)
            {
                if (_panelParty != null && _panelParty.IsExitBtnActive() == true)
                {
                    this.OnClickPartyCancel();
                }
            }
            else if (_state == PanelHelperSelect.eHelperSelectState.CheckChara)
            {
                if (_charaInfoObj != null)
                {
                    SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
                    OnClickExit();
                }
            }
        }
    }

    public void Initialize(QuestDigest selectedQuest)
    {
        Initialize(selectedQuest, null);
    }

    public void Initialize(BossParam selectedRaid)
    {
        Initialize(null, selectedRaid);
    }

    /// <summary>
    /// Always clears existing items first, so calling this again rebuilds the list from scratch.
    /// Passing both arguments null leaves no fixed helper.
    /// </summary>
    public void Initialize(QuestDigest selectedQuest, BossParam selectedRaid)
    {
        DestroyItems();
        _helperListRoot.Initialize(true);

        _selectedQuest = selectedQuest;
        _selectedRaid = selectedRaid;
        _existFixedHelper = false;

        if (_selectedQuest != null)
            _existFixedHelper = _selectedQuest.isExistFixedHelper;

        // A fixed helper forces Level sort and hides the sort button, which also makes
        // CreateHelperList skip SortHelperList.
        if (_existFixedHelper == true)
        {
            _fixedHelperInfo.SetActive(true);
            _infoTxt.text = _spGuestInfo;
            _btnSort.SetActive(false);
            _sortType = eSortType.Level;
        }
        else
        {
            _fixedHelperInfo.SetActive(false);
            _infoTxt.text = _helperInfo;
            _btnSort.SetActive(true);

            // PlayerPrefs.GetInt returns 0 when the key is absent, giving Time sorting; the value
            // is written back in OnClickPartyDecide.
            int typeIndex = PlayerPrefs.GetInt("HelperSortType");
            _sortType = (eSortType)typeIndex;
        }

        int serverTime = DataManager.getServerTime();
        // Because && binds tighter than ||, a missing or expired friend list triggers a query even
        // when a fixed helper exists, while a missing or expired helper list only does so without
        // one.
        if (_existFixedHelper == false &&
             (DataManager.battle.helper == null || DataManager.battle.helperValidTime < serverTime) ||
             (DataManager.user.friendList == null || DataManager.user.FriendListExpire < serverTime) )
        {
            _state = PanelHelperSelect.eHelperSelectState.QueryList;
        }
        else
        {
            // Cached data is still valid, so the list is built next frame with no request.
            _state = PanelHelperSelect.eHelperSelectState.SelectHelper;
            _reqCreateList = true;
        }
    }

    /// <summary>
    /// Builds the error window text from fixed text keys, choosing a different closing line in
    /// tutorials, and appends the numeric result code, for example "(Err:3)".
    /// </summary>
    private string networkErrorString(DP_RESULT result)
    {
        string text = Text.Get("PanelHelperSelect_705");
        text += Text.Get("PanelHelperSelect_706");
        text += Text.Get("PanelHelperSelect_707");
        if (SequenceManager.IsTutorial() == true)
            text += Text.Get("PanelHelperSelect_708");
        else
            text += Text.Get("PanelHelperSelect_709") + Text.Get("PanelHelperSelect_710");

        text += "\n(Err:" + (int)result + ")";
        return text;
    }

    /// <summary>
    /// First of the two chained requests; success or not-modified goes on to QueryHelperList, and
    /// anything else shows the error window.
    /// </summary>
    public void QueryFriendList()
    {
        SequenceManager.ShowProgressIcon(true);

        _state = PanelHelperSelect.eHelperSelectState.UpdateFriendList;
        DataManager.accessor.getFriendList((DP_RESULT result) =>
        {
            SequenceManager.ShowProgressIcon(false);

            // Unity's overloaded == makes a destroyed component compare equal to null, so the
            // callback stops if the panel was destroyed while the request was pending.
            DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
            if (this == null)
            {
                return;
            }

            // Not-modified counts as success, since the cached friend list is then still usable.
            if (result != DP_RESULT.RESULT_SUCCESS &&
                result != DP_RESULT.ERR_API_NOT_MODIFIED)
            {
                _state = PanelHelperSelect.eHelperSelectState.CheckError;
                Action<bool> cb = (bool res) => 
                {
                    // True from the window means retry via Update; false ends in Exit and
                    // dismisses the panel.
                    _state = (res == true) ? PanelHelperSelect.eHelperSelectState.QueryList : PanelHelperSelect.eHelperSelectState.Exit;
                    if (_state == PanelHelperSelect.eHelperSelectState.Exit)
                    {
                        this.Dismiss();
                    }
                };

                // In tutorials no cancel label is passed to the error window.
                string cancelMsg = SequenceManager.IsTutorial() == true ? null : Text.Get("FriendListItem_655");
                SequenceManager.SetErrorWindow(cb, this.networkErrorString(result), Text.Get("PanelHelperSelect_711"), cancelMsg);
            }
            else
            {
                QueryHelperList();
            }
        });
    }    

    public void QueryHelperList()
    {
        SequenceManager.ShowProgressIcon(true);

        _state = PanelHelperSelect.eHelperSelectState.UpdateHelperList;
        DataManager.accessor.getHelperList((DP_RESULT result) =>
        {
            SequenceManager.ShowProgressIcon(false);

            DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
            if (this == null)
            {
                return;
            }

            // An empty or missing helper array is treated as an error too, so the list is never
            // built with no helpers.
            if ((result == DP_RESULT.RESULT_SUCCESS ||
                result == DP_RESULT.ERR_API_NOT_MODIFIED) &&
                DataManager.battle.helper != null &&
                DataManager.battle.helper.Length > 0)
            {
                _reqCreateList = true;
                _state = PanelHelperSelect.eHelperSelectState.SelectHelper;
            }
            else
            {
                _state = PanelHelperSelect.eHelperSelectState.CheckError;
                Action<bool> cb = (bool res) => 
                {
                    _state = (res == true) ? PanelHelperSelect.eHelperSelectState.QueryList : PanelHelperSelect.eHelperSelectState.Exit;
                    if (_state == PanelHelperSelect.eHelperSelectState.Exit)
                    {
                        this.Dismiss();
                    }
                };
                
                string cancelMsg = SequenceManager.IsTutorial() == true ? null : Text.Get("FriendListItem_655");
                SequenceManager.SetErrorWindow(cb, this.networkErrorString(result), Text.Get("PanelHelperSelect_711"), cancelMsg);
            }
        });        
    }

    /// <summary>
    /// Collects distinct card IDs from the helpers, or the fixed helper, plus every card in every
    /// party's main and sub slots, then asks the texture manager to create icons for them in one
    /// call.
    /// </summary>
    private void LoadAllCharaIcons()
    {
        if (_texManager == null)
        {
            // The manager is found by object name once and cached for later builds and for the
            // party check panel.
            GameObject mapTexMng = GameObject.Find("MapTextureManager");
            _texManager = mapTexMng.GetComponent<MapTextureManager>();
        }

        List<int> charaIds = new List<int>();
        if (_existFixedHelper == true)
        {
            charaIds.Add(_selectedQuest.getFixedHelperData().cid);
        }
        else
        {
            for (int i = 0; i < DataManager.battle.helper.Length; i++)
            {
                FriendInfo helperInfo = DataManager.battle.helper[i];
                if (charaIds.Contains(helperInfo.card.ID) == false)
                    charaIds.Add(helperInfo.card.ID);
            }
        }

        int partyCount = DataManager.user.player.forms.Length;
        PartyForm pf = null;
        CardInfo info = null;

        for (int i = 0; i < partyCount; i++)
        {
            pf = DataManager.user.player.GetPartyForm(i);
            for (int j = 0; j < pf.mainForm.Length; j++)
            {
                // Negative slot values mean an empty slot and are skipped before the card lookup.
                if (pf.mainForm[j] < 0)
                    continue;

                info = DataManager.user.player.GetCardInfoByIndex(pf.mainForm[j]);
                if (info != null && charaIds.Contains(info.ID) == false )
                    charaIds.Add(info.ID);
            }

            for (int j = 0; j < pf.subForm.Length; j++)
            {
                if (pf.subForm[j] < 0)
                    continue;

                info = DataManager.user.player.GetCardInfoByIndex(pf.subForm[j]);
                if (info != null && charaIds.Contains(info.ID) == false )
                    charaIds.Add(info.ID);
            }
        }

        _texManager.CreateIconTextures(charaIds, null);
    }

    /// <summary>
    /// Assumes _texManager was set by LoadAllCharaIcons, which Update always calls just before
    /// this.
    /// </summary>
    private void CreateHelperList()
    {
        HelperInfoItem item = null;
        eInfoType infoType = eInfoType.Level;
        if (_sortType == eSortType.Attack)
        {
            infoType = eInfoType.Attack;
        }
        else if (_sortType == eSortType.Hp)
        {
            infoType = eInfoType.Hp;
        }

        // ソートタイプ表示を更新
        _spriteSortType.spriteName = "main_gui_sort_0" + (int)_sortType;
        _spriteSortType.MakePixelPerfect();

        GameObject obj = null;
        int loopCnt = 1;

        // With a fixed helper the loop runs once and never reads DataManager.battle.helper.
        if (_existFixedHelper == false)
            loopCnt = DataManager.battle.helper.Length;

        for (int i = 0; i < loopCnt; i++)
        {
            if (_existFixedHelper == false)
            {
                FriendInfo helperInfo = DataManager.battle.helper[i];
                // A helper marked as a friend whose uid is no longer in the user's friend list is
                // left out of the list.
                if (helperInfo.isFriend == true && DataManager.user.isFriend(helperInfo.uid) == false) continue;
            }

            obj = NGUITools.AddChild(_helperListRoot.gameObject, Resources.Load("2D/Prefab/Map/HelperInfoItem") as GameObject);
            item = obj.GetComponent<HelperInfoItem>();
            _helperItems.Add(item);

            if (_existFixedHelper == true)
            {
                item.InitHelperItem(_texManager, this.gameObject, _selectedQuest.getFixedHelperData());
            }
            else
            {
                item.InitHelperItem(_texManager, this.gameObject, DataManager.battle.helper[i], false);
                item.SetHelperStatus(infoType);
            }
        }

        // Sorting, when the sort button is visible, also reinitializes the grid, so both branches
        // end with the grid laid out again.
        _listPanel.DisableSpring();

        if (_existFixedHelper == true)
            _listPanel.enabled = false;
        else
            _listPanel.enabled = true;

        if (_btnSort.activeSelf == true)
        {
            SortHelperList();
        }
        else
        {
            _helperListRoot.Initialize(true);
        }

        if (SequenceManager.IsTutorial() == true)
        {
            _btnExit.isEnabled = false;
            _btnExit.UpdateColor(false, true);
        }
        else
        {
            _btnExit.isEnabled = true;
        }
    }

    /// <summary>
    /// Each item destroys itself; clearing the list afterwards keeps stale references from being
    /// destroyed twice.
    /// </summary>
    public void DestroyItems()
    {
        foreach (HelperInfoItem item in _helperItems)
            item.DestroyItem();

        _helperItems.Clear();
    }

    public PanelHelperSelect.eHelperSelectState GetState()
    {
        return _state;
    }

    /// <summary>
    /// Re-enables the exit button outside tutorials, since Dismiss and OnClickHelper disable it.
    /// </summary>
    public void BringIn()
    {
        if (SequenceManager.IsTutorial() == true)
        {
            _btnExit.isEnabled = false;
            _btnExit.UpdateColor(false, true);
        }
        else
        {
            _btnExit.isEnabled = true;
        }
        
        _rootObject.SetActive(true);
        _tweener.Play(true);
    }

    /// <summary>
    /// Plays the tween backwards; the root is hidden later in TweenEventReceiver. An open party
    /// check panel is dismissed with it.
    /// </summary>
    public void Dismiss()
    {
        _btnExit.isEnabled = false;
        _tweener.Play(false);
        if (_panelParty != null)
        {
            _panelParty.Dismiss();
            _panelParty = null;
        }
    }

    public void DismissPartyCheck()
    {
        if (_panelParty == null)
            return;

        _panelParty.Dismiss();
        _panelParty = null;
    }

    /// <summary>
    /// Splits items into friends and others, sorts each group by the current key, then renames the
    /// game objects so friends come first. The two-digit padding keeps string order equal to
    /// numeric order up to 99 items, e.g. item 5 becomes "HelperInfoItem 05".
    /// </summary>
    private void SortHelperList()
    {
        List<HelperInfoItem> myFriends = new List<HelperInfoItem>();
        List<HelperInfoItem> others = new List<HelperInfoItem>();

        for (int i = 0; i < _helperItems.Count; i++)
        {
            if (_helperItems[i].GetHelperInfo().isFriend == true)
                myFriends.Add(_helperItems[i]);
            else
                others.Add(_helperItems[i]);
        }

        switch (_sortType)
        {
            case eSortType.Username:
                myFriends.Sort(CompareUserName);
                others.Sort(CompareUserName);
                break;

            case eSortType.Rank:
                myFriends.Sort(CompareRank);
                others.Sort(CompareRank);
                break;

            case eSortType.Time:
                myFriends.Sort(CompareLoginTime);
                others.Sort(CompareLoginTime);
                break;

            case eSortType.Level:
                myFriends.Sort(CompareLv);
                others.Sort(CompareLv);
                break;

            case eSortType.Job:
                myFriends.Sort(CompareJob);
                others.Sort(CompareJob);
                break;

            case eSortType.Hp:
                myFriends.Sort(CompareHP);
                others.Sort(CompareHP);
                break;

            case eSortType.Attack:
                myFriends.Sort(CompareAtk);
                others.Sort(CompareAtk);
                break;
        }

        int cnt = 0;
        for (int i = 0; i < myFriends.Count; i++)
        {
            myFriends[i].gameObject.name = string.Format("HelperInfoItem {0:D2}", cnt);
            cnt++;
        }
        for (int i = 0; i < others.Count; i++)
        {
            others[i].gameObject.name = string.Format("HelperInfoItem {0:D2}", cnt);
            cnt++;
        }
        
        // Reinitialized after renaming so the grid is laid out again.
        _helperListRoot.Initialize(true);

        // ソートタイプ表示を更新
        _spriteSortType.spriteName = "main_gui_sort_0" + (int)_sortType;
        _spriteSortType.MakePixelPerfect();
    }

    /// <summary>
    /// Runs for any non-forward direction. State is reset only from SelectHelper or Exit, so the
    /// reverse play started by OnClickHelper leaves CheckParty in place.
    /// </summary>
    private void TweenEventReceiver()
    {
        if (_tweener.direction != AnimationOrTween.Direction.Forward)
        {
            _rootObject.SetActive(false);

            if (_state == PanelHelperSelect.eHelperSelectState.SelectHelper ||
                _state == PanelHelperSelect.eHelperSelectState.Exit)
            {
                _state = PanelHelperSelect.eHelperSelectState.Disable;
            }
        }
    }

    /// <summary>
    /// A null helper stands for the quest's fixed guest; OnClickPartyDecide then calls
    /// useHelper(-1).
    /// </summary>
    private void OnClickHelper(FriendInfo helper)
    {
        if (_state != PanelHelperSelect.eHelperSelectState.SelectHelper)
        {
            return;
        }

        _btnExit.isEnabled = false;
        _state = PanelHelperSelect.eHelperSelectState.CheckParty;
        // The list slides out while the party check panel is added as a child and brought in.
        _tweener.Play(false);
        DataManager.battle.selectedHelper = helper;

        GameObject obj = NGUITools.AddChild(this.gameObject, Resources.Load("2D/Prefab/Map/Panel_PartyCheck") as GameObject);
        _panelParty = obj.GetComponent<PanelPartyCheck>();
        _panelParty.Initialize(_texManager, this.gameObject, _selectedQuest, _selectedRaid);
        _panelParty.BringIn();

        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
    }

    private void OnClickSpGuest()
    {
        OnClickHelper(null);
    }
    
    private void OnClickIcon(CardInfo info)
    {
        if (_state != PanelHelperSelect.eHelperSelectState.SelectHelper)
        {
            return;
        }
            
        // The character info view is built inside the fade callback, after the list root is
        // hidden.
        SequenceManager.StartTransition(TransitionType.Fade, () => 
        {
            SequenceManager.FinishTransition();
            _rootObject.SetActive(false);

            Camera cam = GameObject.Find("Camera").GetComponent<Camera>();
            _charaInfoObj = NGUITools.AddChild(this.gameObject, Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject);
            var charaInfo = _charaInfoObj.GetComponentInChildren<CharaInfo>();
            charaInfo.Initialize(cam, this.gameObject, CharaInfo.SideMenuType.Helper);
            charaInfo.Show(info);

            _state = PanelHelperSelect.eHelperSelectState.CheckChara;
        });

        // Set right away so further clicks are rejected until the fade callback switches to
        // CheckChara.
        _state = PanelHelperSelect.eHelperSelectState.FadeWait;
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
    }

    private void OnClickPartyDecide(int selectedPartyIdx)
    {
        if (_state != PanelHelperSelect.eHelperSelectState.CheckParty)
        {
            return;
        }
            
        _state = PanelHelperSelect.eHelperSelectState.Decide;
        DataManager.battle.partyIdx = selectedPartyIdx;
        if (DataManager.battle.selectedHelper != null)
        {
            DataManager.battle.useHelper(DataManager.battle.selectedHelper.uid);
        }
        else
        {
            DataManager.battle.useHelper(-1);
        }

        // The sort type is saved only when a party is decided, so cancelling keeps the previous
        // stored choice.
        PlayerPrefs.SetInt("HelperSortType", (int)_sortType);

        SoundManager.GetSePlayer().PlaySE("SE_FIX");
    }

    /// <summary>
    /// Returns to the list by dismissing the party panel and replaying the list tween forward.
    /// </summary>
    private void OnClickPartyCancel()
    {
        if (_state != PanelHelperSelect.eHelperSelectState.CheckParty)
        {
            return;
        }
        _panelParty.Dismiss();
        _panelParty = null;
        BringIn();
        _state = PanelHelperSelect.eHelperSelectState.SelectHelper;

        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
    }

    private void OnClickDisp()
    {
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

        // Steps to the next sort type and wraps after the last one: Job (6) plus 1 equals Max (7),
        // so it goes back to Time.
        _sortType = ((int)_sortType + 1 < (int)eSortType.Max) ? (eSortType)((int)_sortType + 1) : eSortType.Time;
        eInfoType infoType = eInfoType.Level;
        if (_sortType == eSortType.Attack)
        {
            infoType = eInfoType.Attack;
        }
        else if (_sortType == eSortType.Hp)
        {
            infoType = eInfoType.Hp;
        }

        // ソートタイプ表示を更新
        _spriteSortType.spriteName = "main_gui_sort_0" + (int)_sortType;
        _spriteSortType.MakePixelPerfect();

        // The shown stat changes before sorting, so item labels match the new key.
        foreach (HelperInfoItem item in _helperItems)
            item.SetHelperStatus(infoType);

        SortHelperList();
    }

    /// <summary>
    /// Also removes any character info object before dismissing; the Exit state then lets
    /// TweenEventReceiver set Disable once the tween ends.
    /// </summary>
    private void OnClickHelperSelectExit()
    {
        if (_state != PanelHelperSelect.eHelperSelectState.SelectHelper)
        {
            return;
        }
        _btnExit.isEnabled = false;
        if (_charaInfoObj != null)
        {
            _charaInfoObj.SetActive(false);
            Destroy(_charaInfoObj);
            _charaInfoObj = null;
        }
        Dismiss();
        _state = PanelHelperSelect.eHelperSelectState.Exit;

        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
    }

    /// <summary>
    /// Leaves the character info view and shows the list again without a tween.
    /// </summary>
    private void OnClickExit()
    {
        if (_state != PanelHelperSelect.eHelperSelectState.CheckChara)
        {
            return;
        }

        if (_charaInfoObj != null)
        {
            _charaInfoObj.SetActive(false);
            Destroy(_charaInfoObj);
            _charaInfoObj = null;
        }

        _rootObject.SetActive(true);
        _state = PanelHelperSelect.eHelperSelectState.SelectHelper;
    }

    private static int CompareUserName(HelperInfoItem a, HelperInfoItem b)
    {
        FriendInfo Ainfo = a.GetHelperInfo();
        FriendInfo Binfo = b.GetHelperInfo();

        return string.Compare(Ainfo.name, Binfo.name);
    }

    /// <summary>
    /// Larger lasttime sorts first; the other comparers fall back to this on ties.
    /// </summary>
    private static int CompareLoginTime(HelperInfoItem a, HelperInfoItem b)
    {
        FriendInfo Ainfo = a.GetHelperInfo();
        FriendInfo Binfo = b.GetHelperInfo();

        return -1 * (Ainfo.lasttime - Binfo.lasttime);
    }

    private static int CompareRank(HelperInfoItem a, HelperInfoItem b)
    {
        FriendInfo Ainfo = a.GetHelperInfo();
        FriendInfo Binfo = b.GetHelperInfo();

        // Ranks by the player's lv on FriendInfo, highest first, with no tie-breaker.
        return -1 * (Ainfo.lv - Binfo.lv);
    }

    /// <summary>
    /// Uses the card's level, highest first, with ties ordered by login time.
    /// </summary>
    private static int CompareLv(HelperInfoItem a, HelperInfoItem b)
    {
        CardInfo Ainfo = a.GetHelperInfo().card;
        CardInfo Binfo = b.GetHelperInfo().card;

        if (Ainfo.lv == Binfo.lv)
            return CompareLoginTime(a, b);

        return -1 * (Ainfo.lv - Binfo.lv);
    }

    private static int CompareJob(HelperInfoItem a, HelperInfoItem b)
    {
        charaParameter Achara = DataManager.chara.get(a.GetHelperInfo().card.ID);
        charaParameter Bchara = DataManager.chara.get(b.GetHelperInfo().card.ID);

        if (Achara.jobtype == Bchara.jobtype)
            return CompareLoginTime(a, b);

        // Ascending by the _jobSort rank, unlike the other keys, which sort highest first.
        return _jobSort[Achara.jobtype] - _jobSort[Bchara.jobtype];
    }

    private static int CompareHP(HelperInfoItem a, HelperInfoItem b)
    {
        CardInfo Ainfo = a.GetHelperInfo().card;
        CardInfo Binfo = b.GetHelperInfo().card;

        if (Ainfo.HP == Binfo.HP)
            return CompareLoginTime(a, b);

        return -1 * (Ainfo.HP - Binfo.HP);
    }

    private static int CompareAtk(HelperInfoItem a, HelperInfoItem b)
    {
        CardInfo Ainfo = a.GetHelperInfo().card;
        CardInfo Binfo = b.GetHelperInfo().card;

        // Weapon attack counts 100 times base ATK: ATK 500 with weaponAttack 3 gives 800, which
        // beats ATK 700 with no weapon.
        int Aatk = Ainfo.ATK + Ainfo.weaponAttack * 100;
        int Batk = Binfo.ATK + Binfo.weaponAttack * 100;
        if (Aatk == Batk)
            return CompareLoginTime(a, b);

        return -1 * (Aatk - Batk);
    }
}
