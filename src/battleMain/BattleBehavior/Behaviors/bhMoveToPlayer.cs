/*
 * Walks an idle character to the far column of its current row and sets both move and return
 * targets there. It stops on arrival or as soon as an enemy comes near.
 */
using UnityEngine;

public class bhMoveToPlayer : baseBehavior {
    private Vector3 _target;

    public bhMoveToPlayer( CharaBehavior chr ) : base( chr ) {
        mode = eBehaviorMode.MoveToPlayer;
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

        if ( _chara.GroundX() < GroundManager.groundWidth ) {
            _target = GroundManager.GetPos( GroundManager.groundWidth, _chara.GroundZ() );
            _chara._moveTarget = _target;
            _chara._returnTarget = _target;
            _chara.SetState( eCharaState.Walk );
            return true;
        }

        return false;
    }



    public override bool Execute() {
        
        if ( !_chara.IsAlive() ) {
            return true;
        }

        // 敵発見
        if ( _chara.GetNearEnemy() != null ) {
            return true;
        }

        eCharaState state = _chara.GetState();
        // If another state took over and its animation has finished, walking is restored so the
        // move continues.
        if ( state != eCharaState.Walk ) {
            bool isStatePlaying = _chara.isStatePlaying( state );
            if ( !isStatePlaying ) {
                _chara.SetState( eCharaState.Walk );
            }
        }

        // Arrival compares the distance returned by MoveTo against the shared position threshold.
        if ( _chara.MoveTo( _target ) < Constants.POSITION_DIFF_THRES ) {
            return true;
        }
        return false;
    }
}
