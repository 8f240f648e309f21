/*
 * Walks a character toward its assigned enemy until within 0.6. When a jump is requested and the
 * distance drops under 1.2, it jumps onto the enemy instead. Execute ends the approach when the
 * target is gone or dead. It also ends it when another enemy stands within 45 degrees of the path,
 * dropping the assignment so a new one can be picked. Exits other than the blocked-path one clear
 * both jump request flags.
 */
using UnityEngine;

public class bhMoveToEnemy : baseBehavior {

    public  bhMoveToEnemy( CharaBehavior chr ) : base( chr ) {
        mode = eBehaviorMode.MoveToEnemy;
    }

    public override bool CheckEntry() {

        if ( _battleManager.GetBattleTime() < _chara._walkTime ) { return false; }

        // パラシュート落下中
        if ( _chara.isParachuting() ) {
            return false;
        }
        
        // 敵が遠い & 敵が生きている
        if ( _chara._enemyTarget &&
                _chara._enemyTarget.IsAlive() && _chara.GetNearEnemy( _chara._enemyTarget, 0.6f ) == null ) {
            _onProcess = true;
            _chara.SetState( eCharaState.Walk );
            return true;
        }

        return false;
    }
    
    public override bool Execute() {
        if ( _chara._enemyTarget == null ) {
            _chara._moveTargetJumpReq = false;
            _chara._enemyTargetJumpReq = false;
            return true;
        }

        // 他の敵に衝突してしまいそうな場合は攻撃対象を解放して再び別の敵を探す
        if ( _chara.GetNearEnemy() != null ) {
            // orgDir points at the assigned enemy. Any other nearby enemy less than 45 degrees off
            // that direction counts as being in the way.
            Vector3 orgDir = _chara._enemyTarget._transform.position - _chara._transform.position;

            foreach ( chUtils.Pair<CharaBehavior,float> target in _chara._nearEnemyList ) {
                if ( target.Chara != null && target.Chara != _chara._enemyTarget ) {
                    Vector3 newDir = target.Chara._transform.position - _chara._transform.position;
                    float angle = Vector3.Angle( orgDir, newDir );
                    if ( angle < 45.0f ) {
                        _chara._enemyTarget = null;

                        if ( _chara._type == eCharaType.PLAYER ) {
                            // Only player characters play the collision reaction, but both sides
                            // turn toward the original target.
                            _chara.reqState( eCharaState.ColliHit );
                        }

                        _chara._charaMat.SetDirection( orgDir.x < 0.0f ? eCharaType.PLAYER : eCharaType.ENEMY );
                        return true;
                    }
                }
            }
        }

        // 目標の敵が死んでいる場合、移動は即終了させる
        if ( !_chara._enemyTarget.IsAlive() ) {
            _chara.ResetReturnTime();
            _chara._moveTargetJumpReq = false;
            _chara._enemyTargetJumpReq = false;
            return true;
        }

        Vector3 target_pos = _chara._enemyTarget._transform.position;

        _chara.MoveTo( target_pos );

        // ジャンプする必要があるかどうか
        if ( _chara._enemyTargetJumpReq && !_chara.isJump() ) {
            // Distances are compared squared, and 1.44 is 1.2 squared; for example, a target 1.0
            // away gives 1.0 and triggers the jump.
            Vector3 rangeV = target_pos - _chara._transform.position;
            float rangeMag = rangeV.sqrMagnitude;

            // 1.2^2
            if ( rangeMag < 1.44f ) {
                _chara.setJump( 0.55f, 1.5f, ref target_pos );
                _chara._moveTargetJumpReq = false;
                _chara._enemyTargetJumpReq = false;
                return true;
            }

        // 目標に到着したかどうか
        } else if ( null != _chara.GetNearEnemy( _chara._enemyTarget, 0.6f ) ) {
            _chara._moveTargetJumpReq = false;
            _chara._enemyTargetJumpReq = false;
            return true;
        }

        return false;
    }
}
