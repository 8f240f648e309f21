/*
 * Runs a battle character's special skill from start to finish. CheckEntry decides each frame
 * whether a skill begins: enemies count down an automatic timer, any character can have a pending
 * request, and a boss pattern already in progress re-enters on its own. StartSkill then picks
 * either a boss pattern, which is a list of skills run one after another through ex_StartSkill, or
 * the character's single active skill through normal_StartSkill. Execute drives an optional charge
 * wait, then hands each frame to ExecSkill, which dispatches by skill type to a per-type
 * bhSkillUtil helper and plays sound effects. Per-skill flags such as _bAttack, _bAttackReq and
 * _bEndReq are shared by reference with that helper and are reset by skillStartInit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class bhSkill : baseBehavior {
	/// <summary>
	/// Chooses whom Exec_HEAL affects. ExecSkill maps each healing, support, shield and addition
	/// skill type to one of these values and passes it to the helper.
	/// </summary>
	internal enum eHealTarget {
		Own,
		All,
		Rand,
		Weak
	}

	/// <summary>
	/// Chooses what Exec_HEAL restores or grants. The three LifeAndSupport values are used by
	/// HEAL_POWER, HEAL_DEFENSE and HEAL_STRENGTH, which all target every ally.
	/// </summary>
	internal enum eHealMode {
		Life,
		Support,
		Addition,
		Shield,
		LifeAndSupport_Attack,
		LifeAndSupport_Defense,
		LifeAndSupport_Strength,
	}

	/// <summary>
	/// Set by the helper once the skill's hit has been carried out. Several Exec_* methods wait for
	/// it before playing their hit sound, and CREATE_TRAP and GATHER use it so they fire only once.
	/// </summary>
	private bool _bAttack;
	/// <summary>
	/// Raised by ExecActionEvent when the animation reaches its action frame. Handlers treat it, or
	/// the end of the motion, as the cue to act, and CREATE_TRAP and GATHER clear it after acting.
	/// </summary>
	private bool _bAttackReq;
	/// <summary>
	/// Set by the helper only for skill types whose handler receives it by reference. Execute ends
	/// the skill on it even while the motion is still playing.
	/// </summary>
	private bool _bEndReq;
	/// <summary>
	/// Ensures a hit sound plays only once per skill. skillStartInit clears it.
	/// </summary>
	private bool _bSeHit;
	/// <summary>
	/// Per-skill counters and an init flag. They are zeroed at each skill start.
	/// </summary>
	private float _timeCounter;
	private float _valueCounter;
	private int _numCounter;
	private bool _initFlag;
	/// <summary>
	/// Starting position recorded by hitSkill when it evaluates ATTACK_HIGHJUMP.
	/// </summary>
	private Vector3 _backPosition;
	/// <summary>
	/// Set by ExecSkill when the motion ends, except for the three skill types that must finish
	/// through _bEndReq.
	/// </summary>
	private bool _inner_finishFlag;

	/// <summary>
	/// Number of skills started so far. While it is zero, getAutoSkillTime uses the first-skill
	/// delay; after that it uses the repeat delay.
	/// </summary>
	private int _nSkillNum;
	/// <summary>
	/// Effect object destroyed when the character dies during the skill or when a normal skill
	/// finishes.
	/// </summary>
	private GameObject _effectGameObj;
	/// <summary>
	/// Charge timers. Execute adds frame time to the elapsed value until it reaches the total.
	/// skillStartInit zeroes both, which is how Execute leaves the charge phase.
	/// </summary>
	private float _fSkillAccumulatePassTime;
	private float _fSkillAccumulateAllTime;
	/// <summary>
	/// Target count from hitSkill, handed to the helper as SkillTargetNum.
	/// </summary>
	private int _nSkillTargetNum;

	/// <summary>
	/// Helper built fresh for each skill from its skill type.
	/// </summary>
	private bhSkillUtil _SkillUtil;
	/// <summary>
	/// Boss pattern in progress; null when no pattern is running. While it is set, CheckEntry
	/// starts the next skill of the pattern without waiting for a timer.
	/// </summary>
	private BattleBossPattern _execPattern;
	/// <summary>
	/// Index into the pattern's skill list. Execute advances it after each skill and resets it to 0
	/// when the list is used up.
	/// </summary>
	private int _execSkillIndex;
	/// <summary>
	/// Countdown in seconds until an enemy's next automatic skill. It is refilled by
	/// getAutoSkillTime at every skill start.
	/// </summary>
	private float _skillTime;

	private List<int> _targetList = new List<int>();
	/// <summary>
	/// Animation name that the pattern path polls to detect the end of the motion.
	/// </summary>
	private string _skillMotionName = string.Empty;

	/// <summary>
	/// Starts the countdown with the first-skill delay, since _nSkillNum is still 0. It also builds
	/// the skill list of every boss pattern up front, because StartSkill and Execute later index
	/// into those lists.
	/// </summary>
	public bhSkill(CharaBehavior chr) : base(chr) {
		mode = eBehaviorMode.Skill;
		_nSkillNum = 0;
		_skillTime = getAutoSkillTime();
		
		BattleParam param = _chara._param;
		List<BattleBossPattern> bpattern_list = param.getListPattern();
		foreach(BattleBossPattern current_bpattern in bpattern_list) {
			current_bpattern.makeListBattleBossSkill();
		}
		
	}

	/// <summary>
	/// Releases references and then runs the base cleanup. skillStartInit calls
	/// _targetList.Clear(), so no skill may start after this has nulled the list.
	/// </summary>
	public void ClearBaseBehavior()
	{
		_targetList = null;
		_effectGameObj = null;
		base.ClearBaseBehavior();		
	}
	
	/// <summary>
	/// Picks the delay before the next automatic skill. Example: firstautoSkill 3 and autoSkill 10
	/// give 3 seconds for the first skill and 10 seconds after that; a firstautoSkill of 0 or less
	/// falls back to autoSkill from the start.
	/// </summary>
	private float getAutoSkillTime() {
		float retTime = 0.0f;

		if(_nSkillNum > 0) {
			retTime = _chara._param.autoSkill;
		} else {
			retTime = _chara._param.firstautoSkill;
			if(retTime <= 0.0f) {
				retTime = _chara._param.autoSkill;
			}
		}

		return retTime;
	}
	
	/// <summary>
	/// The &amp;&amp; binds tighter than ||, so this is true when a positive first delay applies
	/// before the first skill, or when autoSkill is positive at any time.
	/// </summary>
	private bool isEnemySkill() {
		bool isFlag = _nSkillNum == 0 && _chara._param.firstautoSkill > 0.0f ||
			_chara._param.autoSkill > 0.0f;
		return isFlag;
	}
	
	/// <summary>
	/// Dropping the pattern makes the next StartSkill choose a fresh one through
	/// bhExAttack.think_attack.
	/// </summary>
	public override void continueReset() {
		_execPattern = null;
	}

	/// <summary>
	/// Returns true when a skill starts this frame. It checks, in order: not parachuting, the
	/// running pattern still fits the HP window, and the enemy auto-timer. Finally, either a
	/// pending request or a live pattern starts the skill.
	/// </summary>
	public override bool CheckEntry() {
		if(_chara.isParachuting()) {
			return false;
		}

		// A running boss pattern is kept only while HP stays inside its percent window, bounds
		// included.
		if(_execPattern != null) {
			BattleParam bparam = _chara._param;
			int now_hp = bparam.hp;
			// HP as a whole percent, truncated. Example: hp 450 with hpMax 1000 gives 450 * 0.001
			// * 100 = 45, so a pattern with hpstart 30 and hpend 50 keeps running.
			int cur_hp_percent = (int)(now_hp * bparam.inv_hpMax * 100.0f);
			if(_execPattern.hpstart > cur_hp_percent || 
				 _execPattern.hpend < cur_hp_percent) {
				_execPattern = null;
			}
		}

		BattleParam param = _chara._param;

		// The automatic timer runs only for enemies that have an auto-skill delay and no pattern
		// running.
		if(_chara._type == eCharaType.ENEMY && isEnemySkill() && _execPattern == null) {
			CharaStatus charaStatus = _chara._charaStatus;
			// A silenced enemy neither counts down nor starts a skill this frame, even if a
			// request is pending.
			if(charaStatus.isSilent()) {
				return false;
			}

			SKILL_TYPE skill = (SKILL_TYPE)param.atvSkillID;
			// For enemy attack skills the timer pauses while the enemy is attacking, and the
			// request waits until the enemy is back in the Wait state, so a skill never cuts into
			// an attack.
			if( Constants.isSkillAttackForEnemy(skill) ) {
				if(_chara.GetState() != eCharaState.Attack) {
					_skillTime -= BattleManager.GetDeltaTime();
				}

				bool findTarget = true;

				if(_skillTime <= 0.0f && _chara.GetState() == eCharaState.Wait && findTarget ) {
					_chara.RequestSkill(1.0f);
				}

			}


			else if(skill == SKILL_TYPE.SUMMON) {
				_skillTime -= BattleManager.GetDeltaTime();
				// SUMMON fires only while at most 9 enemies are counted, which caps how many
				// summons can pile up. If the cap is reached, the timer keeps running below zero
				// and the skill fires as soon as the count drops.
				if(_skillTime <= 0.0f && _battleManager.GetMemberCount(eCharaType.ENEMY, false, false, true, false) <= 9) {
					_chara.RequestSkill(1.0f);
				}
			}

			else {
				_skillTime -= BattleManager.GetDeltaTime();
				if(_skillTime <= 0.0f) {
					_chara.RequestSkill(1.0f);
				}
			}
		}

		// Clearing the request before StartSkill keeps one request from starting two skills. A
		// non-null pattern re-enters here each time Execute finishes one of its skills.
		if( _chara._skillRequest || _execPattern != null ) {
			_chara._skillRequest = false;
			StartSkill();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Resets all per-skill state. It runs at each skill start and again when a charge completes;
	/// the second run zeroes the charge timers so Execute moves on to the skill itself. For enemies
	/// it also refills the auto-skill countdown.
	/// </summary>
	private void skillStartInit() {
		if(_chara._type == eCharaType.ENEMY) {
			_skillTime = getAutoSkillTime();
		}

		_bAttack = false;
		_bAttackReq = false;
		_bEndReq = false;
		_bSeHit = false;
		_timeCounter = 0.0f;
		_valueCounter = 0.0f;
		_numCounter = 0;
		_initFlag = false;
		_targetList.Clear();
		_inner_finishFlag = false;
		
		// Marks the character as acting in a skill. finishTask clears the flag again.
		_chara.SuperArmorDamage = 0;
		_chara.isSkillAction = true;

		_fSkillAccumulatePassTime = 0.0f;
		_fSkillAccumulateAllTime = 0.0f;
	}

	/// <summary>
	/// With no pattern running, it asks bhExAttack.think_attack for one and falls back to the
	/// character's own skill if none comes back. Then, for an existing or new pattern, it starts
	/// the skill at _execSkillIndex. Skills after the first in a pattern do not increase
	/// _nSkillNum.
	/// </summary>
	private void StartSkill() {
		if(_execPattern == null) {
			_execSkillIndex = 0;	

			// _execSkillIndex was reset to 0 just above, so a new pattern always starts from its
			// first skill.
			_execPattern = bhExAttack.think_attack(_chara._param);
			
			if(_execPattern == null) {
				normal_StartSkill();
			} else {
				_nSkillNum++;
			}
		}

		if(_execPattern != null) {
			List<BattleBossSkill> bboss_list = _execPattern.getListBattleBossSkill();
			// With an empty list no skill is started here.
			if(bboss_list.Count > 0) {
				BattleBossSkill current_bskill = bboss_list[_execSkillIndex];
				ex_StartSkill(current_bskill);

				// Action time is the skill's own atkspeed scaled by the support attack-speed
				// factor. Example: atkspeed 1.2 with a factor of 0.5 gives 0.6.
				float atkSpeed = _chara._charaStatus.GetSupportAtkSpeed();
				_chara.SetActionTime( current_bskill.atkspeed * atkSpeed );
				_chara._isMoveReq = false;
			}
		}
	}

	/// <summary>
	/// Reads the Shortcut ability. It returns how much charge time to cut and a damage multiplier,
	/// defaulting to 0 and 1. An ability param1 of about zero is turned back into 1 so the
	/// multiplier never wipes out damage. Example: param0 1.5 and param1 0 give time 1.5 and attack
	/// 1.
	/// </summary>
	internal static string AbilityShorcutCheck(BattleParam bparam, out float time, out float attack) {
		string chargemotion = null;
		time = 0.0f;
		attack = 1.0f;

		//アビリティショートカット
		skillParameter abl = bparam.GetAbility_Param0(ABILITY_TYPE.Shortcut, null, true);
		if(abl != null) {
			time = abl.param0;
			attack = abl.param1;
			if(Mathf.Abs(attack)<float.Epsilon) {
				attack = 1f;
			}
		}

		return chargemotion;
	}
	
	/// <summary>
	/// Starts one skill of a boss pattern. Its type and charge settings come from the
	/// BattleBossSkill record instead of the character's parameters, and the motion is played by
	/// name through SetExtraState.
	/// </summary>
	private void ex_StartSkill(BattleBossSkill skill_data) {
		SKILL_TYPE skill_type = (SKILL_TYPE)skill_data.skillid0;
		skillStartInit();
		
		// Unlike normal_StartSkill, this path calls into the helper without a null check, so every
		// skillid0 used in a pattern must have a helper.
		_SkillUtil = bhSkillUtil.initializeSkillUtil(skill_type);
		_SkillUtil.initialize_ExAttack(_chara, skill_data);
		
		string skill_motion_charge	                   = skill_data.chargemotion;
		float skill_charge_time = skill_data.charge;
		// The charge phase is used only when a charge motion name is given and the charge time is
		// positive.
		bool isAccumulate = skill_motion_charge!=null && skill_motion_charge.Length>0 && skill_charge_time>0;

		if(isAccumulate) {
			// The motion name is built from the skill id; for example, id 12 gives "ExCharge12"
			// while charging and "ExSkill12" for the action.
			_skillMotionName = "ExCharge" + skill_data.skillid;
			_chara.SetExtraState(_skillMotionName, 0.3f);		
			_chara.isSkillAccumulate = true;
			_fSkillAccumulateAllTime = skill_charge_time;

			//アビリティショートカット
			float atime,aattack;
			string ascmotion = AbilityShorcutCheck(_chara._param, out atime, out aattack);
			// The shortcut time shortens the charge. Example: charge 2.0 minus 0.5 leaves 1.5
			// seconds. If the result is 0 or less, Execute skips the charge wait and polls this
			// charge motion as if it were the skill motion.
			_fSkillAccumulateAllTime -= atime;
			_SkillUtil.abilityShorcutAttackRate = aattack;
		} else {
			// Throw skills reuse the normal attack motion instead of a per-skill "ExSkill" clip.
			if(skill_type == SKILL_TYPE.ATTACK_THROW) {
				_skillMotionName = eCharaMotionState.MotionAttack.ToString();
			}else{
				_skillMotionName = "ExSkill" + skill_data.skillid;
			}

			_SkillUtil.abilityShorcutAttackRate = 1f;
			_chara.SetExtraState(_skillMotionName, 0.3f);
			_chara.isSkillAccumulate = false;
		}
		
		// The character is turned to its side's facing, except for type 0, ATTACK_REPEAT and
		// KNUCKLE_RUSH.
		if( (int)skill_type != 0 && skill_type != SKILL_TYPE.ATTACK_REPEAT && skill_type != SKILL_TYPE.KNUCKLE_RUSH ) {
			_chara._charaMat.SetDirection(_chara._type);
		}
		
		// Lock-type skills loop their animation, so the motion never ends on its own; those skills
		// finish through the helper.
		if ( Constants.isSkillLockType(skill_type) )	{
			_chara._animState.wrapMode = WrapMode.Loop;
		}
		
		// Bone以下にエフェクト付けて回転するタイプのやつは
		// Bone以下にぶら下がるスロットエフェクトを最大に変える (全域ガチャ、SS終了時に戻す)
		if (_chara.charaMotionEvent != null && skill_type == SKILL_TYPE.ATTACK_ALL) {
			_chara.charaMotionEvent.EffectHighPriority = true;
		}
	}

	/// <summary>
	/// Starts the character's own active skill (atvSkillID). It uses SPChargeMotionName and
	/// SPChargeTime for charging and drives the motion through SetState instead of named clips.
	/// </summary>
	private void normal_StartSkill() {
		_nSkillNum++;
		skillStartInit();
		
		SKILL_TYPE skill_type = (SKILL_TYPE)_chara._param.atvSkillID;
		_SkillUtil = bhSkillUtil.initializeSkillUtil(skill_type);
		if(_SkillUtil != null) {
			_SkillUtil.initialize_param(skill_type, _chara);
		}

		string skill_motion_charge = _chara._param.SPChargeMotionName;
		float skill_charge_time = _chara._param.SPChargeTime;
		// The same charge rule as the pattern path: a non-empty charge motion and a positive time
		// are both needed.
		bool isAccumulate = skill_motion_charge!=null && skill_motion_charge.Length>0 && skill_charge_time>0;

		if(isAccumulate) {
			// Enters the SkillAccumulate state. The target count is taken later, in Execute, when
			// the charge completes.
			_chara.SetState(eCharaState.SkillAccumulate, 0, 0.5f);
			_chara.isSkillAccumulate = true;
			_fSkillAccumulateAllTime = skill_charge_time;
			
			//アビリティショートカット
			float atime,aattack;
			string ascmotion = AbilityShorcutCheck(_chara._param, out atime, out aattack);
			_fSkillAccumulateAllTime -= atime;
			if(_SkillUtil!=null) {
				_SkillUtil.abilityShorcutAttackRate = aattack;
			}

		} else {
			if(skill_type == SKILL_TYPE.ATTACK_THROW) {
				_chara.SetExtraState(eCharaMotionState.MotionAttack.ToString(),0.3f);
			}else{
				_chara.SetState(eCharaState.Skill);
			}
			_chara.isSkillAccumulate = false;
			
			// Without charging, targets are counted right away so the helper knows how many it
			// will hit.
			_nSkillTargetNum = hitSkill();
			if(_SkillUtil!=null) {
				_SkillUtil.SkillTargetNum = _nSkillTargetNum;
				_SkillUtil.abilityShorcutAttackRate = 1f;
			}

		}
		
		// Unlike the pattern path, ATTACK_THROW keeps its current facing here as well.
		if( (int)skill_type != 0 && skill_type != SKILL_TYPE.ATTACK_REPEAT && skill_type != SKILL_TYPE.KNUCKLE_RUSH && skill_type != SKILL_TYPE.ATTACK_THROW) {
			_chara._charaMat.SetDirection(_chara._type);
		}
		
		if ( Constants.isSkillLockType(skill_type) )	{
			_chara._animState.wrapMode = WrapMode.Loop;
		}

		// Mutated enemies play a voice clip keyed by character id, padded to five digits: cid 123
		// gives "VOICE_00123_2".
		if (_chara._type == eCharaType.ENEMY && _chara.isMutated()) {
			SePlayer sePlayer = SoundManager.GetSePlayer();
			string seKey = string.Format("VOICE_{0:D5}_2", _chara._param.cid);
			sePlayer.PlayVoice(seKey, Vector3.zero, 1.0f, 1.2f);
		}
		// Bone以下にエフェクト付けて回転するタイプのやつは
		// Bone以下にぶら下がるスロットエフェクトを最大に変える (全域ガチャ、SS終了時に戻す)
		if (_chara.charaMotionEvent != null && skill_type == SKILL_TYPE.ATTACK_ALL) {
			_chara.charaMotionEvent.EffectHighPriority = true;
		}
	}

	/// <summary>
	/// Runs one frame of the skill and returns true when the behavior is over. It has two parallel
	/// paths, a normal skill and a boss pattern. In each path the charge wait comes first, then the
	/// skill phase. Death ends the skill at once on either path.
	/// </summary>
	public override bool Execute() {
		// On death the skill ends immediately without advancing the pattern index.
		if(!_chara.IsAlive()) {
			// 倒された時に、エフェクト消去
			if (_effectGameObj != null) {
				GameObject.Destroy(_effectGameObj);
			}
			return true;
		}

		if(_execPattern == null) {
			// Charge phase: isSkillAccumulate stays true and the total stays positive until the
			// elapsed time reaches it.
			if(_chara.isSkillAccumulate && _fSkillAccumulateAllTime>0) {
				_fSkillAccumulatePassTime += BattleManager.GetDeltaTime();
				if(_fSkillAccumulateAllTime <= _fSkillAccumulatePassTime) {
					// This resets the charge timers to 0, so from the next frame the skill branch
					// runs. It must happen before the state change and target count below, because
					// it also clears the per-skill flags.
					skillStartInit();
					SKILL_TYPE charStype = (SKILL_TYPE)_chara._param.atvSkillID;
					if(	_SkillUtil!=null ) {
						charStype = _SkillUtil.SkillType;
					}
					if(charStype == SKILL_TYPE.ATTACK_THROW) {
						_chara.SetExtraState(eCharaMotionState.MotionAttack.ToString(), 0.5f);
					}else{
						_chara.SetState(eCharaState.Skill, 0, 0.5f);
					}
					_chara.isSkillAccumulate = false;
				
					_nSkillTargetNum = hitSkill();
					if(_SkillUtil!=null) {
						_SkillUtil.SkillTargetNum = _nSkillTargetNum;
					}
				}
			} else {
				// The normal path detects the end of the motion through the Skill state. It
				// dispatches on atvSkillID even though the charge step above read the type from
				// the helper.
				bool motionEnd = !_chara.isStatePlaying(eCharaState.Skill);
				ExecSkill(motionEnd, (SKILL_TYPE)_chara._param.atvSkillID);
				// The skill ends when its motion has finished or when the helper has requested an
				// end; the leftover effect is destroyed on the way out.
				if(_inner_finishFlag || _bEndReq) {
					if (_effectGameObj != null) {
						GameObject.Destroy(_effectGameObj);
					}
					return true;
				}
			}
		} else {
			// Pattern charge phase: it waits in the same way, then switches to the action clip by
			// name.
			if(_chara.isSkillAccumulate && _fSkillAccumulateAllTime>0) {
				_fSkillAccumulatePassTime += BattleManager.GetDeltaTime();
				if(_fSkillAccumulateAllTime <= _fSkillAccumulatePassTime) {
					// The motion name is set before skillStartInit, which does not touch it, and
					// is then played by SetExtraState.
					List<BattleBossSkill> bboss_list = _execPattern.getListBattleBossSkill();
					
					SKILL_TYPE charStype = (SKILL_TYPE)_chara._param.atvSkillID;
					if(	_SkillUtil!=null ) {
						charStype = _SkillUtil.SkillType;
					}
					if(charStype == SKILL_TYPE.ATTACK_THROW) {
						_skillMotionName = eCharaMotionState.MotionAttack.ToString();
					}else{
						_skillMotionName = "ExSkill" + bboss_list[_execSkillIndex].skillid;
					}
					skillStartInit();
					
					_chara.isSkillAccumulate = false;
					_chara.SetExtraState(_skillMotionName, 0.3f);
				}
			} else {
				// The pattern path polls the named clip, because its motions are started as extra
				// states and not through SetState.
				bool motionEnd = !_chara.isMotionPlaying(_skillMotionName);
				
				List<BattleBossSkill> bboss_list = _execPattern.getListBattleBossSkill();
				BattleBossSkill current_bskill = bboss_list[_execSkillIndex];
				
				SKILL_TYPE exec_skill_type = (SKILL_TYPE)current_bskill.skillid0;
				
				ExecSkill(motionEnd, exec_skill_type);
				
				// On finish the index moves to the next skill. _execPattern stays set while skills
				// remain, so the next CheckEntry starts the next one straight away. Example: with
				// 3 skills the index goes 1, 2, 3, and at 3 the pattern is cleared.
				if(_bEndReq || _inner_finishFlag) {
					_execSkillIndex ++;
					
					if(bboss_list.Count <= _execSkillIndex) {
						_execPattern = null;
						_execSkillIndex = 0;
					}
					
					
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Called on the motion's action frame. It only raises the flag that the handlers check on
	/// their next Execute.
	/// </summary>
	public override void ExecActionEvent() {
		_bAttackReq = true;
	}

	/// <summary>
	/// Undoes the per-skill character flags set at start, including the effect-priority boost used
	/// by ATTACK_ALL. The helper gets its own cleanup through finish_task.
	/// </summary>
	public override void finishTask() {
		base.finishTask();

		if (_chara.charaMotionEvent != null) {
			_chara.charaMotionEvent.EffectHighPriority = false;
		}

		_chara.isSkillAction = false;
		_chara.isSkillAccumulate = false;
		_chara._isLastNormalAttack = false;
		
		if(_SkillUtil!=null) {
			_SkillUtil.finish_task();
		}
	}
	
	/// <summary>
	/// Dispatches one frame to the handler for skill_type. Many heal, support, shield and addition
	/// types share Exec_HEAL, told apart by target and mode. After the call, the end of the motion
	/// marks the skill finished.
	/// </summary>
	private void ExecSkill(bool motionEnd, SKILL_TYPE skill_type) {
		switch(skill_type) {
		case SKILL_TYPE.ATTACK_NORMAL:
			Exec_ATTACK_NORMAL(motionEnd);
			break;

		case SKILL_TYPE.ATTACK_REPEAT:
			Exec_ATTACK_REPEAT(motionEnd);
			break;

		case SKILL_TYPE.ATTACK_DASH:
			Exec_ATTACK_DASH(motionEnd);
			break;

		case SKILL_TYPE.ATTACK_AREA:
			Exec_ATTACK_AREA(motionEnd);
			break;

		case SKILL_TYPE.ATTACK_ALL:
			Exec_ATTACK_ALL(motionEnd);
			break;

		case SKILL_TYPE.SHOOT_NORMAL:
			Exec_SHOOT_NORMAL(motionEnd);
			break;

		case SKILL_TYPE.SHOOT_BACK:
			Exec_SHOOT_BACK(motionEnd);
			break;

		case SKILL_TYPE.SHOOT_RANDOM:
			Exec_SHOOT_RANDOM(motionEnd);
			break;
			
		case SKILL_TYPE.CREATE_WALL:
			Exec_CREATE_WALL(motionEnd);
			break;
			
		case SKILL_TYPE.CREATE_TRAP:
			Exec_CREATE_TRAP(motionEnd);
			break;
			
		case SKILL_TYPE.HEAL_OWN:
			Exec_HEAL(motionEnd, eHealTarget.Own, eHealMode.Life, skill_type);
			break;
			
		case SKILL_TYPE.HEAL_ALL:
			Exec_HEAL(motionEnd, eHealTarget.All, eHealMode.Life, skill_type);
			break;
			
		case SKILL_TYPE.SUPPORT_RANDOM:
			Exec_HEAL(motionEnd, eHealTarget.Rand, eHealMode.Support, skill_type);
			break;
			
		case SKILL_TYPE.SUPPORT_OWN:
			Exec_HEAL(motionEnd, eHealTarget.Own, eHealMode.Support, skill_type);
			break;
			
		case SKILL_TYPE.SUPPORT_ALL:
			Exec_HEAL(motionEnd, eHealTarget.All, eHealMode.Support, skill_type);
			break;

		case SKILL_TYPE.SHIELD_OWN:
			Exec_HEAL(motionEnd, eHealTarget.Own, eHealMode.Shield, skill_type);
			break;
			
		case SKILL_TYPE.SHIELD_ALL:
			Exec_HEAL(motionEnd, eHealTarget.All, eHealMode.Shield, skill_type);
			break;
			
		case SKILL_TYPE.GATHER_ENEMY:
			Exec_GATHER(motionEnd);
			break;
			
		case SKILL_TYPE.SUMMON:
			Exec_SUMMON(motionEnd);
			break;
			
		case SKILL_TYPE.DAMAGED_ATTACK:
			Exec_DAMAGED_ATTACK(motionEnd);
			break;
			
		case SKILL_TYPE.DAMAGED_SHOOT:
			Exec_DAMAGED_SHOOT(motionEnd);
			break;

		case SKILL_TYPE.DAMAGED_SUPPORT:
			Exec_DAMAGED_SUPPORT(motionEnd);
			break;
		
		case SKILL_TYPE.ATTACK_FRONT:
			Exec_ATTACK_FRONT(motionEnd);
			break;
		
		case SKILL_TYPE.LOCKED_SUPPORT:
			Exec_LOCKED_SUPPORT(motionEnd);
			break;
		
		case SKILL_TYPE.LOCKED_CURSE:
			Exec_LOCKED_CURSE(motionEnd);
			break;
		
		case SKILL_TYPE.ADDITION_OWN:
			Exec_HEAL(motionEnd, eHealTarget.Own, eHealMode.Addition, skill_type);
			break;

		case SKILL_TYPE.ADDITION_ALL:
			Exec_HEAL(motionEnd, eHealTarget.All, eHealMode.Addition, skill_type);
			break;
			
		case SKILL_TYPE.REGENERATION_ALL:
			Exec_REGENERATION(motionEnd, eHealTarget.All);
			break;

		case SKILL_TYPE.HEAL_WEAK:
			Exec_HEAL(motionEnd, eHealTarget.Weak, eHealMode.Life, skill_type);
			break;
			
		case SKILL_TYPE.ATTACK_HIGHJUMP:
			Exec_ATTACK_HIGHJUMP(motionEnd);
			break;
			
		case SKILL_TYPE.LOCKED_HEAL:
			Exec_LOCKED_HEAL(motionEnd);
			break;
			
		case SKILL_TYPE.HEAL_POWER:
			Exec_HEAL(motionEnd, eHealTarget.All, eHealMode.LifeAndSupport_Attack, skill_type);
			break;
			
		case SKILL_TYPE.HEAL_DEFENSE:
			Exec_HEAL(motionEnd, eHealTarget.All, eHealMode.LifeAndSupport_Defense, skill_type);
			break;
			
		case SKILL_TYPE.FALL_AREA:
			Exec_FALL_AREA(motionEnd);
			break;
			
		case SKILL_TYPE.SHOOT_FRONT:
			Exec_SHOOT_FRONT(motionEnd);
			break;
			
		case SKILL_TYPE.SNIPE_AREA:
			Exec_SNIPE_AREA(motionEnd);
			break;
			
		case SKILL_TYPE.STEEL_GUARD:
			Exec_STEEL_GUARD(motionEnd);
			break;
			
		case SKILL_TYPE.SHOOT_CURSE:
			Exec_SHOOT_CURSE(motionEnd);
			break;
			
		case SKILL_TYPE.ATTACK_CURSE:
			Exec_ATTACK_CURSE(motionEnd);
			break;
			
		case SKILL_TYPE.SHOOT_SET:
			Exec_SHOOT_SET(motionEnd);
			break;
			
		case SKILL_TYPE.MAGIC_CIRCLE:
			Exec_MAGIC_CIRCLE(motionEnd);
			break;
			
		case SKILL_TYPE.ATTACK_BREATH:
			Exec_ATTACK_BREATH(motionEnd);
			break;

		case SKILL_TYPE.ARMOR_BREAK:
			Exec_ARMOR_BREAK(motionEnd);
			break;
			
		case SKILL_TYPE.KNUCKLE_RUSH:
			Exec_KNUCKLE_RUSH(motionEnd);
			break;
			
		case SKILL_TYPE.SHOOT_REPEAT:
			Exec_SHOOT_REPEAT(motionEnd);
			break;
			
		case SKILL_TYPE.LOCKED_MAGNET:
			Exec_LOCKED_MAGNET(motionEnd);
			break;
			
		case SKILL_TYPE.HEAL_STRENGTH:
			Exec_HEAL(motionEnd, eHealTarget.All, eHealMode.LifeAndSupport_Strength, skill_type);
			break;

		case SKILL_TYPE.SHOOT_SPREAD:
			Exec_SHOOT_SPREAD(motionEnd);
			break;
			
		case SKILL_TYPE.ATTACK_THROW:
			Exec_ATTACK_THROW(motionEnd);
			break;

		// An unknown type triggers a debug assert and puts the character back in Wait. The message
		// shows atvSkillID even on the pattern path.
		default:
			string mes = Text.Get("bhSkill_113") + _chara._param.atvSkillID + "\n";
			DebugUtils.Assert(false, mes);
			_chara._state = eCharaState.Wait;
			break;
		}

		// ARMOR_BREAK, LOCKED_MAGNET and ATTACK_THROW are not finished by the end of their motion;
		// they end only when the helper sets _bEndReq.
		if(motionEnd && skill_type != SKILL_TYPE.ARMOR_BREAK
		&& skill_type != SKILL_TYPE.LOCKED_MAGNET && skill_type != SKILL_TYPE.ATTACK_THROW) {
			_inner_finishFlag = true;
		}
	}

	/// <summary>
	/// Counts how many characters the current active skill would affect. The count uses each type's
	/// targeting shape, built from skillparam2 and skillparam3 and the character's facing, where
	/// players face toward negative x. It reads atvSkillID, not the pattern skill. For
	/// ATTACK_HIGHJUMP it also records _backPosition.
	/// </summary>
	public int hitSkill() {
		int ret = 0;
		SKILL_TYPE skill_type = (SKILL_TYPE)_chara._param.atvSkillID;
		switch(skill_type) {
		case SKILL_TYPE.CREATE_TRAP:
		case SKILL_TYPE.CREATE_WALL:
		case SKILL_TYPE.HEAL_OWN:
		case SKILL_TYPE.HEAL_ALL:
		case SKILL_TYPE.SUPPORT_OWN:
		case SKILL_TYPE.SUPPORT_ALL:
		case SKILL_TYPE.SUPPORT_RANDOM:
		case SKILL_TYPE.SHIELD_OWN:
		case SKILL_TYPE.SHIELD_ALL:
		case SKILL_TYPE.GATHER_ENEMY:
		case SKILL_TYPE.SUMMON:
		case SKILL_TYPE.DAMAGED_SUPPORT:
		case SKILL_TYPE.LOCKED_SUPPORT:
		case SKILL_TYPE.LOCKED_CURSE:
		case SKILL_TYPE.ADDITION_OWN:
		case SKILL_TYPE.ADDITION_ALL:
		case SKILL_TYPE.REGENERATION_ALL:
		case SKILL_TYPE.HEAL_WEAK:
		case SKILL_TYPE.LOCKED_HEAL:
		case SKILL_TYPE.HEAL_POWER:
		case SKILL_TYPE.HEAL_DEFENSE:
		case SKILL_TYPE.STEEL_GUARD:
		case SKILL_TYPE.HEAL_STRENGTH:
			{
		 		// Ally-side skills count the living members of the character's own side, whatever
		 		// their position.
		 		List<CharaBehavior> targets = _battleManager.GetMemberList(_chara._type, true, false, true);
				ret = targets.Count;
			}
			break;

		case SKILL_TYPE.ATTACK_ALL:
		case SKILL_TYPE.SHOOT_RANDOM:
			{
				// Whole-field skills count every member of the opposing side.
				eCharaType tgt_type = ( _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER );
		 		List<CharaBehavior> targets = _battleManager.GetMemberList(tgt_type, true, false, true);
				ret = targets.Count;
			}
			break;

		case SKILL_TYPE.ATTACK_NORMAL:
		case SKILL_TYPE.ATTACK_REPEAT:
		case SKILL_TYPE.ARMOR_BREAK:
		case SKILL_TYPE.KNUCKLE_RUSH:
		case SKILL_TYPE.ATTACK_THROW:
		{
			// 敵キャラの範囲索敵データと連携して行動
			BattleParam param = _chara._param;
			// Melee types reuse the nearby-enemy list kept by the character. A null list gives 0,
			// and null entries are skipped.
			if(_chara._nearEnemyList != null) {
				_chara._nearEnemyList.ForEach(delegate(chUtils.Pair<CharaBehavior, float> targetPair) {
					if(targetPair.Chara == null)
						return;
					ret++;
				});
			}

			break;
		}

		case SKILL_TYPE.ATTACK_DASH:
		case SKILL_TYPE.SHOOT_SET:
		{
		 	eCharaType tgt_type = ( _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER );
		 	bool is_player_skill = (_chara._type == eCharaType.ENEMY);
		 	bool is_enemy_shill = (_chara._type == eCharaType.PLAYER);
		 	BattleParam param = _chara._param;
		 	// moveX is the dash length, signed by facing. The test counts line targets that sit
		 	// before the end point. Example: a player at x 0 with skillparam2 3 gets moveX −3; a
		 	// target at −2 counts (−2 > −3), one at −5 does not.
		 	float moveX = ( _chara._type == eCharaType.PLAYER ? -param.skillparam2 : param.skillparam2);
		 	Vector3 my_pos = _chara._transform.position;
	 		float my_x = my_pos.x;
		 	List<chUtils.Pair<CharaBehavior, float>> targetList = _battleManager.FindLine(_chara, tgt_type, 100.0f, is_player_skill, is_enemy_shill);
			targetList.ForEach(delegate(chUtils.Pair<CharaBehavior, float> targetPair) {
				if(targetPair.Chara == null)
					return;
		 		float tgt_x = targetPair.Chara._transform.position.x;
		 		bool is_possible = ( _chara._type == eCharaType.PLAYER ? (tgt_x - my_x > moveX) : (tgt_x - my_x < moveX) );
					
					if(is_possible) {
		 			ret++;
		 		}
			});
		}
		break;
		
		case SKILL_TYPE.ATTACK_AREA:
		case SKILL_TYPE.DAMAGED_ATTACK:
		{			
		 	BattleParam param = _chara._param;
		 	eCharaType tgt_type = ( _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER );

	 		// Counts opposing characters within the radius skillparam2 of the user.
	 		List<chUtils.Pair<CharaBehavior, float>> targetList = _battleManager.FindNear(_chara, tgt_type, param.skillparam2);
			
			targetList.ForEach(delegate(chUtils.Pair<CharaBehavior, float> targetPair) {
				if(targetPair.Chara == null)
					return;
		 		ret++;
			});
		}
			break;

		case SKILL_TYPE.SHOOT_NORMAL:
		case SKILL_TYPE.SHOOT_BACK:
		case SKILL_TYPE.DAMAGED_SHOOT:
		case SKILL_TYPE.SHOOT_CURSE:
		case SKILL_TYPE.ATTACK_CURSE:
		case SKILL_TYPE.SHOOT_REPEAT:
		case SKILL_TYPE.SHOOT_SPREAD:
		{
		 	eCharaType tgt_type = ( _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER );
		 	bool is_player_skill = (_chara._type == eCharaType.ENEMY);
		 	bool is_enemy_shill = (_chara._type == eCharaType.PLAYER);
		 	BattleParam param = _chara._param;
	 		// Shots count every opposing character that FindLine returns within range 100, without
	 		// a distance cut.
	 		List<chUtils.Pair<CharaBehavior, float>> targetList = _battleManager.FindLine(_chara, tgt_type, 100.0f, is_player_skill, is_enemy_shill);
			targetList.ForEach(delegate(chUtils.Pair<CharaBehavior, float> targetPair) {
				if(targetPair.Chara == null)
					return;
	 			ret++;
			});
		}
		break;

		case SKILL_TYPE.ATTACK_FRONT:
		{
		 	BattleParam btlPrm = _chara._param;
		 	// Counts targets inside a box in front of the user: up to skillparam2 ahead and
		 	// skillparam3 wide, both widened by the target's scaled body radius. Example: 4 ahead,
		 	// width 2 and radius 0.5 accept a target at 4.3 ahead and 1.2 to the side (4.3 ≤ 4.5
		 	// and 1.2 ≤ 1.5).
		 	float dir = ( _chara._type == eCharaType.PLAYER ? -1.0f : 1.0f);
		 	eCharaType tgt_chara_type = ( _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER );

	 		List<CharaBehavior> targets = _battleManager.GetMemberList(tgt_chara_type, true, false, true);
			
			targets.ForEach(delegate(CharaBehavior tgt) {
				float mb = (tgt._transform.position.x - _chara._transform.position.x)*dir;
				float ms = Mathf.Abs(tgt._transform.position.z - _chara._transform.position.z);
				float on = tgt._param.bodyRadius*tgt._param.statusBodyRadius;
				if(-on <= mb && mb <= btlPrm.skillparam2+on && ms <= (btlPrm.skillparam3*0.5f)+on) {
					ret++;
				}
			});
		}
		break;
		
		case SKILL_TYPE.ATTACK_HIGHJUMP:
		{
		 	BattleParam param = _chara._param;
		 	Transform trans = _chara._transform;
		 	
		 	float moveX;
		 	moveX = ( _chara._type == eCharaType.PLAYER ? -param.skillparam2 : param.skillparam2);
		 	// The start position is stored here, so calling hitSkill for this type changes
		 	// _backPosition as a side effect.
		 	_backPosition = trans.position;
		 	Vector3 trans_pos = trans.position;
		 	trans_pos.x += moveX;
		 	
		 	float posXMin;
		 	float posXMax;
		 	
		 	posXMin = GroundManager.GetPosXMin();
		 	posXMax = GroundManager.GetPosXMax();
		 	// The landing x is clamped to the ground limits, so a jump near the edge lands at the
		 	// boundary.
		 	if(trans_pos.x < posXMin) {
		 		trans_pos.x = posXMin;
		 	} else if(posXMax < trans_pos.x) {
		 		trans_pos.x = posXMax;
		 	}
		 	
		 	eCharaType tgt_type = ( _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER );

	 		// The landing area is a circle at the landing point whose radius is the user's own
	 		// scaled body radius.
	 		List<chUtils.Pair<CharaBehavior, float>> targetList = _battleManager.FindNearPosition(_chara, tgt_type, trans_pos, _chara._param.bodyRadius * _chara._param.statusBodyRadius);
			
			targetList.ForEach(delegate(chUtils.Pair<CharaBehavior, float> targetPair) {
				if(targetPair.Chara == null)
					return;
		 		{
		 			ret++;
		 		}
			});
		}
		break;
		
		case SKILL_TYPE.FALL_AREA:
		{
		 	BattleParam param = _chara._param;
		 	eCharaType tgt_type = ( _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER );
		 	// The impact centre sits skillparam3 ahead of the user, and the radius is skillparam2.
		 	float moveX = ( _chara._type == eCharaType.PLAYER ? -param.skillparam3 : param.skillparam3);
		 	Vector3 my_pos = _chara._transform.position;
		 	my_pos.x += moveX;
	 		List<chUtils.Pair<CharaBehavior, float>> targetList = _battleManager.FindNearPosition(_chara, tgt_type, my_pos, param.skillparam2);
			targetList.ForEach(delegate(chUtils.Pair<CharaBehavior, float> targetPair) {
				if(targetPair.Chara == null)
					return;
	 			ret++;
			});
		}
		break;
			
		case SKILL_TYPE.SHOOT_FRONT:
		{
		 	BattleParam btlPrm = _chara._param;
		 	float dir = ( _chara._type == eCharaType.PLAYER ? -1.0f : 1.0f);
		 	eCharaType tgt_chara_type = ( _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER );
		 	float moveX = ( _chara._type == eCharaType.PLAYER ? -btlPrm.skillparam2 : btlPrm.skillparam2);
		 	Vector3 tpos = _chara._transform.position;
		 	tpos.x += moveX;
		 	float zmin = GroundManager.GetPosZMin();
		 	float zmax = GroundManager.GetPosZMax();
		 	// The shot lands skillparam2 ahead, at the middle of the ground's z range.
		 	tpos.z = (zmin+zmax)*0.5f;
		 	
	 		List<CharaBehavior> targets = _battleManager.GetMemberList(tgt_chara_type, true, false, true);
			
			targets.ForEach(delegate(CharaBehavior tgt) {
				Transform t = tgt._transform;
				float dx = Mathf.Abs(t.position.x - tpos.x);
				float dz = Mathf.Abs(t.position.z - tpos.z);
				float rd = tgt._param.bodyRadius*tgt._param.statusBodyRadius*0.5f;
				// A target counts when it lies inside a box around that point. Example: a half
				// radius rd of 0.5 accepts |dx| < 1.25 and |dz| < 2.75.
				if(dx < rd+0.75f && dz < rd+2.25f) {
					ret++;
				}
			});
		}
		break;
		
		case SKILL_TYPE.SNIPE_AREA:
		{
		 	BattleParam param = _chara._param;
		 	float dir = ( _chara._type == eCharaType.PLAYER ? -1.0f : 1.0f);
		 	eCharaType tgt_type = ( _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER );
		 	List<CharaBehavior> targets = _battleManager.GetMemberList(tgt_type, true, false, true);
		 	// skillparam2 is read as a bit mask of ground cells, with bit index z * groundWidth +
		 	// x. Example: with a width of 6, cell (2,1) is bit 8, so mask value 256 selects it.
		 	// Only indices 0 to 31 are distinct, since C# uses the low five bits of an int shift
		 	// count.
		 	int area = (int)param.skillparam2;
			targets.ForEach(delegate(CharaBehavior tgt) {
				bool act = false;
		 		Vector3 target_pos = tgt._transform.position;
		 		int x = GroundManager.GetGroundX(target_pos.x);
		 		int z = GroundManager.GetGroundZ(target_pos.z);
		 		int t = z*GroundManager.groundWidth+x;
		 		if(((1<<t)&area) != 0) {
		 			act = true;
		 		}
				
				if(act) {
					ret++;
				}
			});
		}
		break;
		
		// These types report a fixed single target instead of searching.
		case SKILL_TYPE.MAGIC_CIRCLE:
		case SKILL_TYPE.ATTACK_BREATH:
			{
				ret = 1;
			}
		break;
		
		case SKILL_TYPE.LOCKED_MAGNET:
		ret = 1;
		break;
		
		// Any other type reports 0 targets.
		default:
			break;
		}

		return ret;
	}

	/// <summary>
	/// Takes the skill's attack flags and, if the ArtsFlag ability carries MULTIHIT, adds MULTIHIT
	/// with probability param0. Example: param0 0.25 adds it on roughly a quarter of calls.
	/// </summary>
	internal static long AttackSkill_AttackFlag(CharaBehavior chara) {
		BattleParam btlPrm = chara._param;
		long atk_flag = btlPrm.skillflag;

		//アビリティデータから多段ヒットフラグ取得
		skillParameter prm = btlPrm.GetAbility(ABILITY_TYPE.ArtsFlag);
		if (prm != null && Constants.GetAttackFlag(prm.flag, ATTACK_FLAG.MULTIHIT) && UnityEngine.Random.Range(0.0f, 1.0f) < prm.param0) {
			atk_flag = Constants.AddAttackFlag(atk_flag, ATTACK_FLAG.MULTIHIT);
		}

		return atk_flag;
	}

	/// <summary>
	/// ブーストATK
	/// </summary>
	private void Exec_ATTACK_NORMAL(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_ATTACK_NORMAL(motionEnd, ref _bAttack, ref _bAttackReq);
		// Sound cue for these types: the hit sound waits until the helper reports the hit through
		// _bAttack, and plays only once per skill.
		if(_bAttack) {
			if(!_bSeHit) {
				_sePlayer.PlaySE("SE_HISSATSU_HIT_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	/// <summary>
	/// ブーストフルタバ
	/// </summary>
	private void Exec_ATTACK_REPEAT(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_ATTACK_REPEAT(motionEnd, ref _bAttack, ref _bAttackReq);
		// Here the sound is timed by the action frame or the end of the motion instead of by the
		// helper's hit report.
		if(!_bSeHit) {
			if(motionEnd || _bAttackReq) {
				_sePlayer.PlaySE("SE_HISSATSU_HIT_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	/// <summary>
	/// ブーストダッシュ
	/// </summary>
	private void Exec_ATTACK_DASH(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_ATTACK_DASH(motionEnd, ref _bAttack, ref _bAttackReq);
		if(!_bSeHit) {
			if(motionEnd || _bAttackReq) {
				_sePlayer.PlaySE("SE_HISSATSU_HIT_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	/// <summary>
	/// ブーストブレーカー
	/// </summary>
	private void Exec_ATTACK_AREA(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_ATTACK_AREA(motionEnd, ref _bAttack, ref _bAttackReq);
		if(_bAttack) {
			if(!_bSeHit) {
				_sePlayer.PlaySE("SE_HISSATSU_HIT_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}

	/// <summary>
	/// ブーストガチャ
	/// </summary>
	private void Exec_ATTACK_ALL(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_ATTACK_ALL(motionEnd, ref _bAttack, ref _bAttackReq);
		if(_bAttack) {
			if(!_bSeHit) {
				_sePlayer.PlaySE("SE_HISSATSU_HIT_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}

	/// <summary>
	/// スナイプ
	/// </summary>
	private void Exec_SHOOT_NORMAL(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_SHOOT_NORMAL(motionEnd, ref _bAttack, ref _bAttackReq);
		if(motionEnd || _bAttackReq) {
			if(!_bSeHit) {
				string soundKey = "SE_HISSATSU_HIT_01";
				// A missing weapon counts as a rifle. A Kraken character always gets its own
				// sound; other weapon kinds keep the default hit sound.
				WeaponKind w_kind = (_chara._param.WeaponParam == null) ? WeaponKind.RIFLE : (WeaponKind)_chara._param.WeaponParam.type;
				if(_chara._param.genderType == GENDER_TYPE.Kraken) {
					soundKey = "SE_IKA_SUMI2";
				} else if(w_kind == WeaponKind.GUN) {
					soundKey = "SE_GUN_SHOT_01";
				} else if(w_kind == WeaponKind.RIFLE) {
					soundKey = "SE_RIFLE_GUN2";
				}
				_sePlayer.PlaySE(soundKey, _chara._transform.position);
				_bSeHit = true;
			}
		}
	}

	/// <summary>
	/// バックスライド
	/// </summary>
	private void Exec_SHOOT_BACK(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_SHOOT_BACK(motionEnd, ref _bAttack, ref _bAttackReq);
		if(motionEnd || _bAttackReq) {
			if(!_bSeHit) {
				string soundKey = "SE_HISSATSU_HIT_01";
				WeaponKind w_kind = (_chara._param.WeaponParam == null) ? WeaponKind.RIFLE : (WeaponKind)_chara._param.WeaponParam.type;
				if(_chara._param.genderType == GENDER_TYPE.Kraken) {
					soundKey = "SE_IKA_SUMI2";
				} else if(w_kind == WeaponKind.GUN) {
					soundKey = "SE_GUN_SHOT_01";
				} else if(w_kind == WeaponKind.RIFLE) {
					soundKey = "SE_RIFLE_GUN2";
				}
				_sePlayer.PlaySE(soundKey, _chara._transform.position);
				_bSeHit = true;
			}
		}
	}

	/// <summary>
	/// 乱射
	/// </summary>
	private void Exec_SHOOT_RANDOM(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_SHOOT_RANDOM(motionEnd, ref _bAttack, ref _bAttackReq);
		if(motionEnd || _bAttackReq) {
			if(!_bSeHit) {
				string soundKey = "SE_HISSATSU_HIT_01";
				WeaponKind w_kind = (_chara._param.WeaponParam == null) ? WeaponKind.RIFLE : (WeaponKind)_chara._param.WeaponParam.type;
				if(_chara._param.genderType == GENDER_TYPE.Kraken) {
					soundKey = "SE_GIANTSQUID_SHOOT_R";
				} else if(w_kind == WeaponKind.GUN) {
					soundKey = "SE_GUN_WAZA";
				} else if(w_kind == WeaponKind.RIFLE) {
					soundKey = "SE_RIFLE_WAZA";
				}
				_sePlayer.PlaySE(soundKey, _chara._transform.position);
				_bSeHit = true;
			}
		}
	}

	/// <summary>
	/// Coroutine: after an optional delay it attaches an effect to the target so the effect follows
	/// it. It waits 0.4 seconds and then deals skill damage, with the push power raised by the
	/// user's support push bonus.
	/// </summary>
	private IEnumerator AirStrike(CharaBehavior target, int atkVal, long atkFlag, float push_power, float delay, string effName, int target_num) {
		if(delay > 0.0f) {
			yield return new WaitForSeconds(delay);
		}
		Vector3 effpos = target._transform.position + GroundManager.GetOffsetEffect();

		Transform effTrans = _battleEffectManager.SetParticleSystem(true, effName, effpos, Vector3.one);
		effTrans.parent = target._transform;
		
		yield return new WaitForSeconds(0.4f);

		float ppower = _chara._charaStatus.GetSupportAtkPushPower_long();
		
		_chara.Attack(eDamageType.Skill, target, atkVal, push_power+ppower, atkFlag, null, target_num);
	}

	/// <summary>
	/// Coroutine that shows an effect at a fixed point after an optional delay. effect_flag is not
	/// read.
	/// </summary>
	private IEnumerator AirStrikePosition(Vector3 pos, int effect_flag, float delay, string effName) {
		if(delay > 0.0f) {
			yield return new WaitForSeconds(delay);
		}

		Transform effTrans = _battleEffectManager.SetParticleSystem(true, effName, pos, Vector3.one);
	}

	/// <summary>
	/// バリア
	/// </summary>
	private void Exec_CREATE_WALL(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_CREATE_WALL(motionEnd, ref _bAttack, ref _bAttackReq);
	}
	
	/// <summary>
	/// Places a wall on a ground cell, replacing any wall already there. It damages characters
	/// standing on that cell. gridx is clamped only at the right edge.
	/// </summary>
	public static void makeWallObject(BattleManager battleManager, int gridx, int gridz, float wall_time) {
		int right;
		right = GroundManager.groundWidth-1;
		if(right < gridx) {
			gridx = right;
		}
		List<Transform> walls = battleManager.getWallTransform();
		// Walks the list backward, which keeps the remaining indices valid if deleteWallTransform
		// removes entries from this same list.
		for(int j=walls.Count-1; j>=0; j--) {
			Transform wallTrans = walls[j];
			if(wallTrans != null) {
				Vector3 wpos = wallTrans.position;
				if(GroundManager.GetGroundX(wpos.x) == gridx && GroundManager.GetGroundZ(wpos.z) == gridz) {
					battleManager.deleteWallTransform( wallTrans );
					GameObject.Destroy(wallTrans.gameObject);
				}
			}
		}
		
		Vector3 pos = GroundManager.GetPos(gridx, gridz);
		GameObject wallGameObj = new GameObject("Wall");
		wallGameObj.tag = "Wall";
		Transform trans = wallGameObj.transform;
		trans.position = pos;
		trans.parent = battleManager.Group_Other;
		ObjectWall wall = wallGameObj.AddComponent<ObjectWall>();
		wall.Initialize(wall_time, true);
		
		// Every living character on either side within 0.75 of the cell centre on both x and z
		// takes 10 force damage with push 2.0. The damage carries IGNOREWALL so the new wall does
		// not block it.
		List<CharaBehavior> others = battleManager.GetMemberList(eCharaType.ALL, true, false, true);
		float near = 0.75f;
		foreach(CharaBehavior chr in others) {
			Vector3 chr_pos = chr._transform.position;
			if( Mathf.Abs(pos.x - chr_pos.x) <= near
			 && Mathf.Abs(pos.z - chr_pos.z) <= near) {
				CharaBehavior.AttackOther(eDamageType.Force, chr, 10, 2.0f, Constants.AddAttackFlag(0L, ATTACK_FLAG.IGNOREWALL));
			}
		}
	}

	/// <summary>
	/// パレット
	/// </summary>
	private void Exec_CREATE_TRAP(bool motionEnd) {
		// The trap is handled here without the helper, and _bAttack limits it to one trap per
		// skill.
		if(_bAttack) {
			return;
		}
		if(motionEnd || _bAttackReq) {
			BattleParam param = _chara._param;
			// Trap damage is floored: skillAtk 100 × skillparam1 1.5 × chain rate 1.2 × statusAtk
			// 1.0 gives 180. The chain rate also scales skillparam2, which is passed to
			// Initialize.
			int trapAtk = Mathf.FloorToInt(param.skillAtk * param.skillparam1 * _chara._skillChainRate * param.statusAtk);
			// The trap goes on the cell one column lower in x, in the user's row.
			Vector3 trapPos = GroundManager.GetPos(_chara.GroundX()-1, _chara.GroundZ());
			string trapName = "Trap";
			GameObject trapGameObj = new GameObject(trapName);
			trapGameObj.transform.parent = _battleManager.Group_Other;
			trapGameObj.transform.position = trapPos;
			ObjectTrap trap = trapGameObj.AddComponent<ObjectTrap>();
			trap.Initialize(_chara, trapAtk, param.skillparam2*_chara._skillChainRate);
			_bAttack = true;
			_bAttackReq = false;
		}
	}

	/// <summary>
	/// ライフ回復(順次)
	/// </summary>
	private void Exec_HEAL(bool motionEnd, eHealTarget target, eHealMode mode, SKILL_TYPE skill_type) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_HEAL(motionEnd, ref _bAttack, ref _bAttackReq, target, mode, skill_type);
		// One cure sound per skill, once the helper reports the effect.
		if(_bAttack) {
			if(!_bSeHit) {
				_sePlayer.PlaySE("SE_MAGIC_CURE_01");
				_bSeHit = true;
			}
		}
	}

	/// <summary>
	/// 引き寄せ
	/// </summary>
	private void Exec_GATHER(bool motionEnd) {
		// Makes every living opponent target the user; like the trap, it fires once per skill on
		// the action frame or at the end of the motion.
		if(_bAttack) {
			return;
		}
		if(motionEnd || _bAttackReq) {
			eCharaType tgt_type = ( _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER );
			List<CharaBehavior> others = _battleManager.GetMemberList(tgt_type, true, false, true);
			others.ForEach(delegate(CharaBehavior chr) {
				chr.RequestEnemyTarget(_chara, true, false);
			});
			_bAttack = true;
			_bAttackReq = false;
		}
	}

	/// <summary>
	/// ナカーマ
	/// </summary>
	private void Exec_SUMMON(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_SUMMON(motionEnd, ref _bAttack, ref _bAttackReq);
	}
	
	/// <summary>
	/// 被ダメ→エアストライク
	/// </summary>
	private void Exec_DAMAGED_ATTACK(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_DAMAGED_ATTACK(motionEnd, ref _bAttack, ref _bAttackReq);
		if(!_bSeHit) {
			if(motionEnd || _bAttackReq) {
				_sePlayer.PlaySE("SE_HISSATSU_HIT_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	/// <summary>
	/// 被ダメ→ガチャ
	/// </summary>
	private void Exec_DAMAGED_SHOOT(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_DAMAGED_SHOOT(motionEnd, ref _bAttack, ref _bAttackReq);
		if(!_bSeHit) {
			if(motionEnd || _bAttackReq) {
				string soundKey = "SE_HISSATSU_HIT_01";
				WeaponKind w_kind = (_chara._param.WeaponParam == null) ? WeaponKind.RIFLE : (WeaponKind)_chara._param.WeaponParam.type;
				if(_chara._param.genderType == GENDER_TYPE.Kraken) {
					soundKey = "SE_IKA_SUMI2";
				} else if(w_kind == WeaponKind.GUN) {
					soundKey = "SE_GUN_SHOT_01";
				} else if(w_kind == WeaponKind.RIFLE) {
					soundKey = "SE_RIFLE_GUN2";
				}
				_sePlayer.PlaySE(soundKey, _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	/// <summary>
	/// 被ダメ→ライフ回復
	/// </summary>
	private void Exec_DAMAGED_SUPPORT(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_DAMAGED_SUPPORT(motionEnd, ref _bAttack, ref _bAttackReq);
		if(!_bSeHit) {
			if(motionEnd || _bAttackReq) {
				_sePlayer.PlaySE("SE_MAGIC_CURE_01");
				_bSeHit = true;
			}
		}
	}
	
	/// <summary>
	/// ブーストルーツ
	/// </summary>
	private void Exec_ATTACK_FRONT(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_ATTACK_FRONT(motionEnd, ref _bAttack, ref _bAttackReq);
		if(!_bSeHit) {
			if(motionEnd || _bAttackReq) {
				_sePlayer.PlaySE("SE_HISSATSU_HIT_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	/// <summary>
	/// ブーストチアーズ
	/// </summary>
	private void Exec_LOCKED_SUPPORT(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		// Locked types also receive _bEndReq, because their looping motion never ends on its own.
		_SkillUtil.Exec_LOCKED_SUPPORT(motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq);
	}
	
	/// <summary>
	/// フルタバアイ
	/// </summary>
	private void Exec_LOCKED_CURSE(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_LOCKED_CURSE(motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq);
	}

	/// <summary>
	/// DPヒーリング
	/// </summary>
	private void Exec_REGENERATION(bool motionEnd, eHealTarget target) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_REGENERATION(motionEnd, ref _bAttack, ref _bAttackReq, target);
	}

	/// <summary>
	/// ひぃ〜
	/// </summary>
	private void Exec_ATTACK_HIGHJUMP(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_ATTACK_HIGHJUMP(motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq);
	}

	/// <summary>
	/// オアシス
	/// </summary>
	private void Exec_LOCKED_HEAL(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		// The helper may ask for a sound on several frames: the first time the start sound plays,
		// and every later time the cure sound plays.
		bool bHealSound = false;
		_SkillUtil.Exec_LOCKED_HEAL(motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq, ref bHealSound);
		if(bHealSound) {
			if(!_bSeHit) {
				_sePlayer.PlaySE("SE_HISSATSU_START_01", _chara._transform.position);
				_bSeHit = true;
			} else {
				_sePlayer.PlaySE("SE_MAGIC_CURE_01");
			}
		}
	}

	private void Exec_FALL_AREA(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_FALL_AREA(motionEnd, ref _bAttack, ref _bAttackReq); 
	}
	
	/// <summary>
	/// Coroutine: shows the effect and waits 1.8 seconds. If the user is still alive, it hits every
	/// opponent within skillparam2 of the point with floored skill damage. The camera shake is
	/// stronger when at least one opponent is hit.
	/// </summary>
	private IEnumerator AirAreaStrike(Vector3 attack_pos, float delay, string effName, int target_num) {
		if(delay > 0.0f) {
			yield return new WaitForSeconds(delay);
		}

		Transform effTrans = _battleEffectManager.SetParticleSystem(true, effName, attack_pos, Vector3.one);
		
		yield return new WaitForSeconds(1.8f);
		
		// The user may have died during the wait, so nothing is dealt then.
		if(_chara != null && _chara.IsAlive()) {
		 	BattleParam btlPrm = _chara._param;

		 	eCharaType target = ( _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER );

		 	int atkVal = Mathf.FloorToInt(btlPrm.skillAtk * btlPrm.skillparam1 * _chara._skillChainRate * btlPrm.statusAtk);
	 		List<chUtils.Pair<CharaBehavior, float>> enemyList = _battleManager.FindNearPosition(_chara, target, attack_pos, btlPrm.skillparam2);

			long skill_flag = btlPrm.skillflag;
			float ppower = _chara._charaStatus.GetSupportAtkPushPower_long();
			
			enemyList.ForEach(delegate(chUtils.Pair<CharaBehavior, float> tgtPair) {
				if(tgtPair.Chara == null) {
					return;
				}
				_chara.Attack(eDamageType.Skill, tgtPair.Chara, atkVal, ppower, skill_flag, null, target_num);
			});
			
			if(enemyList.Count > 0) {
				CameraManager.Get().SetShake(1.0f, 1.0f);
			} else {
				CameraManager.Get().SetShake(1.0f, 0.2f);
			}

			if(!_bSeHit) {
				_sePlayer.PlaySE("SE_HISSATSU_HIT_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	private void Exec_SHOOT_FRONT(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_SHOOT_FRONT(motionEnd, ref _bAttack, ref _bAttackReq);
		if(!_bSeHit) {
			if(motionEnd || _bAttackReq) {
				string soundKey = "SE_HISSATSU_HIT_01";
				WeaponKind w_kind = (_chara._param.WeaponParam == null) ? WeaponKind.RIFLE : (WeaponKind)_chara._param.WeaponParam.type;
				if(_chara._param.genderType == GENDER_TYPE.Kraken) {
					soundKey = "SE_GIANTSQUID_SHOOT_R";
				} else if(w_kind == WeaponKind.GUN) {
					soundKey = "SE_GUN_WAZA";
				} else if(w_kind == WeaponKind.RIFLE) {
					soundKey = "SE_RIFLE_WAZA";
				}
				_sePlayer.PlaySE(soundKey, _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	private void Exec_SNIPE_AREA(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_SNIPE_AREA(motionEnd, ref _bAttack, ref _bAttackReq);
		if(!_bSeHit) {
			if(motionEnd || _bAttackReq) {
				string soundKey = "SE_HISSATSU_HIT_01";
				WeaponKind w_kind = (_chara._param.WeaponParam == null) ? WeaponKind.RIFLE : (WeaponKind)_chara._param.WeaponParam.type;
				if(_chara._param.genderType == GENDER_TYPE.Kraken) {
					soundKey = "SE_GIANTSQUID_SHOOT_R";
				} else if(w_kind == WeaponKind.GUN) {
					soundKey = "SE_GUN_WAZA";
				} else if(w_kind == WeaponKind.RIFLE) {
					soundKey = "SE_RIFLE_WAZA";
				}
				_sePlayer.PlaySE(soundKey, _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	
	private void Exec_STEEL_GUARD(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		// STEEL_GUARD receives _bEndReq so the helper can end it.
		_SkillUtil.Exec_STEEL_GUARD(motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq);
	}
	
	/// <summary>
	/// アルキメス
	/// </summary>
	private void Exec_SHOOT_CURSE(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_SHOOT_CURSE(motionEnd, ref _bAttack, ref _bAttackReq);
		if(!_bSeHit) {
			if(motionEnd || _bAttackReq) {
				string soundKey = "SE_HISSATSU_HIT_01";
				WeaponKind w_kind = (_chara._param.WeaponParam == null) ? WeaponKind.RIFLE : (WeaponKind)_chara._param.WeaponParam.type;
				if(_chara._param.genderType == GENDER_TYPE.Kraken) {
					soundKey = "SE_IKA_SUMI2";
				} else if(w_kind == WeaponKind.GUN) {
					soundKey = "SE_GUN_SHOT_01";
				} else if(w_kind == WeaponKind.RIFLE) {
					soundKey = "SE_RIFLE_GUN2";
				}
				_sePlayer.PlaySE(soundKey, _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	/// <summary>
	/// 呪い炎
	/// </summary>
	private void Exec_ATTACK_CURSE(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_ATTACK_CURSE(motionEnd, ref _bAttack, ref _bAttackReq);
		if(!_bSeHit) {
			if(motionEnd || _bAttackReq) {
				_sePlayer.PlaySE("SE_HISSATSU_HIT_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}

	/// <summary>
	/// 前転発射
	/// </summary>
	private void Exec_SHOOT_SET(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_SHOOT_SET(motionEnd, ref _bAttack, ref _bAttackReq);
		if(!_bSeHit) {
			if(motionEnd || _bAttackReq) {
				_sePlayer.PlaySE("SE_HISSATSU_HIT_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}

	/// <summary>
	/// ダークネス
	/// </summary>
	private void Exec_MAGIC_CIRCLE(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_MAGIC_CIRCLE(motionEnd, ref _bAttack, ref _bAttackReq);
		if(!_bSeHit) {
			if(motionEnd || _bAttackReq) {
				_sePlayer.PlaySE("SE_HISSATSU_START_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	/// <summary>
	/// ブレス
	/// </summary>
	private void Exec_ATTACK_BREATH(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_ATTACK_BREATH(motionEnd, ref _bAttack, ref _bAttackReq);
		if(_bAttack) {
			if(!_bSeHit) {
				_sePlayer.PlaySE("SE_HISSATSU_HIT_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	/// <summary>
	/// ガード崩し
	/// </summary>
	private void Exec_ARMOR_BREAK(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_ARMOR_BREAK(motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq);
		if(_bAttack) {
			if(!_bSeHit) {
				_sePlayer.PlaySE("SE_HISSATSU_HIT_01", _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	/// <summary>
	/// レリーフ
	/// </summary>
	private void Exec_KNUCKLE_RUSH(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_KNUCKLE_RUSH(motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq);
	}
	
	/// <summary>
	/// GCサイレンサー
	/// </summary>
	private void Exec_SHOOT_REPEAT(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		bool bHitSound = false;
		_SkillUtil.Exec_SHOOT_REPEAT(motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq, ref bHitSound);
		// The hit sound follows each hit the helper reports, with no once-per-skill limit.
		if(bHitSound) {
			string soundKey = "SE_HISSATSU_HIT_01";
			WeaponKind w_kind = (_chara._param.WeaponParam == null) ? WeaponKind.RIFLE : (WeaponKind)_chara._param.WeaponParam.type;
			if(_chara._param.genderType == GENDER_TYPE.Kraken) {
				soundKey = "SE_IKA_SUMI2";
			} else if(w_kind == WeaponKind.GUN) {
				soundKey = "SE_GUN_SHOT_01";
			} else if(w_kind == WeaponKind.RIFLE) {
				soundKey = "SE_RIFLE_GUN2";
			}
			_sePlayer.PlaySE(soundKey, _chara._transform.position);
		}
	}
	
	/// <summary>
	/// メガロ磁力
	/// </summary>
	private void Exec_LOCKED_MAGNET(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		// LOCKED_MAGNET is one of the types that end only through _bEndReq, never through the end
		// of the motion.
		_SkillUtil.Exec_LOCKED_MAGNET(motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq);
	}

	/// <summary>
	/// レイン
	/// </summary>
	private void Exec_SHOOT_SPREAD(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		_SkillUtil.Exec_SHOOT_SPREAD(motionEnd, ref _bAttack, ref _bAttackReq);
		if(motionEnd || _bAttackReq) {
			if(!_bSeHit) {
				string soundKey = "SE_HISSATSU_HIT_01";
				WeaponKind w_kind = (_chara._param.WeaponParam == null) ? WeaponKind.RIFLE : (WeaponKind)_chara._param.WeaponParam.type;
				if(_chara._param.genderType == GENDER_TYPE.Kraken) {
					soundKey = "SE_IKA_SUMI2";
				} else if(w_kind == WeaponKind.GUN) {
					soundKey = "SE_GUN_SHOT_01";
				} else if(w_kind == WeaponKind.RIFLE) {
					soundKey = "SE_RIFLE_GUN2";
				}
				_sePlayer.PlaySE(soundKey, _chara._transform.position);
				_bSeHit = true;
			}
		}
	}
	
	/// <summary>
	/// 投げ技
	/// </summary>
	private void Exec_ATTACK_THROW(bool motionEnd) {
		if(_SkillUtil == null) {
			return;
		}
		// ATTACK_THROW also ends only through _bEndReq. Its motion is the normal attack clip, so
		// the end of that clip does not end the skill.
		_SkillUtil.Exec_ATTACK_THROW(motionEnd, ref _bAttack, ref _bAttackReq, ref _bEndReq);
	}
}
