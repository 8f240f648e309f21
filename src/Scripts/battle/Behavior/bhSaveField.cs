/*
 * Walks a character toward the closest opponent inside a square search area, provided it has no
 * adjacent enemy, no pending move and no _enemyTargetSub. CheckEntry stores that opponent in
 * _atkTarget and sets Walk. Execute chases its live position and ends on contact, on arrival or
 * when the target dies.
 */
using UnityEngine;
using System.Collections.Generic;
using chUtils;

public class bhSaveField : baseBehavior
{
    /// <summary>
    /// Opponent chosen by CheckEntry and chased by Execute.
    /// </summary>
    private CharaBehavior _atkTarget;

    public bhSaveField( CharaBehavior chr ) : base( chr )
    {
        mode = eBehaviorMode.SaveField;
    }

    public void ClearBaseBehavior()
    {
        _atkTarget = null;
        base.ClearBaseBehavior();
    }

    public override bool CheckEntry()
    {
        if (_chara._isCounterReq)
        {
            return false;
        }

        if (_chara.isParachuting())
        {
            return false;
        }

        eCharaType targetCharType = _chara._type == eCharaType.FRIEND ? eCharaType.ENEMY : eCharaType.FRIEND;

        if (_chara.GetNearEnemy() != null)
        {
            return false;
        }

        if (_chara._isMoveReq)
        {
            return false;
        }

        if (_chara._enemyTargetSub != null)
        {
            return false;
        }

        List<CharaBehavior> targetList = _battleManager.GetMemberList( targetCharType, true, true, true, true );
        if (targetList.Count == 0)
        {
            return false;
        }

        _atkTarget = null;
        float radius = 1.8f;
        if (_chara._type == eCharaType.ENEMY || _battleManager.IsAutoPlay())
        {
            // Enemies and auto play search much wider: 1.8 times 15 gives 27.
            radius = 1.8f * 15;
        }

        // Starting at the radius means a target must also lie within that straight-line distance;
        // an offset of 1.5 by 1.5 passes the 1.8 box but is 2.12 away and is rejected.
        float minLen = radius;
        Transform tra = _chara._transform;
        Vector3 chara_position = tra.position;
        float my_height = _chara.JumpHeight;

        targetList.ForEach(delegate( CharaBehavior chr )
        {
            // 空中にいるターゲットは処理しない
            if (chr.isParachuting())
            {
                return;
            }

            float diff_height = chr.JumpHeight - my_height;

            // たまにジャンプしている
            if ( diff_height > 1.4f || diff_height < -1.4f )
            {
                return;
            }

            Transform target_tra = chr._transform;
            Vector3 target_pos = target_tra.position;

            if (Mathf.Abs( chara_position.x - target_pos.x ) <= radius && Mathf.Abs( chara_position.z - target_pos.z ) <= radius)
            {
                float size = ( chara_position - target_pos ).magnitude;
                // Using less-or-equal lets a later target at the same distance replace an earlier
                // one.
                if (size <= minLen)
                {
                    minLen = size;
                    _atkTarget = chr;
                }
            }
        } );

        if (_atkTarget != null)
        {
            _chara.SetState( eCharaState.Walk );
            return true;
        }

        return false;
    }

    public override bool Execute()
    {
        // 接近ユニットとぶつかったら
        if (_chara.GetNearEnemy() != null)
        {
            // Contact with an adjacent enemy ends the approach.
            return true;
        }

        if ( _atkTarget.IsAlive() == false)
        {
            // ターゲットが死亡で復帰時間が無い
            _chara.ResetReturnTime();
            return true;
        }
        
        // Arrival at the target's current position also ends the behavior.
        if (_chara.MoveTo( _atkTarget._transform.position ) < Constants.POSITION_DIFF_THRES)
        {
            return true;
        }

        return false;
    }
}
