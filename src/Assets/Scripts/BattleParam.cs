/*
 * Keeps one battle unit's stats (a player card or an enemy) in value-wrapper fields, read and
 * written through typed properties, and works out the ability multipliers that the battle code
 * asks for. CreateByID first copies master character data. CreatePlayer or CreateEnemy then layers
 * on card, condition, difficulty and weapon data and builds the skill list. Sub-skills are
 * expanded next, and setupAbilityFlag turns the list into an ability bit set and per-ability work
 * objects; the start-up adjusters run only after that, because every lookup is gated on those
 * bits. During battle, UpdateParam advances timers and caches multipliers, and GetAbilityAttack,
 * GetAbilityWalkSpeed and GetAbilityDefence fold everything into one rate. Helpers that are not
 * friends get no ability effects at all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static MemShuffle;

/// <summary>
/// Most stats sit behind ParamS_* wrappers and are reachable only through the matching property's
/// Value, so a new stat needs both a wrapper field and a property.
/// </summary>
public class BattleParam
{
	/// <summary>
	/// Field initializers run before this body, so these assignments decide what the three skill
	/// rates hold after construction. At 1.0 they leave the products in GetAbilityAttack,
	/// GetAbilityWalkSpeed and GetAbilityDefence neutral until AddSkillBonus or the raid bonus in
	/// CreatePlayer changes them.
	/// </summary>
	public BattleParam()
	{
		skillAtkRate = 1.0f;
		skillMovRate = 1.0f;
		skillDefRate = 1.0f;
		chainStoryAtk = 1.0f;
		// Kept at 0 until a non-zero hpMax is known; IsEnableAbility multiplies hp by this instead
		// of dividing by hpMax.
		inv_hpMax = 0.0f;
	}

	//16.11,12 : アドバンス型継承変数 順次移行中
	private ParamS_long _cardIndex = new ParamS_long(-1);
	/// <summary>
	/// The starting values given to these wrappers hold only until CreateByID copies the master
	/// character data over almost all of them.
	/// </summary>
	private ParamS_string _dispName = new ParamS_string(string.Empty);
	private ParamS_int _cid = new ParamS_int();
	private ParamS_int _lv = new ParamS_int();
	private ParamS_int _hpMax = new ParamS_int();
	private ParamS_float _invhpMax = new ParamS_float();
	private ParamS_int _hp = new ParamS_int();
	private ParamS_int _normalAtk = new ParamS_int();
	private ParamS_int _skillAtk = new ParamS_int();
	private ParamS_int _weaponAtk = new ParamS_int();
	private ParamS_long _weaponFlag = new ParamS_long();
	private ParamS_int _hpflag = new ParamS_int();
	private ParamS_int _jobType = new ParamS_int();
	private ParamS_int _moveType = new ParamS_int();
	private ParamS_int _battleType = new ParamS_int();
	private ParamS_int _genderType = new ParamS_int();
	private ParamS_float _attackSpeed = new ParamS_float();
	private ParamS_float _moveSpeed = new ParamS_float();
	private ParamS_float _shotSpeed = new ParamS_float();
	private ParamS_float _firstautoSkill = new ParamS_float();
	private ParamS_float _autoSkill = new ParamS_float();
	private ParamS_float _criticalRate = new ParamS_float();
	private ParamS_float _guardRate = new ParamS_float();
	private ParamS_int _guardBonus = new ParamS_int();
	private ParamS_float _bodyRadius = new ParamS_float();
	private ParamS_float _attackRadius = new ParamS_float();
	private ParamS_long _attackFlag = new ParamS_long();
	private ParamS_int _weakFlag = new ParamS_int();
	private ParamS_float _defphysics = new ParamS_float();
	private ParamS_float _defmagic = new ParamS_float();
	private ParamS_int _atvSkillID = new ParamS_int();
	private ParamS_int _skillCost = new ParamS_int();
	private ParamS_float _skillparam0 = new ParamS_float();
	private ParamS_float _skillparam1 = new ParamS_float();
	private ParamS_float _skillparam2 = new ParamS_float();
	private ParamS_float _skillparam3 = new ParamS_float();
	private ParamS_float _skillparam4 = new ParamS_float();
	private ParamS_float _skillparam5 = new ParamS_float();
	private ParamS_float _skillparam6 = new ParamS_float();
	private ParamS_long _skillflag = new ParamS_long();
	private ParamS_int _iparam0 = new ParamS_int();
	private ParamS_string _skillText = new ParamS_string(string.Empty);
	private ParamS_int _pattern0 = new ParamS_int();
	private ParamS_int _pattern1 = new ParamS_int();
	private ParamS_int _pattern2 = new ParamS_int();
	private ParamS_int _pattern3 = new ParamS_int();
	private ParamS_int _pattern4 = new ParamS_int();
	private ParamS_int _pattern5 = new ParamS_int();
	private ParamS_int _pattern6 = new ParamS_int();
	private ParamS_int _pattern7 = new ParamS_int();
	private ParamS_int _pattern8 = new ParamS_int();
	/// <summary>
	/// getListPattern and getListSkill return these list objects themselves, not copies, so edits
	/// made by a caller change what the lookups below see.
	/// </summary>
	private List<BattleBossPattern> _listPattern = new List<BattleBossPattern>();
	private List<skillParameter> _listSkill = new List<skillParameter>();
	private ParamS_int _weaponID = new ParamS_int();
	private ParamS_int _weaponLV = new ParamS_int();
	private ParamS_string _modelName = new ParamS_string(string.Empty);
	private ParamS_int _motionID = new ParamS_int();
	private ParamS_int _effectFlag = new ParamS_int();
	private ParamS_string _SPMotionName = new ParamS_string(string.Empty);
	private ParamS_string _SPChargeMotionName = new ParamS_string(string.Empty);
	private ParamS_float _SPChargeTime = new ParamS_float();
	private ParamS_long _Aparam = new ParamS_long();
	/// <summary>
	/// CreateByID replaces a zero revision or CRIrevision with 1, and a zero atknumber or CRInumber
	/// with 1, so these defaults survive a master entry that leaves them blank.
	/// </summary>
	private ParamS_float _revision = new ParamS_float(1.0f);
	private ParamS_float _CRIrevision = new ParamS_float(1.0f);
	private ParamS_int _atknumber = new ParamS_int(1);
	private ParamS_int _CRInumber = new ParamS_int(1);

	/// <summary>
	/// The constructor sets these three to 1.0; AddSkillBonus then caps attack and move at 2.0 and
	/// floors defence at 0.5.
	/// </summary>
	private ParamS_float _skillAtkRate = new ParamS_float();
	private ParamS_float _skillMovRate = new ParamS_float();
	private ParamS_float _skillDefRate = new ParamS_float();
	private ParamS_float _chainStoryAtk = new ParamS_float(1.0f);

	/// <summary>
	/// statusAtk enters GetAbilityAttack only for non-skill damage, and statusDef always enters
	/// GetAbilityDefence, so 1.0 leaves those products unchanged.
	/// </summary>
	private ParamS_float _statusAtk = new ParamS_float(1.0f);
	private ParamS_float _statusMov = new ParamS_float(1.0f);
	private ParamS_float _statusDef = new ParamS_float(1.0f);
	private ParamS_float _statusBodyRadius = new ParamS_float(1.0f);
	private ParamS_float _statusAtkRadius = new ParamS_float(1.0f);

	private cHealerParam _healerParam = new cHealerParam();

	private ParamS_int _weaponGuardBonus = new ParamS_int();
	private ParamS_float _weaponCriticalRate = new ParamS_float();
	/// <summary>
	/// Set to 1 by CreateByID whenever the shield branch fires.
	/// </summary>
	private int _nShieldLife = 1;

	/// <summary>
	/// Indexed by the ABILITY_TYPE value. setupAbilityFlag skips any ability value of 71 or more,
	/// and BitArray.Get throws for an index of 71 or more, so every type passed to a lookup must
	/// stay below that.
	/// </summary>
	private BitArray _abilityHaveFlag = new BitArray(71);
	/// <summary>
	/// Caches refreshed by UpdateParam on its throttled schedule and read by isAbilityAttackPowerUp
	/// and isAbilityDefencePowerUp; between refreshes they keep the last computed value.
	/// </summary>
	private float _AbilityAttackValue = 1.0f;
	private float _AbilityDefenceValue = 1.0f;

	/// <summary>
	/// Hit counters raised by incAttackNum. setupAbilityFlag resets only the total to 0; the normal
	/// and skill counters keep counting across re-setups.
	/// </summary>
	private int _nAttackNum;
	private int _nNomalAttackNum;
	private int _nSkillAttackNum;
	private charaParameter _CharaParameter;

	/// <summary>
	/// A private holder for the healing range, speed, rate and flag bits. Outside this class it is
	/// reached only through the sHealerParam copies from getHealerParam and setHealerParam.
	/// </summary>
	private class cHealerParam
	{
		private ParamS_float __healRadius = new ParamS_float();
		private ParamS_float __healSpeed = new ParamS_float();
		private ParamS_float __healRate = new ParamS_float();
		private ParamS_long __healFlag = new ParamS_long();

		/// <summary>
		/// Uses the same defaults that initHealerParam restores, so a fresh unit and a
		/// re-initialised one start equal.
		/// </summary>
		public cHealerParam()
		{
			this._healRadius = 3.5f;
			this._healSpeed = 1f;
			this._healRate = 1f;
			this._healFlag = 0L;
		}

		internal float _healRadius
		{
			get{ return this.__healRadius.Value; }
			set{ this.__healRadius.Value = value; }
		}
		internal float _healSpeed
		{
			get{ return this.__healSpeed.Value; }
			set{ this.__healSpeed.Value = value; }
		}
		internal float _healRate
		{
			get{ return this.__healRate.Value; }
			set{ this.__healRate.Value = value; }
		}
		internal long _healFlag
		{
			get{ return this.__healFlag.Value; }
			set{ this.__healFlag.Value = value; }
		}

		/// <summary>
		/// Returns a value-type snapshot, so a caller that changes the struct does not touch the
		/// stored values until it passes them back through fromStruct.
		/// </summary>
		public BattleParam.sHealerParam toStruct()
		{
			BattleParam.sHealerParam sparam;
			sparam._healRadius = this._healRadius;
			sparam._healSpeed = this._healSpeed;
			sparam._healRate = this._healRate;
			sparam._healFlag = this._healFlag;
			return sparam;
		}
		/// <summary>
		/// Overwrites all four values at once, with no range checks.
		/// </summary>
		public void fromStruct( BattleParam.sHealerParam param )
		{
			this._healRadius = param._healRadius;
			this._healSpeed = param._healSpeed;
			this._healRate = param._healRate;
			this._healFlag = param._healFlag;
		}
	}

	// 16.11.18
	internal long cardIndex
	{
		get{ return this._cardIndex.Value;}
		set{ this._cardIndex.Value = value;}
	}
	internal string dispName
	{
		get{ return this._dispName.Value; }
		set{ this._dispName.Value = value; }
    }
    internal int cid
	{
		get{ return this._cid.Value; }
		set{ this._cid.Value = value; }
	}
    internal int lv
	{
		get{ return this._lv.Value;}
		set{ this._lv.Value = value;}
	}
	internal int hpMax
	{
		get{ return this._hpMax.Value;}
		set{ this._hpMax.Value = value;}
	}
	internal float inv_hpMax
	{
		get{ return this._invhpMax.Value;}
		set{ this._invhpMax.Value = value;}
	}
    internal int hp
	{
		get{ return this._hp.Value;}
		set{ this._hp.Value = value;}
	}
    internal int normalAtk
	{
		get{ return this._normalAtk.Value;}
		set{ this._normalAtk.Value = value;}
	}
    internal int skillAtk
	{
		get{ return this._skillAtk.Value;}
		set{ this._skillAtk.Value = value;}
	}
    internal int weaponAtk
	{
		get{ return this._weaponAtk.Value;}
		set{ this._weaponAtk.Value = value;}
	}
    internal long weaponFlag
	{
		get{ return this._weaponFlag.Value;}
		set{ this._weaponFlag.Value = value;}
	}
    internal int hpflag
	{
		get{ return this._hpflag.Value;}
		set{ this._hpflag.Value = value;}
	}
    /// <summary>
    /// The job type is stored as an int and cast back, so any int round-trips, including one with
    /// no named JOB_TYPE member; moveType, battleType and genderType work the same way.
    /// </summary>
    internal JOB_TYPE jobType
	{
		get{ return (JOB_TYPE)this._jobType.Value;}
		set{ this._jobType.Value = (int)value;}
	}
    internal MOVE_TYPE moveType
	{
		get{ return (MOVE_TYPE)this._moveType.Value;}
		set{ this._moveType.Value = (int)value;}
	}
    internal BATTLE_TYPE battleType
	{
		get{ return (BATTLE_TYPE)this._battleType.Value;}
		set{ this._battleType.Value = (int)value;}
	}
    internal GENDER_TYPE genderType
	{
		get{ return (GENDER_TYPE)this._genderType.Value;}
		set{ this._genderType.Value = (int)value;}
	}
	internal float attackSpeed
	{
		get{ return this._attackSpeed.Value;}
		set{ this._attackSpeed.Value = value;}
	}
	internal float moveSpeed
	{
		get{ return this._moveSpeed.Value;}
		set{ this._moveSpeed.Value = value;}
	}
	internal float shotSpeed
	{
		get{ return this._shotSpeed.Value;}
		set{ this._shotSpeed.Value = value;}
	}
	internal float firstautoSkill
	{
		get{ return this._firstautoSkill.Value;}
		set{ this._firstautoSkill.Value = value;}
	}
	internal float autoSkill
	{
		get{ return this._autoSkill.Value;}
		set{ this._autoSkill.Value = value;}
	}
	internal float criticalRate
	{
		get{ return this._criticalRate.Value;}
		set{ this._criticalRate.Value = value;}
	}
	internal float guardRate
	{
		get{ return this._guardRate.Value;}
		set{ this._guardRate.Value = value;}
	}
    internal int guardBonus
	{
		get{ return this._guardBonus.Value;}
		set{ this._guardBonus.Value = value;}
	}
	internal float bodyRadius
	{
		get{ return this._bodyRadius.Value;}
		set{ this._bodyRadius.Value = value;}
	}
	internal float attackRadius
	{
		get{ return this._attackRadius.Value;}
		set{ this._attackRadius.Value = value;}
	}
    internal long attackFlag
	{
		get{ return this._attackFlag.Value;}
		set{ this._attackFlag.Value = value;}
	}
	internal int weakFlag
	{
		get{ return this._weakFlag.Value;}
		set{ this._weakFlag.Value = value;}
	}
	internal float defphysics
	{
		get{ return this._defphysics.Value;}
		set{ this._defphysics.Value = value;}
	}
	internal float defmagic
	{
		get{ return this._defmagic.Value;}
		set{ this._defmagic.Value = value;}
	}
	internal int atvSkillID
	{
		get{ return this._atvSkillID.Value;}
		set{ this._atvSkillID.Value = value;}
	}
	internal int skillCost
	{
		get{ return this._skillCost.Value;}
		set{ this._skillCost.Value = value;}
	}
	internal float skillparam0
	{
		get{ return this._skillparam0.Value;}
		set{ this._skillparam0.Value = value;}
	}
	internal float skillparam1
	{
		get{ return this._skillparam1.Value;}
		set{ this._skillparam1.Value = value;}
	}
	internal float skillparam2
	{
		get{ return this._skillparam2.Value;}
		set{ this._skillparam2.Value = value;}
	}
	internal float skillparam3
	{
		get{ return this._skillparam3.Value;}
		set{ this._skillparam3.Value = value;}
	}
	internal float skillparam4
	{
		get{ return this._skillparam4.Value;}
		set{ this._skillparam4.Value = value;}
	}
	internal float skillparam5
	{
		get{ return this._skillparam5.Value;}
		set{ this._skillparam5.Value = value;}
	}
	internal float skillparam6
	{
		get{ return this._skillparam6.Value;}
		set{ this._skillparam6.Value = value;}
	}
	internal long skillflag
	{
		get{ return this._skillflag.Value;}
		set{ this._skillflag.Value = value;}
	}
	internal int iparam0
	{
		get{ return this._iparam0.Value;}
		set{ this._iparam0.Value = value;}
	}
	internal string skillText
	{
		get{ return this._skillText.Value;}
		set{ this._skillText.Value = value;}
	}
	internal int pattern0
	{
		get{ return this._pattern0.Value;}
		set{ this._pattern0.Value = value;}
	}
	internal int pattern1
	{
		get{ return this._pattern1.Value;}
		set{ this._pattern1.Value = value;}
	}
	internal int pattern2
	{
		get{ return this._pattern2.Value;}
		set{ this._pattern2.Value = value;}
	}
	internal int pattern3
	{
		get{ return this._pattern3.Value;}
		set{ this._pattern3.Value = value;}
	}
	internal int pattern4
	{
		get{ return this._pattern4.Value;}
		set{ this._pattern4.Value = value;}
	}
	internal int pattern5
	{
		get{ return this._pattern5.Value;}
		set{ this._pattern5.Value = value;}
	}
	internal int pattern6
	{
		get{ return this._pattern6.Value;}
		set{ this._pattern6.Value = value;}
	}
	internal int pattern7
	{
		get{ return this._pattern7.Value;}
		set{ this._pattern7.Value = value;}
	}
	internal int pattern8
	{
		get{ return this._pattern8.Value;}
		set{ this._pattern8.Value = value;}
	}
	/// <summary>
	/// makeExAttackPatternList replaces this list with a new object, so a reference taken before
	/// PostCharaCreate or CreatePlayer finishes is left pointing at the old list.
	/// </summary>
	internal List<BattleBossPattern> getListPattern()
	{
		return this._listPattern;
	}
	/// <summary>
	/// Copies the elements into the existing list rather than keeping the argument. Passing the
	/// list that getListPattern returned clears it first and so leaves it empty; a null argument
	/// throws at ForEach.
	/// </summary>
	internal void setListPattern( List<BattleBossPattern> list )
	{
		this._listPattern.Clear();
		list.ForEach( p=>{
			this._listPattern.Add(p);
		});
	}
	/// <summary>
	/// CreatePlayer, CreateByID and addSubAbility each swap in a new list object, so a reference
	/// taken before creation ends is left pointing at the old list.
	/// </summary>
	internal List<skillParameter> getListSkill()
	{
		return this._listSkill;
	}
	/// <summary>
	/// Same copy rules as setListPattern. Nothing is rebuilt here: until setupAbilityFlag runs
	/// again, the ability bits and work lists still describe the previous skills.
	/// </summary>
	internal void setListSkill( List<skillParameter> list )
	{
		this._listSkill.Clear();
		list.ForEach( param=>{
			this._listSkill.Add(param);
		});
	}
	/// <summary>
	/// Set only when the weapon's skill exists and has an ability other than NONE; CreateByID
	/// resets it to null.
	/// </summary>
	internal skillParameter WeaponSkillParam
	{
		get{ return this._WeaponSkillParam;}
		set{ this._WeaponSkillParam = value;}
	}
	internal weaponParameter WeaponParam
	{
		get{ return this._weaponParameter;}
		set{ this._weaponParameter = value;}
	}
	internal int weaponID
	{
		get{ return this._weaponID.Value;}
		set{ this._weaponID.Value = value;}
	}
	internal int weaponLV
	{
		get{ return this._weaponLV.Value;}
		set{ this._weaponLV.Value = value;}
	}
	internal string modelName
	{
		get{ return this._modelName.Value;}
		set{ this._modelName.Value = value;}
	}
	internal int motionID
	{
		get{ return this._motionID.Value;}
		set{ this._motionID.Value = value;}
	}
	internal int effectFlag
	{
		get{ return this._effectFlag.Value;}
		set{ this._effectFlag.Value = value;}
	}
	internal string SPMotionName
	{
		get{ return this._SPMotionName.Value;}
		set{ this._SPMotionName.Value = value;}
	}
	internal string SPChargeMotionName
	{
		get{ return this._SPChargeMotionName.Value;}
		set{ this._SPChargeMotionName.Value = value;}
	}
	internal float SPChargeTime
	{
		get{ return this._SPChargeTime.Value;}
		set{ this._SPChargeTime.Value = value;}
	}
	internal long Aparam
	{
		get{ return this._Aparam.Value;}
		set{ this._Aparam.Value = value;}
	}
	internal float revision
	{
		get{ return this._revision.Value;}
		set{ this._revision.Value = value;}
	}
	internal float CRIrevision
	{
		get{ return this._CRIrevision.Value;}
		set{ this._CRIrevision.Value = value;}
	}
	internal int atknumber
	{
		get{ return this._atknumber.Value;}
		set{ this._atknumber.Value = value;}
	}
	internal int CRInumber
	{
		get{ return this._CRInumber.Value;}
		set{ this._CRInumber.Value = value;}
	}
	internal float skillAtkRate
	{
		get{ return this._skillAtkRate.Value;}
		set{ this._skillAtkRate.Value = value;}
	}
	internal float skillMovRate
	{
		get{ return this._skillMovRate.Value;}
		set{ this._skillMovRate.Value = value;}
	}
	internal float skillDefRate
	{
		get{ return this._skillDefRate.Value;}
		set{ this._skillDefRate.Value = value;}
	}
	internal float chainStoryAtk
	{
		get{ return this._chainStoryAtk.Value;}
		set{ this._chainStoryAtk.Value = value;}
	}
	internal float statusAtk
	{
		get{ return this._statusAtk.Value;}
		set{ this._statusAtk.Value = value;}
	}
	internal float statusMov
	{
		get{ return this._statusMov.Value;}
		set{ this._statusMov.Value = value;}
	}
	internal float statusDef
	{
		get{ return this._statusDef.Value;}
		set{ this._statusDef.Value = value;}
	}
	internal float statusBodyRadius
	{
		get{ return this._statusBodyRadius.Value;}
		set{ this._statusBodyRadius.Value = value;}
	}
	internal float statusAtkRadius
	{
		get{ return this._statusAtkRadius.Value;}
		set{ this._statusAtkRadius.Value = value;}
	}
	internal int weaponGuardBonus
	{
		get{ return this._weaponGuardBonus.Value;}
		set{ this._weaponGuardBonus.Value = value;}
	}
	internal float weaponCriticalRate
	{
		get{ return this._weaponCriticalRate.Value;}
		set{ this._weaponCriticalRate.Value = value;}
	}
	/// <summary>
	/// CreateByID sets UseShield and HaveShield together, only for SHIELD jobs; a unit of any other
	/// job keeps whatever values it already held.
	/// </summary>
	internal bool UseShield
	{
		get{ return this._bUseShield;}
		set{ this._bUseShield = value;}
	}
	internal bool HaveShield
	{
		get{ return this._bHaveShield;}
		set{ this._bHaveShield = value;}
	}
	internal int ShieldLife
	{
		get{ return this._nShieldLife;}
		set{ this._nShieldLife = value;}
	}
	/// <summary>
	/// UpdateParam and update_ability dereference this without a null check, so it must be assigned
	/// before the first UpdateParam call.
	/// </summary>
	internal CharaBehavior myCharaBehavior
	{
		get{ return this._myCharaBehavior;}
		set{ this._myCharaBehavior = value;}
	}
	
	/// <summary>
	/// Ability checks throughout this class are turned off exactly when isHelper is true and
	/// isFriend is false. CreateByID clears these flags, so callers set them after it.
	/// </summary>
	internal bool isHelper = false;
	internal bool isFriend = false;
	internal bool isSPHelper = false;
	internal bool isRaidBoss = false;
	internal bool isPVPUnit = false;

	private	skillParameter		_WeaponSkillParam = null;
	private	weaponParameter		_weaponParameter = null;
	private	bool				_bUseShield = false;		//シールドを構えるかどうか
	private	bool				_bHaveShield = false;		//シールドを持っているかどうか
	/// <summary>
	/// Read only by the FlagUp condition; while it is null, FlagUp never passes.
	/// </summary>
	internal	CharaStatus		charaStat = null;
	private	bool				_bHaveAbilityAttackUp = false;
	private	bool				_bHaveAbilityMoveUp = false;
	private	bool				_bHaveAbilityDefenceUp = false;
	private CharaBehavior		_myCharaBehavior = null;
	/// <summary>
	/// Counts UpdateParam calls; 0 forces the first multiplier cache refresh.
	/// </summary>
	internal	int				_nUpdateCount = 0;

	/// <summary>
	/// Position works, one per Position skill, rebuilt by setupAbilityFlag; their products land in
	/// _abilityPositionData each update.
	/// </summary>
	private List<cAbilityPositionWork>			_abilityPositionList = new List<cAbilityPositionWork>();
	private sAbilityPositionPowerUpData			_abilityPositionData = new sAbilityPositionPowerUpData();

	/// <summary>
	/// Exposes the live list so party-level code can read the stacking buff values that
	/// update_ability and UpdateStackableBuff change.
	/// </summary>
	public List<_cAbilityStackablePartyBuff>	abilityStackableBuffList { get{ return _abilityStackableBuffList; } }
	private List<_cAbilityStackablePartyBuff>	_abilityStackableBuffList = new List<_cAbilityStackablePartyBuff>();

	/// <summary>
	/// One work per HitNormal skill. Unlike the ally skill list, these and the job-buff works are
	/// kept private.
	/// </summary>
	private	List<cAbilityHitNormalWork>			_abilityHitNormalList = new List<cAbilityHitNormalWork>();
	private	List<cAbilityJobBuffWork>			_abilityJobBuffList = new List<cAbilityJobBuffWork>();
	/// <summary>
	/// Exposes the live list; update_ability only counts each entry's _waitTime down and never
	/// raises it.
	/// </summary>
	public	List<cAbilityJobBuffWork>			allySkillBuffList { get{ return _allySkillBuffList; } }

	private List<cAbilityJobBuffWork>			_allySkillBuffList = new List<cAbilityJobBuffWork>();
	private sAbilityHitNormalPowerUpData		_abilityHitNormalData = new sAbilityHitNormalPowerUpData();

	/// <summary>
	/// The Plus variant keeps running sums per work, which update_ability adds into
	/// _abilityHitNormalPlusData.
	/// </summary>
	private List<cAbilityHitNormalPlusWork>		_abilityHitNormalPlusList = new List<cAbilityHitNormalPlusWork>();
	private sAbilityHitNormalPlusPowerUpData	_abilityHitNormalPlusData = new sAbilityHitNormalPlusPowerUpData();

	/// <summary>
	/// The _condition_ values stay neutral unless CreatePlayer finds this card's index in the
	/// battle condition list; defence multipliers below 1 and an extra critical above 0 count
	/// toward this flag.
	/// </summary>
	private		bool				_bBattleConditionPowerup = false;//バトルコンディション設定による強さ変更の有無
	private		float				_condition_attack = 1.0f;
	private		float				_condition_defphysics = 1.0f;
	private		float				_condition_defmagic = 1.0f;
	private		float				_condition_critical = 0.0f;
	private		float				_condition_movspeed = 1.0f;
	private		float				_condition_hp = 1.0f;

	/// <summary>
	/// Any damage type other than Skill counts as a normal hit, so critical hits raise the normal
	/// counter too. update_ability compares these counters against the snapshots in the HitNormal
	/// works.
	/// </summary>
	internal void			incAttackNum( eDamageType damageType)
	{
		this._nAttackNum++;
		if( damageType == eDamageType.Skill ){
			this._nSkillAttackNum++;
		}
		else{
			this._nNomalAttackNum++;
		}
	}


	public charaParameter getCharaParameter()
	{
		return this._CharaParameter;
	}
	public void setCharaParameter( charaParameter cp )
	{
		this._CharaParameter = cp;
	}

	/// <summary>
	/// Only the BOSS and BOSS2 move types count; every other value returns false.
	/// </summary>
	internal bool isBigBossType()
	{
		MOVE_TYPE moveType = this.moveType;

		if( moveType == MOVE_TYPE.BOSS || moveType == MOVE_TYPE.BOSS2 ){
			return true;
		}
		return false;
	}

	//アビリティ要素ビットフラグ設定
	internal void setupAbilityFlag()
	{
		// Clears every bit first, so abilities left over from an earlier skill list disappear even
		// for a helper that gets no new bits.
		this._abilityHaveFlag.SetAll(false);

		bool bOK = false;
		// A helper that is not a friend skips the bit-setting, so every lookup returns null for it
		// and all work lists below come out empty.
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				this._listSkill.ForEach(skillParam => {
					int did = (int)skillParam.ability;

					// Skips any ability value of 71 or more, so an out-of-range ability is
					// silently ignored instead of throwing.
					if( did < 71 ){
						this._abilityHaveFlag.Set( did, true );
					}
				});
			}
		}

		// These three booleans let the GetAbility* rate methods skip the skill loop when no
		// relevant type is present. The move set leaves out the target-based types (TargetCID,
		// TargetCategory, FlagKiller) and the mana and group types; the defence set leaves out
		// only the mana and group types.
		this._bHaveAbilityAttackUp = false;
		this._bHaveAbilityMoveUp = false;
		this._bHaveAbilityDefenceUp = false;
		if( this._abilityHaveFlag.Get((int)ABILITY_TYPE.LowHP) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.HighHP) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.FullHP) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.BossBattle) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetCID) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetCategory) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetStage) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetEneset) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetRaidID) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.Always) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.FlagKiller) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.FlagUp) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.BugManaAttack) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.ManaAttack) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.GroupAttackBuff) == true )
				this._bHaveAbilityAttackUp = true;

		if( this._abilityHaveFlag.Get((int)ABILITY_TYPE.LowHP) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.HighHP) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.FullHP) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.BossBattle) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetStage) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetEneset) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetRaidID) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.Always) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.FlagUp) == true )
				this._bHaveAbilityMoveUp = true;

		if( this._abilityHaveFlag.Get((int)ABILITY_TYPE.LowHP) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.HighHP) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.FullHP) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.BossBattle) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetCID) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetCategory) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetStage) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetEneset) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.TargetRaidID) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.Always) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.FlagKiller) == true ||
			this._abilityHaveFlag.Get((int)ABILITY_TYPE.FlagUp) == true )
				this._bHaveAbilityDefenceUp = true;

		// The position data is reset to neutral and the works are rebuilt, so each re-setup starts
		// with every position effect out of area.
		this._abilityPositionData.init();
		this._abilityPositionList.Clear();
		if( bOK == true && this._abilityHaveFlag.Get((int)ABILITY_TYPE.Position) == true ){	//位置に依存するアビリティチェック
			this._listSkill.ForEach(skillParam => {
				if( skillParam.ability == ABILITY_TYPE.Position ){
					cAbilityPositionWork work = new cAbilityPositionWork(skillParam);
					this._abilityPositionList.Add(work);
				}
			});
		}
		// Clearing before rebuilding keeps a second setup call from doubling the works. The same
		// holds for the job-buff, ally-buff and hit lists below.
		this._abilityStackableBuffList.Clear();
		if( bOK == true && this._abilityHaveFlag.Get((int)ABILITY_TYPE.WaveJobBuffStackable) == true ){
			this._listSkill.ForEach(skillParam => {
				if( skillParam.ability == ABILITY_TYPE.WaveJobBuffStackable ){
					_cAbilityStackablePartyBuff data = new _cAbilityStackablePartyBuff(skillParam);
					this._abilityStackableBuffList.Add(data);
				}
			});
		}

		this._abilityJobBuffList.Clear();
		if( bOK == true && this._abilityHaveFlag.Get((int)ABILITY_TYPE.AllyJobBuffSelf) == true ){
			this._listSkill.ForEach(skillParam => {
				if( skillParam.ability == ABILITY_TYPE.AllyJobBuffSelf ){
					cAbilityJobBuffWork data = new cAbilityJobBuffWork(skillParam);
					this._abilityJobBuffList.Add(data);
				}
			});
		}

		this._allySkillBuffList.Clear();
		if( bOK == true && this._abilityHaveFlag.Get((int)ABILITY_TYPE.AllySkillBuff) == true ){
			this._listSkill.ForEach(skillParam => {
				if( skillParam.ability == ABILITY_TYPE.AllySkillBuff ){
					cAbilityJobBuffWork data = new cAbilityJobBuffWork(skillParam);
					this._allySkillBuffList.Add(data);
				}
			});
		}

		// The total hit count is reset to 0 before the HitNormal works are made, so each work's
		// snapshot starts at 0.
		this._abilityHitNormalData.init();
		this._nAttackNum = 0;
		this._abilityHitNormalList.Clear();
		if( bOK == true && this._abilityHaveFlag.Get((int)ABILITY_TYPE.HitNormal) == true ){
			this._listSkill.ForEach(skillParam => {
				if( skillParam.ability == ABILITY_TYPE.HitNormal ){
					cAbilityHitNormalWork work = new cAbilityHitNormalWork(skillParam,this._nAttackNum);
					this._abilityHitNormalList.Add(work);
				}
			});
		}

		this._abilityHitNormalPlusData.init();
		this._abilityHitNormalPlusList.Clear();
		if( bOK == true && this._abilityHaveFlag.Get((int)ABILITY_TYPE.HitNormalPlus) == true ){
			this._listSkill.ForEach(skillParam => {
				if( skillParam.ability == ABILITY_TYPE.HitNormalPlus ){
					//アクティブ数計算
					int nAttackNum = this._nAttackNum;
					// param0 picks the counter: normal hits, skill hits, or the total for any
					// other value. update_ability uses the same choice.
					int ntype = (int)skillParam.param0;
					if( ntype == (int)SKILL_COUNT_TYPE.NORMAL ){
						nAttackNum = this._nNomalAttackNum;
					}
					else if( ntype == (int)SKILL_COUNT_TYPE.SKILL ){
						nAttackNum = this._nSkillAttackNum;
					}
					else{
						nAttackNum = this._nAttackNum;
					}

					cAbilityHitNormalPlusWork work = new cAbilityHitNormalPlusWork(skillParam,nAttackNum);
					this._abilityHitNormalPlusList.Add(work);
				}
			});
		}
	}


	/// <summary>
	/// Expands each skill with the sub skills it lists by ID, right after their parent. Example: [A
	/// with sub IDs 5 and 7, B] becomes [A, skill 5, skill 7, B], and IDs the skill table does not
	/// return are dropped. Sub skills are not expanded again, and unlike the lists built in
	/// CreatePlayer and CreateByID they are added without checking for ability NONE. Null or empty
	/// input leaves the list untouched; otherwise ref swaps in a new list object.
	/// </summary>
	private	void		addSubAbility( ref List<skillParameter> list )
	{
		if( list == null ){
			return;
		}
		int cnt = list.Count;
		if( cnt <= 0 ){
			return;
		}

		List<skillParameter> new_list = new List<skillParameter>();
		list.ForEach(sp =>{
			new_list.Add(sp);

			MemShuffle.ParamS_int[] arrSub = sp.sub;
			if( arrSub != null ){
				for(int i=0;i<arrSub.Length;i++ ){
					skillParameter sub_sp = DataManager.skill.get(arrSub[i].Value);
					if( sub_sp != null ){
						new_list.Add(sub_sp);
					}
				}
			}
		});

		list = new_list;
	}

	//---------------------------
	internal	void		CreatePlayer(CardInfo info, bool bHelper, bool bFriend, bool bNPC = false )
	{
		// Order matters here. CreateByID resets identity flags and stats, so the helper and friend
		// flags and the card index must come after it. Then hp and attack come from the card, the
		// skill list is built, sub skills are expanded, and ability bits are set up before
		// anything queries abilities.
		DebugUtils.Assert(info != null, "CardInfo is null");

		//キャラクターパラメータ設定（ベースでキャラデータからパラメータを初期化）
		CreateByID(info.ID, false );

		//友人/ヘルパーフラグ
		this.isHelper = bHelper;
		// The friend flag decides whether this unit's abilities work at all.
		this.isFriend = bFriend;
		this.isSPHelper = bNPC;

		//共通処理
		{
			//カードインデックス（これで一意な存在を示す）
			this.cardIndex = info.idx;
			// CreateByID left cardIndex at -1, so this check catches a card whose own idx is 0.
			DebugUtils.Assert(this.cardIndex != 0,"Invalid CardIndex was specified:" + this.cardIndex);

			// つづきのおはなし
			bool bStoryOK = true;
			// The follow-up story bonus is off in raid boss battles and for helpers that are not
			// friends.
			bool bRaidBoss = DataManager.battle.getBattleMode() == BattleMode.RaidBoss;
			if( bRaidBoss == true ){
				bStoryOK = false;
			}
			if( bStoryOK == true && this.isHelper == true && this.isFriend == false ){
				bStoryOK = false;
			}
			if( bStoryOK == true ){
				// The bonus applies only when the last played quest's digest lists this
				// character's cid in relation_id; it sets chainStoryAtk, which the attack formula
				// below multiplies in.
				daQuest quest = DataManager.quest;
				if( quest != null && quest.lastPlayedQuest != null ){
					//同じクエストなら続きのおはなしの必要キャラなら
					QuestDigest digest = quest.findDigest( quest.lastPlayedQuest.quest_id );
					if( digest != null ){
						int[] relation_id = digest.relation_id;
						if( relation_id != null ){
							for( int i=0;i<relation_id.Length;i++){
								if( this.cid == relation_id[i] ){
									// Example: card ATK 2000 with this 1.5 and a neutral condition
									// gives normalAtk = (int)(2000 * 1.5 * 1 * 0.1) = 300.
									this.chainStoryAtk = 1.5f;
									break;
								}
							}
						}
					}
				}
			}

			//バトルコンディション値取得
			daBattleCondition battleCondition = DataManager.battle.condition;
			if( battleCondition != null ){
				bool bUse = false;
				long idx = this.cardIndex;
				foreach(ParamS_long cid in battleCondition.idx)
				{
					if( idx == cid.Value )
					{
						bUse = true;
						break;
					}
				}
				if( bUse == true )
				{
					this._condition_attack = battleCondition.attack;
					this._condition_defphysics = battleCondition.defphysics;
					this._condition_defmagic = battleCondition.defmagic;
					this._condition_critical = battleCondition.critical;
					this._condition_movspeed = battleCondition.movspeed;
					this._condition_hp = battleCondition.hp;

					// A power-up is reported when attack, move or hp is above 1, critical is above
					// 0, or a defence multiplier is below 1.
					this._bBattleConditionPowerup = (
						this._condition_attack > 1.0f ||
						this._condition_defphysics < 1.0f ||
						this._condition_defmagic < 1.0f ||
						this._condition_critical > 0.0f ||
						this._condition_movspeed > 1.0f ||
						this._condition_hp > 1.0f
					);
				}
			}
		}
		{//コンディション値を適用する物で変更の必要があるもの
			// Scales the defence and move values that CreateByID copied from the character data.
			this.defphysics *= this._condition_defphysics;
			this.defmagic *= this._condition_defmagic;
			this.moveSpeed *= this._condition_movspeed;
		}

		//個別データ
		this.lv = info.lv;
		// hp comes from the card, not the character data, and hpMax matches it until the ability
		// hp multipliers further down.
		this.hp = (int)(info.HP * this._condition_hp);
		this.hpMax = this.hp;

		// The same 0.1 scale CreateByID uses on iniap; skillAtk starts equal to normalAtk and is
		// not touched by later scaling in ability_upskilling.
		this.normalAtk = (int)(info.ATK * chainStoryAtk * this._condition_attack * 0.1f);
		this.skillAtk = this.normalAtk;

		//武器生成
		int nWeaponID = info.weaponid;
		weaponParameter wp = DataManager.weapon.get(nWeaponID);
		this.WeaponParam = wp;

		// With no weapon, the skill ID is 0 and no weapon skill is added.
		int nWeaponSkillID = wp != null ? wp.skill : 0;

		//スキル生成
		if( info.skillid == null )
		{
			// A new list replaces whatever CreateByID left behind. The +1 capacity leaves room for
			// the weapon skill; IDs of 0 and skills with ability NONE are skipped.
			this._listSkill = new List<skillParameter>(1);
		}
		else
		{
			this._listSkill = new List<skillParameter>(info.skillid.Length+1);
			foreach( int skid in info.skillid )
			{
				if( skid == 0 ) continue;

				skillParameter skp = DataManager.skill.get(skid);
				if( skp != null ){
					if( skp.ability != ABILITY_TYPE.NONE ){
						this._listSkill.Add(skp);
					}
				}
			}
		}

		//生成した武器データからスキルアビリティに変更、追加する物の反映
		if( nWeaponSkillID != 0 )
		{
			// The weapon skill goes at the end of the list, so GetAbilityLast finds it before any
			// card skill of the same type.
			skillParameter skp = DataManager.skill.get(nWeaponSkillID);
			if( skp != null )
			{
				if( skp.ability != ABILITY_TYPE.NONE ){
					this.WeaponSkillParam = skp;
					this._listSkill.Add(skp);
				}
			}
		}

		//サポートアビリティ追加
		addSubAbility( ref this._listSkill );



		//武器ID、レベルを保持
		this.weaponID = nWeaponID;
		this.weaponLV = info.weaponlv;

		//アビリティ要素ビットフラグ設定
		setupAbilityFlag();

		//アビリティを使用するスキルアップ状態で調整
		ability_upskilling();

		//生成された武器のスキルアビリティ属性に合わせて変更
		skillParameter wpsk = DataManager.skill.get(nWeaponSkillID);
		// The weapon skill is fetched again here even when the ID is 0; only these six ability
		// types copy their flag bits into weaponFlag.
		if( wpsk != null )
		{
			if( wpsk.ability == ABILITY_TYPE.Bullet ||
				wpsk.ability == ABILITY_TYPE.HighCritical ||
				wpsk.ability == ABILITY_TYPE.CriticalFlag ||
				wpsk.ability == ABILITY_TYPE.ArtsFlag ||
				wpsk.ability == ABILITY_TYPE.ExtraFlag ||
				wpsk.ability == ABILITY_TYPE.CriticalRate
				)
			{
				this.weaponFlag = wpsk.flag;
			}
		}

		//プレイヤー情報として保持しているステータスから戦闘中変更されるデータを初期化
		this.weaponAtk = 10 * info.weaponAttack;

		// Each weapon guard point adds 10 to the guard bonus on top of the character's defbonus.
		// Example: weaponGuard 3 adds 30.
		this.weaponGuardBonus = 10 * info.weaponGuard;
		this.guardBonus += this.weaponGuardBonus;

		// Each weapon critical point adds 0.005; 20 points give 0.1. The condition critical is
		// added too, on top of anything ability_upskilling already added.
		this.weaponCriticalRate = 0.005f * info.weaponCritical;
		this.criticalRate += this.weaponCriticalRate + this._condition_critical;

		// GetAbilityList checks conditions now, at creation, with no target, so a stage, enemy-set
		// or raid skill raises max HP only if its condition already holds.
		List<skillParameter> listSkillStage = GetAbilityList(ABILITY_TYPE.TargetStage);
		List<skillParameter> listSkillEneset = GetAbilityList(ABILITY_TYPE.TargetEneset);
		List<skillParameter> listSkillRaid = GetAbilityList(ABILITY_TYPE.TargetRaidID);
		List<skillParameter> listSkillAlways = GetAbilityList(ABILITY_TYPE.Always);

		if( listSkillStage.Count > 0 ){
			listSkillStage.ForEach(skillStage => {
				// Each skill multiplies and truncates in turn. Example: hpMax 1000 with two skills
				// of param4 1.2 gives 1200, then 1440.
				this.hpMax = (int)(this.hpMax*skillStage.param4);
			});
			this.hp = this.hpMax;	//戦闘開始前なのでhpはそのまま
		}
		if( listSkillEneset.Count > 0 ){
			listSkillEneset.ForEach(skillEneset => {
				this.hpMax = (int)(this.hpMax*skillEneset.param4);
			});
			this.hp = this.hpMax;	//戦闘開始前なのでhpはそのまま
		}
		if( listSkillRaid.Count > 0 ){
			listSkillRaid.ForEach(skillRaid => {
				this.hpMax = (int)(this.hpMax*skillRaid.param4);
			});
			this.hp = this.hpMax;	//戦闘開始前なのでhpはそのまま
		}
		if( listSkillAlways.Count > 0 ){
			listSkillAlways.ForEach(skillAlways => {
				this.hpMax = (int)(this.hpMax*skillAlways.param4);
			});
			this.hp = this.hpMax;	//戦闘開始前なのでhpはそのまま
		}
		// Computed after the last hpMax change. If hpMax ended at 0, the value CreateByID computed
		// from the character's base HP stays.
		if( this.hpMax != 0 )
			this.inv_hpMax = 1.0f / this.hpMax;
		
		//スーパー召喚獣補正
		if( DataManager.raid.useSuperSoul == true ){
			if( DataManager.battle.raidAttackUp > 1.0f ){
				if( DataManager.battle.getBattleMode() == BattleMode.RaidBoss ){
					this.skillAtkRate = DataManager.battle.raidAttackUp;
				}
			}
		}

		//EXパターンを生成
		this.makeExAttackPatternList();

		//ガードスキル
		this.initHealerParam();
	}
	/// <summary>
	/// Reads the raw bit only; unlike the GetAbility lookups, this ignores the helper rule and the
	/// ability conditions.
	/// </summary>
	internal	bool		haveAbility( ABILITY_TYPE ab )
	{
		return this._abilityHaveFlag.Get((int)ab);
	}

	/// <summary>
	/// Always builds a new list from the nine pattern IDs in order. Zero IDs and IDs the boss
	/// pattern table does not return are skipped, so the list can be empty.
	/// </summary>
	void	makeExAttackPatternList()
	{
		this._listPattern = new List<BattleBossPattern>();

		int[] work = new int[]{
			this.pattern0,
			this.pattern1,
			this.pattern2,
			this.pattern3,
			this.pattern4,
			this.pattern5,
			this.pattern6,
			this.pattern7,
			this.pattern8,
		};

		foreach(int pat in work){
			if( pat != 0 ){
				BattleBossPattern bbp = DataManager.bossparameter.getBossPattern(pat);
				if( bbp != null ){
					this._listPattern.Add(bbp);
				}
			}
		}
	}

	//---------------------------
	internal	void		CreateEnemy(EnemyInfo info)
	{
		// CreateByID is called with skill setup on, so the enemy's ability list comes from the
		// character data rather than from EnemyInfo.
		DebugUtils.Assert(info != null, "EnemyInfo is null");
		
		//キャラクターパラメータ設定（ベースでキャラデータからパラメータを初期化）
		CreateByID(info.eneid, true);

		DebugUtils.Assert( info.attack > 0, "[EnemyID:"+this.cid+"] Attack rate setting is invalid! =>"+info.attack+Text.Get("PanelDownload_877") );
		// info.attack is a percentage. Example: normalAtk 300 with attack 150 gives 450.
		this.normalAtk = (int)(this.normalAtk * ( info.attack / 100.0f));

		DebugUtils.Assert( info.hp > 0, "[EnemyID:"+this.cid+"] HP Setting is Invalid! =>"+info.hp+Text.Get("PanelDownload_877") );
		// hp is scaled as a percentage the same way, then hpMax follows it.
		this.hp = (int)(this.hp * ( info.hp / 100.0f));
		this.hpMax = this.hp;

		//難易度による強さ関係の補正
		float rule_power = DataManager.battle.rule != null ? DataManager.battle.rule.strength : 1f;
		this.normalAtk = (int)(this.normalAtk * rule_power);
		// skillAtk is set only after both attack scalings, so it matches the final normalAtk.
		this.skillAtk = this.normalAtk;
		this.hp = (int)(this.hp * rule_power);
		this.hpMax = this.hp;

		// Guard bonus scales with difficulty too, truncated to int.
		this.guardBonus = (int)(this.guardBonus * rule_power);

		//武器生成 ( id:1 : 素手 - 無武器 を仕様(charaParameter CreateByID での生成による)
		weaponParameter wp = DataManager.weapon.get(_CharaParameter.weaponid);
		this.WeaponParam = wp;

		//生成した武器データからスキルアビリティに変更、追加する物の反映
		int nWeaponSkillID = wp != null ? wp.skill : 0;
		if( nWeaponSkillID != 0 )
		{
			skillParameter skp = DataManager.skill.get(nWeaponSkillID);
			if( skp != null )
			{
				if( skp.ability != ABILITY_TYPE.NONE ){
					this.WeaponSkillParam = skp;
					// Added after the skill list CreateByID built, so it ends up after the
					// character's own ability skills.
					this._listSkill.Add(skp);
				}
			}
		}

		//武器補正対応
		this.weaponGuardBonus = 0;		//敵は外部パラメータであがる
		this.weaponCriticalRate = 0f;	//敵は外部パラメータであがる

		//レイド専用最大体力値の引き継ぎ
		if( info.hpCrnt >= 0 && info.hpMax > 0 )
		{
			this.hp = info.hpCrnt;
			this.hpMax = info.hpMax;

			this.isRaidBoss = true;	//レイド最終戦。バトル前演出にくるくるを出す
		}

		// Recomputed because hpMax may have changed by scaling or by raid carry-over.
		if( this.hpMax != 0 )
			this.inv_hpMax = 1.0f / this.hpMax;

		//共通後処理
		this.PostCharaCreate();
	}


	/// <summary>
	/// Sub skills are added before setupAbilityFlag so they get bits and works, and
	/// ability_upskilling runs after it because its lookups are gated on those bits. Calling this
	/// twice expands sub skills again from the already expanded list.
	/// </summary>
	public	void	PostCharaCreate()
	{
		//サポートアビリティ追加
		addSubAbility( ref this._listSkill );

		//アビリティ要素ビットフラグ設定
		setupAbilityFlag();

		//アビリティを使用するスキルアップ状態で調整
		ability_upskilling();

		//ガードスキル
		this.initHealerParam();

		//EXパターンを生成
		this.makeExAttackPatternList();
	}

	//アビリティを使用するスキルアップ状態で調整
	private	void	ability_upskilling()
	{
		// Takes the enabled FastAttack skill with the largest param1. param0 replaces attackSpeed
		// outright, and param1 scales normalAtk but not skillAtk.
		skillParameter skill_fastattack = GetAbility_Param1(ABILITY_TYPE.FastAttack, (CharaBehavior)null, true);
		if( skill_fastattack != null ){
			this.attackSpeed = skill_fastattack.param0;
			this.normalAtk = (int)(this.normalAtk * skill_fastattack.param1);
		}
		// A Bullet skill's param1 replaces shotSpeed only when it is non-zero, so a zero keeps the
		// character's own speed.
		skillParameter skill_bulletspeed = GetAbility_Param1(ABILITY_TYPE.Bullet, (CharaBehavior)null, true);
		if( skill_bulletspeed != null ){
			if( Mathf.Abs(skill_bulletspeed.param1) > float.Epsilon ){
				this.shotSpeed = skill_bulletspeed.param1;
			}
		}
		//クリティカル率加算
		List<skillParameter> listCriRate = GetAbilityList(ABILITY_TYPE.CriticalRate);
		if( listCriRate.Count > 0 )
		{
			float crate = 0;
			long af = 0;
			listCriRate.ForEach(sp =>{
				af = af | sp.flag;
				if( crate < sp.param0 ){
					crate = sp.param0;
				}
			});
			this.attackFlag = this.attackFlag | af;
			this.criticalRate += crate;
		}

		// The skill is picked by the largest param1, while the cost cut comes from its param0. The
		// result is floored at 1. Example: cost 5 with param0 3 gives 2, and with param0 7 gives
		// 1.
		skillParameter skill_coinsave = GetAbility_Param1(ABILITY_TYPE.SpCostdown, (CharaBehavior)null, true);
		if( skill_coinsave != null ){
			int cost = (int)skill_coinsave.param0;
			int new_cost = (this.skillCost - cost);
			if( new_cost <= 0 ){
				new_cost = 1;
			}
			this.skillCost = new_cost;
		}
	}

	/// <summary>
	/// Copy type for handing healer values in and out; changing a copy does nothing until
	/// setHealerParam.
	/// </summary>
	public struct sHealerParam
	{
		internal float _healRadius;
		internal float _healSpeed;
		internal float _healRate;
		internal long _healFlag;
	}

	/// <summary>
	/// Resets to defaults first, so calling this again does not stack StrengthHealer bonuses.
	/// </summary>
	private	void	initHealerParam()
	{
		this._healerParam._healRadius = 3.5f;
		this._healerParam._healSpeed = 1.0f;
		this._healerParam._healRate = 1.0f;
		this._healerParam._healFlag = 0;
		// Only HEALER jobs get StrengthHealer effects. param0 is an absolute radius, applied as an
		// offset from 3.5: one skill with 5 gives 5, and a second with 4.5 gives 6.0. param1 and
		// param2 multiply the rate and speed, and the flags are ORed.
		if( this.jobType == JOB_TYPE.HEALER ){
			List<skillParameter> listSkillHealer = GetAbilityList(ABILITY_TYPE.StrengthHealer);
			listSkillHealer.ForEach( skillHealer => {
				float range = skillHealer.param0 - 3.5f;
				this._healerParam._healRadius += range;

				this._healerParam._healRate *= skillHealer.param1;
				this._healerParam._healSpeed *= skillHealer.param2;
				this._healerParam._healFlag = this._healerParam._healFlag | skillHealer.flag;
			});
		}
	}

	//バトルプレイヤー、エネミーの共通コンストラクト処理
	internal	void		CreateByID( int chara_id, bool bInitSkill )
	{
		// The shared base for players and enemies. It overwrites nearly every stat and resets the
		// identity flags, so callers must set anything card-specific afterwards.
		charaParameter cp = DataManager.chara.get(chara_id);
		DebugUtils.Assert(cp != null, "charaParameter not found! ID:" + chara_id);
		this._CharaParameter = cp;

		// Card index and friend/helper flags are reset here; CreatePlayer sets them again after
		// this call.
		this.cardIndex = -1;
		this.isHelper = false;
		this.isFriend = false;
		this.isSPHelper = false;

		this.dispName = cp.name;
		this.cid = cp.cid;
		this.hpflag = cp.hpflag;
		this.jobType = (JOB_TYPE)cp.jobtype;
		this.moveType = (MOVE_TYPE)cp.movetype;
		this.battleType = (BATTLE_TYPE)cp.battletype;
		this.genderType = (GENDER_TYPE)cp.gender;
		this.attackSpeed = cp.atkspeed;
		this.moveSpeed = cp.movspeed;
		this.shotSpeed = cp.shotspeed;
		this.firstautoSkill = cp.firstautoskill;
		this.autoSkill = cp.autoskill;
		this.criticalRate = cp.critical;
		this.guardRate = cp.guard;
		this.guardBonus = cp.defbonus;
		this.bodyRadius = cp.bodyrange;
		this.attackRadius = cp.atkrange;
		this.attackFlag = cp.attackflag;
		this.weakFlag = cp.weakflag;
		this.defphysics = cp.defphysics;
		this.defmagic = cp.defmagic;
		// Entry 0 of skillid is the active skill, so the master data must give a non-null skillid
		// with at least one element; the rest are ability skills read below.
		this.atvSkillID = cp.skillid[0];
		this.skillCost = cp.skill_cost;
		this.skillparam0 = cp.skillparam0;
		this.skillparam1 = cp.skillparam1;
		this.skillparam2 = cp.skillparam2;
		this.skillparam3 = cp.skillparam3;
		this.skillparam4 = cp.skillparam4;
		this.skillparam5 = cp.skillparam5;
		this.skillparam6 = cp.skillparam6;
		this.skillflag = cp.skillflag;
		this.iparam0 = cp.iparam0;
		this.skillText = cp.sptext;
		this.pattern0 = cp.pattern0;
		this.pattern1 = cp.pattern1;
		this.pattern2 = cp.pattern2;
		this.pattern3 = cp.pattern3;
		this.pattern4 = cp.pattern4;
		this.pattern5 = cp.pattern5;
		this.pattern6 = cp.pattern6;
		this.pattern7 = cp.pattern7;
		this.pattern8 = cp.pattern8;
		this.modelName = cp.model_name;
		this.motionID = cp.motionid;
		this.effectFlag = cp.effectid;
		this.SPMotionName = cp.spmotname;
		this.SPChargeMotionName = cp.chargemotion;
		this.SPChargeTime = cp.charge;

		// Base attack is a tenth of iniap, truncated; skillAtk starts equal to it.
		this.normalAtk = (int)(cp.iniap * 0.1f);
		this.skillAtk = this.normalAtk;
		this.weaponAtk = 0;
		this.weaponFlag = 0;
		this.hp = cp.inihp;
		this.hpMax = cp.inihp;
		// Reset to 0 first so a zero inihp leaves no stale reciprocal from an earlier setup.
		this.inv_hpMax = 0.0f;
		if( this.hpMax != 0 )
			this.inv_hpMax = 1.0f / this.hpMax;

		this.weaponID = cp.weaponid;
		this.weaponLV = 1;
		this.lv = 1;
		this.WeaponSkillParam = null;
		this.WeaponParam = null;
		this.weaponGuardBonus = 0;
		this.weaponCriticalRate = 0f;

		this.Aparam = cp.Aparam;
		this.revision = cp.revision;
		this.CRIrevision = cp.CRIrevision;
		this.atknumber = cp.atknumber;
		this.CRInumber = cp.CRInumber;
		// Zero multipliers and hit counts are replaced by 1 so they stay neutral; negative values
		// are kept as given.
		if( Mathf.Abs(this.revision) <= float.Epsilon ){
			this.revision = 1.0f;
		}
		if( Mathf.Abs(this.CRIrevision) <= float.Epsilon ){
			this.CRIrevision = 1.0f;
		}
		if( this.atknumber == 0 ){
			this.atknumber = 1;
		}
		if( this.CRInumber == 0 ){
			this.CRInumber = 1;
		}

		//スキル生成(先頭はアクティブスキル)
		if( bInitSkill == true && cp.skillid != null ){
			int cnt = cp.skillid.Length - 1;
			this._listSkill = new List<skillParameter>(4);
			for( int i=0;i<cnt;i++ ){
				int skid = cp.skillid[i+1];
				if( skid != 0 ){
					skillParameter skp = DataManager.skill.get(skid);
					if( skp != null && skp.ability != ABILITY_TYPE.NONE ){
						this._listSkill.Add(skp);
					}
				}
			}
			setupAbilityFlag();
		}

		//シールド装備
		if( this.jobType == JOB_TYPE.SHIELD ){
			weaponParameter shield = DataManager.weapon.get(cp.weaponid2);
			if( shield != null ){
				this.UseShield = true;
				this.HaveShield = true;
				this.ShieldLife = 1;
			}
			else if( cp.is_enemy ){
				weaponParameter wp = DataManager.weapon.get(cp.weaponid);
				if( wp != null ){
					this.UseShield = true;
					this.HaveShield = true;
					this.ShieldLife = 1;
				}
			}
		}
	}

	//アビリティデータ取得
	internal skillParameter GetAbility( ABILITY_TYPE type, CharaBehavior target = null )
	{
		// The bit check is a quick rejection before the list scan; a missing bit means the type is
		// absent or this is a non-friend helper.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				// Returns the first skill in list order whose condition holds for the given
				// target; a null target makes target-based types fail.
				foreach( skillParameter skillParam in this._listSkill ){
					if( skillParam.ability == type && IsEnableAbility(skillParam, target) ){
						return skillParam;
					}
				}
			}
		}

		return null;
	}
	//アビリティデータ取得(最後に見つた条件合致のスキルを求める)
	internal skillParameter GetAbilityLast( ABILITY_TYPE type, CharaBehavior target )
	{
		// Same rules as GetAbility but scans from the end, so for [card skill, weapon skill] of
		// one type it returns the weapon skill if both are enabled.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				for(int i=this._listSkill.Count-1;i>=0;i--)
				{
					skillParameter skillParam = this._listSkill[i];
					if( skillParam.ability == type && IsEnableAbility(skillParam, target) ){
						return skillParam;
					}
				}
			}
		}

		return null;
	}
	//アビリティデータ取得
	internal skillParameter GetAbility( ABILITY_TYPE type, ATTACK_FLAG flag )
	{
		// Also requires the skill's flag to match the given ATTACK_FLAG. Conditions are checked
		// with a null target, so TargetCID, TargetCategory and FlagKiller never match here.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				foreach( skillParameter skillParam in this._listSkill ){
					if( skillParam.ability == type && Constants.GetAttackFlag( skillParam.flag, flag ) && IsEnableAbility(skillParam,null) ){
						return skillParam;
					}
				}
			}
		}

		return null;
	}
	//アビリティデータ取得(最後に見つた条件合致のスキルを求める)
	internal skillParameter GetAbilityLast( ABILITY_TYPE type, ATTACK_FLAG flag )
	{
		// Reverse-order twin of the flag lookup above; the last matching skill wins.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				for(int i=this._listSkill.Count-1;i>=0;i--)
				{
					skillParameter skillParam = this._listSkill[i];
					if( skillParam.ability == type && Constants.GetAttackFlag( skillParam.flag, flag ) && IsEnableAbility(skillParam,null) ){
						return skillParam;
					}
				}
			}
		}

		return null;
	}

	//アビリティデータ取得(パラメータ0で比較)
	internal skillParameter GetAbility_Param0( ABILITY_TYPE type, CharaBehavior target = null, bool bHigh = true )
	{
		// Among enabled skills of the type, picks by param0. With bHigh true, a later skill
		// replaces the current one when its param0 is greater or equal, so ties go to the later
		// skill; with bHigh false, only a strictly smaller value replaces it. Example: [0.2, 0.5,
		// 0.5] with bHigh true returns the third.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		skillParameter ret = null;
		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				this._listSkill.ForEach(skillParam =>{
					if( skillParam.ability == type && IsEnableAbility(skillParam, target) ){
						if( ret == null || ( skillParam.param0 >= ret.param0 ) == bHigh ){
							ret = skillParam;
						}
					}
				});
			}
		}

		return ret;
	}
	//アビリティデータ取得(パラメータ0で比較)
	internal skillParameter GetAbility_Param0( ABILITY_TYPE type, ATTACK_FLAG flag, bool bHigh = true )
	{
		// Same param0 choice as above, limited to skills whose flag matches and whose condition
		// holds with no target.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		skillParameter ret = null;
		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				this._listSkill.ForEach(skillParam =>{
					if( skillParam.ability == type && Constants.GetAttackFlag( skillParam.flag, flag ) && IsEnableAbility(skillParam,null) ){
						if( ret == null || ( skillParam.param0 >= ret.param0 ) == bHigh ){
							ret = skillParam;
						}
					}
				});
			}
		}

		return ret;
	}

	//アビリティデータ取得(パラメータ1で比較)
	internal skillParameter GetAbility_Param1( ABILITY_TYPE type, CharaBehavior target = null, bool bHigh = true )
	{
		// Same selection rule as GetAbility_Param0 but comparing param1; ability_upskilling relies
		// on this for FastAttack, Bullet and SpCostdown.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		skillParameter ret = null;
		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				this._listSkill.ForEach(skillParam =>{
					if( skillParam.ability == type && IsEnableAbility(skillParam, target) ){
						if( ret == null || ( skillParam.param1 >= ret.param1 ) == bHigh ){
							ret = skillParam;
						}
					}
				});
			}
		}

		return ret;
	}
	//アビリティデータ取得(パラメータ1で比較)
	internal skillParameter GetAbility_Param1( ABILITY_TYPE type, ATTACK_FLAG flag, bool bHigh )
	{
		// Flag-filtered param1 selection; unlike the target overload, bHigh has no default.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		skillParameter ret = null;
		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				this._listSkill.ForEach(skillParam =>{
					if( skillParam.ability == type && Constants.GetAttackFlag( skillParam.flag, flag ) && IsEnableAbility(skillParam,null) ){
						if( ret == null || ( skillParam.param1 >= ret.param1 ) == bHigh ){
							ret = skillParam;
						}
					}
				});
			}
		}

		return ret;
	}

	//アビリティデータ取得(パラメータ2で比較)
	internal skillParameter GetAbility_Param2( ABILITY_TYPE type, CharaBehavior target, bool bHigh )
	{
		// Same selection rule on param2 with a target; ties again favour the later skill when
		// bHigh is true.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		skillParameter ret = null;
		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				this._listSkill.ForEach(skillParam =>{
					if( skillParam.ability == type && IsEnableAbility(skillParam, target) ){
						if( ret == null || ( skillParam.param2 >= ret.param2 ) == bHigh ){
							ret = skillParam;
						}
					}
				});
			}
		}

		return ret;
	}
	//アビリティデータ取得(パラメータ2で比較)
	internal skillParameter GetAbility_Param2( ABILITY_TYPE type, ATTACK_FLAG flag, bool bHigh )
	{
		// Flag-filtered param2 selection with the null-target condition check.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		skillParameter ret = null;
		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				this._listSkill.ForEach(skillParam =>{
					if( skillParam.ability == type && Constants.GetAttackFlag( skillParam.flag, flag ) && IsEnableAbility(skillParam,null) ){
						if( ret == null || ( skillParam.param2 >= ret.param2 ) == bHigh ){
							ret = skillParam;
						}
					}
				});
			}
		}

		return ret;
	}

	//アビリティデータ取得(パラメータ3で比較)
	internal skillParameter GetAbility_Param3( ABILITY_TYPE type, CharaBehavior target, bool bHigh )
	{
		// Same selection rule on param3 with a target.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		skillParameter ret = null;
		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				this._listSkill.ForEach(skillParam =>{
					if( skillParam.ability == type && IsEnableAbility(skillParam, target) ){
						if( ret == null || ( skillParam.param3 >= ret.param3 ) == bHigh ){
							ret = skillParam;
						}
					}
				});
			}
		}

		return ret;
	}
	//アビリティデータ取得(パラメータ3で比較)
	internal skillParameter GetAbility_Param3( ABILITY_TYPE type, ATTACK_FLAG flag, bool bHigh )
	{
		// Flag-filtered param3 selection.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		skillParameter ret = null;
		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				this._listSkill.ForEach(skillParam =>{
					if( skillParam.ability == type && Constants.GetAttackFlag( skillParam.flag, flag ) && IsEnableAbility(skillParam,null) ){
						if( ret == null || ( skillParam.param3 >= ret.param3 ) == bHigh ){
							ret = skillParam;
						}
					}
				});
			}
		}

		return ret;
	}

	//アビリティデータ取得(パラメータ4で比較)
	internal skillParameter GetAbility_Param4( ABILITY_TYPE type, CharaBehavior target, bool bHigh )
	{
		// Same selection rule on param4 with a target.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		skillParameter ret = null;
		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				this._listSkill.ForEach(skillParam =>{
					if( skillParam.ability == type && IsEnableAbility(skillParam, target) ){
						if( ret == null || ( skillParam.param4 >= ret.param4 ) == bHigh ){
							ret = skillParam;
						}
					}
				});
			}
		}

		return ret;
	}
	//アビリティデータ取得(パラメータ4で比較)
	internal skillParameter GetAbility_Param4( ABILITY_TYPE type, ATTACK_FLAG flag, bool bHigh )
	{
		// Flag-filtered param4 selection.
		if( this._abilityHaveFlag.Get((int)type) == false ){
			return null;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		skillParameter ret = null;
		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				this._listSkill.ForEach(skillParam =>{
					if( skillParam.ability == type && Constants.GetAttackFlag( skillParam.flag, flag ) && IsEnableAbility(skillParam,null) ){
						if( ret == null || ( skillParam.param4 >= ret.param4 ) == bHigh ){
							ret = skillParam;
						}
					}
				});
			}
		}

		return ret;
	}

	//アビリティデータ取得(スキル一覧を返す。参照用)
	internal List<skillParameter>	GetAbilityList( ABILITY_TYPE type )
	{
		// Always returns a new list, empty when the bit is missing or the helper rule fails, so
		// callers may change it without touching _listSkill. Conditions are checked with no
		// target.
		List<skillParameter> ret = new List<skillParameter>(4);

		if( this._abilityHaveFlag.Get((int)type) == false ){
			return ret;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		if( bOK == true ){
			if( this._listSkill.Count > 0 ){
				this._listSkill.ForEach(skillParam =>{
					if( skillParam.ability == type && IsEnableAbility(skillParam, null) ){
						ret.Add(skillParam);
					}
				});
			}
		}

		return ret;
	}

	//アビリティ発動条件確認
	private	bool	IsEnableAbility( skillParameter skill, CharaBehavior target )
	{
		// Decides whether one skill's trigger holds right now. Types with no case below count as
		// enabled.
		bool bResult = false;

		switch(skill.ability)
		{
		case ABILITY_TYPE.LowHP:
			// hp times the stored reciprocal of hpMax. Example: hp 300 of 1000 gives 0.3, which
			// passes LowHP at param0 0.3. With inv_hpMax 0 the rate is 0, so LowHP passes for any
			// non-negative param0.
			float hpRate = (float)this.hp * this.inv_hpMax;
			if( hpRate <= skill.param0 )
			{
				bResult = true;
			}
			break;
		case ABILITY_TYPE.HighHP:
			float hpRate2 = (float)this.hp * this.inv_hpMax;
			if( hpRate2 >= skill.param0 )
			{
				bResult = true;
			}
			break;
		case ABILITY_TYPE.FullHP:
			// Compares raw hp with hpMax, so hp above max also counts as full.
			if( this.hp >= this.hpMax )
			{
				bResult = true;
			}
			break;
		case ABILITY_TYPE.BossBattle:
			// False when there is no enemy manager, for example outside a battle.
			if( EnemyManager.Get() != null )
			{
				if( EnemyManager.Get().IsBossMode() == true )
				{
					bResult = true;
				}
			}
			break;
		case ABILITY_TYPE.TargetCID:
			if( target != null )
			{
				// param0 holds a character ID as a float and is truncated to int; a null target
				// always fails.
				if( target._param.cid == (int)skill.param0 )
					bResult = true;
			}
			break;
		case ABILITY_TYPE.TargetCategory:
			if( target != null )
			{
				// param0 is compared against the target's genderType after a cast; a null target
				// always fails.
				if( target._param.genderType == (GENDER_TYPE)skill.param0 )
					bResult = true;
			}
			break;
		case ABILITY_TYPE.TargetStage:
			{
				// param0 is a bit index into the stage's background flags. Example: param0 3 tests
				// mask 8. GroundManager.Get() is dereferenced without a check.
				int stage_no = GroundManager.Get().GetStageNo();
				int bg_flag = DataManager.battleinfo.GetBgFlag(stage_no);
				int shift = (int)skill.param0;
				if((bg_flag & (1<<shift)) != 0 ){
					bResult = true;
				}
			}
			break;
		case ABILITY_TYPE.TargetEneset:
			// Passes only when the current battle ID equals param0 truncated to int.
			if( DataManager.battle.id == (int)skill.param0 ){
				bResult = true;
			}
			break;
		case ABILITY_TYPE.TargetRaidID:
			// Needs raid info to be present and its raid_id to equal param0; the PVP and raid-mode
			// checks below narrow it further.
			if( DataManager.gameinfo.raid != null ){
				if( DataManager.gameinfo.raid.raid_id == (int)skill.param0 ){
					if( PVPEnemyManager.Get() == null ){	// PVP読み込み先の初期化でアビリティが消えるためPVPバトルフラグをみて不許可とする。 / 16.12.07
						if( DataManager.battle.getBattleMode() == BattleMode.RaidBoss ){	// 現在レイドバトルじゃないなら許可する必要性がない　/ 16.12.07
							bResult = true;
						}
					}
				}
			}
			break;
		case ABILITY_TYPE.FlagKiller:
			// Passes when any ailment named in the skill's flag is active on the target; the
			// checks run in a fixed order and stop at the first match.
			if( target != null ){
				long flag = skill.flag;
				if( Constants.GetAttackFlag(flag,ATTACK_FLAG.FREEZE)==true && target._charaStatus.isStop() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.POISON)==true && target._charaStatus.isPoison() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.SLOW)==true && target._charaStatus.isSlow() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.BONE)==true && target._charaStatus.isBone() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.BLIND)==true && target._charaStatus.isBlind() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.SILENT)==true && target._charaStatus.isSilent() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.CURSE)==true && target._charaStatus.isCurse() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.CRACKUP)==true && target._charaStatus.isCrackup() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.DOWN)==true && target._charaStatus.isDown() ){
					bResult = true;
				}
			}
			break;
		case ABILITY_TYPE.FlagUp:
			// The same ailment checks against this unit's own status, so FlagUp fires while this
			// unit suffers a listed ailment.
			if( this.charaStat != null ){
				long flag = skill.flag;
				if( Constants.GetAttackFlag(flag,ATTACK_FLAG.FREEZE)==true && this.charaStat.isStop() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.POISON)==true && this.charaStat.isPoison() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.SLOW)==true && this.charaStat.isSlow() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.BONE)==true && this.charaStat.isBone() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.BLIND)==true && this.charaStat.isBlind() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.SILENT)==true && this.charaStat.isSilent() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.CURSE)==true && this.charaStat.isCurse() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.CRACKUP)==true && this.charaStat.isCrackup() ){
					bResult = true;
				}else if( Constants.GetAttackFlag( flag,ATTACK_FLAG.DOWN)==true && this.charaStat.isDown() ){
					bResult = true;
				}
			}
			break;
		// This includes types such as Position, CriticalRate and FastAttack, which are then
		// enabled whenever their bit is set and the helper rule passes.
		default:	//ヘルパーの発動条件はここでは指定しない
			bResult = true;
			break;
		}
		return bResult;
	}

	internal	void		UpdateParam()
	{
		// Refreshes the cached multipliers on the first call and then every fifth call, offset by
		// the behaviour's index so that units spread the work. Example: index 2 refreshes at
		// counts 0, 3, 8, 13 and so on. Both use a null target and Normal damage.
		if( this._nUpdateCount == 0 || ( ( this._nUpdateCount + this.myCharaBehavior._index ) % 5 ) == 0 ){
			//スキルの最新を適用する前に計算を行っておく。
			this._AbilityAttackValue = this.GetAbilityAttack( this.myCharaBehavior._type, null, true, eDamageType.Normal );
			this._AbilityDefenceValue = this.GetAbilityDefence( this.myCharaBehavior._type, null, true, eDamageType.Normal );
		}

		//アビリティ数値更新(スキル適用)
		this.update_ability();

		// Counts up after the update, so the first call is the only one that sees 0.
		this._nUpdateCount++;
	}

	//両陣営のパーティアビリティはスキル適用直後(プレイヤーユニットのUpdateParam直後実行)
	internal	void		UpdateStackableBuff()
	{
		// Each call adds param0 to the cooldown and param1 to attack, and multiplies move by
		// param2 and guard by param3. Example: guard 1 with param3 0.9 over two calls gives 0.81.
		if( this._abilityStackableBuffList.Count <= 0 ){
			return;
		}

		this._abilityStackableBuffList.ForEach(buff=>{
			buff._cooldown += buff._abilityBase.param0;
			buff._attack += buff._abilityBase.param1;
			buff._move *= buff._abilityBase.param2;
			buff._guard *= buff._abilityBase.param3;
		});
	}
	/// <summary>
	/// Advances every timed ability by one frame's delta time and rebuilds the position and hit
	/// data from scratch, so the multipliers reflect only works active this frame.
	/// </summary>
	private	void		update_ability()
	{
		float delta_time = Time.deltaTime;

		//影響アビリティ(立ち位置)更新
		if( this._abilityPositionList.Count > 0 ){
			// Reset to neutral each frame, then multiplied by every work in its area, so two
			// active skills with param1 1.2 give 1.44.
			this._abilityPositionData.init();
			this._abilityPositionList.ForEach(work=>{
				skillParameter skill = work._abilityPosition;
				bool bUse = false;
				//立ち位置距離の抽出値
				float abilityRange = skill.param6;
				float playerPos = _myCharaBehavior._transform.position.x;
				if( (int)skill.param0 == 0 ){			//param0 向き　右向きチェック
					float rangeWall = (GroundManager.groundWidth*1.5f);
					if( playerPos >= (rangeWall - abilityRange) ){
						bUse = true;
					}
				}else{		//左向きチェック
					if( playerPos <= abilityRange ){
						bUse = true;
					}
				}
				// Entering the area sets the wait to 0, so the first heal comes on the first frame
				// inside, then every param5 seconds. Leaving stops the countdown.
				if( bUse == false ){
					if( work._bArea == true ){
						work._bArea = false;
						work._areaWaitTime = skill.param5;//待ち時間
					}
				}else{
					if( work._bArea == false ){
						work._bArea = true;
						work._areaWaitTime = 0f;
					}
				}

				//以後インターバル毎に回復させる
				if( work._bArea == true ){
					work._areaWaitTime -= delta_time;
					if( work._areaWaitTime <= 0f ){
						work._areaWaitTime = skill.param5;//待ち時間

						// The heal is a fraction of max HP, truncated. Example: param4 0.05 with
						// hpMax 2000 heals 100.
						int add_hp = (int)(skill.param4*this.hpMax);
						_myCharaBehavior.Heal(add_hp,0,false,_myCharaBehavior);
					}

					// These multipliers apply only while the work is in its area.
					this._abilityPositionData._attack *= skill.param1;
					this._abilityPositionData._move *= skill.param2;
					this._abilityPositionData._guard *= skill.param3;
				}
			});
		}


		//影響アビリティ(攻撃されにくくなる)更新
		if( this._abilityHitNormalList.Count > 0 ){
			// Inactive works turn on once param0 more hits have been counted since the snapshot; a
			// param0 of 0 or less turns them on at once. While active, each new hit restarts the
			// param5 timer, and when the timer runs out the work turns off and snapshots the
			// count.
			this._abilityHitNormalData.init();
			this._abilityHitNormalList.ForEach(work=>{
				skillParameter skill = work._ability;
				//攻撃を受けた後はタイマーの世話は行わずバトルマネージャーに任せる
				if( work._bUse == true ){
					if( this._nAttackNum > work._attackCount ){
						work._attackWaitTime = skill.param5;
						work._attackCount = this._nAttackNum;
					}else{
						work._attackWaitTime -= delta_time;
						if( work._attackWaitTime <= 0f ){
							work._bUse = false;
							work._attackCount = this._nAttackNum;
						}
					}
				}else{
					if( (this._nAttackNum - work._attackCount) >=  (int)skill.param0 ){
						work._bUse = true;
						work._attackWaitTime = skill.param5;
						work._attackCount = this._nAttackNum;
					}
				}

				if( work._bUse == true ){
					// Active works multiply the neutral data. param1 goes to normal attack, param2
					// to skill attack, param3 to move and param4 to guard.
					this._abilityHitNormalData._attackNormal *= skill.param1;
					this._abilityHitNormalData._attackSkill *= skill.param2;
					this._abilityHitNormalData._move *= skill.param3;
					this._abilityHitNormalData._guard *= skill.param4;
				}
			});
		}

		//影響アビリティ(攻撃されにくくなる)更新
		if( this._abilityHitNormalPlusList.Count > 0 ){
			// The counter is chosen from param0 the same way as in setupAbilityFlag; the first new
			// hit turns the work on.
			this._abilityHitNormalPlusData.init();
			this._abilityHitNormalPlusList.ForEach(work=>{
				skillParameter skill = work._ability;
				int nAttackNum = this._nAttackNum;
				int ntype = (int)skill.param0;
				if( ntype == (int)SKILL_COUNT_TYPE.NORMAL ){
					nAttackNum = this._nNomalAttackNum;
				}
				else if( ntype == (int)SKILL_COUNT_TYPE.SKILL ){
					nAttackNum = this._nSkillAttackNum;
				}
				else{
					nAttackNum = this._nAttackNum;
				}

				//攻撃を受けた後はタイマーの世話は行わずバトルマネージャーに任せる
				if( work._bUse == true ){
					if( nAttackNum > work._attackCount ){

						// New hits since the last check are multiplied into the sums. Example:
						// param1 0.1 gives a sum of 0.1 on the first hit; two more hits in the
						// next frame raise it to 0.3.
						int attackUpDown = (nAttackNum - work._attackCount);

						work._attackWaitTime = skill.param5;
						work._attackCount = nAttackNum;


						//ここで累計処理が必要。
						work._sum_attackNormal	+= skill.param1*attackUpDown;
						work._sum_attackSkill	+= skill.param2*attackUpDown;
						work._sum_move			+= skill.param3*attackUpDown;
						work._sum_guard			+= skill.param4*attackUpDown;

					}else{
						work._attackWaitTime -= delta_time;
						if( work._attackWaitTime <= 0f ){
							work._bUse = false;
							work._attackCount = nAttackNum;

							work.initSumValue();		//累計値はクリアしておく
						}
					}
				}else{
					// Activation clears old sums and adds each param once, so it counts as one hit
					// however many came in that frame.
					if( nAttackNum - work._attackCount > 0 )
					{
						work._bUse = true;
						work._attackWaitTime = skill.param5;
						work._attackCount = nAttackNum;

						work.initSumValue();		//累計値はクリアしておく

						//初回
						work._sum_attackNormal	+= skill.param1;
						work._sum_attackSkill	+= skill.param2;
						work._sum_move			+= skill.param3;
						work._sum_guard			+= skill.param4;
					}
				}

				if( work._bUse == true ){
					// Sums add onto a base of 1, except guard, which subtracts. Example: a
					// normal-attack sum of 0.3 gives 1.3.
					this._abilityHitNormalPlusData._attackNormal	+= work._sum_attackNormal;
					this._abilityHitNormalPlusData._attackSkill		+= work._sum_attackSkill;
					this._abilityHitNormalPlusData._move			+= work._sum_move;
					this._abilityHitNormalPlusData._guard			-= work._sum_guard;
				}
				//巨大差分量が危険すぎるので挟んでおく
				this._abilityHitNormalPlusData.clipSumValue();
			});
		}

		//パーティストック増加バフ
		if( this._abilityStackableBuffList.Count > 0 ){
			// Once the cooldown drops below 0, each frame resets attack to 0 and move and guard to
			// 1 until UpdateStackableBuff adds param0 back. Starting at 0, the cooldown is first
			// decremented before any reset.
			this._abilityStackableBuffList.ForEach( buff=>{
				if( buff._cooldown < 0 ){
					buff._attack = 0;
					buff._guard = 1;
					buff._move = 1;

				} else {
					buff._cooldown -= delta_time;
				}
			});
		}

		//全自動味方へのスキルバフ
		if( this._allySkillBuffList.Count > 0 ){
			this._allySkillBuffList.ForEach( buff=>{
				// The timer only counts down to zero or just below; nothing in this method raises
				// it again.
				if( buff._waitTime > 0 ){
					buff._waitTime -= delta_time;
				}
			});
		}

		//指定ジョブの味方数に応じてhpを回復
		if( this._abilityJobBuffList.Count > 0 ){
			this._abilityJobBuffList.ForEach( buff=>{
				// Only skills with a positive param4 heal. When the timer is below 0, it reloads
				// from param5 and counts listed members whose job bit is set in iParam0; if the
				// count reaches param0, it heals param4 of max HP. The timer starts at 0, so the
				// first check comes after one decrement.
				if( buff._ability.param4 > 0 ){
					int targetChara = 0;
					if( buff._waitTime < 0 ){
						buff._waitTime = buff._ability.param5;
						var charaList = BattleManager.Get().GetMemberList(_myCharaBehavior._type, false, false, true, false);
						charaList.ForEach( cb =>{
							// Example: iParam0 = (1<<2) | (1<<4) counts members whose job value is
							// 2 or 4.
							if( ((1 << (int)cb._param.jobType) & buff._ability.iParam0) != 0 ){
								targetChara++;
							}
						});
						if( targetChara >= buff._ability.param0 ){
							int add_hp = (int)(buff._ability.param4*this.hpMax);
							_myCharaBehavior.Heal(add_hp,0,false,_myCharaBehavior);
						}
					}
					buff._waitTime -= delta_time;
				}
			});
		}
	}

	internal	float		getAbilityMoveRate()
	{
		// Each factor is 1 when no matching ability is active, so the result is 1 for a unit
		// without these abilities.
		float rate = this._abilityPositionData._move * this._abilityHitNormalData._move * this._abilityHitNormalPlusData._move;
		return rate;
	}
	internal	float		getAbilitySkillAttackRate()
	{
		// Position has no skill-attack term, so only the two hit-based factors enter here.
		float rate = this._abilityHitNormalData._attackSkill * this._abilityHitNormalPlusData._attackSkill;
		return rate;
	}
	internal	bool		isAbilityAttackPowerUp()
	{
		// Mixes the throttled cached value with live per-frame data, so it can change between
		// cache refreshes.
		bool bUp = this._AbilityAttackValue > 1.0f ||
			this._abilityPositionData._attack > 1.0f ||
			this._abilityHitNormalData._attackNormal > 1.0f ||
			this._abilityHitNormalData._attackSkill > 1.0f ||
			this._abilityHitNormalPlusData._attackNormal > 1.0f ||
			this._abilityHitNormalPlusData._attackSkill > 1.0f;
		return bUp;
	}
	internal	bool		isAbilityDefencePowerUp()
	{
		// The cached value and the position guard count as up when below 1; the two hit-based
		// guard values count as up when above 1.
		bool bUp = this._AbilityDefenceValue < 1.0f ||
			this._abilityPositionData._guard < 1.0f ||
			this._abilityHitNormalData._guard > 1.0f ||
			this._abilityHitNormalPlusData._guard > 1.0f;
		return bUp;
	}
	internal	bool		isBattleConditionUp()
	{
		return this._bBattleConditionPowerup;
	}

	/// <summary>
	/// Public so outside code can read the entries of abilityStackableBuffList. Attack starts at
	/// param1, move at param2, guard at 1 and the cooldown at 0.
	/// </summary>
	public class _cAbilityStackablePartyBuff
	{
		internal float _cooldown;
		internal float _attack;
		internal float _move;
		internal float _guard;
		internal skillParameter _abilityBase;
		internal _cAbilityStackablePartyBuff(skillParameter skill)
		{
			this._abilityBase = skill;
			this._attack = skill.param1;
			this._move = skill.param2;
			this._guard = 1f;
			this._cooldown = 0f;
		}
	}

	//影響アビリティ(立ち位置)
	private class cAbilityPositionWork
	{
		internal bool _bArea;
		internal	skillParameter		_abilityPosition;
		internal	float				_areaWaitTime;
		/// <summary>
		/// Starts out of area with no pending wait, so entering the area triggers a heal at once.
		/// </summary>
		internal cAbilityPositionWork(skillParameter skill)
		{
			this._bArea = false;
			this._abilityPosition = skill;
			this._areaWaitTime = 0f;
		}
	}

	//影響アビリティ(立ち位置)の値で
	private struct sAbilityPositionPowerUpData
	{
		internal	float		_attack;
		internal	float		_move;
		internal	float		_guard;

		internal	void	init()
		{
			this._attack = 1.0f;
			this._move = 1.0f;
			this._guard = 1.0f;
		}
	}

	//影響アビリティ(攻撃されにくくなる)
	private class cAbilityHitNormalWork
	{
		internal	bool				_bUse;				//攻撃を受けて効果中か
		internal	int					_attackCount; 		//該当攻撃を何回行ったか
		internal	skillParameter		_ability;
		internal	float				_attackWaitTime;	//攻撃を受けて回復するまでの時間カウンター
		/// <summary>
		/// The snapshot is the total hit count at creation, which setupAbilityFlag has just reset
		/// to 0.
		/// </summary>
		internal cAbilityHitNormalWork(skillParameter skill,int nowAttackNum)
		{
			this._bUse = false;
			this._attackWaitTime = 0;
			this._ability = skill;
			this._attackCount =  nowAttackNum;
		}
	}


	//エネミー/プレイヤージョブ毎のバフ設定
	public class cAbilityJobBuffWork
	{
		internal	float				_waitTime;
		internal	skillParameter		_ability;

		/// <summary>
		/// The timer starts at 0, so the job heal check waits one frame and the ally skill buff
		/// counts as already run down.
		/// </summary>
		internal cAbilityJobBuffWork(skillParameter skill)
		{
			this._waitTime = 0;
			this._ability = skill;
		}
	}

	//影響アビリティ(攻撃されにくくなる)の値で
	private struct sAbilityHitNormalPowerUpData
	{
		internal	float		_attackNormal;
		internal	float		_attackSkill;
		internal	float		_move;
		internal	float		_guard;

		internal	void	init()
		{
			this._attackNormal = 1.0f;
			this._attackSkill = 1.0f;
			this._move = 1.0f;
			this._guard = 1.0f;
		}
	}

	//影響アビリティ(攻撃されにくくなる、累計加算)
	private class cAbilityHitNormalPlusWork
	{
		internal	bool				_bUse;				//攻撃を受けて効果中か
		internal	int					_attackCount; 		//該当攻撃を何回行ったか
		internal	skillParameter		_ability;
		internal	float				_attackWaitTime;	//攻撃を受けて回復するまでの時間カウンター
		internal	float				_sum_attackNormal;
		internal	float				_sum_attackSkill;
		internal	float				_sum_move;
		internal	float				_sum_guard;
		/// <summary>
		/// Snapshots the chosen counter and clears the sums, so only later hits build effects.
		/// </summary>
		internal cAbilityHitNormalPlusWork(skillParameter skill,int nowAttackNum)
		{
			this._bUse = false;
			this._attackWaitTime = 0;
			this._ability = skill;
			this._attackCount =  nowAttackNum;
			this.initSumValue();
		}
		/// <summary>
		/// Called on activation and on expiry so sums never carry over between bursts.
		/// </summary>
		internal	void		initSumValue()
		{
			this._sum_attackNormal = 0.0f;
			this._sum_attackSkill = 0.0f;
			this._sum_move = 0.0f;
			this._sum_guard = 0.0f;
		}
	}
	//影響アビリティ(攻撃されにくくなる、累計加算)の値で
	private struct sAbilityHitNormalPlusPowerUpData
	{
		internal	float		_attackNormal;
		internal	float		_attackSkill;
		internal	float		_move;
		internal	float		_guard;

		internal	void	init()
		{
			this._attackNormal = 1.0f;
			this._attackSkill = 1.0f;
			this._move = 1.0f;
			this._guard = 1.0f;
		}

		/// <summary>
		/// Attack, skill attack and move are kept in [0, 2]; guard is kept in [0.5, 2].
		/// </summary>
		internal void	clipSumValue()
		{
			//事故防止にここで足切りする
			if( this._attackNormal >  2.0f ){	this._attackNormal = 2.0f; }
			else if( this._attackNormal < 0.0f ){ this._attackNormal = 0.0f; }
			//事故防止にここで足切りする
			if( this._attackSkill > 2.0f ){		this._attackSkill = 2.0f; }
			else if( this._attackSkill < 0.0f ){	this._attackSkill = 0.0f; }
			//事故防止にここで足切りする
			if( this._move >  2.0f ){		this._move = 2.0f; }
			else if( this._move < 0.0f ){	this._move = 0.0f; }
			//事故防止にここで足切りする
			if( this._guard <  0.5f ){			this._guard = 0.5f; }
			else if( this._guard > 2.0f ){		this._guard = 2.0f; }
		}
	}

	//攻撃力倍率取得
	internal	float		GetAbilityAttack( eCharaType ctype, CharaBehavior target, bool notCalc, eDamageType damageType)
	{
		// Non-skill damage multiplies in statusAtk, the position attack and both hit-based
		// normal-attack factors; skill damage takes only skillAtkRate and the position attack.
		// Example: rates 1, 1.2 and 1.1 with the rest at 1 give 1.32 for normal damage and 1.1 for
		// skill damage.
		float rate = this.skillAtkRate;
		if( damageType != eDamageType.Skill ){
			rate = this.skillAtkRate * this.statusAtk * this._abilityPositionData._attack * this._abilityHitNormalData._attackNormal * this._abilityHitNormalPlusData._attackNormal ;
		}else{
			rate = this.skillAtkRate * this._abilityPositionData._attack;
		}

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true ){
			bOK = true;
		}

		//攻撃力アップ系のアビリティ抽出
		if( bOK == true &&
			this._bHaveAbilityAttackUp == true &&
			this._listSkill.Count > 0 )
		{
			// Only runs when abilities are allowed and a relevant type exists; each enabled
			// conditional skill multiplies by its param1, so two 1.2 skills give 1.44.
			this._listSkill.ForEach(skillParam =>{
					switch(skillParam.ability)
					{
						//影響アビリティ(自攻撃力アップ)
						case ABILITY_TYPE.LowHP:
						case ABILITY_TYPE.FullHP:
						case ABILITY_TYPE.BossBattle:
						case ABILITY_TYPE.TargetCID:
						case ABILITY_TYPE.TargetCategory:
						case ABILITY_TYPE.TargetStage:
						case ABILITY_TYPE.Always:
						case ABILITY_TYPE.FlagKiller:
						case ABILITY_TYPE.FlagUp:
						case ABILITY_TYPE.HighHP:
						case ABILITY_TYPE.TargetEneset:
						case ABILITY_TYPE.TargetRaidID:
							if( IsEnableAbility(skillParam,target) )
							{
								rate *= skillParam.param1;
							}
							break;
						// Interpolates from param0 at 0 mana to param1 at 8 mana and applies to
						// every damage type with no condition check. Example: 1.0 and 1.4 at 4
						// mana give 1.2. The formula does not clamp manaNum.
						case ABILITY_TYPE.BugManaAttack:
						{
							float ratePrev = skillParam.param0;
							float ratePost = skillParam.param1;
							PanelManaGage panelMana = InterfaceManager.Get().GetManaGagePanel();
							float manaNum = panelMana.GetCurrentManaNum();
							float rateMana = ratePrev + ( ratePost - ratePrev ) * ( manaNum / 8 );

							rate *= rateMana;
							break;
						}
						//影響アビリティ(自攻撃力アップ)
						case ABILITY_TYPE.ManaAttack:
						{
							// Same mana formula, but skill damage is skipped.
							if( damageType != eDamageType.Skill ){
								float ratePrev = skillParam.param0;
								float ratePost = skillParam.param1;
								PanelManaGage panelMana = InterfaceManager.Get().GetManaGagePanel();
								float manaNum = panelMana.GetCurrentManaNum();
								float rateMana = ratePrev + ( ratePost - ratePrev ) * ( manaNum / 8 );

								rate *= rateMana;
							}
							break;
						}
						//影響アビリティ(味方攻撃力アップ)
						case ABILITY_TYPE.GroupAttackBuff:
						{
							// Needs a target hit within 0.25 seconds of battle time, with its
							// attacked count plus one reaching param0. Skill, Normal and Critical
							// damage use param3, param1 and param2; other types change nothing but
							// still set the status message. UpdateParam passes no target, so this
							// never fires there.
							if( target != null ){
								//0.25秒以内に連続してダメージを受けていたら
								if( BattleManager.Get().GetBattleTime() - target._previousHitTime < 0.25f && target._attackedCount + 1 >= skillParam.param0 ){
									if( damageType == eDamageType.Skill ){
										rate *= skillParam.param3;
									}else if( damageType == eDamageType.Normal ){
										rate *= skillParam.param1;
									}else if( damageType == eDamageType.Critical ){
										rate *= skillParam.param2;
									}
									myCharaBehavior._statusGage.SetResultStatus(StatusMessage.eStatusType.Focus, false);
								}
							}
							break;
						}
					}
				});
		}

		// Allies also take the team-wide multiplier from PlayerManager, which receives the notCalc
		// flag.
		if( ctype == eCharaType.ALLY )
		{
			//陣営アビリティのアップはプレイヤー単位で無いと計算しない為入れておく
			rate *= PlayerManager.Get().GetAbilityAttack( this, target, notCalc );
		}
		return rate;
	}
	//移動力倍率取得
	internal	float		GetAbilityWalkSpeed( eCharaType ctype )
	{
		// Only skillMovRate and the param2 of enabled conditional skills enter here. The position
		// and hit-based move factors come separately from getAbilityMoveRate.
		float rate = this.skillMovRate;

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true )
		{
			bOK = true;
		}

		//移動力アップ系のアビリティ抽出
		if( bOK == true &&
			this._bHaveAbilityMoveUp == true &&
			this._listSkill.Count > 0 )
		{
			this._listSkill.ForEach(skillParam =>{
					switch(skillParam.ability)
					{
						//影響アビリティ(自移動力アップ)
						case ABILITY_TYPE.LowHP:
						case ABILITY_TYPE.FullHP:
						case ABILITY_TYPE.BossBattle:
						case ABILITY_TYPE.TargetStage:
						case ABILITY_TYPE.Always:
						case ABILITY_TYPE.FlagUp:
						case ABILITY_TYPE.HighHP:
						case ABILITY_TYPE.TargetEneset:
						case ABILITY_TYPE.TargetRaidID:
							// No target is passed, and the target-based types are not listed in
							// this switch.
							if( IsEnableAbility(skillParam,null) )
							{
								float skill_param2 = skillParam.param2;
								rate *= skill_param2;
							}
							break;
					}
			});
		}

		if( ctype == eCharaType.ALLY )
		{
			rate *= PlayerManager.Get().GetAbilityWalkSpeed(this);
		}

		return rate;
	}
	//防御力倍率取得
	internal	float		GetAbilityDefence( eCharaType ctype, CharaBehavior target, bool notCalc, eDamageType damageType)
	{
		// The base is the product of the skill and status defence rates and the three guard
		// factors; each enabled conditional skill then multiplies in its param3.
		float rate = this.skillDefRate * this.statusDef * this._abilityPositionData._guard * this._abilityHitNormalData._guard * this._abilityHitNormalPlusData._guard;

		bool bOK = false;
		if( this.isHelper == false || this.isFriend == true )
		{
			bOK = true;
		}

		//防御力アップ系のアビリティ抽出
		if( bOK == true &&
			this._bHaveAbilityDefenceUp == true &&
			this._listSkill.Count > 0 )
		{
			this._listSkill.ForEach(skillParam =>{
					switch(skillParam.ability)
					{
						//影響アビリティ(自防御力アップ)
						case ABILITY_TYPE.LowHP:
						case ABILITY_TYPE.FullHP:
						case ABILITY_TYPE.BossBattle:
						case ABILITY_TYPE.TargetCID:
						case ABILITY_TYPE.TargetCategory:
						case ABILITY_TYPE.TargetStage:
						case ABILITY_TYPE.Always:
						case ABILITY_TYPE.FlagKiller:
						case ABILITY_TYPE.FlagUp:
						case ABILITY_TYPE.HighHP:
						case ABILITY_TYPE.TargetEneset:
						case ABILITY_TYPE.TargetRaidID:
							if( IsEnableAbility(skillParam,target) )
							{
								float skill_param3 = skillParam.param3;
								rate *= skill_param3;
							}
							break;
					}
				});
		}

		if( ctype == eCharaType.ALLY )
		{
			//陣営アビリティのアップはプレイヤー単位で無いと計算しない為入れておく
			rate *= PlayerManager.Get().GetAbilityDefence( this, target, notCalc );
		}
		return rate;
	}

	//セレクトアビリティ結果による力の変動！
	internal void		AddSkillBonus( float atk, float mov, float def)
	{
		// Attack and move add up to a cap of 2.0, and defence subtracts down to a floor of 0.5.
		// Example: defence 1.0 with 0.3 twice goes to 0.7, then 0.5. An attack rate already above
		// 2 from the raid bonus drops to 2.0 on any call.
		this.skillAtkRate = Mathf.Min( this.skillAtkRate + atk, 2.0f );	//最大倍率まで
		this.skillMovRate = Mathf.Min( this.skillMovRate + mov, 2.0f );	//最大倍率まで
		this.skillDefRate = Mathf.Max( this.skillDefRate - def, 0.5f );	//最低倍率まで
	}

	internal	sHealerParam		getHealerParam()
	{
		// Returns a copy; changing it needs setHealerParam. A later initHealerParam call resets
		// these values.
		return this._healerParam.toStruct();
	}
	internal	void			setHealerParam( sHealerParam param )
	{
		// Replaces all four healer values with those in the struct.
		this._healerParam.fromStruct(param);
	}
}//BattleParam
