/*
 * Walks the character to the far column while switching rows to steer around enemies ahead. Each
 * Execute finds, for every row, the nearest enemy at larger x. If the target row holds one, the
 * target moves to an adjacent row that is free, or whose nearest enemy is more than 0.2 farther
 * away.
 */
using UnityEngine;
using System.Collections.Generic;

public class bhMoveAvoid : baseBehavior {
    private Vector3 _target;

    public  bhMoveAvoid( CharaBehavior chr ) : base( chr ) {
        mode = eBehaviorMode.MoveAvoid;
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
            _chara.SetState( eCharaState.Walk );
            return true;
        }

        return false;
    }

    public override bool Execute() {
        if ( !_chara.IsAlive() ) {
            return true;
        }

        eCharaType opp_type = _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER;
        List<CharaBehavior> enemy_list = _battleManager.GetMemberList( opp_type, true, true, true, true );
        int moveDir = GroundManager.GetGroundZ( _target.z );

        // Both arrays are indexed by row; frontLen holds the x distance of frontChara in the same
        // row.
        CharaBehavior[] frontChara = new CharaBehavior[GroundManager.groundDepth];
        float[] frontLen = new float[GroundManager.groundDepth];
        for( int i = 0; i < GroundManager.groundDepth; i++ ){
            frontChara[i] = null; frontLen[i] = 0.0f;
        }
        enemy_list.ForEach( delegate( CharaBehavior enemy ) {
            if ( enemy == null ) { return; }
            float posd = enemy._transform.position.x - _chara._transform.position.x;
            int moveDirTmp = enemy.GroundZ();
            // Only enemies at larger x count as in front.
            if ( posd > 0.0f ) {
                if ( frontChara[moveDirTmp] == null || frontLen[moveDirTmp] > posd ) {
                    frontChara[moveDirTmp] = enemy;
                    frontLen[moveDirTmp] = posd;
                }
            }
        } );

        if ( frontChara[moveDir] != null ) {
            int newMoveDir = -1;
            if ( moveDir - 1 >= 0 ) {
                // For example, if the current row is blocked at 1.0 and the lower-index row's
                // enemy is at 1.5, then 1.5 - 0.2 = 1.3 > 1.0, so that row qualifies.
                if ( frontChara[moveDir-1] == null || frontLen[moveDir-1] - 0.2f > frontLen[moveDir] ) {
                    newMoveDir = moveDir - 1;
                }
            }
            if ( moveDir + 1 < GroundManager.groundDepth ) {
                if ( frontChara[moveDir+1] == null || frontLen[moveDir+1] - 0.2f > frontLen[moveDir] ) {
                    // When both neighbours qualify, Random.Range(0, 2) returns 0 or 1, which gives
                    // an even chance for row moveDir + 1.
                    if ( newMoveDir == -1 || Random.Range( 0, 2 ) == 0 ) {
                        newMoveDir = moveDir + 1;
                    }
                }
            }

            if ( newMoveDir != -1 ) {
                _target = GroundManager.GetPos( GroundManager.groundWidth, newMoveDir );
            }
        }

        // 目標位置の階層まで移動してから次の目的地に移動するようにする
        _chara.MoveTo( new Vector3( _chara._transform.position.x, 0.0f, _target.z ) );

        // 目標位置に到着
        if ( _chara.MoveTo( _target ) < Constants.POSITION_DIFF_THRES ) {
            return true;
        }
        return false;
    }
}
