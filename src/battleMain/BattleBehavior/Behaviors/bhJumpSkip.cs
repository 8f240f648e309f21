/*
 * Makes a character hop away from an incoming projectile. If no walk timer, counter, parachute,
 * ongoing jump, blocking state or skill prevents it, and a bullet is reported closer than 3.0, it
 * starts a 0.55 s jump of height 1.5.
 */
using UnityEngine;


public class bhJumpSkip : baseBehavior {

    public  bhJumpSkip( CharaBehavior chr ) : base( chr ) {
        mode = eBehaviorMode.JumpSkip;
    }

    public override bool CheckEntry() {
        
        if ( _battleManager.GetBattleTime() < _chara._walkTime ) { return false; }

        // 反撃モーション起動中
        if ( _chara._isCounterReq ) {
            return false;
        }

        // パラシュート落下中
        if ( _chara.isParachuting() ) {
            return false;
        }
        
        if ( _chara.isJump() ) { return false; }

        // Any attacking, hit, guarding, stunned, dead, winning, skill or extra state blocks the
        // dodge. Other states fall through.
        switch ( _chara.GetState() ) {
            case eCharaState.Attack:    return false;
            case eCharaState.SpAttack:  return false;
            case eCharaState.Shot:      return false;
            case eCharaState.SpShot:    return false;
            case eCharaState.Guard:     return false;
            case eCharaState.Stun:      return false;
            case eCharaState.ColliHit:  return false;
            case eCharaState.DamageS:   return false;
            case eCharaState.DamageL:   return false;
            case eCharaState.Dead:      return false;
            case eCharaState.Win:       return false;
            case eCharaState.Skill:     return false;
            case eCharaState.SkillAccumulate: return false;
            case eCharaState.Extra:     return false;
        }

        if ( _chara.isSkillAction ) {
            return false;
        }


        if ( _chara._bNearBullet && _chara._fNearBulletLen < 3.0f ) {
            _chara.setJump( 0.55f, 1.5f );
            return true;
        }

        return false;
    }

    /// <summary>
    /// The jump was already started in CheckEntry, so the behaviour finishes at once and the jump
    /// plays out on its own.
    /// </summary>
    public override bool Execute() {
        return true;
    }
}
