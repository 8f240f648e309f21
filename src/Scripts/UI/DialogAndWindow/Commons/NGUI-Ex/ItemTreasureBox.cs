/*
 * Drives one treasure-box reward widget: it fills its icon and labels from an ItemDetail, then
 * plays a box-opening animation clip after an optional delay. Initialize chooses the icon through
 * GetIconName, switches the amount and fever indicators, and picks the clip from the treasure
 * type, leaving the widget stopped. StartAnimation arms a countdown that Update drains before it
 * shows the item and plays the clip. SkipAnimation and a finger tap jump ahead within that clip.
 */
using UnityEngine;

public class ItemTreasureBox : MonoBehaviour {
	public GameObject _nullItem;
	public UISprite _itemSprite;
	public UISprite _coinType;
	public UILabel _getNum;
	public UILabel _itemNum;
	
	public UITexture _itemImage;
	
	public GameObject _getPt;
	public GameObject _getNumTxt;
	public GameObject _nullFever;
	public GameObject _greatFever;
	public Animation _animation;
	public GameObject _fadeBG;
	private ItemDetail _getItem;
	private bool _setBG;
	private bool _playAnim;
	private bool _stopOnTap;
	
	public string _animName;
	
	private float _counter;
	
	public string faceupName;
	
	public bool IsLooping;

	/// <summary>
	/// Initialize clears this flag, so it must be set after Initialize to affect the next start.
	/// </summary>
	public bool _skipToOpening; // skips from initial fade to opening
	
	private readonly string[] _coinTypeName =
	{
		"com_gui_Tbox_Text01",
		"com_gui_Tbox_Text02",
		"com_gui_Tbox_Text03"
	};
	
	/// <summary>
	/// Initialize indexes this by item id minus 10 for ids 10 to 12, so id 11 reads the second
	/// entry. Each entry goes through Text.Get before the amount is appended.
	/// </summary>
	private readonly string[] _rewardName =
	{
		"[FFFF00]Gold\nx",
		"BattleParam_106",
		"BattleParam_107"
	};
	private readonly string _gauntletCoinName = "BattleParam_108";
	public static readonly string _fairyStone = "main_gui_icon_stone_01";
	public static readonly string _achievePt = "main_gui_icon_achievement_01";
	public static readonly string _fortuneTicketSprite = "main_gui_icon_ticket_04";
	/// <summary>
	/// Indexed directly by item id for ids 1 to 17. Both GetIconName overloads require an id above
	/// zero, so index 0 is never read from them. The gold case reuses index 10.
	/// </summary>
	public static readonly string[] _itemIconName =
	{
		string.Empty,                            // 0
		"main_gui_icon_stamina_01",             // 1 体力
		"main_gui_icon_guts_01",                // 2 ガッツ
		"main_gui_icon_revival_01",             // 3 通常蘇生 main_gui_icon_heal_01
		"main_gui_icon_stamina_02",             // 4 プレミアム体力
		"main_gui_icon_guts_02",                // 5 プレミアムガッツ
		"main_gui_icon_revival_02",             // 6 プレミアム蘇生 main_gui_icon_heal_02
		"main_gui_icon_ticket_01",              // 7 ゴールドチケット main_gui_icon_recruit_01
		"main_gui_icon_ticket_02",              // 8 シルバーチケット main_gui_icon_recruit_02
		"main_gui_icon_ticket_03",              // 9 幸運のチケット main_gui_icon_recruit_05
		"main_gui_icon_coin_01",                // 10　通常タイプコイン　
		"main_gui_icon_coin_02",                // 11　ブロンドタイプコイン
		"main_gui_icon_coin_03",                // 12　骨タイプコイン
		"main_gui_icon_ring_01",                // 13　友情の指輪　main_gui_icon_bond_01
		"main_gui_icon_Bless_00",              // 14　ブレス
		"main_gui_icon_ExpBooster_00",              // 15　EXPブースター
		"main_gui_icon_GoldBooster_00",              // 16　ゴールドポーション
		"main_gui_icon_coin_04"                // 17　黄金の食器
	};
	
    // 2013/11/5 マスタ化に伴い配列からハードコードへ
    static public readonly string _fairyStoneName = Text.Get("ItemTreasureBox_594");
    static public readonly string _achievePtName = Text.Get("ItemTreasureBox_595");
    static public readonly string[] _jobTypeName =
    {
        "PartyManager_1027",                         // 0 前衛
        "PartyManager_1029",                         // 1 後衛
        "PartyManager_1030",                         // 2　支援
        "PartyManager_1031",                          // 3 回復
        "PartyManager_1028",                          // 4 バランス
        "ALL"                               // 5　全部
    };

	void Awake()
	{
		_nullItem.SetActive(false);
		_getItem = null;
		_setBG = false;
		_playAnim = false;
		_stopOnTap = false;
		
		IsLooping = false;
		
		_animName = string.Empty;
		_counter = 0.0f;
	}
	
	/// <summary>
	/// Counts the StartAnimation delay down by frame time and starts the clip once it has run out.
	/// The countdown also runs when nothing is pending, so _counter keeps dropping below zero;
	/// StartAnimation overwrites it before it is used. With a delay of 0.5 at 60 frames per second,
	/// the clip starts after about 30 frames.
	/// </summary>
	void Update()
	{
		if(_playAnim && _counter <= 0.0f)
		{
			_nullItem.SetActive(true);
			_fadeBG.SetActive(_setBG);
			_animation.Play(_animName);
			_playAnim = false;

			if(_skipToOpening)
			{
				_animation[_animName].time = 0.4f;
			}

			// Only non-looping starts from Update play the opening sound. Looping starts are
			// silent, and SkipAnimation never plays it.
			if (!IsLooping)
			{
				SoundManager.GetSePlayer().PlaySE("SE_TAKARA_OPEN");	
			}
		}
		else
		{
			_counter -= Time.deltaTime;
		}
	}
	
	/// <summary>
	/// The handler is subscribed on enable and removed on disable, so the static FingerGestures
	/// event does not reach boxes that are disabled.
	/// </summary>
	void OnEnable()
	{
		FingerGestures.OnFingerTap += TreasureBox_OnFingerTap;
	}
	
	void OnDisable()
	{
		FingerGestures.OnFingerTap -= TreasureBox_OnFingerTap;
	}
	
	/// <summary>
	/// Both outputs stay empty when nothing matches. Card-like kinds share one rule: the record's
	/// rarity index plus one must fall in 1 to 3 to yield an arcana icon and the record's name. A
	/// rarity index of 2 gives main_gui_icon_arcana_03. An index of 3, or a missing record, keeps
	/// the icon empty and the generic name.
	/// </summary>
	public static void GetIconName(ItemDetail item, out string iconName, out string itemName)
	{
		iconName = string.Empty;
		itemName = string.Empty;
		switch(item.type)
		{
		case TreasureKind.card:
			itemName = Text.Get("ItemTreasureBox_596");
			charaParameter card = DataManager.chara.get(item.id);
			if(card != null)
			{
				int rarity = card.GetRarityIndex() + 1;
				if(rarity > 0 && rarity < 4)
				{
					iconName = "main_gui_icon_arcana_0" + rarity;
					itemName = card.name;
				}
			}
			break;
		case TreasureKind.chara_rf:
			itemName = Text.Get("ItemTreasureBox_v2_439");
			charaReinParam chara_rf = DataManager.chara.getReinforce(item.id);
			if(chara_rf != null)
			{
				int rarity = chara_rf.GetRarityIndex() + 1;
				if(rarity > 0 && rarity < 4)
				{
					iconName = "main_gui_icon_arcana_0" + rarity;
					itemName = chara_rf.name;
				}
			}
			break;
		case TreasureKind.weapon_rf:
			itemName = Text.Get("ItemTreasureBox_v2_440");
			weaponReinforce rf = DataManager.weapon.getReinforce(item.id);
			if(rf != null)
			{
				int rarity = rf.GetRarityIndex() + 1;
				if(rarity > 0 && rarity < 4)
				{
					iconName = "main_gui_icon_arcana_0" + rarity;
					itemName = rf.name;
				}
			}
			break;
		case TreasureKind.weapon_ev:
			itemName = Text.Get("ItemTreasureBox_v2_441");
			weaponEvolve ev = DataManager.weapon.getEvolve(item.id);		
			if(ev != null)
			{
				int rarity = ev.GetRarityIndex() + 1;
				if(rarity > 0 && rarity < 4)
				{
					iconName = "main_gui_icon_arcana_0" + rarity;
					itemName = ev.name;
				}
			}
			break;
		case TreasureKind.chara_lb:
			itemName = Text.Get("ItemTreasureBox_v2_442");
			charaLimitBreakParam chara_lb = DataManager.chara.getLimitBreak(item.id);		
			if(chara_lb != null)
			{
				int rarity = chara_lb.GetRarityIndex() + 1;
				if(rarity > 0 && rarity < 4)
				{
					iconName = "main_gui_icon_arcana_0" + rarity;
					itemName = chara_lb.name;
				}
			}
			break;
		// Ids are checked in this order: 1 to 17 use the table, 900000 and above build a sprite
		// name, and exactly 810001 gets the ticket sprite. Any other id leaves both outputs empty.
		case TreasureKind.item:
		if(item.id > 0)
		{
			if(item.id < _itemIconName.Length)
			{
				iconName = _itemIconName[item.id];
                itemName = DataManager.item.GetName((int)item.id);
			}
			else if(item.id >= 900000)	//追加素材アイコン表示
			{
				// {0:D5} pads only values shorter than five digits, so ids here appear in full;
				// 900123 gives cha_2d_icon_900123.
				iconName = "cha_2d_icon_" + string.Format("{0:D5}", item.id);
                itemName = DataManager.item.GetName((int)item.id);
			}
			else if(item.id == 810001)
			{
				iconName = _fortuneTicketSprite;
                itemName = DataManager.item.GetName((int)item.id);
			}
		}
			break;
		case TreasureKind.event_point:
			iconName = _achievePt;
		    itemName = _achievePtName;
			break;
		case TreasureKind.stone:
			iconName = _fairyStone;
		    itemName = _fairyStoneName;
			break;
		case TreasureKind.gold:
			iconName = _itemIconName[10];
		    itemName = Text.Get("ItemTreasureBox_599");
			break;
		default:
			DebugUtils.LogError(Text.Get("ItemTreasureBox_v2_443") + (int)item.type);
			iconName = "UNKNOWN";
		    itemName = Text.Get("ItemTreasureBox_600");
			break;
		}
	}
	
	/// <summary>
	/// Does the same mapping for PVP rewards, except that asset_type_id n is treated as the
	/// TreasureKind with underlying value n-1. There is no chara_lb case, so that kind falls to
	/// default, and the default log shows the raw, unshifted id.
	/// </summary>
	public static void GetIconName(daPVPTreasure item, out string iconName, out string itemName)
	{
		iconName = string.Empty;
		itemName = string.Empty;
		switch((TreasureKind)(item.asset_type_id - 1))
		{
		case TreasureKind.card:
			itemName = Text.Get("ItemTreasureBox_596");
			charaParameter card = DataManager.chara.get(item.asset_id);
			if(card != null)
			{
				int rarity = card.GetRarityIndex() + 1;
				if(rarity > 0 && rarity < 4)
				{
					iconName = "main_gui_icon_arcana_0" + rarity;
					itemName = card.name;
				}
			}
			break;
		case TreasureKind.chara_rf:
			itemName = Text.Get("ItemTreasureBox_597");
			charaReinParam chara_rf = DataManager.chara.getReinforce(item.asset_id);
			if(chara_rf != null)
			{
				int rarity = chara_rf.GetRarityIndex() + 1;
				if(rarity > 0 && rarity < 4)
				{
					iconName = "main_gui_icon_arcana_0" + rarity;
					itemName = chara_rf.name;
				}
			}
			break;
		case TreasureKind.weapon_rf:
			itemName = Text.Get("ItemTreasureBox_597");
			weaponReinforce rf = DataManager.weapon.getReinforce(item.asset_id);
			if(rf != null)
			{
				int rarity = rf.GetRarityIndex() + 1;
				if(rarity > 0 && rarity < 4)
				{
					iconName = "main_gui_icon_arcana_0" + rarity;
					itemName = rf.name;
				}
			}
			break;
		case TreasureKind.weapon_ev:
			itemName = Text.Get("ItemTreasureBox_598");
			weaponEvolve ev = DataManager.weapon.getEvolve(item.asset_id);		
			if(ev != null)
			{
				int rarity = ev.GetRarityIndex() + 1;
				if(rarity > 0 && rarity < 4)
				{
					iconName = "main_gui_icon_arcana_0" + rarity;
					itemName = ev.name;
				}
			}
			break;
		case TreasureKind.item:
		if(item.asset_id > 0 && item.asset_id < _itemIconName.Length){
				iconName = _itemIconName[item.asset_id];
                itemName = DataManager.item.GetName((int)item.asset_id);
			}
			else if(item.asset_id > 0 && item.asset_id >= 900000)	//追加素材アイコン表示
			{
				iconName = "cha_2d_icon_" + string.Format("{0:D5}", item.asset_id);
                itemName = DataManager.item.GetName((int)item.asset_id);
			}
			else if(item.asset_id > 0 && item.asset_id == 810001)
			{
				iconName = _fortuneTicketSprite;
                itemName = DataManager.item.GetName((int)item.asset_id);
			}
			break;
		case TreasureKind.event_point:
			iconName = _achievePt;
		    itemName = _achievePtName;
			break;
		case TreasureKind.stone:
			iconName =  _fairyStone;
		    itemName = _fairyStoneName;
			break;
		case TreasureKind.gold:
			iconName = _itemIconName[10];
		    itemName = Text.Get("ItemTreasureBox_599");
			break;
		default:
			DebugUtils.LogError(Text.Get("ItemTreasureBox_v2_443") + (int)item.asset_type_id);
			iconName = "UNKNOWN";
		    itemName = Text.Get("ItemTreasureBox_600");
			break;
		}
	}
	
	public void Initialize(ItemDetail item)
	{
		Initialize(item, false, false);
	}
	
	/// <summary>
	/// Leaves the widget stopped: it cancels any pending start, stops the clip and clears
	/// _skipToOpening. StartAnimation, and any skip setting, must therefore come after this call.
	/// </summary>
	public void Initialize(ItemDetail item, bool setBG, bool keepGlow)
	{
		_getItem = item;
		
		string iconName, itemName;
		GetIconName(item, out iconName, out itemName);
		if(iconName.Length == 0)
		{
			_itemSprite.enabled = false;
		}
		else
		{
			_itemSprite.enabled = true;
			_itemSprite.spriteName = iconName;
			_itemSprite.MakePixelPerfect();
		}
		
		// For ids 10 to 12 the amount is shown through _getNum. For id 12 with val 300, the text
		// is the third _rewardName entry, then 300, then the [-] closing color tag.
		if(item.type == TreasureKind.item && (item.id == 10 || item.id == 11 || item.id == 12))
		{
			int rewardIndex = item.id - 10;
			
			_getNum.gameObject.SetActive(true);
			_getNum.text = Text.Get(_rewardName[rewardIndex]) + item.val.ToString() + "[-]";
			
			_getPt.SetActive(false);
			_nullFever.SetActive(false);
			
			_itemNum.gameObject.SetActive(false);
			
		}
		else if(item.type == TreasureKind.item && item.id == 17)
		{
			_getNum.gameObject.SetActive(true);
			_getNum.text = Text.Get(_gauntletCoinName) + item.val.ToString() + "[-]";
			
			_getPt.SetActive(false);
			_nullFever.SetActive(false);
			
			_itemNum.gameObject.SetActive(false);
		}
		else if(item.type == TreasureKind.event_point)
		{
			_getNum.gameObject.SetActive(true);
			_getNum.text = Text.Get("WarChronicle_PtsObtained") + item.val.ToString() + "[-]";
			
			// Fever falls into three bands: 0 or less hides the indicator, 1 to 3 shows it, and
			// above 3 also shows _greatFever.
			if(item.fever > 0)
			{
                _nullFever.SetActive(true);

                if (item.fever > 3)
                {
                    _greatFever.SetActive(true);
                }
                else
                {
                    _greatFever.SetActive(false);
                }
			}
			else
			{
				_nullFever.SetActive(false);	
			}
			_coinType.gameObject.SetActive(false);
			_getNumTxt.SetActive(false);
			
			_itemNum.gameObject.SetActive(false);
		}
		else
		{
			_coinType.gameObject.SetActive(false);
			
			_getNumTxt.SetActive(false);
			_getNum.gameObject.SetActive(false);
			_nullFever.SetActive(false);
			_getPt.SetActive(false);
			
				if(item.type == TreasureKind.item && item.val > 1)
				{
					_itemNum.gameObject.SetActive(true);
					
					if(item.id == 7 || item.id == 8 || item.id == 9)
					{
						_itemNum.text = "x " + item.val;
					}
					else
					{
						_itemNum.text = "x " + item.val;
					}
				}
				else
				{
					_itemNum.gameObject.SetActive(false);
				}
		}
		
		_fadeBG.SetActive(setBG);
		_setBG = setBG;
		
			if(item.treasure == TreasureType.None || item.treasure == TreasureType.Max)
			{
				item.treasure = TreasureType.Normal;
			}
			
			// The clip index is the treasure value minus one, padded to two digits; a treasure
			// value of 3 gives TreasurBox02.
			int index = (int)item.treasure - 1;
			
			_animName = string.Format("TreasurBox{0:D2}", index);
		
		_playAnim = false;
		_animation.Stop();
		_skipToOpening = false;
	}
	
	public ItemDetail GetTreasureItem()
	{
		return _getItem;
	}
	
	public void SetGlowAnimation()
	{
	}
	
	public void HideDetails()
	{
		_getNum.enabled = false;
		_getNumTxt.SetActive(false);
		_getPt.SetActive(false);
		_coinType.enabled = false;
	}
	
	/// <summary>
	/// Only swaps the clip name and sets IsLooping; nothing plays until StartAnimation. A later
	/// Initialize replaces the name but does not reset IsLooping.
	/// </summary>
	public void StartLoopAnimation()
	{
		IsLooping = true;
		_animName = string.Format("TreasurBox{0:D2}Light", 1);
	}
	
	public void StartAnimation(float delay = 0f)
	{
		StartAnimation(delay, true);
	}
	
	public void StartAnimation(float delay, bool stopOnTap)
	{
		_playAnim = true;
		_counter = delay;
		_stopOnTap = stopOnTap;
	}
	
	/// <summary>
	/// Jumps to the clip's last frame. A pending start is performed at once, then the time is set
	/// to the clip length and Sample applies that pose immediately. A clip name must already have
	/// been set by Initialize or StartLoopAnimation.
	/// </summary>
	public void SkipAnimation()
	{
		if(_playAnim)
		{
			_nullItem.SetActive(true);
			_fadeBG.SetActive(_setBG);
			_animation.Play(_animName);
			_playAnim = false;
		}
		
		AnimationState state = _animation[_animName];
		state.time = state.length;
		_animation.Sample();
	}
	
	/// <summary>
	/// Returns false while a delayed start is pending, even if nothing is playing yet.
	/// </summary>
	public bool IsAnimationEnd()
	{
		if(_playAnim)
			return false;
		
		return !_animation.isPlaying;
	}
	
	/// <summary>
	/// A tap while the clip is between 0.317 and 2.183 seconds jumps it to 2.183. Clearing
	/// _stopOnTap limits this to one jump per StartAnimation; taps outside that window leave the
	/// flag set.
	/// </summary>
	private void TreasureBox_OnFingerTap(int fingerIndex, Vector2 fingerPos)
	{
		if(!_stopOnTap || _animation.isPlaying == false)
			return;
		
		if(_animation[_animName].time > 0.317f && _animation[_animName].time < 2.183f)
		{
			_animation[_animName].time = 2.183f;
			_stopOnTap = false;
		}
	}
	
	/// <summary>
	/// Swaps the sprite for a texture. The widget is disabled while the texture is assigned and
	/// sized, re-enabled, and then given a shader found by name. Shader.Find returns null when that
	/// shader is not in the build.
	/// </summary>
	public void SetFragmentTexture(Texture2D fragmentTexture)
	{
		_itemImage.gameObject.SetActive(true);
		_itemImage.enabled = false;
		_itemImage.mainTexture = fragmentTexture;
		_itemImage.MakePixelPerfect();
		_itemImage.enabled = true;
		_itemImage.shader = Shader.Find("Unlit/Transparent Invert");
		_itemSprite.gameObject.SetActive(false);
	}
}
