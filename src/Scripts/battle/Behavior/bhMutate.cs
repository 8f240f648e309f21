/*
 * Starts a mutation on the character toward a randomly chosen opponent whenever it is free to act.
 * CheckEntry does this as a side effect and returns false in every case, so the entry check never
 * selects this behavior. Execute would finish at once.
 */
using UnityEngine;
using System.Collections.Generic;
using chUtils;

public class bhMutate : baseBehavior
{
    public bhMutate( CharaBehavior chr ) : base( chr )
    {
        mode = eBehaviorMode.Mutate;
    }

    public override bool CheckEntry()
    {
        if (_battleManager.GetBattleTime() < _chara._walkTime)
        {
            return false;
        }

        if (_chara._isCounterReq)
        {
            return false;
        }

        if (_chara.isParachuting())
        {
            return false;
        }

        // Returns early while isMutating reports true, so setMutate is not called again in that
        // time.
        if (_chara.isMutating())
        {
            return false;
        }

        eCharaState state = _chara.GetState();
        // Any action, hit, death, win or skill state blocks the mutation.
        switch ( state )
        {
            case eCharaState.Attack:
            case eCharaState.SpAttack:
            case eCharaState.Shot:
            case eCharaState.SpShot:
            case eCharaState.Guard:
            case eCharaState.Stun:
            case eCharaState.ColliHit:
            case eCharaState.DamageS:
            case eCharaState.DamageL:
            case eCharaState.Dead:
            case eCharaState.Win:
            case eCharaState.Skill:
            case eCharaState.SkillAccumulate:
            case eCharaState.Extra:
                {
                    return false;
                }
        }

        if (_chara.isSkillAction)
        {
            return false;
        }

        eCharaType findCharaType = _chara._type == eCharaType.FRIEND ? eCharaType.ENEMY : eCharaType.FRIEND;
        List<CharaBehavior> charaList = _battleManager.GetMemberList( findCharaType, true, false, true, false );

        if (charaList.Count > 0)
        {
            // Random.Range with integers excludes the upper bound, so the index runs from 0 to
            // Count-1.
            int count = UnityEngine.Random.Range( 0, charaList.Count );
            CharaBehavior mutateChar = charaList[count % charaList.Count];

            _chara.setMutate( mutateChar );
        }

        // False even after setMutate, so this behavior never becomes the running one.
        return false;
    }

    public override bool Execute()
    {
        return true;
    }
}
