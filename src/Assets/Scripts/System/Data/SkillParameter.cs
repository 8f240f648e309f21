/*
 * Holds one skill's data (id, name, text, ability type, seven float parameters, one int parameter
 * and an attack-flag bitmask) and sorts the skill into filter categories, each of which is one bit
 * index of eSkillFilterType in a BitArray of length kMax. Two static helpers build fresh category
 * arrays: one from an attack-flag bitmask, and one from a SKILL_TYPE with its attack flag and mana
 * cost. analyzeSkillFilterType reads this instance's ability, parameters and flag, and sets bits
 * in the instance's own skillTypeFlag array. That array only ever gains bits, so the properties
 * must be filled in before analysis. SkillFilterTypeName gives one display label for each category
 * index.
 */
using System.Collections;

/// <summary>
/// Each value is stored in a MemShuffle wrapper field behind a property. The shared category array
/// is the only state that analysis changes.
/// </summary>
public class skillParameter {
    /// <summary>
    /// PLAYER is another name for ABILITY_TYPE.NONE, the ability case for which
    /// analyzeSkillFilterType sets no bits.
    /// </summary>
    public static class AbilityType { public const ABILITY_TYPE PLAYER = ABILITY_TYPE.NONE; }
    /// <summary>
    /// Each value below kMax is a bit position in the category BitArrays, and kMax (63) is the
    /// array length, not a category. SkillFilterTypeName holds labels in this same order. Inserting
    /// or reordering a value therefore shifts every later bit and label, so both lists must change
    /// together. The SLILL spelling is part of the identifiers and is used as written throughout.
    /// </summary>
    public enum eSkillFilterType {
        kAttack = 0,
        kMove = 1,
        kDefence = 2,
        kHP = 3,
        kHeal = 4,
        kTroubleHeal = 5,
        kStealHP = 6,
        kMana = 7,
        kLowPush = 8,
        kGold = 9,
        kTreasure = 10,
        kExperience = 11,
        kAP = 12,
        kExtraChain = 13,
        kBackup = 14,
        kGENDER_Human = 15,
        kGENDER_Bone = 16,
        kGENDER_Shadow = 17,
        kGENDER_Goblin = 18,
        kGENDER_Treant = 19,
        kGENDER_Boss = 20,
        kGENDER_Oni = 21,
        kGENDER_Lizard = 22,
        kGENDER_Dragon = 23,
        kGENDER_Golem = 24,
        kGENDER_Giant = 25,
        kGENDER_Beast = 26,
        kGENDER_Gel = 27,
        kFLAG_MULTIHIT = 28,
        kFLAG_FIRE = 29,
        kFLAG_ICE = 30,
        kFLAG_PARALYSIS = 31,
        kFLAG_DOWN = 32,
        kFLAG_FREEZE = 33,
        kFLAG_POISON = 34,
        kFLAG_SLOW = 35,
        kFLAG_INVISIBLE = 36,
        kFLAG_MOTION = 37,
        kFLAG_ISMAGIC = 38,
        kFLAG_BONE = 39,
        kFLAG_BLIND = 40,
        kFLAG_SILENT = 41,
        kFLAG_CURSE = 42,
        kSKILL_OneAttack = 43,
        kSKILL_MultiAttack = 44,
        kSKILL_Dash = 45,
        kSKILL_AllAttack = 46,
        kSKILL_Trap = 47,
        kSKILL_Support = 48,
        kSKILL_Gather = 49,
        kSKILL_Summon = 50,
        kSKILL_Sing = 51,
        kSKILL_RegenerationHeal = 52,
        kSKILL_Damage = 53,
        kSLILL_Mana1_Attack = 54,
        kSLILL_Mana1_Heal = 55,
        kSLILL_Mana1_Support = 56,
        kSLILL_Mana2_Attack = 57,
        kSLILL_Mana2_Heal = 58,
        kSLILL_Mana2_Support = 59,
        kSLILL_Mana3_Attack = 60,
        kSLILL_Mana3_Heal = 61,
        kSLILL_Mana3_Support = 62,
        kMax = 63,
    }

    /// <summary>
    /// Has no initializer, so it stays null until the sub setter assigns it. Nothing else in this
    /// class reads it.
    /// </summary>
    private MemShuffle.ParamS_int[] _sub;
    private MemShuffle.ParamS_int _skillid = new MemShuffle.ParamS_int(0);
    private MemShuffle.ParamS_string _name = new MemShuffle.ParamS_string(string.Empty);
    private MemShuffle.ParamS_string _text = new MemShuffle.ParamS_string(string.Empty);
    private MemShuffle.ParamS_int _ability = new MemShuffle.ParamS_int(0);
    private MemShuffle.ParamS_float _param0 = new MemShuffle.ParamS_float(0f);
    private MemShuffle.ParamS_float _param1 = new MemShuffle.ParamS_float(0f);
    private MemShuffle.ParamS_float _param2 = new MemShuffle.ParamS_float(0f);
    private MemShuffle.ParamS_float _param3 = new MemShuffle.ParamS_float(0f);
    private MemShuffle.ParamS_float _param4 = new MemShuffle.ParamS_float(0f);
    private MemShuffle.ParamS_float _param5 = new MemShuffle.ParamS_float(0f);
    private MemShuffle.ParamS_float _param6 = new MemShuffle.ParamS_float(0f);
    private MemShuffle.ParamS_int _iParam0 = new MemShuffle.ParamS_int(0);
    /// <summary>
    /// Attack-flag bitmask. Several ability cases expand it through getAttackFlagBitArray, and it
    /// also decides the kTroubleHeal bit after the switch.
    /// </summary>
    private MemShuffle.ParamS_long _flag = new MemShuffle.ParamS_long(0);

    /// <summary>
    /// All 63 bits start false and are set only by analyzeSkillFilterType and its two private
    /// helpers. Nothing in this class clears a bit.
    /// </summary>
    private BitArray _skillTypeFlag = new BitArray((int)eSkillFilterType.kMax);

    public int skillid
    {
        get { return _skillid.Value ; }
        set { _skillid.Value = value; }
    }

    public string name
    {
        get { return _name.Value ; }
        set { _name.Value = value; }
    }

    public string text
    {
        get { return _text.Value ; }
        set { _text.Value = value; }
    }

    /// <summary>
    /// Stored as an int and cast both ways, so any int converts back to an ABILITY_TYPE, even one
    /// that matches no named member. analyzeSkillFilterType's default case ignores such values.
    /// </summary>
    public ABILITY_TYPE ability
    {
        get { return (ABILITY_TYPE)_ability.Value ; }
        set { _ability.Value = (int)value; }
    }

    public float param0
    {
        get { return _param0.Value; }
        set { _param0.Value = value; }
    }

    public float param1
    {
        get { return _param1.Value; }
        set { _param1.Value = value; }
    }

    public float param2
    {
        get { return _param2.Value; }
        set { _param2.Value = value; }
    }

    public float param3
    {
        get { return _param3.Value; }
        set { _param3.Value = value; }
    }

    public float param4
    {
        get { return _param4.Value; }
        set { _param4.Value = value; }
    }

    public float param5
    {
        get { return _param5.Value; }
        set { _param5.Value = value; }
    }

    public float param6
    {
        get { return _param6.Value; }
        set { _param6.Value = value; }
    }

    public int iParam0
    {
        get { return _iParam0.Value ; }
        set { _iParam0.Value = value; }
    }

    /// <summary>
    /// Supplies the attack-flag bits read by analyzeSkillFilterType. Set it before that call,
    /// because analysis reads it at call time and does not re-run later.
    /// </summary>
    public long flag
    {
        get { return (long)_flag.Value ; }
        set { _flag.Value = (int)value; }
    }

    /// <summary>
    /// Hands out and takes the array reference itself, so changes made through the returned array
    /// show up in this object.
    /// </summary>
    public MemShuffle.ParamS_int[] sub
    {
        get { return _sub; }
        set { _sub = value; }
    }

    /// <summary>
    /// The getter returns the live BitArray, so a caller that sets or clears bits through it
    /// changes this object's categories. The private setter discards any value, which keeps the
    /// instance created at construction.
    /// </summary>
    public BitArray skillTypeFlag
    {
        get { return _skillTypeFlag; }
        private set { return; }
    }

    /// <summary>
    /// Indexed by (int)eSkillFilterType, with 63 entries for indices 0 to 62 and none for kMax.
    /// Text.Get runs once for each key when the static fields initialize, and the strings it
    /// returned then are kept for the life of the program.
    /// </summary>
    public static readonly string[] SkillFilterTypeName =
    {
        Text.Get("daSkill_1204"),   // kAttack = 0,                
        Text.Get("daSkill_1205"),   // kMove = 1,                  
        Text.Get("daSkill_1206"),   // kDefence = 2,              
        Text.Get("daSkill_1207"),   // kHP = 3,                    
        Text.Get("daSkill_1208"),   // kHeal = 4,                  
        Text.Get("daSkill_1209"),   // kTroubleHeal = 5,           
        Text.Get("daSkill_1210"),   // kStealHP = 6,               
        Text.Get("daSkill_1211"),   // kMana = 7,                  
        Text.Get("daSkill_1212"),   // kLowPush = 8,               
        Text.Get("daSkill_1213"),   // kGold = 9,                  
        Text.Get("daSkill_1214"),   // kTreasure = 10,             
        Text.Get("daSkill_1215"),   // kExperience = 11,           
        Text.Get("daSkill_1216"),   // kAP = 12,               
        Text.Get("daSkill_1217"),   // kExtraChain = 13,           
        Text.Get("daSkill_1218"),   // kBackup = 14,               
        Text.Get("daSkill_1219"),   // kGENDER_Human = 15,         
        Text.Get("daSkill_1220"),   // kGENDER_Bone = 16,          
        Text.Get("daSkill_1221"),   // kGENDER_Shadow = 17,        
        Text.Get("daSkill_1222"),   // kGENDER_Goblin = 18,        
        Text.Get("daSkill_1223"),   // kGENDER_Treant = 19,        
        Text.Get("daSkill_1224"),   // kGENDER_Boss = 20,          
        Text.Get("daSkill_1225"),   // kGENDER_Oni = 21,           
        Text.Get("daSkill_1226"),   // kGENDER_Lizard = 22,        
        Text.Get("daSkill_1227"),   // kGENDER_Dragon = 23,        
        Text.Get("daSkill_1228"),   // kGENDER_Golem = 24,         
        Text.Get("daSkill_1229"),   // kGENDER_Giant = 25,         
        Text.Get("daSkill_1230"),   // kGENDER_Beast = 26,         
        Text.Get("daSkill_1231"),   // kGENDER_Gel = 27,           
        Text.Get("daSkill_1232"),   // kFLAG_MULTIHIT = 28,        
        Text.Get("daSkill_1233"),   // kFLAG_FIRE = 29,            
        Text.Get("daSkill_1234"),   // kFLAG_ICE = 30,             
        Text.Get("daSkill_1235"),   // kFLAG_PARALYSIS = 31,       
        Text.Get("daSkill_1236"),   // kFLAG_DOWN = 32,            
        Text.Get("daSkill_1237"),   // kFLAG_FREEZE = 33,          
        Text.Get("daSkill_1238"),   // kFLAG_POISON = 34,          
        Text.Get("daSkill_1239"),   // kFLAG_SLOW = 35,            
        Text.Get("daSkill_1240"),   // kFLAG_INVISIBLE = 36,       
        Text.Get("daSkill_1241"),   // kFLAG_MOTION = 37,          
        Text.Get("daSkill_1242"),   // kFLAG_ISMAGIC = 38,         
        Text.Get("daSkill_1243"),   // kFLAG_BONE = 39,            
        Text.Get("daSkill_1244"),   // kFLAG_BLIND = 40,           
        Text.Get("daSkill_1245"),   // kFLAG_SILENT = 41,          
        Text.Get("daSkill_1246"),   // kFLAG_CURSE = 42,           
        Text.Get("daSkill_1247"),   // kSKILL_OneAttack = 43,      
        Text.Get("daSkill_1248"),   // kSKILL_MultiAttack = 44,    
        Text.Get("daSkill_1249"),   // kSKILL_Dash = 45,           
        Text.Get("daSkill_1250"),   // kSKILL_AllAttack = 46,      
        Text.Get("daSkill_1251"),   // kSKILL_Trap = 47,           
        Text.Get("daSkill_1252"),   // kSKILL_Support = 48,        
        Text.Get("daSkill_1253"),   // kSKILL_Gather = 49,         
        Text.Get("daSkill_1254"),   // kSKILL_Summon = 50,         
        Text.Get("daSkill_1255"),   // kSKILL_Sing = 51,           
        Text.Get("daSkill_1256"),   // kSKILL_RegenerationHeal = 52, 
        Text.Get("daSkill_1257"),   // kSKILL_Damage = 53,         
        Text.Get("daSkill_1258"),   // kSLILL_Mana1_Attack = 54,   
        Text.Get("daSkill_1259"),   // kSLILL_Mana1_Heal = 55,     
        Text.Get("daSkill_1260"),   // kSLILL_Mana1_Support = 56,  
        Text.Get("daSkill_1261"),   // kSLILL_Mana2_Attack = 57,   
        Text.Get("daSkill_1262"),   // kSLILL_Mana2_Heal = 58,     
        Text.Get("daSkill_1263"),   // kSLILL_Mana2_Support = 59,  
        Text.Get("daSkill_1264"),   // kSLILL_Mana3_Attack = 60,   
        Text.Get("daSkill_1265"),   // kSLILL_Mana3_Heal = 61,     
        Text.Get("daSkill_1266"),   // kSLILL_Mana3_Support = 62, 
    };

    /// <summary>
    /// Turns an attack-flag bitmask into category bits. Bit i of f is read as the ATTACK_FLAG value
    /// i. For example, f = 5 has bits 0 and 2 set, so the switch runs for ATTACK_FLAG values 0 and
    /// 2. f = 0 gives an array with no bits set.
    /// </summary>
    public static BitArray getAttackFlagBitArray( long f )
    {
        // A new array on every call, so callers may merge or change the result without touching
        // any shared state.
        BitArray flag = new BitArray((int)eSkillFilterType.kMax);

        long value = f;
        // The loop stops as soon as the remaining bits are all zero. For a negative f, the
        // arithmetic right shift keeps copying the sign bit, so value never reaches zero, and the
        // i < 64 bound is what ends the loop.
        for (int i = 0; value != 0 && i < (sizeof(long) * 8); value >>= 1, i++)
        {
            if ((value & 0x01) != 0)
            {
                // Bit positions that match no case below set nothing, so bits outside the listed
                // flags are dropped silently.
                switch ((ATTACK_FLAG)i)
                {
                case ATTACK_FLAG.MULTIHIT:       flag.Set((int)eSkillFilterType.kFLAG_MULTIHIT, true);  break;
                case ATTACK_FLAG.FIRE:           flag.Set((int)eSkillFilterType.kFLAG_FIRE, true);       break;
                case ATTACK_FLAG.ICE:            flag.Set((int)eSkillFilterType.kFLAG_ICE, true);        break;
                case ATTACK_FLAG.PARALYSIS:      flag.Set((int)eSkillFilterType.kFLAG_PARALYSIS, true);  break;
                case ATTACK_FLAG.DOWN:           flag.Set((int)eSkillFilterType.kFLAG_DOWN, true);       break;
                case ATTACK_FLAG.FREEZE:         flag.Set((int)eSkillFilterType.kFLAG_FREEZE, true);     break;
                case ATTACK_FLAG.POISON:         flag.Set((int)eSkillFilterType.kFLAG_POISON, true);     break;
                case ATTACK_FLAG.SLOW:           flag.Set((int)eSkillFilterType.kFLAG_SLOW, true);       break;
                case ATTACK_FLAG.INVISIBLE:      flag.Set((int)eSkillFilterType.kFLAG_INVISIBLE, true);  break;
                case ATTACK_FLAG.MOTION:         flag.Set((int)eSkillFilterType.kFLAG_MOTION, true);     break;
                case ATTACK_FLAG.ISMAGIC:        flag.Set((int)eSkillFilterType.kFLAG_ISMAGIC, true);    break;
                case ATTACK_FLAG.BONE:           flag.Set((int)eSkillFilterType.kFLAG_BONE, true);       break;
                case ATTACK_FLAG.BLIND:          flag.Set((int)eSkillFilterType.kFLAG_BLIND, true);      break;
                // SILENT and CURSE set no bit, and no other path in this class sets kFLAG_SILENT
                // or kFLAG_CURSE either.
                case ATTACK_FLAG.SILENT:         break;
                case ATTACK_FLAG.CURSE:          break;
                }
            }
        }

        return flag;
    }

    /// <summary>
    /// スキルのタイプから必要な情報を取得
    /// </summary>
    public static BitArray getSkillFilterTypeFrom_SKILL_TYPE( SKILL_TYPE s, int skill_attack_flag, int skill_cost )
    {
        // A new array for each call, so the result depends only on the three arguments. The switch
        // sets direct category bits and the four kind booleans. The blocks after it add the
        // single- or multi-target bit, the trouble-heal bit and the mana-tier bits. NONE and any
        // type not listed leave all four booleans false, so the result is an empty array.
        BitArray flag = new BitArray((int)eSkillFilterType.kMax);
         
        bool b_isAttack = false;            // 攻撃系かどうか
        bool b_isRace = false;              // 対存時系かどうか
        bool b_isHeal = false;              // ヒール系かどうか
        bool b_isSupport = false;           // サポート系かどうか

        switch (s)
        {
        case SKILL_TYPE.NONE:                   break;
        case SKILL_TYPE.ATTACK_NORMAL:          b_isAttack = true; b_isRace = true;  break;
        case SKILL_TYPE.ATTACK_REPEAT:
        case SKILL_TYPE.KNUCKLE_RUSH:           b_isAttack = true; b_isRace = true;  break;
        // Dash sets kSKILL_Dash here. Because b_isAttack is also true, it later gains
        // kSKILL_OneAttack or kSKILL_MultiAttack as well.
        case SKILL_TYPE.ATTACK_DASH:            b_isAttack = true; b_isRace = true; flag.Set((int)eSkillFilterType.kSKILL_Dash, true); break;
        // b_isAttack stays false, so the attack-flag check below is skipped. kSKILL_MultiAttack
        // comes from this line alone, and kSKILL_OneAttack is never added.
        case SKILL_TYPE.ATTACK_AREA:            b_isRace = true;   flag.Set((int)eSkillFilterType.kSKILL_MultiAttack, true); break;
        case SKILL_TYPE.ATTACK_ALL:             b_isRace = true;   flag.Set((int)eSkillFilterType.kSKILL_AllAttack, true); break;
        case SKILL_TYPE.SHOOT_NORMAL:           
        case SKILL_TYPE.SHOOT_REPEAT:           b_isRace = true; b_isAttack = true;  break;
        case SKILL_TYPE.SHOOT_BACK:             b_isRace = true; b_isAttack = true;  break;
        case SKILL_TYPE.SHOOT_RANDOM:           b_isRace = true; flag.Set((int)eSkillFilterType.kSKILL_MultiAttack, true); break;
        case SKILL_TYPE.CREATE_TRAP:            b_isSupport = true;  flag.Set((int)eSkillFilterType.kSKILL_Trap, true); break;
        case SKILL_TYPE.CREATE_WALL:            b_isSupport = true;  flag.Set((int)eSkillFilterType.kSKILL_Trap, true); break;
        case SKILL_TYPE.HEAL_OWN:               
        case SKILL_TYPE.HEAL_ALL:               b_isHeal = true;  flag.Set((int)eSkillFilterType.kHeal, true); break;
        case SKILL_TYPE.SUPPORT_OWN:            
        case SKILL_TYPE.SUPPORT_ALL:            
        case SKILL_TYPE.SUPPORT_RANDOM:         
        case SKILL_TYPE.SHIELD_OWN:             
        case SKILL_TYPE.SHIELD_ALL:             
        case SKILL_TYPE.STEEL_GUARD:            b_isSupport = true;  flag.Set((int)eSkillFilterType.kSKILL_Support, true); break;
        case SKILL_TYPE.GATHER_ENEMY:           b_isSupport = true;  flag.Set((int)eSkillFilterType.kSKILL_Gather, true); break;
        case SKILL_TYPE.SUMMON:                 b_isSupport = true;  flag.Set((int)eSkillFilterType.kSKILL_Summon, true); break;
        case SKILL_TYPE.DAMAGED_ATTACK:         
        case SKILL_TYPE.DAMAGED_SHOOT:          b_isRace = true;  flag.Set((int)eSkillFilterType.kSKILL_Damage, true); b_isAttack = true; break;
        // b_isAttack is true but b_isRace is false, so this skill gets a one- or multi-target bit.
        // Its mana tier, however, goes to the Support bits and not the Attack bits.
        case SKILL_TYPE.DAMAGED_SUPPORT:        b_isSupport = true;  flag.Set((int)eSkillFilterType.kSKILL_Damage, true); b_isAttack = true;  break;
        case SKILL_TYPE.ATTACK_FRONT:           
        case SKILL_TYPE.MAGIC_CIRCLE:           
        case SKILL_TYPE.ATTACK_BREATH:
        case SKILL_TYPE.ARMOR_BREAK:            b_isRace = true; flag.Set((int)eSkillFilterType.kSKILL_MultiAttack, true); break;
        case SKILL_TYPE.LOCKED_SUPPORT:         
        // Both kinds get two bits at once, the sing category and the support category.
        case SKILL_TYPE.LOCKED_CURSE:           b_isSupport = true;  flag.Set((int)eSkillFilterType.kSKILL_Sing, true); flag.Set((int)eSkillFilterType.kSKILL_Support, true); break;
        case SKILL_TYPE.ADDITION_OWN:           
        case SKILL_TYPE.ADDITION_ALL:           b_isSupport = true;  flag.Set((int)eSkillFilterType.kSKILL_Support, true); break;
        case SKILL_TYPE.REGENERATION_ALL:       b_isHeal = true;  flag.Set((int)eSkillFilterType.kHeal, true); flag.Set((int)eSkillFilterType.kSKILL_RegenerationHeal, true); break;
        case SKILL_TYPE.HEAL_WEAK:              b_isHeal = true; flag.Set((int)eSkillFilterType.kHeal, true); break;
        case SKILL_TYPE.ATTACK_HIGHJUMP:        b_isRace = true;  b_isAttack = true;  break;
        case SKILL_TYPE.LOCKED_HEAL:            b_isHeal = true;  flag.Set((int)eSkillFilterType.kHeal, true); break;
        case SKILL_TYPE.HEAL_POWER:           
        case SKILL_TYPE.HEAL_DEFENSE:           
        // These set both the heal and support booleans. A cost of 2 therefore yields both
        // kSLILL_Mana2_Heal and kSLILL_Mana2_Support.
        case SKILL_TYPE.HEAL_STRENGTH:          b_isHeal = true;  flag.Set((int)eSkillFilterType.kHeal, true); b_isSupport = true;  flag.Set((int)eSkillFilterType.kSKILL_Support, true); break;
        case SKILL_TYPE.FALL_AREA:              b_isRace = true;  flag.Set((int)eSkillFilterType.kSKILL_MultiAttack, true); break;
        case SKILL_TYPE.SHOOT_FRONT:            b_isRace = true;  flag.Set((int)eSkillFilterType.kSKILL_MultiAttack, true); break;
        case SKILL_TYPE.SNIPE_AREA:             b_isRace = true;  flag.Set((int)eSkillFilterType.kSKILL_MultiAttack, true); break;
        case SKILL_TYPE.SHOOT_CURSE:
        case SKILL_TYPE.ATTACK_CURSE:
        case SKILL_TYPE.SHOOT_SET:              b_isAttack = true;  b_isRace = true;  break;
        default:break;
        }

        // 範囲
        if (b_isAttack)
        {
            // Only the MULTIHIT bit matters here. Every other attack flag is ignored when choosing
            // between single and multi target.
            BitArray attack_flag = getAttackFlagBitArray(skill_attack_flag);
            // With MULTIHIT present, the skill counts as multi-target. Otherwise, including an
            // attack flag of 0, it counts as single-target, so every attack-kind skill gets
            // exactly one of these two bits from this block.
            if (attack_flag.Get((int)eSkillFilterType.kFLAG_MULTIHIT))
            {
                flag.Set((int)eSkillFilterType.kSKILL_MultiAttack, true);
            }
            else
            {
                flag.Set((int)eSkillFilterType.kSKILL_OneAttack, true);
            }
        }

        // フラグがあったら
        if( flag.Get((int)eSkillFilterType.kHeal) && ( skill_attack_flag != 0 ) )
        {
            // Any nonzero attack flag qualifies, whatever its bits. Only the heal cases in the
            // switch set kHeal in this fresh array, so non-heal skills never get this bit here.
            flag.Set((int)eSkillFilterType.kTroubleHeal, true);
        }

        // The three cost blocks are separate ifs, so a skill that has more than one kind gets a
        // tier bit for each. Only costs 1, 2 and 3 map to a tier: 0, negative values and anything
        // above 3 add nothing. For example, ATTACK_NORMAL with cost 3 gets kSLILL_Mana3_Attack.
        if (b_isRace)
        {
            if (skill_cost == 1)
            { flag.Set((int)eSkillFilterType.kSLILL_Mana1_Attack, true); }
            else if (skill_cost == 2)
            { flag.Set((int)eSkillFilterType.kSLILL_Mana2_Attack, true); }
            else if (skill_cost == 3)
            { flag.Set((int)eSkillFilterType.kSLILL_Mana3_Attack, true); }
        }

        // Set for every heal case in the switch, including the HEAL_POWER group that is also
        // support.
        if (b_isHeal)
        {
            if (skill_cost == 1)
            { flag.Set((int)eSkillFilterType.kSLILL_Mana1_Heal, true); }
            else if (skill_cost == 2)
            { flag.Set((int)eSkillFilterType.kSLILL_Mana2_Heal, true); }
            else if (skill_cost == 3)
            { flag.Set((int)eSkillFilterType.kSLILL_Mana3_Heal, true); }
        }

        // Set for traps, walls, support, shield, gather, summon, locked and addition kinds, and
        // for DAMAGED_SUPPORT and the HEAL_POWER group.
        if (b_isSupport)
        {
            if (skill_cost == 1)
            { flag.Set((int)eSkillFilterType.kSLILL_Mana1_Support, true); }
            else if (skill_cost == 2)
            { flag.Set((int)eSkillFilterType.kSLILL_Mana2_Support, true); }
            else if (skill_cost == 3)
            { flag.Set((int)eSkillFilterType.kSLILL_Mana3_Support, true); }
        }

        return flag;
    }

    /// <summary>
    /// Setting a bit that is already set changes nothing, so repeated calls for the same category
    /// are harmless.
    /// </summary>
    private void setSkillFilterType( eSkillFilterType t )
    {
        _skillTypeFlag.Set((int)t, true);
    }

    /// <summary>
    /// BitArray.Or changes _skillTypeFlag in place and needs arrays of equal length. Both are built
    /// with kMax, so the lengths match, and existing bits are kept.
    /// </summary>
    private void setSkillFilter_AttackFlag( long f )
    {
        BitArray flag = getAttackFlagBitArray(f);
        _skillTypeFlag.Or(flag);
    }

    /// <summary>
    /// Fills _skillTypeFlag from the current ability, param0 to param4 and flag. It only ever sets
    /// bits. Calling it again, or after changing properties, keeps the earlier results alongside
    /// the new ones, so set every property before the first call.
    /// </summary>
    public void analyzeSkillFilterType()
    {
        switch (ability)
        {
        case ABILITY_TYPE.NONE:                 break;
        // The test (p < 1) || (p > 1) is true for any value except exactly 1.0, which reads the
        // parameter as a multiplier where 1.0 means no change. For example, param1 = 1.2 or 0.8
        // sets kAttack, while 1.0 sets nothing. A NaN fails both comparisons and sets nothing.
        case ABILITY_TYPE.LowHP:                if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } break;
        case ABILITY_TYPE.FullHP:               if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } break;
        // kGENDER_Boss is set whatever the parameter values are.
        case ABILITY_TYPE.BossBattle:           if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } setSkillFilterType(eSkillFilterType.kGENDER_Boss); break;
        // Here the threshold is above zero rather than different from 1.0, so 0 or any negative
        // value sets nothing. For example, param1 = 0.5 sets kAttack.
        case ABILITY_TYPE.WaveUp:               if (param1 > 0.0f) { setSkillFilterType(eSkillFilterType.kAttack); } if (param2 > 0.0f) { setSkillFilterType(eSkillFilterType.kMove); } if (param3 > 0.0f) { setSkillFilterType(eSkillFilterType.kDefence); } break;
        // param2 is not checked for this ability or for TargetCategory, so neither can set kMove.
        case ABILITY_TYPE.TargetCID:            if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } break;
        case ABILITY_TYPE.TargetCategory:       if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); }
                                                // The float param0 is truncated toward zero before
                                                // the enum cast, so 3.7 becomes 3. A value that
                                                // matches none of the listed GENDER_TYPE cases adds
                                                // no race bit.
                                                switch ((GENDER_TYPE)(int)param0)
                                                {
                                                case GENDER_TYPE.Human: setSkillFilterType(eSkillFilterType.kGENDER_Human); break;
                                                case GENDER_TYPE.Bone: setSkillFilterType(eSkillFilterType.kGENDER_Bone); break;
                                                case GENDER_TYPE.Shadow: setSkillFilterType(eSkillFilterType.kGENDER_Shadow); break;
                                                case GENDER_TYPE.Goblin: setSkillFilterType(eSkillFilterType.kGENDER_Goblin); break;
                                                case GENDER_TYPE.Treant: setSkillFilterType(eSkillFilterType.kGENDER_Treant); break;
                                                case GENDER_TYPE.Boss: setSkillFilterType(eSkillFilterType.kGENDER_Boss); break;
                                                case GENDER_TYPE.Oni: setSkillFilterType(eSkillFilterType.kGENDER_Oni); break;
                                                case GENDER_TYPE.Lizard: setSkillFilterType(eSkillFilterType.kGENDER_Lizard); break;
                                                case GENDER_TYPE.Dragon: setSkillFilterType(eSkillFilterType.kGENDER_Dragon); break;
                                                case GENDER_TYPE.Golem: setSkillFilterType(eSkillFilterType.kGENDER_Golem); break;
                                                case GENDER_TYPE.Giant: setSkillFilterType(eSkillFilterType.kGENDER_Giant); break;
                                                case GENDER_TYPE.Beast: setSkillFilterType(eSkillFilterType.kGENDER_Beast); break;
                                                case GENDER_TYPE.Gel: setSkillFilterType(eSkillFilterType.kGENDER_Gel); break;
                                                }
                                                break;
        // TargetStage, Always, TargetEneset and TargetRaidID also check param4 and map it to kHP.
        // The other multiplier cases stop at param3.
        case ABILITY_TYPE.TargetStage:          if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } if ((param4 < 1.0f) || (param4 > 1.0f)) { setSkillFilterType(eSkillFilterType.kHP); } break;
        case ABILITY_TYPE.Always:               if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } if ((param4 < 1.0f) || (param4 > 1.0f)) { setSkillFilterType(eSkillFilterType.kHP); } break;
        // These flag-based cases depend only on the flag property. When flag is 0 they add
        // nothing.
        case ABILITY_TYPE.Bullet:               setSkillFilter_AttackFlag(flag); break;
        case ABILITY_TYPE.CriticalFlag:         setSkillFilter_AttackFlag(flag); break;
        case ABILITY_TYPE.ExtraFlag:            setSkillFilter_AttackFlag(flag); break;
        case ABILITY_TYPE.ExtraGuard:           setSkillFilter_AttackFlag(flag); break;
        case ABILITY_TYPE.Fire:                 setSkillFilterType(eSkillFilterType.kFLAG_FIRE); break;
        case ABILITY_TYPE.Ice:                  setSkillFilterType(eSkillFilterType.kFLAG_ICE); break;
        case ABILITY_TYPE.Resist:               setSkillFilterType(eSkillFilterType.kDefence); break;
        case ABILITY_TYPE.WaveHeal:             setSkillFilterType(eSkillFilterType.kHeal); break;
        case ABILITY_TYPE.Heal:                 setSkillFilterType(eSkillFilterType.kHeal); break;
        // kBackup is set unconditionally, on top of any bits the multiplier checks add.
        case ABILITY_TYPE.Backup:               if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } setSkillFilterType(eSkillFilterType.kBackup); break;
        case ABILITY_TYPE.StrengthHealer:       setSkillFilterType(eSkillFilterType.kHeal); setSkillFilter_AttackFlag(flag); break;
        case ABILITY_TYPE.StrengthJob:          if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } break;
        // All three thresholds set the same bit, so any param0 above zero gives one kStealHP bit.
        // For example, 2.5 passes all three tests but still yields only that single bit.
        case ABILITY_TYPE.StealHP:              if (param0 > 0.0f) { setSkillFilterType(eSkillFilterType.kStealHP); } if (param0 > 1.0f) { setSkillFilterType(eSkillFilterType.kStealHP); } if (param0 > 2.0f) { setSkillFilterType(eSkillFilterType.kStealHP); } break;
        case ABILITY_TYPE.KillUp:               if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } break;
        // kAttack is unconditional here. Unlike the two-sided checks elsewhere, kDefence needs
        // param3 to be strictly below 1.0, so 1.5 sets nothing for defence.
        case ABILITY_TYPE.Counter:              setSkillFilterType(eSkillFilterType.kAttack); if (param3 < 1.0f) { setSkillFilterType(eSkillFilterType.kDefence); } break;
        case ABILITY_TYPE.Revenge:              if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } setSkillFilter_AttackFlag(flag); break;
        case ABILITY_TYPE.HighGuard:            setSkillFilterType(eSkillFilterType.kDefence); break;
        case ABILITY_TYPE.ManaGet:              setSkillFilterType(eSkillFilterType.kMana); break;
        case ABILITY_TYPE.ManaLot:              setSkillFilterType(eSkillFilterType.kMana); break;
        case ABILITY_TYPE.ManaHunter:           setSkillFilterType(eSkillFilterType.kMana); break;
        case ABILITY_TYPE.ExtraChainRate:       setSkillFilterType(eSkillFilterType.kExtraChain); break;
        case ABILITY_TYPE.WaveHealAll:          setSkillFilterType(eSkillFilterType.kHeal); break;
        case ABILITY_TYPE.WaveHealOne:          setSkillFilterType(eSkillFilterType.kHeal); break;
        case ABILITY_TYPE.FlagKiller:           if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } setSkillFilter_AttackFlag(flag); break;
        case ABILITY_TYPE.HighCritical:         setSkillFilterType(eSkillFilterType.kAttack); setSkillFilter_AttackFlag(flag); break;
        case ABILITY_TYPE.FlagUp:               if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } setSkillFilter_AttackFlag(flag); break;
        case ABILITY_TYPE.PartyUp:              if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } break;
        case ABILITY_TYPE.HighHP:               if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } break;
        case ABILITY_TYPE.InFighter:            setSkillFilterType(eSkillFilterType.kAttack); break;
        case ABILITY_TYPE.ArtsFlag:             setSkillFilter_AttackFlag(flag); break;
        case ABILITY_TYPE.ArtsHealFlag:         setSkillFilter_AttackFlag(flag); break;
        case ABILITY_TYPE.LowStatus:            setSkillFilter_AttackFlag(flag); break;
        case ABILITY_TYPE.LowPush:              setSkillFilterType(eSkillFilterType.kLowPush); break;
        case ABILITY_TYPE.ResistWeakRate:       setSkillFilterType(eSkillFilterType.kDefence); break;
        case ABILITY_TYPE.Invisible:            setSkillFilterType(eSkillFilterType.kFLAG_INVISIBLE); break;
        case ABILITY_TYPE.TargetEneset:         if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } if ((param4 < 1.0f) || (param4 > 1.0f)) { setSkillFilterType(eSkillFilterType.kHP); } break;
        case ABILITY_TYPE.TargetRaidID:         if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } if ((param4 < 1.0f) || (param4 > 1.0f)) { setSkillFilterType(eSkillFilterType.kHP); } break;
        // Uses param0, not param1, as the multiplier, and maps it to kMana rather than to a stat
        // category.
        case ABILITY_TYPE.Concentration:        if ((param0 < 1.0f) || (param0 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMana); } break;
        case ABILITY_TYPE.UnionJob:             if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } if ((param2 < 1.0f) || (param2 > 1.0f)) { setSkillFilterType(eSkillFilterType.kMove); } if ((param3 < 1.0f) || (param3 > 1.0f)) { setSkillFilterType(eSkillFilterType.kDefence); } break;
        // ReflectionBullet, Division and Mutate set no bits, so skills with these abilities match
        // no category from this switch.
        case ABILITY_TYPE.ReflectionBullet:     break;
        case ABILITY_TYPE.Division:             break;
        case ABILITY_TYPE.Mutate:               break;
        // The flag bits are merged whatever param0 is. kAttack is added only when param0 is above
        // zero.
        case ABILITY_TYPE.CriticalRate:         setSkillFilter_AttackFlag(flag); if (param0 > 0.0f) { setSkillFilterType(eSkillFilterType.kAttack); } break;
        // kAttack is set unconditionally, so after this case the bit is set whatever param1 holds.
        case ABILITY_TYPE.FastAttack:           setSkillFilterType(eSkillFilterType.kAttack); if ((param1 < 1.0f) || (param1 > 1.0f)) { setSkillFilterType(eSkillFilterType.kAttack); } break;
        // Mana cost reduction counts as the kMana category once param0 is positive. Zero or a
        // negative value adds nothing.
        case ABILITY_TYPE.SpCostdown:           if (param0 > 0.0f) { setSkillFilterType(eSkillFilterType.kMana); } break;
        // Gold, Treasure, Experience and WalkPoint each map straight to their single category with
        // no parameter checks.
        case ABILITY_TYPE.Gold:                 setSkillFilterType(eSkillFilterType.kGold); break;
        case ABILITY_TYPE.Treasure:             setSkillFilterType(eSkillFilterType.kTreasure); break;
        case ABILITY_TYPE.Experience:           setSkillFilterType(eSkillFilterType.kExperience); break;
        case ABILITY_TYPE.WalkPoint:            setSkillFilterType(eSkillFilterType.kAP); break;
        // EventPointUp and any ability not listed leave the array as it was.
        case ABILITY_TYPE.EventPointUp:         break;
        default:                                 break;
        }

        // Mirrors the trouble-heal rule of the static SKILL_TYPE helper. Because bits accumulate,
        // a kHeal set by an earlier call also counts here. For example, WaveHeal with flag = 4
        // sets kHeal in the switch and then kTroubleHeal here.
        if ((_skillTypeFlag.Get((int)eSkillFilterType.kHeal) == true) && (flag != 0))
        {
            setSkillFilterType(eSkillFilterType.kTroubleHeal);
        }
    }
}
