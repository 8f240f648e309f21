/*
 * Makes a healer heal every wounded ally within its heal radius once its action cooldown allows
 * it. CheckEntry only confirms that at least one such ally exists, then starts the shot animation
 * and sets the next action time. Execute waits out the animation, then rescans and heals. Allies
 * that moved away or were healed in the meantime are therefore skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class bhHeal : baseBehavior {
    private BattleParam.sHealerParam _healerParam;

    public bhHeal( CharaBehavior chr ) : base( chr ) {
        mode = eBehaviorMode.Heal;
        _healerParam = _chara._param.getHealerParam();
    }

    public override bool CheckEntry() {
        if ( _battleManager.GetBattleTime() < _chara._actionTime ) { return false; }

        // 反撃モーション起動中
        if ( _chara._isCounterReq ) {
            return false;
        }

        // パラシュート落下中
        if ( _chara.isParachuting() ) {
            return false;
        }

        bool bFlag = false;
        // Both branches pick the healer's own side, so the party list holds its allies.
        eCharaType opp_type = _chara._type == eCharaType.PLAYER ? eCharaType.PLAYER : eCharaType.ENEMY;
        List<CharaBehavior> party = _battleManager.GetMemberList( opp_type, true, false, true, false );
        float heal_radius = _healerParam._healRadius;

        // At minimum or maximum status size the radius is scaled by the body-radius factor.
        // Squared distances are compared so no square root is needed.
        if ( _chara._charaStatus.isMinimum() || _chara._charaStatus.isMaximum() ) {
            heal_radius *= _chara._param.statusBodyRadius;
        }

        float heal_radius2 = heal_radius * heal_radius;
        Vector3 chara_pos = _chara._transform.position;
        foreach( CharaBehavior member in party ) {
            if ( member == null ) { continue; }
            BattleParam member_param = member._param;
            if ( member_param.hp >= member_param.hpMax ) { continue; }
            if ( ( member._transform.position - chara_pos ).sqrMagnitude > heal_radius2 ) { continue; }
            bFlag = true;
            break;
        }

        if ( bFlag ) {
            _chara.SetState( eCharaState.Shot );
            float support_speed = _chara._charaStatus.GetSupportAtkSpeed();
            // The cooldown is 4 times the heal speed times the support speed factor; for example,
            // 1.0 and 0.8 give 3.2 seconds.
            _chara.SetActionTime( 4.0f * _healerParam._healSpeed * support_speed );
            _animetionTime = _chara._animState.length;
            return true;
        }

        return false;
    }

    public override bool Execute() {
        if ( !_chara.IsAlive() ) {
            return true;
        }

        _animetionTime -= BattleManager.GetDeltaTime();
        if ( _animetionTime <= 0.0f ) {
            // For example, normalAtk 100, heal rate 1.0 and weaponAtk 50 give 40 + 15 = 55. The
            // cast to int truncates any fraction.
            int healVal = (int)( _chara._param.normalAtk * 0.4f * _healerParam._healRate + _chara._param.weaponAtk * 0.3f );

            eCharaType opp_type = _chara._type == eCharaType.PLAYER ? eCharaType.PLAYER : eCharaType.ENEMY;
            List<CharaBehavior> party = _battleManager.GetMemberList( opp_type, true, false, true, false );
            float heal_radius = _healerParam._healRadius;
            if ( _chara._charaStatus.isMinimum() || _chara._charaStatus.isMaximum() ) {
                heal_radius *= _chara._param.statusBodyRadius;
            }
            float heal_radius2 = heal_radius * heal_radius;
            Vector3 chara_pos = _chara._transform.position;
            party.ForEach( delegate( CharaBehavior target ) {
                if ( target == null ) { return; }
                BattleParam target_param = target._param;
                if ( target_param.hp >= target_param.hpMax ) { return; }
                if ( ( target._transform.position - chara_pos ).sqrMagnitude > heal_radius2 ) { return; }
                target.Heal( healVal, _healerParam._healFlag, false, _chara );
            } );
            
            // The sound plays even if no ally qualifies any more at this point.
            _sePlayer.PlaySE( "SE_MAGIC_CURE_02", _chara._transform.position );
            return true;
        }
        return false;
    }
}
