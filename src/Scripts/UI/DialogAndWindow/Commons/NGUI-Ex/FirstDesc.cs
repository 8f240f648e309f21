/*
 * Holds the fixed table of one-time explanation dialogs and shows one on request. Each entry pairs
 * a title and message, built from Text.Get lookups and sometimes a red color tag, with the
 * USER_FLAGS value that marks it as read. ShowFirstDesc picks an entry by casting an eFirstDescID
 * to an array index, adds the common panel prefab, asks DataManager.accessor to record the entry's
 * flag, and fills the dialog with the entry's text. ReloadDesc rebuilds the stored strings in
 * place, so later dialogs show text fetched again from Text.Get.
 */
using UnityEngine;

public class FirstDesc
{
    /// <summary>
    /// ShowFirstDesc reads this table by position with (int)eFirstDescID, so the order of entries
    /// must stay aligned with that enum; ReloadDesc matches by flag instead. The strings are
    /// computed once, when the class is first initialized, and keep whatever Text.Get returned then
    /// until ReloadDesc runs.
    /// </summary>
    static public sFirstDescItem[] _itemList =
    {
        new sFirstDescItem	// 0
	    {
		    // The color tag is inserted between segments rather than wrapping the whole message,
		    // so its position in each concatenation decides which part of the text follows it.
		    title = Text.Get("FirstDesc_504"),		
            message = Text.Get("FirstDesc_505") + Text.Get("FirstDesc_506") + NGUIFontColorTag.red + Text.Get("FirstDesc_507") + Text.Get("FirstDesc_508"),
		    flag = USER_FLAGS.READ_MEET_QUEST
		},

	    new sFirstDescItem	// 1  　キャラクエストについて
	    {
		    title = Text.Get("FirstDesc_509"),
		    message = Text.Get("FirstDesc_510") + NGUIFontColorTag.red + Text.Get("FirstDesc_511")  + Text.Get("FirstDesc_512") + Text.Get("FirstDesc_513"),
		    flag = USER_FLAGS.READ_CHARA_QUEST
	    },
		
	    new sFirstDescItem	// 2　レベルアップクエストについて
	    {
		    title = Text.Get("FirstDesc_514"),
            message = Text.Get("FirstDesc_515") + Text.Get("FirstDesc_516") + NGUIFontColorTag.red + Text.Get("FirstDesc_517"), 
		    flag = USER_FLAGS.READ_LVUP_QUEST
	    },

	    new sFirstDescItem	// 3　クエストチェーンについて
	    {
		    title = Text.Get("FirstDesc_518"),
		    message = Text.Get("FirstDesc_519") + Text.Get("FirstDesc_520") + NGUIFontColorTag.red + Text.Get("FirstDesc_521") + Text.Get("FirstDesc_522") + Text.Get("FirstDesc_523") + Text.Get("FirstDesc_524"),	
		    flag = USER_FLAGS.READ_CHAIN_QUEST
	    },
		
	    new sFirstDescItem	// 4   レイドシステムについて
	    {
		    title = Text.Get("FirstDesc_525"),
		    message = Text.Get("FirstDesc_526") + Text.Get("FirstDesc_527") + Text.Get("FirstDesc_528") + NGUIFontColorTag.red + Text.Get("FirstDesc_529"),
		    flag = USER_FLAGS.READ_RAID_SYSTEM
	    },

	    new sFirstDescItem	// 5　限界突破について
	    {
		    title = Text.Get("FirstDesc_530"),
            message = Text.Get("FirstDesc_531") + Text.Get("FirstDesc_532") + NGUIFontColorTag.red + Text.Get("FirstDesc_533") + Text.Get("FirstDesc_534") + Text.Get("FirstDesc_535") + Text.Get("FirstDesc_536"), 
		    flag = USER_FLAGS.READ_LIMIT_BREAK
	    },

	    new sFirstDescItem	// 6　武器進化について
	    {
		    title = Text.Get("FirstDesc_537"),
		    message = Text.Get("FirstDesc_538") + Text.Get("FirstDesc_539") + NGUIFontColorTag.red + Text.Get("FirstDesc_540") + Text.Get("FirstDesc_541") + Text.Get("FirstDesc_542"),
		    flag = USER_FLAGS.READ_WEAPON_EVOLVE
	    },

	    new sFirstDescItem	// 7　武器強化について　※1
	    {
		    title = Text.Get("FirstDesc_543"),
		    message = Text.Get("FirstDesc_544") + Text.Get("FirstDesc_545") + Text.Get("FirstDesc_546") +
                    Text.Get("FirstDesc_547") + Text.Get("FirstDesc_548"),
		    flag = USER_FLAGS.READ_WEAPON_REINFORCE
	    },

	    new sFirstDescItem	// 8　チェインコンボについて
	    {
            title = "■■",
		    message = string.Empty,
		    flag = USER_FLAGS.READ_CHAIN_COMBO
	    },

	    new sFirstDescItem	// 9　ショップ・ガイド表示
	    {
		    title = Text.Get("FirstDesc_549"),
		    message = Text.Get("FirstDesc_550") + Text.Get("FirstDesc_551") + Text.Get("FirstDesc_552"),
		    flag = USER_FLAGS.READ_SHOP_GUIDE
	    },

	    new sFirstDescItem	// 10　シナリオ・ガイド表示
	    {
            title = Text.Get("FirstDesc_553"), 
            message = NGUIFontColorTag.red + Text.Get("FirstDesc_554") + Text.Get("FirstDesc_555") + Text.Get("FirstDesc_556") +
                Text.Get("FirstDesc_557"),
		    flag = USER_FLAGS.READ_SCENARIO_GUIDE
	    },

	    new sFirstDescItem	// 11　ユーザーレベルアップ ※2
	    {
		    title = Text.Get("FirstDesc_558"),
		    message = Text.Get("FirstDesc_559") + Text.Get("FirstDesc_560") + NGUIFontColorTag.red + Text.Get("FirstDesc_561") +
                Text.Get("FirstDesc_562") + Text.Get("FirstDesc_563"),
		    flag = USER_FLAGS.READ_USER_LVUP
	    },

	    new sFirstDescItem	// 12　なかマップ解放説明 ※3
	    {
            title = Text.Get("FirstDesc_564"), 
            message = NGUIFontColorTag.red + Text.Get("FirstDesc_565") + Text.Get("FirstDesc_566") + Text.Get("FirstDesc_567"),
		    flag = USER_FLAGS.READ_NAKAMAP
	    },

	    new sFirstDescItem	// 13　幸運の指輪　※4
	    {
            title = Text.Get("FirstDesc_568"), 
            message = Text.Get("FirstDesc_569") + Text.Get("FirstDesc_570") + NGUIFontColorTag.red + Text.Get("FirstDesc_571") +
                                Text.Get("FirstDesc_572"),
		    flag = USER_FLAGS.READ_FORTUNE_RING
	    },

	    new sFirstDescItem	// 14　モーション・ボイスDL画面について　※5
	    {
            title = Text.Get("FirstDesc_573"), 
            message = Text.Get("FirstDesc_574") + Text.Get("FirstDesc_575"),
		    flag = USER_FLAGS.READ_DATA_DOWNLOAD
	    },
        
        // 2013/8/13　強化100～119　　※6
        new sFirstDescItem	// 15
	    {
            title = Text.Get("FirstDesc_576"), 
		    message = Text.Get("FirstDesc_577") +
                    Text.Get("FirstDesc_578") + Text.Get("FirstDesc_579") + Text.Get("FirstDesc_580"),
		    flag = USER_FLAGS.READ_WEAPON_REIN_OVER_100
	    },

        // 2013/9/18 スーパーガッツ説明追加
	    new sFirstDescItem	// 16
	    {
            title = Text.Get("FirstDesc_581"), 
		    message = Text.Get("FirstDesc_582") +
                    Text.Get("FirstDesc_583") + Text.Get("FirstDesc_584"),
		    flag = USER_FLAGS.READ_SUPER_GUTS
	    },

	    new sFirstDescItem	// 17
	    {
            title = Text.Get("FirstDesc_585"), 
		    message = Text.Get("FirstDesc_586") + Text.Get("FirstDesc_587") + NGUIFontColorTag.red + Text.Get("FirstDesc_588"),
		    flag = USER_FLAGS.READ_MEET_EVENT
	    },

		
        new sFirstDescItem	// 18  蘇生アイテムについて
	    {
		    title = Text.Get("FirstDesc_589"),
            message = NGUIFontColorTag.red + Text.Get("FirstDesc_590") + Text.Get("FirstDesc_591") + Text.Get("FirstDesc_592") + Text.Get("FirstDesc_593"),
		    flag = USER_FLAGS.READ_REVIVAL_ITEM
	    },

	new sFirstDescItem	// 19 名誉のメダルの説明
	{
            title = Text.Get("FirstDesc_594"), 
            message = Text.Get("FirstDesc_595"),
	    flag = USER_FLAGS.READ_HONOR_TOKEN
	}



    };

	/// <summary>
	/// Rebuilds each entry's title and message from the same Text.Get keys as the initializer,
	/// without touching flags or order. Entries are found by their USER_FLAGS value, not their
	/// index, so they can sit anywhere in the array. An entry whose flag has no case, such as the
	/// READ_CHAIN_COMBO one, keeps its current title and message. If two entries shared a flag,
	/// both would receive the same text.
	/// </summary>
	static public void ReloadDesc()
	{
		// Writes go through _itemList[i], so the next ShowFirstDesc call reads the updated strings
		// from the array.
		for( int i = 0; i < _itemList.Length; ++i ){
			switch(_itemList[i].flag){
				case USER_FLAGS.READ_MEET_QUEST: {
						_itemList[i].title = Text.Get("FirstDesc_504");
						// Each case has to repeat the initializer's concatenation exactly,
						// including where NGUIFontColorTag.red is inserted, or text after a reload
						// would differ from the text first shown.
						_itemList[i].message = Text.Get("FirstDesc_505") + Text.Get("FirstDesc_506") + NGUIFontColorTag.red + Text.Get("FirstDesc_507") + Text.Get("FirstDesc_508");
					}
					break;
				case USER_FLAGS.READ_CHARA_QUEST: {
						_itemList[i].title = Text.Get("FirstDesc_509");
						_itemList[i].message = Text.Get("FirstDesc_510") + NGUIFontColorTag.red + Text.Get("FirstDesc_511")  + Text.Get("FirstDesc_512") + Text.Get("FirstDesc_513");
					}
					break;
				case USER_FLAGS.READ_LVUP_QUEST: {
						_itemList[i].title = Text.Get("FirstDesc_514");
						_itemList[i].message = Text.Get("FirstDesc_515") + Text.Get("FirstDesc_516") + NGUIFontColorTag.red + Text.Get("FirstDesc_517"); 
					}
					break;
				case USER_FLAGS.READ_CHAIN_QUEST: {
						_itemList[i].title = Text.Get("FirstDesc_518");
						_itemList[i].message = Text.Get("FirstDesc_519") + Text.Get("FirstDesc_520") + NGUIFontColorTag.red + Text.Get("FirstDesc_521") + Text.Get("FirstDesc_522") + Text.Get("FirstDesc_523") + Text.Get("FirstDesc_524");	
					}
					break;
				case USER_FLAGS.READ_RAID_SYSTEM: {
					    _itemList[i].title = Text.Get("FirstDesc_525");
		                _itemList[i].message = Text.Get("FirstDesc_526") + Text.Get("FirstDesc_527") + Text.Get("FirstDesc_528") + NGUIFontColorTag.red + Text.Get("FirstDesc_529");
					}
					break;
				case USER_FLAGS.READ_LIMIT_BREAK: {
					    _itemList[i].title = Text.Get("FirstDesc_530");
                        _itemList[i].message = Text.Get("FirstDesc_531") + Text.Get("FirstDesc_532") + NGUIFontColorTag.red + Text.Get("FirstDesc_533") + Text.Get("FirstDesc_534") + Text.Get("FirstDesc_535") + Text.Get("FirstDesc_536"); 
					}
					break;
				case USER_FLAGS.READ_WEAPON_EVOLVE: {
					    _itemList[i].title = Text.Get("FirstDesc_537");
		                _itemList[i].message = Text.Get("FirstDesc_538") + Text.Get("FirstDesc_539") + NGUIFontColorTag.red + Text.Get("FirstDesc_540") + Text.Get("FirstDesc_541") + Text.Get("FirstDesc_542");
					}
					break;
				case USER_FLAGS.READ_WEAPON_REINFORCE: {
						_itemList[i].title = Text.Get("FirstDesc_543");
		                _itemList[i].message = Text.Get("FirstDesc_544") + Text.Get("FirstDesc_545") + Text.Get("FirstDesc_546") +
                                Text.Get("FirstDesc_547") + Text.Get("FirstDesc_548");
					}
					break;
				case USER_FLAGS.READ_SHOP_GUIDE: {
						_itemList[i].title = Text.Get("FirstDesc_549");
		                _itemList[i].message = Text.Get("FirstDesc_550") + Text.Get("FirstDesc_551") + Text.Get("FirstDesc_552");
					}
					break;
				case USER_FLAGS.READ_SCENARIO_GUIDE: {
						_itemList[i].title = Text.Get("FirstDesc_553");
                        _itemList[i].message = NGUIFontColorTag.red + Text.Get("FirstDesc_554") + Text.Get("FirstDesc_555") + Text.Get("FirstDesc_556") +
                            Text.Get("FirstDesc_557");
					}
					break;
				case USER_FLAGS.READ_USER_LVUP: {
						_itemList[i].title = Text.Get("FirstDesc_558");
                        _itemList[i].message = Text.Get("FirstDesc_559") + Text.Get("FirstDesc_560") + NGUIFontColorTag.red + Text.Get("FirstDesc_561") +
                            Text.Get("FirstDesc_562") + Text.Get("FirstDesc_563");
					}
					break;
				case USER_FLAGS.READ_NAKAMAP: {
						_itemList[i].title = Text.Get("FirstDesc_564");
                        _itemList[i].message = NGUIFontColorTag.red + Text.Get("FirstDesc_565") + Text.Get("FirstDesc_566") + Text.Get("FirstDesc_567");
					}
					break;
				case USER_FLAGS.READ_FORTUNE_RING: {
						_itemList[i].title = Text.Get("FirstDesc_568");
                        _itemList[i].message = Text.Get("FirstDesc_569") + Text.Get("FirstDesc_570") + NGUIFontColorTag.red + Text.Get("FirstDesc_571") +
                                Text.Get("FirstDesc_572");
					}
					break;
				case USER_FLAGS.READ_DATA_DOWNLOAD: {
						_itemList[i].title = Text.Get("FirstDesc_573");
                        _itemList[i].message = Text.Get("FirstDesc_574") + Text.Get("FirstDesc_575");
					}
					break;
				case USER_FLAGS.READ_WEAPON_REIN_OVER_100: {
						_itemList[i].title = Text.Get("FirstDesc_576");
                        _itemList[i].message = Text.Get("FirstDesc_577") +
                                Text.Get("FirstDesc_578") + Text.Get("FirstDesc_579") + Text.Get("FirstDesc_580");
					}
					break;
				case USER_FLAGS.READ_SUPER_GUTS: {
						_itemList[i].title = Text.Get("FirstDesc_581");
                        _itemList[i].message = Text.Get("FirstDesc_582") +
                                Text.Get("FirstDesc_583") + Text.Get("FirstDesc_584");
					}
					break;
				case USER_FLAGS.READ_MEET_EVENT: {
						_itemList[i].title = Text.Get("FirstDesc_585");
                        _itemList[i].message = Text.Get("FirstDesc_586") + Text.Get("FirstDesc_587") + NGUIFontColorTag.red + Text.Get("FirstDesc_588");
					}
					break;
				case USER_FLAGS.READ_REVIVAL_ITEM: {
						_itemList[i].title = Text.Get("FirstDesc_589");
                        _itemList[i].message = NGUIFontColorTag.red + Text.Get("FirstDesc_590") + Text.Get("FirstDesc_591") + Text.Get("FirstDesc_592") + Text.Get("FirstDesc_593");
					}
					break;
				// Last case. A new entry added to _itemList also needs a case here, or a reload
				// will not refresh it.
				case USER_FLAGS.READ_HONOR_TOKEN: {
                        _itemList[i].title = Text.Get("FirstDesc_594");
                        _itemList[i].message = Text.Get("FirstDesc_595");
					}
					break;					
			}
		}
	}
	
    static System.Action<DP_RESULT> acu;
    /// <summary>
    /// Shows the explanation for id under parent and records its flag as soon as it opens, before
    /// the user closes it. id must be a valid index into _itemList (0 to 19 with the current
    /// table). The first lookup comes only after the panel prefab has been added, so an
    /// out-of-range id throws with the panel already in the scene. resultCallBack runs only from
    /// the dialog's button handler, after the dialog has been dismissed.
    /// </summary>
    static public void ShowFirstDesc(System.Action resultCallBack, eFirstDescID id, GameObject parent, bool resetPosition = false)
    {
		// NGUITools.AddChild instantiates the loaded prefab as a child of parent, so the panel
		// takes parent's transform and layer.
		GameObject prefab_parent = NGUITools.AddChild(
			parent , 
			Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject
		);
		prefab_parent.name = "Panel_Common";
		
		// The progress icon stays visible until updateUserFlag invokes its callback. That callback
		// ignores res, so the icon is hidden the same way whatever the result. The dialog below is
		// set up without waiting for it.
		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.updateUserFlag( ( res ) =>
		{
			SequenceManager.ShowProgressIcon(false);
		}, _itemList[(int)id].flag); 
		
		// resetPosition first moves the panel to the world origin. The z adjustment that follows
		// is then applied to the local position the panel has after that move.
		if(resetPosition)
		{
			prefab_parent.transform.position = Vector3.zero;
		}
		
		// The local z is forced to -5 whether or not the position was reset, and x and y are kept;
		// a panel at local (10, 20, 0) ends at (10, 20, -5).
		Vector3 local_pos = prefab_parent.transform.localPosition;
		local_pos.z = -5f;
		prefab_parent.transform.localPosition = local_pos;
		
		PanelCommonDialog dialog = prefab_parent.GetComponent<PanelCommonDialog>();	
		
		// The handler ignores retflag, so any button closes the dialog the same way: sound, then
		// Dismiss(true), then resultCallBack, in that order. The null check runs when the handler
		// fires, which is later than this setup.
		dialog.SetCommonDialog(
			(retflag) => {
				DebugUtils.Assert (dialog != null, "Lambda execution , Object is NULL");
				if (dialog == null) return;
				SoundManager.GetSePlayer ().PlaySE ("SE_TOUCH");
				dialog.Dismiss(true);
				resultCallBack();
			}, PanelCommonDialog.TitleType.TextOnly, _itemList[(int)id].title, _itemList[(int)id].message, true
		);
		// The button label is set only after the dialog has been configured, and, like the entry
		// text, it comes from Text.Get.
		dialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
    }
}
