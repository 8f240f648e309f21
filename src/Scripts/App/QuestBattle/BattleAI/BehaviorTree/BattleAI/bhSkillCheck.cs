/*
 * Behavior-tree action that decides whether a character should fire its active skill, then fires
 * it. CheckEntry first requires a stopped animation that is not the Skill state. Players also need
 * auto-play and enough gauge mana, and enemies need five seconds of battle time and enough pool
 * mana. hitSkill then checks whether the skill would reach anyone. Heal skills decide at once from
 * ally HP. For other skills a weighted value from skillAtk and skillparam1 is registered with
 * PVPEnemyManager, and the character enters only if that manager reports it as top priority.
 * Execute checks mana once more and routes the skill through PVPEnemyManager for enemies or
 * PlayerManager for players.
 */
using UnityEngine;
using System.Collections.Generic;

using chUtils;

public class bhSkillCheck : baseBehavior
{
	/// <summary>
	/// The constructor sets only one of these two managers, chosen by character type.
	/// </summary>
	private PVPEnemyManager _pvpEnemyManager;
	private PlayerManager _playerManager;

	private bool isSkillRegistered;

	public bhSkillCheck(CharaBehavior chr) : base(chr)
	{
		mode = eBehaviorMode.SkillCheck;

		if ( _chara._type == eCharaType.ENEMY ) {
			_pvpEnemyManager = PVPEnemyManager.Get();
		} else {
			_playerManager = PlayerManager.Get();
		}
	}

	public override bool CheckEntry()
	{
		// A skill that is already requested is not evaluated again.
		if(_chara._skillRequest)
		{
			return false;
		}

		// 物理では判断できないので新たに追加するかな。。
		// 違うBehavior実行中にそなったらしい。。
		bool isStop = !_chara.charaAnim.isPlaying;
		// Without an animation state the name check cannot run, so no skill is used.
		if(_chara._animState == null)
		{
			return false;
		}
		bool isSkill = eCharaState.Skill.ToString() != _chara._animState.name;
		if(!isStop || !isSkill)
		{
			return false;
		}

		
		if(_chara._type == eCharaType.PLAYER)
		{
			if(!_battleManager.IsAutoPlay() || !InterfaceManager.Get().GetManaGagePanel().IsExistEnoughMana(_chara))
			{
				return false;
			}
		}
		else
		{
			// 最初の５秒経たないとスキルを使わない
			if (_pvpEnemyManager == null || _battleManager.GetBattleTime() < 5f)	// no mana pool for quest enemies
			{
				return false;
			}
			// Enemy mana is checked against the job's mana value from Constants.GetJobMana
			// together with the skill cost.
			if(!_pvpEnemyManager.IsManaSufficient( Constants.GetJobMana( _chara._param.jobType ), _chara._param.skillCost ))
			{
				return false;
			}
		}

		SKILL_TYPE skillType = (SKILL_TYPE)_chara._param.atvSkillID;
		// Trap and wall skills are never chosen here, even though hitSkill counts them as hits.
		if(skillType == SKILL_TYPE.CREATE_TRAP || skillType == SKILL_TYPE.CREATE_WALL)
		{
			return false;
		}

		if(!hitSkill())
		{
			return false;
		}
		
		// targetValue weights the priority value, and skill types not listed in the switch keep
		// the default of 1.
		int targetValue = 1;
		switch(skillType)
		{
			case SKILL_TYPE.HEAL_ALL:
			case SKILL_TYPE.REGENERATION_ALL:
			case SKILL_TYPE.HEAL_WEAK:
			case SKILL_TYPE.LOCKED_HEAL:
			case SKILL_TYPE.HEAL_POWER:
			case SKILL_TYPE.HEAL_DEFENSE:
			{
				// Heal-type skills decide here without registering: any listed ally below half HP
				// triggers the skill; e.g. hp 40 with inv_hpMax 0.01 gives 0.4 < 0.5.
				List<CharaBehavior> ally = _battleManager.GetMemberList(_chara._type, true, false, true, false);
				// aliveな全員のHPが半分以下がいるなら
				foreach(var chara in ally)
				{
					float hp = chara._param.hp * chara._param.inv_hpMax;
					if(hp < 0.5f)
					{
						// ロックスキルで自身は無視
						if(skillType == SKILL_TYPE.LOCKED_HEAL && chara == _chara)
						{
							continue;
						}
						return true;
					}
				}
				return false;
			}
			case SKILL_TYPE.HEAL_OWN:
			{
				// Self-heal needs the character's own HP at or below half, and then it competes
				// with weight 6, the highest in this switch.
				float hp = _charaBattleParam.hp * _charaBattleParam.inv_hpMax;

				if(hp > 0.5f)
				{
					return false;
				} 
				targetValue = 6;
			}
			break;
			
			// 攻撃系スキル
			case SKILL_TYPE.ATTACK_ALL:
				targetValue = 5;
				break;
			case SKILL_TYPE.ATTACK_AREA:
			case SKILL_TYPE.SNIPE_AREA:
				targetValue = 4;
				break;
			case SKILL_TYPE.SHOOT_RANDOM:
				targetValue = 3;
				break;
			case SKILL_TYPE.SHOOT_NORMAL:
			case SKILL_TYPE.SHOOT_BACK:
			case SKILL_TYPE.SHOOT_FRONT:
			case SKILL_TYPE.SHOOT_CURSE:
				targetValue = 2;
				break;
			case SKILL_TYPE.ATTACK_NORMAL:
			case SKILL_TYPE.ATTACK_REPEAT:
			case SKILL_TYPE.DAMAGED_ATTACK:
			case SKILL_TYPE.ATTACK_FRONT:
				targetValue = 1;
				break;
			case SKILL_TYPE.ATTACK_DASH:
			case SKILL_TYPE.ATTACK_HIGHJUMP:
				targetValue = 2;
				break;
			
			// 支援系スキル
			case SKILL_TYPE.SUPPORT_OWN:
			case SKILL_TYPE.SUPPORT_ALL:
			case SKILL_TYPE.SUPPORT_RANDOM:
			case SKILL_TYPE.SHIELD_OWN:
			case SKILL_TYPE.SHIELD_ALL:
			case SKILL_TYPE.LOCKED_SUPPORT:
			case SKILL_TYPE.ADDITION_OWN:
			case SKILL_TYPE.ADDITION_ALL:
				targetValue = 1;
				break;

		// テクニカルスキル系
			default:
				break;
		}
		

		// The priority value is floor(skillAtk × skillparam1) times the weight; e.g. skillAtk 120
		// and skillparam1 1.5 give 180, and ATTACK_AREA's weight 4 makes it 720.
		int val = Mathf.FloorToInt( _charaBattleParam.skillAtk * _charaBattleParam.skillparam1 );
		val *= targetValue;

		// The character enters only when PVPEnemyManager reports it as top priority after this
		// registration.
		_pvpEnemyManager.RegisterSkill( _chara, val );

		if ( _pvpEnemyManager.IsSkillTopPriority( _chara) )
		{
			return true;
		}
		
		return false;
	}

	public override bool Execute()
	{
		// A pending skill request makes Execute return false.
		if(_chara._skillRequest)
		{
			return false;
		}

		isSkillRegistered = false;
	
		
		// Mana is checked again right before the skill runs. For players the cost is taken from
		// the gauge here, before PlayerManager runs the skill.
		if(_chara._type == eCharaType.ENEMY) 
		{
			if(!_pvpEnemyManager.IsManaSufficient( Constants.GetJobMana(_chara._param.jobType), _chara._param.skillCost ))
			{
				return false;
			}
			_pvpEnemyManager.ExecSkill( _chara );
		}
		else
		{
			if(!InterfaceManager.Get().GetManaGagePanel().IsExistEnoughMana(_chara))
			{
				return false;
			}
			InterfaceManager.Get().GetManaGagePanel().RemoveManaForSkill( Constants.GetJobMana( _chara._param.jobType ), _chara._param.skillCost );
			_playerManager.ExecSkill( _chara );
		}
		return true;
	}

	/// <summary>
	/// Returns whether the active skill would reach at least one target now, judged per skill type.
	/// Self, ally, summon and placement skills, along with ATTACK_ALL and SHOOT_RANDOM, count as
	/// hits without any check, and types not listed return false.
	/// </summary>
	public bool hitSkill()
	{
		bool hit = false;
		SKILL_TYPE skillType = (SKILL_TYPE)_chara._param.atvSkillID;

		switch(skillType)
		{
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
				hit = true;
				break;
			
			case SKILL_TYPE.ATTACK_ALL:
			case SKILL_TYPE.SHOOT_RANDOM:
				// 無条件使う
				hit = true;
				break;
			case SKILL_TYPE.ATTACK_NORMAL:
			case SKILL_TYPE.ATTACK_REPEAT:
			
			{
				BattleParam param = _chara._param;
				// ATTACK_NORMAL and ATTACK_REPEAT need at least one entry in _nearEnemyList.
				if(_chara._nearEnemyList.Count > 0)
				{
					hit = true;
				}
			}
			break;

			// LINE判定
			case SKILL_TYPE.ATTACK_DASH:
			case SKILL_TYPE.SHOOT_SET:
			{
				eCharaType searchType = _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER;

				bool oppFriendlyFire = _chara._type == eCharaType.ENEMY;
				bool ownerFriendlyFire = _chara._type ==  eCharaType.PLAYER;
				BattleParam param = _chara._param;
				float rad = (_chara._type == eCharaType.PLAYER) ? -param.skillparam2  : param.skillparam2;
				rad = param.skillparam2;
				float posX = (_chara._transform.position.x) ;
				// Opponents are searched along the character's line up to 100 units, and a hit
				// needs a found character whose x minus the user's x is below skillparam2.
				List<Pair<CharaBehavior, float>> charaList = _battleManager.FindLine(_chara, searchType, 100.0f, oppFriendlyFire, ownerFriendlyFire);
				foreach( var item in charaList)
				{
					// 誰も見つからなかった
					if(item.Chara == null)
					{
						continue;
					}
					// ヒット
					if((item.Chara._transform.position.x - posX) < rad)
					{
						hit = true;
						break;
					}
					
				}
			}
			break;
			case SKILL_TYPE.ATTACK_AREA:
			case SKILL_TYPE.DAMAGED_ATTACK:
			{
				BattleParam param = _chara._param;

				eCharaType searchType = _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER;
				// An area skill hits when FindNear returns any non-null character within
				// skillparam2.
				List<Pair<CharaBehavior, float>> charaList = _battleManager.FindNear(_chara, searchType , param.skillparam2);
				foreach(var item in charaList)
				{
					if(item.Chara == null)
					{
						continue;
					}
					hit = true;
					break;
				}
			}
			break;
			// LINE判定
			case SKILL_TYPE.SHOOT_NORMAL:
			case SKILL_TYPE.SHOOT_BACK:
			case SKILL_TYPE.DAMAGED_SHOOT:
			case SKILL_TYPE.SHOOT_CURSE:

			case SKILL_TYPE.ATTACK_CURSE:
			{
				eCharaType searchType = _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER;
				// 使用者が敵なら敵のみ対象
				bool oppFriendlyFire = _chara._type == eCharaType.ENEMY;
				// 使用者がプレイヤリならプレイヤのみ対象
				bool ownerFriendlyFire = _chara._type ==  eCharaType.PLAYER;
				// Any non-null entry along the line counts as a hit, with no extra range check.
				List<Pair<CharaBehavior, float>> charaList = _battleManager.FindLine(_chara, searchType, 100.0f, oppFriendlyFire, ownerFriendlyFire);
				foreach(var item in charaList)
				{
					// 誰も見つからなかった
					if(item.Chara == null)
					{
						continue;
					}
					
					hit = true;
					break;
					
				}
			}
			break;
			
			case SKILL_TYPE.ATTACK_FRONT:
			{
				BattleParam param = _chara._param;

				// firePosX flips the x axis so that forward is negative x for players and positive
				// x for enemies.
				float firePosX = (_chara._type == eCharaType.PLAYER) ? -1.0f : 1.0f;

				eCharaType searchType = _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER;
				List<CharaBehavior> charaList = _battleManager.GetMemberList(searchType, true, false, true, false);

				foreach( var character in charaList )
				{
					// A target hits when its forward distance lies between -bodyRadius and
					// skillparam2 + bodyRadius and its z offset is within half of skillparam3 plus
					// bodyRadius; e.g. skillparam2 3, skillparam3 2 and bodyRadius 0.5 accept
					// forward 3.4 and side 1.2 (limits 3.5 and 1.5).
					float characterX = ( character._transform.position.x - _chara._transform.position.x ) * firePosX;
					float characterZ = Mathf.Abs( character._transform.position.z - _chara._transform.position.z );

					float characterW = character._param.bodyRadius;
					if( -characterW <= characterX && characterX <= param.skillparam2 + characterW
						&& characterZ <= param.skillparam3 * 0.5f + characterW )
					{
						hit = true;
						break;
					}
				}
			}
			break;

			case SKILL_TYPE.ATTACK_HIGHJUMP:
			{
				BattleParam param = _chara._param;
				Transform trans = _chara._transform;
				// 移動位置
				float distX = (_chara._type == eCharaType.PLAYER) ? -param.skillparam2 : param.skillparam2;
				// 着地予定点
				Vector3 landingPos = trans.position;
				landingPos.x += distX;

				float min_x = GroundManager.GetPosXMin();
				float max_x = GroundManager.GetPosXMax();

				if( landingPos.x < min_x )
				{
					landingPos.x = min_x;
				} else if( landingPos.x > max_x )
				{
					landingPos.x = max_x;
				}

				eCharaType searchType = _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER;
				// Any opponent within the user's bodyRadius of the landing point is a hit.
				List<Pair<CharaBehavior, float>> charaList = _battleManager.FindNearPosition( _chara, searchType, landingPos, _chara._param.bodyRadius);
				foreach( var item in charaList )
				{
					// 誰も見つからなかった
					if(item.Chara == null)
					{
						continue;
					}
					
					hit = true;
					break;
				}
			}
			break;

			case SKILL_TYPE.FALL_AREA:
			{
				BattleParam param = _chara._param;

				eCharaType searchType = _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER;
				// FALL_AREA drops skillparam3 ahead without clamping and searches a radius of
				// skillparam2 around that point.
				float distX = (_chara._type == eCharaType.PLAYER) ? -param.skillparam3  : param.skillparam3;
				Vector3 fallPos = _chara._transform.position;
				fallPos.x += distX;
				List<Pair<CharaBehavior, float>> charaList = _battleManager.FindNearPosition( _chara, searchType, fallPos, param.skillparam2);
				foreach( var item in charaList )
				{
					// 誰も見つからなかった
					if(item.Chara == null)
					{
						continue;
					}
					
					hit = true;
					break;
				}
			}
			break;

			case SKILL_TYPE.SHOOT_FRONT:
			{
				BattleParam param = _chara._param;

				long fireFlags = Constants.AddAttackFlag( param.skillflag, ATTACK_FLAG.ISAIRSTRIKE );
				float firePosX = (_chara._type == eCharaType.PLAYER) ? -1.0f : 1.0f;

				eCharaType searchType = _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER;

				// SHOOT_FRONT aims skillparam2 ahead on the lane midway between the ground's z
				// limits.
				float distX = (_chara._type == eCharaType.PLAYER) ? -param.skillparam2  : param.skillparam2;
				Vector3 firePos = _chara._transform.position;
				firePos.x += distX;

				float min_z = GroundManager.GetPosZMin();
				float max_z = GroundManager.GetPosZMax();

				// スキル発動位置：中央ライン固定
				firePos.z = (min_z + max_z) * 0.5f;

				List<CharaBehavior> charaList = _battleManager.GetMemberList( searchType, true, false, true, false);
			
				foreach( var item in charaList )
				{
					Transform attackTarget = item._transform;

					float attackTargetX = Mathf.Abs( attackTarget.position.x - firePos.x );
					float attackTargetZ = Mathf.Abs( attackTarget.position.z - firePos.z );

					float attackTargetRange = item._param.bodyRadius * 0.5f;

					// 着弾判定
					if( attackTargetX < attackTargetRange + 0.75f && attackTargetZ < attackTargetRange + 2.25f )
					{
						hit = true;
						break;
					}
				}
			}
			break;

			case SKILL_TYPE.SNIPE_AREA:
			{
				BattleParam param = _chara._param;

				long fireFlags = Constants.AddAttackFlag( param.skillflag, ATTACK_FLAG.ISAIRSTRIKE );
				float firePosX = ( _chara._type == eCharaType.PLAYER ) ? -1.0f : 1.0f;

				eCharaType searchType = _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER;

				List<CharaBehavior> charaList = _battleManager.GetMemberList( searchType, true, false, true, false );
				// skillparam2 is read as a bit mask over ground cells.
				int searchFlag = (int)param.skillparam2;
				foreach( var item in charaList )
				{
					bool hasHited = false;
					Transform attackTargetTrans = item._transform;

					int targetGroundPosX = GroundManager.GetGroundX( attackTargetTrans.position.x );
					int targetGroundPosZ = GroundManager.GetGroundZ( attackTargetTrans.position.z );
					// Each opponent's cell code is z × groundWidth + x, and a set bit at that code
					// is a hit; e.g. groundWidth 5 and cell (2, 1) give code 7, which tests bit
					// 128.
					int targetGroundCode = targetGroundPosZ * GroundManager.groundWidth + targetGroundPosX;
					// フラグ一致
					if( ( 1 << targetGroundCode & searchFlag ) != 0 )
					{
						hasHited = true;
					}

					if(hasHited)
					{
						hit = true;
						break;
					}
				}
			}
			break;
		}
	
		return hit;
	}
}
