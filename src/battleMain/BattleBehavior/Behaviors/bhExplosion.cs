/*
 * Drives a self-destruct action: once an enemy is in reach, the character stops, then shakes and
 * reddens for a wind-up period. After that it damages every nearby enemy, spawns fire effects,
 * shakes the camera and kills itself. CheckEntry arms the timer and Execute advances it each frame
 * until the blast. Interrupted and Terminate remove the shake and tint if the wind-up is cut
 * short. ExecBomb runs as a coroutine on the character to stagger the final fire bursts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class bhExplosion : baseBehavior {
    /// <summary>
    /// Seconds of wind-up elapsed, reset to zero on each entry and advanced by battle delta time in
    /// Execute.
    /// </summary>
    private float _shakeTime;
    private float _shakeTimeMax;

    public  bhExplosion( CharaBehavior chr ) : base( chr ) {
        mode = eBehaviorMode.Explosion;
    }

    public override bool CheckEntry() {

        // パラシュート落下中は自爆できない
        if ( _chara.isParachuting() ) {
            return false;
        }

        if ( _chara.GetNearEnemy() != null ) {
            
            _chara.SetState( eCharaState.Wait );
            _shakeTime = 0.0f;

            // Attackと同じ速度で計算
            _shakeTimeMax = _chara._param.attackSpeed;
            // A negative attack speed falls back to a 2-second wind-up. Zero is kept as is, so the
            // first Execute call already reaches the blast.
            if ( _shakeTimeMax < 0.0f ) {
                _shakeTimeMax = 2.0f;
            }

            return true;
        }

        return false;
    }

    public override bool Execute() {

        if ( !_chara.IsAlive() ) {
            return true;
        }

        _shakeTime += BattleManager.GetDeltaTime();
        if ( _shakeTime < _shakeTimeMax ) {
            CharaMaterial mat = _chara._charaMat;
            // Shake strength and red tint rise linearly from 0 to 0.5. For example, with a 1.0 s
            // wind-up, at 0.5 s the shake is 0.25 and the added colour is red times 0.25.
            float shake = 0.5f * _shakeTime / _shakeTimeMax;
            mat.SetShake( CharaMaterial.eShakeMode.AllTime, 0.0f, shake );
            mat.SetAddColor( Color.red * shake );
        } else {
            // 完全休止状態
            CharaMaterial mat = _chara._charaMat;
            mat.SetShake( CharaMaterial.eShakeMode.None, 0.0f, 0.0f );
            mat.SetAddColor( Color.black );
            mat.SetBaseColor( Color.white * 0.3f );

            // 爆発カメラ震度
            CameraManager.Get().SetShake( 1.0f, 1.0f );

            float push_power = _chara._charaStatus.GetSupportAtkPushPower();
            // Hits each entry of the near-enemy list, not only the enemy found in CheckEntry, with
            // skill-type damage using normal attack power. Null entries are skipped.
            _chara._nearEnemyList.ForEach( delegate( chUtils.Pair<CharaBehavior,float> enemy ) {
                if ( enemy.Chara == null ) { return; }
                _battleEffectManager.SetParticleSystem(
                    false,
                    "Prefab/BtEffect_HT_Normal_Fire",
                    enemy.Chara._transform.position + GroundManager.GetOffsetEffect(), Vector3.one );
                _chara.Attack( eDamageType.Skill, enemy.Chara, _chara._param.normalAtk, push_power, _chara._param.attackFlag );
            } );

            // StartCoroutine runs ExecBomb up to its first yield at once, so the first burst and
            // its captured position come from before forceDead.
            _chara.StartCoroutine( ExecBomb() );
            _sePlayer.PlaySE( "SE_EXPLOSION", _chara._transform.position );
            _chara.forceDead();
            return true;
        }
        return false;
    }

    public override bool Interrupted(){
        CharaMaterial mat = _chara._charaMat;
        // The effect is cleared only while the wind-up shake mode is active, so any other shake
        // mode is left untouched.
        if ( mat.GetShakeMode() == CharaMaterial.eShakeMode.AllTime ) {
            mat.SetShake( CharaMaterial.eShakeMode.None, 0.0f, 0.0f );
            mat.SetAddColor( Color.black );
        }
        return true;
    }

    public override int Terminate() {
        CharaMaterial mat = _chara._charaMat;
        if ( mat.GetShakeMode() == CharaMaterial.eShakeMode.AllTime ) {
            mat.SetShake( CharaMaterial.eShakeMode.None, 0.0f, 0.0f );
            mat.SetAddColor( Color.black );
        }
        return 0;
    }

    private IEnumerator ExecBomb() {
        Vector3 effpos = _chara._transform.position + GroundManager.GetOffsetEffect();

        // The first burst appears at the character. Two more follow 0.1 s apart, each 0.7 higher
        // than the last and shifted by up to 0.3 sideways, and the offsets accumulate.
        _battleEffectManager.SetParticleSystem( true, "Prefab/BtEffect_HT_Normal_Fire", effpos, Vector3.one );

        WaitForSeconds wait_01 = new WaitForSeconds(0.1f);

        // 次
        yield return wait_01;
        effpos.x += Random.Range( -0.3f, 0.3f );
        effpos.y += 0.7f;
        _battleEffectManager.SetParticleSystem( false, "Prefab/BtEffect_HT_Normal_Fire", effpos, Vector3.one );

        // 次
        yield return wait_01;
        effpos.x += Random.Range( -0.3f, 0.3f );
        effpos.y += 0.7f;
        _battleEffectManager.SetParticleSystem( false, "Prefab/BtEffect_HT_Normal_Fire", effpos, Vector3.one );

        yield break;
    }
}
