/*
 * Runs one battle character, player or enemy, as a Unity component. Awake and Initialize set up
 * the status gauge, the CharaStatus object and a prioritized list of AI behaviors. FixedUpdate
 * then picks and runs one behavior per physics step, and Update refreshes the gauge and advances
 * timed effects: jump, mutation, resurrection, invincibility blink and throw. A hit starts in
 * Attack on the attacker, which scales damage by abilities and status, and continues in Attacked
 * on the target, which applies immunities, reflection, defence, guard, counter, curse, guts and
 * death handling before EffectDamage shows numbers, particles and sound. Mutation copies another
 * character's parameters, model and AI onto an enemy, and mutateReturnOrginal can restore them
 * from a backup.
 */
using UnityEngine;
using System.Collections.Generic;
using chUtils;

public class CharaBehavior : MonoBehaviour {
	/// <summary>
	/// Vertical gap, in either direction, beyond which another character is skipped by
	/// UpdateNearEnemyList and GetNearEnemy.
	/// </summary>
	public const float _NoSearchHeight = 1.4f;
	/// <summary>
	/// Attacked ignores a hit when this character is more than this far above the attacker, or
	/// above the ground when there is no attacker.
	/// </summary>
	public const float _HitNearAttackHeight = 0.5f;
	/// <summary>
	/// Serves two roles: isWarnLife compares the HP ratio against it, and nextThrown uses it as the
	/// throw flight time in seconds.
	/// </summary>
	public const float _HitFarAttackHeight = 0.2f;

	public eCharaType _type;
	public eCharaState _state;
	/// <summary>
	/// Last motion started by SetState or SetMotionState. It can differ from _state, because
	/// SetMotionState changes only the motion.
	/// </summary>
	private eCharaMotionState _motionState;

	public BattleParam _param;
	public Animation _anim;
	public AnimationState _animState;
	public bool  _animPhisics;
	public CharaMarker _marker;
	public CharaMaterial _charaMat;
	public StatusGage _statusGage;
	public Vector3 _startPos;
	public Vector3 _moveTarget;
	public Vector3 _returnTarget;
	public CharaBehavior _attackTarget;
	public CharaBehavior _damagedTarget;
	public CharaBehavior _enemyTarget;
	public CharaBehavior _enemyTargetSub;
	public bool _moveTargetJumpReq;
	public bool _enemyTargetJumpReq;
	public bool _parachuteType;
	public bool _bOnceEndJump;
	public CharaStatus _charaStatus;
	public bool _berserk;
	public int _index;
	public bool _isMoveReq;
	public bool _isAvoidReq;
	/// <summary>
	/// Requested next state written by reqState and reqStateSpeed and exposed through isStateReq.
	/// updateJump also reads it to hold a jump that has not started yet.
	/// </summary>
	private eCharaState _isStateReq;
	private float _fSpeedStateReq;
	public bool _isDownReq; 
	public bool _isCounterReq;
	public bool _isCounterAttack;
	public long _CounterAttackFlag;
	public CharaBehavior _CounterTarget;
	public float _CounterRigorTime;
	public bool _isWaitReq;
	public float _waitXLimit;
	public float _counterRate;
	public bool _isActive;
	public bool _isVisible;
	public bool _isMoveManaBreak;
	public bool _isLastNormalAttack;
	public string _damageSE;
	public bool _skillRequest;
	public float _skillChainRate;

	/// <summary>
	/// Slot 0 holds the base behavior that AIClassSetup preserves and FixedUpdate uses for
	/// AdjustPosition. The remaining slots are AI modes in priority order. A _behaviorIndex equal
	/// to Count means no behavior is running.
	/// </summary>
	public List<baseBehavior> _behaviorArray;
	public int _behaviorIndex;
	public float _behaviorTime;
	public float _actionTime;
	public float _walkTime;
	public float _returnTime;

	public Transform _transform;
	public Transform _bodyTransform;
	public Transform _weaponTransform1;
	public Transform _weaponTransform2;
	public EnemyInfo _enemyInfo;
	/// <summary>
	/// Rebuilt every AI step by UpdateNearEnemyList. Each pair holds an opposing character in range
	/// and its distance to that character's body edge, that is, centre distance minus body radius.
	/// The list is sorted with CompareFindList.
	/// </summary>
	public List<Pair<CharaBehavior, float>> _nearEnemyList;
	private CharaBehavior _nearAttackChara; 
	/// <summary>
	/// When non-null, this behavior replaces the whole regular list in FixedUpdate until its
	/// Execute returns true.
	/// </summary>
	private baseBehavior _exBehavior;

	private float _fJumpHeight;				// ジャンプによる現在の上昇高さ
	private float _fDefaultBodyY;			// 肉体部の初期Y座標値

	public bool _bNotEneset;
	private bool _bDispJem;
	private bool _bMutateChara;

	public int _nGeneration;
	/// <summary>
	/// _nResurrectNum counts finished resurrections in updateResurrect. _nGutsNum counts Guts
	/// triggers and is capped by the Guts skill's param5.
	/// </summary>
	private int _nResurrectNum;
	private int _nGutsNum;

	/// <summary>
	/// Length of the current hit streak. A hit less than 0.25 s after the previous one extends it,
	/// and a later hit restarts it at 1.
	/// </summary>
	public int _attackedCount;
	public float _previousHitTime;

	public bool _isTargetBuffedForWave;
	public List<long> _allyBuffingIds;

	/// <summary>
	/// Seconds of Guts invincibility left. It counts down in FixedUpdate; while it is positive
	/// Attacked zeroes damage and Update blinks the character.
	/// </summary>
	private float _fGutsInvincibilityTime;
	/// <summary>
	/// Previous frame's invincibility flag, so that Update can force the character visible on the
	/// frame the blink ends.
	/// </summary>
	private bool isPreGutsInvincibility;

	/// <summary>
	/// Reset to false and 999 at the end of every FixedUpdate, so any value written here lasts only
	/// until this character's next step.
	/// </summary>
	public bool _bNearBullet;
	public float _fNearBulletLen;

	private bool _bBoss;

	// スキル
	private bool _bSkillAction;
	private bool _bSkillAccumulate;
	private bhSkillUtil _skillUtil;

	/// <summary>
	/// Damage stored toward the SuperArmor threshold while an enemy is in a skill action. Access
	/// goes through SuperArmorDamage, which reads and writes the MemShuffle wrapper's Value.
	/// </summary>
	private MemShuffle.ParamS_int _SuperArmorDamageCount = new MemShuffle.ParamS_int(0);

	/// <summary>
	/// Body scale captured in Initialize. Effects use it as their spawn scale, and mutation divides
	/// by its y to size the new collider.
	/// </summary>
	private Vector3 _bodyLocalScale;
	public float _bodySphereColliderRadius;
	public Vector3 _bodyLocalPosition;
	/// <summary>
	/// The "Scope" child found in Initialize. update_position_adjust pulls the body toward the
	/// camera from this point while the size is changed.
	/// </summary>
	private Transform _ScopeObject;

	private eMutateFacePtn _bMutateFacePattern = eMutateFacePtn.NONE;
	private BitBulletCtrl m_BitBulletCtrl = null;//追跡玉

	private PlayerManager _playerManager;
	private InterfaceManager _interfaceManager;
	private BattleManager _battleManager;

	// 変身
	private sMutateWork _mutateWork = new sMutateWork();

	// 属性ジャンプ
	private sJumpWork _jumpWork = new sJumpWork();
	
	// 復活
	private sResurrectWork _resurrectWork = new sResurrectWork();

	// モーションイベント
	private CharaMotionEvent _charaMotionEvent;

	// 回転投げ
	private sThrownWork _thrownWork = new sThrownWork();

	/// <summary>
	/// The body's trigger sphere. Initialize reads it from the body, and
	/// updateMutate_sub_changeModel replaces it with the mutated model's collider.
	/// </summary>
	internal SphereCollider _sphereCollider;

	public Animation charaAnim {
		get { return _anim; }
		set { _anim = value; }
	}

	public eCharaState isStateReq {
		get { return _isStateReq; }
	}
	
	public float SpeedStateReq {
		get { return _fSpeedStateReq; }
	}
	
	/// <summary>
	/// True while Guts invincibility time remains. FixedUpdate reduces the timer by the battle
	/// delta each step.
	/// </summary>
	public bool isGutsInvincibility {
		get { return _fGutsInvincibilityTime > 0f; }
	}
	
	internal int SuperArmorDamage {
		get { return _SuperArmorDamageCount.Value; }
		set { _SuperArmorDamageCount.Value = value; }
	}
	
	public bool isBoss {
		get { return _bBoss; }
	}

	public bool isSkillAction {
		get { return _bSkillAction; }
		set { _bSkillAction = value; }
	}

	public bool isSkillAccumulate {
		get { return _bSkillAccumulate; }
		set { _bSkillAccumulate = value; }
	}

	public bhSkillUtil skillUtil {
		get { return _skillUtil; }
		set { _skillUtil = value; }
	}

	internal BitBulletCtrl BitBulletCtrl
	{
		get { return m_BitBulletCtrl; }
		set { m_BitBulletCtrl = value; }
	}

	// 現在の上昇高さ
	public float JumpHeight {
		get { return _fJumpHeight; }
		set { _fJumpHeight = value; }
	}

	public CharaMotionEvent charaMotionEvent {
		get { return _charaMotionEvent; }
		set { _charaMotionEvent = value; }
	}

	/// <summary>
	/// The setter pauses every child ParticleSystem when animation is disabled and resumes the
	/// paused ones when it is enabled, so effects freeze and thaw with the motion. The getter reads
	/// only the Animation's enabled flag.
	/// </summary>
	public bool charaAnimationEnable {
		get { return _anim.enabled; }
		set {
			ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
			if (particleSystems != null && particleSystems.Length > 0) {
				if (value) {
					foreach(ParticleSystem particleSys in particleSystems) {
						if (particleSys.isPaused) {
							particleSys.Play();
						}
					}
				} else {
					foreach(ParticleSystem particleSys in particleSystems) {
						if (!particleSys.isPaused) {
							particleSys.Pause();
						}
					}
				}
			}

			_anim.enabled = value;
		}
	}

	/// <summary>
	/// Clears the request flags and creates the status gauge. Initialize relies on the _transform
	/// and _statusGage set here, so this must run first; OnDestroy destroys the gauge object.
	/// </summary>
	public void Awake() {
		_isMoveReq   = false;
		_isAvoidReq  = false;
		_isStateReq  = eCharaState.None;
		_fSpeedStateReq = 1.0f;
		_isDownReq   = false;
		_transform = transform;
		_statusGage = InterfaceManager.CreateStatusGage();
		_nearEnemyList = new List<Pair<CharaBehavior, float>>(10);
		_nearAttackChara = null;
		_nGeneration = 0;
		_exBehavior = null;
	}
	
	/// <summary>
	/// Expects _param, _charaMat, _bodyTransform and _startPos to be assigned beforehand. It
	/// fetches the managers, builds the status object and the AI list, and configures the gauge,
	/// marker and collider data.
	/// </summary>
	public void Initialize() {
		_playerManager	 = PlayerManager.Get();
		_interfaceManager = InterfaceManager.Get();
		_battleManager	 = BattleManager.Get();

		_allyBuffingIds = new List<long>();

		// The return point is the pending move target if a move was requested before
		// initialization, and the start position otherwise.
		_returnTarget = _startPos;
		if(_isMoveReq) {
			_returnTarget = _moveTarget;
		}
		_fDefaultBodyY = _bodyTransform.position.y;

		// The SP gem is shown for players who are not helpers, or who are helpers marked as
		// friends.
		_bDispJem = (_type == eCharaType.PLAYER && (!_param.isHelper || _param.isFriend));
		_attackTarget = null;
		_damagedTarget = null;
		_enemyTarget = null;
		_enemyTargetSub = null;
		_moveTargetJumpReq = false;
		_enemyTargetJumpReq = false;

		// ステータス作成
		_charaStatus = new CharaStatus(this);
		_param.charaStat = _charaStatus;

		_behaviorArray = new List<baseBehavior>(10);
		// Placeholder kept in slot 0. AIClassSetup keeps whatever is at index 0 and appends the AI
		// modes after it.
		_behaviorArray.Add(new baseBehavior(this));
		AIClassSetup(_behaviorArray, _type, _param.moveType, _param.battleType);

		// ボス設定
		_bBoss = false;
		float jemWidthRate = 1.0f;
		// The gauge sits 2.8 times the original bounds radius above the body, capped at 4. For
		// example, a radius of 1 gives 2.8 and a radius of 2 gives 4.
		Vector3 jemOffset = new Vector3(0f, Mathf.Min(_charaMat.GetOrgBoundsRadius() * 2.8f, 4f), 0f);
		// An enemy with a nonzero hpflag counts as a boss and gets a gauge 1.5 times wider.
		if(_type == eCharaType.ENEMY && _param.hpflag != 0) {
			jemWidthRate = 1.5f;
			_bBoss = true;
		}
		
		// ステータスゲージ設定
		_statusGage.Initialize(Mathf.FloorToInt(100f * (_param.hp * _param.inv_hpMax)), _bodyTransform.position, jemOffset,
							   jemWidthRate, _type, _param.isHelper, _param.isFriend, _param.isSPHelper);

		if (_type == eCharaType.PLAYER) {
			_marker = gameObject.AddComponent<CharaMarker>();
		}
		
		_bodyLocalScale = _bodyTransform.localScale;
		_bodyLocalPosition = _bodyTransform.localPosition;
		// The body is assumed to carry a SphereCollider. Its radius is saved so that code
		// elsewhere can refer to the unscaled value.
		SphereCollider col =  _bodyTransform.GetComponent<SphereCollider>();
		_bodySphereColliderRadius = col.radius;
		_sphereCollider = col;

		_ScopeObject = _transform.FindChild("Scope");
	}
	

	/// <summary>
	/// Rebuilds the behavior list while keeping slot 0. The first entry of
	/// Constants._BehaviorModeArray whose character, move and battle types all match supplies the
	/// modes, and one behavior object is appended for each mode in order; later matching entries
	/// are ignored.
	/// </summary>
	public void AIClassSetup(List<baseBehavior> list, eCharaType ctype, MOVE_TYPE mtype, BATTLE_TYPE btype) {
		if(list.Count >= 1) {
			// 0 は ExBehavior用に予約
			baseBehavior exBehavior = list[0];     
			list.Clear();
			list.Add(exBehavior);
		}

		foreach(sBehaviorMode bhmode in Constants._BehaviorModeArray) {
			if(	bhmode._charaType == ctype &&
			   bhmode._moveType  == mtype &&
			   bhmode._battleType == btype) {

				baseBehavior bh = null;
				foreach(eBehaviorMode mode in bhmode._modeArray) {
					switch(mode) {
					case eBehaviorMode.Skill:			bh = new bhSkill(this); break;
				    case eBehaviorMode.MoveToTarget:	bh = new bhMoveToTarget(this); break;
					case eBehaviorMode.MoveToEnemy:		bh = new bhMoveToEnemy(this); break;
					case eBehaviorMode.MoveToPlayer:	bh = new bhMoveToPlayer(this); break;
					case eBehaviorMode.MoveAlone:		bh = new bhMoveAlone(this); break;
					case eBehaviorMode.MoveWrap:		bh = new bhMoveWrap(this); break;
					case eBehaviorMode.MoveAvoid:		bh = new bhMoveAvoid(this); break;
					case eBehaviorMode.MoveWeak:		bh = new bhMoveWeak(this); break;
					case eBehaviorMode.MoveGuard:		bh = new bhMoveGuard(this); break;
					case eBehaviorMode.Wait:			bh = new bhWait(this); break;
					case eBehaviorMode.AttackNear:		bh = new bhAttackNear(this); break;
					case eBehaviorMode.AttackLine:		bh = new bhAttackLine(this); break;
					case eBehaviorMode.AttackDragon:	bh = new bhAttackDragon(this); break;
					case eBehaviorMode.SearchLine:      bh = new bhSearchLine(this); break;
					case eBehaviorMode.SaveField:       bh = new bhSaveField(this); break;
					case eBehaviorMode.Heal:            bh = new bhHeal(this); break;
					case eBehaviorMode.Explosion:       bh = new bhExplosion(this); break;
					case eBehaviorMode.JumpAttack:      bh = new bhJumpAttack(this); break;
					case eBehaviorMode.JumpSkip:      	bh = new bhJumpSkip(this); break;
					case eBehaviorMode.Mutate:      	bh = new bhMutate(this); break;
					case eBehaviorMode.ManaBreak:       bh = new bhManaBreak(this); break;
					case eBehaviorMode.SkillCheck:      bh = new bhSkillCheck(this); break;
					case eBehaviorMode.SearchHeal:      bh = new bhSearchHeal(this); break;
					case eBehaviorMode.WaitForStart:    bh = new bhWaitForStart(this); break;
					case eBehaviorMode.ExAttack:      	bh = new bhExAttack(this); break;
					default:break;
					}
					list.Add(bh);
				}
				break;
			}
		}
		// If no pattern matched, only slot 0 remains. An error is logged and a Wait behavior is
		// added so that FixedUpdate has something to run.
		if(list.Count == 1) {//ExBehavior しかない
			DebugUtils.LogError(name + ": **** BehaviorPattern Not Found ****");
			list.Add(new bhWait(this));
		}
		// Setting the index to Count means nothing runs until an entry check in FixedUpdate
		// selects a behavior.
		_behaviorIndex = list.Count;
		_behaviorTime = 0f;
	}

	/// <summary>
	/// Converts world x into a ground cell 1.5 units wide. Casting truncates toward zero, so
	/// negative positions step down by one: x = -0.75 gives (int)(-0.5) = 0, then -1, while x = 2.0
	/// gives 1.
	/// </summary>
	public int GroundX() {
		int x = (int)(_transform.position.x / 1.5f);	// 原点（中央）でわるので調整
		if (_transform.position.x < 0) {
			--x;
		}
		return x;
	}
	/// <summary>
	/// Same 1.5-unit cell size for z, but with plain truncation and no negative adjustment; for
	/// example, z = 2.9 gives 1.
	/// </summary>
	public int GroundZ() { return (int)(_transform.position.z / 1.5f); }
	public virtual void Start() {}
	/// <summary>
	/// Destroys the separately created status gauge object, lets each behavior clear its own
	/// references, and drops every reference this component holds.
	/// </summary>
	private void OnDestroy() {
		if (_statusGage != null) {
			Destroy(_statusGage.gameObject);
		}
		_param = null;
		_anim = null;
		_animState = null;
		_marker = null;
		_charaMat = null;
		_statusGage = null;
		_attackTarget = null;
		_damagedTarget = null;
		_enemyTarget = null;
		_enemyTargetSub = null;
		_charaStatus = null;
		_CounterTarget = null;
		if (_behaviorArray != null) {
			foreach(baseBehavior bh in _behaviorArray) {
				bh.ClearBaseBehavior();
			}
		}
		_behaviorArray = null;
		_transform = null;
		_bodyTransform = null;
		_weaponTransform1 = null;
		_weaponTransform2 = null;
		_enemyInfo = null;
		_nearEnemyList = null;
		_nearAttackChara = null;
		
		_playerManager = null;
		_interfaceManager = null;
		_battleManager = null;
	}

	/// <summary>
	/// One physics step: handle death, otherwise run the ex behavior or pick and run a regular
	/// behavior, then tick timers and status and adjust the position.
	/// </summary>
	public virtual void FixedUpdate() {
		BattleManager.eBattleSeq battleSeq = _battleManager.GetBattleSequence();
		// A dead, still active character during Battle, and not resurrecting, switches to the Dead
		// state on its first dead step and gets its Revenge bonuses. Once the dead motion stops
		// playing, it asks BattleManager to remove it. AI and timers are skipped for that step.
		if(!IsAlive() && _isActive && battleSeq == BattleManager.eBattleSeq.Battle && !isResurrecting()) {	// defeated: the dead motion, then off the field
			if(_state != eCharaState.Dead) { SetState(eCharaState.Dead); ExecDeadBonus(); }
			else if(!isStatePlaying(eCharaState.Dead)) { _battleManager.deleteCharaBehavior(this, false); }
			return;
		}
		// During Battle, the AI freezes under stop, steel guard, mutation, resurrection or being
		// thrown, but the timers, status update and position adjustment below still run.
		if(battleSeq == BattleManager.eBattleSeq.Battle &&
		   (_charaStatus.isStop() || _charaStatus.isSteelGuard() || isMutating() || isResurrecting() || isThrown())) {
			// AI処理を止める
		} else
		if(_exBehavior != null) {
			// The ex behavior runs instead of the list and is dropped once its Execute reports it
			// is finished.
			if(_exBehavior.Execute()) {
				_exBehavior = null;
			}
		} else {
			// Refreshed before the entry checks, because CheckEntry and Execute read
			// _nearEnemyList and _nearAttackChara.
			UpdateNearEnemyList();

			// Entry check
			for(int i=0; i<_behaviorArray.Count; ++i) {
				if(i < _behaviorIndex) {
					bool entry = _behaviorArray[i].CheckEntry();
					if(entry) {
						SetBehaviorIndex(i);
						break;
					}
				} else {
					break;
				}
			}

			// Expects an entry check to have selected a behavior, because the index is used
			// directly below.
			DebugUtils.Assert(_behaviorIndex < _behaviorArray.Count, name + ": BehaviorIndex out of range " + _behaviorIndex + "/" + _behaviorArray.Count);
			// When the behavior reports it is done, the index goes back to Count, so the next step
			// rescans every entry from the top.
			bool execFinish = _behaviorArray[_behaviorIndex].Execute();
			if(execFinish) {
				SetBehaviorIndex(_behaviorArray.Count);
			}
		}

		if(isGutsInvincibility) {
			_fGutsInvincibilityTime -= BattleManager.GetDeltaTime();
		}

		// ステータス
		_charaStatus.UpdateParameter();
		// Counter stiffness only wears off while no counter is pending or executing. A counter
		// therefore keeps the full stiffness until it finishes.
		if(!_isCounterReq && !_isCounterAttack && _CounterRigorTime > 0) {
			_CounterRigorTime -= BattleManager.GetDeltaTime();
		}

		// AdjustPosition
		if(_exBehavior == null) {
			// Slot 0 corrects the position every step while no ex behavior is active.
			_behaviorArray[0].AdjustPosition();
		}

		// ダメージ解除
		_damagedTarget = null;
	
		// 弾
		_bNearBullet = false;
		_fNearBulletLen = 999f;

		update_position_adjust();
	}

	/// <summary>
	/// Used while the character is shrunk, enlarged or animating its scale. The body is pulled from
	/// the Scope point 3 units toward the camera, and the target marker child 5 units, so both stay
	/// visible.
	/// </summary>
	private void update_position_adjust() {
		if (_charaStatus.isMinimum() || _charaStatus.isMaximum() || _charaStatus.isStatusScale) {
			Vector3 _scopeObject_pos = _ScopeObject.position;
			Vector3 cameraPos = CameraManager.Get().transform.position;
			Vector3 pointDif = cameraPos - _scopeObject_pos;
			Vector3 newBodyPos = _scopeObject_pos + pointDif.normalized * 3.0f;
			_bodyTransform.position = newBodyPos;
			Transform target = _transform.FindChild("target_00(Clone)");
			if (target != null) {
				Vector3 target_pos = target.position;
				Vector3 target_pointDif = cameraPos - target_pos;
				Vector3 target_newPos = _scopeObject_pos + target_pointDif.normalized * 5.0f;
				target.position = target_newPos;
			}

			if (_charaStatus.isStatusScale) {
				Vector3 target_scale = _charaStatus.statusScale_work_end;
				// When the scale animation is heading back to (1,1,1), the body's local position
				// moves toward the saved _bodyLocalPosition by the elapsed fraction. At 25%
				// elapsed it covers a quarter of the remaining gap in that step.
				if (target_scale.x == 1
					&& target_scale.y == 1
					&& target_scale.z == 1) {
					float statusScale_rate = _charaStatus.statusScalePassTime / _charaStatus.statusScaleAllTime;
					Vector3 bodyLocalPos = _bodyTransform.localPosition;
					Vector3 newbodyPos = bodyLocalPos + (_bodyLocalPosition - bodyLocalPos) * statusScale_rate;
					_bodyTransform.localPosition = newbodyPos;
				}
			}
		}
	}
	
	/// <summary>
	/// Runs every frame: gauge position, HP, SP gem and silence icon first, then, unless paused,
	/// status ticks and the timed mutation, jump, resurrection, blink and throw updates.
	/// </summary>
	public void Update() {
		if(_statusGage != null) {
			// While the size is changing, the gauge offset scales with the root's local y scale,
			// still capped at 4.
			if (_charaStatus.isMinimum() || _charaStatus.isMaximum() || _charaStatus.isStatusScale) {
				float scaleBase = _transform.localScale.y;
				Vector3 offsetBase = new Vector3(0, Mathf.Min(_charaMat.GetOrgBoundsRadius() * 2.8f * scaleBase, 4f), 0);		// 敵の中心に表示する
				_statusGage.offset3D = offsetBase;
			}
			// Once the scale animation has ended at normal size, the offset returns to the
			// unscaled value used in Initialize.
			if (!_charaStatus.isMinimum() && !_charaStatus.isMaximum() && _charaStatus.isStatusScaleAnimEnd) {
				Vector3 offsetBase = new Vector3(0, Mathf.Min(_charaMat.GetOrgBoundsRadius() * 2.8f, 4f), 0);		// 敵の中心に表示する
				_statusGage.offset3D = offsetBase;
			}
			_statusGage.UpdatePosition(_bodyTransform.position, _index);
			_statusGage.SetHPGage(Mathf.FloorToInt(100f * (_param.hp * _param.inv_hpMax)));
			
			bool silent = _charaStatus.isSilent();
			if(_bDispJem) {
				// The gem lights only if the character is alive, has enough mana, is not silenced
				// or in steel guard, and is neither in the Skill state nor in a skill action.
				bool validMana = false;
				if(IsAlive()) {
					validMana = _interfaceManager.GetManaGagePanel().IsExistEnoughMana(this);
					validMana = validMana && !silent;
					validMana = validMana && !_charaStatus.isSteelGuard();
					validMana = validMana && GetState() != eCharaState.Skill;
					validMana = validMana && !isSkillAction;
				}
				_statusGage.SetSPJem(Constants.GetJobMana(_param.jobType), validMana, _playerManager.GetSkillChainTime(this));
			}

			// サイレントエフェクト
			_statusGage.SetSilent2D(silent);
		}

		// A pause stops everything below, while the gauge above keeps updating.
		if(_battleManager.IsPause()) {
			return;
		}

		_charaStatus.UpdateParameterFrame();
		_param.UpdateParam();
		
		if(isMutating()) {
			updateMutate();
		}

		// 属性ジャンプ
		if(isJump()) {
			updateJump();
		}

		// 復活
		if(isResurrecting()) {
			updateResurrect();
		}

		// 無敵
		if(isGutsInvincibility) {
			SetVisibleForce(!_isVisible);
		} else if(isPreGutsInvincibility && !_isVisible) {
			SetVisibleForce(true);
		}
		isPreGutsInvincibility = isGutsInvincibility;

		// 回転投げ
		if(isThrown()) {
			updateThrown();
		}
	}

	/// <summary>
	/// Switches the running behavior. The old one gets Terminate when the new index is Count
	/// (nothing runs) and Interrupted otherwise, then finishTask. Slot 0 never receives these
	/// calls.
	/// </summary>
	private void SetBehaviorIndex(int index) {
		if(0 < _behaviorIndex && _behaviorIndex < _behaviorArray.Count) {
			baseBehavior oldbhMode = _behaviorArray[_behaviorIndex];
			if(index == _behaviorArray.Count) oldbhMode.Terminate();
			else							  oldbhMode.Interrupted();

			oldbhMode.finishTask();
		}
		// A pending counter is cancelled when a regular behavior hands over to anything other than
		// slot 0.
		if(_isCounterReq) {
			if(0 < _behaviorIndex && _behaviorIndex < _behaviorArray.Count) {
				if(index != 0) {/*ExBehavior*/
					_isCounterReq = false;
					_CounterTarget = null;
				}
			}
		}
		// The attack target survives only if the next mode is Wait, AttackNear or JumpAttack.
		// Moving to "none" (Count) keeps it.
		if(_attackTarget != null) {
			if( index < _behaviorArray.Count) {
				eBehaviorMode nextMode = _behaviorArray[index].mode;
				if(	nextMode != eBehaviorMode.Wait &&
				   	nextMode != eBehaviorMode.AttackNear &&
					nextMode != eBehaviorMode.JumpAttack) {
					_attackTarget = null;
				}
			}
		}
		_behaviorIndex = index;
		// The switch time is stamped in battle time so that behaviors can measure how long they
		// have been active.
		_behaviorTime = _battleManager.GetBattleTime();
		if(_behaviorIndex >= 0 && _behaviorIndex < _behaviorArray.Count) {
			_behaviorArray[_behaviorIndex].startTask();
		}
	}
	
	/// <summary>
	/// Collects opposing characters within attack reach. The reach is attack radius times the
	/// status multiplier plus the target's body radius. Inactive, dead, parachuting or
	/// out-of-bounds characters are skipped, as are those more than _NoSearchHeight above or below.
	/// </summary>
	private void UpdateNearEnemyList() {
		_nearEnemyList.Clear();
	
		eCharaType searchType = (_type == eCharaType.PLAYER) ? eCharaType.ENEMY : eCharaType.PLAYER;
		List<CharaBehavior> chaList = _battleManager.GetAllCharaList(searchType);
		float my_attackRadius = _param.attackRadius * _param.statusAtkRadius;
		Vector3 my_pos = _transform.position;
		float my_height = JumpHeight;
		
		chaList.ForEach(chr => {
			if (chr == null) {
				return;
			}
			Vector3 targetPos = chr._transform.position;
			
			if(!chr._isActive) return;
			if(!chr.IsAlive()) return;
			if(chr.isParachuting()) return;
			if(!GroundManager.isInboundX(targetPos)) return;
			
			float target_height = chr.JumpHeight;
			float diff_height = my_height - target_height;
			if(diff_height > _NoSearchHeight || diff_height < -_NoSearchHeight) return;
			
			float targetRadius = chr._param.bodyRadius;
			float checkRadius = my_attackRadius + targetRadius;
			
			Vector2 vec = new Vector2(targetPos.x - my_pos.x, targetPos.z - my_pos.z);
			// Cheap early reject on large positive offsets; the magnitude test below makes the
			// final decision.
			if(vec.x > checkRadius || vec.y > checkRadius) return;
			float vecLen = vec.magnitude;

			// Example: attack radius 2 with status 1 and target radius 0.5 give a reach of 2.5. A
			// target at (1.5, 1.5) is 2.12 away, so it is listed with an edge distance of 1.62.
			if(vecLen < checkRadius) {		// 射程範囲内
				_nearEnemyList.Add(new Pair<CharaBehavior, float>(chr, vecLen - targetRadius));
			}
			return;
		});
		
		if(_nearEnemyList.Count > 0) {
			_nearEnemyList.Sort(new CompareFindList());
			// The melee target is the first sorted entry within 60% of the attack radius and
			// within the height window.
			_nearAttackChara = GetNearEnemy(null, 0.6f);
		} else {
			_nearAttackChara = null;
		}
	}

	/// <summary>
	/// Starts one of the three ex behaviors. Any other mode leaves the current _exBehavior
	/// unchanged, and that is what gets returned.
	/// </summary>
	public baseBehavior SetExBehaviorMode(eBehaviorMode mode) {
		switch(mode) {
		case eBehaviorMode.exAppearRight:	_exBehavior= new exAppearRight(this); break;
		case eBehaviorMode.exResult:		_exBehavior= new exResult      (this); break;
		case eBehaviorMode.exRunAway:		_exBehavior= new exRunAway     (this); break;
		}
		return _exBehavior;
	}
	
	/// <summary>
	/// Returns MAX when the list is missing or no behavior is running.
	/// </summary>
	public eBehaviorMode GetBehaviorMode() { 
		if(_behaviorArray == null) return eBehaviorMode.MAX;
		if(_behaviorIndex >= _behaviorArray.Count) return eBehaviorMode.MAX;
		return _behaviorArray[_behaviorIndex].mode;
	}
	
	public eCharaState GetState() { return _state; }
	
	public bool IsAlive() {
		if(_param.hp <= 0) return false;
		return true;
	}
	
	public void reqState(eCharaState state) {
		_isStateReq = state;
		_fSpeedStateReq = 1f;
	}
	public void reqStateSpeed(eCharaState state, float speed) {
		_isStateReq = state;
		_fSpeedStateReq = speed;
	}

	/// <summary>
	/// Maps a state to its default motion. States without a case map to MotionNone.
	/// </summary>
	private static eCharaMotionState getFirstMotionState(eCharaState state) {
		eCharaMotionState motionState = eCharaMotionState.MotionNone;
		
		switch(state) {
		case eCharaState.None:								motionState = eCharaMotionState.MotionNone;		break;
		case eCharaState.Walk:								motionState = eCharaMotionState.MotionWalk;		break;
		case eCharaState.Wait:								motionState = eCharaMotionState.MotionWait;		break;
		case eCharaState.Attack:							motionState = eCharaMotionState.MotionAttack;	break;
		case eCharaState.SpAttack:							motionState = eCharaMotionState.MotionSpAttack;	break;
		case eCharaState.Shot:								motionState = eCharaMotionState.MotionShot;     break;
		case eCharaState.SpShot:							motionState = eCharaMotionState.MotionSpShot;	break;
		case eCharaState.Guard:								motionState = eCharaMotionState.MotionGuard;	break;
		case eCharaState.Stun:								motionState = eCharaMotionState.MotionStun;     break;
		case eCharaState.ColliHit:							motionState = eCharaMotionState.MotionColliHit; break;
		case eCharaState.DamageS:                           motionState = eCharaMotionState.MotionDamageS;  break;
		case eCharaState.DamageL:                           motionState = eCharaMotionState.MotionDamageL;  break;
		case eCharaState.Dead:                              motionState = eCharaMotionState.MotionDead;     break;
		case eCharaState.Win:                               motionState = eCharaMotionState.MotionWin;      break;
		case eCharaState.Skill:                             motionState = eCharaMotionState.MotionSkill;    break;
		case eCharaState.Extra:                             motionState = eCharaMotionState.MotionExtra;    break;
		case eCharaState.SkillAccumulate:					motionState = eCharaMotionState.MotionSkillAccumulate;	break;
		}
		return motionState;
	}
	
	/// <summary>
	/// Warning at or below 20% HP: 20 of 100 warns, 21 of 100 does not.
	/// </summary>
	public bool isWarnLife() {
		bool warn = false;
		if(_param.hp * _param.inv_hpMax <= _HitFarAttackHeight) {
			warn = true;
		}
		return warn;
	}
	
	public void SetState(eCharaState next_state) {
		SetState(next_state, 0, 1.0f);
	}
	
	/// <summary>
	/// Looks up the motion clip by enum name, sets its layer and weight, and starts it. When a clip
	/// with that name is missing, neither _state nor the motion changes.
	/// </summary>
	public void SetState(eCharaState next_state, int layer, float weight) {
		if(_anim == null) {
			DebugUtils.LogError("[CharaBehavior:" + this.name + " Animation Instance is NULL");
			return;
		}

		eCharaMotionState next_motion = getFirstMotionState(next_state);
		// Players in the warning HP band use the Warn variants of the Wait and Walk motions.
		if(_type == eCharaType.PLAYER && (next_state == eCharaState.Wait || next_state == eCharaState.Walk) && isWarnLife()) {
			if(next_state == eCharaState.Wait) {
				next_motion = eCharaMotionState.MotionWaitWarn;
			} else if(next_state == eCharaState.Walk) {
				next_motion = eCharaMotionState.MotionWalkWarn;
			}
		}

		_animState = _anim[next_motion.ToString()];
		if(_animState != null) {
			_animState.layer = layer;
			_animState.weight = weight;
			// Guard plays at double speed; every other state starts at speed 1.
			if(next_state == eCharaState.Guard) {
				_animState.speed = 2.0f;
			} else {
				_animState.speed = 1.0f;
			}
			_anim.animatePhysics = _animPhisics;
			switch(next_state) {
			// Walk keeps its current clip time, so a walk that is already running continues
			// smoothly instead of restarting.
			case eCharaState.Walk:
				_anim.CrossFade(next_motion.ToString());
				WeaponReset(_weaponTransform1, 0.3f);
				WeaponReset(_weaponTransform2, 0.3f);
				break;
			case eCharaState.Wait:
			case eCharaState.Attack:
			case eCharaState.Shot:
			case eCharaState.Win:
				_animState.time = 0;
				_anim.CrossFade(next_motion.ToString());
				WeaponReset(_weaponTransform1, 0.3f);
				WeaponReset(_weaponTransform2, 0.3f);
				break;
			case eCharaState.Stun:
				_animState.time = 0;
				_anim.CrossFade(next_motion.ToString(), 0.5f);
				
				WeaponReset(_weaponTransform1, 0.5f);
				WeaponReset(_weaponTransform2, 0.5f);
				break;
			// Hit and skill states snap straight to frame 0 at full weight, or cross-fade over 0.5
			// s when blended, and reset the weapon scale at once.
			case eCharaState.Guard:
			case eCharaState.ColliHit:
			case eCharaState.DamageS:
			case eCharaState.DamageL:
			case eCharaState.Dead:
			case eCharaState.Skill:
				_animState.time = 0;
				if(weight >= 1.0f) {
					_anim.Play(next_motion.ToString());
				} else {
					_anim.CrossFade(next_motion.ToString(), 0.5f);
				}
				
				WeaponReset(_weaponTransform1, 0);
				WeaponReset(_weaponTransform2, 0);
				break;
			default:
				_animState.time = 0;
				if(weight >= 1.0f) {
					_anim.Play(next_motion.ToString());
				} else {
					_anim.CrossFade(next_motion.ToString(), 0.5f);
				}
				WeaponReset(_weaponTransform1, 0);
				WeaponReset(_weaponTransform2, 0);
				break;
			}
			_state = next_state;
			_motionState = next_motion;
			
			// 移動速度ステータスと連動するモーションをチェック
			if(next_state == eCharaState.Walk) {
				// The walk clips' speed follows the current move rate, so stepping matches ground
				// speed. Both normal and warning walk clips are set.
				_charaStatus._walkRate = _charaStatus.calcMoveRate();
				_anim[eCharaMotionState.MotionWalk.ToString()].speed = _charaStatus._walkRate;
				_anim[eCharaMotionState.MotionWalkWarn.ToString()].speed = _charaStatus._walkRate;
			}
		}
	}

	/// <summary>
	/// Starts the state at a fraction of its clip length; for example, 0.5 on a 2 s clip starts at
	/// 1 s.
	/// </summary>
	public void SetState(eCharaState type, int layer, float weight, float time_rate) {
		SetState(type, layer, weight);
		float time = _animState.length * time_rate;
		_animState.time = time;
	}

	/// <summary>
	/// Also overrides playback speed. reqResurrect uses time 1 and speed -1 to play the Dead motion
	/// backwards from its end.
	/// </summary>
	public void SetState(eCharaState type, int layer, float weight, float time_rate, float speed_rate) {
		SetState(type, layer, weight, time_rate);
		_animState.speed = speed_rate;
	}

	public void SetStateSpeed(eCharaState type, float speed_rate) {
		SetState(type);
		_animState.speed = speed_rate;
	}

	/// <summary>
	/// Returns true whenever the current state differs from the one asked about. Only when the
	/// state matches does it ask the Animation whether that motion's clip is still playing;
	/// FixedUpdate and updateResurrect rely on this to detect when the Dead motion has finished.
	/// </summary>
	public bool isStatePlaying(eCharaState state) {
		bool play = (_state != state);
		if(!play) {
			eCharaMotionState motion = getFirstMotionState(state);
			switch(state) {
			case eCharaState.None:
			case eCharaState.Walk:
			case eCharaState.Wait:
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
				play = _anim.IsPlaying(motion.ToString());
				break;
			}
		}
		return play;
	}

	/// <summary>
	/// モーション再生中か
	/// </summary>
	/// <returns><c>true</c>, if motion playing was ised, <c>false</c> otherwise.</returns>
	/// <param name="name">Motion name.</param>
	public bool isMotionPlaying(string name){
		bool play = _anim.IsPlaying(name);
		return play;
	}
	
	/// <summary>
	/// Plays a motion without touching _state. Attacked uses it to lay a double-speed guard motion
	/// on layer 1 over whatever state is running.
	/// </summary>
	public void SetMotionState(eCharaMotionState next_motion, int layer, float weight, float time_rate, float speed_rate, bool bCross) {
		_animState = _anim[next_motion.ToString()];
		float time = _animState.length * time_rate;
		_animState.time = time;
		_animState.layer = layer;
		_animState.weight = weight;
		_animState.speed = speed_rate;
		_anim.animatePhysics = _animPhisics;
		if(bCross) {
			_anim.CrossFade(next_motion.ToString(), 0.5f);
		} else {
			_anim.Play(next_motion.ToString());
		}

		WeaponReset(_weaponTransform1, 0);
		WeaponReset(_weaponTransform2, 0);
		_motionState = next_motion;
	}
	
	public void SetMotionStateSpeed(eCharaMotionState next_motion, float speed_rate, bool bCross) {
		SetMotionState(next_motion, 0, 1.0f, 0, speed_rate, bCross);
	}
	
	/// <summary>
	/// Resets the scale of the weapon's parent. A time of 0 or less sets it to one at once. Any
	/// positive time hands the reset to a MotionUtil, which is initialized with 0.5 whatever time
	/// was passed.
	/// </summary>
	private void WeaponReset(Transform targetTransform, float time) {
		if(targetTransform != null) {
			Transform targetParent = targetTransform.parent;
			if(time <= 0) {
				targetParent.localScale = Vector3.one;
			} else {
				MotionUtil mu = targetParent.GetComponent<MotionUtil>();
				if(mu == null) {
					mu = targetParent.gameObject.AddComponent<MotionUtil>();
				}
				mu.Initialize(MotionUtil.eUtilMode.ResetScale, 0.5f);
			}
		}
	}

	/// <summary>
	/// Plays an arbitrary clip by name, with a cross-fade when fadeTime is positive.
	/// </summary>
	public void SetExtraState(string animName, float fadeTime) {
		if(_anim == null) {
			DebugUtils.LogError("[CharaBehavior:" + this.name + " Animation Instance is NULL");
			return;
		}

		_animState = _anim[animName];
		_animState.time = 0;
		_anim.animatePhysics = _animPhisics;
		if(fadeTime <= 0f) {
			_anim.Play(animName);
		} else {
			_anim.CrossFade(animName, fadeTime);
		}
		
		_state = eCharaState.None;		// 複合モーションの場合、該当する状態がない。
	}
	
	public void SetPlayPhysics(bool isPhisics) {
		_animPhisics = isPhisics;
		_anim.animatePhysics = _animPhisics;
	}
 
	/// <summary>
	/// Visibility is forced on before the object is activated or deactivated, and the gauge follows
	/// the active flag.
	/// </summary>
	public void SetActive(bool bActive) {
		_isActive = bActive;
		SetVisible(true);

		gameObject.SetActive(bActive);
		if(_statusGage) {
			_statusGage.SetActive(bActive);
		}
	}

	/// <summary>
	/// SetVisible and SetVisibleForce both act only when the flag changes. They differ only in
	/// which CharaMaterial method applies it.
	/// </summary>
	public void SetVisible(bool bVisible) {
		if(_isVisible != bVisible) {
			_isVisible = bVisible;
			_charaMat.SetVisible(_isVisible);
		}
	}

	public void SetVisibleForce(bool bVisible) {
		if(_isVisible != bVisible) {
			_isVisible = bVisible;
			_charaMat.SetVisibleForce(_isVisible);
		}
	}

	/// <summary>
	/// Applies a move vector with bounds and wall limits. The left edge is enforced only when
	/// moving left, the right edge only for players, and neither while _pushedIgnoreWall is set. Z
	/// is always clamped.
	/// </summary>
	public void MoveCore(Vector3 vec) {
		Vector3 pos = _transform.position + vec;
		Rect inbound = GroundManager.GetInboundRect();
	
		if(!_charaStatus._pushedIgnoreWall) {
			if(vec.x < 0 && pos.x < inbound.x) {		// 左角チェック
				pos.x = inbound.x;
			}
			if(_type == eCharaType.PLAYER) {
				if(pos.x > inbound.x + inbound.width) {		// 右角チェック
					pos.x = inbound.x + inbound.width;
				}
			}
		}
		// In the tutorial, enemies cannot go past (groundWidth - 0.5) * 1.5 in x.
		if(SequenceManager.IsTutorial() && _type == eCharaType.ENEMY) {
			pos.x = Mathf.Min(pos.x, (GroundManager.groundWidth-0.5f) * 1.5f);
		}

		pos.z = Mathf.Clamp(pos.z, inbound.y, (inbound.y + inbound.height));	// Z軸の画面はみ出しはどちらも有効
		_charaStatus._wallContact = false;
		List<Transform> collList = _battleManager.getWallTransform();
		foreach(Transform wall in collList) {
			if(wall == null) continue;

			Vector3 wallPos = wall.position;
			const float wallRange = 0.3f;			// 壁から壁までの半径をこの数値で調整
			// A wall blocks within a square whose half-size is 0.3 plus the scaled body radius.
			// For example, a radius of 0.5 at status 1 gives 0.8.
			float wallRadius = wallRange + _param.bodyRadius * _param.statusBodyRadius;
			if(Mathf.Abs(wallPos.x - pos.x) <= wallRadius && Mathf.Abs(wallPos.z - pos.z) <= wallRadius) {
				if(!_charaStatus._pushedIgnoreWall) {
					// Movement toward the wall on one axis is cancelled only if the old position
					// was already within range on that axis. This lets the character slide along a
					// wall instead of sticking to it.
					if(((wallPos.z - pos.z > 0) && (vec.z > 0)) ||
					   ((wallPos.z - pos.z < 0) && (vec.z < 0))) {
						if(Mathf.Abs(wallPos.x - _transform.position.x) <= wallRadius) {
							pos.z = _transform.position.z;
						}
					}
					
					if((wallPos.x - pos.x > 0 && vec.x > 0) ||
					   (wallPos.x - pos.x < 0 && vec.x < 0)) {
						if(Mathf.Abs(wallPos.z - _transform.position.z) <= wallRadius) {
							pos.x = _transform.position.x;
						}
					}
				}
				// Wall contact is reported even while walls are being ignored.
				_charaStatus._wallContact = true;
			}
		}
		_transform.position = pos;
	}

	/// <summary>
	/// Moves toward a target at the scaled speed and returns the distance still left. Example:
	/// moveSpeed 3, delta 0.02 and all multipliers 1 give 0.06 per step, so a target 1 unit away
	/// returns 0.94, while one 0.05 away is reached and returns 0.
	/// </summary>
	public float MoveTo(Vector3 target, bool force = false) {
		Vector3 vec = target - _transform.position;
		float move_speed = _param.moveSpeed * BattleManager.GetDeltaTime();
		move_speed *= _charaStatus._walkRate * _charaStatus.GetSupportMove() * _param.getAbilityMoveRate() * _param.statusMov;
		// Facing only changes when there is real horizontal motion (|dx| above 0.1), which avoids
		// flipping on tiny corrections.
		if(move_speed > 0 && Mathf.Abs(vec.x) > 0.1f) {
			_charaMat.SetDirection((vec.x < 0) ? eCharaType.PLAYER : eCharaType.ENEMY);
		}
		// With zero or negative speed the character stays put and reports the full distance.
		if(move_speed <= 0) {
			return vec.magnitude;
		}
		// A final step shorter than the per-step speed, or a forced move, covers the whole vector,
		// still subject to MoveCore's limits.
		if(vec.magnitude < move_speed || force) {	// 最後の移動
			MoveCore(vec);
			return 0f;

		} else {
			MoveCore(vec.normalized * move_speed);
			return vec.magnitude - move_speed;
		}
		
	}
		
	
	/// <summary>
	/// Sets a point target and clears any enemy target. Avoidance is requested if enemies are in
	/// range. With force, the walk and return times are zeroed so the move can start at once.
	/// </summary>
	public void RequestMoveTarget(Vector3 pos, bool force = false, bool jump = false) {
		_isMoveReq = true;
		_moveTarget = pos;
		_moveTargetJumpReq = jump;
		_isAvoidReq = (_nearEnemyList.Count > 0);
		_enemyTarget = null;
		_enemyTargetSub = null;
		_enemyTargetJumpReq = false;
		if(force) {
			_walkTime = 0f;
			_returnTime = 0f;
		}
	}
	
	/// <summary>
	/// Targets a character and cancels any point move. With force, the walk and return times are
	/// zeroed.
	/// </summary>
	public void RequestEnemyTarget(CharaBehavior target, bool force, bool jump) {
		_enemyTarget = target;
		_enemyTargetSub = target;
		_isMoveReq   = false;
		_moveTargetJumpReq = false;
		_enemyTargetJumpReq = jump;
		if(force) {
			_walkTime = 0f;
			_returnTime = 0f;
		}
	}
	
	/// <summary>
	/// Schedules the next action at now plus attackSpeed times rate, and the walk time follows it.
	/// Rate 0, as used by a counter, allows the next action immediately.
	/// </summary>
	public void ResetActionTime(float rate) {
		_actionTime = _battleManager.GetBattleTime() + _param.attackSpeed * rate;
		_walkTime = _actionTime;
	}
	
	public void SetActionTime(float time) {
		_actionTime = _battleManager.GetBattleTime() + time;
		_walkTime = _actionTime;
	}
	
	public void subActionTime(float time) {
		_actionTime -= time;
		_walkTime = _actionTime;
	}
	
	/// <summary>
	/// Holds off returning for one second of battle time; Attacked calls it on the attacker after a
	/// kill.
	/// </summary>
	public void ResetReturnTime() {
		_returnTime = _battleManager.GetBattleTime() + 1.0f;
	}
	
	public CharaBehavior GetNearEnemy() { 
		return _nearAttackChara;
	}

	/// <summary>
	/// Walks the near list in its sorted order and returns the first character within radius times
	/// nearRate and within the height window. A non-null target limits the result to that
	/// character.
	/// </summary>
	public CharaBehavior GetNearEnemy(CharaBehavior target, float nearRate) {
		float radius = _param.attackRadius * _param.statusAtkRadius;
		float my_height = JumpHeight;		// ジャンプ中の場合は浮いているから
		foreach(Pair<CharaBehavior, float> chapair in _nearEnemyList) {
			if(chapair.Chara == null) continue;
			if(chapair.Length > (radius * nearRate)) continue;					// 射程範囲外
			if(target != null && target != chapair.Chara) continue;				// 特定の対象を狙っている場合、それ以外は眼中になし。
			float tgt_height = chapair.Chara.JumpHeight;
			float diff_height = my_height - tgt_height;
			if(diff_height > _NoSearchHeight || diff_height < -_NoSearchHeight) continue;
			return chapair.Chara;
		}
		return null;
	}

	/// <summary>
	/// Shows a hit: a particle for critical and skill hits, a flash unless the hit was guarded,
	/// countered or missed, the damage number with its colour, motion and icon, status words on
	/// either side, and the hit sound.
	/// </summary>
	public void EffectDamage(int damage, float dmgRate, float dmgRate2, eDamageType damageType, CharaBehavior attacker, long attackFlag, int curse_damage) {
		Vector3 effPos = _transform.position + GroundManager.GetOffsetEffect();
		Vector3 scale = _bodyLocalScale;
		
		if(damageType == eDamageType.Critical || damageType == eDamageType.Skill) {		// クリティカルはセットで
			string particleName = "Prefab/BtEffect_HT_Normal_Nml";
			if(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ICE)) {
				particleName = "Prefab/BtEffect_HT_Normal_Ice";
			} else if(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.FIRE)) {
				particleName = "Prefab/BtEffect_HT_Normal_Fire";
			}
			Transform t = BattleEffectManager.Get().SetParticleSystem(false, particleName, effPos, scale);
			t.parent = _transform;
		}
		
		bool isPoison = Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISPOISON) || Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISCRACKUP);
		if(damageType != eDamageType.Guard && damageType != eDamageType.Counter && damageType != eDamageType.Miss) {
			_charaMat.SetDamage(isPoison);
		}
		
		if(_statusGage != null) {
			Color txt_color = Color.white;
			TxtDamage.eMoveType moveType = TxtDamage.eMoveType.Normal;
			TxtDamage.eIconType iconType = TxtDamage.eIconType.None;
			if(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ICE)) {
				iconType = TxtDamage.eIconType.Ice;
			} else if(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.FIRE)) {
				iconType = TxtDamage.eIconType.Fire;
			}
			// Colours: magenta for poison or crackup, red when the defence rate amplified damage,
			// blue when it reduced it, and white otherwise. Curse damage overrides the colour
			// below.
			if(isPoison) {
				txt_color = new Color(1.0f, 0.0f, 1.0f, 1.0f);
			} else if(dmgRate > 1.0f) {
				txt_color = Color.red;
			} else if(dmgRate < 1.0f) {
				txt_color = Color.blue;
			}
			
			// Text motion: Protect for a guard or reduced damage, Weak for amplified, critical or
			// skill hits, then Protect again if only the max-HP rate reduced the damage.
			if(damageType == eDamageType.Guard) {
				moveType = TxtDamage.eMoveType.Protect;
			} else if(dmgRate > 1.0f) {
				moveType = TxtDamage.eMoveType.Weak;
			} else if(dmgRate < 1.0f) {
				moveType = TxtDamage.eMoveType.Protect;
			} else if(damageType == eDamageType.Critical) {
				moveType = TxtDamage.eMoveType.Weak;
			} else if(damageType == eDamageType.Skill) {
				moveType = TxtDamage.eMoveType.Weak;
			} else if(dmgRate2 < 1.0f) {
				moveType = TxtDamage.eMoveType.Protect;
			}
			
			if(damageType == eDamageType.Critical) {
				if(attacker != null) {
					attacker._statusGage.SetResultStatus(StatusMessage.eStatusType.Critical);
				}
			} else if(damageType == eDamageType.Guard) {
				Transform t = BattleEffectManager.Get().SetParticleSystem(false, "Prefab/BtEffect_HT_StatusGuard", effPos, scale);
				t.parent = _transform;
			} else if(damageType == eDamageType.Counter) {
				_statusGage.SetResultStatus(StatusMessage.eStatusType.Counter);
			} else if(damageType == eDamageType.Miss) {
				if(attacker != null) {
					attacker._statusGage.SetResultStatus(StatusMessage.eStatusType.Miss);
				}
			}

			if(curse_damage > 0) {
				txt_color = new Color(0.6f, 0.1f, 0.6f, 1.0f);
			}
			
			_statusGage.SetResultText(damage.ToString(), txt_color, 1.0f, moveType, iconType);
		}

		if(attacker != null && attacker._statusGage != null) {
			if(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.GUARD_BREAK)) {
				attacker._statusGage.SetResultStatus(StatusMessage.eStatusType.GuardBreak);
			}
		}
		
		// SE
		string se_name;
		// Sound priority: guard and counter first, then any hit on a player, then hits without an
		// attacker (poison versus other), then the attacker's own sound, and finally a choice
		// based on weapon kind, gender, job and bullet or magic flags.
		if(damageType == eDamageType.Guard || damageType == eDamageType.Counter) {
			se_name = "SE_GUARD";
		} else if(_type == eCharaType.PLAYER) {
			se_name = "SE_DAMAGE_01";
		} else if(attacker == null) {
			if(isPoison) {
				se_name = "SE_ARROW_HIT_01";			
			} else {
				se_name = "SE_DAMAGE_01";
			}
		} else if(attacker._damageSE != null) {
			se_name = attacker._damageSE;
		} else {
			bool bullet = Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISBULLET);
			JOB_TYPE job = attacker._param.jobType;
			WeaponKind kind = attacker._param.WeaponParam == null ? WeaponKind.FIST : attacker._param.WeaponParam.type;
			GENDER_TYPE gender = attacker._param.genderType;
			if(kind == WeaponKind.FIST && gender == GENDER_TYPE.Beast && !bullet) {
				se_name = "SE_ENEMY_HIT_CUT";
				
			} else if(kind == WeaponKind.FIST && !bullet) {
				if(attacker._isLastNormalAttack) {
					se_name = "SE_GRAPPLE_02";
				} else {
					se_name = "SE_PUNCH23";
				}
				
			} else if(	(job == JOB_TYPE.NORMAL ||
						job == JOB_TYPE.SHIELD) &&
						!bullet	) {
				se_name = "SE_ZANGEKI_01";
			} else {
				if(!bullet) {
					se_name = "SE_ATTACK_01";
				} else {
					if(Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISMAGIC)) {
						se_name = "SE_MAGIC_HIT_01";
					} else {
						se_name = "SE_ARROW_HIT_01";
					}
				}
			}
		}
		SePlayer se = SoundManager.GetSePlayer();
		se.PlaySE(se_name, _transform.position, 1.0f, false);
		
		// Critical SE 
		if (damageType == eDamageType.Critical) {
			se.PlaySE("SE_CRITICAL", _transform.position, 1.0f, false);
		}
	}

	public void ExecActionEvent() {
		if(_behaviorArray == null) return;
		if(_behaviorIndex >= _behaviorArray.Count) return;
		_behaviorArray[_behaviorIndex].ExecActionEvent();
	}
	
	public void SetMarkerBlink(bool flag) {
		if(_marker != null) {
			_marker.SetBlink(flag);
		}
	}
	
	public void SetCharaBlink(bool flag) {
		_charaMat.SetBlink(flag);
	}

	public void Attack(eDamageType damageType, CharaBehavior target, int damage, float pushPower, long attackFlag) {
		Attack(damageType, target, damage, pushPower, attackFlag, null, 1);
	}

	public void Attack(eDamageType damageType, CharaBehavior target, int damage, float pushPower, long attackFlag, Bullet bullet) {
		Attack(damageType, target, damage, pushPower, attackFlag, bullet, 1);
	}
	
	/// <summary>
	/// Computes outgoing damage in order: attack count, critical multiplier and critical abilities,
	/// skill arts roll, ability attack rate, counter rate, status CalcAttack, extra flag rolls,
	/// element conflict, then flat weapon attack. It then applies the hit to the target and handles
	/// mission, mutation trigger and HP steal.
	/// </summary>
	public void Attack(eDamageType damageType, CharaBehavior target, int damage, float pushPower, long attackFlag, Bullet bullet, int target_num) {
		if(target == null) return;

		// 通常攻撃回数
		_param.incAttackNum(damageType);

		// クリティカル攻撃系
		if(damageType == eDamageType.Critical) {
			// Critical hits deal 1.5 times damage by default. With HighCritical abilities, the
			// highest param0 replaces that multiplier and every ability's flags are merged in. For
			// example, 100 becomes 150, or 200 with a 2.0 ability.
			float criticalParam = 1.5f;
			List<skillParameter> skillHiList = _param.GetAbilityList(ABILITY_TYPE.HighCritical);
			if(skillHiList.Count > 0) {
				long flag_HighCritical = 0;
				skillParameter param0_hight = null;
				skillHiList.ForEach(sp => {
					flag_HighCritical |= sp.flag;
					if( param0_hight == null || 
						param0_hight.param0 < sp.param0) {
						param0_hight = sp;
					}
				});
				attackFlag |= flag_HighCritical;
				criticalParam = param0_hight.param0;
			}
			damage = Mathf.FloorToInt(damage * criticalParam);
			{
				List<skillParameter> skillCriticalList = _param.GetAbilityList(ABILITY_TYPE.CriticalFlag);
				skillCriticalList.ForEach(skillCritical => {
					// Each CriticalFlag ability rolls separately against param0; each success adds
					// its flags and param1 to the knockback.
					if(UnityEngine.Random.Range(0f, 1f) < skillCritical.param0) {					// クリティカル確率
						float param = skillCritical.param1;											// スキルノックバック力を格納
						attackFlag |= skillCritical.flag;											// 属性フラグを格納
						pushPower += param;															// ノックバック計算
					}
				});
			}
		}
		
		// アクティブスキル
		if(damageType == eDamageType.Skill) {
			skillParameter attackSkill = _param.GetAbility(ABILITY_TYPE.ArtsFlag);
			if(attackSkill != null) {
				if(UnityEngine.Random.Range(0f, 1f) < attackSkill.param0) {
					float param = attackSkill.param1;											// スキルノックバック力を格納
					attackFlag |= attackSkill.flag;												// 属性フラグを格納
					pushPower += param;															// ノックバック計算
				}
			}
		}

		float _rate = _param.GetAbilityAttack(_type, target, false, damageType);

		// 攻撃力
		damage = Mathf.FloorToInt(damage * _rate);

		// 反撃
		if(_isCounterReq) {
			// While a counter is pending, the counter multiplier chosen in Attacked scales the
			// strike.
			damage = Mathf.FloorToInt(damage * _counterRate);
		}

		// ステータス
		_charaStatus.CalcAttack(ref damageType, ref damage, ref attackFlag, this, target);

		// 追加フラグ
		if(damageType != eDamageType.Skill) {
			List<skillParameter> skillExtraList = _param.GetAbilityList(ABILITY_TYPE.ExtraFlag);
			skillExtraList.ForEach(skillExtra => {
				if(UnityEngine.Random.Range(0f, 1f) < skillExtra.param0) {					// 確率
					attackFlag |= skillExtra.flag;											// 属性フラグを格納
				}
			});
		}

		// 属性処理
		if(	Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.FIRE) && 
			Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ICE)) {
			if(Constants.GetAttackFlag(_param.weaponFlag, ATTACK_FLAG.ICE)) {
				attackFlag &= ~2L;
			} else {
				attackFlag &= ~4L;
			}
		}

		// 攻撃力（メイン）
		int weaponAtk = _param.weaponAtk;
		// Weapon attack is added after every multiplier, so it is never scaled; 150 plus 20 gives
		// 170.
		damage += weaponAtk;

		// ダメージ処理
		int dmg = target.Attacked(damageType, this, damage, pushPower, attackFlag, bullet);

		// ミッション 敵に与えたダメージ
		if(target._type == eCharaType.ENEMY) {
			// Missions count the damage the target actually took, not the amount sent.
			_battleManager.Mission_damageValue(dmg);
		}

		// アチーブメント 敵から受けたダメージ
		if(target._type == eCharaType.PLAYER && _type == eCharaType.ENEMY) {
			AchievementManager.DmgTaken |= (dmg > 0);
		}

		// 変身（雑魚には無効。自動変身の判定はここで行う。）
		if(target._type == eCharaType.ENEMY && target.IsAlive() && damageType != eDamageType.Skill && !target.isMutated() && !target.isMutating()) {
			skillParameter skillMutate = target._param.GetAbility(ABILITY_TYPE.Mutate);
			if(skillMutate != null) {
				target.setMutate(this, skillMutate.param1, skillMutate.param2, skillMutate.param3, skillMutate.param4);
				dispExclamation();
			}
		}
		
		// 吸収
		{
			// HP steal adds up every StealHP ability using param2 for skill hits, param1 for
			// criticals and param0 otherwise, applied to the dealt damage. For example, 200 damage
			// at 0.1 heals 20.
			List<skillParameter> skillStealHPList = _param.GetAbilityList(ABILITY_TYPE.StealHP);
			int healval = 0;
			skillStealHPList.ForEach(skillStealHP => {
				if( damageType == eDamageType.Skill) {
					healval += Mathf.FloorToInt(skillStealHP.param2 * dmg);
				} else if(damageType == eDamageType.Critical) {
					healval += Mathf.FloorToInt(skillStealHP.param1 * dmg);
				} else {
					healval += Mathf.FloorToInt(skillStealHP.param0 * dmg);
				}
			});
			if(healval > 0) {
				Heal(healval, 0, false, this);
			}
		}
	}
	
	/// <summary>
	/// A hit without an attacker; checkPushWall uses it to deal the Force push from walls.
	/// </summary>
	public static void AttackOther(eDamageType damageType, CharaBehavior target, int damage, float pushPower, long attackFlag) {
		target.Attacked(damageType, null, damage, pushPower, attackFlag);
	}

	private int Attacked(eDamageType damageType, CharaBehavior attacker, int damage, float pushPower, long attackFlag) {
		int ret = Attacked(damageType, attacker, damage, pushPower, attackFlag, null);
		return ret;
	}
	
	/// <summary>
	/// Applies an incoming hit and returns the damage actually subtracted, 0 when the hit is
	/// ignored. The checks run in order: battle sequence, steel guard, player skill immunity,
	/// invisibility to bullets, mutation, resurrection, death, parachute and height.
	/// </summary>
	private int Attacked(eDamageType damageType, CharaBehavior attacker, int damage, float pushPower, long attackFlag, Bullet bullet) {
		bool skillAvoidPlayer = false;
		BattleManager.eBattleSeq battleSeq = _battleManager.GetBattleSequence();

		if(battleSeq != BattleManager.eBattleSeq.Battle)	return 0;
		
		// 鉄壁ガード状態
		if(_charaStatus.isSteelGuard()) {
			if(	!Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISPOISON) &&
				!Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISCRACKUP)) {
				_charaMat.SetShake(CharaMaterial.eShakeMode.OneShot, 0.3f, 2.0f);
				SoundManager.GetSePlayer().PlaySE("SE_GUARD", _transform.position, 1.0f, false);
			}
			return 0;
		}
		
		// アクティブスキルは、味方を攻撃しない（当たらない）
		if(GetBehaviorMode() == eBehaviorMode.Skill && 
		   isSkillAction && 
		   !isSkillAccumulate && 
		   _type == eCharaType.PLAYER &&
		   damageType != eDamageType.Force) {
			SKILL_TYPE skillType = SKILL_TYPE.MAX;
			if(skillUtil != null) {
				skillType = skillUtil.SkillType;
			} else {
				skillType = (SKILL_TYPE)_param.atvSkillID;
			}
			// ロックオンスキルの場合は攻撃を受ける
			if(Constants.isSkillLockType(skillType)) {
				skillAvoidPlayer = true;
			} else {
				return 0;
			}
		}
		
		// 当たり判定除外状態
		if(!_isVisible) {
			// While invisible, only bullets that are neither Skill nor Force miss; melee still
			// lands.
			if(damageType != eDamageType.Skill && damageType != eDamageType.Force && Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISBULLET)) {
				return 0;
			}
		}
		
		// 変身中
		if(isMutating()) return 0;
		
		// 復活中
		if(isResurrecting()) return 0;

		// Dead
		if(!IsAlive()) return 0;
		
		// 簡易ジャンプ終了していない場合は無敵
		if(isParachuting()) return 0;

		// Example: defender at height 0.8 and attacker at 0.2 give a gap of 0.6, above 0.5, so the
		// hit is ignored.
		float jumpHeightDiff = (attacker != null) ? JumpHeight - attacker.JumpHeight : JumpHeight;
		if(jumpHeightDiff > _HitNearAttackHeight) return 0;		// より高くジャンプしている場合、攻撃を受けない

		Bullet reflection_bullet = null;
		// 遠距離攻撃と反射バリア
		if(damageType != eDamageType.Skill && 
		   bullet != null && 
		   Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISBULLET)) {
			// 反射バリア
			bool attackIsReflectionBullet = Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISREFLECTION_BULLET);
			bool isHate = _charaStatus.isDown() || _charaStatus.isStop() || _charaStatus.isBone() || _charaStatus.isSteelGuard();
			if(	!attackIsReflectionBullet && 
				!isHate) {
				List<skillParameter> skillList = _param.GetAbilityList(ABILITY_TYPE.ReflectionBullet);
				if(skillList.Count > 0) {
					// スキルを統合
					skillParameter skillReflectionBullet = new skillParameter();
					{
						long skill_flag = 0;
						float p0=0f,p1=0f,p2=0f,p3=0f,p4=0f;
						skillList.ForEach(sp => {
							if(sp.param0 > p0) p0 = sp.param0;
							if(sp.param1 > p1) p1 = sp.param1;
							if(sp.param2 > p2) p2 = sp.param2;
							if(sp.param3 > p3) p3 = sp.param3;
							if(sp.param4 > p4) p4 = sp.param4;
							skill_flag |= sp.flag;
						});
						
						skillReflectionBullet.skillid = skillList[0].skillid;
						skillReflectionBullet.name = skillList[0].name;
						skillReflectionBullet.text = string.Empty;
						skillReflectionBullet.ability = ABILITY_TYPE.ReflectionBullet;
						skillReflectionBullet.param0 = p0;
						skillReflectionBullet.param1 = p1;
						skillReflectionBullet.param2 = p2;
						skillReflectionBullet.param3 = p3;
						skillReflectionBullet.param4 = p4;
						skillReflectionBullet.iParam0 = 0;
						skillReflectionBullet.flag = skill_flag;
					}
					
					{
						bool isMagic = Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISMAGIC);
						// Magic bullets use param2 for the reflected share and param3 for speed;
						// other bullets use param0 and param1. Both must be positive to reflect.
						float bReflectionRate = isMagic ? skillReflectionBullet.param2 : skillReflectionBullet.param0;				// 反射率
						float bReflectionRateRate = isMagic ? skillReflectionBullet.param3 : skillReflectionBullet.param1;			// 反射弾速度
						if(bReflectionRate > 0 && bReflectionRateRate > 0) {	// 反射
							// Reflected damage is the bullet's damage times the share, truncated;
							// 80 at 0.5 gives 40. The new bullet travels opposite to the incoming
							// bullet's x direction, at the speed value.
							int bbulletRate = (int)(bullet.Damage * (bReflectionRate));		// 反射バリアのパーセンテージからダメージ取得
							Vector2 bulletVel = bullet.Velocity;
							float bulletSignPlayer = (bulletVel.x < 0) ? bReflectionRateRate : -bReflectionRateRate;
							GameObject reflectionObj = new GameObject("bullet");
							reflectionObj.transform.parent = _battleManager.Group_Bullet;
							long nFlag = skillReflectionBullet.flag;
							long flag_ = attackFlag | nFlag;
							flag_ = Constants.AddAttackFlag(flag_ , ATTACK_FLAG.ISREFLECTION_BULLET);
							GameObject reflection = bullet.effect;
							// For a leftward reflection, the source bullet's effect object is
							// turned 180 degrees about y before it is cloned, so the clone faces
							// the new direction.
							if(bulletSignPlayer < 0) {
								reflection.transform.Rotate(new Vector3(0, 180, 0));
							}
							GameObject newgo = GameObject.Instantiate(reflection) as GameObject;
							ParticleSystem[] particleSystems = newgo.GetComponentsInChildren<ParticleSystem>();
							if(particleSystems != null && particleSystems.Length > 0) {
								foreach(ParticleSystem particleSys in particleSystems) {
									// Each particle system is pre-simulated by one second so that
									// the cloned effect is already showing when it appears.
									particleSys.Simulate(1f);
									particleSys.Play(true);
								}
							}
							Bullet newbullet = reflectionObj.AddComponent<Bullet>();
							
							newbullet.Initialize(newgo, this, _type, new Vector2(bulletSignPlayer, 0), bbulletRate, flag_ , bullet.PushPower, damageType, false);
							
							// エフェクト描画
							{
								// Any previous reflection effect is destroyed so that only one
								// barrier effect is attached.
								Transform current_reflection = _transform.FindChild("REFLECTION_EFF");
								if(current_reflection != null) {
									Destroy(current_reflection.gameObject);
								}
								Vector3 effPos = _transform.position + GroundManager.GetOffsetEffect();
								string effName = isMagic ? "Prefab/BtEffect_SP_BarrierShield4" : "Prefab/BtEffect_SP_BarrierShield3";
								bool front = bulletSignPlayer > 0 ? true : false;
								Transform reflectEff = BattleEffectManager.Get().SetParticleSystem(false, effName, effPos, _bodyLocalScale, 1.0f, true, true);
								reflectEff.name = "REFLECTION_EFF";
								reflectEff.parent = _transform;
								if(!front) {
									reflectEff.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
								}
							}	
							// The incoming bullet's multi-hit is stopped after it has been
							// reflected.
							bullet.StopMultihit();

							// 弾軽減
							if(Mathf.Abs(skillReflectionBullet.param4 - 1f) <= float.Epsilon) {
								return 0;
							}
							damage = (int)(damage * (1 - skillReflectionBullet.param4));
							if(damage <= 0) {
								damage = 1;
							}
							reflection_bullet = newbullet;
						}
					}
				}
			}
		}
	
		float _rate;
		// Defence applies unless the hit has the crackup or guard-break flags. The result never
		// drops below 1, so 100 at a 0.4 rate leaves 40.
		if(!Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISCRACKUP) &&
		   !Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.GUARD_BREAK)) {		// クラックアップ攻撃からは防御しない
			_rate = _param.GetAbilityDefence(_type, attacker, false, damageType);
			damage = Mathf.FloorToInt(damage * _rate);
			if(damage <= 0) {
				damage = 1;			// 無敵にはならない
			}
		}

		// 低空飛行しているときは、 微妙にダメージを受ける（ノックバック処理）
		if(!isParachuting() && jumpHeightDiff > 0.1f) {
			damage = (int)(damage * 1.5f);
			reqState(eCharaState.DamageS);
			SetState(eCharaState.Wait);
			SetBehaviorIndex(_behaviorArray.Count);
		}
		
		// ステータス
		long	cancelAttackFlag = 0;
		float	defStat_Rate = 1f;
		float	defMaxHP_Rate = 1f;
		// Status effects may change the damage and flags, raise cancel flags and return two
		// defence rates. Those rates are also sent to EffectDamage for colour and text choice.
		_charaStatus.CalcAttackedPre(ref damage, ref attackFlag, ref cancelAttackFlag, ref defStat_Rate, ref defMaxHP_Rate, damageType, attacker, this);

		// ステータスに影響を受けない値が必要
		int pre_damage_for_other = damage;		

		// Both rates multiply the damage: 100 * 0.8 * 0.5 gives 40. A hit that had damage before
		// this step keeps at least 1.
		damage = Mathf.FloorToInt(damage * defStat_Rate * defMaxHP_Rate);
		if( pre_damage_for_other > 0 &&
			damage <= 0) {
			damage = 1;					// 無敵にはならない
		}
		
		// Only normal or critical melee hits record the attacker as _damagedTarget.
		if(damageType == eDamageType.Normal || damageType == eDamageType.Critical) {
			if(!Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISBULLET)) {		// 射撃以外　→　物理など
				_damagedTarget = attacker;
			}
		}
		
		// 防御
		bool guard = false;
		// Guarding needs Wait, Walk or Guard state, no counter pending or running, and not a
		// shield user who has lost the shield. Skill hits can only be guarded when they carry the
		// magic-circle flag.
		bool enableState = (_state == eCharaState.Wait || _state == eCharaState.Walk || _state == eCharaState.Guard) ? true : false;
		bool shield = false;
		if(_param.UseShield && !_param.HaveShield)
			shield = true;
		// ガード発動決定
		if(enableState && !_isCounterReq && !_isCounterAttack && !shield) {
			if(damageType != eDamageType.Skill || 
			  (damageType == eDamageType.Skill && Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISMAGICCIRCLE))) {	// WaveMagicは常時GuardEvent扱い
				// ガード非対象技条件
				if(	damageType != eDamageType.Force && 
					!isMutating() && 
					!_charaStatus.isStop() && 
					!_charaStatus.isSteelGuard() &&
					!isThrown()) {
					
					// ガードレート
					if(UnityEngine.Random.Range(0f, 1f) < _param.guardRate) {
						guard = true;
					}
					
					// ジョブ補正
					if(_param.jobType == JOB_TYPE.SHIELD && Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISBULLET)) {
						guard = true;
						if(bullet != null && Constants.GetActionFlag(_param.Aparam, ACTION_FLAG.MULTIHITGURD)) {
							// 射撃マルチヒット停止
							bullet.StopMultihit();	
						}
					}
				}
			}
		}
		
		// ガードによるダメージ軽減（％）
		if(guard && !_isCounterReq) {
			// A guard keeps 40% of the damage by default, or the HighGuard param0 share; 50
			// becomes 20. The guard motion and the Guard damage type are used only when the
			// reduced hit would not kill.
			float ratio = 0.4f;
			skillParameter skillHighGuard = _param.GetAbility_Param0(ABILITY_TYPE.HighGuard);
			if(skillHighGuard != null) {
				ratio = skillHighGuard.param0;
			}
			int temp = damage;
			damage = Mathf.FloorToInt(damage * ratio);
			if( temp > 0 &&
			    damage <= 0) {
				damage = 1;			// 無敵にはならない
			}
			if(_param.hp > damage) {	// 死なない場合のみ
				// With HITSTOP, the guard motion is layered directly over the current state;
				// otherwise Guard is queued at double speed through a reset to Wait.
				if(Constants.GetActionFlag(_param.Aparam, ACTION_FLAG.HITSTOP)) {
					SetMotionState(eCharaMotionState.MotionGuard, 1, 1.0f, 0, 2.0f, true);
				} else {
					reqStateSpeed(eCharaState.Guard, 2f);
					SetState(eCharaState.Wait);
				}
				_charaMat.SetShake(CharaMaterial.eShakeMode.OneShot, 0.4f, 1.0f);
				damageType = eDamageType.Guard;
			}
		} else
		// 小ダメージの場合で、ノックバックフラグがある場合はDamageを表示する。
		if(Constants.GetActionFlag(_param.Aparam, ACTION_FLAG.KNOCKBACK)) {
			bool walking = _state == eCharaState.Walk;
			bool setreq = false;
			if(walking) {
				if(bullet != null && 
				   Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISBULLET))	//  射撃だけは対象
				{
					Vector2 bulletVel = bullet.Velocity;
					float signPlayer = bulletVel.x;
					eCharaType direction = _charaMat.GetDirection();
					if((signPlayer > 0 && direction == eCharaType.PLAYER) ||
					   (signPlayer < 0 && direction == eCharaType.ENEMY )) {
						setreq = true;
					}
				}
				if(setreq) {
					float speed = 2f;
					reqStateSpeed(eCharaState.DamageS, speed);
					SetState(eCharaState.Wait);
				}
			}
		}

		// カウンターチェック
		if(damageType != eDamageType.Skill && damageType != eDamageType.Force && attacker != null && !_isCounterReq && !_isCounterAttack && _CounterRigorTime <= 0 &&
		   bullet == null && !Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISBULLET) && !Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISPOISON) && !Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISCRACKUP)) {
			skillParameter skillCounter_param0 = null;				// PARAMTYPE.FLOAT: 発動確率
			skillParameter skillCounter_param1 = null;				// PARAMTYPE.FLOAT: ダメージ倍率
			skillParameter skillCounter_param2 = null;				// PARAMTYPE.FLOAT: 受けるダメージ倍率
			skillParameter skillCounter_param3 = null;				// PARAMTYPE.FLOAT: クリティカル攻撃に対する発動確率
			skillParameter skillCounter_param4 = null;				// PARAMTYPE.FLOAT: 反撃硬直時間
			List<skillParameter> skillCounterList = _param.GetAbilityList(ABILITY_TYPE.Counter);
			if(skillCounterList.Count > 0) {
				long flag = 0;
				float param0_tmp = 0;
				float param1_tmp = 0;
				float param2_tmp = 0;
				float param3_tmp = 0;
				float param4_tmp = 0;
				int index = 0;
				// Several Counter abilities merge: the highest of param0 to param3 and the lowest
				// stiffness param4 each come from whichever ability holds them, and all flags are
				// combined.
				skillCounterList.ForEach(sp => {
					flag |= sp.flag;
					if(index == 0) {
						param0_tmp = sp.param0;		// 発動確率
						param1_tmp = sp.param1;		// ダメージ倍率
						param2_tmp = sp.param2;		// 受けるダメージ倍率
						param3_tmp = sp.param3;		// クリティカル攻撃に対する発動確率
						param4_tmp = sp.param4;		// 反撃硬直時間
						skillCounter_param0 = sp;
						skillCounter_param1 = sp;
						skillCounter_param2 = sp;
						skillCounter_param3 = sp;
						skillCounter_param4 = sp;
					} else {
						if(param0_tmp < sp.param0) {
							param0_tmp = sp.param0;
							skillCounter_param0 = sp;
						}
						if(param1_tmp < sp.param1) {
							param1_tmp = sp.param1;
							skillCounter_param1 = sp;
						}
						if(param2_tmp < sp.param2) {
							param2_tmp = sp.param2;
							skillCounter_param2 = sp;
						}
						if(param3_tmp < sp.param3) {
							param3_tmp = sp.param3;
							skillCounter_param3 = sp;
						}
						if(param4_tmp > sp.param4) {
							param4_tmp = sp.param4;
							skillCounter_param4 = sp;
						}
					}
					++index;
				});
				
				if(skillCounter_param0 != null && skillCounter_param1 != null && skillCounter_param2 != null && skillCounter_param3 != null && skillCounter_param4 != null)
				{
					// Criticals can be countered only if the chosen param3 is positive. The roll
					// itself always uses param0.
					if(	damageType != eDamageType.Critical ||																				// クリティカル
						(damageType == eDamageType.Critical && skillCounter_param3.param3 > 0)) {											// クリティカルに対する発動確率がある
						bool counter = (UnityEngine.Random.Range(0f, 1f) < skillCounter_param0.param0);										// スキル発動確率
						if(counter) {
							bool inRange = false;
							// The attacker must be in the near list, meaning within this
							// character's reach, for the counter to fire.
							foreach(Pair<CharaBehavior, float> pair in _nearEnemyList) {
								if(pair.Chara == attacker)
								{
									inRange = true;
									break;
								}
							}
							if(inRange) {
								// A counter marks the hit as Counter, clears the action wait,
								// stores the flags, target, multiplier and stiffness, plays the
								// guard motion, and scales the incoming damage by param2 with a
								// floor of 1.
								damageType = eDamageType.Counter;
								ResetActionTime(0f);
								_isCounterReq = true;
								_CounterAttackFlag = flag;
								_CounterTarget = attacker;
								_counterRate = skillCounter_param1.param1;
								_CounterRigorTime = skillCounter_param4.param4;
								SetMotionState(eCharaMotionState.MotionGuard, 1, 1.0f, 0, 2.0f, true);
								_charaMat.SetShake(CharaMaterial.eShakeMode.OneShot, 0.4f, 0.6f);
								int temp = damage;
								damage = Mathf.FloorToInt(damage * skillCounter_param2.param2);			// 受けるダメージ倍率
								if(temp > 0 && damage <= 0) {
									damage = 1;													// 無敵にはならない
								}
							}
						}
					}
				}
			}
		}
		
		// A NORMAL-job attacker with the WARRIOR action deals 10% more to a SHIELD-job defender,
		// truncated.
		if(attacker != null && 
		   Constants.GetActionFlag(attacker._param.Aparam, ACTION_FLAG.WARRIOR) &&
		   attacker._param.jobType == JOB_TYPE.NORMAL &&
		   _param.jobType == JOB_TYPE.SHIELD) {
			damage = (int)(damage * 1.1f);
		}
		
		int curse_damage = -1;
		// Curse adds flat damage and uses up one curse stack; the value is also passed to
		// EffectDamage to colour the number.
		if(_charaStatus.isCurse()) {
			curse_damage = _charaStatus.getCurseDamage();
			damage += curse_damage;
			_charaStatus.decCurse();
		}
		
		// Guts invincibility zeroes the hit and skips the hit streak and the on-screen effects.
		if(isGutsInvincibility) {
			damage = 0;
		} else {
			// 連続、被弾エフェクト
			float time_now = BattleManager.Get().GetBattleTime();
			if(time_now - _previousHitTime < 0.25f) {
				++_attackedCount;
			} else {
				_attackedCount = 1;		// この連続性途切れたので0からカウント開始
			}
			_previousHitTime = time_now;

			EffectDamage(damage, defStat_Rate, defMaxHP_Rate, damageType, attacker, attackFlag, curse_damage);
		}

		// Force hits enter this branch even at 0 damage, so status post-processing and knockback
		// still run for pushes.
		if(damage > 0 || damageType == eDamageType.Force) {
			if(damage > 0) {		// Forceの場合ダメージ 0
				SetVisible(true);
			}

			bool prewarn = isWarnLife();
			int pre_hp = _param.hp;
			_param.hp -= damage;
			int hp = _param.hp;

			// A surviving hit with the CANCEL flag resets all three skill rate buffs to 1. Cancel
			// is shown only if a buff was actually active.
			if(damage > 0 && hp > 0 && Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.CANCEL)) {
				float atkRate = _param.skillAtkRate;
				float movRate = _param.skillMovRate;
				float defRate = _param.skillDefRate;
				
				_param.skillAtkRate = 1f;
				_param.skillMovRate = 1f;
				_param.skillDefRate = 1f;
				
				if( _param.skillAtkRate != atkRate ||
					_param.skillMovRate != movRate ||
					_param.skillDefRate != defRate) {
					_statusGage.SetResultStatus(StatusMessage.eStatusType.Cancel);
				}
			}
			// ボスの場合
			if(_param.isRaidBoss) {
				EnemyManager.Get().SetRaidHp(_param.hp);
			}

			bool reqDamageStateS = false;		// ダメージステートリクエスト
			bool reqSuperArmorHit = false;		// スーパーアーマー攻撃リミット判定
			bool reqServeArmorHit = _param.isBigBossType();		// 大型敵はスーパーアーマー超えても吹っ飛ばない
			// Skill hits that are not magic circles and not exempted by a lock-on skill cause a
			// flinch. Big bosses flinch from them only while in Walk or Wait.
			if(damageType == eDamageType.Skill && 
			   !Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.ISMAGICCIRCLE) &&
			   !skillAvoidPlayer) {		// アクティブスキルによるダメージは仰け反る
				bool isDamaging = _state == eCharaState.Walk || _state == eCharaState.Wait;
				if(!reqServeArmorHit || isDamaging) {
					reqDamageStateS = true;
				}
			}
			
			// スーパーアーマー機能のある敵は攻撃を受けても仰け反らない。続いてダメージを受ければ仰け反る。（まとめて仰け反る）
			if(isSkillAction && _type == eCharaType.ENEMY) {
				skillParameter skillSuperArmor = _param.GetAbility_Param0(ABILITY_TYPE.SuperArmor);
				if(skillSuperArmor != null) {
					int superArmor = SuperArmorDamage;
					if(damageType == eDamageType.Skill && skillSuperArmor.param2 > 0f) {
						superArmor += damage;
					}
					if(damageType != eDamageType.Skill && skillSuperArmor.param1 > 0f) {
						superArmor += damage;
					}
					
					if(reqDamageStateS && superArmor < skillSuperArmor.param0) {		// アーマー超えてない場合は仰け反りキャンセル
						reqDamageStateS = false;
						reqSuperArmorHit = true;
					}
					SuperArmorDamage = superArmor;
				}
			}

			// The flinch is queued as a request and applied through a Wait reset, and the running
			// behavior is stopped.
			if(reqDamageStateS) {
				reqState(eCharaState.DamageS);							// InitializeStatusがかかる関係上、リクエスト側に積む
				SetState(eCharaState.Wait);
				SetBehaviorIndex(_behaviorArray.Count);
			}

			if(reqSuperArmorHit) {
				pushPower = 0f;
			}
			
			// 根性
			if(pre_hp > 0 && hp <= 0) {
				skillParameter skillGuts = _param.GetAbility_Param0(ABILITY_TYPE.Guts);
				if(skillGuts != null &&
				   _nGutsNum < (int)skillGuts.param5 &&
				   damage >= (int)skillGuts.param0) {
					hp = (int)skillGuts.param4;
					_param.hp = hp;
					_fGutsInvincibilityTime = skillGuts.param6;
					_nGutsNum++;
					
					// バイアス
					_param.AddSkillBonus(skillGuts.param1, skillGuts.param2, skillGuts.param3);
				}
			}

			_charaStatus.CalcAttackedPost(damage, pushPower, attackFlag, cancelAttackFlag, skillAvoidPlayer);
			_charaStatus.CalcAttackedPost_Curse(attacker, attackFlag, cancelAttackFlag, damageType);

			// 盾破壊
			break_shield(attackFlag, attacker, damageType);

			// On a kill, the attacker gets KillUp bonuses, a chance at a mana bonus (players
			// versus enemies) or enemy mana (PvP units), and a delayed return. This character's
			// status is reset only when there was an attacker.
			if(pre_hp > 0 && hp <= 0) {
				if(attacker != null) {
					// アタッカー側へバイアス
					List<skillParameter> skillKillUpList = attacker._param.GetAbilityList(ABILITY_TYPE.KillUp);
					skillKillUpList.ForEach(skillKillUp => {
						attacker._param.AddSkillBonus(skillKillUp.param1, skillKillUp.param2, skillKillUp.param3);
					});
					
					// マナハンター
					if(attacker._type == eCharaType.PLAYER && _type == eCharaType.ENEMY) {
						skillParameter skillManaHunter = attacker._param.GetAbility_Param0(ABILITY_TYPE.ManaHunter);
						if(skillManaHunter != null) {
							float bonusRate = 1.0f;
							if(damageType == eDamageType.Critical) {
								bonusRate = skillManaHunter.param1;
							} else if(damageType == eDamageType.Skill) {
								bonusRate = skillManaHunter.param2;
							} else {
								bonusRate = skillManaHunter.param0;
							}
							if(UnityEngine.Random.Range(0f, 1f) < bonusRate) {
								_playerManager.GenerateManaBonus(_transform.position);
							}
						}
					} else if(attacker._param.isPVPUnit) {
						skillParameter skillManaHunter = attacker._param.GetAbility_Param0(ABILITY_TYPE.ManaHunter);
						if(skillManaHunter != null) {
							if(UnityEngine.Random.Range(0f, 1f) < skillManaHunter.param0) {
								PVPEnemyManager mgr = PVPEnemyManager.Get();
								mgr.AddManaToEnemy(1);
							}
						}
					}
					
					attacker.ResetReturnTime();
					_charaStatus.ResetStatus();		// ステータスリセット
				}
				// A dead enemy records whether a skill killed it, then tries to split into
				// Division children.
				if(_type == eCharaType.ENEMY) {
					// 所持スキルリセット
					if(damageType == eDamageType.Skill) {
						_playerManager.skillFinish = true;
					} else {
						_playerManager.skillFinish = false;
					}
					divideEnemy(damageType, attacker);
				}
				
				// 死亡時のバフ
				List<skillParameter> skillDeadPlusList = _param.GetAbilityList(ABILITY_TYPE.DeadPlus);
				if(skillDeadPlusList.Count > 0) {
					List<CharaBehavior> chara_list = _battleManager.GetMemberList(_type, true, false, true, false);		// 生存者リスト（HELPER等仲間を除外）
					int attack = _param.normalAtk;
					skillDeadPlusList.ForEach(skill_param => {
						float atk_rate = skill_param.param1;
						float grd_rate = skill_param.param3;
						float mov_rate = skill_param.param2;
						float support_time = skill_param.param5;
						int heal_val = (int)(attack * skill_param.param4);
						
						chara_list.ForEach(cb => {
							if(cb != null && cb.IsAlive()) {
								cb._charaStatus.SetSupport_noCheckTime(null, atk_rate, grd_rate, 0, 0, mov_rate, 0f, 0f, 0f, support_time);
								cb.Heal(heal_val, 0, false, this);
							}
						});
						
						// フィールド生成
						Vector3 deadEnemyPos = _transform.position;
						ELEMENT_TYPE jobMana = Constants.GetJobMana(_param.jobType);
						int appearNum = (int)skill_param.param0;

						for (int cnt = 0; cnt < appearNum; cnt++) {
							_interfaceManager.GetManaGagePanel().ProduceManaFromField(jobMana, deadEnemyPos);
						}
					});
				}
			}
			
			// A player newly crossing into the warning HP band re-applies the current state, which
			// swaps in the Warn motion.
			if(_type == eCharaType.PLAYER && !prewarn && isWarnLife()) {
				SetState(_state);
			}
		}
		
		// 死亡した場合は反射弾を破棄する
		if (reflection_bullet != null && !IsAlive()) {
			GameObject.Destroy(reflection_bullet.gameObject);
		}

		return damage;
	}

	/// <summary>
	/// When a shield user still holding a shield takes a SHIELD_BREAK hit, ShieldLife minus one is
	/// computed. Only if that reaches 0 or below is the shield removed: weapon 2 is detached if
	/// present, otherwise weapon 1, and flung by ShieldBreakCtrl at 2.5 to 4 in the direction of
	/// facing.
	/// </summary>
	private void break_shield(long attackFlag, CharaBehavior attacker, eDamageType damageType) {
		if(_param.UseShield
		  && _param.HaveShield
		  && Constants.GetAttackFlag(attackFlag, ATTACK_FLAG.SHIELD_BREAK)
		  )
		{
			int shield_life = _param.ShieldLife - 1;
			if (shield_life <= 0) {
				_param.ShieldLife = 0;
				_param.HaveShield = false;

				Transform target_transform = _weaponTransform2;
				if (target_transform != null) {
					target_transform.parent = null;
					_weaponTransform2 = null;
				} else {
					target_transform = _weaponTransform1;
					if (target_transform != null) {
						target_transform.parent = null;
						_weaponTransform1 = null;
					}
				}

				if (target_transform != null) {
					float flip_sign = (_charaMat.GetDirection() == eCharaType.PLAYER) ? 1 : -1;
					float flip_force = UnityEngine.Random.Range(2.5f,4f);

					ShieldBreakCtrl breaker
						= target_transform.gameObject.AddComponent<ShieldBreakCtrl>();

					breaker.InitializeBreak(flip_sign*flip_force, 0);
				}
			}
		}
	}

	/// <summary>
	/// Spawns Division children during Battle, but not after a skill kill. Children start 0.7 units
	/// in front and are laid out three per column: centre, then +0.75 z, then -0.75 z, each column
	/// another 0.7 further on.
	/// </summary>
	public void divideEnemy(eDamageType damageType, CharaBehavior attacker) {
		if(_battleManager.GetBattleSequence() != BattleManager.eBattleSeq.Battle) return;
		if(damageType == eDamageType.Skill) return;				// スキルでは分裂しない
		
		Vector3 chara_pos = _transform.position;
		float moveX = (_type == eCharaType.PLAYER) ? 0.7f : -0.7f;
		chara_pos.x += moveX;

		float ground_z_min = GroundManager.GetPosZMin();
		float ground_z_max = GroundManager.GetPosZMax();

		int div_num = 0;	
		List<skillParameter> skillDivList = _param.GetAbilityList(ABILITY_TYPE.Division);
		skillDivList.ForEach(skill_param => {
			int	div_cid = (int)skill_param.param0;
			int div_max = (int)skill_param.param1;
			int gene_max = (int)skill_param.param2;
			// A skill stops producing children once this character's generation reaches its param2
			// limit.
			if(gene_max <= _nGeneration) {
				return;
			}
			// A negative cid in param0 clones this character's own cid.
			if(div_cid < 0) {
				div_cid = _param.cid;
			}
			for(int cnt=0; cnt<div_max; ++cnt) {
				Vector3 div_pos = chara_pos;
				// Example for enemies: the fourth child (div_num 3) lands in column 1, centre row,
				// at the base x minus 0.7, where the base is already 0.7 in front.
				int div_x = div_num / 3;
				div_pos.x += (moveX * div_x);
				int div_z = div_num % 3;
				if(div_z == 0) {
					// うごかさない
				} else if(div_z == 1) {
					div_pos.z += 0.75f;
					div_pos.x += 0.1f;
				} else {
					div_pos.z -= 0.75f;
					div_pos.x -= 0.1f;
				}
				// 地面判定限外に出たら、SUB座標へ
				int ground_z = GroundManager.GetGroundZ(div_pos.z);
				if(ground_z < 0) {
					div_pos.x += (moveX * 0.5f);
					div_pos.z = ground_z_min;
				} else if(ground_z >= GroundManager.groundDepth) {
					div_pos.x += (moveX * 0.5f);
					div_pos.z = ground_z_max;
				}

				divideEnemy_sub(div_pos, div_cid);

				div_num++;
			}
		});
		
		// The attacker shows the "!?" popup if at least one child was spawned.
		if(div_num > 0 && attacker != null) {
			attacker.dispExclamation();
		}
	}

	/// <summary>
	/// Creates one child enemy from cell coordinates, with hp and attack taken from this enemy's
	/// EnemyInfo. It starts at the parent's position and jumps for 0.5 s, up to 1.5 high, to its
	/// cell. It is flagged _bNotEneset and one generation deeper.
	/// </summary>
	private void divideEnemy_sub(Vector3 div_pos, int cid) {
		Vector3 original_pos = _transform.position;

		// 敵情報
		EnemyInfo div_einfo = new EnemyInfo();

		div_einfo.eneid	  = cid;
		div_einfo.px	  = GroundManager.GetGroundX(div_pos.x);
		div_einfo.pz 	  = GroundManager.GetGroundZ(div_pos.z);
		div_einfo.hp 	  = _enemyInfo.hp;
		div_einfo.attack  = _enemyInfo.attack;
		div_einfo.treasure = TreasureType.None;
		div_einfo.mana = null;

		int  div_idx = EnemyManager.Get().GetEnemyIndex();
		// パラメータ
		BattleParam div_bParam = new BattleParam();
		div_bParam.CreateEnemy(div_einfo);

		// キャラクター生成
		GameObject div_go    = CharacterFactory.CreateCharacterByParam(eCharaType.ENEMY, div_bParam, "Enemy #" + div_idx, -1, div_einfo.pz);
		CharaBehavior div_cb = div_go.GetComponent<CharaBehavior>();

		div_cb._index = div_idx;
		div_cb._moveTarget  = GroundManager.GetPos(div_einfo.px, div_einfo.pz);
		div_cb._isMoveReq	= true;
		div_cb._enemyInfo   = div_einfo;
		div_cb._bNotEneset  = true;
		div_cb._nGeneration = _nGeneration+1;
		div_cb._transform.position = original_pos;
		div_cb.setJump(0.5f, 1.5f, ref div_pos);	// 飛び上がって到達地点に行く, 飛んでいる時間を0.5秒にした
		div_cb._walkTime = 1.0f;
	
		div_bParam.myCharaBehavior = div_cb;
		_battleManager.addCharaBehavior(div_cb, true);
	}

	public void dispExclamation() {
		_statusGage.SetResultText("!?", Color.white, 1.5f, TxtDamage.eMoveType.Jump, TxtDamage.eIconType.None);
	}

	/// <summary>
	/// Heals a living character up to hpMax and shows the amount actually gained; at 90 of 100,
	/// healing 30 shows +10. The effect always plays, but the flash only plays for a real gain.
	/// </summary>
	public void Heal(int healValue, long attackFlag, bool isSpecial, CharaBehavior healer) {
		if(!IsAlive())	return;
		
		bool prewarn = isWarnLife();
		
		int pre_hp = _param.hp;
		_param.hp = Mathf.Min(_param.hpMax, pre_hp + healValue);

		// ボスの場合
		if(_param.isRaidBoss) {
			EnemyManager.Get().SetRaidHp(_param.hp);
		}

		int realHealVal = _param.hp - pre_hp;
		string healValString = "+" + realHealVal.ToString();
		_statusGage.SetResultText(healValString, Color.green);
		
		Vector3 effPos = _transform.position + GroundManager.GetOffsetEffect();
		Vector3 scale = _bodyLocalScale;
		BattleEffectManager.Get().SetParticleSystem(false, isSpecial ? "Prefab/BtEffect_SP_Heal" : "Prefab/BtEffect_NM_Heal", effPos, scale);
		if(realHealVal > 0) {
			_charaMat.SetHeal();
		}
		
		_charaStatus.CalcHeal(attackFlag);
		
		if(_type == eCharaType.PLAYER) {
			if(_state == eCharaState.Wait || _state == eCharaState.Walk) {
				// A player in Wait or Walk leaving the warning band re-applies the state, which
				// swaps back to the normal motion.
				if(prewarn && !isWarnLife()) {
					SetState(_state);
				}
			}
		}
	}

	public void SetBerserk(bool flag) {
		_berserk = flag;
	}

	// ウェーブバフ処理
	public void ExecWaveBonus() {
		List<skillParameter> skillWaveUpList = _param.GetAbilityList(ABILITY_TYPE.WaveUp);
		skillWaveUpList.ForEach(skillWaveUp => {
			// バイアス
			_param.AddSkillBonus(skillWaveUp.param1, skillWaveUp.param2, skillWaveUp.param3);
		});
		
		List<skillParameter> skillWaveHealList = _param.GetAbilityList(ABILITY_TYPE.WaveHeal);
		skillWaveHealList.ForEach(skillWaveHeal => {
			// 回復
			int healvalue = Mathf.FloorToInt(_param.hpMax * skillWaveHeal.param0);
			Heal(healvalue, 0, false, this);
		});
	}
	
	// 死亡時バフ処理
	public void ExecDeadBonus() {
		List<skillParameter> skillRevengeList = _param.GetAbilityList(ABILITY_TYPE.Revenge);
		skillRevengeList.ForEach(skillRevenge => {
			//臨死効果
			_charaStatus.SetSupport(null, skillRevenge.param1, skillRevenge.param3, skillRevenge.flag, 0, 0f, 0f, 0f, 0f, skillRevenge.param0);
		});
	}

	/// <summary>
	/// Marks a skill request. The chain rate is multiplied by each ExtraChainRate param0: 1.0 with
	/// 1.2 and 1.1 gives 1.32.
	/// </summary>
	public virtual void RequestSkill(float chainRate) {
		_skillRequest = true;
		_skillChainRate = chainRate;

		List<skillParameter> skillChainRate = _param.GetAbilityList(ABILITY_TYPE.ExtraChainRate);
		skillChainRate.ForEach(skillParam => {
			_skillChainRate *= skillParam.param0;
		});
	}
	
	public virtual void OnAdd() {
	}
	/// <summary>
	/// A deleted enemy drops its treasure 1 unit above the body. The treasure is then cleared so
	/// that a second call spawns nothing.
	/// </summary>
	public virtual void OnDelete() {
		if(_type == eCharaType.ENEMY) {
			Vector3 postreasure = _bodyTransform.position;
			postreasure.y = postreasure.y + 1;
			if(_enemyInfo != null && _enemyInfo.treasure != TreasureType.None) {
				_battleManager.ProduceTreasureBox(postreasure, _enemyInfo.treasure, _enemyInfo.enemyIdx, _param.isRaidBoss);
				_enemyInfo.treasure = TreasureType.None;
			}
		}
	}

	/// <summary>
	/// If the character stands within 0.75 of an in-bounds wall, it takes a 10-damage Force hit
	/// with push 2 and the IGNOREWALL flag. Only the first such wall counts.
	/// </summary>
	public void checkPushWall() {
		if(_charaStatus._pushedIgnoreWall) {
			return;
		}
	
		Vector3 pos = _transform.position;
		List<Transform> collList = _battleManager.getWallTransform();
		const float wallRange = 0.75f;			// 壁から壁までの半径をこの数値で調整
		foreach(Transform wall in collList) {
			if(wall == null) continue;
			
			Vector3 wallPos = wall.position;
			if(!GroundManager.isInboundX(wallPos)) continue;
			if(Mathf.Abs(wallPos.x - pos.x) <= wallRange && Mathf.Abs(wallPos.z - pos.z) <= wallRange) {
				AttackOther(eDamageType.Force, this, 10, 2f, Constants.AddAttackFlag(0, ATTACK_FLAG.IGNOREWALL));
				break;
			}
		}
	}

	/// <summary>
	/// 属性ジャンプ
	/// </summary>
	/// <returns><c>true</c>, if jump was ised, <c>false</c> otherwise.</returns>
	public bool isJump() {
		bool flag = _jumpWork._bJump;
		return flag;
	}

	public float getjumpRate() {
		float rate =_jumpWork._fJumpRate;
		return rate;
	}
	
	/// <summary>
	/// ジャンプ終了ではなく、一回でもジャンプしたことあるか
	/// </summary>
	/// <returns></returns>
	public bool isOnceEndJump() {
		return _bOnceEndJump;
	}

	/// <summary>
	/// 簡易的に飛行しているか
	/// </summary>
	/// <returns><c>true</c>, if parachuting was ised, <c>false</c> otherwise.</returns>
	public bool isParachuting() {
		// A parachute-type character counts as parachuting until its first jump completes.
		// Meanwhile it cannot be hit or found by the near search.
		bool ret = _parachuteType && !(_bOnceEndJump);
		return ret;

	}

	/// <summary>
	/// Starts a jump toward a point. The start rate is pass time over total time, clamped to 0..1.
	/// A negative duration becomes 0.1 s, and the position is applied at once so the first frame
	/// already moves.
	/// </summary>
	public void setJump(float all_time, float max_height, ref Vector3 pos, float pass_time) {
		_jumpWork._bJump = true;
		_jumpWork._bSetjumpTarget = true;
		_jumpWork._fJumpAllTime = all_time;
		_jumpWork._fJumpPassTime = pass_time;
		_jumpWork._fJumpMaxHeight = max_height;

		{
			float rate = _jumpWork._fJumpPassTime / _jumpWork._fJumpAllTime;
			if(rate < 0) {
				rate = 0;
			} else if(rate > 1) {
				rate = 1;
			}
			_jumpWork._fJumpRate = rate;
		}

		_jumpWork._posJumpStart = _transform.position;
		_jumpWork._posJumpTarget = pos;
		
		// All timeが0以下だと終了しない
		if(_jumpWork._fJumpAllTime < 0f) {
			_jumpWork._fJumpAllTime = 0.1f;
		}

		// 初めのフレームで動かないのはあり得ないので、強制的に対応しておく
		updateJump_position(_jumpWork._fJumpRate);
	}

	public void setJump(float all_time, float max_height, ref Vector3 pos) {
		setJump(all_time, max_height, ref pos, 0f);
	}

	public void setJump(float all_time, float max_height) {
		setJump(all_time, max_height, 0f);
	}

	/// <summary>
	/// Starts a jump in place: only the body height changes, and the root keeps its x and z.
	/// </summary>
	public void setJump(float all_time, float max_height, float pass_time) {
		_jumpWork._bJump = true;
		_jumpWork._bSetjumpTarget = false;
		_jumpWork._fJumpAllTime = all_time;
		_jumpWork._fJumpPassTime = pass_time;
		_jumpWork._fJumpMaxHeight = max_height;

		{
			float rate = _jumpWork._fJumpPassTime / _jumpWork._fJumpAllTime;
			if(rate < 0) {
				rate = 0;
			} else if(rate > 1) {
				rate = 1;
			}
			_jumpWork._fJumpRate = rate;
		}
		
		_jumpWork._posJumpStart = _transform.position;
		
		// All timeが0以下だと終了しない
		if(_jumpWork._fJumpAllTime < 0f) {
			_jumpWork._fJumpAllTime = 0.1f;
		}

		// 初めのフレームで動かないのはあり得ないので、強制的に対応しておく
		updateJump_position(_jumpWork._fJumpRate);
	}

	/// <summary>
	/// Advances the jump by frame time. A jump that has not started (pass time 0 or less) waits
	/// while the character is hit, dead, guarding, stunned, winning or using a skill, or has such a
	/// state requested.
	/// </summary>
	private void updateJump() {

		// 止めフラグをチェック
		if(_jumpWork._fJumpPassTime <= 0f) {
			if( _state == eCharaState.ColliHit ||  
				_state == eCharaState.DamageL ||
				_state == eCharaState.DamageS || 
				_state == eCharaState.Dead ||
				_state == eCharaState.Guard ||
				_state == eCharaState.Skill ||
				_state == eCharaState.Stun ||
				_state == eCharaState.Win ||
				isSkillAction
				) {
				return;
			}
			
			if( _isStateReq == eCharaState.ColliHit ||
				_isStateReq == eCharaState.DamageL ||
				_isStateReq == eCharaState.DamageS || 
				_isStateReq == eCharaState.Dead ||
				_isStateReq == eCharaState.Guard ||
				_isStateReq == eCharaState.Skill ||
				_isStateReq == eCharaState.Stun ||
				_isStateReq == eCharaState.Win
				) {
				return;
			}
		}

		bool end_jump = false;
		
		// 経過時間
		float time_rate;
		float deltaTime = Time.deltaTime;
		_jumpWork._fJumpPassTime += deltaTime;

		time_rate = _jumpWork._fJumpPassTime / _jumpWork._fJumpAllTime;
		// Past the full duration, the jump ends, is flagged as completed once, and a wall at the
		// landing spot pushes the character out.
		if(time_rate > 1f) {		// ジャンプ終了
			time_rate = 1f;
			end_jump = true;
			_jumpWork._bJump = false;
			_bOnceEndJump = true;
		} 

		// ジャンプ位置
		_jumpWork._fJumpRate = time_rate;
		updateJump_position(time_rate);

		// 上から降ってきたら特殊な動き
		if(end_jump) {
			// 降りた先が壁の場合押し出される
			checkPushWall();
		}
	}

	/// <summary>
	/// Height follows maxHeight * sin(pi * rate): with a maximum of 1.5, rate 0.25 gives about 1.06
	/// and 0.5 gives 1.5. A targeted jump moves x and z linearly from start to target, and at rate
	/// 1 it lands exactly on the target.
	/// </summary>
	private void updateJump_position(float rate) {
		Vector3 pos = _bodyTransform.position;
		if(rate >= 1f) {
			JumpHeight = 0f;
			pos.y = _fDefaultBodyY + JumpHeight;
			_bodyTransform.position = pos;

			if(_jumpWork._bSetjumpTarget) {
				Vector3 jump_target = _jumpWork._posJumpTarget;
				Vector3 cur_pos = _transform.position;
				cur_pos.x = jump_target.x;
				cur_pos.z = jump_target.z;		// 移動目標に移動させる。
				_transform.position = cur_pos;
			}
		} else {		// 高さ
			JumpHeight = _jumpWork._fJumpMaxHeight * Mathf.Sin(Mathf.PI * (rate));
			pos.y = _fDefaultBodyY + JumpHeight;
			_bodyTransform.position = pos;
			
			// 現在位置
			if(_jumpWork._bSetjumpTarget) {
				Vector3 jump_pos = _jumpWork._posJumpStart + (_jumpWork._posJumpTarget - _jumpWork._posJumpStart) * (rate);
				Vector3 cur_pos = _transform.position;
				cur_pos.x = jump_pos.x;		
				cur_pos.z = jump_pos.z;		// 移動目標に移動させる。
				_transform.position = cur_pos;
			}
		}
	}
	
	/// <summary>
	/// 変身
	/// </summary>
	/// <returns><c>true</c>, if mutating was ised, <c>false</c> otherwise.</returns>
	public bool isMutating() {
		bool flag = _mutateWork._bMutate;
		return flag;
	}

	public float  getMutateRate() {
		float rate =_mutateWork._fMutateRate;
		return rate;
	}

	/// <summary>
	/// Starts a one-second mutation into the given character, with multipliers for attack, move,
	/// guard and HP applied when the model is swapped.
	/// </summary>
	public void setMutate(CharaBehavior chara, float attack = 1f, float move = 1f, float guard = 1f, float hp = 1f) {
		_mutateWork._bMutate = true;
		_mutateWork._bCharaChange = false;
		_mutateWork._nCount = 0;
		_mutateWork._playerCharaBehavior = chara;
		_mutateWork._fMutateAllTime = 1f;
		_mutateWork._fMutatePassTime = 0f;
		_mutateWork._fMutateRate = 0f;
		_mutateWork._fAttack = attack;
		_mutateWork._fMove = move;
		_mutateWork._fGuard = guard;
		_mutateWork._fHP = hp;
		
		_mutateWork._OrgBody = null;
		_mutateWork._OrgWeapon1 = null;
		_mutateWork._OrgWeapon2 = null;
		_mutateWork._OrgBattleParam = null;
	}

	// プレイヤーキャラを模倣し、時間経過後に戻る
	private void updateMutate() {

		if(!IsAlive()) {
			_mutateWork._bMutate = false;
			_mutateWork._playerCharaBehavior = null;
			
			if(!_bodyTransform.gameObject.activeSelf) {
				_bodyTransform.gameObject.SetActive(true);
			}
			
			// 降りた先が壁の場合押し出される
			checkPushWall();
		}
		
		if(!_mutateWork._bCharaChange) {
			if( _mutateWork._playerCharaBehavior == null ||
			   _mutateWork._playerCharaBehavior._param == null ||
			   !_mutateWork._playerCharaBehavior.IsAlive()) {
				_mutateWork._bMutate = false;
				_mutateWork._playerCharaBehavior = null;
			
				if(!_bodyTransform.gameObject.activeSelf) {
					_bodyTransform.gameObject.SetActive(true);
				}
				
				// 降りた先が壁の場合押し出される
				checkPushWall();
				return;
			}
		}

		_mutateWork._nCount++;
		
		float deltaTime = Time.deltaTime;
		float time_rate;
		_mutateWork._fMutatePassTime += deltaTime;
		
		time_rate = _mutateWork._fMutatePassTime / _mutateWork._fMutateAllTime;
		if(time_rate > 1) {										// 終了
			time_rate = 1.0f;
			_mutateWork._bMutate = false;
			_mutateWork._playerCharaBehavior = null;
		
			// 降りた先が壁の場合押し出される
			checkPushWall();
		} else if(time_rate < 0.9f) {
			// Before 90% of the time, the body toggles active every frame to flicker, and it is
			// forced back on afterwards.
			bool visible_rate = (_mutateWork._nCount % 2 == 1) ? true : false;
			if(_bodyTransform != null &&
			   _bodyTransform.gameObject != null) {
				_bodyTransform.gameObject.SetActive(visible_rate);
			}
			
		} else if(_bodyTransform != null &&
				  _bodyTransform.gameObject != null &&
				  !_bodyTransform.gameObject.activeSelf) {
			_bodyTransform.gameObject.SetActive(true);
		}

		// The swap happens once, past the halfway point. The original parameters are backed up,
		// status and material are cleared, and parameters, model and AI are copied from the model
		// character.
		if(!_mutateWork._bCharaChange && time_rate > 0.5f) {
			_mutateWork._OrgBattleParam = new BattleParam();
			updateMutate_sub_backupBattleParam(_mutateWork._OrgBattleParam, _param);

			// ステータスをクリア
			_charaStatus.ResetStatus();
			
			// マテリアルクリア
			_charaMat.resetCharaMaterial();
			
			// パラメータ変更
			CharaBehavior chaBehavior = _mutateWork._playerCharaBehavior;
			BattleParam	bParam = chaBehavior._param;
			charaParameter cParam = bParam.getCharaParameter();
			
			// BattleParam情報
			updateMutate_sub_copyBattleParam(bParam, cParam, ref _mutateWork);
			
			// モデル変更
			updateMutate_sub_changeModel(chaBehavior, bParam, ref _mutateWork);

			// AI変更
			BATTLE_TYPE bType = bParam.battleType;
			// Mutated AI: HEAL becomes a stationary healer, LONG_ATTACK stays ranged, and
			// EXPLOSION and every other type become short attackers, all with the WEAK move type
			// except the healer.
			switch(bType) {
			    default:
	            case BATTLE_TYPE.SHORT_ATTACK:
				_param.moveType = MOVE_TYPE.WEAK;
				_param.battleType = BATTLE_TYPE.SHORT_ATTACK;
					break;
				case BATTLE_TYPE.LONG_ATTACK:
				_param.moveType = MOVE_TYPE.WEAK;
				_param.battleType = BATTLE_TYPE.LONG_ATTACK;
					break;
				case BATTLE_TYPE.HEAL:
				_param.moveType = MOVE_TYPE.STOP;
				_param.battleType = BATTLE_TYPE.HEAL;
					break;
				case BATTLE_TYPE.EXPLOSION:
				_param.moveType = MOVE_TYPE.WEAK;
				_param.battleType = BATTLE_TYPE.SHORT_ATTACK;
					break;
			}
			AIClassSetup(_behaviorArray, eCharaType.ENEMY, _param.moveType, _param.battleType);
			
			// 変身後の補正
			_bMutateChara = true;
			
			// 変身直後は、見せておく
			SetVisible(true);
		}
		
		if(!_mutateWork._bMutate && !_bodyTransform.gameObject.activeSelf) {
			_bodyTransform.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Undoes a finished mutation: parameters come back from the backup with HP refilled to max,
	/// the original model is reactivated, the AI is rebuilt and status and material are cleared.
	/// </summary>
	public void mutateReturnOrginal() {
		if(!_bMutateChara) return;
		
		updateMutate_sub_backupBattleParam(_param, _mutateWork._OrgBattleParam);
		updateMutate_sub_return_model(ref _mutateWork);
		AIClassSetup(_behaviorArray, eCharaType.ENEMY, _param.moveType, _param.battleType);

		// ステータスをクリア
		_charaStatus.ResetStatus();
		
		// マテリアルクリア
		_charaMat.resetCharaMaterial();

		// フラグクリア
		_bMutateChara = false;
		_mutateWork._playerCharaBehavior = null;
	}

	/// <summary>
	/// Hides the original body and weapons (kept in the work struct), builds the model character's
	/// body and weapons, and gives them motion events, a material, tag, layer and a trigger
	/// collider sized by bounds radius divided by the saved body scale y. The body is tilted 45
	/// degrees in x, then turned 225 or 135 degrees in y by side.
	/// </summary>
	private void updateMutate_sub_changeModel(CharaBehavior cb, BattleParam cb_param, ref CharaBehavior.sMutateWork work) {
		_mutateWork._bCharaChange = true;
		
		// キャラクタークリア
		if(_weaponTransform1 != null) {
			work._OrgWeapon1 = _weaponTransform1.gameObject;
			work._OrgWeapon1.SetActive(false);
		}
		if(_weaponTransform2 != null) {
			work._OrgWeapon2 = _weaponTransform2.gameObject;
			work._OrgWeapon2.SetActive(false);
		}
		if(_bodyTransform != null) {
			work._OrgBody = _bodyTransform.gameObject;
			work._OrgBody.SetActive(false);
		}
	
		// キャラク再作成
		GameObject[] createObj = CharacterFactory.CreateCharacter(_type, cb_param.cid, cb_param.weaponID);
	
		_bodyTransform = createObj[0].transform;
		_weaponTransform1 = (createObj[1] != null) ? createObj[1].transform : null;
		_weaponTransform2 = (createObj[2] != null) ? createObj[2].transform : null;
		
		createObj[0].name = "cha_body";
		_bodyTransform.parent = this.transform;
		_bodyTransform.localPosition = GroundManager.GetOffsetChara();
		
		_anim = createObj[0].animation;
		_animPhisics = true;

		CharaMotionList motionlist = DataManager.motionlist.Get(cb_param.getCharaParameter().motionid);
		CharaMotionEvent charaMotionEvent = (CharaMotionEvent)createObj[0].AddComponent("CharaMotionEvent");
		charaMotionEvent.Initialize(this, motionlist._boneType);
		CharaMaterial newCharaMat = createObj[0].AddComponent<CharaMaterial>();
		_charaMat = newCharaMat;
		newCharaMat.InitDirection(_type);
		createObj[0].tag = "Character";
		if(_type == eCharaType.PLAYER) {
			createObj[0].layer = LayerMask.NameToLayer("Player");
		}
		
		SphereCollider sphColli = createObj[0].AddComponent<SphereCollider>();
		sphColli.isTrigger = true;
		float radius = newCharaMat.GetBoundsRadius() / _bodyLocalScale.y;
		sphColli.center = new Vector3(0, radius, 0);
		sphColli.radius = radius;
		_sphereCollider = sphColli;

		_bodyTransform.Rotate(new Vector3(45f, 0f, 0f));
		_bodyTransform.Rotate(new Vector3(0f, (_type == eCharaType.PLAYER ? 225 : 135), 0f));
	}

	/// <summary>
	/// Destroys the mutated body and weapons and reactivates the stored originals. Animation and
	/// material are taken again from the original body.
	/// </summary>
	private void updateMutate_sub_return_model(ref CharaBehavior.sMutateWork work) {
		if(_weaponTransform1 != null) {
			GameObject.Destroy(_weaponTransform1.gameObject);
		}
		if(_weaponTransform2 != null) {
			GameObject.Destroy(_weaponTransform2.gameObject);
		}
		if(_bodyTransform != null) {
			GameObject.Destroy(_bodyTransform.gameObject);
		}
		
		_bodyTransform = null;
		_weaponTransform1 = null;
		_weaponTransform2 = null;
		
		if(work._OrgWeapon1 != null) {
			_weaponTransform1 = work._OrgWeapon1.transform;
			_weaponTransform1.gameObject.SetActive(true);
		}
		
		if(work._OrgWeapon2 != null) {
			_weaponTransform2 = work._OrgWeapon2.transform;
			_weaponTransform2.gameObject.SetActive(true);
		}
		
		if(work._OrgBody != null) {
			_bodyTransform = work._OrgBody.transform;
			_bodyTransform.gameObject.SetActive(true);
			
			_anim = _bodyTransform.animation;
			_charaMat = _bodyTransform.GetComponent<CharaMaterial>();
		}
	}
	
	/// <summary>
	/// Copies parameter fields from one BattleParam to another. HP is set to the full hpMax, the
	/// inverse is recomputed, and the ability flags and update count are refreshed.
	/// </summary>
	private void updateMutate_sub_backupBattleParam(BattleParam to_param, BattleParam from_param) {
		to_param.cid = from_param.cid;
		to_param.lv = from_param.lv;
		to_param.hpMax = from_param.hpMax;
		to_param.hp = (int)from_param.hpMax;
		to_param.inv_hpMax = 1.0f / to_param.hpMax;
		to_param.normalAtk = (int)from_param.normalAtk;
		to_param.skillAtk = (int)from_param.skillAtk;
		to_param.weaponAtk = from_param.weaponAtk;
		to_param.weaponFlag = from_param.weaponFlag;
		to_param.hpflag = from_param.hpflag;
		to_param.jobType = from_param.jobType;
		to_param.battleType = from_param.battleType;
		to_param.moveType = from_param.moveType;
		to_param.genderType = from_param.genderType;
		to_param.attackSpeed = from_param.attackSpeed;
		to_param.moveSpeed = from_param.moveSpeed;
		to_param.shotSpeed = from_param.shotSpeed;
		to_param.firstautoSkill = from_param.firstautoSkill;
		to_param.autoSkill = from_param.autoSkill;
		to_param.criticalRate = from_param.criticalRate;
		to_param.guardRate = from_param.guardRate;
		to_param.guardBonus = from_param.guardBonus;
		to_param.bodyRadius = from_param.bodyRadius;
		to_param.attackRadius = from_param.attackRadius;
		to_param.attackFlag = from_param.attackFlag;
		to_param.weakFlag = from_param.weakFlag;
		to_param.defphysics = from_param.defphysics;
		to_param.defmagic = from_param.defmagic;
		to_param.atvSkillID = from_param.atvSkillID;
		to_param.skillCost = from_param.skillCost;
		to_param.skillparam0 = from_param.skillparam0;
		to_param.skillparam1 = from_param.skillparam1;
		to_param.skillparam2 = from_param.skillparam2;
		to_param.skillparam3 = from_param.skillparam3;
		to_param.skillparam4 = from_param.skillparam4;
		to_param.skillparam5 = from_param.skillparam5;
		to_param.skillparam6 = from_param.skillparam6;
		to_param.skillflag = from_param.skillflag;
		to_param.iparam0 = from_param.iparam0;
		to_param.skillText = from_param.skillText;
		to_param.pattern0 = from_param.pattern0;
		to_param.pattern1 = from_param.pattern1;
		to_param.pattern2 = from_param.pattern2;
		to_param.pattern3 = from_param.pattern3;
		to_param.pattern4 = from_param.pattern4;
		to_param.pattern5 = from_param.pattern5;
		to_param.pattern6 = from_param.pattern6;
		to_param.pattern7 = from_param.pattern7;
		to_param.pattern8 = from_param.pattern8;
		List<BattleBossPattern> list_pattern = from_param.getListPattern();
		to_param.setListPattern(list_pattern);
		List<skillParameter> list_skill = from_param.getListSkill();
		to_param.setListSkill(list_skill);
		to_param.weaponID = from_param.weaponID;
		to_param.weaponLV = from_param.weaponLV;
		to_param.modelName = from_param.modelName;
		to_param.motionID = from_param.motionID;
		to_param.effectFlag = from_param.effectFlag;
		to_param.SPMotionName = from_param.SPMotionName;
		to_param.SPChargeMotionName = from_param.SPChargeMotionName;
		to_param.SPChargeTime = from_param.SPChargeTime;
		to_param.skillAtkRate = from_param.skillAtkRate;
		to_param.skillMovRate = from_param.skillMovRate;
		to_param.skillDefRate = from_param.skillDefRate;
		BattleParam.sHealerParam healer_param = to_param.getHealerParam();
		to_param.setHealerParam(healer_param);
		to_param.weaponGuardBonus = from_param.weaponGuardBonus;
		to_param.weaponCriticalRate = from_param.weaponCriticalRate;
		to_param.UseShield = from_param.UseShield;
		to_param.HaveShield = from_param.HaveShield;
		to_param.ShieldLife = from_param.ShieldLife;
		to_param.myCharaBehavior = from_param.myCharaBehavior;
		to_param.WeaponSkillParam = from_param.WeaponSkillParam;
		to_param.WeaponParam = from_param.WeaponParam;
		to_param.Aparam = from_param.Aparam;
		to_param.revision = from_param.revision;
		to_param.atknumber = from_param.atknumber;
		to_param.CRIrevision = from_param.CRIrevision;
		to_param.CRInumber = from_param.CRInumber;
		to_param.setCharaParameter(from_param.getCharaParameter());
		to_param.setupAbilityFlag();
		to_param._nUpdateCount = 0;
	}
	
	private void updateMutate_sub_copyBattleParam(BattleParam cb_param, charaParameter chara_param, ref CharaBehavior.sMutateWork work) {
		_param.cid = cb_param.cid;
		_param.lv = cb_param.lv;
		// Raid bosses keep their HP. With an HP multiplier of 1 or more, max HP scales and HP is
		// full; below 1, max HP is copied and current HP is scaled. For a 1000-HP model, 1.5 gives
		// 1500/1500 and 0.5 gives 500/1000.
		if(!_param.isRaidBoss) {
			if(work._fHP >= 1.0f) {
				_param.hpMax = (int)(cb_param.hpMax * work._fHP);
				_param.hp = _param.hpMax;
			} else {
				_param.hpMax = cb_param.hpMax;
				_param.hp = (int)(cb_param.hpMax * work._fHP);
			}
			_param.inv_hpMax = 1.0f / _param.hpMax;
		}
		_param.normalAtk = (int)(cb_param.normalAtk * work._fAttack);
		_param.skillAtk = cb_param.skillAtk;
		_param.weaponAtk = cb_param.weaponAtk;
		_param.weaponFlag = cb_param.weaponFlag;
		_param.hpflag = cb_param.hpflag;
		_param.jobType = cb_param.jobType;
		_param.battleType = cb_param.battleType;
		_param.moveType = cb_param.moveType;
		_param.genderType = cb_param.genderType;
		_param.attackSpeed = cb_param.attackSpeed;
		_param.moveSpeed = cb_param.moveSpeed * work._fMove;
		_param.shotSpeed = cb_param.shotSpeed;
		{
			_param.autoSkill = 0;
			if(chara_param != null) {
				// Models costing 12 or more, or 0, get an auto skill value of 10 + skillCost² + a
				// random -3..3; skillCost 3 gives 16 to 22. Others get 0.
				if(chara_param.cost >= 12 || chara_param.cost == 0) {
					_param.autoSkill = 10 + cb_param.skillCost * cb_param.skillCost + (UnityEngine.Random.Range(0, 65535) % 7 - 3);
				}
			}
		}
		_param.criticalRate = cb_param.criticalRate;
		_param.guardRate = cb_param.guardRate * work._fGuard;
		_param.guardBonus = cb_param.guardBonus;
		_param.bodyRadius = cb_param.bodyRadius;
		_param.attackRadius = cb_param.attackRadius;
		_param.attackFlag = cb_param.attackFlag;
		_param.weakFlag = cb_param.weakFlag;
		_param.defphysics = cb_param.defphysics;
		_param.defmagic = cb_param.defmagic;
		_param.atvSkillID = cb_param.atvSkillID;
		_param.skillCost = cb_param.skillCost;
		_param.skillparam0 = cb_param.skillparam0;
		_param.skillparam1 = cb_param.skillparam1;
		_param.skillparam2 = cb_param.skillparam2;
		_param.skillparam3 = cb_param.skillparam3;
		_param.skillparam4 = cb_param.skillparam4;
		_param.skillparam5 = cb_param.skillparam5;
		_param.skillparam6 = cb_param.skillparam6;
		_param.skillflag = cb_param.skillflag;
		_param.iparam0 = cb_param.iparam0;
		_param.skillText = cb_param.skillText;
		_param.pattern0 = cb_param.pattern0;
		_param.pattern1 = cb_param.pattern1;
		_param.pattern2 = cb_param.pattern2;
		_param.pattern3 = cb_param.pattern3;
		_param.pattern4 = cb_param.pattern4;
		_param.pattern5 = cb_param.pattern5;
		_param.pattern6 = cb_param.pattern6;
		_param.pattern7 = cb_param.pattern7;
		_param.pattern8 = cb_param.pattern8;
		List<BattleBossPattern> list_pattern = cb_param.getListPattern();
		_param.setListPattern(list_pattern);
		List<skillParameter> list_skill = cb_param.getListSkill();
		_param.setListSkill(list_skill);
		_param.weaponID = cb_param.weaponID;
		_param.weaponLV = cb_param.weaponLV;
		_param.modelName = cb_param.modelName;
		_param.motionID = cb_param.motionID;
		_param.effectFlag = cb_param.effectFlag;
		_param.SPMotionName = cb_param.SPMotionName;
		_param.SPChargeMotionName = cb_param.SPChargeMotionName;
		_param.SPChargeTime = cb_param.SPChargeTime;
		_param.skillAtkRate = cb_param.skillAtkRate;
		_param.skillMovRate = cb_param.skillMovRate;
		_param.skillDefRate = cb_param.skillDefRate;
		BattleParam.sHealerParam healer_param = _param.getHealerParam();
		_param.setHealerParam(healer_param);
		_param.weaponGuardBonus = cb_param.weaponGuardBonus;
		_param.weaponCriticalRate = cb_param.weaponCriticalRate;
		_param.UseShield = cb_param.UseShield;
		_param.HaveShield = cb_param.HaveShield;
		_param.ShieldLife = cb_param.ShieldLife;
		_param.WeaponSkillParam = cb_param.WeaponSkillParam;
		_param.WeaponParam = cb_param.WeaponParam;
		_param.Aparam = cb_param.Aparam;
		_param.revision = cb_param.revision;
		_param.atknumber = cb_param.atknumber;
		_param.CRIrevision = cb_param.CRIrevision;
		_param.CRInumber = cb_param.CRInumber;
		_param.setCharaParameter(chara_param);
		_param.setupAbilityFlag();
		_param._nUpdateCount = 0;
		
		
		// A swap that completes outside Battle, ResultLose or ResultTimeUp kills the character at
		// once.
		var batteSec = _battleManager.GetBattleSequence();
		if(batteSec != BattleManager.eBattleSeq.Battle &&
		   batteSec != BattleManager.eBattleSeq.ResultLose &&
		   batteSec != BattleManager.eBattleSeq.ResultTimeUp) {
			forceDead();
		}
	}

	public bool isMutated() {
		return _bMutateChara;
	}

	/// <summary>
	/// Face patterns for the mutation shader. NONE and MAX both mean no effect.
	/// </summary>
	public enum eMutateFacePtn {
		NONE = -1,
		TYPE0 = 0,
		TYPE1,
		TYPE2,
		MAX
	};
	
	public eMutateFacePtn getMutateFacePtn() {
		return _bMutateFacePattern;
	}

	private void setMutateFacePtn(Material mat, eMutateFacePtn ptn){
		setMutateFaceShader(mat, ptn);
		_bMutateFacePattern = ptn;
	}
	
	/// <summary>
	/// Sets the mutation shader vectors on the material, and does nothing for a null material. NONE
	/// and MAX zero the range and use an identity scale and offset; the TYPE values share one range
	/// and differ only in scale and offset.
	/// </summary>
	public static void setMutateFaceShader(Material mat, eMutateFacePtn ptn) {
		if(mat == null) {
			return;
		}
		
		if( ptn == eMutateFacePtn.NONE ||
		    ptn == eMutateFacePtn.MAX) {
			mat.SetVector("_MutateRange", new Vector4(0, 0, 0, 0));
			mat.SetVector("_MutateScaleOffset", new Vector4(1, 1, 0, 0));
		} else {
			mat.SetVector("_MutateRange", new Vector4(0.01F, 0.01f, 0.3f, 0.45f));
			switch(ptn) {
			case eMutateFacePtn.TYPE0:
				mat.SetVector("_MutateScaleOffset", new Vector4(1, 1, 0, -0.05f));
				break;
			case eMutateFacePtn.TYPE1:
				mat.SetVector("_MutateScaleOffset", new Vector4(1.3f, 1.3f, 0, -0.04f));
				break;
			case eMutateFacePtn.TYPE2:
				mat.SetVector("_MutateScaleOffset", new Vector4(1, 1, -0.05f, 0));
				break;
			}
		}
	}

	/// <summary>
	/// 復活中か
	/// </summary>
	/// <returns><c>true</c>, if resurrecting was ised, <c>false</c> otherwise.</returns>
	public bool isResurrecting() {
		bool flag = _resurrectWork._bResurrect;
		return flag;
	}

	/// <summary>
	/// 復活要求
	/// </summary>
	/// <param name="hp">復活HP(HPMAXに対する倍率)</param>
	public void reqResurrect(float hp) {
		_resurrectWork._bResurrect = true;
		_resurrectWork._fHP = hp;
		
		// HP
		_param.hp = (int)(_param.hpMax * _resurrectWork._fHP);
		
		// マテリアルクリア
		_charaMat.resetCharaMaterial();

		// キャラバトルに再登録
		_battleManager.addCharaBehavior(this, true);
		
		// ダメージ待機
		SetState(eCharaState.Dead, 0, 1.0f, 1.0f, -1.0f);
		
		// 復活時の回復エフェクト
		Vector3 effPos = _transform.position + GroundManager.GetOffsetEffect();
		Vector3 scale = _bodyLocalScale;
		BattleEffectManager.Get().SetParticleSystem(false, "Prefab/BtEffect_SP_Heal", effPos, scale);
		
		if(_type == eCharaType.ENEMY) {
			_battleManager.deleteWaveDeadEnemy(this);
		} else {
			_battleManager.deleteWaveDeadPlayer(this);
		}
	}
	
	// 復活中
	private void updateResurrect() {
		
		// A character that dies again, or a battle that leaves the Battle sequence, ends the
		// resurrection and forces death.
		if(!IsAlive() || _battleManager.GetBattleSequence() != BattleManager.eBattleSeq.Battle) {
			_resurrectWork._bResurrect = false;
			forceDead();
		}
		
		bool playing = false;
		playing = isStatePlaying(eCharaState.Dead);
		// Once the reversed Dead motion stops, the resurrection is complete and counted.
		if(!playing) {		// 再生中ではない
			_resurrectWork._bResurrect = false;
			
			// 回数
			_nResurrectNum++;
		}
	}
	
	/// <summary>
	/// Grabs the character by a parent transform; a second grab while already thrown is ignored.
	/// </summary>
	public void startThrown(Transform parentTransform, CharaBehavior parentBehavior) {
		if(_thrownWork._bThrown) {
			return;
		}
		
		_thrownWork._bThrown = true;
		_thrownWork._kState = sThrownWork.eThrowState.kGrasped;
		_thrownWork._parentBehavior = parentBehavior;
		_thrownWork._parentTransform = parentTransform;
	}

	/// <summary>
	/// Releases the throw from the parent's current position, with a flight time of 0.2 s.
	/// </summary>
	public void nextThrown() {
		if(!_thrownWork._bThrown) {
			return;
		}
		Vector3 posParent = _thrownWork._parentTransform.position;
		
		_thrownWork._kState = sThrownWork.eThrowState.kThrown;
		_thrownWork._thrownStart = posParent;
		_thrownWork._thrownPassTime = 0f;
		_thrownWork._thrownAllTime = _HitFarAttackHeight;
	}

	public bool isThrown() {
		return _thrownWork._bThrown;
	}

	/// <summary>
	/// While grasped, the body follows the parent transform. Once thrown, the body is reset to its
	/// rest local position each frame and placed between the release point and that rest position
	/// by the elapsed fraction: at 0.5 it is halfway.
	/// </summary>
	private void updateThrown() {
		switch(_thrownWork._kState) {
			case sThrownWork.eThrowState.kGrasped: {
				Vector3 posBody = _bodyTransform.position;
				Vector3 posParent = _thrownWork._parentTransform.position;
				_bodyTransform.position = posParent;
			}
			break;
			
			case sThrownWork.eThrowState.kThrown: {
				_thrownWork._thrownPassTime += Time.deltaTime;
				float rate = _thrownWork._thrownPassTime / _thrownWork._thrownAllTime;
				if(rate >= 1f) {
					_thrownWork._bThrown = false;
					_thrownWork._parentBehavior = null;
					_thrownWork._parentTransform = null;
					_bodyTransform.localPosition = _bodyLocalPosition;
				} else {
					_bodyTransform.localPosition = _bodyLocalPosition;

					Vector3 targetPos = _thrownWork._thrownStart + ((_bodyTransform.position - _thrownWork._thrownStart) * rate);
					_bodyTransform.position = targetPos;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Zeroes HP, resets status and re-enables animation and particles, so FixedUpdate's dead path
	/// can play the Dead motion and remove the character.
	/// </summary>
	public void forceDead() {
		_param.hp = 0;
		_charaStatus.ResetStatus();
		charaAnimationEnable = true;
	}

	/// <summary>
	/// Value-type jump state held in a field and edited in place; setJump fills it and updateJump
	/// advances it.
	/// </summary>
	private struct sJumpWork {
		public bool _bJump;						// ジャンプ
		public bool _bSetjumpTarget;			// ジャンプ（遠距離移動思考）
		public float _fJumpAllTime;				// ジャンプ（所要時間）
		public float _fJumpPassTime;			// ジャンプ（経過時間）
		public float _fJumpMaxHeight;			// ジャンプ	（最高到達高さ）
		public float _fJumpRate;				// ジャンプ	（経過時間 / 所要時間）
		public Vector3 _posJumpStart;			// ジャンプ開始位置
		public Vector3 _posJumpTarget;			// ジャンプ終了位置（遠距離移動思考）
	}

	/// <summary>
	/// Mutation state filled by setMutate and advanced by updateMutate. The helpers take it by ref
	/// so that stored objects and the backup remain on the field.
	/// </summary>
	private struct sMutateWork {
		public bool _bMutate;
		public bool _bCharaChange;
		public int _nCount;
		public CharaBehavior _playerCharaBehavior;
		public float _fMutateAllTime;
		public float _fMutatePassTime;
		public float _fMutateRate;
		public float _fAttack;
		public float _fMove;
		public float _fGuard;
		public float _fHP;
		public GameObject _OrgBody;
		public GameObject _OrgWeapon1;
		public GameObject _OrgWeapon2;
		public BattleParam _OrgBattleParam;
	}

	// 復活
	private struct sResurrectWork {
		/// <summary>
		/// Set by reqResurrect and cleared by updateResurrect when the reversed Dead motion ends or
		/// the resurrection is cut short.
		/// </summary>
		public bool _bResurrect;
		public float _fHP;
	}

	// 回転投げ
	private struct sThrownWork {

		/// <summary>
		/// True from startThrown until the thrown flight reaches its end in updateThrown.
		/// </summary>
		internal bool _bThrown;

		internal CharaBehavior.sThrownWork.eThrowState _kState;
		
		internal Transform _parentTransform;
		
		internal CharaBehavior _parentBehavior;

		internal Vector3 _thrownStart;

		internal float _thrownPassTime;
		
		internal float _thrownAllTime;

		/// <summary>
		/// Grasped follows the parent; Thrown flies back to the rest position over _thrownAllTime.
		/// </summary>
		internal enum eThrowState {
			kGrasped,
			kThrown,
		}
	}
}
