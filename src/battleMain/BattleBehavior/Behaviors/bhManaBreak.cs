/*
 * Walks the character into a fixed lane and repeats a special attack there that drains the mana
 * gauge shown in the interface. _state steps through 0 (set a move target), 1 (wait to arrive,
 * then start attacking) and 2 (attacking). CheckEntry advances it across successive calls. Execute
 * loops the attack animation and resets the state to 0 when an enemy appears or the character
 * leaves the lane. ExecActionEvent applies one point of mana damage per call.
 */
using UnityEngine;

public class bhManaBreak : baseBehavior {
    private bool _bManaBreak;
    /// <summary>
    /// Step counter for the sequence above. Only the constructor and Execute set it back to 0, and
    /// CheckEntry enters no branch while it is 2.
    /// </summary>
    private int _state;

    public bhManaBreak( CharaBehavior chr ) : base( chr ) {
        mode = eBehaviorMode.ManaBreak;
        _state = 0;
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

        if ( _bManaBreak ) {
            return false;
        }

        PanelManaGage panelMana = InterfaceManager.Get().GetManaGagePanel();
        int mana = panelMana.GetCurrentManaNum();
        // An empty gauge leaves nothing to drain, and a nearby enemy takes precedence over this
        // behaviour.
        if ( mana <= 0 ) {
            return false;
        }

        if ( _chara.GetNearEnemy() != null ) {
            return false;
        }

        if ( _state == 0 ) {
            _chara._isMoveReq = true;
            _chara._isMoveManaBreak = true;

            // Under 5 mana the target is column 1, otherwise column 0; for example, 3 mana gives
            // column 1 and 7 gives column 0. A z of 0.2 sits in the middle of the 0.15 to 0.25
            // band checked later.
            int groundX = mana < 5 ? 1 : 0;
            _chara._moveTarget = GroundManager.GetPos( groundX, 0 );
            _chara._moveTarget.x += 0.75f - Constants.POSITION_DIFF_THRES * 2.0f;   // エリアアタック範囲と誤差を考慮
            _chara._moveTarget.z = 0.2f;

            // State 0 only sets the move request and returns false; the attack is entered on a
            // later check.
            _state++;
        } else if ( _state == 1 ) {
            int groundX = mana < 5 ? 1 : 0;
            Vector3 charaPos = _chara._transform.position;
            // Mana can change while walking, so the column is rechecked and the target is moved if
            // needed.
            if ( GroundManager.GetGroundX( charaPos.x ) != groundX ) {
                _chara._moveTarget = GroundManager.GetPos( groundX, 0 );
                _chara._moveTarget.x += 0.75f - Constants.POSITION_DIFF_THRES * 2.0f;   // エリアアタック範囲と誤差を考慮
                _chara._moveTarget.z = 0.2f;
            }
            
            // If something else replaced the move target with one outside the z band, the walk is
            // abandoned and the state advances without attacking.
            if ( _chara._moveTarget.z <= 0.25f && _chara._moveTarget.z >= 0.15f ) {
                Vector3 dis = _chara._moveTarget - charaPos;
                // The arrival tolerance is a squared distance of 0.000625, which means within
                // 0.025 units.
                if ( dis.sqrMagnitude < 0.25f * 0.25f * 0.01f ) {
                    _chara.SetState( eCharaState.SpAttack );
                    _animetionTime = _chara._animState.length;
                    _chara._isMoveManaBreak = false;
                    _state++;
                    return true;
                }
            } else {
                _chara._isMoveManaBreak = false;
                _state++;
                return false;
            }
        }

        return false;
    }

    public override bool Execute() {
        if ( !_chara.IsAlive() ) {
            return true;
        }

        if ( _chara.GetNearEnemy() != null ) {
            _state = 0;
            return true;
        }

        // 待機中にMP回復等で状態が変化した場合を考慮する
        PanelManaGage panelMana = InterfaceManager.Get().GetManaGagePanel();
        int mana = panelMana.GetCurrentManaNum();
        if ( mana <= 0 ) {
            return true;
        }

        _animetionTime -= BattleManager.GetDeltaTime();
        if ( _animetionTime <= 0.0f ) {
            int groundX = mana < 5 ? 1 : 0;
            Vector3 charaPos = _chara._transform.position;
            // Each time the animation ends, the character must still be in the chosen column and
            // inside the 0.15 to 0.25 z band to attack again. Otherwise the cycle restarts from
            // state 0.
            if ( GroundManager.GetGroundX( charaPos.x ) != groundX
                    || charaPos.z > 0.25f || charaPos.z < 0.15f ) {

                _state = 0;
                return true;
            }

            _chara.SetState( eCharaState.SpAttack );
            _animetionTime = _chara._animState.length;
        }
        return false;
    }

    public override void ExecActionEvent() {
        Vector3 charaPos = _chara._transform.position;
        // Only a character with z at most 0.25 damages the gauge, by one point plus a panel shake
        // per call.
        if ( charaPos.z <= 0.25f ) {
            PanelManaGage panelMana = InterfaceManager.Get().GetManaGagePanel();
            panelMana.shakeManaPanel( 1.0f, 18.0f );
            panelMana.addManaDamage( 1 );
        }
    }
}
