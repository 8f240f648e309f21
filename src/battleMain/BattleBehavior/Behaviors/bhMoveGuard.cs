/*
 * Moves a character to intercept enemies that are still in the first three columns. When berserk,
 * it instead sends the character to the far column of its row. CheckEntry chooses the nearest such
 * enemy by squared distance. Execute follows that enemy until within 1.4, and stops early if the
 * enemy is lost or reaches column 3 or beyond.
 */
using UnityEngine;
using System.Collections.Generic;

public class bhMoveGuard : baseBehavior {
    private CharaBehavior _target;

    public  bhMoveGuard( CharaBehavior chr ) : base( chr ) {
        mode = eBehaviorMode.MoveGuard;
    }

    /// <summary>
    /// Declared with new, so it runs only when called through a bhMoveGuard reference.
    /// </summary>
    public new void ClearBaseBehavior() {
        _target = null;
        base.ClearBaseBehavior();
    }

    public override bool CheckEntry() {
        
        if ( _battleManager.GetBattleTime() < _chara._walkTime ) { return false; }

        // パラシュート落下中
        if ( _chara.isParachuting() ) {
            return false;
        }

        if ( _chara.GetNearEnemy() != null ) {
            return false;
        }
        
        if ( !_chara._berserk ) {
            _target = null;
            float len = 0.0f;
            eCharaType opp_type = _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER;
            List<CharaBehavior> list = _battleManager.GetMemberList( opp_type, true, true, true, true );
            list.ForEach( delegate( CharaBehavior target ) {
                // Enemies at column 3 or more are ignored. Among the rest the smallest squared
                // distance wins, and the first one seen wins a tie.
                if ( target.GroundX() >= 3 ) { return; }
                float tmplen = ( _chara._transform.position - target._transform.position ).sqrMagnitude;
                if ( _target == null || tmplen < len ) {
                    _target = target;
                    len = tmplen;
                }
            } );
            
            if ( _target != null ) {
                _chara.SetState( eCharaState.Walk );
                return true;
            }
        } else {
            if ( _chara.GroundX() < GroundManager.groundWidth ) {
                Vector3 target = GroundManager.GetPos( GroundManager.groundWidth, _chara.GroundZ() );
                _chara._moveTarget = target;
                // The move and return targets are both set to the far-column point of the current
                // row.
                _chara._returnTarget = target;
                _chara.SetState( eCharaState.Walk );
                return true;
            }
        }

        return false;
    }

    public override bool Execute() {

        if ( !_chara.IsAlive() ) {
            return true;
        }

        // エリアアタックマジシャンの場合、移動ターゲットは明確な位置を指定しているため到着するまで移動させる
        if ( !_chara._berserk ) {
            if ( _target == null || _target.GroundX() >= 3 ) {
                return true;
            }

            if ( _chara.MoveTo( _target._transform.position ) < 1.4f ) {
                return true;
            }
        } else {
            // On arrival both targets collapse to the current position and the move request is
            // cleared, which ends the berserk walk.
            if ( _chara.MoveTo( _chara._moveTarget ) < Constants.POSITION_DIFF_THRES ) {
                _chara._moveTarget = _chara._transform.position;
                _chara._returnTarget = _chara._transform.position;
                _chara._isMoveReq = false;
                return true;
            }
        }
        return false;
    }
}
