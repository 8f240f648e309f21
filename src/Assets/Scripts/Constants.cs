
/// <summary>
/// Gathers the battle tuning numbers, script paths, lookup tables and small helpers that other code
/// reads as a single static class. The flag helpers treat an int or long as a bit set, with bit i
/// standing for enum value i: the Add methods OR a bit in and the Get methods test one. The
/// matching string methods walk those bits from the lowest upward and join the names of the set
/// bits. _BehaviorModeArray pairs a character type, move type and battle type with an ordered list
/// of behavior modes. The two BGM fields give a default track set and a list of per-battle sets.
/// </summary>
public class Constants
{
	public const int		ATTACK_FLAG_DEFAULT_MAX		= 22;
	/// <summary>
	/// Upper bound used by getAttackFlagString: bits at index 29 or above are shifted past but
	/// never named, so raising the number of named attack flags means raising this too.
	/// </summary>
	public const int		ATTACK_FLAG_MAX				= 29;
	/// <summary>
	/// Minimum number of bits getEffectFlagString walks, even when the value is zero.
	/// </summary>
	public const int		EFFECT_FLAG_MAX				= 5;

	public const int		MAX_CHARACTER_NUM			= 8;
	public const int		MAX_CHARACTER_COST			= 8;
	public const int		MAX_FIELD_CHARA_NUM			= 4;
	public const int		MAX_SUB_CHARA_NUM			= 2;

	public const int		MAX_MANA_FOR_SKILL			= 7;

	/// <summary>
	/// Matches the five entries in SKILLCHAIN_TABLE and SKILLCHAIN_TABLE_SUBRATE; changing this
	/// count alone leaves those tables at five.
	/// </summary>
	public const int		MAX_SKILL_CHAIN				= 5;
	public const float		SKILL_CHAIN_TIME			= 15f;

	public const float		COLLISION_SCALEPOINT		= 0.8f;
	public const float		COLLISION_SCALELIMIT		= 0.5f;
	public const float		COLLISION_MAX				= 1.3f;

	/// <summary>
	/// Holds the same values as MAX_FIELD_CHARA_NUM and MAX_SUB_CHARA_NUM, but these are separate
	/// constants, so editing one pair does not change the other.
	/// </summary>
	public const int		MAIN_PARTY_CNT				= 4;
	public const int		SUB_PARTY_CNT				= 2;


	/// <summary>
	/// Multipliers relative to 1f: the fast setting is 1.85 times normal and the faster one 2.7
	/// times normal.
	/// </summary>
	public const float		BATTLE_SPEED_NORMAL			= 1f;
	public const float		BATTLE_SPEED_FAST			= 1.85f;
	public const float		BATTLE_SPEED_FASTER			= 2.7f;

	public const float		FIND_NEAR_THRES				= 1.4f;
	public const float		FIND_LINE					= 100f;

	public const float		CRITICAL_RATE				= 1.5f;
	public const float		WARRIOR_RADIUS				= 1.8f;
	public const float		AUTO_WARRIOR_RADIUS			= 27f;
	
	public const float		HEALER_RATE					= 0.4f;
	public const float		HEALER_RATE2				= 0.3f;
	public const float		HEALER_RADIUS				= 3.5f;
	public const float		HEALER_TIME					= 4f;

	public const float		LONGER_RATE					= 0.5f;
	public const float		BERSERK_TIME				= 30f;
	public const float		GUARD_RATE					= 0.4f;

	public const float		NEAR_ATTACK_RATE			= 0.6f;
	public const float		NEAR_BODY_RATE				= 0.5f;

	public const float		FREEZE_STOP_TIME			= 10f;
	public const float		FREEZE_DMG_RATE				= 1.3f;

	/// <summary>
	/// Poison and crackup hold identical rate, count and time values but are separate constants, so
	/// tuning one does not affect the other.
	/// </summary>
	public const float		POISON_DMG_RATE				= 0.05f;
	public const int		POISON_DMG_NUM				= 15;
	public const float		POISON_DMG_TIME				= 4.2f;

	public const float		CRACKUP_DMG_RATE			= 0.05f;
	public const int		CRACKUP_DMG_NUM				= 15;
	public const float		CRACKUP_DMG_TIME			= 4.2f;

	public const float		SLOW_ATK_RATE				= 0.5f;
	public const float		SLOW_ATK_TIME				= 60f;

	public const float		BONE_TIME					= 30f;
	public const float		BONE_ATK_RATE				= 0.5f;
	public const float		BONE_DMG_RATE				= 1.5f;

	public const float		BLIND_TIME					= 60f;
	public const float		BLIND_MISS_RATE				= 0.6f;

	public const float		SKILL_ATK_MAX				= 2f;
	public const float		SKILL_WLK_MAX				= 2f;
	public const float		SKILL_DEF_MIN				= 0.5f;

	public const float		LIFE_WARNING				= 0.2f;
	
	public const float		DOWN_TIME					= 4f;

	public const float		WEAK_RATE					= 2f;
	public const float		RETURN_TIME					= 1f;

	public const float		WALL_COL_RADIUS				= 0.3f;
	public const float		MOTION_FADE_TIME			= 0.5f;

	public const float		SILENT_TIME					= 30f;

	/// <summary>
	/// Both hold 20f; they are independent constants.
	/// </summary>
	public const float		MINIMUM_TIME				= 20f;
	public const float		MAXIMUM_TIME				= 20f;

	public const float		HDSCALE						= 2.134f;

	public const float		RECENT_ATTACK				= 0.25f;

// DRAMA
	public const string		LOTTERY_EVENT_TXT			= "Data/Drama/LotteryEvent";
	/// <summary>
	/// Each drama path is paired with the same path carrying an _FR suffix.
	/// </summary>
	public const string		LOTTERY_EVENT_TXT_FR		= "Data/Drama/LotteryEvent_FR";

	public const string		MAIN_AV01					= "Data/Drama/main0-Av01";
	public const string		MAIN_AV01_FR				= "Data/Drama/main0-Av01_FR";

	public const string		MAIN_BV02					= "Data/Drama/main0-Bv02";
	public const string		MAIN_BV02_FR				= "Data/Drama/main0-Bv02_FR";

	public const string		MAIN_CV01					= "Data/Drama/main0-Cv01";
	public const string		MAIN_CV01_FR				= "Data/Drama/main0-Cv01_FR";

	public const string		MAIN_DV01					= "Data/Drama/main0-Dv01";
	public const string		MAIN_DV01_FR				= "Data/Drama/main0-Dv01_FR";

	public const string		TUTORIAL_BATTLE01			= "Data/Drama/Tutorial-Battle01";
	public const string		TUTORIAL_BATTLE01_FR		= "Data/Drama/Tutorial-Battle01_FR";

	public const string		TUTORIAL_BATTLE02			= "Data/Drama/Tutorial-Battle02";
	public const string		TUTORIAL_BATTLE02_FR		= "Data/Drama/Tutorial-Battle02_FR";

	public const string		TUTORIAL_BATTLE03			= "Data/Drama/Tutorial-Battle03";
	public const string		TUTORIAL_BATTLE03_FR		= "Data/Drama/Tutorial-Battle03_FR";
// BULLET
	public const float		BULLET_DAMAGES_RATE			= 2.0f;

	/// <summary>
	/// Thirteen three-letter strings in a static array that is neither const nor readonly, so other
	/// code can replace the array or change its elements at runtime.
	/// </summary>
	public static string[]	VIP_KEYS					=
					{
						"DLA",
						"APR",
						"DSR",
						"CTR",
						"CQA",
						"GRC",
						"RGH",
						"IHA",
						"CDB",
						"AOC",
						"FRG",
						"TRR",
						"GSU"
					};

	/// <summary>
	/// Derived values: 60 seconds times 60 gives 3600 per hour, and 3600 times 24 gives 86400 per
	/// day.
	/// </summary>
	public const int		SECONDS_IN_MINUTE			= 60;
	public const int		SECONDS_IN_HOUR				= 3600;
	public const int		SECONDS_IN_DAY				= 86400;

	public const int		ABILITY_TYPE_FLAG_MAX		= 71;
	/// <summary>
	/// 0x1f keeps the low five bits (value 31); under the bit-i-is-JOB_TYPE-i layout used by
	/// getJobTypeFlagString, that covers job values 0 to 4.
	/// </summary>
	public const int		JOB_TYPE_MASK				= 0x1f;
	/// <summary>
	/// Aliases by weapon style: sword is WARRIOR, gun is ARCHERY and technic is WIZARD, while
	/// shield and healer keep their own names.
	/// </summary>
	public const JOB_TYPE	JOB_TYPE_SWORD = JOB_TYPE.WARRIOR, JOB_TYPE_SHIELD = JOB_TYPE.SHIELD, JOB_TYPE_GUN = JOB_TYPE.ARCHERY, JOB_TYPE_TECHNIC = JOB_TYPE.WIZARD, JOB_TYPE_HEALER = JOB_TYPE.HEALER;


	// キャラカードの職業プレートのテーブル
	public static string[]	JOB_PLATE_TABLE			=	{
															"main_gui_HelperJobPlate_Red",
															"main_gui_HelperJobPlate_Yellow",
															"main_gui_HelperJobPlate_Purple",
															"main_gui_HelperJobPlate_Green",
															"main_gui_HelperJobPlate_Blue",
															"main_gui_HelperJobPlate_Blue",
														};

	// キャラカードの職業アイコンのテーブル
	public static string[]	JOB_ICON_TABLE			=	{
															"main_gui_JobIcon00","main_gui_JobIcon01",
															"main_gui_JobIcon02","main_gui_JobIcon03",
															"main_gui_JobIcon04","main_gui_JobIcon04",
														};

	// 到達判定をより厳しく
	public static float	POSITION_DIFF_THRES			= 0.02f;
	/// <summary>
	/// A static field, not const, so its value can be changed at runtime.
	/// </summary>
	public static float	POSITION_DIFF_RETURN		= 0.5f;
                
	/// <summary>
	/// Multipliers that rise with chain position: indexes 0 to 3 step by 0.1 from 1f, then index 4
	/// jumps by 0.2 to 1.5f.
	/// </summary>
	public static float[] SKILLCHAIN_TABLE =
	{
		1f,
		1.1f,
		1.2f,
		1.3f,
		1.5f
	};

	/// <summary>
	/// Returns true only for the 25 SKILL_TYPE members listed below; any other value, including one
	/// not defined in the enum, falls through the switch and returns false.
	/// </summary>
	public static bool isSkillAttackForEnemy(SKILL_TYPE skill_type) {
		bool ret = false;
		switch( skill_type ) {
			case SKILL_TYPE.ATTACK_NORMAL:
			case SKILL_TYPE.ATTACK_REPEAT:
			case SKILL_TYPE.ATTACK_DASH:
			case SKILL_TYPE.ATTACK_AREA:
			case SKILL_TYPE.ATTACK_ALL:
			case SKILL_TYPE.SHOOT_NORMAL:
			case SKILL_TYPE.SHOOT_BACK:
			case SKILL_TYPE.SHOOT_RANDOM:
			case SKILL_TYPE.DAMAGED_ATTACK:
			case SKILL_TYPE.DAMAGED_SHOOT:
			case SKILL_TYPE.ATTACK_FRONT:
			case SKILL_TYPE.ATTACK_HIGHJUMP:
			case SKILL_TYPE.FALL_AREA:
			case SKILL_TYPE.SHOOT_FRONT:
			case SKILL_TYPE.SNIPE_AREA:
			case SKILL_TYPE.SHOOT_CURSE:
			case SKILL_TYPE.ATTACK_CURSE:
			case SKILL_TYPE.SHOOT_SET:
			case SKILL_TYPE.MAGIC_CIRCLE:
			case SKILL_TYPE.ATTACK_BREATH:
			case SKILL_TYPE.ARMOR_BREAK:
			case SKILL_TYPE.KNUCKLE_RUSH:
			case SKILL_TYPE.SHOOT_REPEAT:
			case SKILL_TYPE.SHOOT_SPREAD:
			case SKILL_TYPE.ATTACK_THROW:
				ret = true;
				break;
		}
		return (ret);
	}

	/// <summary>
	/// True only for the four LOCKED_ skill types; every other value returns false.
	/// </summary>
	public static bool isSkillLockType(SKILL_TYPE skill_type) {
		bool ret = false;
		switch( skill_type ) {
			case SKILL_TYPE.LOCKED_SUPPORT:
			case SKILL_TYPE.LOCKED_CURSE:
			case SKILL_TYPE.LOCKED_HEAL:
			case SKILL_TYPE.LOCKED_MAGNET:
				ret = true;
				break;
		}
		return (ret);
	}

	/// <summary>
	/// Index 2 reads LIFE_WARNING, so the entries run 0, 0.1, 0.2, 0.3, 0.5, and changing
	/// LIFE_WARNING changes this entry too.
	/// </summary>
	public static float[] SKILLCHAIN_TABLE_SUBRATE =
	{
		0f,
		0.1f,
		Constants.LIFE_WARNING,
		0.3f,
		0.5f
	};

	/// <summary>
	/// Walks attack_flag from bit 0 upward, shifting it right once per step, and runs at least 64
	/// steps even when the value reaches zero sooner. Each set bit below ATTACK_FLAG_MAX adds its
	/// ATTACK_FLAG name and a space. For example, 5 (binary 101) yields the names for flags 0 and
	/// 2, each followed by a space. A zero input yields an empty string, and any non-empty result
	/// ends with a trailing space.
	/// </summary>
	public static string getAttackFlagString(long attack_flag)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		for(int i=0;attack_flag!=0 || i<64;attack_flag >>=1, i++)
		{
			// The index check is what drops bits 29 to 63; without it every set bit would be cast
			// to ATTACK_FLAG.
			if((attack_flag & 1)!=0 && i<Constants.ATTACK_FLAG_MAX)
			{
				sb.Append(((ATTACK_FLAG)i).ToString());
				sb.Append(" ");
			}
		}
		return sb.ToString();
	}
	/// <summary>
	/// Bit i is cast to JOB_TYPE i, and at least six bits are checked. A set bit with no matching
	/// enum member prints as its number, because Enum.ToString returns the numeric text for
	/// undefined values. For example, 3 gives the names for job values 0 and 1.
	/// </summary>
	public static string getJobTypeFlagString(int job_flag)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		for(int i=0;job_flag!=0 || i<6;job_flag >>=1, i++)
		{
			if((job_flag & 1)!=0)
			{
				sb.Append(((JOB_TYPE)i).ToString());
				sb.Append(" ");
			}
		}
		return sb.ToString();
	}
	/// <summary>
	/// Uses the same walk as the other flag printers, with a minimum of 32 steps to match the width
	/// of an int.
	/// </summary>
	public static string getWeakFlagString(int weak_flag)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		for(int i=0;weak_flag!=0 || i<32;weak_flag >>=1, i++)
		{
			if((weak_flag & 1)!=0)
			{
				sb.Append(((WEAK_FLAG)i).ToString());
				sb.Append(" ");
			}
		}
		return sb.ToString();
	}
	/// <summary>
	/// The loop runs at least six steps but keeps going while set bits remain, so higher action
	/// bits are still named.
	/// </summary>
	public static string getActionFlagString(long action_flag)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		for(int i=0;action_flag!=0 || i<6;action_flag >>=1, i++)
		{
			if((action_flag & 1)!=0)
			{
				sb.Append(((ACTION_FLAG)i).ToString());
				sb.Append(" ");
			}
		}
		return sb.ToString();
	}
	/// <summary>
	/// Uses EFFECT_FLAG_MAX as the minimum number of steps; set bits above it are still printed
	/// because the loop also continues while the value is nonzero.
	/// </summary>
	public static string getEffectFlagString(int effect_flag)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		for(int i=0;effect_flag!=0 || i<EFFECT_FLAG_MAX;effect_flag >>=1, i++)
		{
			if((effect_flag & 1) != 0)
			{
				sb.Append(((EFFECT_FLAG)i).ToString());
				sb.Append(" ");
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Shifts 1L, a long, so any flag position from 0 to 63 reaches the right bit. For example, val
	/// 0 with flag 3 returns 8.
	/// </summary>
	public static long AddAttackFlag( long val, ATTACK_FLAG flag ) {
		return val | (1L << (int)flag);
	}
	/// <summary>
	/// True when the bit at the flag's index is set. For example, val 8 with flag 3 returns true,
	/// and with flag 2 returns false.
	/// </summary>
	public static bool GetAttackFlag( long val, ATTACK_FLAG flag ) {
		return ((val & (1<<(int)flag)) != 0);
	}
	
	/// <summary>
	/// Tests one bit of an int weakness mask; WEAK_FLAG i maps to bit i.
	/// </summary>
	public static bool GetWeakFlag( int val, WEAK_FLAG flag ) {
		return ((val & (1<<(int)flag)) != 0);
	}

	/// <summary>
	/// Tests one bit of an int effect mask, using the same bit layout that getEffectFlagString
	/// prints.
	/// </summary>
	public static bool GetEffectFlag( int val, EFFECT_FLAG flag ) {
		return ((val & (1<<(int)flag)) != 0);
	}

	/// <summary>
	/// AddActionFlag and GetActionFlag both shift 1L, so a bit set by one is read back by the other
	/// for positions 0 to 63.
	/// </summary>
	public static long AddActionFlag( long val, ACTION_FLAG flag ) {
		return val | (1L << (int)flag);
	}
	public static bool GetActionFlag( long val, ACTION_FLAG flag ) {
		return ((val & (1L<<(int)flag)) != 0);
	}

	/// <summary>
	/// Maps each job to its mana color. SHIELD maps to BLUE explicitly, and any job not listed also
	/// falls back to the BLUE starting value.
	/// </summary>
	public static ELEMENT_TYPE GetJobMana( JOB_TYPE jobType ) {
		ELEMENT_TYPE mana = ELEMENT_TYPE.BLUE;
		switch( jobType ) {
			case JOB_TYPE.WARRIOR:	mana = ELEMENT_TYPE.RED;	break;
			case JOB_TYPE.ARCHERY:	mana = ELEMENT_TYPE.YELLOW;	break;
			case JOB_TYPE.WIZARD:	mana = ELEMENT_TYPE.PURPLE;	break;
			case JOB_TYPE.HEALER:	mana = ELEMENT_TYPE.GREEN;	break;
			case JOB_TYPE.SHIELD:	mana = ELEMENT_TYPE.BLUE;	break;
		}
		return (mana);
	}

	/// <summary>
	/// Table of behavior-mode sequences keyed by character type, move type and battle type. The
	/// readonly modifier fixes only the array reference, not its entries. Enemy entries set
	/// _charaType to ENEMY; most also set a move type and swap in a movement mode such as MoveWrap,
	/// MoveAvoid or MoveWeak. Two entries pair ENEMY, GUARD and SHORT_ATTACK: the earlier one
	/// starts with WaitForStart and SkillCheck and ends with SaveField, while the later one uses
	/// MoveGuard.
	/// </summary>
	public static readonly sBehaviorMode[] _BehaviorModeArray = new sBehaviorMode[] {

		new sBehaviorMode() {
			// The first three entries set neither _charaType nor _moveType, so those fields keep
			// the type's default values; they differ from the enemy lists by having no SkillCheck
			// step.
			_battleType		= BATTLE_TYPE.SHORT_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.WaitForStart,
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.SaveField,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_battleType		= BATTLE_TYPE.LONG_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.WaitForStart,
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.AttackLine,
				eBehaviorMode.SearchLine,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_battleType		= BATTLE_TYPE.HEAL,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.WaitForStart,
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.Heal,
				eBehaviorMode.Wait,
			},
		},

		// ENEMY

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_battleType		= BATTLE_TYPE.SHORT_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.WaitForStart,
				eBehaviorMode.SkillCheck,
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.SaveField,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.GUARD,
			_battleType		= BATTLE_TYPE.SHORT_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.WaitForStart,
				eBehaviorMode.SkillCheck,
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.SaveField,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_battleType		= BATTLE_TYPE.LONG_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.WaitForStart,
				eBehaviorMode.SkillCheck,
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.AttackLine,
				eBehaviorMode.SearchLine,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_battleType		= BATTLE_TYPE.HEAL,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.WaitForStart,
				eBehaviorMode.SkillCheck,
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.SearchHeal,
				eBehaviorMode.Heal,
				eBehaviorMode.Wait,
			},
		},

		// 移動モードを変えて増やす
		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.WALK,
			_battleType		= BATTLE_TYPE.SHORT_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.MoveToPlayer,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.STOP,
			_battleType		= BATTLE_TYPE.SHORT_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.MoveAlone,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.WRAP,
			_battleType		= BATTLE_TYPE.SHORT_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.MoveWrap,
				eBehaviorMode.MoveToPlayer,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.AVOID,
			_battleType		= BATTLE_TYPE.SHORT_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.MoveAvoid,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.GUARD,
			_battleType		= BATTLE_TYPE.SHORT_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.MoveGuard,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.STOP,
			_battleType		= BATTLE_TYPE.LONG_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.AttackLine,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.STOP,
			_battleType		= BATTLE_TYPE.HEAL,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.MoveAlone,
				eBehaviorMode.Heal,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.AROUND,
			_battleType		= BATTLE_TYPE.LONG_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.SearchLine,
				eBehaviorMode.AttackLine,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.WEAK,
			_battleType		= BATTLE_TYPE.LONG_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.MoveWeak,
				eBehaviorMode.AttackLine,
				eBehaviorMode.Wait,
			},
		},
 
        new sBehaviorMode() {
            _charaType = eCharaType.ENEMY,
            _moveType = MOVE_TYPE.WALK,
            _battleType = BATTLE_TYPE.EXPLOSION,
            _modeArray = new eBehaviorMode[] {
                          eBehaviorMode.Skill,
                          eBehaviorMode.MoveToTarget,
                          eBehaviorMode.MoveToEnemy,
                          eBehaviorMode.Explosion,
                          eBehaviorMode.MoveToPlayer,
                          eBehaviorMode.Wait,
                  },
        },

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.BOSS,
			_battleType		= BATTLE_TYPE.SHORT_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.AttackDragon,
				eBehaviorMode.MoveToPlayer,
				eBehaviorMode.Wait,
			},
		},

		// BOSS使用の移動機能　Weak中移動出来ない為、強制移動用SEQを新設
		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.WEAK,
			_battleType		= BATTLE_TYPE.SHORT_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.Skill,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.AttackNear,
				eBehaviorMode.MoveWeak,
				eBehaviorMode.Wait,
			},
		},

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.WALK,
			_battleType		= BATTLE_TYPE.MUTATE,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.Mutate,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToEnemy,
				eBehaviorMode.Wait,
			},
		},

        new sBehaviorMode
        {
            _charaType = eCharaType.ENEMY,
            _moveType = MOVE_TYPE.WALK,
            _battleType = BATTLE_TYPE.MANA_BREAK,
            _modeArray = new eBehaviorMode[] {
                //WatiForStart,SkillCheckはATTACKPATTERNの中で検知してスキルを発動させるので必要は無い
                eBehaviorMode.ManaBreak,
                eBehaviorMode.Skill,
                eBehaviorMode.MoveToTarget,
                eBehaviorMode.MoveToEnemy,
                eBehaviorMode.AttackNear,
                eBehaviorMode.MoveToPlayer,
                eBehaviorMode.Wait,
            },
        },

        new sBehaviorMode
        {
            _charaType = eCharaType.ENEMY,
            _moveType = MOVE_TYPE.AVOID,
            _battleType = BATTLE_TYPE.MANA_BREAK,
            _modeArray = new eBehaviorMode[] {
                //WatiForStart,SkillCheckはATTACKPATTERNの中で検知してスキルを発動させるので必要は無い
                eBehaviorMode.ManaBreak,
                eBehaviorMode.Skill,
                eBehaviorMode.MoveToTarget,
                eBehaviorMode.MoveToEnemy,
                eBehaviorMode.AttackNear,
                eBehaviorMode.MoveAvoid,
                eBehaviorMode.Wait,
            },
        },

        new sBehaviorMode
        {
            _charaType = eCharaType.ENEMY,
            _moveType = MOVE_TYPE.WEAK,
            _battleType = BATTLE_TYPE.MANA_BREAK,
            _modeArray = new eBehaviorMode[] {
                //WatiForStart,SkillCheckはATTACKPATTERNの中で検知してスキルを発動させるので必要は無い
                eBehaviorMode.ManaBreak,
                eBehaviorMode.Skill,
                eBehaviorMode.MoveToTarget,
                eBehaviorMode.MoveToEnemy,
                eBehaviorMode.AttackNear,
                eBehaviorMode.MoveWeak,
                eBehaviorMode.Wait,
            },
        },

		new sBehaviorMode() {
			_charaType		= eCharaType.ENEMY,
			_moveType		= MOVE_TYPE.BOSS2,
			_battleType		= BATTLE_TYPE.SHORT_ATTACK,
			_modeArray		= new eBehaviorMode[] {
				eBehaviorMode.ExAttack,
				eBehaviorMode.MoveToTarget,
				eBehaviorMode.MoveToPlayer,
				eBehaviorMode.Wait,
			},
		},
	};

    /// <summary>
    /// Sets only _mainLoop; the boss, raid and ID fields keep their default values.
    /// </summary>
    public static readonly sBattleBGM _battleBGMDefault = new sBattleBGM()
	{
        _mainLoop = "BGM_BATTLE_01_LOOP",
    };

    /// <summary>
    /// Three track sets: the first has _bgmID -1 with boss intro, boss loop and raid tracks; the
    /// second sets only a main loop and leaves _bgmID at its default; the third has _bgmID 1 and no
    /// boss intro.
    /// </summary>
    public static readonly sBattleBGM[] _battleBGMList = new sBattleBGM[] {
		new sBattleBGM() {
            // -1 marks this set differently from the later entry that has ID 1; the middle entry
            // sets no ID at all.
            _bgmID = -1,
			_mainLoop		= "BGM_BATTLE_01_LOOP",
			_bossIntro		= "BGM_BOSS_01_INTRO",
			_bossLoop		= "BGM_BOSS_01_LOOP",
            _raidLoop       = "BGM_BOSS_02",
		},

		new sBattleBGM() {
			_mainLoop		= "BGM_BOSS_03",
		},

		new sBattleBGM() {
            _bgmID = 1,
			_mainLoop		= "BGM_BATTLE_02",
			_bossLoop		= "BGM_BOSS_04",
            _raidLoop       = "BGM_BOSS_02",
		},
	};
}
