/*
 * Keeps the card-list state behind party editing, compose, sell, PVP and arena selection.
 * `_memberList` holds five lists, one per party form, and each wraps every owned card in a
 * MemberData tagged Party, Sub, None or SP, with per-card compose, PVP and arena marks. The list
 * getters copy one slot, run FilterCards and then SortCards, and return null when nothing is left.
 * Edits start with SetChangeTarget; RemoveFromParty or ChangeTypeParty then move cards,
 * ResetPartyMember rewrites the copied PartyForm arrays, and change flags are raised for callers
 * to poll and clear. Sort and filter choices per ListType are static, shared by all instances and
 * saved in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * パーティ管理クラス.
 */
public class PartyManager
{
    /// <summary>パーティ・サポート</summary>
	public enum CharacterType
	{
        /// <summary>パーティー</summary>
		Party = 0,	
        /// <summary>サポート</summary>
		Sub,		
        /// <summary>なし（出撃もサポートもしない）</summary>
		None,		
        /// <summary>スペシャルキャラ（パーティー、サポート、強化、強化外の分類に属さないキャラ）</summary>
        SP,
        /// <summary>数</summary>
		Max			
	}

    /// <summary>消費キャラ、素材キャラ、売却キャラ</summary>
	public enum ComposeType
	{
        /// <summary>消費キャラ</summary>
        Base = 0,
        /// <summary>素材キャラ</summary>
        Resource,
        /// <summary>売却キャラ</summary>
        Sell,
        /// <summary>なし</summary>
        None,
        /// <summary>数</summary>
        Max
	}

    /// <summary>PVP参加選択の種類</summary>
    public enum PVPType {
        /// <summary>選択中</summary>
        Selected = 0,
        /// <summary>なし</summary>
        None = 1,
        /// <summary>
        /// Max is the count of PVP choices. MemberData._pvpType holds one of the other two values.
        /// </summary>
        Max = 2
    }

    /// <summary>闘技場防衛・アタック参加選択</summary>
    public enum ArenaType {
        /// <summary>
        /// MemberData._arenaType starts as None. The attack and defence choices themselves live in
        /// the separate _atkSelected and _defSelected flags, not in this enum.
        /// </summary>
        None = 0,
        /// <summary>
        /// AtkSelect and DefSelect are passed as a selector to ChangeArenaTypeSelectFlag and
        /// GetArenaPartyCost, choosing which of the two flags is written or summed.
        /// </summary>
        AtkSelect,
        DefSelect,
        Max
    }

	/// <summary>ソートタイプ</summary>
	public enum SortType
	{
        /// <summary>デフォルト</summary>
		Default = 0,
        /// <summary>獲得順</summary>
		GetOrder,
        /// <summary>お気に入り/レア度が高い順</summary>
		Rarity_High,
        /// <summary>お気に入り/レア度が低い順</summary>
		Rarity_Low,
        /// <summary>コストが高い順</summary>
		Cost_High,
        /// <summary>コストが低い順</summary>
		Cost_Low,
        /// <summary>レベルが高い順</summary>
		Lv_High,
        /// <summary>レベルが低い順</summary>
		Lv_Low,
        /// <summary>HPが高い順</summary>
		HP_High,
        /// <summary>攻撃力が高い順</summary>
		Atk_High,
        /// <summary>名前順</summary>
		Name,
        /// <summary>カード枚数が多い順</summary>
		CardNum_High,
        /// <summary>売却ゴールドが高い順</summary>
		SellValue_High,
        /// <summary>売却ゴールドが低い順</summary>
		SellValue_Low,
		/// <summary>
		/// Max has no case in SortCards and falls to its default branch, which orders by ascending
		/// card idx. SortCards' Default branch relies on this when it calls GetOtherMember with
		/// SortType.Max.
		/// </summary>
		Max
	}

    /// <summary>フィルタタイプ</summary>
	public enum FilterType
	{
		None = 0,				// フィルタ無し
		CharaOnly,				// キャラのみ
		Warrior,				// 戦士
		Shield,					// 盾
		Archery,				// 弓
		Wizard,					// 魔術師
		Healer,					// 僧侶
		/// <summary>
		/// LimitBreak keeps limit-break cards. While SeqCompose._baseCharaIdx is 0 or more, it also
		/// keeps non-SP cards whose ID equals _compBaseID (see FilterCards).
		/// </summary>
		LimitBreak,				// 限界突破成長
        CharaRein,				// キャラ強化
        WeaponRein,				// 武器強化
        WeaponEvo,				// 武器進化
        Weapon_Type0,			// 種類：剣
        Weapon_Type1,			// 種類：斧
        Weapon_Type2,			// 種類：槌
        Weapon_Type3,			// 種類：弓
        Weapon_Type4,			// 種類：魔剣
        Weapon_Type5,			// 種類：神剣
        Weapon_Type6,			// 種類：格闘
        Weapon_Type7,			// 種類：銃
        Weapon_Type8,			// 種類：ライフル
        /// <summary>
        /// NotSatori keeps Chara cards whose own skill list lacks a positive skill that the master
        /// charaParameter lists at index 1 or later.
        /// </summary>
        NotSatori,              // パッシブが他キャラと異なる
		Max
	}

    /// <summary>リストの種類</summary>
	public enum ListType
	{
        /// <summary>出撃リスト</summary>
		Party_Select = 0,	// 出撃リスト
        /// <summary>その他リスト</summary>
		Party_Other,		// これ以降はSubListとして扱う
        /// <summary>消化リスト</summary>
		Compose_Base,		// 消化リスト
        /// <summary>強化素材リスト</summary>
		Compose_Resource,	// 強化素材リスト
        /// <summary>売却リスト</summary>
		Selling,
        /// <summary>ガントレットリスト</summary>
		Gauntlet_Select,
        /// <summary>闘技場防衛PT選択リスト</summary>
        Arena_Def_Select,
        /// <summary>闘技場攻撃PT選択リスト</summary>
        Arena_Atk_Select,
		/// <summary>
		/// Max equals 8, the length of _cardSortType and _cardFilterType, which are indexed by a
		/// ListType cast to int.
		/// </summary>
		Max
	}

    /// <summary>
    /// Chooses the option list and sort path. kNormal uses SortType with _sortTypeTxt. kVoiceActor
    /// and kGraphicDesigner make SortCards treat the sort index as a position in a name list.
    /// kAbilityType switches labels and stored index to the ability arrays.
    /// </summary>
    public enum eSortListType
    {
        kNormal = 0,        // 通常のソートリスト
        kVoiceActor = 1,    // 声優ソート
        kGraphicDesigner, // イラストレータソート
        kAbilityType,       // 属性不問スキルソート
    }

    /// <summary>
    /// Becomes true once sortTypeTxt has replaced the keys in _sortTypeTxt with the strings
    /// returned by Text.Get. Setting it back to false would send the already-replaced strings
    /// through Text.Get a second time.
    /// </summary>
    static public bool typeTxtLoaded = false;
	/// <summary>
	/// Holds one text key per SortType value in enum order: 14 entries, Default through
	/// SellValue_Low, so a SortType cast to int indexes its label. readonly fixes only the array
	/// reference; sortTypeTxt overwrites the elements in place.
	/// </summary>
	static public readonly string[] _sortTypeTxt = new string[]{	"PartyManager_1011", "PartyManager_1012", "PartyManager_1013",
															        "PartyManager_1014", "PartyManager_1015", "PartyManager_1016",
															        "PartyManager_1017", "PartyManager_1018", "PartyManager_1019",
															        "PartyManager_1020", "PartyManager_1021", "PartyManager_1022",
															        "PartyManager_1023", "PartyManager_1024"};
	/// <summary>
	/// Guards the one-time in-place replacement of _filterTypeTxt keys by filterTypeText, in the
	/// same way typeTxtLoaded guards the sort labels.
	/// </summary>
	static public bool _filterTextLoaded = false;
	/// <summary>
	/// Holds one text key per FilterType before Max, in enum order: 21 entries, so
	/// (int)FilterType.NotSatori, which is 20, selects the last one.
	/// </summary>
	static public string[] _filterTypeTxt = new string[] {	"PartyManager_1025", "PartyManager_1026", "PartyManager_1027",
														"PartyManager_1028", "PartyManager_1029", "PartyManager_1030",
														"PartyManager_1031", "PartyManager_1032", "PartyManager_1033",
														"PartyManager_1034", "PartyManager_1035", "PartyManager_1036",
														"PartyManager_1037", "PartyManager_1038", "PartyManager_1039",
														"PartyManager_1040", "PartyManager_1041", "PartyManager_v2_571",
                                                        "PartyManager_v2_572", "PartyManager_v2_573", "PartyManager_1042"	};
    /// <summary>
    /// The static sort-list mode read through sortListType. It is shared by every PartyManager
    /// instance and set back to kNormal by setSortListType and FilterCards.
    /// </summary>
    static private eSortListType _kSortListType = eSortListType.kNormal;
    /// <summary>
    /// Filled by makeVoiceActorList when a PartyManager is constructed, with the distinct, sorted
    /// voice-artist names of Chara cards. It is null before the first construction and replaced by
    /// each later one.
    /// </summary>
    static private string[] _sortVoiceActorList = null;
    /// <summary>
    /// Filled by makeGraphicDesignerList in the constructor with the distinct, sorted illustrator
    /// names. It is indexed by sort_graphic_designer.
    /// </summary>
    static private string[] _sortGraphicDesignerList = null;
    /// <summary>
    /// Read by sortAbilityTypeList and by sortTextArray when the mode is kAbilityType.
    /// </summary>
    static private string[] _sortAbilityTypeList = null;
    private skillParameter.eSkillFilterType[] _sortAbilityTypeList_enum;
    /// <summary>
    /// Resolves the keys in place on the first read, then returns the same array on every call. All
    /// callers share, and could alter, one array.
    /// </summary>
    static public string[] sortTypeTxt
	{
		get
		{
			// The flag makes the replacement loop run once per process. Later reads return the
			// stored strings directly.
			if(!typeTxtLoaded)
			{
				for(int i = 0; i < PartyManager._sortTypeTxt.Length; i++)
				{
					PartyManager._sortTypeTxt[i] = Text.Get(PartyManager._sortTypeTxt[i]);
				}
				typeTxtLoaded = true;
			}
			return PartyManager._sortTypeTxt;
		}
	}
	/// <summary>
	/// Resolves each key through Text.Get on the first read. The loop stops early at an entry equal
	/// to either of the two checked keys, leaving that entry and the later ones as raw keys.
	/// </summary>
	static public string[] filterTypeText {
		get{
			if(!_filterTextLoaded) {
				for(int i = 0; i < _filterTypeTxt.Length; i++) {
                    if (_filterTypeTxt[i] == "PartyManager_1043") break;
                    if (_filterTypeTxt[i] == "PartyManager_1044") break;
					_filterTypeTxt[i] = Text.Get(_filterTypeTxt[i]);
				}
				_filterTextLoaded = true;
			}
			return _filterTypeTxt;
		}
	}
    /// <summary>
    /// どの並び替えリストが有効なのかを取得する
    /// </summary>
    static public eSortListType sortListType
    {
        // The empty private setter discards any assignment. The mode changes only by writing
        // _kSortListType directly.
        get { return _kSortListType; }
        private set { }
    }
    /// <summary>
    /// どの並び替えリストが有効なのか判別する
    /// static sortListType にこの値を設定する。
    /// </summary>
    static public void setSortListType(FilterType filter_type)
    {
        // Whatever filter is passed, the mode becomes kNormal. As a result, each list getter that
        // calls this reaches SortCards in normal mode.
        FilterType type = filter_type;
        _kSortListType = eSortListType.kNormal;
    }
    /// <summary>
    /// インデックスから有効な並び替えリストを得る
    /// </summary>
    /// <param name="filter_type"></param>
    /// <returns></returns>
    static public eSortListType getSortListType(FilterType filter_type)
    {
        // Returns kNormal for every filter, the same value setSortListType stores.
        FilterType type = filter_type;
        return eSortListType.kNormal;
    }
    /// <summary>
    /// 声優一覧を取得する
    /// </summary>
    static public string[] sortVoiceActorList
    {
        // Null until the constructor has run makeVoiceActorList.
        get { return _sortVoiceActorList; }
        private set { }
    }
    /// <summary>
    /// イラストレータ一覧を取得する
    /// </summary>
    static public string[] sortGraphicDesignerList
    {
        get { return _sortGraphicDesignerList; }
        private set { }
    }

    /// <summary>
    /// スキル一覧を取得する
    /// </summary>
    static public string[] sortAbilityTypeList
    {
        get { return _sortAbilityTypeList; }
        private set { }
    }

    /// <summary>
    /// 現在の並び替えタイプから文字列リストを取得する
    /// </summary>
    /// <value>The sort text array.</value>
    static public string[] sortTextArray
    {
        get
        {
            // Picks option labels for the current mode. Only kAbilityType gets its own array;
            // kNormal, kVoiceActor and kGraphicDesigner all take the default branch and get the
            // SortType labels.
            switch (sortListType)
            {
                default: return sortTypeTxt;
                case eSortListType.kAbilityType: return _sortAbilityTypeList;
            }
        }
        private set { }
    }

	/// <summary>
	/// Five Roman numeral labels, the same count as _maxPartySetNum.
	/// </summary>
	static public readonly string[] _noStr = new string[]{	"I", "II", "III", "IV", "V"	};

	// -----------------------------------------------

	/// <summary>表示データ情報</summary>
	public class MemberData	{
        /// <summary>存在するカード</summary>
		private CardInfo cardInfo;
        /// <summary>パーティ・サポート情報</summary>
		public CharacterType _type;
        /// <summary>消費キャラ、素材キャラ、売却キャラ情報</summary>
		public ComposeType _composeType;
        /// <summary>
        /// GetPVPCards collects the members whose value is PVPType.Selected. ChangeTypePvp writes
        /// it for the active slot.
        /// </summary>
        public PVPType _pvpType;
        /// <summary>
        /// The two-argument constructor sets this to None. The arena getters and GetArenaPartyCost
        /// read the two bool flags below instead.
        /// </summary>
        public ArenaType _arenaType;
		/// <summary>
		/// Attack and defence selection are independent flags, so one card can be in both arena
		/// lists at once. ChangeArenaTypeSelectFlag writes them.
		/// </summary>
		public bool _atkSelected;
        public bool _defSelected;	
        /// <summary>表示する名前</summary>
		public string _cardName;

		/// <summary>コンストラクタ</summary>
		public MemberData(CardInfo info, CharacterType type) {
			// This constructor puts every selection at its neutral value. The three-argument
			// overload below assigns only _type and _composeType before SetCardInfo.
			_type 		 = type;
            _composeType = ComposeType.None;
            _pvpType     = PVPType.None;
            _arenaType   = ArenaType.None;
			_atkSelected = false;
			_defSelected = false;
			SetCardInfo(info);
		}
        public MemberData(CardInfo info, CharacterType type, ComposeType composeType) {
            _type = type;
            _composeType = composeType;
            SetCardInfo(info);
        }

        /// <summary>まとめられたカードの情報を取得する</summary>
		public CardInfo _cardInfo {
			get { return cardInfo; }
		}
        /// <summary>カードの情報を設ける、あと表示する名前を更新する</summary>
		public void SetCardInfo(CardInfo info) {
			// _cardName is cached here and is what the name-based comparers read. Card info must
			// always be replaced through this method to keep the two in step; ChangeTypeParty
			// relies on it when it swaps cards between list positions.
			cardInfo  = info;
			_cardName = getNameFromMemberData(info);
		}
		/// <summary>
		/// Looks up the rarity in the master table that matches the card type. If the type is none
		/// of the five handled, or the lookup returns null, it falls back to 1.
		/// </summary>
		public int GetRarity() {
			int id = _cardInfo.ID;
			if (_cardInfo.type == CardType.Chara) {
				charaParameter chara = DataManager.chara.get(id);
				if (chara != null)
					return chara.rarity;
			} else if (_cardInfo.type == CardType.CharaReinforce) {
				charaReinParam chara = DataManager.chara.getReinforce(id);
				if (chara != null)
					return chara.rarity;
			} else if (_cardInfo.type == CardType.WeaponEvolve) {
				weaponEvolve evolve = DataManager.weapon.getEvolve(id);
				if (evolve != null)
					return evolve.rarity;
			} else if (_cardInfo.type == CardType.WeaponReinforce) {
				weaponReinforce reinforce = DataManager.weapon.getReinforce(id);
				if (reinforce != null)
					return reinforce.rarity;
			} else if (_cardInfo.type == CardType.CharaLimitBreak) {
				charaLimitBreakParam limitbreak = DataManager.chara.getLimitBreak(id);
				if (limitbreak != null)
					return limitbreak.rarity;
			}
			return 1;
		}
	}

	/// <summary>
	/// Current sort per ListType, eight entries. Compose_Resource (3) and Selling (4) start at
	/// GetOrder and the rest at Default, the same values InitSortType restores. getCardSortIndex
	/// overwrites an entry whenever PlayerPrefs holds a saved value for that list.
	/// </summary>
	static private SortType[] _cardSortType = new SortType[8] {	SortType.Default, SortType.Default, SortType.Default, SortType.GetOrder, 
                                                     SortType.GetOrder, SortType.Default, SortType.Default, SortType.Default	};
    static private int[] _cardSortType_VoiceActor = new int[6] { 0, 0, 0, 0, 0, 0 };
    static private int[] _cardSortType_GraphicDesigner = new int[6] { 0, 0, 0, 0, 0, 0 };
    /// <summary>
    /// Per-list sort positions used in kAbilityType mode by getCardSortIndex and setCardSortIndex.
    /// Unlike _cardSortType, these values are not written to PlayerPrefs.
    /// </summary>
    static private int[] _cardSortType_AbilityType = new int[6] { 0, 0, 0, 0, 0, 0 };

	/// <summary>
	/// Current filter per ListType. It caches what getCardFilterType last loaded and what
	/// setCardFilterIndex last wrote.
	/// </summary>
	static public FilterType[] _cardFilterType = new FilterType[8] {	FilterType.None, FilterType.None, FilterType.None, FilterType.None, 
														FilterType.None, FilterType.None, FilterType.None, FilterType.None	};
	/// <summary>
	/// Number of party slots, which is the length of _memberList. It is also the bound of the
	/// other-slot loop in SortCards' Default case.
	/// </summary>
	static public readonly int _maxPartySetNum = 5;

	/// <summary>
	/// Returns the in-memory index for an explicitly given mode without touching PlayerPrefs. It
	/// can therefore differ from the saved value until the overload below has loaded it.
	/// </summary>
	static public int getCardSortIndex(eSortListType sort_list_type, ListType list_type)
	{
        int ret = 0;
        switch (sort_list_type)
        {
            case eSortListType.kVoiceActor:
            case eSortListType.kGraphicDesigner:
            // kVoiceActor and kGraphicDesigner share the normal SortType entry with the default
            // case.
            default:
                ret = (int)_cardSortType[(int)list_type];
                break;
            case eSortListType.kAbilityType:
                ret = _cardSortType_AbilityType[(int)list_type];
                break;
        }
        return ret;
	}

	/// <summary>
	/// Returns the sort index for the current mode. In every mode but kAbilityType it first reloads
	/// the list's entry from the key CardSortNormal_ plus the list number, for example
	/// CardSortNormal_4 for Selling, so a saved choice overrides the in-memory default.
	/// </summary>
	static public int getCardSortIndex(ListType list_type)
	{
        int ret = 0;
        switch (sortListType)
        {
            case eSortListType.kVoiceActor:
            case eSortListType.kGraphicDesigner:
            default:
                string key = "CardSortNormal_" + (int)list_type;
                if (PlayerPrefs.HasKey(key))
                {
                    _cardSortType[(int)list_type] = (SortType)PlayerPrefs.GetInt(key);
                }
                ret = (int)_cardSortType[(int)list_type];
                break;
            case eSortListType.kAbilityType:
                ret = _cardSortType_AbilityType[(int)list_type];
                break;
        }
        return ret;
	}
	/// <summary>
	/// Stores the index in memory. Outside kAbilityType it also saves it under the same key
	/// getCardSortIndex reads. The int is cast to SortType with no range check, so callers must
	/// pass a value from the enum.
	/// </summary>
	static public void setCardSortIndex(PartyManager.ListType list_type, int index)
	{
        switch (sortListType)
        {
            case eSortListType.kVoiceActor:
            case eSortListType.kGraphicDesigner:
            default:
                PlayerPrefs.SetInt("CardSortNormal_" + (int)list_type, index);
                _cardSortType[(int)list_type] = (SortType)index;
                break;
            case eSortListType.kAbilityType:
                _cardSortType_AbilityType[(int)list_type] = index;
                break;
        }
	}

	/// <summary>
	/// Returns None when nothing is saved for this list, whatever the in-memory entry holds.
	/// Otherwise it refreshes _cardFilterType from the key CardFilter_ plus the list number and
	/// returns that value.
	/// </summary>
	static public FilterType getCardFilterType(ListType list_type)
	{
		string key = "CardFilter_"+(int)list_type;
		if(PlayerPrefs.HasKey(key))
		{
			_cardFilterType[(int)list_type] = (FilterType)PlayerPrefs.GetInt(key);
			return _cardFilterType[(int)list_type];
		}
		else
			return FilterType.None;
	}
	/// <summary>
	/// Saves the filter and updates the cache. Because the key now exists, later getCardFilterType
	/// calls return this value instead of None.
	/// </summary>
	static public void setCardFilterIndex(PartyManager.ListType list_type, int index)
	{
		string key = "CardFilter_"+(int)list_type;
		PlayerPrefs.SetInt(key, index);
		_cardFilterType[(int)list_type] = (FilterType)index;
	}
    ///////////////////////////////////////////////////////////////////////
    // 声優一覧を作成する
    ///////////////////////////////////////////////////////////////////////
    private void makeVoiceActorList(List<MemberData> org)
    {
  
        // Groups the Chara cards of the given list by voice-artist name. Only the dictionary keys
        // are kept afterwards; the grouped member lists are not stored anywhere.
        Dictionary<string, List<MemberData>> cast = new Dictionary<string, List<MemberData>>();
        // キャラを声優ごとにまとめる
        foreach (MemberData member in org)
        {
            // Cards of any other type have no character entry and are skipped.
            if( member._cardInfo.type != CardType.Chara ) continue;
            int charaID = member._cardInfo.ID;
            // The result of DataManager.chara.get is used without a null check, so every Chara
            // card ID must exist in the character table.
            charaParameter chara = DataManager.chara.get(charaID);
            string vs = chara.voice_artist;

            // Characters with a null or empty voice artist add no name to the list.
            if (null == vs || 0 >= vs.Length) continue;

            // 辞書を調べて該当する声優のリストを引く
            bool contain = cast.ContainsKey(vs);
            // The first card seen for a name creates an empty list, so the cast[vs] lookup below
            // always finds an entry.
            if (false == contain)
            {
                cast.Add(vs, new List<MemberData>());
            }
            List<MemberData> memberList = cast[vs];
            if (memberList == null)
            {
                memberList = new List<MemberData>();
                cast.Add(vs, memberList);
            }
            memberList.Add(member);
        }
        // The array holds one slot per distinct name. For example, three cards voiced by two
        // artists give two entries.
        _sortVoiceActorList = new string[cast.Keys.Count];
        int i = 0;
        // キーでループ
        foreach (string keys in cast.Keys)
        {
            _sortVoiceActorList[i] = keys;
            ++i;
        }
        // ソートしておく
        System.Array.Sort(_sortVoiceActorList, delegate(string x, string y)
        {
            return x.CompareTo(y);
        });
    }
    private void makeGraphicDesignerList(List<MemberData> org)
    {

        // Same grouping as makeVoiceActorList, but keyed by the illustrator field and stored in
        // _sortGraphicDesignerList.
        Dictionary<string, List<MemberData>> cast = new Dictionary<string, List<MemberData>>();
        // キャラをイラストレータごとにまとめる
        foreach (MemberData member in org)
        {
            // As in the voice-actor list, only Chara cards are looked up, and their IDs must exist
            // in the character table.
            if (member._cardInfo.type != CardType.Chara) continue;
            int charaID = member._cardInfo.ID;
            charaParameter chara = DataManager.chara.get(charaID);
            string vs = chara.illustrator;

            if (null == vs || 0 >= vs.Length) continue;

            // 辞書を調べて該当するイラストレータのリストを引く
            bool contain = cast.ContainsKey(vs);
            if (false == contain)
            {
                cast.Add(vs, new List<MemberData>());
            }
            List<MemberData> memberList = cast[vs];
            if (memberList == null)
            {
                memberList = new List<MemberData>();
                cast.Add(vs, memberList);
            }
            memberList.Add(member);
        }
        // One entry per distinct illustrator, sorted below with the same culture-sensitive
        // comparison.
        _sortGraphicDesignerList = new string[cast.Keys.Count];
        int i = 0;
        // キーでループ
        foreach (string keys in cast.Keys)
        {
            _sortGraphicDesignerList[i] = keys;
            ++i;
        }
        // ソートしておく
        System.Array.Sort(_sortGraphicDesignerList, delegate(string x, string y)
        {
            return x.CompareTo(y);
        });
    }

	// -----------------------------------------------

	private List<MemberData> [] _memberList;	// 表示リスト
	private CardListItem _changeTarget;			// 変更元のリストアイテム
	/// <summary>
	/// -1 means no base. ChangeTypeCompose sets it to the card's character ID, not its idx, and the
	/// LimitBreak filter compares card IDs against it.
	/// </summary>
	private int _compBaseID;					// 消化素材として選択している素材キャラのCID
	private bool _isPartyMemberChanged;			// PartySelectが編成変更されたか
	private bool _isOtherMemberChanged;			// PartyOtherが編成変更されたか
	private bool _needRegistParty;			    // 合成でパーティ編成が修正されたか
	private int	 _mainPartyIdx;				    // Playerから取得した現在のパーティ構成情報インデックス
    /// <summary>
    /// Filled from the player's forms in the constructor. ResetPartyMember rewrites a slot's
    /// mainForm and subForm from _memberList, and setForm hands out this array.
    /// </summary>
    private PartyForm[] _forms;                 // パーティ編成

	/// <summary>
	/// Builds one list per form from the player's cards. The form's main members come first as
	/// Party, then its support members as Sub, then every remaining card as None (Chara) or SP (any
	/// other type). It also takes a snapshot of which cards are locked so IsLockMemberChanged can
	/// compare against it later.
	/// </summary>
	public PartyManager() {
		CardInfo[] cards = DataManager.user.player.card;
		// Each of the five lists is pre-sized for every owned card, because each list ends up
		// holding all of them.
		_memberList = new List<MemberData>[_maxPartySetNum];
		for(int n=0; n<_maxPartySetNum; n++) {
			_memberList[n] = new List<MemberData>(cards.Length);
		}
        // The lock snapshot is taken once, here. IsLockMemberChanged compares current lock flags
        // against it.
        _curLockedCard = new List<long>();

        for (int i = 0; i < cards.Length; ++i)
        {
            if (cards[i].locked)
            {
                // 起動時のロックされているカードリスト
                _curLockedCard.Add(cards[i].idx);
            }
        }

		// The active slot follows the player's current form index. Every getter without a partyIdx
		// argument reads this slot.
		_mainPartyIdx   = DataManager.user.player.nowFormIdx;
        CardInfo info   = null;
        int     svrCnt  = 0;
        bool    flag    = false;
        _forms = new PartyForm[DataManager.user.player.forms.Length];
		// パーティ編成を保持
		for(int j=0; j<_forms.Length; j++) {
            // svrCnt counts the Party and Sub entries added for this form. They sit at the front
            // of the list, so the duplicate check below scans only those.
            svrCnt = 0;
            PartyForm form = DataManager.user.player.GetPartyForm(j);
            // Stores the DeepCopy result in _forms; ResetPartyMember later overwrites these
            // entries. The loops below read the form returned by GetPartyForm.
            _forms[j] = form.DeepCopy();
			for(int n=0; n<form.mainForm.Length; n++) {
				// Entries are card idx values, and negative ones are empty positions. An idx that
				// GetCardInfoByIndex cannot resolve is skipped and not counted.
				if( form.mainForm[n] < 0 ) continue;
                info = DataManager.user.player.GetCardInfoByIndex( form.mainForm[ n ] );

				if( info != null ) {
					_memberList[j].Add( new MemberData(info, CharacterType.Party) );
                    ++svrCnt;
				}
			}
			for(int n=0; n<form.subForm.Length; n++) {
				if( form.subForm[n] < 0)    continue;

                info = DataManager.user.player.GetCardInfoByIndex( form.subForm[ n ] );
				
				if( info != null ) {
					_memberList[j].Add( new MemberData(info, CharacterType.Sub) );
                    ++svrCnt;
				}
			}
			// Appends every owned card not already added as Party or Sub. For example, 10 cards
			// with 4 main and 1 support member give 5 leading entries and 5 trailing None or SP
			// entries.
			for(int n=0; n<cards.Length; n++) {
				flag = false;
				info = cards[n];
				
                for (int i = 0; i < svrCnt; ++i)
                {
					// The match is on idx, the per-card identifier, not on character ID, so two
					// copies of the same character remain separate entries.
					if( _memberList[j][i]._cardInfo.idx == info.idx ) {
						flag = true;
						break;
					}
				}

				if( !flag ) {
					if( info.type == CardType.Chara ) {
						_memberList[j].Add( new MemberData(info, CharacterType.None) );
					} else {
						_memberList[j].Add( new MemberData(info, CharacterType.SP) );
					}
				}
			}
		}
		_changeTarget = null;
		_compBaseID = -1;
		_isPartyMemberChanged = false;
		_isOtherMemberChanged = false;
		_needRegistParty = false;
        // The alternate-mode name lists come from the active slot. Every slot holds every owned
        // card, so the names would be the same from any filled slot.
        makeVoiceActorList(_memberList[_mainPartyIdx]);
        makeGraphicDesignerList(_memberList[_mainPartyIdx]);
	}

	/// <summary>
	/// Gets the total card number.
	/// </summary>
	/// <returns>The total card number.</returns>
	public int GetTotalCardNum() {
		// Counts every entry in the active slot whatever its role. This is all owned cards, less
		// any removed by RemoveComposedCards.
		return _memberList[_mainPartyIdx].Count;
	}

    /// <summary>
    /// Main party index.
    /// </summary>
    public int MainPartyIdx {
		get { return _mainPartyIdx; }
	}

	/// <summary>
	/// Gets all cards.
	/// </summary>
	/// <returns>The all cards.</returns>
	/// <param name="sort">Sort.</param>
	/// <param name="filter">Filter.</param>
	public List<MemberData> GetAllCards(SortType sort, FilterType filter)
	{
		// Copies the list so filtering and sorting never reorder _memberList itself. The
		// MemberData objects are shared, so role and mark changes made through returned items show
		// up in later calls.
		List<MemberData> list = new List<MemberData>();
		for(int n=0; n<_memberList[_mainPartyIdx].Count; n++) {
			list.Add(_memberList[_mainPartyIdx][n]);
		}
		// Resets the mode to kNormal before sorting. FilterCards does the same when a filter is
		// given.
		setSortListType(filter);
		if(filter != FilterType.None)
		{
			list = FilterCards(ref list, filter);
		}

		// An empty result is returned as null rather than an empty list, and the same holds for
		// every list getter below. Callers must check for null before using the result.
		if(list.Count == 0) return null;

		SortCards(ref list, sort, _mainPartyIdx);

		return list;
	}

	/// <summary>
	/// Gets the main member array.
	/// </summary>
	/// <returns>The main member array.</returns>
	/// <param name="partyIdx">Party index.</param>
	public long[] GetMainMemberArray(int partyIdx)
	{
		// Builds the form's main array of four card idx values in list order, with -1 for unused
		// positions. The slot must hold at most four Party entries, since cnt indexes a
		// four-element array.
		long[]	ret 	= new long[4] { -1, -1, -1, -1 };
		int 	cnt 	= 0;
		for(int n=0; n<_memberList[partyIdx].Count; n++)
		{
			if(_memberList[partyIdx][n]._type == CharacterType.Party) {
				ret[cnt] = _memberList[partyIdx][n]._cardInfo.idx;
				cnt ++;
			}
		}
		return ret;
	}
	/// <summary>
	/// Gets the sub member array.
	/// </summary>
	/// <returns>The sub member array.</returns>
	/// <param name="partyIdx">Party index.</param>
	public long[] GetSubMemberArray(int partyIdx)
	{
		// Same as GetMainMemberArray for Sub entries, in a two-element array. This allows at most
		// two Sub cards per slot.
		long[]	ret = new long[2] { -1, -1 };
		int		cnt = 0;
		for(int n=0; n<_memberList[partyIdx].Count; n++)
		{
			if(_memberList[partyIdx][n]._type == CharacterType.Sub) {
				ret[cnt] = _memberList[partyIdx][n]._cardInfo.idx;
				cnt ++;
			}
		}
		return ret;
	}

	/// <summary>
	/// Gets the party member.
	/// </summary>
	/// <returns>The party member.</returns>
	/// <param name="partyIdx">Party index.</param>
	public List<MemberData> GetPartyMember(int partyIdx)
	{
		// Returns the Party entries in list order, which is the order ResetPartyMember writes into
		// mainForm. Returns null when there are none.
		List<MemberData> list = new List<MemberData>();
		for(int n=0; n<_memberList[partyIdx].Count; n++) {
			if(_memberList[partyIdx][n]._type == CharacterType.Party) {
				list.Add(_memberList[partyIdx][n]);
			}
		}
		if(list.Count == 0) return null;

		return list;
	}

	/// <summary>
	/// Gets the party member number.
	/// </summary>
	/// <returns>The party member number.</returns>
	/// <param name="partyIdx">Party index.</param>
	public int GetPartyMemberNum(int partyIdx)
	{
		// Gives the same count as GetPartyMember without allocating, returning 0 where that method
		// returns null.
		int cnt = 0;
		for(int n=0; n<_memberList[partyIdx].Count; n++) {
			if(_memberList[partyIdx][n]._type == CharacterType.Party) {
				cnt ++;
			}
		}
		return cnt;
	}
	
	/// <summary>
	/// Gets the sub member.
	/// </summary>
	/// <returns>The sub member.</returns>
	/// <param name="partyIdx">Party index.</param>
	public List<MemberData> GetSubMember(int partyIdx)
	{
		// Returns Sub entries in list order, or null when the slot has no support members.
		List<MemberData> list = new List<MemberData>();
		for(int n=0; n<_memberList[partyIdx].Count; n++) {
			if(_memberList[partyIdx][n]._type == CharacterType.Sub) {
				list.Add(_memberList[partyIdx][n]);
			}
		}
		if(list.Count == 0) return null;

		return list;
	}

	/// <summary>
	/// Gets the sub member number.
	/// </summary>
	/// <returns>The sub member number.</returns>
	/// <param name="partyIdx">Party index.</param>
	public int GetSubMemberNum(int partyIdx)
	{
		int cnt = 0;
		for(int n=0; n<_memberList[partyIdx].Count; n++) {
			if(_memberList[partyIdx][n]._type == CharacterType.Sub) {
				cnt ++;
			}
		}
		return cnt;
	}

	/// <summary>
	/// Gets the party select member.
	/// </summary>
	/// <returns>The party select member.</returns>
	/// <param name="partyIdx">Party index.</param>
	/// <param name="sort">Sort.</param>
	/// <param name="filter">Filter.</param>
	public List<MemberData> GetPartySelectMember(int partyIdx, SortType sort, FilterType filter)
	{
		// Candidate list for party selection. It holds every card except SP ones, meaning Party,
		// Sub and unassigned characters, filtered and then sorted against slot partyIdx.
		List<MemberData> list = new List<MemberData>();
		for(int n=0; n<_memberList[partyIdx].Count; n++)
		{
			if(_memberList[partyIdx][n]._type != CharacterType.SP) {
				list.Add(_memberList[partyIdx][n]);
			}
		}
		setSortListType(filter);
		if(filter != FilterType.None)
		{
			list = FilterCards(ref list, filter);
		}

		if(list.Count == 0) return null;

		SortCards(ref list, sort, partyIdx);

		return list;
	}

	/// <summary>
	/// Gets the other member.
	/// </summary>
	/// <returns>The other member.</returns>
	/// <param name="partyIdx">Party index.</param>
	/// <param name="sort">Sort.</param>
	/// <param name="filter">Filter.</param>
	public List<MemberData> GetOtherMember(int partyIdx, SortType sort, FilterType filter)
	{
		// Returns the cards that are neither Party nor Sub in this slot, SP cards included.
		// SortCards' Default case calls this with SortType.Max and no filter, which yields the
		// list in ascending idx order.
		List<MemberData> list = new List<MemberData>();
		for(int n=0; n<_memberList[partyIdx].Count; n++)
		{
			if(_memberList[partyIdx][n]._type != CharacterType.Party &&
			   _memberList[partyIdx][n]._type != CharacterType.Sub) {
				list.Add(_memberList[partyIdx][n]);
			}
		}
		setSortListType(filter);
		if(filter != FilterType.None)
		{
			list = FilterCards(ref list, filter);
		}

		if(list.Count == 0) return null;

		SortCards(ref list, sort, partyIdx);

		return list;
	}

	/// <summary>
	/// Gets the compose base list.
	/// </summary>
	/// <returns>The compose base list.</returns>
	/// <param name="sort">Sort.</param>
	/// <param name="filter">Filter.</param>
	public List<MemberData> GetComposeBaseList(SortType sort, FilterType filter)
	{
		// Same selection as GetPartySelectMember, always taken from the active slot.
		List<MemberData> list = new List<MemberData>();
		for(int n=0; n<_memberList[_mainPartyIdx].Count; n++)
		{
			if(_memberList[_mainPartyIdx][n]._type != CharacterType.SP) {
				list.Add(_memberList[_mainPartyIdx][n]);
			}
		}
		setSortListType(filter);
		if(filter != FilterType.None) {
			list = FilterCards(ref list, filter);
		}

		if(list.Count == 0) return null;

		SortCards(ref list, sort, _mainPartyIdx);

		return list;
	}

	/// <summary>
	/// Gets the compose chara list. 合成用に選択されているカードの一覧を返す
	/// </summary>
	/// <returns>The compose chara list.</returns>
	/// <param name="sort">Sort.</param>
	/// <param name="filter">Filter.</param>
	public List<MemberData> GetComposeCharaList(SortType sort, FilterType filter)
	{
		// Keeps each card whose _composeType is anything but Base. The card chosen as compose base
		// is left out, while unmarked cards and SP cards are included.
		List<MemberData> list = new List<MemberData>();
		for(int n=0; n<_memberList[_mainPartyIdx].Count; n++)
		{
			if(_memberList[_mainPartyIdx][n]._composeType != ComposeType.Base) {
				list.Add(_memberList[_mainPartyIdx][n]);
			}
		}
		setSortListType(filter);
		if(filter != FilterType.None) {
			list = FilterCards(ref list, filter);
		}

		if(list.Count == 0) return null;

		SortCards(ref list, sort, _mainPartyIdx);

		return list;
	}

	/// <summary>
	/// Gets the compose resources.
	/// </summary>
	/// <returns>The compose resources.</returns>
	public MemberData[] GetComposeResources()
	{
		// Returns marked resources unfiltered and unsorted, in list order, or null when none are
		// marked.
		List<MemberData> list = new List<MemberData>();
		for(int n=0; n<_memberList[_mainPartyIdx].Count; n++)
		{
			if(_memberList[_mainPartyIdx][n]._composeType == ComposeType.Resource) {
				list.Add(_memberList[_mainPartyIdx][n]);
			}
		}
		if(list.Count == 0) return null;
		return list.ToArray();
	}

	/// <summary>
	/// Gets the compose resource number.
	/// </summary>
	/// <returns>The compose resource number.</returns>
	public int GetComposeResourceNum()
	{
		// Counts the same entries GetComposeResources returns, without allocating.
		int cnt = 0;
		for(int n=0; n<_memberList[_mainPartyIdx].Count; n++)
		{
			if(_memberList[_mainPartyIdx][n]._composeType == ComposeType.Resource) {
				cnt ++;
			}
		}
		return cnt;
	}

	/// <summary>
	/// Gets the selling cards.
	/// </summary>
	/// <returns>The selling cards.</returns>
	public MemberData[] GetSellingCards()
	{
		// Returns cards marked Sell in list order, or null when none are marked.
		List<MemberData> list = new List<MemberData>();
		for(int n=0; n<_memberList[_mainPartyIdx].Count; n++)
		{
			if(_memberList[_mainPartyIdx][n]._composeType == ComposeType.Sell) {
				list.Add(_memberList[_mainPartyIdx][n]);
			}
		}
		if(list.Count == 0) return null;
		return list.ToArray();
	}

    /// <summary>
    /// Gets the pvp cards.
    /// </summary>
    /// <returns>The pvp cards.</returns>
    public MemberData[] GetPVPCards()
    {
      // Collects active-slot cards whose _pvpType equals Selected, in list order.
      List<MemberData> list = new List<MemberData>();
      for(int n=0; n<_memberList[_mainPartyIdx].Count; n++)
      {
        if(_memberList[_mainPartyIdx][n]._pvpType == PVPType.Selected) {
          list.Add(_memberList[_mainPartyIdx][n]);
        }
      }
      if(list.Count == 0) return null;
      return list.ToArray();
    }

    /// <summary>
    /// Gets the arena def cards.
    /// </summary>
    /// <returns>The arena def cards.</returns>
    public MemberData[] GetArenaDefCards()
    {
        // Reads the _defSelected flag, not _arenaType, so only cards set through
        // ChangeArenaTypeSelectFlag with DefSelect are returned.
        List<MemberData> list = new List<MemberData>();
        for (int n = 0; n < _memberList[_mainPartyIdx].Count; n++)
        {
            if(_memberList[_mainPartyIdx][n]._defSelected) {
                list.Add(_memberList[_mainPartyIdx][n]);
            }
        }
        if (list.Count == 0) return null;
        return list.ToArray();
    }

    /// <summary>
    /// Gets the arena atk cards.
    /// </summary>
    /// <returns>The arena atk cards.</returns>
    public MemberData[] GetArenaAtkCards()
    {
        // The attack counterpart of GetArenaDefCards, reading _atkSelected.
        List<MemberData> list = new List<MemberData>();
        for (int n = 0; n < _memberList[_mainPartyIdx].Count; n++)
        {
	        if(_memberList[_mainPartyIdx][n]._atkSelected) {
                list.Add(_memberList[_mainPartyIdx][n]);
            }
        }
        if (list.Count == 0) return null;
        return list.ToArray();
    }

    /// <summary>
    /// Gets the selling card num.
    /// </summary>
    /// <returns>The selling card num.</returns>
    public int GetSellingCardNum()
	{
		int cnt = 0;
		for(int n=0; n<_memberList[_mainPartyIdx].Count; n++)
		{
			if(_memberList[_mainPartyIdx][n]._composeType == ComposeType.Sell) {
				cnt ++;
			}
		}
		return cnt;
	}

	/// <summary>
	/// Resets the state of the compose.
	/// </summary>
    /// 一時的に素材として積まれている状態をリセットする
	public void ResetComposeState()
	{
		// Clears Base, Resource and Sell marks in the active slot only; other slots keep their
		// marks. _compBaseID is left unchanged.
		for(int n=0; n<_memberList[_mainPartyIdx].Count; n++)
		{
			_memberList[_mainPartyIdx][n]._composeType = ComposeType.None;
		}
	}

	/// <summary>
	/// Resets the resource list.
	/// </summary>
	public void ResetResourceList()
	{
		// Clears Resource and Sell marks but keeps the Base entry, so the chosen base survives a
		// reset of its materials.
		for(int n=0; n<_memberList[_mainPartyIdx].Count; n++)
		{
			if(_memberList[_mainPartyIdx][n]._composeType == ComposeType.Base) continue;
			_memberList[_mainPartyIdx][n]._composeType = ComposeType.None;
		}
	}

	/// <summary>
	/// Gets the COST of total party.
	/// </summary>
	/// <returns>The total party cost.</returns>
	public int GetTotalPartyCost(int partyIdx)
	{
		// Sums charaParameter.cost over Party and Sub entries. The lookup is not null-checked, so
		// every card in those roles must be a Chara ID present in the table. For example, four
		// members of cost 10 and one support of cost 5 give 45.
		int cost = 0;
		for(int n=0; n<_memberList[partyIdx].Count; n++)
		{
			if(_memberList[partyIdx][n]._type == CharacterType.Party
			   || _memberList[partyIdx][n]._type == CharacterType.Sub) {
				charaParameter c = DataManager.chara.get( _memberList[partyIdx][n]._cardInfo.ID );
				cost += c.cost;
			}
		}
		return cost;
	}

    /// <summary>
    /// パーティに参加しているユニットのコストを計算する
    /// </summary>
    public int GetArenaPartyCost(ArenaType type) {
        // Sums the cost of active-slot cards whose flag for the given side is set. None or Max
        // matches no branch and returns 0.
        int cost = 0;
        for (int n = 0; n < _memberList[_mainPartyIdx].Count; n++)
        {
            if (type == ArenaType.AtkSelect && _memberList[_mainPartyIdx][n]._atkSelected)
            {
                charaParameter c = DataManager.chara.get(_memberList[_mainPartyIdx][n]._cardInfo.ID);
                cost += c.cost;
            }
            else if (type == ArenaType.DefSelect && _memberList[_mainPartyIdx][n]._defSelected)
            {
                charaParameter c = DataManager.chara.get(_memberList[_mainPartyIdx][n]._cardInfo.ID);
                cost += c.cost;
            }
        }
        return cost;
    }
	
    /// <summary>
    /// 指定されたパーティ番号にカードが存在しているか
    /// </summary>
    /// <param name="partyIdx">Party index.</param>
    /// <param name="charaID">Chara I.</param>
	public bool IsExistInParty(int partyIdx, int charaID) {
		// Returns true if slot partyIdx already holds, as Party or Sub, the same character ID or a
		// character that IsSameCharacter links to it.
		int id = 0;
		for(int n=0; n<_memberList[partyIdx].Count; n++)
		{
			if(_memberList[partyIdx][n]._type == CharacterType.Party
				|| _memberList[partyIdx][n]._type == CharacterType.Sub) {
				id = _memberList[partyIdx][n]._cardInfo.ID;
				if(id == charaID) {
					return true;
				} else if(IsSameCharacter(charaID, id)) {//キャラが被ったかチェック
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Two IDs match if both map to the same positive source ID, or if either ID is the other's
	/// source. For example, with getSrcCharaId(12) = 3 and getSrcCharaId(3) = 0,
	/// IsSameCharacter(12, 3) is true because src1 equals cid2. Identical IDs whose source is not
	/// positive are not matched here, so IsExistInParty tests plain equality first.
	/// </summary>
	public bool IsSameCharacter(int cid1, int cid2) {
		//キャラが被ったかチェック
		int src1 = DataManager.chara.getSrcCharaId(cid1);
		int src2 = DataManager.chara.getSrcCharaId(cid2);
		if ((src1 > 0 && src2 > 0 && src1 == src2) || (cid1 == src2 || src1 == cid2)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Determines whether this instance is compose resource the specified cardIdx.
	/// </summary>
	/// <returns><c>true</c> if this instance is compose resource the specified cardIdx; otherwise, <c>false</c>.</returns>
	/// <param name="cardIdx">Card index.</param>
	public bool IsComposeResource(long cardIdx)
	{
		// Stops at the first entry with this idx, since the constructor adds each card once per
		// slot. An idx of 0 is reported through DebugUtils.Assert before the search runs.
		DebugUtils.Assert((cardIdx != 0), "Invalid CardIndex was specified:"+cardIdx);
		for(int n=0; n<_memberList[_mainPartyIdx].Count; n++) {
			if(_memberList[_mainPartyIdx][n]._cardInfo.idx == cardIdx) {
				if(_memberList[_mainPartyIdx][n]._composeType == ComposeType.Resource) {
					return true;
				}
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Determines whether this instance is selling card the specified cardIdx.
	/// </summary>
	/// <returns><c>true</c> if this instance is selling card the specified cardIdx; otherwise, <c>false</c>.</returns>
	/// <param name="cardIdx">Card index.</param>
	public bool IsSellingCard(long cardIdx)
	{
		// Same lookup as IsComposeResource, testing for the Sell mark.
		DebugUtils.Assert((cardIdx != 0), "Invalid CardIndex was specified:"+cardIdx);
		for(int n=0; n<_memberList[_mainPartyIdx].Count; n++) {
			if(_memberList[_mainPartyIdx][n]._cardInfo.idx == cardIdx) {
				if(_memberList[_mainPartyIdx][n]._composeType == ComposeType.Sell) {
					return true;
				}
				return false;
			}
		}
		return false;
	}

    /// <summary>
    /// カードがパーティに入っているならその位置を返す
    /// </summary>
    /// <returns>パーティ内の位置。入っていなければ -1</returns>
    /// <param name="cardIdx">Card index.</param>
    public int GetMainPartyIdx(int partyIdx, long cardIdx)
	{
		DebugUtils.Assert((cardIdx != 0), "Invalid CardIndex was specified:"+cardIdx);
		// ret counts the Party entries seen so far, so the result is the card's 0-based position
		// among them. For example, the third Party entry returns 2, matching its index in
		// GetMainMemberArray.
		int		ret = -1;
		for(int n=0; n<_memberList[partyIdx].Count; n++) {
			if(_memberList[partyIdx][n]._type == CharacterType.Party) {
				ret ++;
				if(_memberList[partyIdx][n]._cardInfo.idx == cardIdx) {
					return ret;
				}
			}
		}
		return -1;
	}
    /// <summary>
    /// カードがサポートとしてパーティに入っているならその位置を返す
    /// </summary>
    /// <returns>サポートの位置（4から）。入っていなければ -1</returns>
    /// <param name="cardIdx">Card index.</param>
    public int GetSubPartyIdx(int partyIdx, long cardIdx)
	{
		DebugUtils.Assert((cardIdx != 0), "Invalid CardIndex was specified:"+cardIdx);
		// Gives the position among Sub entries offset by 4, which places support slots after the
		// four main positions: the first Sub card returns 4 and the second returns 5.
		int		ret = -1;
		for(int n=0; n<_memberList[partyIdx].Count; n++) {
			if(_memberList[partyIdx][n]._type == CharacterType.Sub) {
				ret ++;
				if(_memberList[partyIdx][n]._cardInfo.idx == cardIdx) {
					return ret+4;
				}
			}
		}
		return -1;
	}
    /// <summary>
    /// カードを何に使っているのか
    /// </summary>
    /// <returns>The char type.</returns>
    /// <param name="partyIdx">Party index.</param>
    /// <param name="cardIdx">Card index.</param>
	public CharacterType GetCharaType(int partyIdx, long cardIdx)
	{
		// An unknown idx also returns None, the same as an unassigned card, so a result of None
		// does not prove the card is present.
		DebugUtils.Assert((cardIdx != 0), "Invalid CardIndex was specified:"+cardIdx);
		for(int n=0; n<_memberList[partyIdx].Count; n++) {
			if(_memberList[partyIdx][n]._cardInfo.idx == cardIdx) {
                return _memberList[partyIdx][n]._type;
			}
		}
		return CharacterType.None;
	}

	/// <summary>
	/// Determines whether this instance exist in any party deck the specified cardIdx.
    /// いずれかのパーティに所属している場合に true を返す
	/// </summary>
	/// <returns><c>true</c> if this instance exist in any party deck the specified cardIdx; otherwise, <c>false</c>.</returns>
	/// <param name="cardIdx">Card index.</param>
	public bool ExistInAnyPartyDeck(long cardIdx)
	{
		// Scans all five slots. After the first idx match in a slot, the break moves on to the
		// next slot, because each card appears at most once per slot.
		DebugUtils.Assert((cardIdx != 0), "Invalid CardIndex was specified:"+cardIdx);
		for(int p=0; p<_memberList.Length; p++) {
			for(int n=0; n<_memberList[p].Count; n++) {
				if(_memberList[p][n]._cardInfo.idx == cardIdx) {
					if(_memberList[p][n]._type == CharacterType.Party || _memberList[p][n]._type == CharacterType.Sub) {
						return true;
					} else {
						break;
					}
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Determines whether this instance exist in any main member the specified cardIdx.
	/// </summary>
	/// <returns><c>true</c> if this instance exist in any main member the specified cardIdx; otherwise, <c>false</c>.</returns>
	/// <param name="cardIdx">Card index.</param>
	public bool ExistInAnyMainMember(long cardIdx)
	{
		// Like ExistInAnyPartyDeck, but counts only Party roles across all slots.
		DebugUtils.Assert((cardIdx != 0), "Invalid CardIndex was specified:"+cardIdx);
		for(int p=0; p<_memberList.Length; p++) {
			for(int n=0; n<_memberList[p].Count; n++) {
				if(_memberList[p][n]._cardInfo.idx == cardIdx) {
					if(_memberList[p][n]._type == CharacterType.Party) {
						return true;
					} else {
						break;
					}
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Determines whether this instance exist in any sub member the specified cardIdx.
	/// </summary>
	/// <returns><c>true</c> if this instance exist in any sub member the specified cardIdx; otherwise, <c>false</c>.</returns>
	/// <param name="cardIdx">Card index.</param>
	public bool ExistInAnySubMember(long cardIdx)
	{
		// Like ExistInAnyPartyDeck, but counts only Sub roles across all slots.
		DebugUtils.Assert((cardIdx != 0), "Invalid CardIndex was specified:"+cardIdx);
		for(int p=0; p<_memberList.Length; p++) {
			for(int n=0; n<_memberList[p].Count; n++) {
				if(_memberList[p][n]._cardInfo.idx == cardIdx) {
					if(_memberList[p][n]._type == CharacterType.Sub) {
						return true;
					} else {
						break;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Sets the change target.
    /// 配置すべきカードを登録する
	/// </summary>
	/// <param name="target">Target.</param>
	public void SetChangeTarget(CardListItem target) {
		// Both change flags are raised only when a different item is registered. Registering the
		// same item again leaves them as they are.
		if(_changeTarget != target) {
			_isPartyMemberChanged = true;
			_isOtherMemberChanged = true;
		}
		_changeTarget = target;
	}
    /// <summary>
    /// 配置すべきカードを返す
    /// </summary>
    /// <returns>The change target.</returns>
    public CardListItem GetChangeTarget() {
		return _changeTarget;
	}

	/// <summary>
	/// Removes from party.
    /// 変更元のカードをパーティから外し、表示リストの後方に移動する
	/// </summary>
	/// <returns><c>true</c>, if from party was removed, <c>false</c> otherwise.</returns>
	/// <param name="partyIdx">Party index.</param>
	public bool RemoveFromParty(int partyIdx) {
		// Demotes the registered source card. Returns false when no source was set; otherwise it
		// clears the source after the move.
		if(_changeTarget == null) return false;
		CharacterType      type  = _changeTarget.GetCharaType();
		// The source card must be present in slot partyIdx; if it is not, GetMemberDataIdx returns
		// -1 and RemoveAt throws.
		int 			targetPos= GetMemberDataIdx(partyIdx, _changeTarget.GetCardInfo().idx);
		_memberList[partyIdx].RemoveAt( targetPos );
		// The card moves to the end of the list as a fresh None entry. Its compose, PVP and arena
		// marks start over, and it drops out of the form arrays rebuilt next.
		_memberList[partyIdx].Add( new MemberData(_changeTarget.GetCardInfo(), CharacterType.None) );
		ResetPartyMember(partyIdx);
		_changeTarget = null;
		return true;
	}

	/// <summary>
	/// Changes the type party.
    /// 与えられたターゲット(変更先)のリストアイテムと、_changeTarget (変更元)を入れ替える。
    /// 変更元のカード情報が空なら、変更先を取り除き、変更元のタイプで変更先のデータを追加する。
	/// </summary>
	/// <returns><c>true</c>, if type party was ed, <c>false</c> otherwise.</returns>
	/// <param name="partyIdx">Party index.</param>
	/// <param name="target">Target.</param>
	public bool ChangeTypeParty(int partyIdx, CardListItem target) {
		// Swaps the source and target cards. Returns false if either is missing, and clears the
		// source afterwards.
		if(_changeTarget == null || target == null) return false;
		// The target card must be present in the slot, for the same reason as in RemoveFromParty.
		int targetPos = GetMemberDataIdx(partyIdx, target.GetCardInfo().idx);
		if(_changeTarget.GetCardInfo() == null) {
			_memberList[partyIdx].RemoveAt(targetPos);
			// When the source has no card, for example an empty party position, the target's entry
			// is re-created at the end with the source's role. Its old marks are lost.
			_memberList[partyIdx].Add( new MemberData(target.GetCardInfo(), _changeTarget.GetCharaType()) );
		} else {
			int			changeTargetPos = GetMemberDataIdx(partyIdx, _changeTarget.GetCardInfo().idx);	// 変更元の位置
			CardInfo	temp     = target.GetCardInfo();												// 変更先のデータを保存
			CardInfo	tempBase = _changeTarget.GetCardInfo();											// 変更元のデータを保存
			// The entries exchange only their CardInfo. Role, compose and selection fields stay
			// with the list positions. For example, swapping Party card A at position 0 with
			// unassigned card B at position 12 leaves B as Party at 0 and A as None at 12.
			_memberList[partyIdx][ changeTargetPos ].SetCardInfo(temp);		// 変更元のリスト位置のデータを変更先のデータに上書き
			_memberList[partyIdx][ targetPos ].SetCardInfo(tempBase);		// 変更先のリスト位置のデータを変更元のデータに上書き
		}
		ResetPartyMember(partyIdx);
		_changeTarget = null;
		return true;
	}
	/// <summary>
	/// Rebuilds the copied form from list order: Party entries fill mainForm and Sub entries fill
	/// subForm. _needRegistParty makes IsFormationChanged report the change.
	/// </summary>
	private void ResetPartyMember(int partyIdx) {
		_isPartyMemberChanged = true;
		_isOtherMemberChanged = true;
		
        _forms[partyIdx].mainForm = GetMainMemberArray(partyIdx);
        _forms[partyIdx].subForm  = GetSubMemberArray(partyIdx);
		_needRegistParty 		  = true;
	}
	/// <summary>
	/// Resets the main party list.
	/// </summary>
	/// <param name="partyIdx">Party index.</param>
	public void ResetMainPartyList(int partyIdx)
	{
		// Switches the active slot and writes it to the player data immediately. It raises every
		// flag, so the formation counts as changed even when no member moved.
		_mainPartyIdx = partyIdx;
		
        DataManager.user.player.nowFormIdx  = partyIdx;
		
        _isPartyMemberChanged               = true;
		_isOtherMemberChanged               = true;
		_needRegistParty                    = true;
	}

	/// <summary>
	/// Gets the member data index.
	/// </summary>
	/// <returns>The member data index.</returns>
	/// <param name="partyIdx">Party index.</param>
	/// <param name="cardIdx">Card index.</param>
	private int GetMemberDataIdx(int partyIdx, long cardIdx) {
        // Returns the card's position in slot partyIdx, or -1 when it is absent. Callers that pass
        // the result to RemoveAt or the indexer need the card to be present.
        DebugUtils.Assert((cardIdx != 0), "Invalid CardIndex was specified:"+cardIdx);
		int n = 0;
		for(n=0; n<_memberList[partyIdx].Count; n++) {
			if(_memberList[partyIdx][n]._cardInfo.idx == cardIdx) {
				return n;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Determines whether this instance is formation changed.
    /// パーティの編成に変更があった場合 true
	/// </summary>
	/// <returns><c>true</c> if this instance is formation changed; otherwise, <c>false</c>.</returns>
	public bool IsFormationChanged() {
		return _needRegistParty;
	}

    /// <summary>
    /// Holds the cards locked since construction, as computed by the most recent
    /// IsLockMemberChanged call. It is null before the first call and is returned as a fresh array.
    /// </summary>
    public long[] setLocked
    {
        get { return null == _locked ? null : _locked.ToArray(); }
    }

    /// <summary>
    /// The unlock counterpart of setLocked, also filled only by IsLockMemberChanged.
    /// </summary>
    public long[] setUnlocked
    {
        get { return null == _unlocked ? null : _unlocked.ToArray(); }
    }

    /// <summary>
    /// Returns the internal _forms array itself, not a copy, so a caller's changes affect this
    /// manager.
    /// </summary>
    public PartyForm[] setForm { get { return _forms; } }
    List<long> _curLockedCard = null;
    List<long> _locked = null;
    List<long> _unlocked = null;
    /// <summary>
    /// ロック状態が変更されたものがあるか確認
    /// </summary>
    /// <returns><c>true</c>, ロック状態が変更されたものがある, <c>false</c>ない場合</returns>
    public bool IsLockMemberChanged()
    {
        if (null == _curLockedCard)
            return false;

        // Rebuilds both lists on every call by comparing each owned card's lock flag with the
        // construction snapshot. For example, a snapshot {5, 9} with {9, 12} locked now gives
        // locked {12} and, if card 5 is still owned, unlocked {5}.
        CardInfo[] cards = DataManager.user.player.card;
        _locked = new List<long>();
        _unlocked = new List<long>();

        for(int n=0; n<cards.Length; n++) {
            if (cards[n].locked)
            {
                if (!_curLockedCard.Contains(cards[n].idx))
                    _locked.Add(cards[n].idx);
            }
            else
            {
                if (_curLockedCard.Contains(cards[n].idx))
                    _unlocked.Add(cards[n].idx);
            }
        }

        // Returns true when either list is non-empty. Cards no longer owned appear in neither
        // list.
        return _locked.Count > 0 || _unlocked.Count > 0;
    }

    /// <summary>
    /// パーティ構成が変更されているか
    /// </summary>
    /// <returns><c>true</c>if this instance is party member changed; otherwise, <c>false</c>.</returns>
    public bool IsPartyMemberChanged() {
		return _isPartyMemberChanged;
	}
	
    /// <summary>
    /// パーティフラグをクリア
    /// </summary>
    public void ClearChangedFlgParty() {
		// Clears only the party flag; the other flag has its own clear method and is consumed
		// separately.
		_isPartyMemberChanged = false;
	}
    /// <summary>
    /// その他の状態が変更されているか
    /// </summary>
    /// <returns><c>true</c> if this instance is other member changed; otherwise, <c>false</c>.</returns>
    public bool IsOtherMemberChanged() {
		return _isOtherMemberChanged;
	}
    /// <summary>
    /// その他のフラグをクリア
    /// </summary>
    public void ClearChangedFlgOther() {
		_isOtherMemberChanged = false;
	}

    /// <summary>
    /// ターゲットになっているモノのタイプ変更
    /// </summary>
    /// <param name="target">ターゲットの表示情報</param>
    /// <param name="typeTo">変更後のタイプ</param>
    public void ChangeTypeCompose(CardInfo target, ComposeType typeTo) {
        DebugUtils.Assert(target != null, "PartyManager.ChangeTypeCompose: target == null");
        
		// Only the active slot is updated. A card missing from that slot is ignored here, but can
		// still become the base ID below.
		int idx = GetMemberDataIdx(_mainPartyIdx, target.idx);
        if (idx >= 0)
        {
            _memberList[_mainPartyIdx][idx]._composeType = typeTo;
        }
		// Marking a card Base records its character ID and replaces any earlier base. Marking it
		// any other type leaves _compBaseID unchanged.
		if(typeTo == ComposeType.Base) {
			_compBaseID = target.ID;
		}
	}

    /// <summary>
    /// ターゲットになっているモノのPVPタイプ変更
    /// </summary>
    /// <param name="target">ターゲットの表示データ</param>
    /// <param name="typeTo">変更後のタイプ</param>
    public void ChangeTypePvp(CardInfo target, PVPType typeTo) {
        DebugUtils.Assert(target != null, "PartyManager.ChangeTypePvp: target == null");

        // Like ChangeTypeCompose, this updates only the active slot and ignores cards not found
        // there.
        int idx = GetMemberDataIdx(_mainPartyIdx, target.idx);
        if (idx >= 0)
        {
            _memberList[_mainPartyIdx][idx]._pvpType = typeTo;
        }
    }

    /// <summary>
    /// ターゲットになっているモノのアリーナ用タイプ変更
    /// </summary>
    /// <param name="target">ターゲットの表示データ.</param>
    /// <param name="type">攻撃か防御側のフラグか</param>
    /// <param name="flag">選択されたフラグ</param>
    public void ChangeArenaTypeSelectFlag(CardInfo target, ArenaType type, bool flag) {
        DebugUtils.Assert(target != null, "PartyManager.ChangeTypeArena: target == null");

        // A type of None or Max matches neither branch and changes nothing.
        int idx = GetMemberDataIdx(_mainPartyIdx, target.idx);
        if (idx >= 0)
        {
            if (type == ArenaType.AtkSelect)
                _memberList[_mainPartyIdx][idx]._atkSelected = flag;
            else if (type == ArenaType.DefSelect)
                _memberList[_mainPartyIdx][idx]._defSelected = flag;
        }
    }

    /// <summary>
    /// 指定された合成タイプのカードを表示リストから取り除く
    /// パーティに所属していたカードがあればパーティ編成を更新する
    /// </summary>
    /// <param name="type">Type.</param>
    public void RemoveComposedCards(ComposeType type)
    {
        // Walks the list backwards so RemoveAt does not shift entries not yet visited. Only the
        // active slot loses the cards; other slots keep their entries.
        bool updateParty = false;
		for(int n=_memberList[_mainPartyIdx].Count-1; n>=0; n--) {
			if(_memberList[_mainPartyIdx][n]._composeType == type) {
				if(_memberList[_mainPartyIdx][n]._type == CharacterType.Party ||
				   _memberList[_mainPartyIdx][n]._type == CharacterType.Sub) {
					updateParty = true;
				}	
				_memberList[_mainPartyIdx].RemoveAt(n);
			}
		}
		// The form arrays are rebuilt once at the end, and only if a removed card had a Party or
		// Sub role.
		if(updateParty) {
			ResetPartyMember(_mainPartyIdx);
		}
    }

	/// <summary>
	/// Inits the sort type.
	/// </summary>
	static public void InitSortType() {
		// Restores the in-memory defaults only. Values saved in PlayerPrefs are not deleted, so
		// getCardSortIndex and getCardFilterType load them again on their next call.
		for(int n=0; n<_cardSortType.Length; n++) {
			if(n == (int)ListType.Compose_Resource || n == (int)ListType.Selling) {
				_cardSortType[n] = SortType.GetOrder;
			} else {
				_cardSortType[n] = SortType.Default;
			}
		}
		for(int n=0; n<_cardFilterType.Length; n++) {
			_cardFilterType[n] = FilterType.None;
		}
	}

	/// <summary>
	/// Filters the cards.
	/// </summary>
	/// <returns>The cards.</returns>
	/// <param name="org">Org.</param>
	/// <param name="type">Type.</param>
	private List<MemberData> FilterCards(ref List<MemberData> org, FilterType type) {

		// Returns the same list for None. Otherwise it returns a new list holding the matches in
		// their original order. Each branch below applies its own rule, and the job filters form
		// the final else.
		if(type == FilterType.None) {
			return org;
		}
        _kSortListType = eSortListType.kNormal;

		List<MemberData> filter = new List<MemberData>( org.Count );

		// The reinforce and evolve filters look only at SP entries and keep those whose card type
		// matches: CharaRein keeps CharaReinforce, WeaponRein keeps WeaponReinforce and WeaponEvo
		// keeps WeaponEvolve.
		if(type == FilterType.CharaRein || type == FilterType.WeaponRein || type == FilterType.WeaponEvo) {
			CardType	ct;
			CardType	memberType = CardType.CharaReinforce;
			if(type == FilterType.WeaponRein) {
				memberType = CardType.WeaponReinforce;
			} else if(type == FilterType.WeaponEvo) {
				memberType = CardType.WeaponEvolve;
			}
			foreach(MemberData data in org)
			{
				if(data._type == CharacterType.SP) {
					ct = data._cardInfo.type;
					if(ct == memberType) {
						filter.Add(data);
					}
				}
			}
		} else if(type == FilterType.CharaOnly) {
			foreach(MemberData data in org)
			{
				// This is the one branch that checks _cardInfo for null before reading its type.
				if(data._cardInfo != null && data._cardInfo.type == CardType.Chara) {
					filter.Add(data);
				}
			}
		} else if(type == FilterType.Weapon_Type0 ||
		  		  type == FilterType.Weapon_Type1 ||
				  type == FilterType.Weapon_Type2 ||
				  type == FilterType.Weapon_Type3 ||
				  type == FilterType.Weapon_Type4 ||
				  type == FilterType.Weapon_Type5 ||
				  type == FilterType.Weapon_Type6 ||
				  type == FilterType.Weapon_Type7 ||
				  type == FilterType.Weapon_Type8) {
			// Maps the filter to a WeaponKind. SWORD is both the initial value and the value for
			// Weapon_Type0.
			WeaponKind	kind = WeaponKind.SWORD;
			switch(type) {
			case FilterType.Weapon_Type0:	// 剣
				kind = WeaponKind.SWORD;
				break;
			case FilterType.Weapon_Type1:	// 斧
				kind = WeaponKind.AXE;
				break;
			case FilterType.Weapon_Type2:	// 槌
				kind = WeaponKind.MACE;
				break;
			case FilterType.Weapon_Type3:	// 弓
				kind = WeaponKind.BOW;
				break;
			case FilterType.Weapon_Type4:	// 魔剣
				kind = WeaponKind.EVIL;
				break;
			case FilterType.Weapon_Type5:	// 神剣
				kind = WeaponKind.HOLY;
				break;
			case FilterType.Weapon_Type6:	// 格闘
				kind = WeaponKind.FIST;
				break;
			case FilterType.Weapon_Type7:	// 銃
				kind = WeaponKind.GUN;
				break;
			case FilterType.Weapon_Type8:	// ライフル
				kind = WeaponKind.RIFLE;
				break;
			};
			foreach(MemberData data in org)
			{
				// An SP evolve card matches on the weapon it evolves into (evol_dst). An SP
				// reinforce card matches when its kind equals the filter or is ALL. Other SP types
				// never match.
				if(data._type == CharacterType.SP) {
					CardType	ct = data._cardInfo.type;
					if(ct == CardType.WeaponEvolve) {
						weaponEvolve ev = DataManager.weapon.getEvolve(data._cardInfo.ID);
						if(ev != null) {
							weaponParameter wep = DataManager.weapon.get(ev.evol_dst);
							if(wep != null && wep.type == kind) {
								filter.Add(data);
							}
						}
					} else if(ct == CardType.WeaponReinforce) {
						weaponReinforce rein = DataManager.weapon.getReinforce(data._cardInfo.ID);
						if(rein != null) {
							if(rein.type == kind || rein.type == WeaponKind.ALL) {
								filter.Add(data);
							}
						}
					}
				} else {
					// Non-SP cards are matched on the weapon named by their weaponid. A missing
					// weapon entry means no match.
					weaponParameter wep = DataManager.weapon.get(data._cardInfo.weaponid);
					if(wep != null && wep.type == kind) {
							filter.Add(data);
					}
				}
			}
		} else if(type == FilterType.LimitBreak) {
			foreach(MemberData data in org)
			{
				// Keeps every limit-break card, plus non-SP cards carrying the base's character ID
				// while SeqCompose._baseCharaIdx is 0 or more.
				if(data._cardInfo.type == CardType.CharaLimitBreak) {
					filter.Add(data);
				} else if(data._type != CharacterType.SP && SeqCompose._baseCharaIdx >= 0 && data._cardInfo.ID == _compBaseID) {
					filter.Add(data);
				}
			}
		} else if(type == FilterType.NotSatori) {
			// For each Chara card, checks the master skill list from index 1 onward against the
			// card's own skillid array. For example, master {10, 20, 30} and card {20, 31} match
			// because 30 is absent; 10 at index 0 is never checked.
			daCharacter cm = DataManager.chara;
			foreach(MemberData data in org)
			{
				CardInfo	info = data._cardInfo;
				
				if(info.type == CardType.Chara) {
					//基本キャラなら全部のスキル情報検索
					int iChaId = info.ID;
					charaParameter cp = cm.get(iChaId);
					bool bFind = false;//そんなスキルがあるかどうか
					int[] aSkillStd = cp.skillid;
					int[] aSkill_With = info.skillid;
					bool bOn;
					int iLp;
					int iBase;
					// A card with no skill array, or a master entry with no skills, cannot match.
					// The master charaParameter itself is used without a null check.
					if(null != aSkill_With && null != aSkillStd && 0 < aSkillStd.Length) {
						for(iLp = 1; iLp < aSkillStd.Length; ++iLp) {
							iBase = aSkillStd[iLp];
							if(0 >= iBase) continue;
							bOn = false;
							foreach(int iSId in aSkill_With) {
								if(0 >= iSId) continue;
								if(iSId == iBase) {
									bOn = true;
									break;
								}
							}
							//同一なスキルが見つからなかった場合、特殊な状態になっているのでフィルタに抽出
							if(false == bOn) {
								bFind = true;
								break;
							}
						}
					}
					if(true == bFind) {
						filter.Add(data);
					}
				}
			}
		} else {
			// Warrior, and any filter not handled above, uses job 0. The other four job filters
			// map to the numbers below.
			int targetJob = 0;
			if(type == FilterType.Shield) {
				targetJob = 4;
			} else if(type == FilterType.Archery) {
				targetJob = 1;
			} else if(type == FilterType.Wizard) {
				targetJob = 2;
			} else if(type == FilterType.Healer) {
				targetJob = 3;
			}

			charaParameter work = null;
			charaReinParam rein = null;
			foreach(MemberData data in org)
			{
				// SP reinforce and limit-break cards match the chosen job or jobtype 5, which
				// passes every job filter. Non-SP cards match only on their character's exact
				// jobtype.
				if(data._type == CharacterType.SP) {
					if(data._cardInfo.type == CardType.CharaReinforce) {
						rein = DataManager.chara.getReinforce(data._cardInfo.ID);
						if(rein != null) {
							if(rein.jobtype == 5 || rein.jobtype == targetJob) {
								filter.Add(data);
							}
						}
					} else if(data._cardInfo.type == CardType.CharaLimitBreak) {
						charaLimitBreakParam limitBreak = DataManager.chara.getLimitBreak(data._cardInfo.ID);
						if(limitBreak != null) {
							if(limitBreak.jobtype == 5 || limitBreak.jobtype == targetJob) {
								filter.Add(data);
							}
						}
					}
				} else {
					work = DataManager.chara.get(data._cardInfo.ID);
					if(work != null && work.jobtype == targetJob) {
						filter.Add(data);
					}
				}
			}
		}
		return filter;
	}
    /////////////////////////////////////////////////////////////////
    // 声優でフィルタされたリスト
    /////////////////////////////////////////////////////////////////
    private void sort_voice_actor(ref List<MemberData> org, int index)
    {
        // The sort index selects a voice-artist name, and an index past the end falls back to the
        // first name, so the name array must be non-empty. Only Chara cards with that artist
        // remain, ordered by cached name, and the caller's list is replaced.
        if (index >= _sortVoiceActorList.Length) index = 0;
        string vac = _sortVoiceActorList[index];
        List<MemberData> voice_list = new List<MemberData>();
        // 指定の声優のキャラだけを集める
        foreach (MemberData member in org)
        {
            if (member._cardInfo.type != CardType.Chara) continue;
            int charaID = member._cardInfo.ID;
            charaParameter chara = DataManager.chara.get(charaID);
            string vs = chara.voice_artist;
            if (vac == vs)
            {
                voice_list.Add(member );
            }
        }
        // その中で名前順
        voice_list.Sort(delegate(MemberData x, MemberData y)
        {
            string xName = x._cardName;
            string yName = y._cardName;
            int comp = xName.CompareTo(yName);
            return comp;
        });
        org = voice_list;
    }

    private void sort_graphic_designer(ref List<MemberData> org, int index)
    {
        // Same as sort_voice_actor, using the illustrator names and field.
        if (index >= _sortGraphicDesignerList.Length) index = 0;
        string vac = _sortGraphicDesignerList[index];
        List<MemberData> voice_list = new List<MemberData>();
        // 指定のイラストレータのキャラだけを集める
        foreach (MemberData member in org)
        {
            if (member._cardInfo.type != CardType.Chara) continue;
            int charaID = member._cardInfo.ID;
            charaParameter chara = DataManager.chara.get(charaID);
            string vs = chara.illustrator;
            if (vac == vs)
            {
                voice_list.Add(member);
            }
        }
        
        // その中で名前順
        voice_list.Sort(delegate(MemberData x, MemberData y)
        {
            string xName = x._cardName;
            string yName = y._cardName;
            int comp = xName.CompareTo(yName);
            return comp;
        });
        org = voice_list;
    }

	/// <summary>
	/// Sorts the cards.
	/// </summary>
    /// <param name="org">Org.</param>
    /// <param name="type">Type.</param>
	/// <param name="partyIdx">Party index.</param>
    private void SortCards(ref List<MemberData> org, SortType type, int partyIdx) {

        // Voice and illustrator modes replace the list and return before the SortType switch.
        // Because setSortListType stores kNormal on every getter call, the getters take the switch
        // below.
        switch( sortListType )
        {
            case eSortListType.kVoiceActor:
                sort_voice_actor(ref org, (int)type );
                return;
            case eSortListType.kGraphicDesigner:
                sort_graphic_designer(ref org, (int)type);
                return;
        }

		// List<T>.Sort is not stable, so entries a comparer treats as equal can come out in any
		// order.
		switch(type) {
        case SortType.Lv_High:	// レベルが高い順
                org.Sort( CompareLvDscending );
            break;
        case SortType.Lv_Low:	// レベルが低い順
                org.Sort( CompareLvAscending );
            break;
        case SortType.HP_High:	// HPが高い順
                org.Sort( CompareHpDescending );
            break;
        case SortType.Atk_High:	// 攻撃力が高い順
                org.Sort( CompareAtkDescending );
            break;
        case SortType.Rarity_High://レアリティが高い順
                org.Sort( CompareRarityDscending );
            break;
        case SortType.Rarity_Low:	// レアリティが低い順
                org.Sort( CompareRarityAscending );
            break;
        case SortType.Cost_High:	// コストが高い順
                org.Sort( CompareCostDscending );
            break;
        case SortType.Cost_Low:	// コストが低い順
                org.Sort( CompareCostAscending );
            break;
        case SortType.Default: // デフォルト
			{
				// Builds a display order: the current source card first, then this slot's Party
				// and Sub members, then cards that are Party or Sub in other slots, then
				// everything else by ascending idx. Each card appears once, and only if it passed
				// the filter.
				List<MemberData> sortedOrg = new List<MemberData>(org.Count);
				if(_changeTarget != null) {
					MemberData changeM = _changeTarget.GetMemberData();
					// IsExist compares by idx, so the source card is placed first only if it
					// survived filtering.
					if(changeM._cardInfo != null && IsExist(org, changeM)) {
						sortedOrg.Add(changeM);
					}
				}
				List<MemberData>	m;
				m = GetPartyMember(partyIdx);
				List<MemberData>	prty = GetSubMember(partyIdx);
				List<MemberData>	others = GetOtherMember(partyIdx, SortType.Max, FilterType.None);
				if(null != m) {
					for(int n=0; n<m.Count; n++) {
						if(IsExist(org, m[n]) && !IsExist(sortedOrg, m[n])) {
							sortedOrg.Add(m[n]);
						}
					}
				}
				if(null != prty) {
					for(int n=0; n<prty.Count; n++) {
						if(IsExist(org, prty[n]) && !IsExist(sortedOrg, prty[n])) {
							sortedOrg.Add(prty[n]);
						}
					}
				}

				// Members of other slots are looked up by idx in this slot's others list. The
				// entry added is therefore this slot's MemberData, whose role here is None or SP,
				// rather than the other slot's object.
				int	tmpPartyIdx = -1;
				for(int n=0; n<_maxPartySetNum; n++) {
					if(n == partyIdx) continue;
					m = GetPartyMember(n);
					if(null != m) {
						for(int ln=0; ln<m.Count; ln++) {
							if(IsExist(org, m[ln]) && !IsExist(sortedOrg, m[ln])) {
								tmpPartyIdx = FindMemberDataIdx(others, m[ln]._cardInfo.idx);
								if(tmpPartyIdx >= 0) {
									sortedOrg.Add(others[tmpPartyIdx]);
								}
							}
						}
					}
					prty = GetSubMember(n);
					if(null != prty) {
						for(int ln=0; ln<prty.Count; ln++) {
							if(IsExist(org, prty[ln]) && !IsExist(sortedOrg, prty[ln])) {
								tmpPartyIdx = FindMemberDataIdx(others, prty[ln]._cardInfo.idx);
								if(tmpPartyIdx >= 0) {
									sortedOrg.Add(others[tmpPartyIdx]);
								}
							}
						}
					}
				}
				if(null != others) {
					for(int n=0; n<others.Count; n++) {
						if(IsExist(org, others[n]) && !IsExist(sortedOrg, others[n])) {
							sortedOrg.Add(others[n]);
						}
					}
				}
				// An empty result leaves org unchanged.
				if(sortedOrg.Count > 0) {
					org = sortedOrg;
				}
				break;
			}
        case SortType.GetOrder:	// 獲得順
                // Orders by descending idx, larger card indexes first.
                org.Sort( CompareIdxDescending );
            break;
        case SortType.Name:	// 名前順
                // Orders by ascending cached name, using string.CompareTo.
                org.Sort( CompareNameDescending );
            break;
        case SortType.CardNum_High: // カード枚数が多い順
			{
                // カードIDを振ったリストを作成
				Dictionary<int, List<MemberData>> tmpDic = new Dictionary<int, List<MemberData>>();
				// Groups cards by ID and orders the groups by size, largest first, then lists each
				// group's cards. For example, three copies of ID 7 and two of ID 4 put the three
				// ID 7 cards first.
				foreach(MemberData member in org) {
                    int cID = member._cardInfo.ID;
					bool contain = tmpDic.ContainsKey(cID);
					if(false == contain) {
						tmpDic.Add(cID, new List<MemberData>());
					}
					List<MemberData> memberList = tmpDic[cID];
					if(memberList == null) {
						memberList = new List<MemberData>();
						tmpDic.Add(cID, memberList);
					}
					memberList.Add(member);
				}
                // ID ごとにカード枚数でソート
				List<KeyValuePair<int, List<MemberData>>> list = 
                    new List<KeyValuePair<int, List<MemberData>>>(tmpDic);
				list.Sort(delegate(KeyValuePair<int, List<MemberData>> x, KeyValuePair<int, List<MemberData>> y) {
					List<MemberData> xMList = x.Value;
					List<MemberData> yMList = y.Value;
					int xCnt = xMList.Count;
					int yCnt = yMList.Count;
					if(xCnt != yCnt) {
						if(type == SortType.CardNum_High) {
							return -1 * xCnt.CompareTo(yCnt);
						} else {
							return xCnt.CompareTo(yCnt);
						}
					} else {
						int dir = 0;
						// Groups of equal size are ordered by the name of each group's first card,
						// falling back to the ID when a group is empty.
						if(xCnt > 0 && yCnt > 0) {
                            string xN = xMList[0]._cardName;
                            string yN = yMList[0]._cardName;
							dir = xN.CompareTo(yN);
						} else {
							dir = x.Key.CompareTo(y.Key);
						}
						return dir;
					}
				});
                // ソートされた表示リスト
				List<MemberData> sortedCardsList = new List<MemberData>();
				foreach(KeyValuePair<int, List<MemberData>> cardListByType in list) {
					List<MemberData> membList = cardListByType.Value;
					membList.Sort(delegate(MemberData x, MemberData y) {
						// Within a group, cards with more exp come first.
						return -1 * x._cardInfo.exp.CompareTo(y._cardInfo.exp);
					});
                    // 表示リストに参加
					foreach(MemberData item in membList) {
                        sortedCardsList.Add(item);
					}
				}
				if(sortedCardsList.Count > 0) {
					org = sortedCardsList;
				}
				break;
			}
			case SortType.SellValue_High:	// 売却金額が高い順
	            // CompareSellValueAscending negates the price comparison, so this case puts the
	            // highest price first. SellValue_Low uses the plain comparison for lowest first.
	            // Ties go to ascending name.
	            org.Sort( CompareSellValueAscending );
	            break;
			case SortType.SellValue_Low:	// 売却金額が低い順
	            org.Sort( CompareSellValueDescending );
	            break;
	        default: // その他はインデックスの昇順
                // Max, which GetOtherMember receives from the Default case, is the one SortType
                // that lands here.
                org.Sort( CompareIdxAscending );
            break;
        }
    }
	/// <summary>
	/// Matches on card idx, not object identity, so entries from different slots for the same card
	/// count as equal.
	/// </summary>
	private bool IsExist(List<MemberData> list, MemberData tgt) {
		if(list == null) return false;
		for(int n=0; n<list.Count; n++) {
			if(list[n]._cardInfo.idx == tgt._cardInfo.idx) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Returns the first position with this idx, or -1 for a null list or no match.
	/// </summary>
	private int FindMemberDataIdx(List<MemberData> list, long cardIdx) {
		if(list == null) return -1;
		for(int n=0; n<list.Count; n++) {
			if(list[n]._cardInfo.idx == cardIdx) {
				return n;
			}
		}
		return -1;
	}

	/// <summary>
	/// Higher level first, with equal levels falling back to ascending ID. For example, levels 30
	/// and 25 return -5, putting the level-30 card first.
	/// </summary>
	private static int CompareLvDscending(MemberData a, MemberData b) {
		if(a._cardInfo.lv == b._cardInfo.lv) {
			return (a._cardInfo.ID - b._cardInfo.ID);
		}
		return -1 * (a._cardInfo.lv - b._cardInfo.lv);
	}
	/// <summary>
	/// Lower level first, with the same ascending-ID tie-break as the descending version.
	/// </summary>
	private static int CompareLvAscending(MemberData a, MemberData b) {
		if(a._cardInfo.lv == b._cardInfo.lv) {
			return (a._cardInfo.ID - b._cardInfo.ID);
		}
		return a._cardInfo.lv - b._cardInfo.lv;
	}
	/// <summary>
	/// Higher HP first; equal HP falls back to descending level, then ascending ID.
	/// </summary>
	private static int CompareHpDescending(MemberData a, MemberData b) {
		if(a._cardInfo.HP == b._cardInfo.HP) {
			return CompareLvDscending(a, b);
		}
		return -1 * (a._cardInfo.HP - b._cardInfo.HP);
	}
	private static int CompareHpAscending(MemberData a, MemberData b) {
		if(a._cardInfo.HP == b._cardInfo.HP) {
			return CompareLvAscending(a, b);
		}
		return a._cardInfo.HP - b._cardInfo.HP;
	}
	/// <summary>
	/// Higher ATK first, with the same level and ID tie-breaks as the HP comparer.
	/// </summary>
	private static int CompareAtkDescending(MemberData a, MemberData b) {
		if(a._cardInfo.ATK == b._cardInfo.ATK) {
			return CompareLvDscending(a, b);
		}
		return -1 * (a._cardInfo.ATK - b._cardInfo.ATK);
	}
	private static int CompareAtkAscending(MemberData a, MemberData b) {
		if(a._cardInfo.ATK == b._cardInfo.ATK) {
			return CompareLvAscending(a, b);
		}
		return a._cardInfo.ATK - b._cardInfo.ATK;
	}
	/// <summary>
	/// Reads each card's rarity from the master table for its type, with 0 for other types. Unlike
	/// MemberData.GetRarity, the lookups are not null-checked and unhandled types get 0 rather than
	/// 1. Equal rarity falls back to descending level.
	/// </summary>
	private static int CompareRarityDscending(MemberData a, MemberData b) {
		int aRarity = 0;
		int bRarity = 0;
		int aID = a._cardInfo.ID;
		int bID = b._cardInfo.ID;
		if(a._cardInfo.type == CardType.Chara) {
			charaParameter parama = DataManager.chara.get(aID);
			aRarity = parama.rarity;
		} else if(a._cardInfo.type == CardType.CharaReinforce) {
			charaReinParam paramaRein = DataManager.chara.getReinforce(aID);
			aRarity = paramaRein.rarity;
		} else if(a._cardInfo.type == CardType.WeaponEvolve) {
			weaponEvolve wEv = DataManager.weapon.getEvolve(aID);
			aRarity = wEv.rarity;
		} else if(a._cardInfo.type == CardType.WeaponReinforce) {
			weaponReinforce wRn = DataManager.weapon.getReinforce(aID);
			aRarity = wRn.rarity;
		} else if(a._cardInfo.type == CardType.CharaLimitBreak) {
			charaLimitBreakParam limitBreak = DataManager.chara.getLimitBreak(aID);
			aRarity = limitBreak.rarity;
		}
		if(b._cardInfo.type == CardType.Chara) {
			charaParameter paramb = DataManager.chara.get(bID);
			bRarity = paramb.rarity;
		} else if(b._cardInfo.type == CardType.CharaReinforce) {
			charaReinParam paramaRein = DataManager.chara.getReinforce(bID);
			bRarity = paramaRein.rarity;
		} else if(b._cardInfo.type == CardType.WeaponEvolve) {
			weaponEvolve wEv = DataManager.weapon.getEvolve(bID);
			bRarity = wEv.rarity;
		} else if(b._cardInfo.type == CardType.WeaponReinforce) {
			weaponReinforce wRn = DataManager.weapon.getReinforce(bID);
			bRarity = wRn.rarity;
		} else if(b._cardInfo.type == CardType.CharaLimitBreak) {
			charaLimitBreakParam limitBreak = DataManager.chara.getLimitBreak(bID);
			bRarity = limitBreak.rarity;
		}
		if(aRarity == bRarity) {
			return CompareLvDscending(a, b);
		}
		return -1 * (aRarity - bRarity);
	}
	/// <summary>
	/// Mirror of the descending rarity comparer: lower rarity first, with ties going to ascending
	/// level.
	/// </summary>
	private static int CompareRarityAscending(MemberData a, MemberData b) {
        int aRarity = 0;
        int bRarity = 0;
		int aID = a._cardInfo.ID;
		int bID = b._cardInfo.ID;
		if(a._cardInfo.type == CardType.Chara) {
			charaParameter parama = DataManager.chara.get(aID);
			aRarity = parama.rarity;
		} else if(a._cardInfo.type == CardType.CharaReinforce) {
			charaReinParam paramaRein = DataManager.chara.getReinforce(aID);
			aRarity = paramaRein.rarity;
		} else if(a._cardInfo.type == CardType.WeaponEvolve) {
			weaponEvolve wEv = DataManager.weapon.getEvolve(aID);
			aRarity = wEv.rarity;
		} else if(a._cardInfo.type == CardType.WeaponReinforce) {
			weaponReinforce wRn = DataManager.weapon.getReinforce(aID);
			aRarity = wRn.rarity;
		} else if(a._cardInfo.type == CardType.CharaLimitBreak) {
			charaLimitBreakParam limitBreak = DataManager.chara.getLimitBreak(aID);
			aRarity = limitBreak.rarity;
		}
		if(b._cardInfo.type == CardType.Chara) {
			charaParameter paramb = DataManager.chara.get(bID);
			bRarity = paramb.rarity;
		} else if(b._cardInfo.type == CardType.CharaReinforce) {
			charaReinParam paramaRein = DataManager.chara.getReinforce(bID);
			bRarity = paramaRein.rarity;
		} else if(b._cardInfo.type == CardType.WeaponEvolve) {
			weaponEvolve wEv = DataManager.weapon.getEvolve(bID);
			bRarity = wEv.rarity;
		} else if(b._cardInfo.type == CardType.WeaponReinforce) {
			weaponReinforce wRn = DataManager.weapon.getReinforce(bID);
			bRarity = wRn.rarity;
		} else if(b._cardInfo.type == CardType.CharaLimitBreak) {
			charaLimitBreakParam limitBreak = DataManager.chara.getLimitBreak(bID);
			bRarity = limitBreak.rarity;
		}
        if (aRarity == bRarity) {
			return CompareLvAscending(a, b);
		}
        return (aRarity - bRarity);
	}
	/// <summary>
	/// Only Chara cards have a cost here and every other type counts as 0. With positive costs,
	/// other types trail the characters under Cost_High and lead them under Cost_Low.
	/// </summary>
	private static int CompareCostDscending(MemberData a, MemberData b) {
		int aCost = 0;
		int bCost = 0;
		if(a._cardInfo.type == CardType.Chara) {
            charaParameter aChara = DataManager.chara.get(a._cardInfo.ID);
            aCost = aChara.cost;
        }
		if(b._cardInfo.type == CardType.Chara) {
            charaParameter bChara = DataManager.chara.get(b._cardInfo.ID);
            bCost = bChara.cost;
        }
		if(aCost == bCost) {
			return CompareLvDscending(a, b);
		}
		return -1 * (aCost - bCost);
	}
	/// <summary>
	/// Lower cost first; equal costs fall back to ascending level, then ID.
	/// </summary>
	private static int CompareCostAscending(MemberData a, MemberData b) {
		int aCost = 0;
		int bCost = 0;
		if(a._cardInfo.type == CardType.Chara) {
            charaParameter aChara = DataManager.chara.get(a._cardInfo.ID);
            aCost = aChara.cost;
        }
		if(b._cardInfo.type == CardType.Chara) {
            charaParameter bChara = DataManager.chara.get(b._cardInfo.ID);
            bCost = bChara.cost;
        }
        if (aCost == bCost) {
			return CompareLvAscending(a, b);
		}
        return (aCost - bCost);
	}
	private static int CompareIdxDescending(MemberData a, MemberData b) {
		// 第2引数と第1引数が逆であることに注意
		int	dir = b._cardInfo.idx.CompareTo(a._cardInfo.idx);
		return dir;
	}
	/// <summary>
	/// Used for Max and any other SortType without a case of its own in SortCards.
	/// </summary>
	private static int CompareIdxAscending(MemberData a, MemberData b) {
		return a._cardInfo.idx.CompareTo(b._cardInfo.idx);
	}
	/// <summary>
	/// Ascending by cached name, which is never null because getNameFromMemberData returns an empty
	/// string instead.
	/// </summary>
	private static int CompareNameDescending(MemberData a, MemberData b) {
        string aName = a._cardName;
        string bName = b._cardName;
        int		dir = aName.CompareTo(bName);
		return dir;
	}
	/// <summary>
	/// Returns the negated price comparison, so a higher sellPrice sorts first: for example, 500
	/// comes before 200.
	/// </summary>
	private static int CompareSellValueAscending(MemberData a, MemberData b) {
		int	dir = -1 * a._cardInfo.sellPrice.CompareTo(b._cardInfo.sellPrice);
		if(dir == 0) {
			dir = CompareNameDescending(a, b);
		}
		return dir;
	}
	/// <summary>
	/// Plain price comparison, so the lower sellPrice sorts first; ties go to ascending name.
	/// </summary>
	private static int CompareSellValueDescending(MemberData a, MemberData b) {
		int	dir = a._cardInfo.sellPrice.CompareTo(b._cardInfo.sellPrice);
		if(dir == 0) {
			dir = CompareNameDescending(a, b);
		}
		return dir;
	}

    // CardInfo から名前を取り出す
    private static string getNameFromMemberData(CardInfo card_info)
    {
        // Null card info or an unhandled type gives an empty string, and the ?? fallbacks keep the
        // result non-null, so the name comparers can call CompareTo without a null check.
        string ret_str = string.Empty;

        if (card_info == null)
            return ret_str;

        if (card_info.type == CardType.Chara)
        {
            // The two hero IDs take the player's hero name instead of the table name. The table
            // lookup for other characters is not null-checked.
            if(card_info.ID == charaParameter.HERO_CID || card_info.ID == charaParameter.HERO_CID_2) {
                ret_str = DataManager.user.player.heroName ?? string.Empty;
            } else {
                charaParameter chara = DataManager.chara.get(card_info.ID);
                ret_str = chara.name ?? string.Empty;
            }
        } 
        else if (card_info.type == CardType.CharaReinforce)
        {
            charaReinParam paramaRein = DataManager.chara.getReinforce(card_info.ID);
            if (paramaRein != null)
                ret_str = paramaRein.name ?? string.Empty;
        } 
        else if (card_info.type == CardType.WeaponEvolve)
        {
            weaponEvolve wEv = DataManager.weapon.getEvolve(card_info.ID);
            if (wEv != null)
                ret_str = wEv.name ?? string.Empty;
        } 
        else if (card_info.type == CardType.WeaponReinforce)
        {
            weaponReinforce wRn = DataManager.weapon.getReinforce(card_info.ID);
            if (wRn != null)
                ret_str = wRn.name ?? string.Empty;
        } 
        else if (card_info.type == CardType.CharaLimitBreak)
        {
            charaLimitBreakParam limitBreak = DataManager.chara.getLimitBreak(card_info.ID);
            if (limitBreak != null)
                ret_str = limitBreak.name ?? string.Empty;
        }
        return ret_str;
    }
}
