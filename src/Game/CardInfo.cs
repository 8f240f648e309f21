/// <summary>
/// A card the player owns (character, weapon material or character material), as the server sends it
/// in CARD_LIST, FriendInfo.card, battle earnings and PvP parties. update() fills what the masters hold.
/// </summary>
public class CardInfo
{
	/// <summary>
	/// -1 means no owned index yet, as for a card built from an ID alone.
	/// </summary>
	public long		idx = -1L;			// unique index of the owned card
	public int		ID;					// card (character / material) id
	public CardType	type = CardType.Chara;
	public CardFlag	flag = CardFlag.Normal;
	public int		lv = 1;
	public int		exp;
	public int		disp_exp;
	public int		next_exp;
	public int		limit_break;
	public int		maxlv_now;
	public int		rarity;
	public bool		locked;
	public bool		is_new;
	public bool		notOwnedCard;
	public int		HP;
	public int		ATK;
	public int		sellPrice;
	public int[]	skillid;
	public int		skilllv;
	public int		weaponid;
	public int		weaponlv;
	public int		weaponAttack;
	public int		weaponCritical;
	public int		weaponGuard;
	public daDrama	drama;

	public CardInfo()
	{
	}

	public CardInfo(int cid, CardType cardType)
	{
		ID = cid;
		type = cardType;
		update();
	}

	/// <summary>
	/// Index of the rarity frame (0 bronze, 1 silver, 2 gold) for a master rarity value.
	/// </summary>
	public static int GetRarityIndex(int rarity)
	{
		// For example, rarity 5 gives 2, rarity 2 gives 1, and 1 or 0 gives 0.
		if (rarity >= 3) return 2;
		if (rarity == 2) return 1;
		return 0;
	}

	public int GetRarityIndex()
	{
		return GetRarityIndex(rarity);
	}

	/// <summary>
	/// Fills the values that come from the master data (rarity, level cap, base status).
	/// </summary>
	public void update()
	{
		if (!IsMasterReady()) return;
		switch (type) {
			case CardType.Chara: {
				charaParameter cp = DataManager.chara.get(ID);
				if (cp == null) break;
				rarity = cp.rarity;
				// Only zero or unset values are filled, so values already sent by the server are
				// kept.
				if (maxlv_now <= 0) maxlv_now = cp.maxlv;
				if (HP <= 0) HP = cp.inihp;
				if (ATK <= 0) ATK = cp.iniap;
				// Cloned so that changing this card's skills leaves the master's array as it is.
				if (skillid == null && cp.skillid != null) skillid = (int[])cp.skillid.Clone();
				if (weaponid <= 0) weaponid = cp.weaponid;
				break;
			}
			case CardType.CharaReinforce: {
				charaReinParam rp = DataManager.chara.getReinforce(ID);
				if (rp != null) rarity = rp.rarity;
				break;
			}
			case CardType.CharaLimitBreak: {
				charaLimitBreakParam lp = DataManager.chara.getLimitBreak(ID);
				if (lp != null) rarity = lp.rarity;
				break;
			}
			case CardType.WeaponEvolve: {
				weaponEvolve ev = DataManager.weapon.getEvolve(ID);
				if (ev != null) rarity = ev.rarity;
				break;
			}
			case CardType.WeaponReinforce: {
				weaponReinforce rf = DataManager.weapon.getReinforce(ID);
				if (rf != null) rarity = rf.rarity;
				break;
			}
		}
	}

	// the masters live in DataManager, which may not be created yet (e.g. a card made before login)
	private static bool IsMasterReady()
	{
		try {
			// Any NullReferenceException here counts as not ready. update() then does nothing and
			// can be called again later.
			return DataManager.chara != null && DataManager.weapon != null;
		} catch (System.NullReferenceException) {
			return false;
		}
	}

	/// <summary>"lv/max" (or only the level when withMax is false).</summary>
	public string LevelPerMaxText(bool withMax)
	{
		// A cap of 0 or less gives only the level, e.g. "12". Otherwise it gives "12/40".
		if (!withMax || maxlv_now <= 0) return lv.ToString();
		return lv + "/" + maxlv_now;
	}

	public CardInfo DeepCopy()
	{
		// MemberwiseClone shares references. Only skillid is copied again; drama stays shared with
		// the source.
		CardInfo ret = (CardInfo)MemberwiseClone();
		if (skillid != null) ret.skillid = (int[])skillid.Clone();
		return ret;
	}
}
