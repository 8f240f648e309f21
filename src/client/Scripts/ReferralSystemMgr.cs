/*
 * ReferralRewardData holds one reward's asset type, id, count and message. UserReferralRewardInfo
 * fills a referrer and a referee reward from a parsed JSON entry and maps a reward to an icon
 * sprite name and a display name. ReferralSystemMgr is a lazily created singleton holding referral
 * state. It shares the player's open_id either by opening a tweet URL through the Android activity
 * or by posting a Facebook feed story, logging in first when needed. A progress icon stays shown
 * while Facebook calls are pending.
 */
using System.Collections.Generic;
using System;
using MiniJSON;
using UnityEngine;
using Facebook;

/// <summary>
/// 紹介された人の報酬の情報を保持するクラス
/// </summary>
public class ReferralRewardData
{
    public int asset_type_id;
    public int asset_id;
    public int asset_count;
    public string reward_message;
}

public class UserReferralRewardInfo
{
    public static readonly string stone = "main_gui_icon_stone_01";
    /// <summary>
    /// Static readonly text is looked up once, when the class is first touched. The text table must
    /// be loaded by then, and these names do not refresh afterwards.
    /// </summary>
    public static readonly string stoneName = Text.Get("ItemTreasureBox_594");
    public static readonly string achievePtName = Text.Get("ItemTreasureBox_595");
    public static readonly string achievePt = "main_gui_icon_achievement_01";
    /// <summary>
    /// Indexed directly by an item asset_id. Slot 0 is empty, so valid item ids run from 1 to 17.
    /// </summary>
    public static readonly string[] itemIconName = new string[]
    {
        string.Empty,
        "main_gui_icon_stamina_01",
        "main_gui_icon_guts_01",
        "main_gui_icon_revival_01",
        "main_gui_icon_stamina_02",
        "main_gui_icon_guts_02",
        "main_gui_icon_revival_02",
        "main_gui_icon_ticket_01",
        "main_gui_icon_ticket_02",
        "main_gui_icon_ticket_03",
        "main_gui_icon_coin_01",
        "main_gui_icon_coin_02",
        "main_gui_icon_coin_03",
        "main_gui_icon_ring_01",
        "main_gui_icon_Bless_00",
        "main_gui_icon_ExpBooster_00",
        "main_gui_icon_GoldBooster_00",
        "main_gui_icon_coin_04",
    };

    //900000から
    public static readonly string[] fragmentIconName = new string[]
    {
        string.Empty,
        "cha_2d_frag_900001",
        "cha_2d_frag_900002",
        "cha_2d_frag_900003",
        "cha_2d_frag_900004",
        "cha_2d_frag_900005",
        "cha_2d_frag_900006",
        "cha_2d_frag_900007",
        "cha_2d_frag_900008",
        "cha_2d_frag_900009",
        "cha_2d_frag_900010",
        "cha_2d_frag_900011",
        "cha_2d_frag_900012",
        "cha_2d_frag_900013",
    };

    public string rank;
    public ReferralRewardData referral;
    public ReferralRewardData referee;

    /// <summary>
    /// Expects the keys "rank" and "reward", with "referral" and "referee" nested under "reward".
    /// The dictionary indexer throws if any key is missing.
    /// </summary>
    public void ParseInfo(Dictionary<string, object> p_list)
    {
        rank = Convert.ToString(p_list["rank"]);
        Dictionary<string, object> rewards = p_list["reward"] as Dictionary<string, object>;
        var p_info = rewards["referral"] as Dictionary<string, object>;
        referral = new ReferralRewardData();
        Json.ToObject(referral, p_info);

        var r_info = rewards["referee"] as Dictionary<string, object>;
        referee = new ReferralRewardData();
        Json.ToObject(referee, r_info);
    }

    /// <summary>
    /// 紹介で貰えるアイテムのアイコンの名前を返す
    /// </summary>
    /// <returns>The referral rewards icon name.</returns>
    public void GetReferralRewardsIconName(ReferralRewardData item, out string iconName, out string itemName)
    {
        iconName = string.Empty;
        itemName = string.Empty;
        // asset_type_id is one-based while TreasureKind is zero-based, so type 1 maps to
        // underlying enum value 0.
        TreasureKind kind = (TreasureKind)(item.asset_type_id - 1);
        switch(kind)
        {
        case TreasureKind.card:
            itemName = Text.Get("ItemTreasureBox_596");
            charaParameter charapara = DataManager.chara.get(item.asset_id);
            if(charapara != null){
                // Only rarity indices 0 to 2 map to frame icons. For example, index 2 gives frame
                // 3, "main_gui_icon_arcana_03". Any other rarity, or an unknown id, keeps the
                // category name with an empty icon.
                int baseFrame = charapara.GetRarityIndex() + 1;
                if(0 < baseFrame && baseFrame < 4)
                {
                	iconName = "main_gui_icon_arcana_0" + baseFrame;
                    itemName = charapara.name;
                }
            }
            break;

        case TreasureKind.chara_rf:
            itemName = Text.Get("ItemTreasureBox_597");
            charaReinParam charaRF = DataManager.chara.getReinforce(item.asset_id);
            if(charaRF != null)
            {
                int baseFrame = charaRF.GetRarityIndex() + 1;
                if(0 < baseFrame && baseFrame < 4)
                {
                    iconName = "main_gui_icon_arcana_0" + baseFrame;
                    itemName = charaRF.name;
                }
            }
            break;

        case TreasureKind.weapon_rf:

            itemName = Text.Get("ItemTreasureBox_597");
            weaponReinforce reinforce = DataManager.weapon.getReinforce(item.asset_id);
            if(reinforce != null)
            {
                int baseFrame = reinforce.GetRarityIndex() + 1;
                if(0 < baseFrame && baseFrame < 4)
                {
                    iconName = "main_gui_icon_arcana_0" + baseFrame;
                    itemName = reinforce.name;
                }
            }
            break;

        case TreasureKind.weapon_ev:

            itemName = Text.Get("ItemTreasureBox_598");
            weaponEvolve evolve = DataManager.weapon.getEvolve(item.asset_id);
            if(evolve != null)
            {
                int baseFrame = evolve.GetRarityIndex() + 1;
                if(0 < baseFrame && baseFrame < 4)
                {
                    iconName = "main_gui_icon_arcana_0" + baseFrame;
                    itemName = evolve.name;
                }
            }
            break;

        case TreasureKind.item:
            // Ids from 1 to 17 use the item table. Ids from 900000 up use the fragment table at
            // asset_id - 900000, so 900003 maps to slot 3. Id 900000 itself hits the empty slot 0.
            // Ids matching neither range leave both names empty.
            if(0 < item.asset_id && item.asset_id < itemIconName.Length)
            {
                iconName = itemIconName[item.asset_id];
                itemName = DataManager.item.GetName(item.asset_id);
            }
            else if(0 < item.asset_id && 900000 <= item.asset_id && item.asset_id - 900000 < fragmentIconName.Length)
            {
                iconName = fragmentIconName[item.asset_id - 900000];
                itemName = DataManager.item.GetName(item.asset_id);
            }
            break;

        case TreasureKind.event_point:
                iconName = achievePt;
                itemName = achievePtName;
            break;

        case TreasureKind.stone:
            iconName =  stone;
            itemName = stoneName;
            break;

        case TreasureKind.gold:
            iconName = "main_gui_icon_coin_01";
            itemName = Text.Get("ItemTreasureBox_599");
            break;
        default:
            // Any unmapped type still returns a usable pair: the "UNKNOWN" icon and a generic
            // name.
            DebugUtils.LogError("未知のアイテムが排出されたみたいです type:" + item.asset_type_id);

            // デフォルトのアイコンは「?」をで表示
            iconName = "UNKNOWN";
            itemName = Text.Get("ItemTreasureBox_600");
            break;
        }
    }
}

public class ReferralSystemMgr
{
    private static ReferralSystemMgr m_instance;

    private ReferralSystemMgr() { }

    /// <summary>
    /// Created on first access; the private constructor keeps this the only way to obtain an
    /// instance.
    /// </summary>
    public static ReferralSystemMgr instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new ReferralSystemMgr();
            }
            return m_instance;
        }
    }

    private bool enabled;
    public bool Enabled
    {
        get
        {
            return enabled;
        }
        set
        {
            enabled = value;
        }
    }

    public string referrerID;
	public FriendInfo referrer;
    public string searchReferrerID;
    public bool referralFeatureStatus;
    public bool referralIsExpired;
    public int referralExpiredDays;
    public List<UserReferralRewardInfo> referralRewards = new List<UserReferralRewardInfo>();

    public void Init()
    {

    }

    public void Tweet()
    {
        // Puts the player's open_id into the localized text and URL-escapes it before appending.
        // DataManager.user must be loaded.
        var tweetUrl = "http://twitter.com/intent/tweet?text=" 
            + WWW.EscapeURL(Text.Get("Referral_Tweet_Text").Replace("<open_id>", DataManager.user.player.open_id))
             + "&" 
             + "lang=" + WWW.EscapeURL("en");

        AndroidJavaClass entryActivity = new AndroidJavaClass("sg.galnovo.chainchronicleglobal.MainActivity");
        AndroidJavaObject entryActivityInstance = entryActivity.GetStatic<AndroidJavaObject>("instance");
        // Opening the URL is left to a static method on the Android main activity.
        entryActivityInstance.CallStatic("OpenUrl", tweetUrl);
    }

    public void Feed()
    {
        // Asks for publish permission first. LoginCallback then continues to the post if login
        // succeeds.
        if (!FB.IsLoggedIn)
        {
            SequenceManager.ShowProgressIcon(true);
            FB.Login("publish_actions", LoginCallback);
        }
        else
        {
            PostOnFBFeed();
        }
    }

    private void PostOnFBFeed()
    {
        referrerID = string.Empty;
        // The icon stays up until FeedCallback hides it, whatever the post's result.
        SequenceManager.ShowProgressIcon(true);
        var description = Text.Get("Referral_Feed_Body").Replace("<open_id>", DataManager.user.player.open_id);
        var heading = Text.Get("Referral_Feed_Heading");
        FacebookDelegate callback = FeedCallback;

        FB.Feed(string.Empty, 
            "http://game.example",
            heading,
            string.Empty,
            description,
            "http://game.example/referral/logo.png",
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            null,
            callback);
    }

    /// <summary>
    /// FB用コールバック
    /// </summary>
    /// <param name="response">Response.</param>
    void FeedCallback(FBResult response)
    {
        SequenceManager.ShowProgressIcon(false);
    }

    /// <summary>
    /// FB用コールバック/ FBLoginの結果で処理
    /// </summary>
    /// <param name="result">Result.</param>
	private void LoginCallback(FBResult result)
	{
        // Hides the login spinner. A cancelled or failed login ends here without posting; a
        // success re-shows the icon through PostOnFBFeed.
        SequenceManager.ShowProgressIcon(false);
		if ( FB.IsLoggedIn ) {
            PostOnFBFeed();
        }
	}

    public void CleanRewards()
    {
        referralRewards.Clear();
    }
}
