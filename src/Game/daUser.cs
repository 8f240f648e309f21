/*
 * Holds the client-side game data records: skill and weapon tables looked up by id, the player
 * profile with cards, items, party forms and AP/BP, the user's friend lists, quest event
 * multipliers, and a countdown timer. The skill and weapon tables binary-search their arrays, so
 * SortList must run after loading and before any get call. The underscore-suffixed types convert
 * loaded data into the runtime skill types. Many PlayerInfo, PartyDeck and daUser methods read or
 * write the global DataManager.user.player rather than only their own fields. AP, BP, buff and
 * event checks compare stored end times with DataManager.getServerTime().
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Skill table; the class is its own comparer, ordering entries by skillid so the array can be
/// sorted and binary-searched.
/// </summary>
public class daSkill : IComparer<skillParameter>
{
	public skillParameter[] skilllist;
	public daSkill ()
	{
	}
	/// <summary>
	/// Compares only skillid, so two entries with the same id count as equal and BinarySearch may
	/// return either.
	/// </summary>
	int IComparer<skillParameter>.Compare (skillParameter x, skillParameter y)
	{
		return x.skillid.CompareTo (y.skillid);
	}
	public void clear ()
	{
		skilllist = null;
	}
	/// <summary>
	/// Expects skilllist to be assigned; each entry works out its filter type once after loading.
	/// </summary>
	public void initSkillParameter()
	{
		foreach(skillParameter sparam in skilllist)
			sparam.analyzeSkillFilterType();
	}
	/// <summary>
	/// Returns null when the table is not loaded or the id is absent. The result is only right if
	/// SortList has already ordered skilllist by skillid.
	/// </summary>
	public skillParameter get (int id)
	{
		if (skilllist == null)
			return null;
		// A throwaway probe holding just the id, because BinarySearch needs an element of the
		// array's type to compare against.
		skillParameter p = new skillParameter ();
		p.skillid = id;
		// BinarySearch returns a negative complement when there is no match, so only idx >= 0 is a
		// hit.
		int idx = Array.BinarySearch (skilllist, p, this);
		if (idx >= 0)
						return skilllist [idx];
		else
						return null;
	}

	/// <summary>
	/// Sorts in place by skillid; must run before get, or lookups can miss entries that are
	/// present.
	/// </summary>
	public void SortList ()
	{
		Array.Sort (skilllist, this);
	}
}
/// <summary>
/// Loaded skill record with plain int sub values; ToObject copies it into a runtime skillParameter.
/// </summary>
public class skillParameter_ {
    public int     skillid;
    public string  name;
    public string  text;
    public ABILITY_TYPE ability;
    public float   param0;
    public float   param1;
    public float   param2;
    public float   param3;
    public float   param4;
    public float   param5;
    public float   param6;
    public int     iParam0;
    public long    flag;
    public int[]   sub;

    public void ToObject(skillParameter obj)
    {
        obj.skillid = this.skillid;
        obj.name    = this.name;
        obj.text    = this.text;
        obj.ability = this.ability;
        obj.param0  = this.param0;
        obj.param1  = this.param1;
        obj.param2  = this.param2;
        obj.param3  = this.param3;
        obj.param4  = this.param4;
        obj.param5  = this.param5;
        obj.param6  = this.param6;
        obj.iParam0 = this.iParam0;
        obj.flag    = this.flag;
        // With no sub values the target's sub is left as it was rather than set to null or empty.
        if (this.sub == null) return;
        // Each raw int is wrapped in a MemShuffle.ParamS_int, keeping the input order.
        List<MemShuffle.ParamS_int> param_sub = new List<MemShuffle.ParamS_int>();
        foreach (int ps in this.sub) {
            MemShuffle.ParamS_int value = new MemShuffle.ParamS_int(ps);
            param_sub.Add(value);
        }
        obj.sub = param_sub.ToArray();
    }
}

/// <summary>
/// Loaded skill table that builds a daSkill with the same entry count and order.
/// </summary>
public class daSkill_
{
    public skillParameter_[] skilllist;

    public void ToObject(daSkill obj)
    {
        // Replaces the target's whole list; it is not sorted here, so daSkill.SortList still has
        // to follow. Expects skilllist to be non-null.
        obj.skilllist = new skillParameter[this.skilllist.Length];
        for (int i = 0; i < this.skilllist.Length; i++) {
            obj.skilllist[i] = new skillParameter();
            this.skilllist[i].ToObject(obj.skilllist[i]);
        }
    }
}
/// <summary>
/// Profile of the signed-in player: ranks and caps, owned cards, party formations, item counts and
/// timed effects.
/// </summary>
public class PlayerInfo
{
    // ユーザー情報統合
    public string name;					//プレイヤー名
    public string heroName;				//勇者の名前　国内向け以外では名前入力もないのでここにいれてしまおう。
    public string open_id;				//ユーザー判別用のOpenID
    public int lv;						//ユーザーランク
    public int exp;						//ユーザーＥＸＰ
    public int disp_exp;					//ユーザー現ＥＸＰ
    public int next_exp;					//ユーザー次の必要EXP
    public int friendCnt;				//フレンド数
    public int friendMax;				//最大フレンド数 動的にかわるので不要かも。
    public int staminaMax;				//最大ＡＰ
    
    public int stmRefillTime;			//ＡＰの全快時間
    public int extra_ap_time;			//アイテムなどで上昇したＡＰ
    public int powerMax;					//最大ＢＰ
    public int pwrRefillTime;			//ＢＰの全快時間
    public int mission;					//ミッションランク
    public int costMax;					//最大コスト
    public int cardMax;					//最大カード枚数
    public int tutorial;					//チュートリアルの終了フラグ 終了すると送信されないので現状意味がない
    public int startsale_expire;			// セール終了時間
    //以下、この人が持っているカード情報
    public CardInfo[] card;				//所持しているカードの情報 //ここをに∞持たせるようにならないといいが
    public long[] mainForm;				//カードのユニークIDであるとだけいっておこう。
    public long[] subForm;

    public PartyForm[] forms;
    /// <summary>
    /// Index into forms for the active party; GetCurrentForm reads it directly, so it must stay
    /// between 0 and forms.Length - 1.
    /// </summary>
    public int nowFormIdx = 0;

    /// <summary>
    /// Highest card index issued so far; AddCardDebug bumps it first and uses the new value as the
    /// card's idx.
    /// </summary>
    public long cardIdx;					// 現在の最大カードID

    /// <summary>
    /// The constructor seeds keys 0 to 16 and 810001 with zero, so money (key 10) and gachaPt (key
    /// 11) find their keys.
    /// </summary>
    public Dictionary<int, int> item;		//アイテムコードと個数
    public int soulStone;                 //ソウルストーン

    public int[] ownedCard;               //獲得書庫カードリスト


    public int campaign;					//キャンペーン参加できているかどうか
    public int presentCnt;				//プレゼント所持数
    public int clientFlag;				//クライアントフラグ
    public int optionFlag;				//オプションフラグ

    public CharaResultInfo composeInfo;		//キャラ合成結果情報	1023以前では初期化されていない
    public StatueExpUp exp_up;				//  1022以前では初期化されていない

    public StatueExpUp gold_up;              //  1119以前では初期化されていない

    public PresentInfo[] presentList;     //全プレゼント情報

    //カード熟練度
    private CardProgress[]	_cardProgress;  //全カード情報
    public string rankup_reward_message;   // 16年1月リニューアル 報酬獲得コメント

    public PartyDeck deck;   // 1601リニューアル デッキ
    /// <summary>
    /// Starts with every formation slot at -1 (empty): four main slots and two sub slots, both in
    /// the legacy mainForm/subForm and in each of the PartyManager._maxPartySetNum forms.
    /// </summary>
    public PlayerInfo()
    {
        this.name = null;				//プレイヤー名
        this.lv = 0;					//ユーザーランク
        this.exp = 0;					//ユーザーＥＸＰ
        this.disp_exp = 0;					//ユーザー現ＥＸＰ
        this.next_exp = 10000;				//ユーザー次の必要EXP
        this.friendMax = 0;				//最大フレンド数 動的にかわるので不要かも。
        this.staminaMax = 0;				//最大ＡＰ
        this.powerMax = 0;				//最大ＢＰ
        this.costMax = 0;					//最大コスト
        this.cardMax = 0;					//最大カード枚数
        this.mainForm = new long[]{-1,-1,-1,-1};		//カードのユニークIDであるとだけいっておこう。
        this.subForm = new long[]{-1,-1};
        this.forms = new PartyForm[PartyManager._maxPartySetNum];
        for (int i = 0; i < this.forms.Length; i++) {
            this.forms[i] = new PartyForm();
            this.forms[i].mainForm = new long[]{-1,-1,-1,-1};
            this.forms[i].subForm = new long[]{-1,-1};
        }
        this.item = new Dictionary<int, int>();
        // Seeding keys 0 to 16 up front keeps the item lookups from throwing before any server
        // data is merged.
        for (int i = 0; i < 17 ; i++)
            this.item.Add (i,0);
        this.item.Add (810001, 0);
        this.ownedCard = null;
    }


    /// <summary>
    /// Reads exp_up directly; onStatueAffect is the accessor that returns false when exp_up is
    /// null.
    /// </summary>
    public int StatueAffectTime
    {
        get { return exp_up.validtime; }
    }
    public float StatueAffectRate
    {
        get { return exp_up.rate; }
    }

    public bool onStatueAffect
    {
        // Active only while the effect's end time is later than the current server time; a null
        // effect counts as inactive.
        get { return exp_up != null ? exp_up.validtime > DataManager.getServerTime() : false; }
    }
    public bool onGoldEffect
    {
        get { return gold_up != null ? gold_up.validtime > DataManager.getServerTime() : false; }
    }
    /* 1611リニューアル フォールバック路廃止 */
    public PartyForm GetCurrentForm
    {
        // No bounds check; nowFormIdx outside forms throws.
        get { return forms[nowFormIdx]; }
    }

    /* 1601リニューアル デッキ */
    public int PartyFormMax
    {
        get { return PartyManager._maxPartySetNum; }
    }

    public bool CheckClientFlag(USER_FLAGS flag)
    {
        // True when any bit of flag is set; for a flag value of 6 (bits 2 and 4) and clientFlag 4
        // this is true.
        return ( this.clientFlag & (int)flag ) != 0;
    }
    public bool CheckOptionFlag( OPTION_FLAGS flag)
    {
        // Unlike CheckClientFlag, every bit of flag must be set: flag 6 with optionFlag 4 gives
        // false.
        return (this.optionFlag & (int)flag) == (int)flag;
    }
    /// <summary>
    /// Sets or clears only the bits in flag and leaves all other option bits untouched.
    /// </summary>
    public void SetOptionFlag( OPTION_FLAGS flag, bool sw )
    {
        if ( sw ) {
            this.optionFlag |= (int)flag;
        } else {
            this.optionFlag &= ~(int)flag;
        }
    }
    public void IncrementMissionClearCnt()
    {
        this.mission++;
    }

    /// <summary>
    /// Copies the profile into a fresh PlayerInfo. Cards, the legacy formation arrays, forms, the
    /// item table and ownedCard get their own copies; the remaining object fields are shared with
    /// this instance.
    /// </summary>
    public PlayerInfo DeepCopy()
    {
        PlayerInfo info = new PlayerInfo();
        info.name = name;
        info.heroName = heroName;
        info.open_id = open_id;
        info.lv = lv;					//ユーザーランク
        info.exp = exp;					//ユーザーＥＸＰ
        info.disp_exp = disp_exp;
        info.next_exp = next_exp;				//ユーザー次の必要EXP
        info.friendCnt = friendCnt;				//フレンド数
        info.friendMax = friendMax;				//最大フレンド数 動的にかわるので不要かも。
        info.staminaMax = staminaMax;			//最大ＡＰ
        info.stmRefillTime = stmRefillTime;		//ＡＰの全快時間
        info.powerMax = powerMax;				//最大ＢＰ
        info.pwrRefillTime = pwrRefillTime;		//ＢＰの全快時間
        info.mission = mission;					//ミッションランク
        info.costMax = costMax;					//最大コスト
        info.cardMax = cardMax;					//最大カード枚数
        info.tutorial = tutorial;					//チュートリアルの終了フラグ 終了すると送信されないので現状意味がない
        // A null card list stays null; otherwise every card is copied with CardInfo.DeepCopy, so
        // edits to the copy's cards do not reach this profile.
        info.card = card == null ? null : new CardInfo[card.Length];
        for (int i = 0; card != null && i < card.Length; ++i)
        {
            info.card[i] = card[i].DeepCopy();
        }
        // mainForm and subForm must be non-null here; their lengths carry over as they are.
        info.mainForm = new long[mainForm.Length];			//カードのユニークIDであるとだけいっておこう。
        for (int mfNum = 0; mfNum < mainForm.Length; ++mfNum)
        {
            info.mainForm[mfNum] = mainForm[mfNum];
        }
        info.subForm = new long[subForm.Length];
        for (int sfNum = 0; sfNum < subForm.Length; ++sfNum)
        {
            info.subForm[sfNum] = subForm[sfNum];
        }

        // Replaces the forms the constructor created, giving the copy as many forms as this
        // instance has.
        int max = forms.Length;
        info.forms = new PartyForm[max];
        for (int i=0; i<max; i++) {
            info.forms[i] = forms[i].DeepCopy();
        }
        info.nowFormIdx = nowFormIdx;

        info.cardIdx = cardIdx;					//カードのユニークID
        info.item = new Dictionary<int, int>();
        // Rebuilds the table by probing every key from 0 to 999,999, so only keys in that range
        // are copied.
        for ( int i = 0; i < 1000000; i++ )
        {
            if ( item.ContainsKey( i ) )
            {
                info.item.Add( i, item[i] );
            }
        }
        info.soulStone = soulStone;

        if (ownedCard != null)
        {
            info.ownedCard = new int[ownedCard.Length];
            for (int i = 0; i < ownedCard.Length; ++i)
            {
                info.ownedCard[i] = ownedCard[i];
            }
        }else{
            info.ownedCard = null;
        }

        info.campaign = campaign;				//キャンペーン参加できているかどうか
        info.presentCnt = presentCnt;				//プレゼント所持数
        info.clientFlag = clientFlag;				//クライアントフラグ
        info.optionFlag = optionFlag;				//オプションフラグ
        info.extra_ap_time = extra_ap_time;
        // Shared references, not copies: changes made through either profile to these objects show
        // in both.
        info.gold_up = gold_up;
        info.deck = deck;
        info.presentList = presentList;
        info.composeInfo = composeInfo;
        info.exp_up = exp_up;
        info._cardProgress = _cardProgress;

        return info;
    }

    public int money
    {
        get
        {
            // Coin count stored as item key 10; 0 only when the whole table is null.
            return item == null ? 0 : item[10];
        }
    }
    public int gachaPt
    {
        get
        {
            // Gacha points stored as item key 11.
            return item == null ? 0 : item[11];
        }
    }

    //ＡＰの全快までの残り時間
    public int staminaFillTime
    {
        get
        {
            // Seconds until AP is full; zero or negative once the refill time has passed.
            return stmRefillTime - DataManager.getServerTime();
        }
    }
    //ＡＰの総量
    public int staminaNow
    {
        get
        {
            int APNow = staminaMax;
            int playerAP = APNow;     //正直初期化に意味なくね？うごしたら消す
            int restTime = staminaFillTime;
            if (restTime > 0)
            {                             // 回復時刻を過ぎていたら保留しているＡＰを全回復する
                // Each whole recovery period still outstanding lowers current AP by one, and a
                // partly elapsed period costs one more. With staminaMax 20, stamina_recover 180
                // and 400 s left: 400/180 = 2 gives 18, the remainder 40 makes it 17.
                playerAP = APNow - (restTime / DataManager.config.stamina_recover);
                if ((restTime % DataManager.config.stamina_recover) != 0)
                    playerAP--;
            }
            // Extra AP time counts in whole periods on top, so extra_ap_time 360 with
            // stamina_recover 180 adds 2; the result can exceed staminaMax.
            return playerAP + (extra_ap_time / DataManager.config.stamina_recover); //残り時間を回復量で割る
        }
    }

    //ＢＰの全快までの残り時間
    public int powerFillTime
    {
        get
        {
            return pwrRefillTime - DataManager.getServerTime();
        }
    }
    //ＢＰの総量
    public int powerNow
    {
        get
        {
            int BPNow = powerMax;
            int playerBP = BPNow;
            int restTime = powerFillTime;
            if (restTime > 0)
            {
                // Same rounding as staminaNow with power_recover, but with no extra time added, so
                // BP never exceeds powerMax.
                playerBP = BPNow - (restTime / DataManager.config.power_recover);
                if ((restTime % DataManager.config.power_recover) != 0)
                    playerBP--;
            }
            return playerBP;
        }
    }

    // パーティー編成の更新
    public void UpdatePartyInfo( long[] main, long[] sub )
    {
		// Stores the caller's arrays themselves, so later edits by the caller change this
		// profile's legacy formation.
		mainForm = main;
		subForm = sub;
    }

    /// <summary>
    /// Fills local defaults for a new player; the name comes from the localized text table.
    /// </summary>
    public void CreateDefault()
    {
        name = Text.Get("daUser_v2_918");
        lv = 1;
        exp = 0;
        friendMax = 1;
        staminaMax = 15;
        costMax    = 10;
        cardMax    = 20;
    }

    /// <summary>
    /// Checks the owned-card list by card id; negative ids and a null list give false.
    /// </summary>
    public bool IsOwnedCard(int cid)
    {
        if (cid < 0)
        {
            return false;
        }
        if (ownedCard != null)
        {
            foreach (var nCID in ownedCard)
            {
                if (nCID == cid)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Searches the held cards by card id (not by unique idx); negative ids and a null card list
    /// give false.
    /// </summary>
    public bool HasCard( int cid )
    {
        if (cid < 0)
        {
            return false;
        }
        if (card != null)
        {
            foreach (CardInfo c in card)
            {
                if (c.ID == cid)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Places a newly added card into the legacy formation: it is skipped if a card with the same
    /// id is already in any main or sub slot, otherwise it goes into the first empty main slot,
    /// then the first empty sub slot, and nothing happens if both are full.
    /// </summary>
    private void CheckFormationDebug(int cid, long idx)
    {
        DebugUtils.Assert(idx != 0L, "Invalid CardIndex was specified:" + idx);

        // 空の枠を取得
        int findMainBlank = -1;
        int findSubBlank = -1;

        // 適当に探してみる
        for (int mfNum = 0; mfNum < mainForm.Length; ++mfNum)
        {
            // 空
            if ( findMainBlank < 0 && mainForm[mfNum] == -1L )
            {
                findMainBlank = mfNum;
            }
            // 同キャラ
            if (cid == GetCardIDByIndex(mainForm[mfNum]))
            {
                // Empty slots hold -1, and GetCardIDByIndex(-1) returns -1 unless a card has idx
                // -1, so a non-negative cid does not match an empty slot.
                return;
            }
        }
        for (int sfNum = 0; sfNum < subForm.Length; ++sfNum)
        {
            // 空
            if ( findSubBlank < 0 && subForm[sfNum] == -1L )
            {
                findSubBlank = sfNum;
            }
            // 同キャラ
            if (cid == GetCardIDByIndex(subForm[sfNum]))
            {
                return;
            }
        }
        // Main slots take priority over sub slots, even when the empty sub slot came earlier in
        // the scan.
        if (findMainBlank >= 0)
        {
            mainForm[findMainBlank] = idx;
            return;
        }
        if (findSubBlank >= 0)
        {
            subForm[findSubBlank] = idx;
            return;
        }
    }

    /// <summary>
    /// Creates a character card from an id, gives it the next unique idx, tries to slot it into the
    /// formation and returns the new card count.
    /// </summary>
    public int AddCardDebug(int cid)
    {
        int cardNum = 0;

        if (card == null)
        {
            card = new CardInfo[1];
        }
        else
        {
            cardNum = card.Length;
            Array.Resize(ref card, cardNum + 1);
        }

        // cardIdx is raised before use, so the first card added to a profile with cardIdx 0 gets
        // idx 1.
        cardIdx++;
        card[cardNum] = new CardInfo(cid, CardType.Chara);
        card[cardNum].idx = cardIdx;    //ユニークIDを入力

        CheckFormationDebug(cid, cardIdx);
        return card.Length;
    }

    /// <summary>
    /// Appends an existing card and returns the new count. Unlike AddCardDebug, info.idx is not
    /// assigned here.
    /// </summary>
    public int AddCard(CardInfo info)
    {
        int cardNum = 0;

        if (card == null)
        {
            card = new CardInfo[1];
        }
        else
        {
            cardNum = card.Length;
            Array.Resize(ref card, cardNum + 1);
        }

        card[cardNum] = info;
        // Counted after the append, keeping cardIdx in step with the number of cards ever added.
        cardIdx++; // ユニークインデックスの更新
        return card.Length;
    }

    //
    // カード情報を取得
    //
    public CardInfo GetCardInfoByIndex(long index)
    {
        // Looks a card up by its unique idx rather than by its card id; returns null when no card
        // matches, and card must be non-null.
        DebugUtils.Assert(index != 0L, "Invalid CardIndex was specified:" + index);

        foreach (var c in card)
        {
            if (c.idx == index)
            {
                return c;
            }
        }

        // エラー -> 不定
        return null;
    }
    //
    // カードの設定
    //
    public bool SetCardInfo(CardInfo info)
    {
        // Replaces the held card whose idx equals info.idx; returns false and changes nothing if
        // there is none.
        long undifindex = info.idx;
        for (int i = 0; i < card.Length; ++i)
        {
            if (card[i].idx == undifindex)
            {
                card[i] = info;
                return true;
            }
        }
        return false;
    }
    public CardInfo GetCardInfoDebug(int index)
    {
        // Looks up by array position; positions at or past the end give null.
        if (index >= card.Length)
        {
            return null;
        }
        return card[index];
    }

    //
    // カードインデックスからカードＩＤを取得する
    //
    public int GetCardIDByIndex(long idx)
    {
        // Resolves a unique card idx to its card id, or -1 when no held card has that idx.
        // GetParty and CheckFormationDebug use the -1 to skip slots.
        DebugUtils.Assert(idx != 0L, "Invalid CardIndex was specified:" + idx);

        foreach (var c in card)
        {
            if (c.idx == idx)
            {
                return c.ID;
            }
        }

        // エラー -> 不定
        return -1;
    }
    /// <summary>
    /// Counts held copies with the given card id; 0 when none match. card must be non-null.
    /// </summary>
    public int NumCard(int cid)
    {
        int count = 0;
        foreach (CardInfo c in card)
        {
            if (c.ID == cid)
                count = count + 1;
        }
        return count;
    }

    //
    // ソートした時に最初に出てくるカードかどうか
    //
    public bool isFirstCard( int idx )
    {
        // True only when the card with this idx is the earliest card of its id in the card array.
        // Example: ids at idx 3, 5 and 8 are 7, 9 and 7, so isFirstCard(3) is true and
        // isFirstCard(8) is false.
        int cid = GetCardIDByIndex( idx );

        long findFirstIdx = -1;
        foreach (var c in card)
        {
            if (c.ID == cid)
            {
                if (findFirstIdx == -1) findFirstIdx = c.idx;
            }
        }
        return findFirstIdx == idx;
    }

    //
    // カード情報を削除
    //
    public bool RemoveCard(long idx)
    {
        // Rebuilds the card array without every entry whose idx matches and returns whether any
        // was removed.
        DebugUtils.Assert(idx != 0L, "Invalid CardIndex was specified:" + idx);

        // 削除フラグ
        bool result = false;

        int cardNum = 0;
        int preNum = card.Length;
        // Built at full size and trimmed afterwards, so the kept cards keep their order.
        CardInfo[] newCard = new CardInfo[card.Length];
        for (int i = 0; i < preNum; i++)
        {
            if (idx == card[i].idx)
            {
                result = true;
            }
            else
            {
                newCard[cardNum++] = card[i];
            }
        }

        Array.Resize(ref newCard, cardNum);

        card = newCard;

        DebugUtils.Assert(cardNum == card.Length, "Card Delete error: number of cards logical error");
        // This check assumes exactly one card held the idx; none or several matches trip the
        // assertion.
        DebugUtils.Assert(cardNum == preNum - 1, "Card Delete error: number of cards logical error");

        return result;
    }
    //
    // カード情報を複数削除
    //
    public int RemoveCards(long[] cards)
    {
        // Removes every held card whose idx appears in cards and returns how many went.
        // removeCount actually counts the cards that are kept.
        int removeCount = 0;
        int preNum = card.Length;

        CardInfo[] newCard = new CardInfo[card.Length];
        for (int c = 0; c < preNum; ++c)
        {
            var exists = false;
            foreach (var d in cards)
            {
                DebugUtils.Assert(d != 0L, "Invalid CardIndex was specified:" + d);

                if (card[c].idx == d)
                {
                    exists = true;
                    break;
                }
            }

            if (!exists)
            {
                // Kept cards are packed to the front in their original order before the array is
                // trimmed.
                newCard[removeCount++] = card[c];
            }
        }

        // 配列の長さを変更
        Array.Resize(ref newCard, removeCount);

        // 新しい配列を代入
        card = newCard;

        DebugUtils.Assert(removeCount == card.Length, "Card Delete error: number of cards logical error");
        DebugUtils.Assert((preNum - removeCount) == cards.Length, "Card Delete error：(preNum - newNum) == cards.Length ");

        // Number removed: 10 cards before and 7 kept gives 3. The assertion above expects this to
        // equal cards.Length, so every idx passed should exist once.
        return preNum - removeCount;
    }

    /* 1601リニューアル デッキ */
    public PartyForm GetPartyForm(int partyIdx)
    {
        // Returns the form at partyIdx, or null outside 0 to forms.Length - 1.
        if (partyIdx < 0 || partyIdx >= forms.Length) {
            return null;
        }

        // For the first form while it is active, a missing deck or an empty first deck slot makes
        // the legacy mainForm/subForm get copied into forms[0] of DataManager.user.player before
        // it is returned. The loops use that player's array lengths and read this instance's
        // arrays.
        if (nowFormIdx == 0 && partyIdx == 0) // 3DS;環境移行でデッキが消える問題のリトライ
        {
            if (deck == null || deck.mainForm0 == null || deck.mainForm0[0] == -1L) {
                for (int i1 = 0; i1 < DataManager.user.player.mainForm.Length; ++i1)
                {
                    DataManager.user.player.forms[0].mainForm[i1] = mainForm[i1];
                }
                for (int i2 = 0; i2 < DataManager.user.player.subForm.Length; ++i2)
                {
                    DataManager.user.player.forms[0].subForm[i2] = subForm[i2];
                }
            }
        }

        return forms[partyIdx];
    }

    // パーティー情報
    public long[] GetParty(int partyIdx)
    {
        // Flattens a party into the card idx values that are in use: main slots first, then sub
        // slots. Null when partyIdx is out of range.
        PartyForm form = GetPartyForm(partyIdx);
        if (form == null)
        {
            return null;
        }
        long[] main = form.mainForm;
        long[] sub = form.subForm;
        long[] data = new long[main.Length + sub.Length];
        int idx = 0;
        foreach (var i in main)
        {
            DebugUtils.Assert(i != 0L, "Invalid CardIndex was specified:" + i);

            // Empty slots (-1) and indexes that no longer resolve to a held card of
            // DataManager.user.player are left out.
            if (i == -1L)
                continue;
            if (DataManager.user.player.GetCardIDByIndex(i) < 0)
                continue;
            data[idx++] = i;
        }
        foreach (var i in sub)
        {
            DebugUtils.Assert(i != 0L, "Invalid CardIndex was specified:" + i);

            if (i == -1L)
                continue;
            if (DataManager.user.player.GetCardIDByIndex(i) < 0)
                continue;
            data[idx++] = i;
        }
        // Trimmed to the slots actually filled: main {5,-1,7,-1} and sub {9,-1} with all three
        // held give {5,7,9}.
        Array.Resize(ref data, idx);
        return data;
    }

    // カード熟練度の取得
    public void CheckCardProgress(object data)
    {
        // Replaces the whole progress list with the parsed server data.
        _cardProgress = MiniJSON.Json.ToObjectArray<CardProgress[]>(data);
    }

    // 所持カード種類取得
    public int GetTotalOwnedCard()
    {
        // Counts distinct cards with progress records; 0 before any data has been loaded.
        if (_cardProgress == null)
            return 0;

        int total = _cardProgress.Length;

        return total;
    }

    // キャラのカード情報を返す
    public CardProgress GetCardProgress(int cid)
    {
        // Linear search by card id; null when no data is loaded or the card has no record.
        if (_cardProgress == null)
            return null;

        foreach (var card in _cardProgress)
        {
            if (card.cid == cid)
            {
                return card;
            }
        }

        return null;
    }
}

/// <summary>
/// Timed multiplier effect; validtime is compared against server time.
/// </summary>
public class StatueExpUp
{
    public int validtime;		// 1601更新　効果終了時間追加
    public float rate;
}

//カード熟練度
public class CardProgress
{
    /// <summary>
    /// Progress record for one card id, listing quest and skill ids.
    /// </summary>
    public int cid;
    public int[] quest;      //クリアした進化クエスト
    public int[] skillid;	//会得したスキル
}

public class FriendInfo
{
    /// <summary>
    /// Friend or candidate entry as sent by the server.
    /// </summary>
    public int uid;
    public int lv;
    public int lasttime; //最終ログイン
    public int send_ap_remaining_time;              // APを送信して良い残り時間

    public int able_receive_ap;     //受信可能数

    public string name;
    public CardInfo card;

    public int friendNum;				//フレンド数
    public int friendMax;				//最大フレンド数   FriendList Footerにいれてしまおうか
    public bool isFriend;			//フレンドかどうか

    public string fb_id;	// FacebookのID
    public string friend_id;	// 招待で使用するID
    public bool first_purchased;    // 招待フレンド DL時用
};

public class PresentInfo
{
    /// <summary>
    /// One present with its identifier, texts and item payload.
    /// </summary>
    public long idx;
    public string title;
    public string text;
    public ItemDetail data;
    public string name;
};

public class FriendOfferedCount
{
    /// <summary>
    /// Count of presents offered by friends, with its expiry in server time.
    /// </summary>
    public int cnt;      //フレンドからのプレゼント数
    public int validtime;                // オファー数 有効期限（サーバー時刻）
}
//account関連で使う
public class UserAccount
{
    /// <summary>
    /// Account name and its password expiry time.
    /// </summary>
    public string account;
    public int pass_validtime;
};

/* 1601リニューアル デッキ */
public class PartyForm
{
    /// <summary>
    /// One party formation of card idx values, with -1 marking an empty slot.
    /// </summary>
    public long[] mainForm;
    public long[] subForm;

    public bool isEnable
    {
        get	{
            // A form counts as usable when its first main slot holds a card; mainForm must be
            // non-null and non-empty.
            return mainForm[0] != -1;
        }
    }

    /// <summary>
    /// Copies into fixed-size arrays of four main and two sub slots, so the source needs at least
    /// that many slots, and any extra slots are dropped.
    /// </summary>
    public PartyForm DeepCopy()
    {
        PartyForm info = new PartyForm();

        info = new PartyForm();
        info.mainForm = new long[]{-1,-1,-1,-1};
        for (int i=0; i<info.mainForm.Length; i++) {
            info.mainForm[i] = this.mainForm[i];
        }
        info.subForm = new long[]{-1,-1};
        for (int i=0; i<info.subForm.Length; i++) {
            info.subForm[i] = this.subForm[i];
        }
        return info;
    }
}

/* 1601リニューアル デッキ */
public class PartyDeck
{
    /// <summary>
    /// Deck data for five formation slots as sent by the server; update pushes it into the global
    /// player's forms.
    /// </summary>
    public PartyDeck()
    {}

    public void update(bool isReplace)
    {
		// Writes slots 0 to 4 in order, then adopts the deck's active index;
		// DataManager.user.player.forms must have at least five forms.
		overwriteDeck( 0, mainForm0, subForm0, isReplace );
		overwriteDeck( 1, mainForm1, subForm1, isReplace );
		overwriteDeck( 2, mainForm2, subForm2, isReplace );
		overwriteDeck( 3, mainForm3, subForm3, isReplace );
		overwriteDeck( 4, mainForm4, subForm4, isReplace );
		DataManager.user.player.nowFormIdx = nowFormIdx;
	}
	public void remove(int idx)
	{
		// Resets one of the global player's forms to all-empty slots; idx must be a valid form
		// index.
		DataManager.user.player.forms[idx].mainForm = new long[]{-1,-1,-1,-1};
		DataManager.user.player.forms[idx].subForm = new long[]{-1,-1};
	}
	private void overwriteDeck(int idx, long[] main,long[] sub, bool isReplace)
	{
		// Without replace, a null main array leaves the slot as it is; with replace the slot is
		// cleared first.
		if (main==null && !isReplace)
		return;

		// Reaching here clears the slot, so every early return below leaves it empty.
		DataManager.user.player.forms[idx].mainForm = new long[]{-1,-1,-1,-1};
		DataManager.user.player.forms[idx].subForm = new long[]{-1,-1};

		if (main==null)
			return;
		if( DataManager.user.player.forms[idx].mainForm.Length != main.Length )
			return;
		// Without replace, deck data whose first main slot is -1 is treated as absent and the slot
		// stays cleared.
		if( !isReplace && main[0]==-1 )
			return;

		// Copies as many slots as the global player's legacy mainForm has; the length check above
		// expects that to match the form's main length.
		for(int i=0;i<DataManager.user.player.mainForm.Length;++i)
		{
			DataManager.user.player.forms[idx].mainForm[i] = main[i];
		}

		// A missing or mismatched sub array leaves the sub slots empty while main keeps its copied
		// cards.
		if (sub == null)
			return;
		if( DataManager.user.player.subForm.Length != sub.Length )
			return;
		
		for(int i=0;i<DataManager.user.player.subForm.Length;++i)
		{
			DataManager.user.player.forms[idx].subForm[i] = sub[i];
		}
	}
    /// <summary>
    /// Active form index and the five slot pairs; any array may be null when the server omits that
    /// slot.
    /// </summary>
    public int nowFormIdx;
    public long[] mainForm0, subForm0;
    public long[] mainForm1, subForm1;
    public long[] mainForm2, subForm2;
    public long[] mainForm3, subForm3;
    public long[] mainForm4, subForm4;
}

public class daTransferAP
{
    public int friend_id;		// friend_idはFBのIDではない
    public int received_time;             /* 送られてきた時刻 */
    public int sent_time;             /* 送った時刻 */
    public int received;		/* true / false */
}

public class daUser
{
    public PlayerInfo player;
    public UserAccount account;

    /// <summary>
    /// The lists the server sends; null until loaded or after ClearProgress.
    /// </summary>
    public FriendInfo[] friendList;
    public FriendInfo[] offeredList;

    public FriendOfferedCount offeredCount;

    /// <summary>
    /// Expiry times of the cached lists; ClearProgress resets them to -1.
    /// </summary>
    public int FriendListExpire;	//フレンドリストの有効期限
    public int OfferedListExpire;	//あげてみないかリストの有効期限

    public daUser ()
    {
    }

    public string os
    {
        // Fixed platform name returned whatever the device.
        get { return "Android"; }
    }

    // 進行情報のクリア
    public void ClearProgress()
    {
        // Drops every loaded user object so the next login starts from nothing.
        player = null;
        account = null;

        friendList = null;
        offeredList = null;

        offeredCount = null;

        FriendListExpire = -1;
        OfferedListExpire = -1;
    }

    // フレンドかどうか
    public bool isFriend(int uid)
    {
        // Linear search of friendList by user id; a list that is not loaded counts as no friend.
        if (friendList == null)
        {
            return false;
        }
        else
        {
            foreach (FriendInfo f in friendList)
            {
                if (f.uid == uid)
                    return true;
            }
            return false;
        }
    }

    public int friends
    {
        get
        {
            if (friendList != null)
                return friendList.Length;
            else
                return 0;
        }
    }

    /// <summary>
    /// Reading with no count loaded gives 0; setting creates the holder on first use.
    /// </summary>
    public int offereds
    {
        get
        {
            if (offeredCount != null)
                return offeredCount.cnt;
            else
                return 0;
        }
        set
        {
            if (offeredCount == null)
                offeredCount = new FriendOfferedCount();
            offeredCount.cnt = value;
        }
    }
    public void RemoveOfferedList(int uid)
    {
        // Removes every offered entry with the given uid; offeredList must be non-null.
        List<FriendInfo> newList = new List<FriendInfo>();

        foreach (FriendInfo f in offeredList)
        {
            if (f.uid != uid)
            {
                newList.Add(f);
            }
        }

        offeredList = newList.ToArray();

        // Updates the count on the global DataManager.user, not necessarily this instance.
        DataManager.user.offereds = offeredList.Length;
    }

    public void ClearOfferedList()
    {
        // Also resets the global offered count to 0.
        offeredList = null;
        DataManager.user.offereds = 0;
    }

    public void CreateNewUser()
    {
        // Fresh player with default values and empty, non-null friend lists.
        player = new PlayerInfo();
        player.CreateDefault();
        friendList = new FriendInfo[0];
        offeredList = new FriendInfo[0];
    }
}

public class QuestEventList
{
	public int type;
	public int quest_id;
};

public class QuestEventParam
{
    /// <summary>
    /// Multipliers where 1.0 means no change.
    /// </summary>
    public float ap;                // AP消費量
    public float exp;               // 評価EXP
    public float chara_exp;         // キャラクターEXP
    public float gold;              // 倍率
};

public class QuestEventData
{
    public int start;                   // 開始日時
    public int end;                     // 終了日時

    public QuestEventList[] quest_list;

    public QuestEventParam param;

    /// <summary>
    /// One display line per multiplier that differs from 1.0, in the order AP, rank EXP, character
    /// EXP, gold. Example: ap 1.0 and exp 1.5 give one line, "RankEXP 1.5" plus the localized
    /// suffix. No param gives an empty list.
    /// </summary>
    public List<string> GetQuestEventParamTxt()
    {
        List<string> txtList = new List<string>();

        string txt = string.Empty;
        if ( param != null )
        {
            float sub = param.ap - 1.0f;
                   // Float tolerance test: values within float.Epsilon of 1.0 are treated as
                   // unchanged and produce no line.
                   if ( Mathf.Abs( sub ) > float.Epsilon ) {
                txt = "AP " + param.ap + Text.Get("daVarious_v2_921");
                txtList.Add(txt);
            }
            sub = param.exp - 1.0f;
            if ( Mathf.Abs( sub ) > float.Epsilon ) {
                txt = "RankEXP " + param.exp + Text.Get("daVarious_v2_921");
                txtList.Add(txt);
            }
            sub = param.chara_exp - 1.0f;
            if ( Mathf.Abs( sub ) > float.Epsilon ) {
                txt = Text.Get("daVarious_v2_922") + param.chara_exp + Text.Get("daVarious_v2_921");
                txtList.Add(txt);
            }

            sub = param.gold - 1.0f;
            if ( Mathf.Abs( sub ) > float.Epsilon ) {
                txt = Text.Get("daVarious_v2_923") + param.gold + Text.Get("daVarious_v2_921");
                txtList.Add(txt);
            }
        }

        return txtList;
    }
};


public class daVarious
{
    /// <summary>
    /// Quest events parsed from server data; null until ToObject runs.
    /// </summary>
    private QuestEventData[] _questEventList;

    public daVarious()
    {}

    public void ToObject(object data)
    {
        // Replaces the whole event list with the parsed data.
        _questEventList = MiniJSON.Json.ToObjectArray<QuestEventData[]>( data );
    }

    // 指定クエストのイベント情報存在チェック
    public bool IsExistEventData(int quest_id)
    {
        if ( GetQuestEventData( quest_id ) != null )
        {
            return true;
        }
        return false;
    }

    public QuestEventData GetQuestEventData( int quest_id )
    {
        if ( _questEventList == null )
        {
            return null;
        }

        // Returns the first event, in list order, that is running now and names the quest; later
        // matching events are ignored.
        for( int i = 0 ; i < _questEventList.Length ; ++i)
        {
            if (IsTimeValid(_questEventList[i].start, _questEventList[i].end))
            {
                if ( _questEventList[i].quest_list == null )
                {
                    // Events with no quest list are skipped instead of failing.
                    continue;
                }
                for ( int j = 0 ; j < _questEventList[i].quest_list.Length ; ++j)
                {
                    if ( _questEventList[i].quest_list[j].quest_id == quest_id )
                    {
                        return _questEventList[ i ];
                    }
                }
            }
        }

        return null;
    }

    public float GetAPBonus(int quest_id)
    {
        // Default multiplier when no running event covers the quest.
        float ap = 1.0f;

        var info = GetQuestEventData( quest_id );
        if ( info !=null && info.param != null)
        {
            // Zero or negative AP multipliers fall back to 1.0.
            if (info.param.ap > 0.0f)
            {
                return info.param.ap;
            }
        }
        return ap;
    }

    bool IsTimeValid(int start, int end)
    {
        // Start time counts as running and end time does not: start 100, end 200 is valid for
        // server times 100 to 199.
        if( start <= DataManager.getServerTime() && end > DataManager.getServerTime() )
            return true;
        else
            return false;
    }
}

public class weaponParameter {
	public	int		id;
	public	string	name;
	public	int		rank;
	public	string	model;
	public	WeaponKind	type;
	public	int		attackMax;
	public	int		criticalMax;
	public	int		guardMax;
	public	int		skill;
}

public class weaponEvolve {
	public	int		evol_dst;
	public	int		id;
	public	string	name;
	public	string	profile;
	public	int		rank_limit;
	public	int		rarity;
	public	int[]	usable;
	public	int		ring;
	
	/// <summary>
	/// Converts rarity into an index with the same rule CardInfo uses.
	/// </summary>
	public int GetRarityIndex() {
		return CardInfo.GetRarityIndex(rarity);
	}
}

public class weaponReinforce {
	public	int		id;
	public	string	name;
	public	string	profile;
	public	int		rank_limit;
	public	int		rarity;
	public	float	success_rate;
	public	WeaponKind type;
	public	int		ring;

	public int GetRarityIndex() {
		return CardInfo.GetRarityIndex(rarity);
	}
}

/// <summary>
/// Weapon, evolve and reinforce tables; the class is the comparer for all three, ordering by id so
/// that each table can be sorted and binary-searched.
/// </summary>
public class daWeapon : IComparer<weaponParameter>, IComparer<weaponEvolve>, IComparer<weaponReinforce> {
	public	weaponParameter[]	weaponlist;
	public	weaponEvolve[]		evolve;
	public	weaponReinforce[]	reinforce;
	
	int IComparer<weaponParameter>.Compare(weaponParameter x, weaponParameter y) {
		return x.id.CompareTo(y.id);
	}
	int IComparer<weaponEvolve>.Compare(weaponEvolve x, weaponEvolve y) {
		return x.id.CompareTo(y.id);
	}
	int IComparer<weaponReinforce>.Compare(weaponReinforce x, weaponReinforce y) {
		return x.id.CompareTo(y.id);
	}
	
	public void clear() {
		weaponlist = null;
		evolve     = null;
		reinforce  = null;
	}
	
	/// <summary>
	/// Negative ids are rejected before searching; other ids return the matching weapon or null.
	/// </summary>
	public weaponParameter get(int id) {
		if (id < 0) {
			return null;
		}
		
		weaponParameter p = new weaponParameter();
		p.id = id;
		// Correct only after SortList has ordered weaponlist by id.
		int idx = Array.BinarySearch(weaponlist, p, this);
		if (idx >= 0) {
			return weaponlist[idx];
		} else {
			return null;
		}
	}
	
	public weaponEvolve getEvolve(int id) {
		weaponEvolve p = new weaponEvolve();
		p.id = id;
		int idx = Array.BinarySearch(evolve, p, this);
		if (idx >= 0) {
			return evolve[idx];
		} else {
			return null;
		}
	}
	
	public weaponReinforce getReinforce(int id) {
		weaponReinforce p = new weaponReinforce();
		p.id = id;
		int idx = Array.BinarySearch(reinforce, p, this);
		if (idx >= 0) {
			return reinforce[idx];
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// All three arrays must be assigned, since Array.Sort rejects a null array; it must run before
	/// any lookup.
	/// </summary>
	public void SortList () {
		Array.Sort (weaponlist, this);
		Array.Sort (evolve, this);
		Array.Sort (reinforce, this);
	}
}



public class DeviceInfo
{
    private ulong _idSession;
    private uint _idServer;
    private DateTime _loginTime;
}


public class EarlyBird : MonoBehaviour {
    
    const int SECONDS_IN_ONE_MINUTE = 60;

    /// <summary>
    /// Seconds left when the countdown was started, and the latest computed remainder.
    /// </summary>
    public static long initialTimeLeft = 0;
    public static long timeLeft = 0;

    /// <summary>
    /// Local time of day in seconds when the countdown started.
    /// </summary>
    public static long m_startingTime;

    public static string label;

    /// <summary>
    /// True means no countdown is running; UpdateElapsedTime does nothing then.
    /// </summary>
    public static bool earlybirdOver = true;

    /// <summary>
    /// Starts a countdown from timeLeft seconds, sets the label right away and records the local
    /// time of day as the starting point.
    /// </summary>
    public static void SetRemainingTimeLeft(long timeLeft)
    {
        initialTimeLeft = timeLeft;

        ConvertSecondsToHoursMins(timeLeft);

        DateTime currentTime = DateTime.Now;
        // Seconds since local midnight: 10:02:05 gives 36125.
        m_startingTime = (currentTime.Hour * 3600) + (currentTime.Minute * SECONDS_IN_ONE_MINUTE) + (currentTime.Second); 

        earlybirdOver = false;
    }

    private static void ConvertSecondsToHoursMins(long timeLeft)
    {
        // Formats seconds as HH:MM:SS: 3725 gives 01:02:05. Hours are not capped at 24.
        long sec = timeLeft % 60;
        long min = (timeLeft / 60) % 60;
        long hours = (timeLeft / 60) / 60;

        label = string.Format("{0:D2}:", hours) +
                             string.Format("{0:D2}:", min) +
                             string.Format("{0:D2}", sec);
    }

    public static void UpdateElapsedTime()
    {
        if (earlybirdOver)
        {
            // No need to update our anything
            return; 
        }

        DateTime now = DateTime.Now;
        long sessionAge = (now.Hour * 3600) + (now.Minute * SECONDS_IN_ONE_MINUTE) + (now.Second);

        // Initial time minus the seconds elapsed since the start: initial 600, start 36000
        // (10:00:00), now 36200 gives 400.
        timeLeft = initialTimeLeft - sessionAge + m_startingTime;

        if (timeLeft > 0)
        {
            ConvertSecondsToHoursMins(timeLeft);
        }
        else
        {
            // At zero or below the countdown ends; the label keeps its last formatted value.
            earlybirdOver = true;
        }
    }

    void Update()
    {
    }
}
