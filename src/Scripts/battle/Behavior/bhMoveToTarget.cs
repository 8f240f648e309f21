/*
 * Walks a character to the point stored in its move target after a move has been requested. The
 * move ends on arrival, when an enemy stands roughly in front, or when the request is withdrawn.
 * CheckEntry caches the requested point and may record it as the return point. It refuses entry
 * when an enemy is adjacent and no avoidance was asked for, and otherwise sets Walk. Execute is
 * then called repeatedly and returns true to finish or false to keep walking. Each call steps
 * toward the target, may start a jump near it, and may pick a nearby free point when allies crowd
 * the destination. The behavior keeps walking toward that new point. The character's move, avoid
 * and jump request flags are shared with other code and are read and cleared here.
 */
using UnityEngine;
using System.Collections.Generic;
using chUtils;

public class bhMoveToTarget : baseBehavior
{
    /// <summary>
    /// Cached copy of the character's move target, compared in Execute with the live value to
    /// notice a target changed elsewhere.
    /// </summary>
    private Vector3 _moveTarget;

    public bhMoveToTarget( CharaBehavior chr ) : base( chr )
    {
        mode = eBehaviorMode.MoveToTarget;
        // Starts at the current position so the cache holds a real point before the first
        // CheckEntry.
        _moveTarget = chr._transform.position;
    }

    public override bool CheckEntry()
    {
    	if (!_chara._isMoveReq)
    	{
    		return false;
    	}

        // The character may not walk until the battle clock reaches its own walk time.
        if (_battleManager.GetBattleTime() < _chara._walkTime)
        {
            return false;
        }

        if (_chara.isParachuting())
        {
            return false;
        }

        // The cache refresh and return point are recorded before the adjacent-enemy check, so they
        // are updated even when entry is then refused.
        _moveTarget = _chara._moveTarget;
        // Friends only adopt the target as their return point when its ground column is at or past
        // frontLine; with frontLine 4, a target in column 2 keeps the old return point.
        if (_chara._type == eCharaType.ENEMY ||
            GroundManager.GetGroundX( _chara._moveTarget.x ) >= GroundManager.frontLine )
        {
            _chara._returnTarget = _chara._moveTarget;
        }

        // An adjacent enemy blocks entry unless avoidance was requested, in which case Execute
        // handles steering around it.
        if (!_chara._isAvoidReq && _chara.GetNearEnemy() != null)
        {
            return false;
        }

        _chara.SetState( eCharaState.Walk );

        return true;
    }

    public override bool Execute()
    {
        if ( _chara.IsAlive() == false)
        {
            return true;
        }

        Vector3 diff = _moveTarget - _chara._moveTarget;
        // Squared length against 0.01 is the same test as a distance of 0.1 without a square root.
        if ( diff.sqrMagnitude > (0.1f * 0.1f) )
        {
            _moveTarget = _chara._moveTarget;
        }

        // 隣接に敵が存在する場合
        if (_chara.GetNearEnemy() != null)
        {
            // 行動ブロックの重複を防ぐため回避フラグがたってない場合は処理しない
            if (!_chara._isAvoidReq)
            {
                return true;
            }

            // Forward is the direction from the current position to the live target; nearby
            // enemies within 45 degrees of it count as blocking.
            Vector3 forwardVector = _chara._moveTarget - _chara._transform.position;

            foreach( Pair<CharaBehavior, float> nearEnemy in _chara._nearEnemyList)
            {
                if ( nearEnemy.Chara == null )
                {
                    continue;
                }
                Vector3 diffVector = nearEnemy.Chara._transform.position - _chara._transform.position;
                float angle = Vector3.Angle( forwardVector, diffVector );
                // With the target straight ahead on +x, an enemy at offset (1,0,1) is exactly 45
                // degrees and does not block; any narrower angle stops the move.
                if (angle < 45 )
                {
                    // With the flag cleared, a later call that still finds an adjacent enemy
                    // returns at the avoid check without moving.
                    _chara._isAvoidReq = false;
                    // 敵が正面にいる場合
                    if (_chara._type == eCharaType.FRIEND)
                    {
                        _chara.reqState(eCharaState.ColliHit);
                    }

                    // SetDirection gets FRIEND when the target lies toward negative x and ENEMY
                    // otherwise, so the character faces along its path.
                    _chara._charaMat.SetDirection( forwardVector.x < 0 ? eCharaType.FRIEND : eCharaType.ENEMY );
                    return true;
                }
            }
        }

        if (!_chara._isMoveReq)
        {
            // Pending jump requests are dropped so they cannot fire on a later, unrelated move.
            _chara._moveTargetJumpReq = false;
            _chara._enemyTargetJumpReq = false;
            return true;
        }

        if (_chara._nearEnemyList.Count == 0)
        {
            // No nearby enemies remain, so there is nothing left to avoid.
            _chara._isAvoidReq = false;
        }

        Vector3 target = _chara._moveTarget;

        // The returned value, kept as distance, drives the jump, crowding and arrival checks
        // below.
        float distance = _chara.MoveTo( target );

        // ジャンプ要求
        if (_chara._moveTargetJumpReq && !_chara.isJump() && distance < 1.2f)
        {
            // The target is passed by ref, so setJump can write to this local copy only; the
            // character's stored target is untouched.
            _chara.setJump( 0.55f, 1.5f, ref target );
            _chara._moveTargetJumpReq = false;
            _chara._enemyTargetJumpReq = false;
            return true;
        }
        
        // 固まり解消
        if (!_chara._param.isBigBossType())
        {
            // Two crowd strategies: relocating to a free grid cell when _isMoveManaBreak is false,
            // or shifting the target back along x when it is true.
            if (!_chara._isMoveManaBreak)
            {
                // Crowding is only handled in the last 0.6 units before the target.
                if ( distance < 0.6f )
                {
                    List<CharaBehavior> charaList = _battleManager.GetMemberList( _chara._type, true, false, true, false );
                    foreach( CharaBehavior targetChara in charaList )
                    {
                        // 自分の位置にいるか確認
                        if (targetChara == null)
                        {
                            continue;
                        }

                        if (targetChara == _chara)
                        {
                            continue;
                        }

                        if (targetChara.GetState() == eCharaState.Dead) 
                        {
                            continue;
                        }

                        float checkDistance = (target - targetChara._transform.position).sqrMagnitude;
                        // An ally occupies the destination when it is closer to the target than
                        // this character, compared as squares, or within POSITION_DIFF_THRES of
                        // it; at distance 0.5 any ally within 0.5 of the target counts.
                        if ( checkDistance < distance * distance ||
                             checkDistance < Constants.POSITION_DIFF_THRES)
                        {
                            int x = GroundManager.GetGroundX( target.x );
                            int z = GroundManager.GetGroundZ( target.z );

                            // Sentinel; a cell replaces the current choice only when its squared
                            // distance is lower than the best so far.
                            float closestDistance = 999.0f;

                            // If no free cell is found, the target becomes the centre of its own
                            // cell.
                            int moveX = x;
                            int moveZ = z;
                            // Enemies search the 3x3 block around the target cell; cell (5,1)
                            // scans columns 4 to 6 and lanes 0 to 2.
                            int minX = x - 1;
                            int maxX = x + 1;
                            int minZ = z - 1;
                            int maxZ = z + 1;

                            if ( _chara._type == eCharaType.FRIEND )
                            {
                                // Friends search every lane of every column from 3 up to the last
                                // column.
                                minX = 3;
                                maxX = GroundManager.groundWidth - 1;
                                minZ = 0;
                                maxZ = GroundManager.groundDepth - 1;
                            }

                            for( int maskX = minX; maskX <= maxX; ++maskX )
                            {
                                for( int maskZ = minZ; maskZ <= maxZ; ++maskZ )
                                {
                                    if (maskX == x && maskZ == z)
                                    {
                                        continue;
                                    }

                                    // Needed because the 3x3 block can reach past the grid edges.
                                    if ( maskX < 0 || GroundManager.groundWidth <= maskX)
                                    {
                                        continue;
                                    }

                                    if ( maskZ < 0 || GroundManager.groundDepth <= maskZ)
                                    {
                                        continue;
                                    }

                                    Vector3 groundPos = GroundManager.GetPos( maskX, maskZ );
                                    float currentDistance = ( groundPos - _chara._transform.position ).sqrMagnitude;
                                    // Cells are ranked by closeness to the character's current
                                    // position, not to the old target.
                                    if (currentDistance < closestDistance)
                                    {
                                        bool collider = true;

                                        foreach( CharaBehavior otherChara in charaList )
                                        {
                                            // 自分の位置にいるか確認
                                            if (otherChara == null)
                                            {
                                                continue;
                                            }

                                            if (otherChara == _chara)
                                            {
                                                continue;
                                            }

                                            if (otherChara.GetState() == eCharaState.Dead) 
                                            {
                                                continue;
                                            }

                                            // Only allies standing in this cell matter; the cell
                                            // is taken if any lies within a squared distance of
                                            // 0.3 of its centre.
                                            if (otherChara.GroundX() != maskX ||
                                                otherChara.GroundZ() != maskZ)
                                            {
                                                continue;
                                            }

                                            float dist = ( groundPos - otherChara._transform.position ).sqrMagnitude;
                                            if (dist < 0.3f)
                                            {
                                                collider = false;
                                            }
                                        }

                                        if (collider)
                                        {
                                            moveX = maskX;
                                            moveZ = maskZ;
                                            closestDistance = currentDistance;
                                        }
                                    }
                                }
                            }
                            // Returning false keeps the behavior walking toward the new cell and
                            // skips this call's arrival check.
                            _chara._moveTarget = GroundManager.GetPos( moveX, moveZ );
                            return false;
                        }
                    }
                }
            }
            else
            {
                // Effective collision radius is the base body radius scaled by the status factor.
                float myCollisionR = _chara._param.bodyRadius * _chara._param.statusBodyRadius;
                List<CharaBehavior> charaList = _battleManager.GetMemberList( _chara._type, true, false, true, false );
                foreach( CharaBehavior targetChara in charaList )
                {
                    if ( targetChara == null )
                    {
                        continue;
                    }

                    if ( targetChara == _chara )
                    {
                        continue;
                    }

                    if ( targetChara.GetState() == eCharaState.Dead) 
                    {
                        continue;
                    }

                    float dist = ( target - targetChara._transform.position ).sqrMagnitude;
                    if ( dist < Constants.POSITION_DIFF_THRES )
                    {
                        Vector3 v = target;
                        float otherCollisionR = targetChara._param.bodyRadius * targetChara._param.statusBodyRadius;
                        // Pulls the target back along x by half the sum of both radii; radii 0.4
                        // and 0.6 move it back by 0.5.
                        v.x -= (otherCollisionR + myCollisionR) * 0.5f;

                        // 移動先で現在のラインより下がる場合は下がり処理を打ち消す
                        int currentLine = GroundManager.GetGroundX( target.x );
                        int moveLine = GroundManager.GetGroundX( v.x );
                        // The shift is only accepted while it stays in the same ground column;
                        // otherwise the whole move is abandoned and every request flag is cleared.
                        if (currentLine == moveLine)
                        {
                            _chara._moveTarget = v;
                        }
                        else
                        {
                            // 下がらない前提のためキャンセル
                            _chara._isMoveReq = false;
                            _chara._isAvoidReq = false;
                            _chara._moveTargetJumpReq = false;
                            _chara._enemyTargetJumpReq = false;
                            _chara._isMoveManaBreak = false;
                            return true;
                        }

                        return false;
                    }
                }
            }
        }

        // 目的地に着いたらＯＫ
        if ( distance < Constants.POSITION_DIFF_THRES )
        {
            _chara._isMoveReq = false;
            _chara._isAvoidReq = false;

            // The same return-point rule as in CheckEntry, applied again because the target may
            // have changed during the walk.
            if (_chara._type == eCharaType.ENEMY ||
                GroundManager.GetGroundX( _chara._moveTarget.x ) >= GroundManager.frontLine )
            {
                _chara._returnTarget = _chara._moveTarget;
            }

            _chara._moveTargetJumpReq = false;
            _chara._enemyTargetJumpReq = false;
            return true;
        }

        // Not arrived yet, so the behavior stays active for the next call.
        return false;
    }
}
