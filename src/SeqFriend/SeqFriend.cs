/*
 * Drives the friend screen: five pages (manage, notice, search, Facebook, referral) share one tab
 * bar, one sort button and one request badge. Start picks the first page from a static request set
 * by SetStartPage, from pending requests or from the friend count. Every page change goes through
 * SelectTab, which dismisses the old page, brings in the new one with its sort type and resets the
 * tab states. Update refreshes the friend count label, the request badge and the sort button's
 * visibility each frame, and handles the Android back key. Sort types are saved to PlayerPrefs
 * when leaving for the map and read back on the next Start.
 */
using UnityEngine;

public class SeqFriend : MonoBehaviour
{
	public enum PageType
	{
		Manage = 0,
		Notice = 1,
		Search = 2,
		Facebook = 3,
		Referral = 4,
		Default = 5
	}

	public enum SortType
	{
		Time = 0,
		Attack = 1,
		Hp = 2,
		Level = 3,
		Username = 4,
		Rank = 5,
		Job = 6,
		Max = 7
	}

	public PanelFriendManage _panelManage;

	public PanelFriendNotice _panelNotice;

	public PanelFriendSearch _panelSearch;

	public PanelFacebookManage _panelFacebookManage;

	public PanelReferral _panelReferral;

	public UIButton[] _tabButton;

	public UILabel _tabTxtManage;

	public PanelCommonDialog _errMsg;

	public GameObject _friendReqCounter;

	public GameObject _sortButton;

	public UIButton _chatButton;

	public UISprite _chatButtonLabel;

	public GameObject _fbButton;

	public UILabel _sortBtnTxt;

	public UISprite _sortBtnSprite;

	public UILabel _friendReqNum;

	/// <summary>
	/// Starts as Default so the first SelectTab dismisses every page before bringing one in.
	/// </summary>
	private PageType _currentPage;

	private int _friendMax;

	private int _friendNum;

	/// <summary>
	/// Last request count shown on the badge; -1 from Awake differs from any non-negative count, so
	/// the first Update always sets the badge.
	/// </summary>
	private int _reqNum;

	/// <summary>
	/// Set once the map sequence is requested, so repeated back presses do not change sequence a
	/// second time.
	/// </summary>
	private bool _backFlag;

	/// <summary>
	/// Sort type shared by the manage, Facebook and referral pages; _sortTypeRequest is used only
	/// by the notice page.
	/// </summary>
	private SortType _sortTypeFriends;

	private SortType _sortTypeRequest;

	private readonly string[] _sortTxt = new string[5]
	{
		Text.Get("SeqFriend_672"),
		Text.Get("SeqFriend_673"),
		Text.Get("SeqFriend_674"),
		Text.Get("SeqFriend_675"),
		Text.Get("SeqFriend_676")
	};

	/// <summary>
	/// Static so it can be set before this scene loads; Start consumes it and resets it to Default.
	/// </summary>
	private static PageType _reqStartPage = PageType.Default;

	private void Awake()
	{
		_currentPage = PageType.Default;
		// the scene holds the pages inactive until a tab brings one in
		foreach (MonoBehaviour page in new MonoBehaviour[] { _panelManage, _panelNotice, _panelSearch, _panelFacebookManage, _panelReferral })
		{
			page.gameObject.SetActive(false);
		}
		// the scene's five tabs (PageType order)
		for (int i = _tabButton.Length; i < 5; i++)
		{
			System.Array.Resize(ref _tabButton, i + 1);
			_tabButton[i] = NGUITools.AddChild<UIButton>(gameObject);
			_tabButton[i].name = "_tabButton" + i;
		}
		_chatButton.GetComponent<Collider>().enabled = true;
		_chatButton.isEnabled = true;
		_chatButtonLabel.enabled = false;
		_reqNum = -1;
		_backFlag = false;
	}

	/// <summary>
	/// Requests the page the next Start opens; Default lets Start choose.
	/// </summary>
	public static void SetStartPage(PageType type)
	{
		_reqStartPage = type;
	}

	private void Start()
	{
		if (!FacebookClass.IsLoggedIn())
		{
			// Tab index 3 is the Facebook page; it stays disabled without a login.
			_tabButton[3].isEnabled = false;
		}
		SoundManager.GetBgmPlayer().Play("BGM_MENU");
		_panelManage.Initialize();
		_errMsg = null;
		// PlayerPrefs.GetInt returns 0 for a missing key, so a first visit sorts by Time.
		int friendsSortType = PlayerPrefs.GetInt("FriendsSortType");
		_sortTypeFriends = (SortType)friendsSortType;
		int requestSortType = PlayerPrefs.GetInt("FriendReqSortType");
		_sortTypeRequest = (SortType)requestSortType;
		PageType type;
		// A requested page wins; otherwise pending requests open Notice, and a player with no
		// friends lands on Search rather than an empty Manage list.
		if (_reqStartPage != PageType.Default)
		{
			type = _reqStartPage;
		}
		else if (DataManager.user.offereds > 0)
		{
			type = PageType.Notice;
		}
		else
		{
			type = ((DataManager.user.player.friendCnt == 0) ? PageType.Search : PageType.Manage);
		}
		SelectTab(type);
		// Cleared after use so the next visit chooses its page afresh.
		_reqStartPage = PageType.Default;
		CheckReferralSystemEnable();
	}

	private void Update()
	{
		_tabTxtManage.text = Text.Get("SeqFriend_677") + DataManager.user.player.friendCnt + "/" + DataManager.user.player.friendMax;
		int offereds = DataManager.user.offereds;
		if (_reqNum != offereds)
		{
			if (offereds == 0)
			{
				_friendReqCounter.SetActive(false);
			}
			else
			{
				_friendReqCounter.SetActive(true);
				_friendReqNum.text = offereds.ToString();
			}
			_reqNum = offereds;
		}
		// Only Manage and Notice report a list size; on any other page listNum stays 0, which
		// keeps the sort button hidden.
		int listNum = 0;
		if (_currentPage == PageType.Manage)
		{
			listNum = _panelManage.GetListNum();
		}
		else if (_currentPage == PageType.Notice)
		{
			listNum = _panelNotice.GetListNum();
		}
		// The sort button shows only with at least two entries; the activeSelf checks avoid
		// setting it every frame.
		if (_sortButton.activeSelf && listNum < 2)
		{
			_sortButton.SetActive(false);
		}
		else if (!_sortButton.activeSelf && listNum > 1)
		{
			_sortButton.SetActive(true);
		}
		// Back is handled only when the sequence is not blocked and no common dialog, character
		// info panel or referral list is open.
		if (SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag() && GameObject.Find("Panel_Common") == null && GameObject.Find("Panel_Common(Clone)") == null && GameObject.Find("UI_Root_CharaInfo") == null && !_panelReferral.ReferralListActive)
		{
			OnClickMap();
		}
	}

	private void OnClickMap()
	{
		if (!_backFlag)
		{
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
			// Saves both sort types so the next Start restores them.
			PlayerPrefs.SetInt("FriendsSortType", (int)_sortTypeFriends);
			PlayerPrefs.SetInt("FriendReqSortType", (int)_sortTypeRequest);
			SequenceManager.ChangeSequence("Map");
			_backFlag = true;
		}
	}

	private void OnClickChat()
	{
		SelectTab(PageType.Search);
		FelloplayWrapper.Connect();
	}

	public void OnFelloplayFriend(string friendID)
	{
		SelectTab(PageType.Search);
		_panelSearch.SearchFelloplayFriend(friendID);
	}

	private void OnClickFriendManage()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		SelectTab(PageType.Manage);
	}

	private void OnClickFriendNotice()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		SelectTab(PageType.Notice);
	}

	public void OnClickFriendSearch()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		SelectTab(PageType.Search);
	}

	private void OnClickFacebook()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		SelectTab(PageType.Facebook);
	}

	private void OnClickReferral()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		SelectTab(PageType.Referral);
	}

	private void OnClickSort()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		if (_currentPage == PageType.Manage)
		{
			// Cycles through values 0 to 6 and never reaches Max; Job (6) + 1 = 7, and 7 % 7 wraps
			// to Time (0).
			int nextSortType = ((int)(_sortTypeFriends + 1) % 7);
			_sortTypeFriends = (SortType)nextSortType;
			_panelManage.SortList(_sortTypeFriends);
			// The sprite name follows the sort value, e.g. Level (3) gives "main_gui_sort_03".
			_sortBtnSprite.spriteName = "main_gui_sort_0" + (int)_sortTypeFriends;
			_sortBtnSprite.MakePixelPerfect();
		}
		else if (_currentPage == PageType.Notice)
		{
			int nextSortType = ((int)(_sortTypeRequest + 1) % 7);
			_sortTypeRequest = (SortType)nextSortType;
			_panelNotice.SortList(_sortTypeRequest);
			_sortBtnSprite.spriteName = "main_gui_sort_0" + (int)_sortTypeRequest;
			_sortBtnSprite.MakePixelPerfect();
		}
		else if (_currentPage == PageType.Facebook)
		{
			int nextSortType = ((int)(_sortTypeFriends + 1) % 7);
			_sortTypeFriends = (SortType)nextSortType;
			_panelFacebookManage.SortList(_sortTypeFriends);
			_sortBtnSprite.spriteName = "main_gui_sort_0" + (int)_sortTypeFriends;
			_sortBtnSprite.MakePixelPerfect();
		}
	}

	/// <summary>
	/// Maps a friend API result to a message: the four known errors have fixed texts, and anything
	/// else becomes a generic message naming opt and the numeric code.
	/// </summary>
	public static string GetFriendErrMsg(DP_RESULT res, string opt)
	{
		// A null opt falls back to a localized default.
		if (opt == null)
		{
			opt = Text.Get("SeqFriend_678");
		}
		string result = string.Empty;
		switch (res)
		{
		case DP_RESULT.ERR_FRIEND_OVER_REQUEST_CNT:
			result = Text.Get("SeqFriend_679");
			break;
		case DP_RESULT.ERR_FRIEND_OFFER_TO_FRIEND:
			result = Text.Get("SeqFriend_680");
			break;
		case DP_RESULT.ERR_FRIEND_NON_EXIST_REQUEST_UID:
		case DP_RESULT.ERR_FRIEND_NOT_FOUND_OPEN_ID:
			result = Text.Get("SeqFriend_681");
			break;
		case DP_RESULT.ERR_FRIEND_OTHER_OVER_REQUEST_CNT:
			result = Text.Get("FriendList_Error_02");
			break;
		default:
			// Appends the numeric result value and a closing parenthesis after the localized
			// prefix, opt and middle text.
			result = Text.Get("SeqFriend_682") + opt + Text.Get("SeqFriend_683") + (int)res + ")";
			break;
		}
		return result;
	}

	/// <summary>
	/// Switches pages and resyncs the tab bar; selecting the current page skips the dismiss and
	/// bring-in but still refreshes the tabs and sort button.
	/// </summary>
	private void SelectTab(PageType type)
	{
		if (_currentPage != type)
		{
			switch (_currentPage)
			{
			case PageType.Manage:
				_panelManage.Dismiss();
				break;
			case PageType.Notice:
				_panelNotice.Dismiss();
				break;
			case PageType.Search:
				_panelSearch.Dismiss();
				break;
			case PageType.Facebook:
				_panelFacebookManage.Dismiss();
				break;
			case PageType.Referral:
				_panelReferral.Dismiss();
				break;
			// From Default, as on the first call, no single page is known to be open, so all five
			// are dismissed.
			default:
				_panelManage.Dismiss();
				_panelNotice.Dismiss();
				_panelSearch.Dismiss();
				_panelFacebookManage.Dismiss();
				_panelReferral.Dismiss();
				break;
			}
			switch (type)
			{
			case PageType.Manage:
				_panelManage.BringIn(_sortTypeFriends);
				_sortBtnSprite.spriteName = "main_gui_sort_0" + (int)_sortTypeFriends;
				_sortBtnSprite.MakePixelPerfect();
				break;
			case PageType.Notice:
				_panelNotice.BringIn(_sortTypeRequest);
				_sortBtnSprite.spriteName = "main_gui_sort_0" + (int)_sortTypeRequest;
				_sortBtnSprite.MakePixelPerfect();
				break;
			case PageType.Search:
				_panelSearch.BringIn();
				break;
			case PageType.Facebook:
				_panelFacebookManage.BringIn(_sortTypeFriends);
				_sortBtnSprite.spriteName = "main_gui_sort_0" + (int)_sortTypeFriends;
				_sortBtnSprite.MakePixelPerfect();
				break;
			case PageType.Referral:
				// The Facebook and referral pages reuse the friends sort type.
				_panelReferral.BringIn(_sortTypeFriends);
				_sortBtnSprite.spriteName = "main_gui_sort_0" + (int)_sortTypeFriends;
				_sortBtnSprite.MakePixelPerfect();
				break;
			}
		}
		int tabCount = _tabButton.Length;
		// Tab indices match PageType values; the selected tab is disabled so it cannot be pressed
		// again.
		for (int i = 0; i < tabCount; i++)
		{
			if (i == (int)type)
			{
				_tabButton[i].isEnabled = false;
				continue;
			}
			_tabButton[i].isEnabled = true;
			// The Facebook tab is disabled again after being enabled above when there is no login.
			if (i == 3 && !FacebookClass.IsLoggedIn())
			{
				_tabButton[i].isEnabled = false;
			}
		}
		// Search has no list to sort.
		bool showSortButton = type != PageType.Search;
		_sortButton.SetActive(showSortButton);
		_currentPage = type;
	}

	private void OnClickReferralRules()
	{
		GameObject webObj = Object.Instantiate(Resources.Load("2D/Prefab/Friend/Panel_WebReferralInfo")) as GameObject;
		webObj.name = "Panel_WebReferralInfo";
		PanelWebDialog _webDialog = webObj.GetComponent<PanelWebDialog>();
		_webDialog = webObj.GetComponent<PanelWebDialog>();
		// Closing the dialog dismisses it and drops the captured reference.
		_webDialog.SetWebViewDialog((bool sel) => {
			_webDialog.Dismiss(true);
			_webDialog = null;
			return;
		},"Referral Rules",DataManager.accessor.getWebURL("web/referral/info"));
	}

	private void CheckReferralSystemEnable()
	{
		// Exactly one of the two tabs is hidden: the referral tab (4) when the system is off,
		// otherwise the Facebook tab (3).
		int hiddenTab = ((!ReferralSystemMgr.instance.Enabled) ? 4 : 3);
		_tabButton[hiddenTab].gameObject.SetActive(false);
	}
}
