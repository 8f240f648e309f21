/*
 * Implements a leaping melee attack: the character jumps toward or beside a chosen enemy and deals
 * damage once per jump. CheckEntry applies a random cooldown and a target priority, picks normal
 * or critical damage, faces the target and starts the jump. Execute waits for the animation or the
 * jump to end and forces the hit through ExecActionEvent if it has not fired yet. finishTask
 * records the time and the jump count that the next CheckEntry uses.
 */
using UnityEngine;

public class bhJumpAttack : baseBehavior {
    /// <summary>
    /// Move request saved at entry and restored when the jump ends, because entry clears it for the
    /// duration.
    /// </summary>
    private bool _bOnMove;
    /// <summary>
    /// Set once damage has been dealt, so ExecActionEvent hits only once per jump.
    /// </summary>
    private bool _bAttack;
    private CharaBehavior _targetChara;
    private eDamageType _dmgType;
    private int _nJumpNum;
    private float _fLastAttack_time;

    public bhJumpAttack( CharaBehavior chr ) : base( chr ) {
        mode = eBehaviorMode.JumpAttack;
    }

    /// <summary>
    /// Declared with new rather than override, so it runs only when called through a bhJumpAttack
    /// reference. A baseBehavior reference reaches the base version.
    /// </summary>
    public new void ClearBaseBehavior() {
        _targetChara = null;
        base.ClearBaseBehavior();
    }

    public override bool CheckEntry() {
        if ( _battleManager.GetBattleTime() < _chara._actionTime ) { return false; }
        
        // 反撃モーション起動中
        if ( _chara._isCounterReq ) {
            return false;
        }

        // パラシュート落下中
        if ( _chara.isParachuting() ) {
            return false;
        }

        if ( _chara.isJump() ) { return false; }

        // Game time is used here, not battle time. A new jump needs 1.5 to 4.5 seconds since the
        // last one, and the random part is rerolled on each check.
        if ( Time.time - _fLastAttack_time < 1.5f + Random.value * 3.0f ) {
            return false;
        }
        // After the first jump, a 10% roll skips this chance and restarts the cooldown.
        if ( Random.value < 0.1f &&_nJumpNum != 0 ) {
            _fLastAttack_time = Time.time;
            return false;
        }

        // Target priority is the assigned enemy within 0.6, then the current attack target within
        // 1.0, then whichever enemy is nearest.
        CharaBehavior nearEnemy = null;

        // 指定のターゲットを狙う
        if ( _chara._enemyTarget != null ) {
            nearEnemy = _chara.GetNearEnemy( _chara._enemyTarget, 0.6f );
        }
        if ( _chara._attackTarget != null && nearEnemy == null ) {
            nearEnemy = _chara.GetNearEnemy( _chara._attackTarget, 1.0f );
        }
        if ( nearEnemy == null ) {
            nearEnemy = _chara.GetNearEnemy();
        }
        
        if ( nearEnemy != null ) {
            // The critical rate is the base rate plus the support bonus, compared against a
            // uniform roll; a rate of 0.3 crits about 30% of the time.
            float cri = _chara._param.criticalRate + _chara._charaStatus.GetSupportCritical();

            if ( _chara._isCounterReq ) {
                _dmgType = eDamageType.Normal;
                _chara.SetState( eCharaState.SpAttack );
            } else if ( Random.Range( 0.0f, 1.0f ) < cri ) {
                _dmgType = eDamageType.Critical;
                _chara.SetState( eCharaState.SpAttack );
            } else {
                _dmgType = eDamageType.Normal;
                _chara.SetState( eCharaState.Attack );
            }

            float support_speed = _chara._charaStatus.GetSupportAtkSpeed();
            _chara.ResetActionTime( 1.0f * support_speed );

            float posDiff = nearEnemy._transform.position.x - _chara._transform.position.x;
            // Below 0.01 apart the facing is left as is. A target at smaller x turns the character
            // to the PLAYER direction.
            if ( Mathf.Abs( posDiff ) > 0.01f ) {
                _chara._charaMat.SetDirection( posDiff < 0.0f ? eCharaType.PLAYER : eCharaType.ENEMY );
            }
            _bOnMove = _chara._isMoveReq;
            _chara._isMoveReq = false;

            _bAttack = false;
            _targetChara = nearEnemy;
            _chara._attackTarget = nearEnemy;

            // 落下地点の決定
            Vector3 jump_dest = _chara._transform.position;
            // 70% of jumps aim to land 1.2 ahead in the facing direction (positive x when facing
            // ENEMY), and a tenth of those land 1.2 behind instead. The rest land in place.
            if ( Random.value < 0.7f ) {
                eCharaType dir = _chara._charaMat.GetDirection();
                float dist_d = 0.0f;
                if ( dir == eCharaType.ENEMY ) {
                    dist_d = 1.2f;
                } else {
                    dist_d = -1.2f;
                }
                if ( Random.value < 0.1f ) {
                    dist_d *= -1.0f;
                }
                jump_dest.x += dist_d;
            }

            // The jump lasts half the attack animation at height 1.5, while the behaviour itself
            // runs for the full animation length.
            _chara.setJump( _chara._animState.length * 0.5f, 1.5f, ref jump_dest );

            _animetionTime = _chara._animState.length;
            return true;
        }

        return false;
    }

    public override bool Execute() {
        if ( !_chara.IsAlive() ) {
            return true;
        }

        _animetionTime -= BattleManager.GetDeltaTime();
        // Ends on animation timeout or as soon as the jump is over, whichever comes first.
        if ( _animetionTime <= 0.0f || !_chara.isJump() ) {
            // 途中で終了した場合のための強制攻撃
            ExecActionEvent();

            _chara._isMoveReq = _bOnMove;
            _targetChara = null;
            return true;
        }
        return false;
    }

    public override void ExecActionEvent() {
        if ( _bAttack ) { return; }

        BattleParam chara_param = _chara._param;
        
        // 遠距離攻撃職なら威力半減等
        int atkVal = chara_param.normalAtk;
        // Archers and wizards deal half damage unless an InFighter ability supplies its own
        // multiplier; for example, 200 attack becomes 100.
        if ( chara_param.jobType == JOB_TYPE.ARCHERY || chara_param.jobType == JOB_TYPE.WIZARD ) {
            float val = 0.5f;
            skillParameter syuugouParam = chara_param.GetAbility_Param0( ABILITY_TYPE.InFighter );
            if( syuugouParam != null ) {
                val = syuugouParam.param0;
            }
            atkVal = (int)( atkVal * val );
        }
        if ( _chara._nearEnemyList.Count > 0 ) {
            float height = _chara._bodyTransform.position.y;

            // MULTIHIT strikes every near enemy. Otherwise only the remembered target counts, if
            // it is still within 1.0, and a miss resets the return timer.
            if ( Constants.GetAttackFlag( chara_param.attackFlag, ATTACK_FLAG.MULTIHIT )){
                float support_push_power = _chara._charaStatus.GetSupportAtkPushPower_near();
                _chara._nearEnemyList.ForEach( delegate( chUtils.Pair<CharaBehavior,float> target ) {
                    if ( target.Chara == null ) { return; }
                    _chara.Attack( _dmgType, target.Chara, atkVal, support_push_power, chara_param.attackFlag );
                } );
            } else {
                CharaBehavior nearEnemy = _chara.GetNearEnemy( _targetChara, 1.0f );
                if ( nearEnemy ) {
                    float support_push_power = _chara._charaStatus.GetSupportAtkPushPower_near();
                    _chara.Attack( _dmgType, nearEnemy, atkVal, support_push_power, chara_param.attackFlag );
                } else {
                    _chara.ResetReturnTime();
                }
            }
        }
        // Marked done even when no enemy was near, so the forced call in Execute cannot hit later.
        _bAttack = true;
        _targetChara = null;
    }

    public override int Terminate() {
        _onProcess = false; ;
        return 0;
    }

    public override bool Interrupted() {
        _onProcess = false;
        return true;
    }

    public override void finishTask() {
        base.finishTask();
        _targetChara = null;
        // These feed the cooldown and the 10% skip roll in CheckEntry.
        _fLastAttack_time = Time.time;
        _nJumpNum++;
    }
}
