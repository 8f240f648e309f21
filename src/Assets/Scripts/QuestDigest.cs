/*
 * Holds quest data: QuestDigest describes one quest with its chapters, rewards, time window and
 * fixed helpers, and QuestCurrent holds the player's progress in a quest. The derived properties
 * turn chapter_step into a position. stepMax adds route treasures to the chapter count,
 * currentChapterIdx maps the step through chapter_list, and the fixed helper lookups use that
 * chapter index. isLastChapter and isTimeExecutable also read global state through DataManager.
 */
using MiniJSON;

public class TreasureList
{
    public int         pre;
    public TreasureType box;
}

public class QDFlagChara
{
    public int cid;
    public int lv;
}

public class QDFlagQuest
{
    public int type;
    public int qid;
}

public class QDFlagTime
{
	public int start;
	public int end;
}

public class QuestDigestFlag
{
    public QDFlagChara[] chara;
    public QDFlagQuest[] quest;
	public QDFlagTime time;
}

public class QDAppendSkill
{
	public int cid;
	public int idx;
}

public class RewardBoxData
{
	public TreasureBoxType type;
	public TreasureType box;
}

public class FixedHelperData
{
	public int cid;
	public int lv;
	public int hp;
	public int atk;
	public bool[] skillflag = null;

	/// <summary>
	/// Builds a character card from the helper's id, level, HP and attack; the other CardInfo
	/// fields keep what the constructor gives them.
	/// </summary>
	public CardInfo makeCardInfo()
	{
		CardInfo info = new CardInfo( cid, CardType.Chara);
		info.lv  = lv;
		info.HP  = hp;
		info.ATK = atk;
		return info;
	}
};

public class QuestDigest
{
    public string        name;
    public QuestType     type;
    public QuestKind     kind;
    public QuestKindPrm  kind_prm;
    public QuestDigestFlag flag;
	public QDAppendSkill append_skill;
    public int           quest_id;
    public int           area_id;
    public int           place_id;
    public int           stamina;
    public int           chapter_cnt;
    public int           chapter_step;  // 0 origin
    public int           step;          // 0 origin
    public int           difficulty;    // 1:normal,2:hard,3:LH
    public int           from;
    public int           to;
    public int[]         chapter_list;
    public string[]      relation;
    public int[]         relation_id; 
    public RewardBoxData reward_data;
    public ItemDetail    reward; //report box 
    public ItemDetail[]  eneset_treasure;
    public TreasureList[] route_treasure; // route element
    public string        icon;
    public bool          is_infinite;           // 無限モード?
	public int 			 wave_cnt;				// 防衛ミッション時、現在のwave数
	public bool		disable_continue = false;		// コンティニュー不可フラグ

	// 固定カード情報
	public FixedHelperData[]	fixed_help = null;


    // copy
    public QuestDigest DeepCopy()
    {
        // The reward, enemy treasures and fixed helpers are copied into new objects, so opening a
        // box in the copy leaves the source's isClosed unchanged. flag, append_skill and
        // reward_data, and the arrays chapter_list, relation and route_treasure, are assigned and
        // so shared with the source.
        QuestDigest     ret;

        ret = new QuestDigest();

        {
            ret.name           = this.name;
            ret.type           = this.type;
            ret.kind           = this.kind;
            ret.kind_prm       = this.kind_prm;
            ret.flag           = this.flag;
			ret.append_skill   = this.append_skill;
            ret.quest_id       = this.quest_id;
            ret.area_id        = this.area_id;
            ret.place_id       = this.place_id;
            ret.stamina        = this.stamina;
            ret.chapter_cnt    = this.chapter_cnt;
            ret.chapter_step   = this.chapter_step;
            ret.step           = this.step;
            ret.difficulty     = this.difficulty;
            ret.from           = this.from;
            ret.to             = this.to;
            ret.chapter_list   = this.chapter_list;
            ret.relation       = this.relation;
            ret.reward_data    = this.reward_data;
            ret.icon           = this.icon;
			ret.is_infinite    = this.is_infinite;
			ret.wave_cnt	   = this.wave_cnt;

            if (this.reward != null)
            {
                ret.reward            = new ItemDetail();
                ret.reward.treasure   = this.reward.treasure;
                ret.reward.type       = this.reward.type;
                ret.reward.id         = this.reward.id;
                ret.reward.val        = this.reward.val;
                ret.reward.isClosed   = this.reward.isClosed;
            }
            if (this.eneset_treasure != null)
            {
                ret.eneset_treasure = new ItemDetail[ this.eneset_treasure.Length];
                for( int t = 0; t < this.eneset_treasure.Length; ++t)
                {
                ret.eneset_treasure[t]            = new ItemDetail();
                ret.eneset_treasure[t].treasure   = this.eneset_treasure[t].treasure;
                ret.eneset_treasure[t].type       = this.eneset_treasure[t].type;
                ret.eneset_treasure[t].id         = this.eneset_treasure[t].id;
                ret.eneset_treasure[t].val        = this.eneset_treasure[t].val;
                ret.eneset_treasure[t].isClosed   = this.eneset_treasure[t].isClosed;
                }
            }
            ret.route_treasure = this.route_treasure;
			
			if (this.fixed_help != null) {
				ret.fixed_help = new FixedHelperData[ this.fixed_help.Length];
				for( int t = 0; t < this.fixed_help.Length; ++t) {
					// Null entries are kept at the same index, since fixed_help is read by chapter
					// index.
					if( this.fixed_help[t] == null ) {
						ret.fixed_help[t] = null;
					}
					else {
						ret.fixed_help[t]         = new FixedHelperData();
						ret.fixed_help[t].cid     = this.fixed_help[t].cid;
						ret.fixed_help[t].lv      = this.fixed_help[t].lv;
						ret.fixed_help[t].hp      = this.fixed_help[t].hp;
						ret.fixed_help[t].atk     = this.fixed_help[t].atk;
						if( this.fixed_help[t].skillflag != null ) {
						ret.fixed_help[t].skillflag = new bool[this.fixed_help[t].skillflag.Length];
						for( int s = 0; s < this.fixed_help[t].skillflag.Length; ++s ) {
							ret.fixed_help[t].skillflag[s] = this.fixed_help[t].skillflag[s];
						}
						}
					}
				}
			}
			ret.disable_continue = disable_continue;
        }

        return ret;
    }

	public int stepMax
    {
        // 3 chapters and 2 route treasures give 5 steps; a null route_treasure adds none.
        get { return this.chapter_cnt + (route_treasure != null ? route_treasure.Length : 0); }
    }

    public int stepCurrent
    {
        // A negative chapter_step, as for a new quest, counts as step 0.
        get { return this.chapter_step < 0 ? 0 : this.chapter_step; }
    }

    public int currentChapterIdx
    {
        get
        {
            // A step at or past the chapter count answers the last chapter. Otherwise chapter_list
            // holds 1-based chapter numbers: with {1,2,3}, a chapter_step of 1 gives index 1 and a
            // chapter_step of -1 gives index 0.
            if (stepCurrent >= chapter_cnt)
            {
                // 宝箱
                return chapter_cnt - 1;
            }
            else
            {
                return chapter_list[stepCurrent] - 1;
            }
        }
    }

	public bool isLastChapter() {
		// last is the largest number in chapter_list, starting from 0. With {1,2,3}, the quest is
		// on its last chapter when its progress in DataManager reads chapter 3; a quest with no
		// progress record answers false.
		int last = 0;
		foreach( int c in this.chapter_list ) {
			if(last < c) {
				last = c;
			}
		}

		QuestCurrent cur = DataManager.quest.findCurrent( this.quest_id);
		if( cur != null) {
			int idx = cur.current_chapter;
			return idx == last;
		}
		return false;
	}

    public bool isComplete
    {
        get
        {
			// When enemy treasures exist, the quest is complete once none is still closed, and an
			// empty array counts as complete; otherwise the step must reach stepMax.
			if (eneset_treasure != null) {
				for (int i = 0; i < eneset_treasure.Length; i++) {
					if (eneset_treasure [i].isClosed) {
						return false;
					}
				}
				return true;
			}
			return stepCurrent == stepMax; 
	    }
    }

    public bool isRouteQuest
    {
        // Either end of the route set above 0 makes the quest a route quest.
        get { return (this.from > 0 || this.to > 0); }
    }

    public bool isNewQuest
    {
        get  {return this.chapter_step < 0;}
    }

    public bool isTimeLimited
    {
        // A start and end of 0 together mean no time limit.
        get { return (this.flag != null && this.flag.time != null && ( this.flag.time.start > 0 || this.flag.time.end > 0 )); }
    }

    public bool isTimeExecutable
    {
        get {
			if( !isTimeLimited ) {
				return true;
			}
			// The window includes start and excludes end: with start 100 and end 200, server times
			// 100 to 199 are allowed.
			if( flag.time.start <= DataManager.getServerTime() && flag.time.end > DataManager.getServerTime() ) {
				return true;
			}
			return false; }
    }

	public bool isExistFixedHelper
	{
		get {
			if( this.fixed_help == null ) {
				return false;
			}

			// currentChapterIdx is -1 when chapter_cnt is 0 and the step is past it, so it is
			// raised to 0. An index beyond fixed_help or a null entry means there is no helper for
			// this chapter.
			int i = currentChapterIdx;
			if( i < 0 ) {
				i = 0;
			}
			if( i < fixed_help.Length && fixed_help[i] != null ) {
				return true;
			}
			return false; }
	}
	
	
	// fixed_helpのcurrentChapterに該当するデータを返す
	public FixedHelperData getFixedHelperData() {
		// Uses the same clamped chapter index as isExistFixedHelper, which has already checked the
		// bounds and the entry.
		if( isExistFixedHelper ) {
			int i = currentChapterIdx;
			if( i < 0 ) {
				i = 0;
			}
			return fixed_help[i];
		}
		return null;
	}

};

public class QuestCurrent
{
    public int       id;
    public QuestType type;
    public int       stepNow;
    public int       treasure;
    public bool      isNew;
	public int[]     treasure_idx;
	public int       start;
	public int       end;
	public int		 continue_count;
	public int		 wave;

	public int current_chapter {
		// A negative stepNow is read as chapter 0.
		get { return (stepNow < 0) ? 0: stepNow; }
	}
};
