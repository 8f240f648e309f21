/*
 * Moves a character between lanes to get around opponents. It sidesteps a melee opponent ahead in
 * its lane and lines up with the closest non-melee opponent in its column. CheckEntry scans
 * opponents once, picking the nearest one ahead on +x in the same lane and the one with the
 * smallest lane gap in the same column. Execute walks to the chosen point and, on arrival, reruns
 * CheckEntry to chain another step; it finishes when none applies. _retryCount allows at most
 * three sidesteps in a row until a line-up or Interrupted resets it.
 */
using UnityEngine;
using System.Collections.Generic;
using chUtils;

public class bhMoveWrap : baseBehavior
{
    private Vector3 _targetPos;
    /// <summary>
    /// Consecutive sidesteps taken; caps sidestepping at three.
    /// </summary>
    private int _retryCount;

    public bhMoveWrap( CharaBehavior chr ) : base( chr )
    {
        mode = eBehaviorMode.MoveWrap;
        _retryCount = 0;
    }

    public override bool CheckEntry()
    {
        if (_battleManager.GetBattleTime() < _chara._walkTime)
        {
            return false;
        }

        if (_chara.isParachuting())
        {
            return false;
        }

        if (_chara._isMoveReq)
        {
            return false;
        }

        if (_chara.GetState() == eCharaState.Attack)
        {
            return false;
        }

        if (_chara.GetNearEnemy() != null)
        {
            return false;
        }

        eCharaType findCharaType = _chara._type == eCharaType.FRIEND ? eCharaType.ENEMY : eCharaType.FRIEND;
        List<CharaBehavior> charaList = _battleManager.GetMemberList( findCharaType, true, true, true, true );

        CharaBehavior frontChara = null;
        CharaBehavior sideChara = null;
        float lengthX = 0;
        float lengthZ = 0;

        charaList.ForEach(delegate( CharaBehavior target )
        {
            if (_chara.GroundZ() == target.GroundZ())
            {
                // Only opponents at larger x count as in front, measured along x alone.
                float distX = target._transform.position.x - _chara._transform.position.x;
                if (distX > 0)
                {
                    if (frontChara == null || distX < lengthX)
                    {
                        frontChara = target;
                        lengthX = distX;
                    }
                }
            }

            // The side candidate may be ahead or behind and may even share the lane, giving a lane
            // gap of 0.
            if (_chara.GroundX() == target.GroundX())
            {
                float distZ = Mathf.Abs(target._transform.position.z - _chara._transform.position.z);
                if (sideChara == null || distZ < lengthZ)
                {
                    sideChara = target;
                    lengthZ = distZ;
                }
            }
        });

        // 目の前の近接ユニットは回避する
        if (frontChara != null &&
            frontChara._param.battleType == BATTLE_TYPE.SHORT_ATTACK && _retryCount < 3)
        {
            // A new lane is chosen by GetRandomLine from the current lane, keeping the current
            // column.
            int newLine = GroundManager.GetRandomLine( _chara.GroundZ(), 1 );
            _chara._moveTarget = GroundManager.GetPos( _chara.GroundX(), newLine );
            _chara.SetState( eCharaState.Walk );
            // Once this reaches 3 the sidestep branch is skipped and only the line-up branch can
            // apply.
            ++_retryCount;
            return true;
        }

        if (sideChara != null &&
            sideChara._param.battleType != BATTLE_TYPE.SHORT_ATTACK)
        {
            // If the chosen opponent shares the lane, this just targets the centre of the current
            // cell.
            _chara._moveTarget = GroundManager.GetPos( _chara.GroundX(), sideChara.GroundZ() );
            _chara.SetState( eCharaState.Walk );
            _retryCount = 0;
            return true;
        }

        return false;
    }
    public override bool Interrupted()
    {
        // Clears the sidestep count so a later entry may sidestep again.
        _retryCount = 0;
        return true;
    }

    public override bool Execute()
    {
        if ( _chara.IsAlive() == false)
        {
            return true;
        }


        if ( _chara.MoveTo( _chara._moveTarget ) < Constants.POSITION_DIFF_THRES )
        {
            _chara._moveTarget = _chara._transform.position;
            _chara._returnTarget = _chara._transform.position;
            // The request flag must be cleared first, because CheckEntry refuses while it is set.
            _chara._isMoveReq = false;
            // If CheckEntry sets a new target, false keeps this behavior walking to it.
            if (!CheckEntry()) {
                return true;
            }
        }

        return false;
    }
}
