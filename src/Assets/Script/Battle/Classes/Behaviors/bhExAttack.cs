/*
 * Runs a boss-style character's special attack mode. It picks an attack pattern from the
 * character's pattern list by HP percentage and weighted priority, then plays that pattern's
 * skills one at a time in list order. CheckEntry decides whether the mode can start, chooses or
 * keeps the current pattern, and starts the skill at the current index. Execute then advances a
 * charge timer each frame, or runs the skill and moves to the next index once the skill finishes.
 * The type-specific work is handed to a bhSkillUtil created for each skill, and shared ref flags
 * carry attack and end requests between this class and that helper.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The pattern and skill index persist across entries, so one chosen pattern spans several
/// CheckEntry/Execute cycles. It lasts until all its skills have run or the HP percentage leaves
/// the pattern's range.
/// </summary>
public class bhExAttack : baseBehavior
{
	// public members.

	// public methods.
	public bhExAttack( CharaBehavior chr ) : base( chr ){
		// Each pattern builds its skill list once here, before CheckEntry or Execute read it
		// through getListBattleBossSkill.
		mode = eBehaviorMode.ExAttack;

		BattleParam	param = _chara._param;
		List<BattleBossPattern> list = param.getListPattern();
		foreach( BattleBossPattern pattern in list ){
			pattern.makeListBattleBossSkill();
		}
	}
	
	/// <summary>
	/// Null when no pattern is in progress; otherwise it is the pattern whose skills are being
	/// worked through.
	/// </summary>
	public BattleBossPattern	execPattern { get { return _execPattern; } }
	
	public override void continueReset(){
		// Drops the current pattern so the next CheckEntry chooses a new one; the skill index is
		// reset there when that choice happens.
		_execPattern = null;
	}
	
	/// <summary>
	/// Returns true only when a skill has been started. That needs the action timer to have
	/// elapsed, a pattern to be available and its skill list to be non-empty.
	/// </summary>
	public override  bool CheckEntry(){
		BattleParam	param = _chara._param;
		// The delay set by SetActionTime at the end of a previous entry blocks re-entry until
		// battle time reaches it.
		if( _battleManager.GetBattleTime() < _chara._actionTime ){
			return false;
		}
		if( _execPattern != null ){
			/**
				HP割合の再チェック.
			*/
			int	hp = param.hp;
			// HP as a whole percentage, truncated: for hp 350 and inv_hpMax 0.001, 350 × 0.001 ×
			// 100 gives 35.
			int	hp_rate = ( int )(hp * param.inv_hpMax * 100);
			// Bounds are inclusive, as in think_attack. With hpstart 30 and hpend 60, a rate of 30
			// or 60 keeps the pattern and 29 drops it mid-sequence.
			if( _execPattern.hpstart > hp_rate
			 || _execPattern.hpend < hp_rate
			){
				_execPattern = null;
			}
		}
		// A new pattern is chosen only when an enemy is near; with no enemy and no pattern the
		// method falls through and returns false.
		if( _execPattern == null
		 && _chara.GetNearEnemy() != null
		){
			_execSkillIndex = 0;
			// Passing bAllRandom true means a pattern is still picked at random when no pattern's
			// HP range covers the current rate.
			_execPattern = think_attack( _chara._param, true );
		}
		if( _execPattern != null ){
			BattleBossSkill	skill_data;
			List<BattleBossSkill>	list = _execPattern.getListBattleBossSkill();
			// An empty skill list yields false but leaves the pattern set, so the same pattern is
			// checked again on the next call.
			if( list.Count > 0 ){
				skill_data = list[_execSkillIndex];
			}else{
				return false;
			}
			startSkill( skill_data );
						
			float	spd = _chara._charaStatus.GetSupportAtkSpeed();
			// The next entry is delayed by the skill's atkspeed scaled by the support speed
			// factor, e.g. 2.0 × 0.8 gives 1.6.
			_chara.SetActionTime( skill_data.atkspeed * spd );
			// The pending move request is copied into _bOnMove and cleared on the character, so
			// the character does not act on it during the skill.
			_bOnMove = _chara._isMoveReq;
			_chara._isMoveReq = false;
			_bAttack = false;
			
			return true;
		}
		
		return false;
	}
	
	const float _lotTimeMax = 1.0f;

	private bool				_bOnMove = false;
	private float				_lotTime = 0.0f;
	
	private BattleBossPattern	_execPattern = null;
	private	int					_execSkillIndex = 0;
	
	/// <summary>
	/// Name of the motion now playing, either the charge or the skill; Execute polls it to tell
	/// when the skill's motion has ended.
	/// </summary>
	private string				_skillMotionName = String.Empty;
	/// <summary>
	/// Charge timing in seconds, as time elapsed so far and total time. A total above zero together
	/// with isSkillAccumulate on the character marks the charge phase.
	/// </summary>
	private	float				_fSkillAccumulatePassTime = 0;
	private	float				_fSkillAccumulateAllTime = 0;

	/// <summary>
	/// Helper created for each skill in startSkill that performs the type-specific behaviour.
	/// </summary>
	private bhSkillUtil			_SkillUtil;
	private int					_nSkillTargetNum;

	
	/// <summary>
	/// Returns true when the mode should end: the character is dead, or the current skill has
	/// finished. Otherwise it returns false and is expected to be called again next frame.
	/// </summary>
	public override bool Execute(){
		if( !_chara.IsAlive() ){
			return true;
		}
		
		bool	bEnd = false;
		
		// The charge phase lasts while both are set. skillStartInit zeroes the total when the
		// charge ends, so later frames take the skill branch.
		bool bAccumulate = _chara.isSkillAccumulate && _fSkillAccumulateAllTime > 0.0f;
		if( bAccumulate ){
			_fSkillAccumulatePassTime += BattleManager.GetDeltaTime();

			// When the charge completes, this frame only switches to the skill motion; ExecSkill
			// first runs on the following call. For example, a 1.5 second charge at 0.5 seconds
			// per frame switches on the third frame.
			if( _fSkillAccumulateAllTime <= _fSkillAccumulatePassTime ){				
				List<BattleBossSkill>	list = _execPattern.getListBattleBossSkill();
				if(_SkillUtil.SkillType == SKILL_TYPE.ATTACK_THROW){
					_skillMotionName = eCharaMotionState.MotionAttack.ToString();
				}
				else{
					_skillMotionName = "ExSkill" + list[_execSkillIndex].skillid;
				}
				
				// Clears the attack and sound flags before the skill motion begins, so hits or
				// sounds flagged during the charge do not carry over.
				skillStartInit();
				
				_chara.SetExtraState( _skillMotionName, 0.3f );
				_chara.isSkillAccumulate = false;
			}
		}
		else{
			// The motion counts as ended once the character is no longer playing _skillMotionName.
			bool	motionEnd = !_chara.isMotionPlaying( _skillMotionName );
				
			ExecSkill( motionEnd );
		
			// Helpers set _bEndReq for skills that end themselves, and ExecSkill sets
			// _inner_finishFlag when the motion ends.
			if( _bEndReq
			 || _inner_finishFlag
			){
				_execSkillIndex ++;
				List<BattleBossSkill>	list = _execPattern.getListBattleBossSkill();
				// Example: a pattern with three skills runs indices 0, 1 and 2. After the third
				// the index becomes 3, the pattern is cleared and the index returns to 0, so the
				// next CheckEntry chooses again.
				if( list.Count <= _execSkillIndex ){
					_execPattern = null;
					_execSkillIndex = 0;
				}
				
				return true;
			}
		}
		
		return bEnd;
	}
	
	// others.
	internal static BattleBossPattern think_attack( BattleParam btlParam, bool bAllRandom = false ){
		List<BattleBossPattern>	list = btlParam.getListPattern();
		
		int	hp = btlParam.hp;
		int	hp_rate = ( int )(hp * btlParam.inv_hpMax * 100);
		
		BattleBossPattern result = null;
		List<BattleBossPattern>	valid_pattern = new List<BattleBossPattern>();
		int	priority_sum = 0;
		list.ForEach( ( ptn ) => {
			if( ptn.hpstart <= hp_rate
			 && ptn.hpend >= hp_rate
			){
				priority_sum += ptn.priority;
				valid_pattern.Add( ptn );
			}
		} );
		if( valid_pattern.Count > 0 ){
			// The integer overload of UnityEngine.Random.Range excludes the upper bound, so dice
			// lies in 0 to priority_sum - 1.
			int	dice = UnityEngine.Random.Range( 0, priority_sum );
			int	priority_accumulated = 0;
			// This is the default if no interval contains the dice value. A pattern with priority
			// 0 has an empty interval and can be picked only as that default.
			result = valid_pattern[0];
			foreach( var ptn in valid_pattern ){
				int	pre = priority_accumulated;
				priority_accumulated += ptn.priority;
				
				// Each pattern owns the half-open interval [pre, accumulated). With priorities 2,
				// 5 and 3 (sum 10), dice 0–1 picks the first, 2–6 the second and 7–9 the third.
				if( pre <= dice && dice < priority_accumulated ){
					result = ptn;
					break;
				}
			}
		}else if( bAllRandom && list.Count > 0 ){
			// This fallback ignores HP ranges and priorities, so each pattern has the same chance.
			int	pattern_num = list.Count;
			int	rand = UnityEngine.Random.Range( 0, pattern_num );
			result = list[ rand ];
		}
		return result;
	}
	
	//------------------
	//  スキル実装.
	//------------------
	// 一番最初に呼び出される初期化関数.
	private void skillStartInit(){
		// Resets the per-skill flags and the charge timers. startSkill calls it before setting up
		// a new charge, and Execute calls it when a charge ends, so _bSeHit lets a sound play once
		// per skill motion.
		_bAttack = false;
		_bAttackReq = false;
		_bEndReq = false;
		_bSeHit = false;
		
		_inner_finishFlag = false;
		_fSkillAccumulateAllTime = 0.0f;
		_fSkillAccumulatePassTime = 0.0f;
	}
	
	// 指定のスキルの初期化.
	// 各スキル毎の初期化が必要ならここに追加.
	private void startSkill( BattleBossSkill skill_data ){
		// The skill type comes from skillid0, while skillid is used only to build the motion
		// names.
		SKILL_TYPE	skill_type = (SKILL_TYPE)skill_data.skillid0;
		// Must run before the charge time is assigned below, because it zeroes the charge timers.
		skillStartInit();
		// A helper matching the type is created, then initialized with this character and the
		// skill data before any Exec_ call uses it.
		_SkillUtil = bhSkillUtil.initializeSkillUtil( skill_type );
		_SkillUtil.initialize_ExAttack( _chara, skill_data );
		
		// Stays set until finishTask clears it.
		_chara.isSkillAction = true;
		
		
		// 技モーションをセット
		string	charge_motion_name = skill_data.chargemotion;
		float	charge_time = skill_data.charge;
		

		// チャージ部分再生が展開できた場合はそっちを先に再生する
		bool	bAccumulate = charge_motion_name != null
							&& charge_motion_name.Length > 0
							&& charge_time > 0.0f
		;
		
		float	attackRate;

		// A charge runs only if the skill names a charge motion and has a positive charge time;
		// otherwise the skill motion starts at once.
		if( bAccumulate ){
			_skillMotionName = "ExCharge" + skill_data.skillid;

			_chara.SetExtraState( _skillMotionName, 0.3f );
			_chara.isSkillAccumulate = true;
			_fSkillAccumulateAllTime = charge_time;
			
			//戦闘スキル短縮の発動チェック
			float	time;
			string label;
			label = bhSkill.AbilityShorcutCheck( _chara._param, out time, out attackRate );
			// The shortcut check returns seconds to remove from the charge and an attack
			// multiplier. For example, a 2.0 second charge with 0.5 removed lasts 1.5 seconds.
			_fSkillAccumulateAllTime -= time;
			//戦闘スキル短縮の攻撃倍率を保存しておく
			_SkillUtil.abilityShorcutAttackRate = attackRate;
		}else{
			// ATTACK_THROW reuses the character's normal attack motion, while other types use a
			// motion named from skillid. Execute makes the same choice when a charge ends.
			if( skill_type == SKILL_TYPE.ATTACK_THROW ){
				_skillMotionName = eCharaMotionState.MotionAttack.ToString();
			}else{
				_skillMotionName = "ExSkill" + skill_data.skillid;
			}
	
			// Without a charge no shortcut applies, so the multiplier stays neutral.
			_SkillUtil.abilityShorcutAttackRate = 1.0f;

			_chara.SetExtraState( _skillMotionName, 0.3f );
			_chara.isSkillAccumulate = false;
		}

		_chara._charaMat.SetDirection( _chara._type );
		
		// 技の発動が終わるまでは他のスキルも発動させない
		if( Constants.isSkillLockType( skill_type ) ){
			// For lock types the animation is set to loop, so it keeps playing while the skill
			// runs.
			_chara._animState.wrapMode = WrapMode.Loop;
		}

		// 必殺技の全体攻撃は優先度が高いエフェクトなので設定
		if( _chara.charaMotionEvent != null
		 && skill_type == SKILL_TYPE.ATTACK_ALL
		){
			// Reset to false in finishTask.
			_chara.charaMotionEvent.EffectHighPriority = true;
		}
	}
	
	// モーションイベントからスキルの効果を確定実行する場合呼び出し.
	public override void ExecActionEvent(){
		// Called from a motion event at the moment the effect should land; the helper reads this
		// flag through its ref argument on the next ExecSkill call.
		_bAttackReq = true;
	}
	
	// 技モードから抜ける時に呼び出す関数.
	public override void finishTask(){
		// Undoes the character state set in startSkill and lets the helper finish its own work.
		// The pattern and skill index are kept, so the next entry continues the same pattern.
		base.finishTask();
		
		if( _chara.charaMotionEvent != null ){
			_chara.charaMotionEvent.EffectHighPriority = false;
		}
		_chara.isSkillAction = false;
		_chara.isSkillAccumulate = false;
		
		_chara._isLastNormalAttack = false;
		
		// _SkillUtil stays null until startSkill first runs.
		if( _SkillUtil != null ){
			_SkillUtil.finish_task();
		}
	}
	
	// 各技のアクション実行部分.
	private void ExecSkill( bool motionEnd ){
		// Reads the skill again from the pattern at the current index, so the index must not
		// change between startSkill and the end of the skill.
		List<BattleBossSkill>	list = _execPattern.getListBattleBossSkill();
		BattleBossSkill	skill_data = list[_execSkillIndex];
		SKILL_TYPE skill_type = (SKILL_TYPE)skill_data.skillid0;
		
		// Each case forwards to a wrapper; heal, support, shield and addition types share
		// Exec_HEAL and differ only in target and mode. A type not listed does nothing but still
		// finishes when its motion ends.
		switch( skill_type ){
			case SKILL_TYPE.ATTACK_NORMAL:
				Exec_ATTACK_NORMAL( motionEnd );
				break;

			case SKILL_TYPE.ATTACK_REPEAT:
				Exec_ATTACK_REPEAT( motionEnd );
				break;

			case SKILL_TYPE.ATTACK_DASH:
				Exec_ATTACK_DASH( motionEnd );
				break;

			case SKILL_TYPE.ATTACK_AREA:
				Exec_ATTACK_AREA( motionEnd );
				break;

			case SKILL_TYPE.ATTACK_ALL:
				Exec_ATTACK_ALL( motionEnd );
				break;

			case SKILL_TYPE.SHOOT_NORMAL:
				Exec_SHOOT_NORMAL( motionEnd );
				break;

			case SKILL_TYPE.SHOOT_BACK:
				Exec_SHOOT_BACK( motionEnd );
				break;

			case SKILL_TYPE.SHOOT_RANDOM:
				Exec_SHOOT_RANDOM( motionEnd );
				break;

			case SKILL_TYPE.CREATE_WALL:
				Exec_CREATE_WALL( motionEnd );
				break;

			case SKILL_TYPE.HEAL_OWN:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.Own, bhSkill.eHealMode.Life, skill_type );
				break;

			case SKILL_TYPE.HEAL_ALL:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.All, bhSkill.eHealMode.Life, skill_type );
				break;

			case SKILL_TYPE.SUPPORT_RANDOM:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.Rand, bhSkill.eHealMode.Support, skill_type );
				break;

			case SKILL_TYPE.SUPPORT_OWN:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.Own, bhSkill.eHealMode.Support, skill_type );
				break;

			case SKILL_TYPE.SUPPORT_ALL:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.All, bhSkill.eHealMode.Support, skill_type );
				break;

			case SKILL_TYPE.SHIELD_OWN:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.Own, bhSkill.eHealMode.Shield, skill_type );
				break;

			case SKILL_TYPE.SHIELD_ALL:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.All, bhSkill.eHealMode.Shield, skill_type );
				break;

			case SKILL_TYPE.SUMMON:
				Exec_SUMMON( motionEnd );
				break;

			case SKILL_TYPE.DAMAGED_ATTACK:
				Exec_DAMAGED_ATTACK( motionEnd );
				break;

			case SKILL_TYPE.DAMAGED_SHOOT:
				Exec_DAMAGED_SHOOT( motionEnd );
				break;

			case SKILL_TYPE.DAMAGED_SUPPORT:
				Exec_DAMAGED_SUPPORT( motionEnd );
				break;

			case SKILL_TYPE.ATTACK_FRONT:
				Exec_ATTACK_FRONT( motionEnd );
				break;

			case SKILL_TYPE.LOCKED_SUPPORT:
				Exec_LOCKED_SUPPORT( motionEnd );
				break;

			case SKILL_TYPE.LOCKED_CURSE:
				Exec_LOCKED_CURSE( motionEnd );
				break;

			case SKILL_TYPE.ADDITION_OWN:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.Own, bhSkill.eHealMode.Addition, skill_type );
				break;

			case SKILL_TYPE.ADDITION_ALL:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.All, bhSkill.eHealMode.Addition, skill_type );
				break;

			case SKILL_TYPE.REGENERATION_ALL:
				Exec_REGENERATION( motionEnd, bhSkill.eHealTarget.All );
				break;

			case SKILL_TYPE.HEAL_WEAK:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.Weak, bhSkill.eHealMode.Life, skill_type );
				break;

			case SKILL_TYPE.ATTACK_HIGHJUMP:
				Exec_ATTACK_HIGHJUMP( motionEnd );
				break;

			case SKILL_TYPE.LOCKED_HEAL:
				Exec_LOCKED_HEAL( motionEnd );
				break;

			case SKILL_TYPE.HEAL_POWER:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.All, bhSkill.eHealMode.LifeAndSupport_Attack, skill_type );
				break;

			case SKILL_TYPE.HEAL_DEFENSE:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.All, bhSkill.eHealMode.LifeAndSupport_Defense, skill_type );
				break;

			case SKILL_TYPE.FALL_AREA:
				Exec_FALL_AREA( motionEnd );
				break;

			case SKILL_TYPE.SHOOT_FRONT:
				Exec_SHOOT_FRONT( motionEnd );
				break;

			case SKILL_TYPE.SNIPE_AREA:
				Exec_SNIPE_AREA( motionEnd );
				break;

			case SKILL_TYPE.STEEL_GUARD:
				Exec_STEEL_GUARD( motionEnd );
				break;

			case SKILL_TYPE.SHOOT_CURSE:
				Exec_SHOOT_CURSE( motionEnd );
				break;

			case SKILL_TYPE.ATTACK_CURSE:
				Exec_ATTACK_CURSE( motionEnd );
				break;

			case SKILL_TYPE.SHOOT_SET:
				Exec_SHOOT_SET( motionEnd );
				break;

			case SKILL_TYPE.MAGIC_CIRCLE:
				Exec_MAGIC_CIRCLE( motionEnd );
				break;

			case SKILL_TYPE.ATTACK_BREATH:
				Exec_ATTACK_BREATH( motionEnd );
				break;

			case SKILL_TYPE.ARMOR_BREAK:
				Exec_ARMOR_BREAK( motionEnd );
				break;

			case SKILL_TYPE.KNUCKLE_RUSH:
				Exec_KNUCKLE_RUSH( motionEnd );
				break;
				
			case SKILL_TYPE.SHOOT_REPEAT:
				Exec_SHOOT_REPEAT( motionEnd );
				break;

			case SKILL_TYPE.LOCKED_MAGNET:
				Exec_LOCKED_MAGNET( motionEnd );
				break;

			case SKILL_TYPE.HEAL_STRENGTH:
				Exec_HEAL( motionEnd, bhSkill.eHealTarget.All, bhSkill.eHealMode.LifeAndSupport_Strength, skill_type );
				break;

			case SKILL_TYPE.SHOOT_SPREAD:
				Exec_SHOOT_SPREAD( motionEnd );
				break;

			case SKILL_TYPE.ATTACK_THROW:
				Exec_ATTACK_THROW( motionEnd );
				break;


		}
		//終了チャック.
		if( motionEnd && skill_type!=SKILL_TYPE.ARMOR_BREAK && skill_type!=SKILL_TYPE.LOCKED_MAGNET ){
			_inner_finishFlag = true;
		}
	}
	
	// 各技のアクション実行部分.
	//-------------------------------------
	private bool _bAttack = false;
	/// <summary>
	/// Raised by ExecActionEvent. It and _bAttack are passed by ref so each helper can read and
	/// update them, and skillStartInit clears both.
	/// </summary>
	private bool _bAttackReq = false;
	/// <summary>
	/// ExecSkill sets this when the motion ends, and helpers that end a skill themselves set
	/// _bEndReq; either one makes Execute move to the next skill.
	/// </summary>
	private bool _inner_finishFlag = false;
	private bool _bEndReq = false;
	
	private void Exec_ATTACK_NORMAL( bool motionEnd ){
		// Like most of the wrappers below, this only forwards the shared flags to the helper.
		_SkillUtil.Exec_ATTACK_NORMAL( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_ATTACK_REPEAT( bool motionEnd ){
		_SkillUtil.Exec_ATTACK_REPEAT( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_ATTACK_DASH( bool motionEnd ){
		_SkillUtil.Exec_ATTACK_DASH( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_ATTACK_AREA( bool motionEnd ){
		_SkillUtil.Exec_ATTACK_AREA( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_ATTACK_ALL( bool motionEnd ){
		_SkillUtil.Exec_ATTACK_ALL( motionEnd, ref _bAttack, ref _bAttackReq );
	}

	//-------------------------------------
	bool _bSeHit = false;
	
	/// <summary>
	/// The sound plays once per skill motion, on the first frame where the motion has ended or an
	/// attack request is pending.
	/// </summary>
	private void Exec_SHOOT_NORMAL( bool motionEnd ){
		_SkillUtil.Exec_SHOOT_NORMAL( motionEnd, ref _bAttack, ref _bAttackReq );
		
		//SE
		if( motionEnd || _bAttackReq ){
			//1回鳴らす
			if( _bSeHit==false ){
				string	se_name = null;
				
				WeaponKind	kind = WeaponKind.NONE;
				
				BattleParam	prm = _chara._param;
				if( prm.WeaponParam != null ){
					kind = prm.WeaponParam.type;
				}
				
				// The gender type check comes before the weapon kind. With no weapon parameter the
				// kind stays NONE, and a kind other than gun or rifle plays nothing but still
				// marks the sound as done.
				if( prm.genderType == GENDER_TYPE.Kraken ){
					se_name = "SE_IKA_SUMI2";
				}else if( kind == WeaponKind.GUN ){
					se_name = "SE_GUN_SHOT_01";
				}else if( kind == WeaponKind.RIFLE ){
					se_name = "SE_RIFLE_GUN2";
				}
				if( se_name != null ){
					_sePlayer.PlaySE( se_name, _chara._transform.position, 1.0f, false );
				}
				_bSeHit = true;
			}
		}
	}
	
	//-------------------------------------
	private void Exec_SHOOT_BACK( bool motionEnd ){
		// Same single-sound rule and choice order as Exec_SHOOT_NORMAL.
		_SkillUtil.Exec_SHOOT_BACK( motionEnd, ref _bAttack, ref _bAttackReq );
		
		//SE
		if( motionEnd || _bAttackReq ){
			//1回鳴らす
			if( _bSeHit==false ){
				string	se_name = null;
				
				WeaponKind	kind = WeaponKind.NONE;
				
				BattleParam	prm = _chara._param;
				if( prm.WeaponParam != null ){
					kind = prm.WeaponParam.type;
				}
				
				if( prm.genderType == GENDER_TYPE.Kraken ){
					se_name = "SE_IKA_SUMI2";
				}else if( kind == WeaponKind.GUN ){
					se_name = "SE_GUN_SHOT_01";
				}else if( kind == WeaponKind.RIFLE ){
					se_name = "SE_RIFLE_GUN2";
				}
				if( se_name != null ){
					_sePlayer.PlaySE( se_name, _chara._transform.position, 1.0f, false );
				}
				_bSeHit = true;
			}
		}
	}
	
	//-------------------------------------
	private void Exec_SHOOT_RANDOM( bool motionEnd ){
		// Same single-sound rule as Exec_SHOOT_NORMAL, with a different set of sound names for
		// this type.
		_SkillUtil.Exec_SHOOT_RANDOM( motionEnd, ref _bAttack, ref _bAttackReq );
		
		//SE
		if( motionEnd || _bAttackReq ){
			//1回鳴らす
			if( _bSeHit==false ){
				string	se_name = null;
				
				WeaponKind	kind = WeaponKind.NONE;
				
				BattleParam	prm = _chara._param;
				if( prm.WeaponParam != null ){
					kind = prm.WeaponParam.type;
				}
				
				if( prm.genderType == GENDER_TYPE.Kraken ){
					se_name = "SE_GIANTSQUID_SHOOT_R";
				}else if( kind == WeaponKind.GUN ){
					se_name = "SE_GUN_WAZA";
				}else if( kind == WeaponKind.RIFLE ){
					se_name = "SE_RIFLE_WAZA";
				}
				if( se_name != null ){
					_sePlayer.PlaySE( se_name, _chara._transform.position, 1.0f, false );
				}
				_bSeHit = true;
			}
		}
	}
	
	//-------------------------------------
	private void Exec_CREATE_WALL( bool motionEnd ){
		_SkillUtil.Exec_CREATE_WALL( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_HEAL( bool motionEnd, bhSkill.eHealTarget target, bhSkill.eHealMode mode, SKILL_TYPE skill_type){
		// The target and mode, fixed for each skill type in ExecSkill, tell the shared helper whom
		// to affect and how.
		_SkillUtil.Exec_HEAL( motionEnd, ref _bAttack, ref _bAttackReq, target, mode, skill_type );
	}
	
	//-------------------------------------
	private void Exec_SUMMON( bool motionEnd ){
		_SkillUtil.Exec_SUMMON( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_DAMAGED_ATTACK( bool motionEnd ){
		_SkillUtil.Exec_DAMAGED_ATTACK( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_DAMAGED_SHOOT( bool motionEnd ){
		// Same once-per-skill sound as Exec_SHOOT_NORMAL, with the two checks nested in the
		// opposite order.
		_SkillUtil.Exec_DAMAGED_SHOOT( motionEnd, ref _bAttack, ref _bAttackReq );
		
		//SE
		if( _bSeHit == false ){
			if( motionEnd || _bAttackReq ){
				//1回鳴らす
				string	se_name = null;
				
				WeaponKind	kind = WeaponKind.NONE;
				
				BattleParam	prm = _chara._param;
				if( prm.WeaponParam != null ){
					kind = prm.WeaponParam.type;
				}
				
				if( prm.genderType == GENDER_TYPE.Kraken ){
					se_name = "SE_IKA_SUMI2";
				}else if( kind == WeaponKind.GUN ){
					se_name = "SE_GUN_SHOT_01";
				}else if( kind == WeaponKind.RIFLE ){
					se_name = "SE_RIFLE_GUN2";
				}
				if( se_name != null ){
					_sePlayer.PlaySE( se_name, _chara._transform.position, 1.0f, false );
				}
				_bSeHit = true;
			}
		}
	}
	
	//-------------------------------------
	private void Exec_DAMAGED_SUPPORT( bool motionEnd ){
		_SkillUtil.Exec_DAMAGED_SUPPORT( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_ATTACK_FRONT( bool motionEnd ){
		_SkillUtil.Exec_ATTACK_FRONT( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_LOCKED_SUPPORT( bool motionEnd ){
		// Locked skills also receive _bEndReq, so the helper can end the skill independently of
		// the motion.
		_SkillUtil.Exec_LOCKED_SUPPORT( motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq );
	}
	
	//-------------------------------------
	private void Exec_LOCKED_CURSE( bool motionEnd ){
		_SkillUtil.Exec_LOCKED_CURSE( motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq );
	}
	
	//-------------------------------------
	private void Exec_REGENERATION( bool motionEnd, bhSkill.eHealTarget target ){
		_SkillUtil.Exec_REGENERATION( motionEnd, ref _bAttack, ref _bAttackReq, target );
	}
	
	//-------------------------------------
	private void Exec_ATTACK_HIGHJUMP( bool motionEnd ){
		_SkillUtil.Exec_ATTACK_HIGHJUMP( motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq );
	}
	
	//-------------------------------------
	private void Exec_LOCKED_HEAL( bool motionEnd ){
		bool	bSE = false;
		// The helper raises bSE on frames where a sound should play.
		_SkillUtil.Exec_LOCKED_HEAL( motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq, ref bSE );
		if( bSE ){
			// The first signal in a skill plays a positional start sound; later signals play a
			// different sound through the overload that takes no position.
			if( !_bSeHit ){
				_sePlayer.PlaySE( "SE_HISSATSU_START_01", _chara._transform.position, 1.0f, false );
				_bSeHit = true;
			}else{
				_sePlayer.PlaySE( "SE_MAGIC_CURE_01" );
			}
		}
	}
	
	//-------------------------------------
	private void Exec_FALL_AREA( bool motionEnd ){
		_SkillUtil.Exec_FALL_AREA( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_SHOOT_FRONT( bool motionEnd ){
		// Uses the same once-per-skill rule and sound names as Exec_SHOOT_RANDOM.
		_SkillUtil.Exec_SHOOT_FRONT( motionEnd, ref _bAttack, ref _bAttackReq );
		
		//SE
		if( motionEnd || _bAttackReq ){
			//1回鳴らす
			if( _bSeHit==false ){
				string	se_name = null;
				
				WeaponKind	kind = WeaponKind.NONE;
				
				BattleParam	prm = _chara._param;
				if( prm.WeaponParam != null ){
					kind = prm.WeaponParam.type;
				}
				
				if( prm.genderType == GENDER_TYPE.Kraken ){
					se_name = "SE_GIANTSQUID_SHOOT_R";
				}else if( kind == WeaponKind.GUN ){
					se_name = "SE_GUN_WAZA";
				}else if( kind == WeaponKind.RIFLE ){
					se_name = "SE_RIFLE_WAZA";
				}
				if( se_name != null ){
					_sePlayer.PlaySE( se_name, _chara._transform.position, 1.0f, false );
				}
				_bSeHit = true;
			}
		}
	}
	
	//-------------------------------------
	private void Exec_SNIPE_AREA( bool motionEnd ){
		// Same single sound and names as Exec_SHOOT_FRONT.
		_SkillUtil.Exec_SNIPE_AREA( motionEnd, ref _bAttack, ref _bAttackReq );
		
				//SE
		if( motionEnd || _bAttackReq ){
			//1回鳴らす
			if( _bSeHit==false ){
				string	se_name = null;
				
				WeaponKind	kind = WeaponKind.NONE;
				
				BattleParam	prm = _chara._param;
				if( prm.WeaponParam != null ){
					kind = prm.WeaponParam.type;
				}
				
				if( prm.genderType == GENDER_TYPE.Kraken ){
					se_name = "SE_GIANTSQUID_SHOOT_R";
				}else if( kind == WeaponKind.GUN ){
					se_name = "SE_GUN_WAZA";
				}else if( kind == WeaponKind.RIFLE ){
					se_name = "SE_RIFLE_WAZA";
				}
				if( se_name != null ){
					_sePlayer.PlaySE( se_name, _chara._transform.position, 1.0f, false );
				}
				_bSeHit = true;
			}
		}
	}
	
	//-------------------------------------
	private void Exec_STEEL_GUARD( bool motionEnd ){
		_SkillUtil.Exec_STEEL_GUARD( motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq );
	}
	
	//-------------------------------------
	private void Exec_SHOOT_CURSE( bool motionEnd ){
		// Same once-per-skill sound and names as Exec_SHOOT_NORMAL.
		_SkillUtil.Exec_SHOOT_CURSE( motionEnd, ref _bAttack, ref _bAttackReq );
				
		if( _bSeHit == false ){
			//SE
			if( motionEnd || _bAttackReq ){
				//1回鳴らす
				string	se_name = null;
				
				WeaponKind	kind = WeaponKind.NONE;
				
				BattleParam	prm = _chara._param;
				if( prm.WeaponParam != null ){
					kind = prm.WeaponParam.type;
				}
				
				if( prm.genderType == GENDER_TYPE.Kraken ){
					se_name = "SE_IKA_SUMI2";
				}else if( kind == WeaponKind.GUN ){
					se_name = "SE_GUN_SHOT_01";
				}else if( kind == WeaponKind.RIFLE ){
					se_name = "SE_RIFLE_GUN2";
				}
				if( se_name != null ){
					_sePlayer.PlaySE( se_name, _chara._transform.position, 1.0f, false );
				}
				_bSeHit = true;
			}
		}
	}
	
	//-------------------------------------
	private void Exec_ATTACK_CURSE( bool motionEnd ){
		_SkillUtil.Exec_ATTACK_CURSE( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_SHOOT_SET( bool motionEnd ){
		_SkillUtil.Exec_SHOOT_SET( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_MAGIC_CIRCLE( bool motionEnd ){
		_SkillUtil.Exec_MAGIC_CIRCLE( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_ATTACK_BREATH( bool motionEnd ){
		_SkillUtil.Exec_ATTACK_BREATH( motionEnd, ref _bAttack, ref _bAttackReq );
	}
	
	//-------------------------------------
	private void Exec_ARMOR_BREAK( bool motionEnd ){
		// The helper's _bEndReq is the only way this skill ends, since ExecSkill ignores the
		// motion end for it.
		_SkillUtil.Exec_ARMOR_BREAK( motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq );
	}
	
	//-------------------------------------
	private void Exec_KNUCKLE_RUSH( bool motionEnd ){
		_SkillUtil.Exec_KNUCKLE_RUSH( motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq );
	}

	//-------------------------------------
	private void Exec_SHOOT_REPEAT( bool motionEnd ){
		bool	bSE = false;
		// Unlike the other shooting types, there is no _bSeHit guard here: a sound plays on every
		// frame the helper raises bSE.
		_SkillUtil.Exec_SHOOT_REPEAT( motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq, ref bSE );
		if( bSE ){
			//SE
			string	se_name = null;
			
			WeaponKind	kind = WeaponKind.NONE;
			
			BattleParam	prm = _chara._param;
			if( prm.WeaponParam != null ){
				kind = prm.WeaponParam.type;
			}
			
			if( prm.genderType == GENDER_TYPE.Kraken ){
				se_name = "SE_IKA_SUMI2";
			}else if( kind == WeaponKind.GUN ){
				se_name = "SE_GUN_SHOT_01";
			}else if( kind == WeaponKind.RIFLE ){
				se_name = "SE_RIFLE_GUN2";
			}
			if( se_name != null ){
				_sePlayer.PlaySE( se_name, _chara._transform.position, 1.0f, false );
			}
		}
	}

	//-------------------------------------
	private void Exec_LOCKED_MAGNET( bool motionEnd ){
		// Like ARMOR_BREAK, this skill ends only through _bEndReq.
		_SkillUtil.Exec_LOCKED_MAGNET( motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq );
	}

	//-------------------------------------
	private void Exec_SHOOT_SPREAD( bool motionEnd ){
		// Same once-per-skill sound and names as Exec_SHOOT_NORMAL.
		_SkillUtil.Exec_SHOOT_SPREAD( motionEnd, ref _bAttack, ref _bAttackReq );
		
		//SE
		if( _bSeHit == false ){
			if( motionEnd || _bAttackReq ){
				//1回鳴らす
				string	se_name = null;
				
				WeaponKind	kind = WeaponKind.NONE;
				
				BattleParam	prm = _chara._param;
				if( prm.WeaponParam != null ){
					kind = prm.WeaponParam.type;
				}
				
				if( prm.genderType == GENDER_TYPE.Kraken ){
					se_name = "SE_IKA_SUMI2";
				}else if( kind == WeaponKind.GUN ){
					se_name = "SE_GUN_SHOT_01";
				}else if( kind == WeaponKind.RIFLE ){
					se_name = "SE_RIFLE_GUN2";
				}
				if( se_name != null ){
					_sePlayer.PlaySE( se_name, _chara._transform.position, 1.0f, false );
				}
				_bSeHit = true;
			}
		}
	}
	
	//-------------------------------------
	private void Exec_ATTACK_THROW( bool motionEnd ){
		// Also receives _bEndReq, so the helper can end the throw itself as well as through the
		// motion end.
		_SkillUtil.Exec_ATTACK_THROW( motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq );
	}
}
