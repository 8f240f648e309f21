/*
 * One row of the referee list. `UpdateUnitAvatar` fills the labels and job sprites, shows a blank
 * icon, and requests the real icon from an asset bundle. `Update` polls until that icon loads. The
 * reward-tier rows compare the referee against each tier in `ReferralSystemMgr.referralRewards`.
 * Rows are added when the prefab has fewer of them than there are tiers. Accepting stores the
 * friend id and asks the parent list to close with a search.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelReferralListItem : MonoBehaviour
{
	public UITexture _charaIcon;
	public UILabel _friendName;
    public UILabel _friendRank;
    public UILabel _lastPlayTime;
	public UISprite _jobIcon;
	public UISprite _jobPanel;
	public UILabel _playerLevel;

    [SerializeField]
    private GameObject[]  _spriteRank;
    [SerializeField]
    private UILabel[]       _labelTitle;

    private PanelReferralList _panelReferralList;
    private string _iconTexName;
    private FriendInfo _referalData;

	/// <summary>
	/// Indexed by the character's job type, so only values 0 to 5 are valid. Index 5 holds null.
	/// </summary>
	private string[] m_jobPanelTable = new string[]{
		"main_gui_HelperJobPlate_Red",
		"main_gui_HelperJobPlate_Yellow",
		"main_gui_HelperJobPlate_Purple",
		"main_gui_HelperJobPlate_Green",
		"main_gui_HelperJobPlate_Blue",
		null,
	};

	private string[] m_jobIconTable = new string[]{
		"main_gui_JobIcon00",
		"main_gui_JobIcon01",
		"main_gui_JobIcon02",
		"main_gui_JobIcon03",
		"main_gui_JobIcon04",
		null,
	};

    public void UpdateUnitAvatar(FriendInfo p_info)
    {
        if (p_info != null)
        {
            _referalData = p_info;
            // D5 pads the card ID to five digits, so ID 42 becomes "cha_2d_icon_00042".
            _iconTexName = string.Format("cha_2d_icon_{0:D5}", p_info.card.ID);
            AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", _iconTexName);
            // A placeholder shown until `Update` finds the bundle texture.
            _charaIcon.mainTexture = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;
            _friendName.text = p_info.name;
            _friendRank.text = p_info.lv.ToString();
            _playerLevel.text = p_info.card.lv.ToString();
            _lastPlayTime.text = DataManager.getDiffTime(p_info.lasttime, false);

            charaParameter param = DataManager.chara.get(p_info.card.ID);
            // `jobtype` has to fall inside both tables.
            _jobIcon.spriteName = m_jobIconTable[param.jobtype];
            _jobPanel.spriteName = m_jobPanelTable[param.jobtype];

            UpdateRankListAndPurchase();
        }
        else
        {
            Debug.LogError("Null info in PanelReferralList ");
        }
    }

    // Update rank for this referral.
    private void UpdateRankListAndPurchase()
    {
        // Get data.
        List<UserReferralRewardInfo> userReferralRewardList = ReferralSystemMgr.instance.referralRewards;

        // Update rank.
        int rankIndex = 0;
        // The referee's level, the same value shown in the rank label, is tested against each
        // tier's minimum.
        int playerLevel = _referalData.lv;
        // the prefab's rank rows, each with its hidden check
        for (int i = _labelTitle.Length; i < userReferralRewardList.Count; i++)
        {
            // Adds one row per missing tier, with its check hidden. Two prefab rows and four tiers
            // add rows at indices 2 and 3.
            System.Array.Resize(ref _labelTitle, i + 1);
            System.Array.Resize(ref _spriteRank, i + 1);
            _labelTitle[i] = NGUITools.AddChild<UILabel>(gameObject);
            _labelTitle[i].name = "_labelTitle" + i;
            _spriteRank[i] = NGUITools.AddChild(_labelTitle[i].gameObject);
            _spriteRank[i].name = "_spriteRank";
            _spriteRank[i].SetActive(false);
        }

        foreach(var userReferralRewardInfo in userReferralRewardList)
        {
            // Only an empty reward list leaves the arrays empty. Otherwise the growth above
            // guarantees a row for every tier.
            if(_labelTitle.Length != 0)
            {
                // Tier "0" stands for the first-purchase reward. Its check follows
                // `first_purchased` rather than the level.
                if(userReferralRewardList[rankIndex].rank == "0")
                {
                    _labelTitle[rankIndex].text = Text.Get("SeqMapStatusCheck_835");
                    if (_referalData.first_purchased == true)
                    {
                        _spriteRank[rankIndex].SetActive(true);
                    }
                }
                else
                {
                    _labelTitle[rankIndex].text = Text.Get("U_FriendlListItem_51") + " " + userReferralRewardInfo.rank;
                    // Other tiers are parsed as a minimum level. For example, level 12 against
                    // rank "10" shows the check, while a non-numeric rank throws
                    // `FormatException`.
                    int minLevel = System.Convert.ToInt32(userReferralRewardInfo.rank);
                    if (playerLevel >= minLevel)
                    {
                        _spriteRank[rankIndex].SetActive(true);
                    }
                }
            }
            rankIndex++;
        }
    }

    void Update()
    {
        // `_iconTexName` is cleared once the texture is applied, which stops the polling.
        if (_iconTexName != null)
        {
            Texture2D texture = AssetBundleManager.Get().GetObject(typeof(Texture2D), _iconTexName, null) as Texture2D;
            if (texture != null)
            {
                _charaIcon.enabled = false;
                _charaIcon.mainTexture = texture;
                _charaIcon.enabled = true;
                _iconTexName = null;
            }
        }
    }

    public void SetPanelReferal(PanelReferralList p_info)
    {
        _panelReferralList = p_info;
    }

    /****  Event Functions  ****/


    private void OnClickAccept()
    {
        // Needs `SetPanelReferal` to have been called first. The stored id is read by
        // `PanelReferral` once the list closes.
        ReferralSystemMgr.instance.searchReferrerID = _referalData.friend_id;
        _panelReferralList.OnCloseFriendCallback();
    }
}
