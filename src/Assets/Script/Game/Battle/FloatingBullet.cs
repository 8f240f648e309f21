/*
 * Bullet that glides from a start point to an end point over a set time, then hovers until its
 * life time ends or it touches a target. Initialize stores the path, timing and attack data and
 * plays a shot sound. FixedUpdate moves it while in state 0, counts the hover time in state 1, and
 * attacks the first entry of UpdateTargetList while the firing character lives. Update removes it
 * once it leaves the field columns, and each removal path also ends any active magnet helper.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloatingBullet : Bullet {

    //
    // 変数宣言
    //

    //移動用情報
    private Vector3 m_StartPos = Vector3.zero;
    private Vector3 m_EndPos = Vector3.zero;
    
    /// <summary>
    /// Seconds for the glide. Hover time is m_fLifeTime, counted from arrival because m_fPassTime
    /// restarts then.
    /// </summary>
    private float m_fMoveTime = 0;

    private float m_fLifeTime = 0;
    private float m_fPassTime = 0;

    /// <summary>
    /// 弾が爆発する状態
    /// </summary>
    private int m_state = 0;

    /// <summary>
    /// 吸い込み実行判定クラス
    /// </summary>
    private bhSkillUtil.MagnetUtil _magnetClass = null;

    void Awake(){
        
        _myTransform = this.transform;
    }

    //初期化
    /// <summary>
    /// 浮いてる弾を初期化
    /// </summary>
    /// <param name="effectObj">弾の子どもにしたい演出Obj</param>
    /// <param name="parent">発射したCharaBehavior</param>
    /// <param name="mytype">発射した者のタイプ</param>
    /// <param name="vel">弾にかかる速度</param>
    /// <param name="damage">攻撃力</param>
    /// <param name="attackflag">攻撃フラグ</param>
    /// <param name="pushPower">ノックバック力</param>
    /// <param name="dmgtype">攻撃タイプ</param>
    /// <param name="start_pos">始発</param>
    /// <param name="end_pos">終始</param>
    /// <param name="life_time">この時間を過ぎるとあたらなくなる（たいだい終着より長めにする）</param>
    /// <param name="move_time">始発から移動にかかる時間</param>
    public void Initialize(
        GameObject effectObj,
        CharaBehavior parent,
        eCharaType mytype,
        Vector2 vel,
        int damage,
        long attackflag,
        float pushPower,
        eDamageType dmgtype,
        Vector3 start_pos,
        Vector3 end_pos,
        float life_time,
        float move_time
    ){

        //初期化
        this.m_StartPos = start_pos;
        this.m_EndPos = end_pos;

        this.m_fLifeTime = life_time;
        this.m_fMoveTime = move_time;

        this.m_fPassTime = 0;

        this.m_state = 0;

        // Placed at start_pos at once, so the first FixedUpdate interpolates from there.
        _myTransform.position = m_StartPos;

        this._myEffect = effectObj;
        Transform trans = this._myEffect.transform;
        trans.parent = this._myTransform;
        // The effect becomes a child at the shared effect offset, so it travels with the bullet.
        trans.localPosition = GroundManager.GetOffsetEffect();

        this._parentChara = new WeakReferenceGeneric<CharaBehavior>(parent);

        this._myType = mytype;
        this._velocity = vel;
        this._radius = 0.1f;
        this._damage = damage;
        this._decRate = 1;
        this._attackFlag = attackflag;
        this._pushPower = pushPower;
        this._dmgType = dmgtype;

        // The effect is turned 180 degrees about Y when the bullet moves toward positive x;
        // otherwise it keeps its prefab facing.
        if (vel.x > 0)
        {
            trans.Rotate(new Vector3(0, 180, 0));
        }

        string seName;

        //弾フラグ付け加え
        this._attackFlag = Constants.AddAttackFlag(this._attackFlag, ATTACK_FLAG.ISBULLET);

        //陣営が違ったらSEを変える
        if (_myType == eCharaType.ENEMY)
        {
            // ISMAGIC is read after ISBULLET has been added. Enemy shots use the _02 sounds and
            // all others use _01.
            if (Constants.GetAttackFlag(this._attackFlag, ATTACK_FLAG.ISMAGIC)) {
                seName = "SE_MAGIC_SHOT_02";
            }
            else {
                seName = "SE_ARROW_SHOT_02";
            }
        }
        else
        {
            if (Constants.GetAttackFlag(this._attackFlag, ATTACK_FLAG.ISMAGIC)) {
                seName = "SE_MAGIC_SHOT_01";
            } else {
                seName = "SE_ARROW_SHOT_01";
            }
        }

        SoundManager.GetSePlayer().PlaySE(seName, _myTransform.position);
    }

    void FixedUpdate() {

        // Battle delta time is used here instead of Time.deltaTime, so glide and hover follow the
        // battle clock.
        float myDt = BattleManager.GetDeltaTime();

        this.m_fPassTime += myDt;

        // m_state is 0 while gliding and becomes 1 on arrival; nothing sets it back.
        if (this.m_state == 0)
        {
            // Fraction of the glide done. With move_time 0.5 and 0.25 s passed, per is 0.5 and the
            // bullet sits halfway. At or past 1 it is clamped, timing restarts and the state
            // advances.
            float per = this.m_fPassTime / this.m_fMoveTime;

            if (per >= 1.0f)
            {
                per = 1.0f;

                this.m_fPassTime = 0;

                
                if (this._magnetClass != null)
                {
                    this._magnetClass.Start();
                }

                this.m_state++;
            }

            //移動
            Vector3 newPos = this.m_StartPos + (per * (this.m_EndPos - this.m_StartPos));

            this._myTransform.position = newPos;
        }
        else
        {
            // Hover ends once the time since arrival exceeds life_time. Destroy takes effect after
            // the frame, so the checks below still run this step.
            if (this.m_fPassTime > this.m_fLifeTime)
            {
                
                BattleEffectManager.Get().SetParticleSystem(true,"Prefab/BtEffect_HT_Normal_Fire", this._myTransform.position, Vector3.one);
                

                if(this._magnetClass != null)
                {
                    this._magnetClass.End();
                    this._magnetClass = null;
                }
                Destroy(this.gameObject);
            }
        }

        if (this._magnetClass != null)
        {
            this._magnetClass.MagnetUpdate();
        }

        CharaBehavior parent = null;
        // If the firing character is gone or dead, the bullet drops its references and removes
        // itself without attacking.
        if (this._parentChara != null)
        {
            parent = this._parentChara.Target;
			
			if (parent == null || parent.IsAlive() == false) {
                parent = null;
                this._parentChara = null;

                if (this._hitList != null) {
                    this._hitList.Clear();
                    this._hitList = null;
                }

                if (this._magnetClass != null) {
                    this._magnetClass.End();
                    this._magnetClass = null;
                }

                Destroy(this.gameObject);

                return;
            }
        }

        

        //親がいるなら当たり判定実行
        if (parent != null)
        {

            List<chUtils.Pair<CharaBehavior, float>> targetList = UpdateTargetList();
            int count = targetList.Count;

            if (count > 0)
            {
                // Only the first listed target is attacked. The impact effect and the removal
                // happen for any non-empty list, even when that entry is null.
                CharaBehavior target = targetList[0].Chara;

                if (target != null)
                {
                    //攻撃
                    //パワー付け加え
                    float IncreaseVal = parent._charaStatus.GetSupportAtkPushPower_long();
                    parent.Attack(this._dmgType, target, this._damage, (this._pushPower + IncreaseVal), this._attackFlag, this);
                }

                BattleEffectManager.Get().SetParticleSystem(true,"Prefab/BtEffect_HT_Normal_Fire", this._myTransform.position, Vector3.one); 


                if (this._magnetClass != null) {
                    this._magnetClass.End();
                    this._magnetClass = null;
                }

                Destroy(this.gameObject);
            }
        }
    }

    void Update() {

        //戦場の外に出たら消える
        int groundX = GroundManager.GetGroundX(_myTransform.position.x);

        // GetGroundX truncates toward zero, so with width 6 the bullet survives only for x above
        // -1.5 and below 10.5.
        if (groundX <= -1 || groundX >= GroundManager.groundWidth + 1)
        {
            this._parentChara = null;
            if (this._hitList != null)
            {
                this._hitList.Clear();
                this._hitList = null;
            }

            if (this._magnetClass != null)
            {
                this._magnetClass.End();
                this._magnetClass = null;
            }
            Destroy(this.gameObject);
            return;
        }

    }
}
