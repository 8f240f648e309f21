/*
 * Fills reward-tier rank labels, icons and counts in `Awake` from
 * `ReferralSystemMgr.referralRewards`. `_IsReferee` picks the referee side or the referral side of
 * each tier. An empty array is skipped. A non-empty one is indexed by tier, so it needs at least
 * as many entries as there are tiers.
 */
using UnityEngine;
using System.Collections.Generic;

public class RewardLabels : MonoBehaviour {

    public bool     _IsReferee;
    [SerializeField]
    public UILabel[] _RankLabels;
    [SerializeField]
    public UISprite[] _Sprite;
    [SerializeField]
    public UILabel[] _RewardsValue;

    void Awake()
    {
        List<UserReferralRewardInfo> rewardInfo = ReferralSystemMgr.instance.referralRewards;
        int count = 0;

        foreach( var rewardInfos in rewardInfo)
        {
            ReferralRewardData referralRewards = (_IsReferee) ? rewardInfos.referee : rewardInfos.referral;

            if(_RankLabels.Length != 0)
            {
                // Tier "0" uses the first-purchase text. Other tiers get the rank prefix plus the
                // number.
                _RankLabels[count].text = (rewardInfo[count].rank == "0") ? Text.Get("SeqMapStatusCheck_835") : Text.Get("U_FriendlListItem_51") + " "+rewardInfos.rank;
            }

            if(_Sprite.Length != 0)
            {
                string labelText = string.Empty;
                string iconText = string.Empty;

                // Only the first out value is used, as the sprite name.
                rewardInfos.GetReferralRewardsIconName(referralRewards, out labelText, out iconText);
                _Sprite[count].spriteName = labelText;
            }

            if(_RewardsValue.Length != 0)
            {
                // Shown with an "x" prefix, so a count of 5 reads "x5".
                _RewardsValue[count].text = "x" + referralRewards.asset_count.ToString();
            }
            count++;
        }
    }

    void Start () {
	
	}
}
