/*
 * Sends a character to the far column of its own row when no listed ally will move, or when it is
 * berserk. It stops once it gets close to that point or an enemy comes within reach.
 */
using UnityEngine;
using System.Collections.Generic;

public class bhMoveAlone : baseBehavior {

    public  bhMoveAlone( CharaBehavior chr ) : base( chr ) {
        mode = eBehaviorMode.MoveAlone;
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

        // Stays true if every listed member has STOP movement, including when the list is empty.
        bool alone = true;
        List<CharaBehavior> members = _battleManager.GetMemberList( _chara._type, true, false, true, false );
        members.ForEach( delegate( CharaBehavior cb ) {
            if ( cb._param.moveType != MOVE_TYPE.STOP ) {
                alone = false;
            }
        } );

        if ( alone || _chara._berserk ) {
            _chara._moveTarget = GroundManager.GetPos( GroundManager.groundWidth, _chara.GroundZ() );
            _chara.SetState( eCharaState.Walk );
            return true;
        }

        return false;
    }

    public override bool Execute() {
    
        if ( !_chara.IsAlive() ) {
            return true;
        }

        // 進んでいる方向に敵が来たほうが効率が良いと思うため目標位置には厳密に到着させない
        if ( _chara.MoveTo( _chara._moveTarget ) < Constants.POSITION_DIFF_THRES ) {
            // Resetting the target to the current position stops further movement toward the old
            // point.
            _chara._moveTarget = _chara._transform.position;
            return true;
        }
        
        // 敵発見
        if ( _chara.GetNearEnemy() != null ) {
            return true;
        }
        return false;
    }
}
