/*
 * Runs each character skill during battle. A static check decides whether a skill type gets a
 * helper instance. One of two initializers then copies the attacker's own or a boss skill's
 * parameters, registers the helper on the attacker and clears per-use state. The caller invokes
 * the matching Exec_ method every frame, passing motion-end and request flags by reference; each
 * method raises the flags to mark its hit as done or to ask for the skill to end. Nearly all
 * damage and healing starts from getBasicSkillAttack, and delayed hits run as coroutines on the
 * attacker. Counters, timers and step numbers persist between calls of one use until the next
 * initializer call.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine;

using SkillFlag;

using chUtils;


/// <summary>
/// One instance serves one attacker at a time. Create it through initializeSkillUtil, then call
/// initialize_param or initialize_ExAttack before any Exec_ method, because those calls set
/// _attacker and the parameters that every Exec_ method reads. finish_task detaches the instance
/// and tears down magnet effects.
/// </summary>
public class bhSkillUtil {

    /// <summary>
    /// Hit count passed to Attack and to bullets as target_num. Most Exec_ methods replace a value
    /// of zero or below with 1. ATTACK_REPEAT and KNUCKLE_RUSH instead multiply the raw value by
    /// the hit maximum when MULTIHIT is set.
    /// </summary>
    private int _nSkillTargetNum;
    internal int SkillTargetNum {
        get {
            return _nSkillTargetNum;
        }
        set {
            _nSkillTargetNum = value;
        }
    }

    /// <summary>
    /// Pulls or pushes the nearest opposing characters toward or away from a parent transform each
    /// frame, and draws a jittered line effect from the parent to each one it affects. Call Start
    /// once, MagnetUpdate every frame, and End to destroy the line objects. Calls made before Start
    /// or after End do nothing.
    /// </summary>
    public class MagnetUtil {
        /// <summary>
        /// Pairs one affected character with the LineRenderer drawn to it, so the line is reused
        /// from frame to frame instead of being rebuilt.
        /// </summary>
        private class cLineEffectData {
            /// <summary>
            /// Set when this frame's update reached the character. Entries still false at the end
            /// of MagnetUpdate have their line destroyed and are dropped.
            /// </summary>
            public bool _bUse;
            public LineRenderer _line;
            public CharaBehavior _charaBehavior;
        };

        /// <summary>
        /// Guards Start, End and MagnetUpdate, so repeated Start or End calls have no further
        /// effect.
        /// </summary>
        private bool _bStart;
        private Transform _parent;
        /// <summary>
        /// Keep-out distance around the parent, squared once per update. A move that would land a
        /// target inside it is skipped.
        /// </summary>
        private float _radius;
        private eCharaType _type;
        /// <summary>
        /// Strength per second for the current frame. A value of zero or more pulls toward the
        /// parent and a negative value pushes away. _pow1 replaces it for a target that is walking
        /// against that direction.
        /// </summary>
        private float _pow0;
        private float _pow1;
        /// <summary>
        /// Cap on the characters affected per update. Only processed targets count toward it, not
        /// skipped ones.
        /// </summary>
        private int _num;
        /// <summary>
        /// Job bitmask handed to checkJobFlag. Zero leaves the target list unfiltered.
        /// </summary>
        private int _iparam0;

        /// <summary>
        /// One entry per character that currently has a line. End destroys the lines but leaves the
        /// entries, and Start empties the list on the next use.
        /// </summary>
        private List<cLineEffectData> _targetLineEffectList = new List<cLineEffectData>();

        /// <summary>
        /// Stores the settings only. No effect exists until Start is called and MagnetUpdate runs.
        /// </summary>
        public MagnetUtil(Transform parent, float radius, eCharaType target_type, float pow0, float pow1, int num, int iparam0) {
            _bStart = false;
            _parent = parent;
            _radius = radius;
            _type = target_type;
            _pow0 = pow0;
            _pow1 = pow1;
            _num = num;
            _iparam0 = iparam0;
        }

        /// <summary>
        /// Only the first call after construction or after End clears the line list, which discards
        /// entries left over from an earlier End.
        /// </summary>
        public void Start() {
            if (_bStart) { return; }

            _bStart = true;
            _targetLineEffectList.Clear();
        }
        /// <summary>
        /// Destroys every line GameObject this helper created, then disarms it so that later
        /// MagnetUpdate calls do nothing.
        /// </summary>
        public void End() {
            if (!_bStart) { return; }

            if (_targetLineEffectList != null && _targetLineEffectList.Count > 0) {
                _targetLineEffectList.ForEach((d) => {
                    if (d._line != null && d._line.gameObject != null) {
                        GameObject.Destroy(d._line.gameObject);
                    }
                });
            }

            _bStart = false;
        }
        /// <summary>
        /// Makes one frame of magnet motion. It picks opponents, sorts them nearest first, and
        /// moves at most _num living ones. It keeps a line effect for each moved or stopped-short
        /// target and destroys lines for characters it no longer reaches.
        /// </summary>
        public void MagnetUpdate() {
            if (!_bStart) { return; }

            // The affected side is always the opposite of the side the magnet user is on.
            eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);
            var targetList = BattleManager.Get().GetMemberList(target_type, true, false, true, false);
            // Filters the list in place, so only characters whose job bit is set in _iparam0 can
            // be pulled.
            checkJobFlag(ref targetList, _iparam0);
            Vector3 attaker_pos = _parent.position;
            // Nearest-first order makes the _num cap keep the closest characters. Squared distance
            // gives the same order as distance without a square root.
            targetList.Sort((x, y) => {
                var a = x._transform.position;
                var b = y._transform.position;

                var za = (attaker_pos - a).sqrMagnitude;
                var zb = (attaker_pos - b).sqrMagnitude;

                return za.CompareTo(zb);
            });

            // Squaring the radius lets the later check compare directly against sqrMagnitude. For
            // example, radius 1.5 becomes 2.25.
            float range = _radius;
            range *= range;
            // Scaling by frame time turns the configured strength into a rate per second. Strength
            // 2 at 0.016 s per frame moves a target 0.032 per frame.
            float pow = _pow0 * BattleManager.GetDeltaTime();
            float pow1 = _pow1 * BattleManager.GetDeltaTime();

            int count = 0;
            int max = _num;
            // Clears every use mark first. Lines that are not marked again during this frame are
            // removed after the loop.
            _targetLineEffectList.ForEach((d) => {
                d._bUse = false;
            });
            // Null and dead entries are skipped and do not count toward _num.
            foreach (var target in targetList) {
                if (target == null) { continue; }
                if (!target.IsAlive()) { continue; }

                Transform targetTransform = target._transform;
                Vector3 target_pos = targetTransform.position;
                Vector3 target_dir = attaker_pos - target_pos;
                float powLocal = pow;

                // For a character that is walking, compare its heading with the pull or push
                // direction. Above 135 degrees it is walking against the effect, so the alternate
                // strength _pow1 applies. For example, walking straight away from a pulling magnet
                // gives 180 degrees.
                if (target.GetState() == eCharaState.Move && target._isMoveReq) {
                    Vector3 pivot_valocity_dir = (powLocal >= 0.0f) ? target_dir : -target_dir;
                    Vector3 target_valocity_dir = target._moveTarget - target_pos;
                    if (Vector3.Angle(target_valocity_dir, pivot_valocity_dir) > 135.0f) {
                        powLocal = pow1;
                    }
                }

                // A non-negative strength keeps the direction toward the attacker. A negative one
                // reverses it into a push, and only the size of the strength is used after this.
                bool bMinus = (powLocal >= 0.0f);
                target_dir = (bMinus) ? (target_dir) : (-target_dir);
                powLocal = Mathf.Abs(powLocal);

                // If any character near the target lies within 45 degrees of the direction it
                // would be moved, the target is blocked. Its walk request is cancelled and it
                // turns to face along that direction. It then gets no move and no line this frame
                // and does not count toward _num.
                if (target._nearEnemyList.Count > 0) {
                    bool check = false;
                    foreach (var elm in target._nearEnemyList) {
                        var near_target = elm.Chara;
                        Vector3 near_target_pos = near_target._transform.position;
                        Vector3 near_target_dir = near_target_pos - target_pos;
                        float angle = Vector3.Angle(near_target_dir, target_dir);
                        if (angle < 45.0f) {
                            check = true;
                            target._isMoveReq = false;
                            target._charaMat.SetDirection((target_dir.x < 0.0f) ? (eCharaType.PLAYER) : (eCharaType.ENEMY));
                            break;
                        }
                    }
                    if (check) { continue; }
                }


                // The step has length powLocal along the normalised direction, so the frame rate
                // scaling above sets the speed.
                Vector3 new_pos_shift = target_dir.normalized * powLocal;
                Vector3 new_pos = target_pos + new_pos_shift;

                // The move only happens while the target would stay outside the keep-out radius.
                // With radius 1.5, a target at distance 1.6 pulled by 0.2 would land at 1.4, and
                // 1.96 is not greater than 2.25, so it holds still at the edge.
                if ((new_pos - attaker_pos).sqrMagnitude > range) {
                    target.MoveTo(new_pos, true);
                }

                //	エネミーに吸着エフェクト
                cLineEffectData ldata = null;
                // Linear search for this character's existing line. There is at most one per
                // character because new entries are added only when this search fails.
                foreach (cLineEffectData ldata_loop in _targetLineEffectList) {
                    if (ldata_loop._charaBehavior == target) {
                        ldata = ldata_loop;
                        break;
                    }
                }
                if (ldata == null) {
                    //	新規作成
                    ldata = new cLineEffectData();
                    // The prefab is loaded from Resources each time a new character is reached.
                    // Its LineRenderer is given 10 vertices to match the loop below.
                    GameObject LineObj = GameObject.Instantiate(Resources.Load("Effect/Prefab/BtEffect_MagnetLine")) as GameObject;
                    ldata._line = LineObj.GetComponent<LineRenderer>();
                    ldata._line.SetVertexCount(10);
                    ldata._charaBehavior = target;
                    _targetLineEffectList.Add(ldata);
                }
                ldata._bUse = true;

                LineRenderer line = ldata._line;
                // The 10 vertices sit at fractions t = 0.0 to 0.9 from the attacker toward the
                // target, so the last vertex stops one tenth short of the target. A fresh random
                // x/z jitter each frame makes the line flicker.
                for (int j = 0; j < 10; j++) {
                    var target_pos_local = target._transform.position;
                    var t = j * 0.1f;
                    var offset = target_pos_local - attaker_pos;
                    var base_pos = attaker_pos + offset * t;
                    Vector3 local;
                    // When pulling, the jitter is scaled by sin(180t), which is 0 at the attacker
                    // and 1 at the midpoint (t = 0.5). The line wobbles most in the middle.
                    if (bMinus) {
                        local = new Vector3(UnityEngine.Random.Range(0.01f, 0.3f), 0, UnityEngine.Random.Range(0.01f, 0.3f));
                        local *= Mathf.Sin(Mathf.Deg2Rad * (180.0f * t));
                    } else {
                        // When pushing, a larger jitter is scaled by 1 + sin(180t - 90), which is
                        // 0 at the attacker, 1 at t = 0.5 and about 1.95 at t = 0.9. The line
                        // frays toward the target.
                        local = new Vector3(UnityEngine.Random.Range(0.2f, 0.4f), 0, UnityEngine.Random.Range(0.2f, 0.4f));
                        local *= 1.0f + Mathf.Sin(Mathf.Deg2Rad * (-90.0f + (180.0f * t)));
                    }
                    // The ground effect offset lifts the line to the height used by other battle
                    // effects.
                    line.SetPosition(j, base_pos + (local + GroundManager.GetOffsetEffect()));
                }


                // Counting happens only after a move and a line, so blocked or skipped characters
                // leave room for farther ones.
                count++;
                if (count >= max) { break; }
            }

            // Walking backward lets entries be removed without skipping the next one. This is
            // where lines for characters no longer reached are destroyed.
            for (int j = _targetLineEffectList.Count - 1; j >= 0; j--) {
                var ldata = _targetLineEffectList[j];
                if (ldata._bUse == false) {
                    GameObject.Destroy(ldata._line.gameObject);
                    _targetLineEffectList.Remove(ldata);
                }
            }
        }
    }

    /// <summary>
    /// Lists the skill types that this helper implements. Every type named in the switch returns
    /// true and any other value returns false.
    /// </summary>
    internal static bool isSupportSkilUitl(SKILL_TYPE type) {
        bool ret = false;
        switch (type) {
        case SKILL_TYPE.ATTACK_NORMAL:      // A[000]	攻撃1(1人)
        case SKILL_TYPE.ATTACK_REPEAT:      // A[001]	攻撃(一人)	連撃
        case SKILL_TYPE.ATTACK_DASH:        // A[002]	攻撃(一人)	突撃
        case SKILL_TYPE.ATTACK_AREA:        // A[003]	攻撃(近接2)	ライン攻撃
        case SKILL_TYPE.ATTACK_ALL:         // A[004]	攻撃(近接全)
        case SKILL_TYPE.SHOOT_NORMAL:       // A[005]	射出(1人)
        case SKILL_TYPE.SHOOT_BACK:         // A[006]	射出(一人後衛)
        case SKILL_TYPE.SHOOT_RANDOM:       // A[007]	射出(一人ランダム)	連撃
        case SKILL_TYPE.CREATE_WALL:        // A[008]	壁(1)
        case SKILL_TYPE.HEAL_OWN:           // A[009]	回復(自分)	
        case SKILL_TYPE.HEAL_ALL:           // A[010]	回復(全体)
        case SKILL_TYPE.SUPPORT_OWN:        // A[011]	サポート(自分)
        case SKILL_TYPE.SUPPORT_ALL:        // A[012]	サポート(全体)
        case SKILL_TYPE.SUPPORT_RANDOM:     // A[013]	サポート(一人ランダム)	連撃
        case SKILL_TYPE.SHIELD_OWN:         // A[014]	シールド(自分)
        case SKILL_TYPE.SHIELD_ALL:         // A[015]	シールド(全体)
        case SKILL_TYPE.SUMMON:             // A[016]	召喚
        case SKILL_TYPE.DAMAGED_ATTACK:     // A[017]	攻撃(近接) 確率範囲攻撃で自分にダメージ
        case SKILL_TYPE.DAMAGED_SHOOT:      // A[018]	射出(遠隔) 確率単体攻撃で自分にダメージ
        case SKILL_TYPE.DAMAGED_SUPPORT:    // A[019] 単体攻撃とサポート異常(毒)
        case SKILL_TYPE.ATTACK_FRONT:       // A[020] 正面攻撃
        case SKILL_TYPE.LOCKED_SUPPORT:     // A[021] 行動できない敵がいる場合に発動するサポートスキル(2雑魚)
        case SKILL_TYPE.LOCKED_CURSE:       // A[022]	行動出来ない敵いる場合に発動状態異常スキル(ボス)
        case SKILL_TYPE.ADDITION_OWN:       // A[023] 一定確率、自分に補助(ボス)
        case SKILL_TYPE.ADDITION_ALL:       // A[024] 一定確率、全体に補助(ボス)
        case SKILL_TYPE.REGENERATION_ALL:   // A[025] 自動回復(全体) 
        case SKILL_TYPE.HEAL_WEAK:          // A[026] 弱っている味方を回復 + 味方2にバフ 事前条件 被ダメ2以上
        case SKILL_TYPE.ATTACK_HIGHJUMP:    // A[027] 味方を後ろに、射程が長いキャラを大ジャンプ
        case SKILL_TYPE.LOCKED_HEAL:        // A[028] 行動できないキャラがいるときに使うのヒールスキル。3text
        case SKILL_TYPE.HEAL_POWER:         // A[029] 攻撃力をあげる 近接(デザテラの攻撃じゃなくてヒールをします) 
        case SKILL_TYPE.HEAL_DEFENSE:       // A[030] シールドまで回復+防御アップ遠隔(デザテラの攻撃じゃなくてヒールをします) 
        case SKILL_TYPE.FALL_AREA:          // A[031] 一定間隔でランダム攻撃+被ダメ
        case SKILL_TYPE.SHOOT_FRONT:        // A[032] 正面攻撃
        case SKILL_TYPE.SNIPE_AREA:         // A[033] 停止して壁一枚に対して単発魔力攻撃(受け専か被ダメには強い)
        case SKILL_TYPE.STEEL_GUARD:         // A[034] 鉄壁
        case SKILL_TYPE.SHOOT_CURSE:        // A[035] 狙いは後ろ、射程長ランダムに状態異常
        case SKILL_TYPE.ATTACK_CURSE:       // A[036] 周りの敵に対してランダム状態異常
        case SKILL_TYPE.SHOOT_SET:          // A[037] 射程限界のところに設定やぅぉーだん
        case SKILL_TYPE.MAGIC_CIRCLE:       // A[038] 魔方陣状
        case SKILL_TYPE.ATTACK_BREATH:      // A[039] 攻撃(一直線 上書き)
        case SKILL_TYPE.ARMOR_BREAK:        // A[040] 攻撃(一人 LV依存)弱体化
        case SKILL_TYPE.KNUCKLE_RUSH:       // A[041] 攻撃(一人 3連)
        case SKILL_TYPE.SHOOT_REPEAT:       // A[042] 射出(一人 3射)
        case SKILL_TYPE.LOCKED_MAGNET:      // A[043] 磁力
        case SKILL_TYPE.HEAL_STRENGTH:      // A[044] 近接:攻撃アップ防御ダウン 遠隔:防御ダウン攻撃アップ
        case SKILL_TYPE.SHOOT_SPREAD:       // A[045] 射出(扇系ランダム状態異常)
        case SKILL_TYPE.ATTACK_THROW:       // A[046] 投げ専用攻撃		投げる投げられる。

            ret = true;
            break;
        default:
            ret = false;
            break;
        }
        return ret;
    }

    /// <summary>
    /// Returns a fresh instance only for supported types and null otherwise, so callers must
    /// null-check before initializing.
    /// </summary>
    internal static bhSkillUtil initializeSkillUtil(SKILL_TYPE type) {
        bhSkillUtil ret = null;
        bool Usable = isSupportSkilUitl(type);
        //	スキルチェック
        if (Usable) {
            ret = new bhSkillUtil();
        }
        return ret;
    }

    /// <summary>
    /// Read-only views of values copied in by initialize_param or initialize_ExAttack. Before
    /// either call they return defaults.
    /// </summary>
    internal SKILL_TYPE SkillType {
        get { return _SkillType; }
    }
    internal float skillAtk {
        get { return _skillAtk; }
    }
    internal float skillparam0 {
        get { return _skillparam0; }
    }
    internal float skillparam1 {
        get { return _skillparam1; }
    }
    internal float skillparam2 {
        get { return _skillparam2; }
    }
    internal float skillparam3 {
        get { return _skillparam3; }
    }
    internal float skillparam4 {
        get { return _skillparam4; }
    }
    internal float skillparam5 {
        get { return _skillparam5; }
    }
    internal float skillparam6 {
        get { return _skillparam6; }
    }
    internal float statusAtk {
        get { return _statusAtk; }
    }
    internal long skillflag {
        get { return _skillflag; }
    }
    internal int iparam0 {
        get { return _iparam0; }
    }

    /// <summary>
    /// Set from the parameter source at initialization. Exec_ methods read these fields directly
    /// rather than through the properties.
    /// </summary>
    private SKILL_TYPE _SkillType;
    private eCharaType _type;
    /// <summary>
    /// Multiplier copied from the attacker. It scales damage in getBasicSkillAttack and scales
    /// several push powers, durations and support rates. initialize_ExAttack replaces a value of
    /// zero or below with 1.
    /// </summary>
    private float _skillChainRate;
    private float _skillAtk;
    private float _skillparam0;
    private float _skillparam1;
    private float _skillparam2;
    private float _skillparam3;
    private float _skillparam4;
    private float _skillparam5;
    private float _skillparam6;
    private float _statusAtk;
    private long _skillflag;
    private int _iparam0;

    private CharaBehavior _attacker;

    /// <summary>
    /// Countdown in seconds for the repeated-hit skills and LOCKED_HEAL, and the wait timer between
    /// ARMOR_BREAK steps. Starting at 0 makes the first repeat fire on the first call.
    /// </summary>
    private float _timeCounter = 0;
    /// <summary>
    /// Hits already fired by the repeat skills. Firing continues while it is at most the maximum,
    /// which gives maximum + 1 hits.
    /// </summary>
    private int _numCounter = 0;
    /// <summary>
    /// Marks that one-time setup for this use (dash goal, jump, magnet creation, FALL_AREA aim) has
    /// already run.
    /// </summary>
    private bool _initFlag = false;
    /// <summary>
    /// Dash destination. Only its x is used, for moving and for the remaining-distance check.
    /// </summary>
    private Vector3 _moveGoal = Vector3.zero;
    /// <summary>
    /// Indices of characters already hit during a MULTIHIT dash or high jump, so each character is
    /// hit at most once per use.
    /// </summary>
    private List<int> _targetList = new List<int>();
    /// <summary>
    /// Position saved before the high jump, used as the landing point of the return jump.
    /// </summary>
    private Vector3 _backPosition = Vector3.zero;
    /// <summary>
    /// Characters hit by the first ARMOR_BREAK strike. They become centres of the second strike and
    /// are excluded from its area check.
    /// </summary>
    private List<CharaBehavior> _targetBehaviorList = new List<CharaBehavior>();
    /// <summary>
    /// Ensures the hit or start sound of a skill plays once per use.
    /// </summary>
    private bool _bSeHit = false;
    /// <summary>
    /// Step number for the ARMOR_BREAK and ATTACK_THROW state machines. ARMOR_BREAK uses 10000 to
    /// jump straight to its final wait step.
    /// </summary>
    private int _skillStatus = 0;
    /// <summary>
    /// Active magnet helper, created by LOCKED_MAGNET on first use. It is ended and cleared either
    /// when the duration runs out or in finish_task.
    /// </summary>
    private MagnetUtil _magnetClass = null;
    /// <summary>
    /// Character currently held by ATTACK_THROW between grabbing and throwing.
    /// </summary>
    private CharaBehavior _throwCharaBehavior = null;

    // 【ゲージ貯蓄スキル対応】
    private float _abilityShorcutAttackRate = 1.0f;
    /// <summary>
    /// Extra damage multiplier applied in getBasicSkillAttack. It defaults to 1 and neither
    /// initializer resets it, so a value set by a caller carries over into later uses.
    /// </summary>
    internal float abilityShorcutAttackRate {
        get { return _abilityShorcutAttackRate; }
        set { _abilityShorcutAttackRate = value; }
    }

    /// <summary>
    /// Resets the per-use counters, flags and lists so that a helper can be reused. It leaves
    /// _magnetClass and _throwCharaBehavior for finish_task to clear.
    /// </summary>
    private void privateCommonInit() {
        _timeCounter = 0;
        _numCounter = 0;
        _initFlag = false;
        _moveGoal = Vector3.zero;
        _targetList.Clear();
        _backPosition = Vector3.zero;

        _bSeHit = false;
        _skillStatus = 0;
        _targetBehaviorList.Clear();
    }

    /// <summary>
    /// Loads every skill value from the attacker's own parameters. The helper registers itself on
    /// the attacker, and the attacker's last-attack marker and damage sound are cleared before the
    /// skill starts.
    /// </summary>
    internal void initialize_param(SKILL_TYPE type, CharaBehavior attacker) {
        _SkillType = type;
        _type = attacker._type;
        _attacker = attacker;
        _skillChainRate = attacker._skillChainRate;
        // The attacker holds this reference until finish_task sets it back to null.
        _attacker.skillUtil = this;
        _attacker._isLastNormalAttack = false;
        _attacker._damageSE = null;

        var param = attacker._param;
        _skillAtk = param.skillAtk;
        _skillparam0 = param.skillparam0;
        _skillparam1 = param.skillparam1;
        _skillparam2 = param.skillparam2;
        _skillparam3 = param.skillparam3;
        _skillparam4 = param.skillparam4;
        _skillparam5 = param.skillparam5;
        _skillparam6 = param.skillparam6;
        _statusAtk = param.statusAtk;
        _skillflag = param.skillflag;
        _iparam0 = param.iparam0;
        privateCommonInit();
    }
    /// <summary>
    /// Loads a boss skill. The skill type, parameters 0–6, flag and iparam0 come from the skill
    /// data, while skill attack and status attack still come from the attacker.
    /// </summary>
    internal void initialize_ExAttack(CharaBehavior attacker, BattleBossSkill skill_data) {
        SKILL_TYPE SkillType = (SKILL_TYPE)skill_data.skillid0;
        _SkillType = SkillType;
        _type = attacker._type;
        _attacker = attacker;
        _skillChainRate = attacker._skillChainRate;
        // A chain rate of zero or below would zero every damage product that uses it, so it falls
        // back to 1 here.
        if (_skillChainRate <= 0.0f) { _skillChainRate = 1.0f; }
        _attacker.skillUtil = this;
        _attacker._isLastNormalAttack = false;
        _attacker._damageSE = null;

        var param = attacker._param;
        _skillAtk = param.skillAtk;
        _skillparam0 = skill_data.skillparam0;
        _skillparam1 = skill_data.skillparam1;
        _skillparam2 = skill_data.skillparam2;
        _skillparam3 = skill_data.skillparam3;
        _skillparam4 = skill_data.skillparam4;
        _skillparam5 = skill_data.skillparam5;
        _skillparam6 = skill_data.skillparam6;
        _statusAtk = param.statusAtk;
        _skillflag = skill_data.skillflag;
        _iparam0 = skill_data.iparam0;
        privateCommonInit();
    }

    /// <summary>
    /// Call when the skill ends. It unregisters from the attacker and destroys any magnet lines.
    /// Other per-use state waits for the next initializer call.
    /// </summary>
    internal void finish_task() {
        _attacker.skillUtil = null;
        if (_magnetClass != null) {
            _magnetClass.End();
            _magnetClass = null;
        }
        _throwCharaBehavior = null;
    }

    /// <summary>
    /// Defaults to the first near enemy. If the attacker's chosen _enemyTarget also appears in the
    /// near list, that one wins. It returns null when nothing is near.
    /// </summary>
    internal static CharaBehavior GetTargetEnemy(CharaBehavior attacker) {
        CharaBehavior targetChara = null;
        if (attacker._nearEnemyList.Count > 0) {
            targetChara = attacker._nearEnemyList[0].Chara;
            if (attacker._enemyTarget != null) {
                attacker._nearEnemyList.ForEach((target) => {
                    if (target.Chara == null) { return; }
                    if (target.Chara == attacker._enemyTarget) {
                        targetChara = attacker._enemyTarget;
                    }
                });
            }
        }
        return targetChara;
    }

    /// <summary>
    /// Picks uniformly among near enemies that are non-null and alive, and returns null when none
    /// qualify. Big-boss attackers use this for single hits.
    /// </summary>
    internal static CharaBehavior GetTargetEnemyRandom(CharaBehavior attacker) {
        CharaBehavior targetChara = null;
        if (attacker._nearEnemyList.Count > 0) {
            List<CharaBehavior> target_list = new List<CharaBehavior>();
            attacker._nearEnemyList.ForEach((fl) => {
                if (fl.Chara == null) { return; }
                if (!fl.Chara.IsAlive()) { return; }

                target_list.Add(fl.Chara);
            });
            if (target_list.Count > 0) {
                int rn = UnityEngine.Random.Range(0, target_list.Count);
                targetChara = target_list[rn];
            }
        }

        return targetChara;
    }

    /// <summary>
    /// If the character has an ArtsFlag ability whose flag includes MULTIHIT, MULTIHIT is added to
    /// the returned flag when a roll falls below param0. For example, param0 0.3 gives about a 30%
    /// chance. Otherwise the input flag is returned unchanged.
    /// </summary>
    internal static long AttackSkill_AttackFlag(CharaBehavior chara, long skill_flag) {
        var skill = chara._param;
        var ollow_skill_flag = skill_flag;
        //	マルチヒット能力
        skillParameter ability = skill.GetAbility(ABILITY_TYPE.ArtsFlag);
        // All three conditions must hold. The random roll is made only when the first two pass.
        if (ability != null
            && Constants.GetAttackFlag(ability.flag, ATTACK_FLAG.MULTIHIT)
            && UnityEngine.Random.Range(0.0f, 1.0f) < ability.param0) {
            ollow_skill_flag = Constants.AddAttackFlag(ollow_skill_flag, SkillFlag.ATTACK_FLAG.MULTIHIT);
        }

        return ollow_skill_flag;
    }

    /// <summary>
    /// Base value behind most skill damage and healing. Every factor multiplies, so any factor of
    /// zero zeroes the result.
    /// </summary>
    private float getBasicSkillAttack() {
        var skill = _attacker._param;
        float skill_atk_add = skill.getAbilitySkillAttackRate();
        // Example: skillAtk 100, chain 1.2, statusAtk 1.5, ability rate 1.0 and gauge rate 1.0
        // give 180.
        float skill_attack = _skillAtk * _skillChainRate * _statusAtk * skill_atk_add * _abilityShorcutAttackRate;   // 【ゲージ貯蓄スキル対応】

        // マナ搭載
        skillParameter manaAbility = skill.GetAbility(ABILITY_TYPE.BugManaAttack);
        // The rate grows linearly with the mana count read from the gauge panel, at one eighth of
        // the span per mana.
        if (manaAbility != null) {
            //  搭載したマナの数に応じて、スキルの攻撃力に式を乗算する.
            float _minRate = manaAbility.param2;
            float _maxRate = manaAbility.param3;
            PanelManaGage manaGage = InterfaceManager.Get().GetManaGagePanel();
            float _currentMana = manaGage.GetCurrentManaNum();

            // Example: min 1.0, max 2.0 and 4 mana give 1.0 + 1.0 × 0.5 = 1.5, so 180 becomes 270.
            // With 8 mana the rate reaches the full 2.0.
            float manaRate = _minRate + ((_maxRate - _minRate) * (_currentMana * 0.125f));
            skill_attack *= manaRate;
        }

        // チームマナの搭載
        skillParameter manaAbility2 = skill.GetAbility(ABILITY_TYPE.ManaAttack);
        // Uses the same formula with the team-mana ability. A character with both abilities gets
        // both rates multiplied in.
        if (manaAbility2 != null) {
            //  搭載したマナの数に応じて、スキルの攻撃力に式を乗算する.
            float _minRate = manaAbility2.param2;
            float _maxRate = manaAbility2.param3;
            PanelManaGage manaGage = InterfaceManager.Get().GetManaGagePanel();
            float _currentMana = manaGage.GetCurrentManaNum();

            float manaRate = _minRate + ((_maxRate - _minRate) * (_currentMana * 0.125f));
            skill_attack *= manaRate;
        }

        // 味方の攻撃バフ
        if (skill.allySkillBuffList.Count <= 0) { return skill_attack; }
        // Each ally buff with time left multiplies by 1 + param2, so buffs stack multiplicatively.
        // Two buffs of 0.2 give 1.44.
        foreach(var work in skill.allySkillBuffList) {
            if (work._waitTime <= 0.0f) { continue; }

            float skill_attack_rate_by_buff = 1.0f + work._ability.param2;
            skill_attack *= skill_attack_rate_by_buff;
        }

        return skill_attack;
    }

    /// <summary>
    /// Random depth row from 0 to groundDepth - 1, because the integer form of Random.Range
    /// excludes its upper bound.
    /// </summary>
    private static int randomLine() {
        int line = UnityEngine.Random.Range(0, GroundManager.groundDepth);
        return line;
    }

    /// <summary>
    /// World z of a random row. Big-boss attackers use it to send shots and walls down a random
    /// lane instead of their own.
    /// </summary>
    private static float randomLinePosZ() {
        int line = randomLine();
        float posZ = GroundManager.GetPosZ(line);
        return posZ;
    }

    /// <summary>
    /// Chooses the rain effect used for air strikes. Kraken characters take priority, then Gel,
    /// then guns, rifles or Metal, and only then plain arrows. Within each group the first matching
    /// effect flag decides. A character with no weapon data counts as WeaponKind.ALL.
    /// </summary>
    internal static string getAirStrike_ArrowEffName(BattleParam chara_param) {
        int effectFlag = chara_param.effectFlag;
        WeaponKind weapon_type = WeaponKind.ALL;
        var weapon_param = DataManager.weapon.get(chara_param.weaponID);
        if (weapon_param != null) {
            weapon_type = weapon_param.type;
        }

        string effName = "Prefab/BtEffect_SP_ArrowRainNml";
        // Kraken checks ice before poison and ignores other flags, falling back to its normal
        // rain.
        if (chara_param.genderType == GENDER_TYPE.Kraken) {
            effName = "Prefab/BtEffect_SP_ikasumiRain_Nml";
            if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.ICE)) {
                effName = "Prefab/BtEffect_SP_ikasumiRain_Ice";
            } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.POISON)) {
                effName = "Prefab/BtEffect_SP_ikasumiRain_Poison";
            }
        } else if (chara_param.genderType == GENDER_TYPE.Gel) {
            if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.BLIND)) {
                effName = "Prefab/BtEffect_SP_DorrowRain_Dark";
            } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.SLOW)) {
                effName = "Prefab/BtEffect_SP_DorrowRain_Slow";
            } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.POISON)) {
                effName = "Prefab/BtEffect_SP_DorrowRain_Poison";
            } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.ICE)) {
                effName = "Prefab/BtEffect_SP_DorrowRain_Ice";
            } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.FIRE)) {
                effName = "Prefab/BtEffect_SP_DorrowRain_Fire";
            } else {
                effName = "Prefab/BtEffect_SP_DorrowRain_Nml";
            }
        } else if (weapon_type == WeaponKind.GUN || weapon_type == WeaponKind.RIFLE || chara_param.genderType == GENDER_TYPE.Metal) {
            if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.BLIND)) {
                effName = "Prefab/BtEffect_SP_GunRain_Dark";
            } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.SLOW)) {
                effName = "Prefab/BtEffect_SP_GunRain_Slow";
            } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.POISON)) {
                effName = "Prefab/BtEffect_SP_GunRain_Poison";
            } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.ICE)) {
                effName = "Prefab/BtEffect_SP_GunRain_Ice";
            } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.FIRE)) {
                effName = "Prefab/BtEffect_SP_GunRain_Fire";
            } else {
                effName = "Prefab/BtEffect_SP_GunRain_Nml";
            }
        } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.ICE)) {
            effName = "Prefab/BtEffect_SP_ArrowRainIce";
        } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.FIRE)) {
            effName = "Prefab/BtEffect_SP_ArrowRainFire";
        }
        return effName;
    }
    // 属性を上書き。
    internal static string getAirStrike_MagicEffName(int flag) {
        string ret = "Prefab/BtEffect_SP_MagicFall_Nml";
        if (Constants.GetEffectFlag(flag, EFFECT_FLAG.ICE)) {
            ret = "Prefab/BtEffect_SP_MagicFall_Ice";
        } else if (Constants.GetEffectFlag(flag, EFFECT_FLAG.FIRE)) {
            ret = "Prefab/BtEffect_SP_MagicFall_Fire";
        }
        return ret;
    }
    // 属性を上書き
    internal static string getAirStrike_SlashEffName(int flag) {
        string ret = "Prefab/BtEffect_SP_SlashRainNml";
        if (Constants.GetEffectFlag(flag, EFFECT_FLAG.BLIND)) {
            ret = "Prefab/BtEffect_SP_SlashRainDark";
        } else if (Constants.GetEffectFlag(flag, EFFECT_FLAG.SLOW)) {
            ret = "Prefab/BtEffect_SP_SlashRainSlow";
        } else if (Constants.GetEffectFlag(flag, EFFECT_FLAG.POISON)) {
            ret = "Prefab/BtEffect_SP_SlashRainPoison";
        } else if (Constants.GetEffectFlag(flag, EFFECT_FLAG.ICE)) {
            ret = "Prefab/BtEffect_SP_SlashRainIce";
        } else if (Constants.GetEffectFlag(flag, EFFECT_FLAG.FIRE)) {
            ret = "Prefab/BtEffect_SP_SlashRainFire";
        }
        return ret;
    }
    // 属性を上書き
    internal static string getAirStrike_SpearEffName(int flag) {
        string ret = "Prefab/BtEffect_SP_SpearRainNml";
        if (Constants.GetEffectFlag(flag, EFFECT_FLAG.BLIND)) {
            ret = "Prefab/BtEffect_SP_SpearRainDark";
        } else if (Constants.GetEffectFlag(flag, EFFECT_FLAG.SLOW)) {
            ret = "Prefab/BtEffect_SP_SpearRainSlow";
        } else if (Constants.GetEffectFlag(flag, EFFECT_FLAG.POISON)) {
            ret = "Prefab/BtEffect_SP_SpearRainPoison";
        } else if (Constants.GetEffectFlag(flag, EFFECT_FLAG.ICE)) {
            ret = "Prefab/BtEffect_SP_SpearRainIce";
        } else if (Constants.GetEffectFlag(flag, EFFECT_FLAG.FIRE)) {
            ret = "Prefab/BtEffect_SP_SpearRainFire";
        }
        return ret;
    }

    /// <summary>
    /// Horizontal breath along one depth row. It shows the effect in front of the attacker, waits
    /// 0.5 s, then damages every opponent standing in that row if the attacker is still alive.
    /// Damage is skillparam1 times the base attack and push is skillparam2 times chain rate.
    /// </summary>
    IEnumerator BombLineH(int depth) {
        float dir_scale = ((int)_type == (int)eCharaType.PLAYER) ? (-1.0f) : (1.0f);
        Vector3 effpos = GroundManager.GetPos(0, depth);
        float offset = 0.0f;
        var my_move_type = _attacker._param.moveType;
        // Ordinary attackers start the effect a further 2 units ahead of their body edge. Big
        // bosses start it right at their body radius.
        if (!_attacker._param.isBigBossType()) {
            offset = 2.0f;
        }
        // Players face negative x, so the offset is subtracted for them and added for enemies.
        effpos.x = _attacker._transform.position.x + ((_attacker._param.bodyRadius + offset) * dir_scale);

        int effectFlag = _attacker._param.effectFlag;
        string effName = "Prefab/BtEffect_EN_BreathDD_Poison";
        if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.ICE)) {
            effName = "Prefab/BtEffect_EN_BreathDD_Ice";
        } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.FIRE)) {
            effName = "Prefab/BtEffect_EN_BreathDD_Fire";
        } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.POISON)) {
            effName = "Prefab/BtEffect_EN_BreathDD_Poison";
        } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.BLIND)) {
            effName = "Prefab/BtEffect_EN_BreathDD_Dark";
        } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.SLOW)) {
            effName = "Prefab/BtEffect_EN_BreathDD_Slow";
        }

        // The effect is mirrored for the player side so that the breath points the way the
        // attacker faces.
        bool bDirForward = ((int)_type == (int)eCharaType.PLAYER) ? (false) : (true);
        BattleEffectManager.Get().SetParticleSystem(true, effName, effpos + GroundManager.GetOffsetEffect(), Vector3.one, bDirForward);

        // The damage is delayed so that it lands with the effect animation rather than at launch.
        yield return new WaitForSeconds(0.5f);

        // The attacker can die during the wait, and its hit is then dropped.
        if (_attacker != null && _attacker.IsAlive()) {
            eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);

            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
            float push_power = _skillparam2 * _skillChainRate;

            var targetList = BattleManager.Get().GetMemberList(target_type, true, true, true, false);
            targetList.ForEach((target) => {
                // Matches by ground row index, so the whole row is hit no matter how far along x a
                // target stands.
                if (target.GroundZ() == depth) {
                    _attacker.Attack(eDamageType.Skill, target, atkVal, push_power, _skillflag);
                }
            });
        }
    }

    /// <summary>
    /// Vertical breath down one ground column. The effect is placed in that column at depth row 2.
    /// After 0.5 s, opponents whose x is within 0.75 of that column are damaged.
    /// </summary>
    IEnumerator BombLineV(int x) {
        Vector3 effpos = GroundManager.GetPos(x, 2);
        int effectFlag = _attacker._param.effectFlag;
        string effName = "Prefab/BtEffect_EN_BreathB_Poison";
        if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.ICE)) {
            effName = "Prefab/BtEffect_EN_BreathB_Ice";
        } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.FIRE)) {
            effName = "Prefab/BtEffect_EN_BreathB_Fire";
        } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.POISON)) {
            effName = "Prefab/BtEffect_EN_BreathB_Poison";
        } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.BLIND)) {
            effName = "Prefab/BtEffect_EN_BreathB_Dark";
        } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.SLOW)) {
            effName = "Prefab/BtEffect_EN_BreathB_Slow";
        }

        bool bDirForward = ((int)_type == (int)eCharaType.PLAYER) ? (false) : (true);
        BattleEffectManager.Get().SetParticleSystem(true, effName, effpos + GroundManager.GetOffsetEffect(), Vector3.one, bDirForward);

        yield return new WaitForSeconds(0.5f);
        if (_attacker != null && _attacker.IsAlive()) {
            eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);

            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
            float push_power = _skillparam2 * _skillChainRate;

            var targetList = BattleManager.Get().GetMemberList(target_type, true, true, true, false);
            targetList.ForEach((target) => {
                // Only x is compared, so every depth row of the column is covered.
                if (Mathf.Abs(target._transform.position.x - effpos.x) <= 0.75f) {
                    _attacker.Attack(eDamageType.Skill, target, atkVal, push_power, _skillflag);
                }
            });
        }
    }

    /// <summary>
    /// One delayed strike from above on a given character. It waits the stagger delay, shows the
    /// effect on the target, waits 0.4 s, then attacks with the given values plus the attacker's
    /// long-range push bonus, provided the attacker is alive.
    /// </summary>
    IEnumerator AirStrike(
        CharaBehavior target,
        int atkVal, long atkFlag, float push_power, float delay,
        string effName, int target_num
    ) {
        if (delay > 0.0f) {
            yield return new WaitForSeconds(delay);
        }

        //	エフェクト生成
        Vector3 effpos = target._transform.position + GroundManager.GetOffsetEffect();
        Transform effTrans = BattleEffectManager.Get().SetParticleSystem(true, effName, effpos, Vector3.one);
        // The hit waits for the projectile in the effect to visibly land.
        yield return new WaitForSeconds(0.4f);      // ←相変わらずの矢が刺さる仕様。

        if (_attacker != null && _attacker.IsAlive()) {
            float ppower = _attacker._charaStatus.GetSupportAtkPushPower_long();
            _attacker.Attack(eDamageType.Skill, target, atkVal, push_power + ppower, atkFlag, null, target_num);
        }
    }
    /// <summary>
    /// Area strike at a fixed point. It shows the effect, waits 1.8 s, then damages opponents
    /// inside either a circle or a rectangle. Afterwards it shakes the camera and plays the hit
    /// sound once per skill use.
    /// </summary>
    IEnumerator AirAreaStrike(Vector3 attack_pos, float delay, string effName, int target_num) {
        if (delay > 0.0f) {
            yield return new WaitForSeconds(delay);
        }

        //	エフェクト生成
        Transform effTrans = BattleEffectManager.Get().SetParticleSystem(true, effName, attack_pos, Vector3.one);
        yield return new WaitForSeconds(1.8f);      // ←相変わらずエフェクトのアニメーション遅さを解消する案。

        if (_attacker != null && _attacker.IsAlive()) {
            //--------------------------------
            //	攻撃パラメータ計算
            //--------------------------------
            float xrate = _skillparam4;
            float zrate = _skillparam5;
            // A near-zero x or z rate counts as 1, so unset parameters fall back to the circular
            // area.
            if (Mathf.Abs(xrate) <= float.Epsilon) {
                xrate = 1.0f;
            }
            if (Mathf.Abs(zrate) <= float.Epsilon) {
                zrate = 1.0f;
            }

            eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);

            //	ダメージを受けるキャラクター取得
            List<Pair<CharaBehavior, float>> enemyList = null;
            // With both rates at 1 the area is a circle of radius skillparam2. Otherwise it is a
            // rectangle of skillparam2 × xrate by skillparam2 × zrate centred on the point.
            if (
                   Mathf.Abs(xrate - 1.0f) <= float.Epsilon
                && Mathf.Abs(zrate - 1.0f) <= float.Epsilon
            ) {
                //	全範囲
                enemyList = BattleManager.Get().FindNearPosition(
                    _attacker,
                    target_type,
                    attack_pos,
                    _skillparam2	// 範囲
                );
            } else {
                // Example: skillparam2 2 with xrate 1.5 and zrate 1 gives a rectangle 3 wide and 2
                // deep.
                float w = _skillparam2 * xrate;
                float h = _skillparam2 * zrate;
                enemyList = new List<Pair<CharaBehavior, float>>();
                //	範囲指定
                var tgtList = BattleManager.Get().GetMemberList(target_type, true, false, true, false);
                tgtList.ForEach((tgt) => {
                    var tgt_pos = tgt._transform.position;
                    // The body radius widens the hit zone, so a target counts if its centre lies
                    // inside the rectangle or within this radius of an edge.
                    float tgt_r = tgt._param.bodyRadius * tgt._param.statusBodyRadius;
                    // On x, a target passes if it is near the left edge, near the right edge, or
                    // between them. With w 3 at x 0 and radius 0.5, a target at 1.9 passes because
                    // it is 0.4 from the edge at 1.5.
                    float l = attack_pos.x - (w * 0.5f);
                    float lt = Mathf.Abs(tgt_pos.x - l);
                    if (lt > tgt_r) {
                        float r = attack_pos.x + (w * 0.5f);
                        float rt = Mathf.Abs(tgt_pos.x - r);
                        if (rt > tgt_r) {
                            //	左右の距離のうち片方があたり判定内の可能性
                            float max = Mathf.Max(l, r);
                            float min = Mathf.Min(l, r);
                            if (!(max >= tgt_pos.x && min <= tgt_pos.x)) {
                                return;
                            }
                        }
                    }
                    // The z test repeats the same edge-or-inside rule against the top and bottom
                    // edges.
                    float t = attack_pos.z + (h * 0.5f);
                    float tt = Mathf.Abs(tgt_pos.z - t);
                    if (tt > tgt_r) {
                        float b = attack_pos.z - (h * 0.5f);
                        float bt = Mathf.Abs(tgt_pos.z - b);
                        if (bt > tgt_r) {
                            //	上下の距離のうち片方があたり判定内の可能性
                            float max = Mathf.Max(t, b);
                            float min = Mathf.Min(t, b);
                            if (!(max >= tgt_pos.z && min <= tgt_pos.z)) {
                                return;
                            }
                        }
                    }
                    
                    // The float in the pair is unused here and is set to 0.
                    var pair = new Pair<CharaBehavior, float>(tgt, 0.0f);
                    enemyList.Add(pair);
                });
            }

            //	攻撃開始
            if (enemyList != null) {
                // Damage is computed once after the delay, so mana and buffs at impact time count,
                // not those at cast time.
                float basic_skill_attack = getBasicSkillAttack();
                int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
                float ppower = _attacker._charaStatus.GetSupportAtkPushPower_long();
                long skill_flag = _skillflag;
                enemyList.ForEach((tgt) => {
                    CharaBehavior fl_tgt = tgt.Chara;
                    if (fl_tgt == null) { return; }
                    _attacker.Attack(eDamageType.Skill, fl_tgt, atkVal, ppower, skill_flag, null, target_num);
                });

                //	命中演出
                if (enemyList.Count > 0) {
                    // A strong shake when someone was hit and a light one on a miss.
                    CameraManager.Get().SetShake(1.0f, 1.0f);
                } else {
                    CameraManager.Get().SetShake(1.0f, 0.2f);
                }
            }

            //	SE
            if (!_bSeHit) {
                // _bSeHit stays set until the next initialization, so later area strikes in the
                // same use stay silent.
                SoundManager.GetSePlayer().PlaySE("SE_HISSATSU_HIT_01", _attacker._transform.position, 1.0f, false);
                _bSeHit = true;
            }
        }
    }
    /// <summary>
    /// Effect-only strike used to fill the visual pattern. It waits the delay and spawns the effect
    /// without damage.
    /// </summary>
    IEnumerator AirStrikePosition(Vector3 pos, int effect_flag, float delay, string effName) {
        if (delay > 0.0f) {
            yield return new WaitForSeconds(delay);
        }

        Transform effTrans = BattleEffectManager.Get().SetParticleSystem(true, effName, pos, Vector3.one);
    }


    /// <summary>
    /// Keeps only characters whose job type bit is set in the flag. For example, flag 0b101 keeps
    /// job types 0 and 2. A flag of zero returns at once with the list unchanged.
    /// </summary>
    private static void checkJobFlag(ref List<CharaBehavior> charaList, int flag) {
        if (flag == 0) { return; }
        // The list is walked backward so that removals do not shift entries that have not been
        // visited yet.
        for (int i = charaList.Count - 1; i >= 0; --i) {
            var chara = charaList[i];
            int pat = (int)chara._param.jobType;
            if ((flag & (1 << pat)) == 0) { charaList.Remove(chara); }
        }
    }
    /// <summary>
    /// Single melee hit. On motion end or request it hits once and then sets both flags, so later
    /// calls return at once even if nothing was in reach.
    /// </summary>
    internal void Exec_ATTACK_NORMAL(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        // Marking this as the last normal attack happens before targeting, whether or not anyone
        // is hit.
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            //	ターゲット決定
            if (_attacker._nearEnemyList.Count > 0) {
                float basic_skill_attack = getBasicSkillAttack();
                int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
                long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
                float ppower = _attacker._charaStatus.GetSupportAtkPushPower_near();
                //	コンボヒットはターゲット全員にかける
                if (Constants.GetAttackFlag(skill_flag, ATTACK_FLAG.MULTIHIT)) {

                    // With MULTIHIT every near enemy is hit. Push is skillparam3 plus the
                    // short-range support bonus.
                    var target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
                    float push_power = _skillparam3;
                    _attacker._nearEnemyList.ForEach((elm) => {
                        if (elm.Chara == null) { return; }
                        _attacker.Attack(eDamageType.Skill, elm.Chara, atkVal, push_power + ppower, skill_flag, null, target_num);
                    });
                } else {
                    CharaBehavior targetChara = null;
                    // Big bosses pick a random living near enemy, and other attackers prefer their
                    // locked target.
                    if (_attacker._param.isBigBossType()) {
                        targetChara = GetTargetEnemyRandom(_attacker);
                    } else {
                        targetChara = GetTargetEnemy(_attacker);
                    }

                    if(targetChara != null) {

                        // The attacker turns toward the target only when the horizontal gap
                        // exceeds 0.01, which avoids flipping when the two stand level.
                        var dif = targetChara._transform.position.x - _attacker._transform.position.x;
                        
                        if ((UnityEngine.Mathf.Abs(dif) > 0.01f)) {
                            _attacker._charaMat.SetDirection((dif < 0.0f) ? (eCharaType.PLAYER) : (eCharaType.ENEMY));
                        }
                        _attacker.Attack(eDamageType.Skill, targetChara, atkVal, _skillparam3 + ppower, skill_flag);
                    }
                }
            }
            // Set even with no near enemies, so the skill does not retry every frame.
            _bAttack = true;
            _bAttackReq = false;
        }
    }

    /// <summary>
    /// Repeated melee hits every skillparam2 seconds, skillparam3 + 1 times in all. It never
    /// touches _bAttack or the request flag and stops firing through its counters alone.
    /// </summary>
    internal void Exec_ATTACK_REPEAT(
    bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (motionEnd || _bAttackReq) {
            // Counting down only while the motion has ended or a request is pending pauses the
            // rhythm otherwise.
            _timeCounter -= BattleManager.GetDeltaTime();
            int max = (int)_skillparam3;
            // Example: max 3 and interval 0.2 fire when _numCounter is 0, 1, 2 and 3. That is four
            // hits about 0.2 s apart, the first on the first eligible frame.
            if (_numCounter <= max && _timeCounter <= 0.0f) {
                _timeCounter = _skillparam2;
                _numCounter++;

                // The final hit, when the counter passes max, marks the last normal attack.
                if (_numCounter > max) { _attacker._isLastNormalAttack = true; }
                
                //	ターゲット決定
                float basic_skill_attack = getBasicSkillAttack();
                int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
                if (_attacker._nearEnemyList.Count > 0) {
                    long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
                    float ppower = _attacker._charaStatus.GetSupportAtkPushPower_near();
                    //	コンボヒットはターゲット全員にかける
                    if (Constants.GetAttackFlag(skill_flag, ATTACK_FLAG.MULTIHIT)) {
                        // ターゲット人数(複数ターゲット)を考慮したヒット数
                        var target_num = _nSkillTargetNum * max;
                        // MULTIHIT hits every near enemy, with a hit count of _nSkillTargetNum
                        // times max. No push beyond the support bonus is added.
                        _attacker._nearEnemyList.ForEach((elm) => {
                            if (elm.Chara == null) { return; }
                            _attacker.Attack(eDamageType.Skill, elm.Chara, atkVal, ppower, skill_flag, null, target_num);
                        });
                    } else {
                        var targetChara = GetTargetEnemy(_attacker);
                        if (targetChara != null) {
                            var dif = targetChara._transform.position.x - _attacker._transform.position.x;
                            if ((UnityEngine.Mathf.Abs(dif) > 0.01f)) {
                                _attacker._charaMat.SetDirection((dif < 0.0f) ? (eCharaType.PLAYER) : (eCharaType.ENEMY));
                            }
                            // The single-target branch passes max as the hit count.
                            _attacker.Attack(eDamageType.Skill, targetChara, atkVal, ppower, skill_flag, null, max);
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Dash forward skillparam2 units while hitting what is in reach. The attacker eases toward the
    /// goal each call, and hits happen only while more than 0.2 of the distance remains.
    /// </summary>
    internal void Exec_ATTACK_DASH(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (motionEnd || _bAttackReq) {
            Transform trans = _attacker._transform;

            // The goal is fixed once from the position at the first eligible call. Players dash
            // toward negative x.
            if (!_initFlag) {
                float shift = (int)_type == (int)eCharaType.PLAYER ? -_skillparam2 : _skillparam2;
                _moveGoal = trans.position;
                _moveGoal.x += shift;
                _initFlag = true;
            }

            //	突撃して止まる。
            var new_pos = trans.position;
            // Each call covers 10% of the remaining gap scaled by battle speed. For example, 3
            // units left at speed 1 moves 0.3, then 0.27, and so on, so the dash slows as it
            // arrives.
            new_pos.x = trans.position.x + ((_moveGoal.x - trans.position.x) * 0.1f * BattleManager.Get().GetBattleSpeed());
            _attacker.MoveTo(new_pos, true);

            //	ターゲット決定
            if (!_bAttack) {
                float tgtDist = UnityEngine.Mathf.Abs(_moveGoal.x - trans.position.x);
                // Hits stop once within 0.2 of the goal.
                if (tgtDist > 0.2f && _attacker._nearEnemyList.Count > 0) {
                    _attacker._isLastNormalAttack = true;
                    float basic_skill_attack = getBasicSkillAttack();
                    int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
                    long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
                    float ppower = _attacker._charaStatus.GetSupportAtkPushPower_near();
                    //	コンボヒットはターゲット全員にかける
                    if (Constants.GetAttackFlag(skill_flag, ATTACK_FLAG.MULTIHIT)) {

                        var target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
                        float push_power = _skillparam3;
                        _attacker._nearEnemyList.ForEach((elm) => {
                            if (elm.Chara == null) { return; }
                            // In MULTIHIT mode _bAttack is not set, so enemies met later in the
                            // dash are hit too, but _targetList stops any character being hit
                            // twice.
                            if (_targetList.IndexOf(elm.Chara._index) >= 0) { return; }

                            _attacker.Attack(eDamageType.Skill, elm.Chara, atkVal, push_power + ppower, skill_flag, null, target_num);
                            _targetList.Add(elm.Chara._index);
                        });
                    } else {
                        // Without MULTIHIT the first near enemy is hit once and the dash continues
                        // without further hits.
                        CharaBehavior targetChara = _attacker._nearEnemyList[0].Chara;
                        if (targetChara != null) {
                            _attacker.Attack(eDamageType.Skill, targetChara, atkVal, _skillparam3 + ppower, skill_flag);
                        }
                        _bAttack = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One-shot hit on every opponent that FindNear returns within radius skillparam2 of the
    /// attacker, using skillparam3 as push plus the short-range bonus.
    /// </summary>
    internal void Exec_ATTACK_AREA(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);

            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
            var target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);

            // Uses a radius search, unlike the near-enemy list used by the single-target skills.
            var nearEnemyList = BattleManager.Get().FindNear(_attacker, target_type, _skillparam2);
            float ppower = _attacker._charaStatus.GetSupportAtkPushPower_near();
            float push_power = _skillparam3;
            long skill_flag = _skillflag;
            nearEnemyList.ForEach((tgt) => {
                if (tgt.Chara == null) { return; }

                _attacker.Attack(eDamageType.Skill, tgt.Chara, atkVal, push_power + ppower, skill_flag, null, target_num);
            });

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    // 辺り一帯
    internal void Exec_ATTACK_ALL(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        // Hits every opponent in the member list once, with the long-range push bonus and
        // skillparam3 push scaled by chain rate.
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);

            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);

            //////////////////////////////////////////////////////////////////////
            //  PVPで全体攻撃攻撃力半減
            //////////////////////////////////////////////////////////////////////
            if (PVPEnemyManager.Get() != null) {
                // Integer halving when a PVP manager exists. For example, 101 becomes 50.
                atkVal /= 2;
            }

            var target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
            
            var tgtList = BattleManager.Get().GetMemberList(target_type, true, false, true, false);
            float ppower = _attacker._charaStatus.GetSupportAtkPushPower_long();
            float push_power = _skillparam3 * _skillChainRate;
            long skill_flag = _skillflag;
            tgtList.ForEach((chr) => {
                // 吹っ飛ばし処理 
                _attacker.Attack(eDamageType.Skill, chr, atkVal, push_power + ppower, skill_flag, null, target_num);
            });

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    /// <summary>
    /// Fires one standard bullet forward along x at the attacker's shot speed. MULTIHIT, if rolled,
    /// raises its hit count. Push is skillparam3 times chain rate.
    /// </summary>
    internal void Exec_SHOOT_NORMAL(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);

            var param = _attacker._param;

            string BulletName = BattleEffectManager.Get().getBulletName_ShootNormal(param);

            float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-1.0f) : (1.0f);
            long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
            var target_num = 1;
            if (Constants.GetAttackFlag(skill_flag, ATTACK_FLAG.MULTIHIT)) {
                target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
            }

            GameObject bullet = new GameObject("bullet");
            bullet.transform.parent = BattleManager.Get().Group_Bullet;
            GameObject effectObject = null;
            // Golem shots get an empty GameObject in place of the loaded bullet effect.
            if(_attacker._param.genderType == GENDER_TYPE.Golem) {
                effectObject = new GameObject("GolemShootNormal");

            } else {
                effectObject = (GameObject)GameObject.Instantiate(Resources.Load("Effect/" + BulletName));

            }
            Bullet col = bullet.AddComponent<Bullet>();
            float push_power = _skillparam3 * _skillChainRate;
            
            col.Initialize(effectObject, _attacker, _type, new Vector2(_attacker._param.shotSpeed * dir, 0.0f), atkVal, skill_flag, push_power, eDamageType.Skill, true, target_num);

            // Big-boss shots are moved onto a random lane after the bullet is initialized.
            if (_attacker._param.isBigBossType()) {
                Vector3 pos = _attacker._transform.position;
                pos.z = randomLinePosZ();
                col.setPosition(pos);
            }

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    /// <summary>
    /// Air strike on one opponent found along the attacker's lane, or a random lane for big bosses,
    /// within 100 units. It uses the last entry FindLine returns, with no push and a hit count of
    /// 1.
    /// </summary>
    internal void Exec_SHOOT_BACK(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);

            // Marks the hit as an air strike for the damage code.
            long atkFlag = Constants.AddAttackFlag(_skillflag, ATTACK_FLAG.ISAIRSTRIKE);

            eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);
            bool isEnemy = ((_type == eCharaType.ENEMY) ? (true) : (false));
            bool isPlayer = ((_type == eCharaType.PLAYER) ? (true) : (false));
            Vector3 _target_pos = _attacker._transform.position;
            if (_attacker._param.isBigBossType()) {
                _target_pos.z = randomLinePosZ();
            }

            var nearEnemyList = BattleManager.Get().FindLine(
                _attacker, target_type, _target_pos, 100.0f, isEnemy, isPlayer
            );
            if (nearEnemyList.Count > 0) {
                // Takes the final element of the returned list.
                CharaBehavior targetChara = nearEnemyList[nearEnemyList.Count - 1].Chara;
                if (targetChara != null) {

                    
                    string effName = getAirStrike_ArrowEffName(_attacker._param);
                    // The hit is delayed inside the coroutine, so this frame only starts it.
                    _attacker.StartCoroutine(
                        AirStrike(targetChara, atkVal, atkFlag, 0.0f, 0.0f, effName, 1)
                    );
                }
            }

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    /// <summary>
    /// Repeated air strikes on random opponents every skillparam2 seconds, skillparam3 + 1 times.
    /// Like ATTACK_REPEAT it never sets _bAttack itself.
    /// </summary>
    internal void Exec_SHOOT_RANDOM(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _timeCounter -= BattleManager.GetDeltaTime();
            int max = (int)_skillparam3;
            if (_numCounter <= max && _timeCounter <= 0.0f) {
                _timeCounter = _skillparam2;
                _numCounter++;

                if (_numCounter > max) { _attacker._isLastNormalAttack = true; }
                
                eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);

                float basic_skill_attack = getBasicSkillAttack();
                int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);

                long atkFlag = Constants.AddAttackFlag(_skillflag, ATTACK_FLAG.ISAIRSTRIKE);

                // A new random opponent is drawn for each shot, so the same character can be
                // struck repeatedly.
                var nearEnemyList = BattleManager.Get().GetMemberList(target_type, true, false, true, false);
                if (nearEnemyList.Count > 0) {
                    int rn = UnityEngine.Random.Range(0, nearEnemyList.Count);
                    CharaBehavior targetChara = nearEnemyList[rn];

                    string effName = getAirStrike_ArrowEffName(_attacker._param);
                    _attacker.StartCoroutine(
                        AirStrike(targetChara, atkVal, atkFlag, 0.0f, 0.0f, effName, max)
                    );
                }
            }
        }
    }

    internal void Exec_CREATE_WALL(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            // The wall goes one ground cell in front of the attacker, toward lower x for players.
            int dir = (int)_type == (int)eCharaType.PLAYER ? -1 : 1;
            int groundX = _attacker.GroundX() + dir;
            int groundZ = _attacker.GroundZ();

            // Big bosses place it in a random depth row.
            if (_attacker._param.isBigBossType()) {
                groundZ = randomLine();
            }

            // The wall gets skillparam2 times chain rate as its push value.
            float push_power = _skillparam2 * _skillChainRate;
            bhSkill.makeWallObject(BattleManager.Get(), groundX, groundZ, push_power);

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    /// <summary>
    /// Shared healing and support routine. The target option chooses whom to affect and the mode
    /// chooses what to apply. It runs once per use and sets both flags afterwards, even when no
    /// target was found.
    /// </summary>
    internal void Exec_HEAL(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq,
        bhSkill.eHealTarget target, bhSkill.eHealMode mode, SKILL_TYPE skill_type
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {

            //	対象を決める
            BattleManager battle_manager = BattleManager.Get();
            List<CharaBehavior> healTargetList = new List<CharaBehavior>();
            // The All, Rand and Weak choices come from the attacker's own side after the job
            // filter. Own bypasses the filter.
            switch (target) {
                case bhSkill.eHealTarget.All:
                    healTargetList = battle_manager.GetMemberList(_type, true, false, true, false);
                    checkJobFlag(ref healTargetList, _iparam0);
                    break;
                case bhSkill.eHealTarget.Own:
                    healTargetList.Add(_attacker);
                    break;
                case bhSkill.eHealTarget.Rand:
                    var list = battle_manager.GetMemberList(_type, true, false, true, false);
                    checkJobFlag(ref list, _iparam0);
                    if (list.Count > 0) {
                        healTargetList.Add(list[UnityEngine.Random.Range(0, list.Count)]);
                    }
                    break;
                // Picks the ally with the lowest HP ratio. The first candidate is always taken, so
                // the list only needs to be non-empty.
                case bhSkill.eHealTarget.Weak:
                    
                    CharaBehavior tgt = null;
                    float minRate = 1.0f;
                    var list2 = battle_manager.GetMemberList(_type, true, false, true, false);
                    checkJobFlag(ref list2, _iparam0);
                    list2.ForEach((cb) => {
                        // A lower ratio replaces the current pick. On a tie, the ally further
                        // along the facing direction wins: smaller x for players, larger x for
                        // enemies. For example, two players at 30% standing at x 2 and x 1 give
                        // the one at x 1.
                        bool next = (tgt == null);
                        float hp = cb._param.hp * cb._param.inv_hpMax;
                        if(!next && hp < minRate) { next = true; }
                        if(!next && hp == minRate) {
                            //	偏差処理
                            if (_type == eCharaType.PLAYER) {
                                if (cb._transform.position.x < tgt._transform.position.x) { next = true; }
                            } else if (_type == eCharaType.ENEMY) {
                                if (cb._transform.position.x > tgt._transform.position.x) { next = true; }
                            }
                        }
                        if (next) {
                            tgt = cb;
                            minRate = hp;
                        }
                    });
                    if (tgt != null) {
                        healTargetList.Add(tgt);
                    }
                    break;
            }

            //	回復してパラメータ変更
            var param = _attacker._param;
            long heal_skillflag = _skillflag;
            // For the modes that restore HP, an ArtsHealFlag ability can OR its flag into the heal
            // flag on a roll below param0. The roll is made once per cast and shared by all
            // targets.
            if (mode == bhSkill.eHealMode.Life || mode == bhSkill.eHealMode.LifeAndSupport_Attack || mode == bhSkill.eHealMode.LifeAndSupport_Defense) {
                skillParameter ability = param.GetAbility(ABILITY_TYPE.ArtsHealFlag);
                if (ability != null && UnityEngine.Random.Range(0.0f, 1.0f) < ability.param0) {
                    heal_skillflag |= ability.flag;
                }
            }

            // Each mode uses the skill parameters differently. Life heals floor(base ×
            // skillparam1). Support and Addition scale the attack and guard rates by chain rate
            // and put the flag in different argument slots. Shield gives skillparam1 × chain rate
            // with (int)skillparam2. The LifeAndSupport modes heal and then add a single buff.
            healTargetList.ForEach((chr) => {
                switch (mode) {
                    case bhSkill.eHealMode.Life:
                        float basic_skill_attack = getBasicSkillAttack();
                        int atk_val = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
                        chr.Heal(atk_val, heal_skillflag, true, _attacker);
                        //--------------------------------
                        //	意味合い特殊攻撃
                        //	期間内、攻め、守りアップ
                        //--------------------------------
                        if (skill_type == SKILL_TYPE.HEAL_WEAK) {
                            // HEAL_WEAK adds an attack and guard buff for skillparam4 only when
                            // either rate is non-zero.
                            if (Mathf.Abs(_skillparam2) > float.Epsilon || Mathf.Abs(_skillparam3) > float.Epsilon) {
                                chr._charaStatus.SetSupport(_attacker, _skillparam2, _skillparam3, 0, 0, 0.0f, 0.0f, 0, 0, _skillparam4);
                            }
                        }
                        break;
                    case bhSkill.eHealMode.Support:
                        // In Support mode skillparam3 is the duration, and skillparam4 and
                        // skillparam5 fill further support slots.
                        chr._charaStatus.SetSupport(_attacker, _skillparam1 * _skillChainRate, _skillparam2 * _skillChainRate, heal_skillflag, 0, 0.0f, 0.0f, _skillparam4, _skillparam5, _skillparam3);
                        break;
                    case bhSkill.eHealMode.Addition:
                        chr._charaStatus.SetSupport(_attacker, _skillparam1 * _skillChainRate, _skillparam2 * _skillChainRate, 0, heal_skillflag, 0.0f, 0.0f, 0.0f, 0.0f, _skillparam3);
                        break;
                    case bhSkill.eHealMode.Shield:
                        chr._charaStatus.SetShield(_skillparam1 * _skillChainRate, heal_skillflag, (int)_skillparam2);
                        break;
                    case bhSkill.eHealMode.LifeAndSupport_Attack: {
                            float basic_attack = getBasicSkillAttack();
                            int heal_val = Mathf.FloorToInt(basic_attack * _skillparam1);
                            chr.Heal(heal_val, heal_skillflag, true, _attacker);
                            chr._charaStatus.SetSupport(_attacker, _skillparam2, 0, 0, 0, 0.0f, 0.0f, 0, 0, _skillparam3);
                        }
                        break;
                    case bhSkill.eHealMode.LifeAndSupport_Defense: {
                            float basic_attack = getBasicSkillAttack();
                            int heal_val = Mathf.FloorToInt(basic_attack * _skillparam1);
                            chr.Heal(heal_val, heal_skillflag, true, _attacker);
                            chr._charaStatus.SetSupport(_attacker, 0, _skillparam2, 0, 0, 0.0f, 0.0f, 0, 0, _skillparam3);
                        }
                        break;
                    case bhSkill.eHealMode.LifeAndSupport_Strength: {
                            float basic_attack = getBasicSkillAttack();
                            int heal_val = Mathf.FloorToInt(basic_attack * _skillparam1);
                            chr.Heal(heal_val, heal_skillflag, true, _attacker);
                            chr._charaStatus.SetSupport(_attacker, _skillparam2, _skillparam3, 0, 0, 0.0f, 0.0f, 0, 0, _skillparam4);
                        }
                        break;
                }
            });

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    /// <summary>
    /// Enemy-only summon. Three pairs of parameters, (1,2), (3,4) and (5,6), each give a summon id
    /// and a cell mask, and every set bit of a mask spawns that enemy at the matching ground cell.
    /// Other attackers only set the flags.
    /// </summary>
    internal void Exec_SUMMON(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            if (_attacker._type == eCharaType.ENEMY) {
                //	スキルパラメータ取得
                int summonId0 = (int)skillparam1;
                int cellMask0 = (int)skillparam2;
                // The loop stops as soon as the remaining mask is zero or every cell of the grid
                // has been checked.
                for (int i = 0; cellMask0 != 0 && i < GroundManager.groundWidth * GroundManager.groundDepth; ++i) {
                    int cellBit = cellMask0 & 1;
                    cellMask0 >>= 1;
                    if (cellBit != 0) {
                        // Bit i maps row-major onto the grid. With a width of 5, bit 7 gives
                        // column 2 in depth row 1.
                        int gx = i % GroundManager.groundWidth;
                        int gz = i / GroundManager.groundWidth;
                        Vector3 pos = GroundManager.GetPos(gx, gz);
                        CharaBehavior chara = EnemyManager.Get().GenerateSummonEnemy(summonId0);
                        if (chara != null) {
                            chara._transform.position = pos;
                        }
                    }
                }
                int summonId1 = (int)skillparam3;
                int cellMask1 = (int)skillparam4;
                for (int i = 0; cellMask1 != 0 && i < GroundManager.groundWidth * GroundManager.groundDepth; ++i) {
                    int cellBit = cellMask1 & 1;
                    cellMask1 >>= 1;
                    if (cellBit != 0) {
                        int gx = i % GroundManager.groundWidth;
                        int gz = i / GroundManager.groundWidth;
                        Vector3 pos = GroundManager.GetPos(gx, gz);
                        CharaBehavior chara = EnemyManager.Get().GenerateSummonEnemy(summonId1);
                        if (chara != null) {
                            chara._transform.position = pos;
                        }
                    }
                }
                int summonId2 = (int)skillparam5;
                int cellMask2 = (int)skillparam6;
                for (int i = 0; cellMask2 != 0 && i < GroundManager.groundWidth * GroundManager.groundDepth; ++i) {
                    int cellBit = cellMask2 & 1;
                    cellMask2 >>= 1;
                    if (cellBit != 0) {
                        int gx = i % GroundManager.groundWidth;
                        int gz = i / GroundManager.groundWidth;
                        Vector3 pos = GroundManager.GetPos(gx, gz);
                        CharaBehavior chara = EnemyManager.Get().GenerateSummonEnemy(summonId2);
                        if (chara != null) {
                            chara._transform.position = pos;
                        }
                    }
                }
            }

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    internal void Exec_DAMAGED_ATTACK(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            //	消費hpおよび攻撃ダメージ
            eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);
            // Damage and self-damage are based on the attacker's maximum HP rather than
            // getBasicSkillAttack. With hpMax 1000, skillparam1 0.5 and both multipliers 1 the hit
            // is 500, and skillparam3 0.1 costs the attacker 100.
            int basic_skillatk = _attacker._param.hpMax;
            int atkVal = Mathf.FloorToInt(basic_skillatk * _skillparam1 * _skillChainRate * _statusAtk);
            int atkRisk = Mathf.FloorToInt(basic_skillatk * _skillparam3 * _skillChainRate * _statusAtk);
            var target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);

            //	攻撃
            var nearEnemyList = BattleManager.Get().FindNear(
                _attacker, target_type, _skillparam2
                );
            long skill_flag = _skillflag;
            nearEnemyList.ForEach((tgt) => {
                if (tgt.Chara == null) { return; }
                _attacker.Attack(eDamageType.Skill, tgt.Chara, atkVal, 0, skill_flag, null, target_num);
            });

            //	消費hp
            CharaBehavior.AttackOther(eDamageType.Force, _attacker, atkRisk, 0, 0);

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    internal void Exec_DAMAGED_SHOOT(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            //	消費hpおよび攻撃ダメージ
            int basic_skill_attack = _attacker._param.hpMax;
            // Same HP-based formula as DAMAGED_ATTACK, delivered by a bullet with no push. The
            // attacker pays skillparam3 of its HP as Force damage after firing.
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1 * _skillChainRate * _statusAtk);
            int atkRisk = Mathf.FloorToInt(basic_skill_attack * _skillparam3 * _skillChainRate * _statusAtk);

            var param = _attacker._param;

            //	エフェクト名を取得
            string BulletName = BattleEffectManager.Get().getBulletName_ShootNormal(param);

            //	射出
            float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-1.0f) : (1.0f);
            long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
            var target_num = 1;
            if (Constants.GetAttackFlag(skill_flag, ATTACK_FLAG.MULTIHIT)) {
                target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
            }
            GameObject bullet = new GameObject("bullet");
            bullet.transform.parent = BattleManager.Get().Group_Bullet;
            GameObject effectObject = (GameObject)GameObject.Instantiate(Resources.Load("Effect/" + BulletName));
            Bullet col = bullet.AddComponent<Bullet>();
            col.Initialize(effectObject, _attacker, _type, new Vector2(_attacker._param.shotSpeed * dir, 0.0f), atkVal, skill_flag, 0.0f, eDamageType.Skill, true, target_num);

            //  伸びる敵また目の敵用　乱数で行の決定.
            if (_attacker._param.isBigBossType()) {
                Vector3 pos = _attacker._transform.position;
                pos.z = randomLinePosZ();
                col.setPosition(pos);
            }

            //	消費hp
            CharaBehavior.AttackOther(eDamageType.Force, _attacker, atkRisk, 0, 0);

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    /// <summary>
    /// Applies effects only to the attacker: a support with attack rate skillparam1 × chain rate
    /// and the skill flag for skillparam3 seconds, plus a poison built from skillparam2 × chain
    /// rate × status attack.
    /// </summary>
    internal void Exec_DAMAGED_SUPPORT(
    bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            //	ダメージを与えつつ弱体化を付与
            float basic_skill_attack = (_skillparam2 * _skillChainRate * _statusAtk);
            _attacker._charaStatus.SetSupport(_attacker, _skillparam1 * _skillChainRate, 0, _skillflag, 0, 0.0f, 0.0f, 0.0f, 0.0f, _skillparam3);
            // The poison count is skillparam3 / 4.2 truncated, and the same 4.2 is passed
            // alongside it. For example, 10 gives 2 and 12.6 gives 3.
            _attacker._charaStatus.SetPoison((int)(_skillparam3 / 4.2f), basic_skill_attack, 4.2f, 0, true);    // SetSupport【戦闘不能防止】

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    /// <summary>
    /// Rectangle hit in front of the attacker. It reaches skillparam2 forward, is skillparam3 wide
    /// in z, and widens by each target's body radius.
    /// </summary>
    internal void Exec_ATTACK_FRONT(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-1.0f) : (1.0f);

            //	全員ひとくくりに攻撃
            eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);
            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
            var target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);

            var targets = BattleManager.Get().GetMemberList(target_type, true, false, true, false);
            long skill_flag = _skillflag;
            float ppower = _attacker._charaStatus.GetSupportAtkPushPower_near();
            float push_power = _skillparam4;
            Vector3 attaker_pos = _attacker._transform.position;
            targets.ForEach((tgt) => {
                //  矩形判定.
                Vector3 tgt_pos = tgt._transform.position;
                // Multiplying by the facing sign makes a positive value mean in front for both
                // sides.
                float diff_x = (tgt_pos.x - attaker_pos.x) * dir;
                float diff_z = Mathf.Abs(tgt_pos.z - attaker_pos.z);
                float tgt_r = tgt._param.bodyRadius * tgt._param.statusBodyRadius;
                // Example: skillparam2 3, skillparam3 2 and radius 0.5. A target 3.4 ahead and 1.2
                // to the side is hit, since 3.4 ≤ 3.5 and 1.2 ≤ 1.5. One 0.6 behind is not.
                if (
                       (-tgt_r <= diff_x && diff_x <= _skillparam2 + tgt_r)
                    && diff_z <= ((_skillparam3 * 0.5f) + tgt_r)
                ) {
                    _attacker.Attack(eDamageType.Skill, tgt, atkVal, push_power + ppower, skill_flag, null, target_num);
                }
            });

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    //	指定の相手に状態異常となるまでスキル発動
    // 味方後方デバフ。
    internal void Exec_LOCKED_SUPPORT(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq, ref bool _bEndReq
    ) {
        // The request is consumed at once, so every ally except the attacker receives the buff a
        // single time. The buff lasts the attack animation length plus 1 s.
        if (_bAttackReq) {
            _bAttackReq = false;
            //	対象
            var targets = BattleManager.Get().GetMemberList(_type, true, false, true, false);
            // Only allies whose job bit matches iparam0 are buffed when iparam0 is non-zero.
            checkJobFlag(ref targets, _iparam0);
            //	付与する支援効果
            float attack_rate = _skillparam1 * _skillChainRate;
            float gurd_rate = _skillparam2 * _skillChainRate;
            long skill_flag = _skillflag;
            float move = _skillparam4;
            float critical = _skillparam5;
            float atk_speed = _skillparam6;
            targets.ForEach((chr) => {
                if (chr != _attacker) {
                    chr._charaStatus.SetSupport(
                        _attacker, attack_rate, gurd_rate, skill_flag, 0,
                        move, critical, atk_speed, 0.0f,
                        _attacker._animState.length + 1.0f);
                }
            });

            //	SE
            if (!_bSeHit) {
                SoundManager.GetSePlayer().PlaySE("SE_HISSATSU_START_01", _attacker._transform.position, 1.0f, false);
                _bSeHit = true;
            }
        }

        // Runs on every call whether or not a request came in, and asks to end once skillparam3
        // seconds of battle time have passed since the behaviour started.
        if (BattleManager.Get().GetBattleTime() >= _attacker._behaviorTime + _skillparam3) {
            _bEndReq = true;
        }
    }
    internal void Exec_LOCKED_CURSE(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq, ref bool _bEndReq
    ) {
        // Applies every status named in the skill flag to every opponent once, on the first
        // request. Each status lasts the attack animation length plus 1 s.
        if (_bAttackReq) {
            var chara_skill_flag = _skillflag;

            _bAttackReq = false;

            eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);
            var targets = BattleManager.Get().GetMemberList(target_type, true, false, true, false);
            targets.ForEach((chr) => {
                var status = chr._charaStatus;

                //	鉄壁中は処理しない
                if (status.isSteelGuard()) {
                    // Opponents under steel guard are skipped entirely.
                    return;
                }

                //	状態異常対象のスキル耐性フラグ
                var flag = status.GetSupportRegist();

                //	ボスは外道、状態異常完全無効
                if (chr._param.isBigBossType()) {
                    // Big bosses have SILENT and MINIMUM added to their resistance before any
                    // status is applied.
                    flag = Constants.AddAttackFlag(flag, ATTACK_FLAG.SILENT);
                    flag = Constants.AddAttackFlag(flag, ATTACK_FLAG.MINIMUM);
                }
                //	100%状態異常を回避
                var bossAbility = chr._param.GetAbility(ABILITY_TYPE.ExtraGuard);
                // An ExtraGuard ability adds its own flag to the resistance passed to each status
                // call.
                if (bossAbility != null) {
                    flag |= bossAbility.flag;
                }

                // Example: an animation of 3.2 s gives 4.2 s for stop, slow, blind, bone and
                // silent, and (int)(4.2 / 4.2) = 1 for poison and crackup.
                float skilltime = _attacker._animState.length;
                if (Constants.GetAttackFlag(chara_skill_flag, ATTACK_FLAG.FREEZE)) {
                    status.SetStop(skilltime + 1.0f, flag, false);
                }
                if (Constants.GetAttackFlag(chara_skill_flag, ATTACK_FLAG.POISON)) {
                    status.SetPoison((int)((skilltime + 1) / 4.2f), 0.05f, 4.2f, flag, false);  // SetPoison【戦闘不能防止】
                }
                if (Constants.GetAttackFlag(chara_skill_flag, ATTACK_FLAG.CRACKUP)) {
                    status.SetCrackup((int)((skilltime + 1) / 4.2f), 0.05f, 4.2f, flag, false);     // SetPoison【戦闘不能防止】
                }
                if (Constants.GetAttackFlag(chara_skill_flag, ATTACK_FLAG.SLOW)) {
                    status.SetSlow(0.5f, skilltime + 1.0f, flag, false);
                }
                if (Constants.GetAttackFlag(chara_skill_flag, ATTACK_FLAG.BLIND)) {
                    status.SetBlind(skilltime + 1.0f, flag, false);
                }
                if (Constants.GetAttackFlag(chara_skill_flag, ATTACK_FLAG.BONE)) {
                    status.SetBone(skilltime + 1.0f, flag, false);
                }
                if (Constants.GetAttackFlag(chara_skill_flag, ATTACK_FLAG.SILENT)) {
                    status.SetSilent(skilltime + 1.0f, flag, false);
                }
            });

            //	SE
            if (!_bSeHit) {
                SoundManager.GetSePlayer().PlaySE("SE_HISSATSU_START_01", _attacker._transform.position, 1.0f, false);
                _bSeHit = true;
            }
        }

        if (BattleManager.Get().GetBattleTime() >= _attacker._behaviorTime + _skillparam3) {
            _bEndReq = true;
        }
    }

    internal void Exec_REGENERATION(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq, bhSkill.eHealTarget target
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {

            //	対象を決める
            var targetList = BattleManager.Get().GetMemberList(_type, true, false, true, false);
            // Regeneration goes to every ally that passes the job filter, the attacker included.
            checkJobFlag(ref targetList, _iparam0);

            //	回復してパラメータ変更
            var param = _attacker._param;
            long heal_skillflag = _skillflag;
            // The heal flag bonus is rolled once and shared by all targets.
            skillParameter ability = param.GetAbility(ABILITY_TYPE.ArtsHealFlag);
            if (ability != null) {
                float rate = UnityEngine.Random.Range(0.0f, 1.0f);
                if (rate < ability.param0) {
                    heal_skillflag |= ability.flag;
                }
            }

            // skillparam3 is passed as a loop count and skillparam2 as a time, with each heal
            // worth floor(base × skillparam1).
            int loopCount = (int)_skillparam3;
            float basic_skill_attack = getBasicSkillAttack();
            int heal_val = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
            float rgene_time = _skillparam2;
            targetList.ForEach((chr) => {
                chr._charaStatus.SetRegeneration(loopCount, rgene_time, heal_val, heal_skillflag, _attacker);
            });

            _bAttack = true;
            _bAttackReq = false;

            SoundManager.GetSePlayer().PlaySE("SE_MAGIC_CURE_01");
        }
    }

    /// <summary>
    /// Jump forward skillparam2 units, hit on landing, then jump back to the start. It ignores
    /// motionEnd and the request flag and is driven by the jump state alone.
    /// </summary>
    internal void Exec_ATTACK_HIGHJUMP(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq, ref bool _bEndReq
    ) {
        // Runs once per use. It saves the start for the return trip and clamps the landing to the
        // field's x range.
        if (!_initFlag) {

            //	突撃して止まる。
            Transform trans = _attacker._transform;
            float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-_skillparam2) : (_skillparam2);
            Vector3 target_point = trans.position;
            _backPosition = target_point;
            target_point.x += dir;
            float _xMin = GroundManager.GetPosXMin();
            float _xMax = GroundManager.GetPosXMax();
            // Big-boss enemies land at least 1.5 short of the far edge.
            if (_type == eCharaType.ENEMY && _attacker._param.isBigBossType()) {
                _xMax -= 1.5f; // ボスキャラの画像サイズを考慮した値が必要。
            }

            // Example: a player at x 2 with skillparam2 4 aims at -2. If the field starts at -1.5,
            // it lands at -1.5.
            if (target_point.x < _xMin) {
                target_point.x = _xMin;
            } else if (target_point.x > _xMax) {
                target_point.x = _xMax;
            }

            float time = _attacker._animState.length;

            // Airtime is the animation length minus 0.5 s, and the second argument is eight times
            // that length.
            _attacker.setJump(time - 0.5f, time * 8.0f, ref target_point);
            _initFlag = true;
        }

        //	ターゲット決定
        if (!_attacker.isJump() && !_bAttack) {
            // Reached on the first frame after landing. The hit uses the same rules as the dash,
            // including once-per-character MULTIHIT.
            Transform trans = _attacker._transform;
            if (!_bAttack) {
                _attacker._isLastNormalAttack = true;
                if (_attacker._nearEnemyList.Count > 0) {
                    float basic_skill_attack = getBasicSkillAttack();
                    int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
                    long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
                    float ppower = _attacker._charaStatus.GetSupportAtkPushPower_near();
                    //	コンボヒットはターゲット全員にかける
                    if (Constants.GetAttackFlag(skill_flag, ATTACK_FLAG.MULTIHIT)) {

                        var target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
                        float push_power = _skillparam3;
                        _attacker._nearEnemyList.ForEach((elm) => {
                            if (elm.Chara == null) { return; }
                            if (_targetList.IndexOf(elm.Chara._index) >= 0) { return; }

                            _attacker.Attack(eDamageType.Skill, elm.Chara, atkVal, push_power + ppower, skill_flag, null, target_num);
                            _targetList.Add(elm.Chara._index);
                        });
                    } else {
                        CharaBehavior targetChara = _attacker._nearEnemyList[0].Chara;
                        if (targetChara != null) {
                            _attacker.Attack(eDamageType.Skill, targetChara, atkVal, _skillparam3 + ppower, skill_flag);
                        }
                    }
                    // Strong shake when anyone was in reach on landing and a light one otherwise.
                    CameraManager.Get().SetShake(1.0f, 1.0f);
                } else {
                    CameraManager.Get().SetShake(1.0f, 0.2f);
                }
                _bAttack = true;

                // Return jump of 0.5 s. The next landing with _bAttack set takes the branch below.
                _attacker.setJump(0.5f, 1.0f, ref _backPosition);
            }
        }

        //	純粋なジャンプ
        else if (!_attacker.isJump()) {
            // Only the landing after the return jump has _bAttack already set, so only that
            // landing ends the skill.
            if (_bAttack) {
                _bEndReq = true;
            }
        }
    }

    /// <summary>
    /// Heals every other ally on a fixed interval while the skill lasts, and asks to end after
    /// skillparam3 seconds of battle time since the behaviour started. It runs regardless of the
    /// motion and request flags.
    /// </summary>
    internal void Exec_LOCKED_HEAL(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq, ref bool _bEndReq
        , ref bool bSoundTiming
    ) {

        // The first heal fires on the first call because the counter starts at 0. After that it
        // fires every skillparam2 seconds, for example at 0, 1, 2 and 3 s for an interval of 1.
        _timeCounter -= BattleManager.GetDeltaTime();
        if (_timeCounter <= 0.0f) {
            _timeCounter = _skillparam2;
            // Signals the caller on each healing frame so a sound can be played there.
            bSoundTiming = true;

            //	HP
            var param = _attacker._param;
            long heal_skillflag = _skillflag;
            skillParameter ability = param.GetAbility(ABILITY_TYPE.ArtsHealFlag);
            if (ability != null) {
                float rate = UnityEngine.Random.Range(0.0f, 1.0f);
                if (rate < ability.param0) {
                    heal_skillflag |= ability.flag;
                }
            }

            // The heal flag bonus is re-rolled on every interval, not once per use.
            var targetList = BattleManager.Get().GetMemberList(_type, true, false, true, false);
            checkJobFlag(ref targetList, _iparam0);
            float basic_skill_attack = getBasicSkillAttack();
            int heal_val = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
            targetList.ForEach((chr) => {
                if (chr != _attacker) {
                    chr.Heal(heal_val, heal_skillflag, true, _attacker);
                }
            });
        }

        //	累積ダメージのであたってるものだけ終了したらスキル。
        if (BattleManager.Get().GetBattleTime() >= _attacker._behaviorTime + _skillparam3) {
            _bEndReq = true;
        }
    }

    /// <summary>
    /// Schedules one area strike ahead of the attacker on the first call, without waiting for
    /// motion end. It sets _bAttack but leaves the request flag.
    /// </summary>
    internal void Exec_FALL_AREA(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }

        //	初期化	攻撃する位置決め
        if (!_initFlag) {
            // Setup runs once, and _bAttack then blocks any further calls.
            _attacker._isLastNormalAttack = true;
            BattleParam param = _attacker._param;
            _initFlag = true;
            int effectFlag = param.effectFlag;
            //	属性上書き
            string effName = getAirStrike_MagicEffName(effectFlag);

            // The point is skillparam3 ahead, toward negative x for players, clamped to the field.
            float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-_skillparam3) : (_skillparam3);
            Vector3 target_point = _attacker._transform.position;
            target_point.x += dir;
            float _xMin = GroundManager.GetPosXMin();
            float _xMax = GroundManager.GetPosXMax();

            if (target_point.x < _xMin) {
                target_point.x = _xMin;
            } else if (target_point.x > _xMax) {
                target_point.x = _xMax;
            }

            var target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
            // Radius, shape and damage are read later inside AirAreaStrike, after its delay.
            _attacker.StartCoroutine(AirAreaStrike(target_point, 0.0f, effName, target_num));

            _bAttack = true;
        }
    }

    /// <summary>
    /// Rain of arrows on a strip ahead. The aim point is skillparam2 in front, at the field's z
    /// centre, clamped on x. Each opponent near that strip gets a staggered air strike, and three
    /// effect-only strikes are added down the strip.
    /// </summary>
    internal void Exec_SHOOT_FRONT(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            long atkFlag = Constants.AddAttackFlag(_skillflag, ATTACK_FLAG.ISAIRSTRIKE);
            float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-1.0f) : (1.0f);

            //	ターゲットにする場所を決める。
            eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);
            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
            float front_dist = ((int)_type == (int)eCharaType.PLAYER) ? (-_skillparam2) : (_skillparam2);
            Vector3 target_point = _attacker._transform.position;
            target_point.x += front_dist;
            float _zMin = GroundManager.GetPosZMin();
            float _zMax = GroundManager.GetPosZMax();
            // Centring on z lets the strip cover the depth rows evenly rather than only the
            // attacker's row.
            target_point.z = (_zMin + _zMax) * 0.5f;
            float _xMin = GroundManager.GetPosXMin();
            float _xMax = GroundManager.GetPosXMax();
            if (target_point.x < _xMin) {
                target_point.x = _xMin;
            } else if (target_point.x > _xMax) {
                target_point.x = _xMax;
            }


            var targetList = BattleManager.Get().GetMemberList(target_type, true, false, true, false);
            float delay_time = 0.0f;
            float push_power = _skillparam3;
            //	スキルで指定されてる属性
            int effectFlag = _attacker._param.effectFlag;
            string effName = getAirStrike_ArrowEffName(_attacker._param);
            var target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
            targetList.ForEach((tgt) => {
                //	矩形判定
                var tgtPos = tgt._transform.position;
                float difx = Mathf.Abs(tgtPos.x - target_point.x);
                float difz = Mathf.Abs(tgtPos.z - target_point.z);
                // Half the scaled body radius is used as the allowance here, not the full radius.
                float tgt_r = tgt._param.bodyRadius * tgt._param.statusBodyRadius * 0.5f;
                // The strip's half-depth is 0.75 per depth row. With 3 rows a target within 2.25 +
                // allowance of the centre in z, and within 0.75 + allowance in x, is struck.
                float sizex = (float)(GroundManager.groundDepth);
                if (difx < (tgt_r + 0.75f) && difz < (tgt_r + ((1.5f * sizex) * 0.5f))) {
                    _attacker.StartCoroutine(AirStrike(tgt, atkVal, atkFlag, push_power, delay_time, effName, target_num));
                    // Each hit starts 0.07 s after the previous one, so the rain sweeps across the
                    // targets.
                    delay_time += 0.07f;
                }
            });

            //	エフェクトだけのを出す。
            Vector3 pos = new Vector3(target_point.x, target_point.y - 0.5f, target_point.z - 1.0f);
            // Effect-only strikes follow the last real one at 0.1 s intervals, at z offsets of -1,
            // -2.5 and +0.5 from the centre, 0.5 lower.
            _attacker.StartCoroutine(AirStrikePosition(pos, effectFlag, delay_time, effName));
            delay_time += 0.10f;
            pos = new Vector3(target_point.x, target_point.y - 0.5f, target_point.z - 1.0f - 1.5f);
            _attacker.StartCoroutine(AirStrikePosition(pos, effectFlag, delay_time, effName));
            delay_time += 0.10f;
            pos = new Vector3(target_point.x, target_point.y - 0.5f, target_point.z - 1.0f + 1.5f);
            _attacker.StartCoroutine(AirStrikePosition(pos, effectFlag, delay_time, effName));

            _bAttack = true;
            _bAttackReq = false;
        }

    }

    /// <summary>
    /// Strikes the ground cells selected by the skillparam2 bitmask. Opponents standing on a
    /// selected cell get an air strike, and selected cells with nobody on them get an effect-only
    /// strike.
    /// </summary>
    internal void Exec_SNIPE_AREA(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            long atkFlag = Constants.AddAttackFlag(_skillflag, ATTACK_FLAG.ISAIRSTRIKE);
            float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-1.0f) : (1.0f);

            //	ターゲットにする場所を決める。
            eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);
            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);

            var targetList = BattleManager.Get().GetMemberList(target_type, true, false, true, false);
            float delay_time = 0.0f;
            float push_power = _skillparam3;
            // Cell bits are row-major: bit = row × groundWidth + column.
            int area = (int)_skillparam2;
            int hit_area = 0;
            //	スキルで指定されてる属性
            int effectFlag = _attacker._param.effectFlag;
            //	选択线宽箭矢强化剑
            string effName = string.Empty;
            // skillparam4 chooses the rain style: 0 arrow, 1 slash, 2 spear.
            int atype = (int)_skillparam4;
            if (atype == 0) {
                effName = getAirStrike_ArrowEffName(_attacker._param);
            } else if (atype == 1) {
                effName = getAirStrike_SlashEffName(effectFlag);
            } else if (atype == 2) {
                effName = getAirStrike_SpearEffName(effectFlag);
            }
            var target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
            targetList.ForEach((tgt) => {
                //	属性に合致してるか
                bool check = false;
                var tgtPos = tgt._transform.position;
                // The target's world position is converted to a grid cell to test against the
                // mask.
                int gx = GroundManager.GetGroundX(tgtPos.x);
                int gz = GroundManager.GetGroundZ(tgtPos.z);
                // Example: with a width of 5, a target in column 1 of depth row 2 maps to bit 11.
                int linebit = gz * GroundManager.groundWidth + gx;
                // A hit also records its cell in hit_area, so occupied cells are excluded from the
                // effect-only pass.
                if ((((1 << linebit) & area)) != 0) {
                    hit_area |= (1 << (linebit & 31));
                    check = true;
                }
                //	ヒットしたので射出
                if (check) {
                    _attacker.StartCoroutine(AirStrike(tgt, atkVal, atkFlag, push_power, delay_time, effName, target_num));
                    delay_time += 0.05f;
                }
            });

            //	スキルで指定されてる場所に攻撃当たらない場所にエフェクトだけ出す
            for (int i = area ^ hit_area, nFLoop = 0; i != 0 && nFLoop < GroundManager.groundWidth * GroundManager.groundDepth; i >>= 1, nFLoop++) {
                // The loop walks the cells of area ^ hit_area, which are the selected cells where
                // nobody was hit, one bit at a time. It stops when no bits remain or after the
                // grid's cell count, and each set bit gets an effect 0.03 s after the previous
                // one.
                int and = i & 1;
                if (and != 0) {
                    int gx = nFLoop % GroundManager.groundWidth;
                    int gz = nFLoop / GroundManager.groundWidth;
                    Vector3 pos = GroundManager.GetPos(gx, gz);
                    _attacker.StartCoroutine(AirStrikePosition(pos, effectFlag, delay_time, effName));
                    delay_time += 0.03f;
                }
            }

            _bAttack = true;
            _bAttackReq = false;
        }

    }

    internal void Exec_STEEL_GUARD(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq, ref bool _bEndReq
    ) {
        if (_bAttack) { return; }

        if (motionEnd || _bAttackReq) {
            // The guard lasts skillparam3 × chain rate seconds. A non-zero skillparam2 applies it
            // to every ally instead of only the attacker.
            float steel_time = _skillparam3 * _skillChainRate;
            bool isParty = ((int)_skillparam2 != 0) ? (true) : (false);

            //	戦術画面スキル効果時間
            if (isParty) {
                var charaList = BattleManager.Get().GetMemberList(_type, true, false, true, false);
                charaList.ForEach((cb) => {
                    cb._charaStatus.SetSteelGuard(steel_time);
                });
            } else {
                _attacker._charaStatus.SetSteelGuard(steel_time);
            }

            _bAttack = true;
            _bAttackReq = false;
            // The skill ends on the same call that applies the guard.
            _bEndReq = true;
        }
    }

    internal void Exec_SHOOT_CURSE(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            //	ダメージ値
            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);

            //	とりあえずのエフェクト設定。
            var param = _attacker._param;

            //	エフェクト名を取得
            string BulletName = BattleEffectManager.Get().getBulletName_ShootNormal(param);

            float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-1.0f) : (1.0f);
            GameObject bullet = new GameObject("bullet");
            bullet.transform.parent = BattleManager.Get().Group_Bullet;
            GameObject effectObject = (GameObject)GameObject.Instantiate(Resources.Load("Effect/" + BulletName));
            Bullet col = bullet.AddComponent<Bullet>();
            // CURSE is added after the MULTIHIT roll, so a shot can carry both flags.
            long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
            skill_flag = Constants.AddAttackFlag(skill_flag, ATTACK_FLAG.CURSE);
            var target_num = 1;
            if (Constants.GetAttackFlag(skill_flag, ATTACK_FLAG.MULTIHIT)) {
                target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
            }
            // A plain bullet with no push. The status effects come from the CURSE flag.
            col.Initialize(effectObject, _attacker, _type, new Vector2(param.shotSpeed * dir, 0.0f), atkVal, skill_flag, 0.0f, eDamageType.Skill, true, target_num);

            if (_attacker._param.isBigBossType()) {
                Vector3 pos = _attacker._transform.position;
                pos.z = randomLinePosZ();
                col.setPosition(pos);
            }

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    /// <summary>
    /// Melee hit that also adds CURSE. It uses the same targeting as ATTACK_NORMAL, but push is
    /// only the support bonus.
    /// </summary>
    internal void Exec_ATTACK_CURSE(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            //	ターゲット決定
            if (_attacker._nearEnemyList.Count > 0) {
                float basic_skill_attack = getBasicSkillAttack();
                int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);

                //	状態異常付与
                long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
                // CURSE is added after the MULTIHIT roll, so both can apply together.
                skill_flag = Constants.AddAttackFlag(skill_flag, ATTACK_FLAG.CURSE);
                float ppower = _attacker._charaStatus.GetSupportAtkPushPower_near();
                //	コンボヒットはターゲット全員にかける
                if (Constants.GetAttackFlag(skill_flag, ATTACK_FLAG.MULTIHIT)) {

                    var target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
                    _attacker._nearEnemyList.ForEach((elm) => {
                        if (elm.Chara == null) { return; }
                        _attacker.Attack(eDamageType.Skill, elm.Chara, atkVal, ppower, skill_flag, null, target_num);
                    });
                } else {
                    CharaBehavior targetChara = GetTargetEnemy(_attacker);
                    if (targetChara != null) {

                        var dif = targetChara._transform.position.x - _attacker._transform.position.x;
                        if ((UnityEngine.Mathf.Abs(dif) > 0.01f)) {
                            _attacker._charaMat.SetDirection((dif < 0.0f) ? (eCharaType.PLAYER) : (eCharaType.ENEMY));
                        }
                        _attacker.Attack(eDamageType.Skill, targetChara, atkVal, ppower, skill_flag);
                    }
                }
            }

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    internal void Exec_SHOOT_SET(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);

            var param = _attacker._param;

            float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-1.0f) : (1.0f);

            int effectFlag = param.effectFlag;
            string BulletName = "Prefab/BtEffect_NM_MagicFloating";
            //	移動はしないのでサイズを考慮せず。
            float offset_distance = ((int)_type == (int)eCharaType.PLAYER) ? (-_skillparam2) : (_skillparam2);
            // The bullet starts at the front edge of the attacker's body, while its destination
            // was measured from the body centre.
            float object_offset = ((int)_type == (int)eCharaType.PLAYER) ? (-param.bodyRadius * param.statusBodyRadius) : (param.bodyRadius * param.statusBodyRadius);
            // Big bosses move both ends of the path to a random lane.
            Vector3 pos_0 = _attacker._transform.position;
            if (_attacker._param.isBigBossType()) {
                pos_0.z = randomLinePosZ();
            }
            // The destination is skillparam2 ahead of the centre. It is computed before the start
            // is shifted, so the path length is skillparam2 minus the body radius.
            Vector3 pos_1 = new Vector3(pos_0.x + offset_distance, pos_0.y, pos_0.z);
            pos_0.x += object_offset;

            // The expand size is 1.5 times the reach. For example, a reach of 4 gives 6.
            float ExpandSize = _skillparam2 * 1.5f;
            //	もしスキル効果上書き属性欲しい時は指定に
            long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
            GameObject bullet = new GameObject("bullet");
            bullet.transform.parent = BattleManager.Get().Group_Bullet;
            GameObject effectObject = (GameObject)GameObject.Instantiate(Resources.Load("Effect/" + BulletName));
            FloatingBullet col = bullet.AddComponent<FloatingBullet>();
            //	永続系の効果だから吹っ飛ばしは少なめに設定する
            float push_power = 1.5f * _skillChainRate;
            // skillparam3 is passed straight to the floating bullet along with both endpoints.
            col.Initialize(effectObject, _attacker, _type, new Vector2(param.shotSpeed * dir, 0.0f), atkVal, skill_flag, push_power, eDamageType.Skill, pos_0, pos_1, _skillparam3, ExpandSize);

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    internal void Exec_MAGIC_CIRCLE(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);

            //	エフェクト名を取得
            GameObject obj = BattleEffectManager.getBullet_MAGIC_CIRCLE(_attacker._param);

            float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-1.0f) : (1.0f);
            long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
            // The magic-circle flag is added so these hits can be told apart from other attacks.
            skill_flag = Constants.AddAttackFlag(skill_flag, ATTACK_FLAG.ISMAGICCIRCLE);      // 防御バリア回避用
            // skillparam2 gives the number of bits to create, at least 1.
            int createNum = (int)_skillparam2;
            if (createNum <= 0) { createNum = 1; }

            //	突撃中に着弾しないと消えるので
            if (_attacker.BitBulletCtrl != null) {
                // An existing controller first releases the bits it already holds before new ones
                // are queued.
                _attacker.BitBulletCtrl.throwBitBullet();
            }

            // A controller is created only when the attacker has none after the release. It moves
            // at skillparam3 along the facing direction and takes skillparam4 and skillparam5 as
            // its timing values.
            if (_attacker.BitBulletCtrl == null) {
                GameObject bitBulletCtrlObject = new GameObject("bitBulletCtrl");
                BitBulletCtrl ctrl = bitBulletCtrlObject.AddComponent<BitBulletCtrl>();
                float release = _skillparam4;	//	召喚までの時間
                float delayMax = _skillparam5; ;	//	召喚するまでの最大間隔
                ctrl.initialize(_attacker, new Vector2(_skillparam3 * dir, 0.0f), release, delayMax, 180);
                bitBulletCtrlObject.transform.parent = BattleManager.Get().Group_Bullet;
                _attacker.BitBulletCtrl = ctrl;
            }

            // Each bit gets its own copy of the chosen effect object and joins the attacker's
            // controller.
            for (int i = 0; i < createNum; ++i) {
                GameObject bullet = new GameObject("bullet");
                bullet.transform.parent = BattleManager.Get().Group_Bullet;
                BitBullet ibul = bullet.AddComponent<BitBullet>();
                GameObject effectObject = (GameObject)GameObject.Instantiate(obj);
                ibul.Initialize(effectObject, _attacker, _type, atkVal, skill_flag, 0.0f, eDamageType.Skill);
                _attacker.BitBulletCtrl.addBitBullet(ibul);
            }

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    /// <summary>
    /// Breath attack. skillparam3 chooses a horizontal sweep (0) or a vertical one. skillparam4
    /// picks the row or column: 0 lets the code choose, and n means row n - 1 or n columns ahead.
    /// </summary>
    internal void Exec_ATTACK_BREATH(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            //	判別が入ってるので最後に計算。
            int mode = (int)_skillparam3;
            // Both values are truncated to integers.
            int pos = (int)_skillparam4;
            if (mode == 0) {
                //	横薙ぎ
                int destLine = 0;

                //	指示無し
                if (pos == 0) {
                    //	ランダム指示
                    destLine = randomLine();
                } else {
                    // Example: pos 2 targets depth row 1. Out-of-range rows are clamped just
                    // below.
                    destLine = pos - 1;
                }

                //	クランプ
                if (destLine < 0) {
                    destLine = 0;
                } else if (destLine >= GroundManager.groundDepth) {
                    destLine = GroundManager.groundDepth - 1;
                }

                _attacker.StartCoroutine(BombLineH(destLine));

            } else {
                //	縦薙ぎ
                int destRow_a = 0;
                // By default the whole width is allowed. The branches below narrow it to columns
                // in front of the attacker or the boss line.
                int destRow_b = GroundManager.groundWidth - 1;

                //	指示無し
                if (pos == 0) {

                    // With pos 0, the column is random among those ahead. For a player in column
                    // 5, that is columns 0 to 4. For an enemy, it is every column after its own.
                    bool next = false;
                    //	伸びる敵なら自身の位置無視
                    if (_attacker._param.isBigBossType()) {
                        // Big bosses measure from the boss line when it is positive, rather than
                        // from their own position.
                        float boss_line = BattleManager.Get().GetBossLine();
                        if (boss_line > 0.0f) {
                            int target_line = GroundManager.GetGroundX(boss_line);
                            if ((int)_type == (int)eCharaType.PLAYER) {
                                destRow_b = target_line - 1;
                            } else {
                                destRow_a = target_line + 1;
                            }
                            next = true;
                        }
                    }

                    if(!next) {
                        //	自分の後ろか
                        Vector3 pos3 = _attacker._transform.position;
                        int row = GroundManager.GetGroundX(pos3.x);
                        if ((int)_type == (int)eCharaType.PLAYER) {
                            destRow_b = row - 1;
                        } else {
                            destRow_a = row + 1;
                        }
                    }
                } else {

                    //	伸びる敵なら自身の位置無視
                    bool next = false;
                    if (_attacker._param.isBigBossType()) {
                        float boss_line = BattleManager.Get().GetBossLine();
                        if (boss_line > 0.0f) {
                            int target_line = GroundManager.GetGroundX(boss_line);
                            if ((int)_type == (int)eCharaType.PLAYER) {
                                // With a given pos, the column is exactly pos cells ahead. A
                                // player in column 5 with pos 2 gets column 3.
                                destRow_b = target_line - (1 + ((pos - 1)));
                                destRow_a = destRow_b;
                            } else {
                                destRow_a = target_line + (1 + ((pos - 1)));
                                destRow_b = destRow_a;
                            }
                            next = true;
                        }
                    }

                    if (!next) {
                        //	指示有り
                        Vector3 pos3 = _attacker._transform.position;
                        int row = GroundManager.GetGroundX(pos3.x);
                        if ((int)_type == (int)eCharaType.PLAYER) {
                            destRow_b = row - (1 + ((pos - 1)));
                            destRow_a = destRow_b;
                        } else {
                            destRow_a = row + (1 + ((pos - 1)));
                            destRow_b = destRow_a;
                        }
                    }
                }

                //	クランプ
                if (destRow_a < 0) {
                    // Both ends are clamped to the grid before the draw. A player already in
                    // column 0 then gets column 0.
                    destRow_a = 0;
                } else if (destRow_a >= GroundManager.groundWidth) {
                    destRow_a = GroundManager.groundWidth - 1;
                }

                if (destRow_b < 0) {
                    destRow_b = 0;
                } else if (destRow_b >= GroundManager.groundWidth) {
                    destRow_b = GroundManager.groundWidth - 1;
                }

                //	ランダムライン
                int destRow = UnityEngine.Random.Range(destRow_a, destRow_b + 1);
                // The integer form of Random.Range excludes its upper bound, so adding 1 makes
                // destRow_b reachable.
                _attacker.StartCoroutine(BombLineV(destRow));
            }

            _bAttack = true;
            _bAttackReq = false;
        }
    }

    internal void Exec_ARMOR_BREAK(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq, ref bool _bEndReq
    ) {
        // Four steps: a first strike that records its targets, a 1 s wait, a second strike around
        // each recorded target, and a 0.3 s wait before ending. Any step number above 2 runs the
        // final wait.
        switch (_skillStatus) {
            case 0:
                // Step 0 waits for the motion to end or a request before striking.
                if (motionEnd || _bAttackReq) {

                    //	ターゲット決定
                    if (_attacker._nearEnemyList.Count > 0) {
                        float basic_skill_attack = getBasicSkillAttack();
                        int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
                        long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
                        float ppower = _attacker._charaStatus.GetSupportAtkPushPower_near();
                        //	コンボヒットはターゲット全員にかける
                        if (Constants.GetAttackFlag(skill_flag, ATTACK_FLAG.MULTIHIT)) {

                            var target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
                            _attacker._nearEnemyList.ForEach((elm) => {
                                if (elm.Chara == null) { return; }
                                _attacker.Attack(eDamageType.Skill, elm.Chara, atkVal, ppower, skill_flag, null, target_num);
                                _targetBehaviorList.Add(elm.Chara);
                            });
                        } else {
                            CharaBehavior targetChara = GetTargetEnemy(_attacker);
                            if (targetChara != null) {
                                _attacker.Attack(eDamageType.Skill, targetChara, atkVal, ppower, skill_flag);
                                _targetBehaviorList.Add(targetChara);
                            }
                        }
                        // One second passes before the second strike.
                        _timeCounter = 1.0f;     // 終了演出待ち時間
                        _skillStatus++;
                    }

                    // When nobody was struck, the skill ends. Step 10000 falls into the final
                    // wait, whose timer has already run out.
                    if (_targetBehaviorList.Count <= 0) {
                        _bEndReq = true;
                        _skillStatus = 10000;
                    }
                }
                break;
            case 1:
                _timeCounter -= BattleManager.GetDeltaTime();
                if (_timeCounter <= 0.0f) {
                    _timeCounter = 0.0f;     // 終了演出待ち時間
                    _skillStatus++;
                }
                break;
            // The second strike runs on the first call after the wait, with damage from
            // skillparam2 and push from skillparam5.
            case 2:
                // Marked as the last normal attack here, not during the first strike.
                _attacker._isLastNormalAttack = true;
                {
                    //	ターゲット決定
                    long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);

                    float basic_skill_attack = getBasicSkillAttack();
                    int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam2);
                    float push_power = _skillparam5;

                    int effectFlag = _attacker._param.effectFlag;
                    string effName = "Prefab/BtEffect_SP_Shoutei_Nml";
                    if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.ICE)) {
                        effName = "Prefab/BtEffect_SP_Shoutei_Ice";
                    } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.FIRE)) {
                        effName = "Prefab/BtEffect_SP_Shoutei_Fire";
                    } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.POISON)) {
                        effName = "Prefab/BtEffect_SP_Shoutei_Poison";
                    } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.BLIND)) {
                        effName = "Prefab/BtEffect_SP_Shoutei_Dark";
                    } else if (Constants.GetEffectFlag(effectFlag, EFFECT_FLAG.SLOW)) {
                        effName = "Prefab/BtEffect_SP_Shoutei_Slow";
                    }

                    float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-1.0f) : (1.0f);
                    eCharaType target_type = ((int)_type == (int)eCharaType.PLAYER) ? (eCharaType.ENEMY) : (eCharaType.PLAYER);
                    var tgtList = BattleManager.Get().GetMemberList(target_type, true, false, true, false);
                    float width = _skillparam3;
                    float height = _skillparam4;
                    // Each recorded target is the source of a rectangle that starts at its front
                    // edge and extends skillparam3 further along the attacker's facing,
                    // skillparam4 deep in z.
                    _targetBehaviorList.ForEach((target) => {
                        if(target == null) { return; }

                        Vector3 t_pos = target._transform.position;
                        // The rectangle begins at the target's body edge on the side away from the
                        // attacker.
                        t_pos.x += dir * (target._param.bodyRadius * target._param.statusBodyRadius);
                        tgtList.ForEach((tgt) => {
                            //	既に命中済みのキャラがいたら除外
                            if (_targetBehaviorList.Contains(tgt)) { return; }

                            var tgtPos = tgt._transform.position;
                            float tgt_r = tgt._param.bodyRadius * tgt._param.statusBodyRadius * 0.5f;

                            // A target counts if its centre is within half its scaled body radius
                            // of either edge, or lies between the edges. The same rule is then
                            // applied on z.
                            float l = t_pos.x;
                            float lt = Mathf.Abs(tgtPos.x - l);
                            if (lt > tgt_r) {
                                float r = t_pos.x + (dir * width);
                                float rt = Mathf.Abs(tgtPos.x - r);
                                if (rt > tgt_r) {
                                    //	左右の距離のうち片方があたり判定内の可能性
                                    float max = Mathf.Max(l, r);
                                    float min = Mathf.Min(l, r);
                                    if (!(max >= tgtPos.x && min <= tgtPos.x)) {
                                        return;
                                    }
                                }
                            }
                            float t = t_pos.z + (height * 0.5f);
                            float tt = Mathf.Abs(tgtPos.z - t);
                            if (tt > tgt_r) {
                                float b = t_pos.z - (height * 0.5f);
                                float bt = Mathf.Abs(tgtPos.z - b);
                                if (bt > tgt_r) {
                                    //	上下の距離のうち片方があたり判定内の可能性
                                    float max = Mathf.Max(t, b);
                                    float min = Mathf.Min(t, b);
                                    if (!(max >= tgtPos.z && min <= tgtPos.z)) {
                                        return;
                                    }
                                }
                            }
                            // Opponents already struck in step 0 are excluded, so they take this
                            // hit only once, below.
                            _attacker.Attack(eDamageType.Skill, tgt, atkVal, push_power, skill_flag);
                        });

                        //	エフェクトだけ出す
                        var effPos = target._transform.position + GroundManager.GetOffsetEffect();
                        BattleEffectManager.Get().SetParticleSystem(true, effName, effPos, Vector3.one);
                        // Each recorded target still alive gets the effect and the same second
                        // hit. Dead targets get only the effect.
                        if (!target.IsAlive()) { return; }
                        _attacker.Attack(eDamageType.Skill, target, atkVal, push_power, skill_flag);
                    });

                }
                // A 0.3 s wait before the end request.
                _timeCounter = 0.3f;
                _skillStatus++;
                break;
            default:
                _timeCounter -= BattleManager.GetDeltaTime();
                if (_timeCounter <= 0.0f) {
                    _timeCounter = 0.0f;
                    _bEndReq = true;
                }
                break;
        }
    }

    /// <summary>
    /// Punch combo. It works like ATTACK_REPEAT with skillparam3 + 1 hits every skillparam2
    /// seconds, except that the final hit uses skillparam4 for damage and skillparam5 for push.
    /// </summary>
    internal void Exec_KNUCKLE_RUSH(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq, ref bool _bEndReq
    ) {

        // Never sets _bAttack. The counters alone stop further hits.
        if (motionEnd || _bAttackReq) {
            _timeCounter -= BattleManager.GetDeltaTime();
            int max = (int)_skillparam3;
            if (_numCounter <= max && _timeCounter <= 0.0f) {
                _timeCounter = _skillparam2;
                _numCounter++;

                if (_numCounter > max) { _attacker._isLastNormalAttack = true; }
                bool bLast = _numCounter > max;
                // A character with no weapon data counts as fist. Only fists override the hit
                // sound: a plain punch, and an uppercut on the final hit.
                WeaponKind weponKind = ((_attacker._param.WeaponParam == null) ? (WeaponKind.FIST) : (_attacker._param.WeaponParam.type));

                //	SE
                if (weponKind == WeaponKind.FIST) {
                    //	SE
                    string sename = "SE_PUNCH3";
                    if (bLast) {
                        sename = "SE_PUNCH_UPPER";
                    }
                    _attacker._damageSE = sename;
                }

                //	ターゲット決定
                float basic_skill_attack = getBasicSkillAttack();
                int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
                float ppower = _attacker._charaStatus.GetSupportAtkPushPower_near();
                float push_power = 0.0f;
                // Earlier hits carry no push beyond the support bonus.
                if (bLast) { atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam4); push_power = _skillparam5; }

                if (_attacker._nearEnemyList.Count > 0) {
                    long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
                    //	コンボヒットはターゲット全員にかける
                    if (Constants.GetAttackFlag(skill_flag, ATTACK_FLAG.MULTIHIT)) {

                        // ターゲット人数(複数ターゲット)とヒット数
                        var target_num = _nSkillTargetNum * max;
                        // With MULTIHIT, every near enemy is hit with a count of _nSkillTargetNum
                        // × max.
                        _attacker._nearEnemyList.ForEach((elm) => {
                            if (elm.Chara == null) { return; }
                            _attacker.Attack(eDamageType.Skill, elm.Chara, atkVal, push_power + ppower, skill_flag, null, target_num);
                        });
                    } else {
                        CharaBehavior targetChara = GetTargetEnemy(_attacker);
                        if (targetChara != null) {

                            var dif = targetChara._transform.position.x - _attacker._transform.position.x;
                            if ((UnityEngine.Mathf.Abs(dif) > 0.01f)) {
                                _attacker._charaMat.SetDirection((dif < 0.0f) ? (eCharaType.PLAYER) : (eCharaType.ENEMY));
                            }
                            // The hit sound override was set only for the duration of these Attack
                            // calls and is cleared right after.
                            _attacker.Attack(eDamageType.Skill, targetChara, atkVal, push_power + ppower, skill_flag, null, max);
                        }
                    }
                }

                //	SEクリア
                _attacker._damageSE = null;
            }
        }
    }

    /// <summary>
    /// Fires a bullet every skillparam2 seconds, skillparam3 + 1 times. It raises the sound signal
    /// on each shot and requests the end right after the final one.
    /// </summary>
    internal void Exec_SHOOT_REPEAT(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
        , ref bool _bEndReq, ref bool bSoundTiming
    ) {
        if (motionEnd || _bAttackReq) {
            _timeCounter -= BattleManager.GetDeltaTime();
            int max = (int)_skillparam3;
            if (_numCounter <= max && _timeCounter <= 0.0f) {
                _timeCounter = _skillparam2;
                _numCounter++;

                if (_numCounter > max) { _attacker._isLastNormalAttack = true; }
                // Tells the caller that a shot went out this frame.
                bSoundTiming = true;
                bool bLast = _numCounter > max;

                //	ターゲット決定
                float basic_skill_attack = getBasicSkillAttack();
                int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);

                //	とりあえずのエフェクト設定。
                var param = _attacker._param;

                //	エフェクト名を取得
                string BulletName = BattleEffectManager.Get().getBulletName_ShootNormal(param);

                float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-1.0f) : (1.0f);
                long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
                var target_num = 1;
                if (Constants.GetAttackFlag(skill_flag, ATTACK_FLAG.MULTIHIT)) {
                    target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
                }
                GameObject bullet = new GameObject("bullet");
                bullet.transform.parent = BattleManager.Get().Group_Bullet;
                GameObject effectObject = (GameObject)GameObject.Instantiate(Resources.Load("Effect/" + BulletName));
                Bullet col = bullet.AddComponent<Bullet>();
                col.Initialize(effectObject, _attacker, _type, new Vector2(_attacker._param.shotSpeed * dir, 0.0f), atkVal, skill_flag, 0.0f, eDamageType.Skill, true, target_num);

                //  伸びる敵また目の敵用　乱数で行の決定.
                if (_attacker._param.isBigBossType()) {
                    Vector3 pos = _attacker._transform.position;
                    pos.z = randomLinePosZ();
                    col.setPosition(pos);
                }

                //	終了リクエスト
                if (bLast) { _bEndReq = true; }
            }
        }

    }

    //	サブ武器の遠隔の半分まで近づいたら終了。
    //	敵に対して吸着エフェクト
    internal void Exec_LOCKED_MAGNET(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq, ref bool _bEndReq
    ) {
        // While the motion has ended or a request is pending, it creates the magnet once and
        // advances it every call. The attacker's body radius is the keep-out distance, skillparam2
        // and skillparam3 are the two strengths and skillparam4 is the target cap.
        if (motionEnd || _bAttackReq) {
            if (!_initFlag) {
                _initFlag = true;
                // iparam0 is forwarded as the job filter for the targets.
                _magnetClass = new MagnetUtil(_attacker._transform, _attacker._param.bodyRadius, _type, _skillparam2, _skillparam3, (int)_skillparam4, _iparam0);
                _magnetClass.Start();
            }

            // The null check covers calls after the duration has already ended the magnet.
            if (_magnetClass != null) {
                _magnetClass.MagnetUpdate();
            }

            //	SE
            if (!_bSeHit) {
                SoundManager.GetSePlayer().PlaySE("SE_HISSATSU_START_01", _attacker._transform.position, 1.0f, false);
                _bSeHit = true;
            }
        }

        //	累積ダメージのであたってるものだけ終了したらスキル。
        if (BattleManager.Get().GetBattleTime() >= _attacker._behaviorTime + _skillparam1) {
            // After skillparam1 seconds since the behaviour started, the lines are destroyed and
            // the end is requested, whatever the motion state.
            if (_magnetClass != null) {
                _magnetClass.End();
                _magnetClass = null;
            }
            _bEndReq = true;
        }
    }

    internal void Exec_SHOOT_SPREAD(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq
    ) {
        if (_bAttack) { return; }
        if (motionEnd || _bAttackReq) {
            _attacker._isLastNormalAttack = true;

            //	ダメージ値
            float basic_skill_attack = getBasicSkillAttack();
            int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);

            //	とりあえずのエフェクト設定。
            var param = _attacker._param;

            //	エフェクト名を取得
            string BulletName = BattleEffectManager.Get().getBulletName_ShootNormal(param);

            float dir = ((int)_type == (int)eCharaType.PLAYER) ? (-1.0f) : (1.0f);
            long skill_flag = AttackSkill_AttackFlag(_attacker, _skillflag);
            var target_num = 1;
            if (Constants.GetAttackFlag(skill_flag, ATTACK_FLAG.MULTIHIT)) {
                target_num = (_nSkillTargetNum > 0) ? (_nSkillTargetNum) : (1);
            }
            GameObject bullet = new GameObject("bullet");
            bullet.transform.parent = BattleManager.Get().Group_Bullet;
            GameObject effectObject = (GameObject)GameObject.Instantiate(Resources.Load("Effect/" + BulletName));
            SpreadBullet col = bullet.AddComponent<SpreadBullet>();
            float push_power = _skillparam5;
            // The spread bullet takes (int)skillparam2, skillparam3 and skillparam4, with push
            // from skillparam5.
            col.Initialize(effectObject, _attacker, _type, new Vector2(_attacker._param.shotSpeed * dir, 0.0f), atkVal, skill_flag, push_power, eDamageType.Skill, (int)_skillparam2, _skillparam3, _skillparam4);
            if (_attacker._param.isBigBossType()) {
                Vector3 pos = _attacker._transform.position;
                pos.z = randomLinePosZ();
                col.setPosition(pos);
            }

            _bAttack = true;
            _bAttackReq = false;
        }
    }
    // 投げるスキル。
    internal void Exec_ATTACK_THROW(
        bool motionEnd, ref bool _bAttack, ref bool _bAttackReq, ref bool _bEndReq
    ) {
        // Three steps: grab a near enemy and attach it to the main weapon, throw it and hit it on
        // the next motion end or request, then end when the motion finishes. If there is no valid
        // enemy in step 0, the skill ends at once.
        switch (_skillStatus) {
            case 0:
                if (motionEnd || _bAttackReq) {
                    if (_attacker._nearEnemyList.Count > 0) {

                        // The attacker enters the skill state before a target is chosen, even if
                        // the choice then fails.
                        _attacker.SetState(eCharaState.Skill, 0, 0.5f);

                        CharaBehavior targetChara = null;
                        // Takes the first near enemy that is not being thrown, jumping, mutating,
                        // resurrecting or under steel guard.
                        foreach (var t in _attacker._nearEnemyList) {
                            var cb = t.Chara;
                            if (cb.isThrown()) { continue; }
                            if (cb.isJump()) { continue; }
                            if (cb.isMutating()) { continue; }
                            if (cb.isResurrecting()) { continue; }
                            if (cb._charaStatus.isSteelGuard()) { continue; }
                            targetChara = cb;
                            break;
                        }

                        if (targetChara != null) {
                            //	メインウェポンに添付
                            Transform mainWeaponTransform = _attacker.charaMotionEvent.getMainWeaponTransform();
                            // The target is attached to the attacker's main weapon transform.
                            targetChara.startThrown(mainWeaponTransform, _attacker);

                            // Clearing the request makes step 1 wait for a new motion end or
                            // request instead of firing on the same trigger.
                            _bAttackReq = false;
                            _throwCharaBehavior = targetChara;
                            _skillStatus++;
                        } else {
                            _bEndReq = true;
                        }
                    } else {
                        _bEndReq = true;
                    }
                }
                break;
            case 1:
                if (motionEnd || _bAttackReq) {
                    _attacker._isLastNormalAttack = true;

                    //	移動を。
                    _throwCharaBehavior.nextThrown();

                    //	ターゲット決定
                    float basic_skill_attack = getBasicSkillAttack();
                    int atkVal = Mathf.FloorToInt(basic_skill_attack * _skillparam1);
                    float push_power = _skillparam2;
                    // The thrown character takes floor(base × skillparam1) damage with skillparam2
                    // push.
                    _attacker.Attack(eDamageType.Skill, _throwCharaBehavior, atkVal, push_power, _skillflag);

                    _skillStatus++;
                }
                break;
            case 2:
                // Only the end of the motion finishes the skill. A request alone does not.
                if (motionEnd) {
                    _bEndReq = true;
                }
                break;
        }
    }
}
