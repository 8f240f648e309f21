/*
 * Drives a dragon boss's attack: it decides when an attack may start, draws an attack type, plays
 * the animation and then applies damage once. CheckEntry starts an attack when the battle clock
 * reaches the character's action time, using LotAttackType if an enemy is near and a timed breath
 * draw if not. Execute counts down the animation and calls ExecActionEvent at its end, which
 * applies damage at once or starts a breath coroutine that hits after a short delay. _bAttack and
 * _bOnMove carry state from the start of an attack to its end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ドラゴン攻撃
/// </summary>
public class bhAttackDragon : baseBehavior
{
	private enum eAttackType {
		Normal = 0,
		Blow,			/// 吹っ飛ばし
		Tail,			/// ヒップアタック
		BreathH,		/// 横ブレス
		BreathV,		/// 縦ブレス
	};
	/// <summary>
	/// Seconds between breath draws while no enemy is near; scaled by support attack speed, it also
	/// sets the next action time.
	/// </summary>
	const float _lotTimeMax = 1f;

	bool			_bOnMove = false;		/// 攻撃時に移動許可だったか？
	bool			_bAttack = false;		/// アクション実行済みか？
	BOSS_ATK_TYPE	_atkType = BOSS_ATK_TYPE.Normal;	/// 攻撃タイプ
	/// <summary>
	/// Counted down only when the action time has passed and no enemy is near.
	/// </summary>
	float			_lotTime;				/// 攻撃抽選を試行するインターバル

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public bhAttackDragon(CharaBehavior chr) : base(chr){
		mode = eBehaviorMode.AttackDragon;
		_lotTime = _lotTimeMax;
	}

	/// <summary>
	/// エントリチェック
	/// </summary>
	public override bool CheckEntry()
	{
		// No attack may start before the character's action time.
		if( _battleManager.GetBattleTime() < _chara._actionTime ){
			return false;
		}

		// With an enemy near, an attack always starts, though the draw may pick a special type.
		if( _chara.GetNearEnemy() != null ){
			_atkType = LotAttackType();
			if( _atkType == BOSS_ATK_TYPE.Normal ){
				_chara.SetState( eCharaState.Attack );
			}else{
				// A special attack plays the extra state named by the enum value's ToString.
				_chara.SetExtraState( _atkType.ToString(), 0.3f );
			}
			float spd = _chara._charaStatus.GetSupportAtkSpeed();
			_chara.ResetActionTime( _lotTimeMax * spd );
			// Movement is suspended for the attack, and Execute restores the saved request when
			// the animation ends.
			_bOnMove = _chara._isMoveReq;
			_chara._isMoveReq = false;
			_bAttack = false;
			_animetionTime = _chara._animState.length;
			return true;
		}else{
			// Each time the countdown expires, a breath is tried with 50% chance, and only for
			// dragons whose skillparam1 is positive.
			_lotTime -= BattleManager.GetDeltaTime();
			if( _lotTime <= 0f ){
				_lotTime = _lotTimeMax;

				// 他に戦闘が無い場合は確率でブレスを発射する
				float lot = UnityEngine.Random.Range( 0f, 100f );
				if( lot < 50f && _chara._param.skillparam1 > 0f ){
					_atkType = BOSS_ATK_TYPE.breath_attack_depth01;
					_chara.SetExtraState( _atkType.ToString(), 0.3f );
					float spd = _chara._charaStatus.GetSupportAtkSpeed();
					_chara.ResetActionTime( _lotTimeMax * spd );
					_bOnMove = _chara._isMoveReq;
					_chara._isMoveReq = false;
					_bAttack = false;
					_animetionTime = _chara._animState.length;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// 攻撃タイプを抽選する
	/// </summary>
	private BOSS_ATK_TYPE LotAttackType()
	{
		float lNor = 6f;
		float lTai = 6f;
		float lBow = 6f;
		float lQek = 6f;
		float lBlo = 10f;

		// Draws a number in 0 to 100 and walks it through slots, subtracting each missed width;
		// any value left after all slots gives Normal.
		float lot = UnityEngine.Random.Range( 0f, 100f );
		// With both skill params positive, the slots are depth breath 0–6, width breath 6–12, wing
		// 12–18, howling 18–24, earthquake 24–30 and tail 30–40, so about 60% of draws give
		// Normal.
		if( _chara._param.skillparam1 > 0f ){
			if( lot <= lNor ){
				return BOSS_ATK_TYPE.breath_attack_depth01;
			}else{
				lot -= lNor;
				if( lot <= lNor ){
					return BOSS_ATK_TYPE.breath_attack_width01;
				}else{
					lot -= lNor;
				}
			}
		}
		// Without skillparam1, the breath slots are skipped and wing takes 0–6, which moves every
		// later slot down by 12.
		if( _chara._param.skillparam2 > 0f ){
			if( lot <= lTai ){
				return BOSS_ATK_TYPE.wing_attack01;
			}else{
				lot -= lTai;
			}
		}
		if( lot <= lBow ){
			return BOSS_ATK_TYPE.howling01;
		}else{
			lot -= lBow;
		}
		if( lot <= lQek ){
			return BOSS_ATK_TYPE.earthquake_attack01;
		}else{
			lot -= lQek;
		}
		if( lot <= lBlo ){
			return BOSS_ATK_TYPE.tail_attack01;
		}else{
			lot -= lBlo;
		}
		return BOSS_ATK_TYPE.Normal;
	}

	/// <summary>
	/// 実行
	/// </summary>
	public override bool Execute()
	{
		// A dead dragon ends the behavior at once without applying damage.
		if( !_chara.IsAlive() ){
			return true;
		}
		_animetionTime -= BattleManager.GetDeltaTime();
		if( _animetionTime <= 0f ){
			ExecActionEvent();
			// The move request saved in CheckEntry is restored only on this path, not when the
			// dragon dies.
			_chara._isMoveReq = _bOnMove;
			return true;	// アニメーション終了で終了
		}
		return false;
	}

	/// <summary>
	/// アクション発動
	/// </summary>
	public override void ExecActionEvent()
	{
		// _bAttack makes the damage apply once per attack; CheckEntry clears it.
		if( !_bAttack ){
			switch( _atkType ){
			case BOSS_ATK_TYPE.Normal:		{
					// 通常攻撃
					if( _chara._nearEnemyList.Count > 0 ){
						// The integer Range excludes its upper bound, so one near enemy is picked
						// with equal chance.
						int rand = UnityEngine.Random.Range( 0, _chara._nearEnemyList.Count );
						if( rand < _chara._nearEnemyList.Count ){
							CharaBehavior target = _chara._nearEnemyList[ rand ].Chara;
							if( target != null ){
								_chara.Attack( eDamageType.Skill, target, _chara._param.normalAtk, 0f, _chara._param.attackFlag );
							}
						}
	                }
	            }
				break;
			// The tail strikes every entry in the near list, not just one.
			case BOSS_ATK_TYPE.tail_attack01:		{
					// 尻尾
					_chara._nearEnemyList.ForEach(( chUtils.Pair<CharaBehavior, float> target ) =>
				                                  {
						CharaBehavior tgt = target.Chara;
						if( tgt != null ){
							_chara.Attack( eDamageType.Skill, tgt, _chara._param.normalAtk, 0f, _chara._param.attackFlag );
                        }
                        return;
					});
	            }
				break;
			case BOSS_ATK_TYPE.wing_attack01:		{
					// 羽
					if( _chara._param.skillparam2 > 0f ){
						List<CharaBehavior> targetList = _battleManager.GetMemberList( eCharaType.PLAYER, true, false, true, false );
	   					targetList.ForEach((CharaBehavior target)=>
				           	{
							if( target != null ){
								// Wing damage is normalAtk times skillparam2, truncated; for
								// example, 100 × 1.5 gives 150, and skillparam3 goes in as the
								// fourth argument.
								_chara.Attack( eDamageType.Skill, target, (int)(_chara._param.normalAtk * _chara._param.skillparam2), _chara._param.skillparam3, _chara._param.attackFlag );
							}
							return;
						});
					}
	            }
				break;
			case BOSS_ATK_TYPE.breath_attack_width01:		{
					// 横ブレス
					_chara.StartCoroutine( BombLineV(UnityEngine.Random.Range( 3.5f, 5.0f )) );
	            }
				break;
			case BOSS_ATK_TYPE.breath_attack_depth01:		{
					// 縦ブレス
					_chara.StartCoroutine( BombLineH(UnityEngine.Random.Range( 0, 3 )) );
	            }
				break;
			case BOSS_ATK_TYPE.howling01:		{
					// 雄叫び
					List<CharaBehavior> targetList = _battleManager.GetMemberList( eCharaType.PLAYER, true, false, true, false );
	               	targetList.ForEach((CharaBehavior target)=>
						{
						// Howling deals 20% of normalAtk, truncated, and passes skillflag in place
						// of attackFlag.
						_chara.Attack( eDamageType.Skill, target, (int)(_chara._param.normalAtk * 0.2f), 0f, _chara._param.skillflag );
						return;
					});
				}
				break;
			case BOSS_ATK_TYPE.earthquake_attack01:		{
					// 地震攻撃
					List<CharaBehavior> targetList = _battleManager.GetMemberList( eCharaType.PLAYER, true, false, true, false );
	               	targetList.ForEach((CharaBehavior target)=>
				   		{
						_chara.Attack( eDamageType.Skill, target, _chara._param.normalAtk, 0f, _chara._param.attackFlag );
						return;
					});
				}
				break;
			default:
				break;
			}

			_bAttack = true;
		}
	}

	/// <summary>
	/// ブレス攻撃縦
	/// </summary>
	private IEnumerator BombLineH( int depth )
	{
		// エフェクトを表示する
		Vector3 effpos = GroundManager.GetPos( 0, depth );
		// The effect sits 4 units ahead of the dragon on x, in the chosen row, which is 0, 1 or 2
		// from the caller.
		effpos.x = _chara._transform.position.x + 4f;
		string effName = "Prefab/BtEffect_EN_BreathDark_dd";
		// Ice takes priority over fire, and with neither flag the dark effect is used.
		if( Constants.GetEffectFlag(_chara._param.effectFlag, EFFECT_FLAG.ICE) ){
			effName = "Prefab/BtEffect_EN_BreathIce_dd";
		}else if( Constants.GetEffectFlag(_chara._param.effectFlag, EFFECT_FLAG.FIRE) ){
			effName = "Prefab/BtEffect_EN_BreathFire_dd";
		}

		// エフェクトが当たるタイミングでダメージを与える
		_battleEffectManager.SetParticleSystem( true, 
			effName, effpos + GroundManager.GetOffsetEffect(), Vector3.one );

		// The 0.5-second wait lets the damage land when the effect reaches its targets.
		yield return new WaitForSeconds( 0.5f );

		// Breath damage is normalAtk times skillparam1, truncated; for example, 120 × 1.25 gives
		// 150.
		int atkVal = (int)(_chara._param.normalAtk * _chara._param.skillparam1);
		List<CharaBehavior> targetList = _battleManager.GetMemberList( eCharaType.PLAYER, true, true, true, false );
	   	targetList.ForEach((CharaBehavior target)=>
	       	{
			// Only players standing in the same ground row as the breath are hit.
			if( target.GroundZ() == depth ){
				_chara.Attack( eDamageType.Skill, target, atkVal, 0f, _chara._param.attackFlag );
			}
			return;
		});
	}

	/// <summary>
	/// ブレス攻撃横
	/// </summary>
	private IEnumerator BombLineV( float offsetx )
	{
		// エフェクトを表示する
		Vector3 effpos = GroundManager.GetPos( 0, 2 );
		// The effect is placed in row 2 at the dragon's x plus the 3.5–5 offset.
		effpos.x = _chara._transform.position.x + offsetx;
		string effName = "Prefab/BtEffect_EN_BreathDark_wd";
		if( Constants.GetEffectFlag(_chara._param.effectFlag, EFFECT_FLAG.ICE) ){
			effName = "Prefab/BtEffect_EN_BreathIce_wd";
		}else if( Constants.GetEffectFlag(_chara._param.effectFlag, EFFECT_FLAG.FIRE) ){
			effName = "Prefab/BtEffect_EN_BreathFire_wd";
		}
		_battleEffectManager.SetParticleSystem( true, 
			effName, effpos + GroundManager.GetOffsetEffect(), Vector3.one );

		yield return new WaitForSeconds( 0.5f );

		// エフェクトが当たる側に抜けているか？どうか？で判定する
		int atkVal = (int)(_chara._param.normalAtk * _chara._param.skillparam1);
		List<CharaBehavior> targetList = _battleManager.GetMemberList( eCharaType.PLAYER, true, true, true, false );
	   	targetList.ForEach((CharaBehavior target)=>
	       	{
			// Hits players within 0.75 of the effect's x; with the dragon at 10 and an offset of
			// 4.2, that band is 13.45 to 14.95.
			if( Mathf.Abs( target._transform.position.x - effpos.x ) <= 0.75f ){
				_chara.Attack( eDamageType.Skill, target, atkVal, 0f, _chara._param.attackFlag );
			}
			return;
		});
	}
}
