using UnityEngine;
using System.Collections.Generic;

// Shot of the skill SHOOT_SPREAD (a fan of shots with random status ailments): spread_num bullets leave the
// shooter spread evenly over spread_angle degrees of the ground plane. Each hit inflicts one status ailment,
// picked at random among those of the attack flag, with the probability ailment_rate (always when 0).
public class SpreadBullet : Bullet {

	private static readonly ATTACK_FLAG[] _ailmentFlags = new ATTACK_FLAG[] {
		ATTACK_FLAG.DOWN, ATTACK_FLAG.SLOW, ATTACK_FLAG.FREEZE, ATTACK_FLAG.BONE, ATTACK_FLAG.BLIND,
		ATTACK_FLAG.POISON, ATTACK_FLAG.CRACKUP, ATTACK_FLAG.SILENT, ATTACK_FLAG.MINIMUM, ATTACK_FLAG.MAXIMUM,
	};

	// move per second in the ground plane
	private Vector3 _move;
	private float _ailmentRate;
	// the other bullets of the fan (on the first one)
	private List<SpreadBullet> _subs = new List<SpreadBullet>();

	void Awake() {
		_myTransform = transform;
	}

	public void Initialize(GameObject effectObj, CharaBehavior parent, eCharaType mytype, Vector2 vel,
		int damage, long attackflag, float pushPower, eDamageType dmgtype,
		int spread_num, float spread_angle, float ailment_rate)
	{
		int num = Mathf.Max(spread_num, 1);

		// the other bullets of the fan get copies of the effect before this one takes it
		List<GameObject> effects = new List<GameObject>();
		for(int i = 1; i < num; ++i) {
			effects.Add((GameObject)Instantiate(effectObj));
		}

		base.Initialize(effectObj, parent, mytype, vel, damage, attackflag, pushPower, dmgtype, false);
		_ailmentRate = ailment_rate;

		float step = (num > 1) ? spread_angle / (num - 1) : 0f;
		float start = -spread_angle * 0.5f;
		SetAngle((num > 1) ? start : 0f);

		for(int i = 1; i < num; ++i) {
			GameObject go = new GameObject(gameObject.name);
			go.transform.parent = _myTransform.parent;
			go.transform.position = _myTransform.position;
			SpreadBullet sub = go.AddComponent<SpreadBullet>();
			sub.InitializeSub(this, effects[i - 1], start + step * i);
			_subs.Add(sub);
		}
	}

	// moves the whole fan
	public new void setPosition(Vector3 pos) {
		Vector3 offset = pos - _myTransform.position;
		_myTransform.position = pos;
		foreach(SpreadBullet sub in _subs) {
			if(sub != null) {
				sub._myTransform.position += offset;
			}
		}
	}

	private void InitializeSub(SpreadBullet main, GameObject effectObj, float angle) {
		_myTransform.position = main._myTransform.position;
		_myEffect = effectObj;
		Transform eTrans = _myEffect.transform;
		eTrans.parent = _myTransform;
		eTrans.localPosition = GroundManager.GetOffsetEffect();

		CharaBehavior parent = (main._parentChara != null) ? main._parentChara.Target : null;
		_parentChara = (parent != null) ? new WeakReferenceGeneric<CharaBehavior>(parent) : null;
		_myType = main._myType;
		_velocity = main._velocity;
		_radius = main._radius;
		_damage = main._damage;
		_decRate = main._decRate;
		_attackFlag = main._attackFlag;
		_pushPower = main._pushPower;
		_dmgType = main._dmgType;
		_nSkillTargetNum = main._nSkillTargetNum;
		_ailmentRate = main._ailmentRate;

		if(_velocity.x > 0) {
			eTrans.Rotate(new Vector3(0, 180, 0));
		}
		SetAngle(angle);
	}

	private void SetAngle(float angle) {
		float rad = angle * Mathf.Deg2Rad;
		float speed = Mathf.Abs(_velocity.x);
		float dir = (_velocity.x < 0) ? -1f : 1f;
		_move = new Vector3(dir * speed * Mathf.Cos(rad), 0f, speed * Mathf.Sin(rad));
	}

	// the attack flag of one hit: the flags without status ailments, plus at most one of them
	private long HitAttackFlag() {
		long flag = _attackFlag;
		List<ATTACK_FLAG> ailments = new List<ATTACK_FLAG>();
		foreach(ATTACK_FLAG f in _ailmentFlags) {
			if(Constants.GetAttackFlag(flag, f)) {
				ailments.Add(f);
				flag &= ~(1L << (int)f);
			}
		}
		if(ailments.Count > 0 && (_ailmentRate <= 0f || Random.Range(0f, 1f) < _ailmentRate)) {
			flag = Constants.AddAttackFlag(flag, ailments[Random.Range(0, ailments.Count)]);
		}
		return flag;
	}

	void FixedUpdate() {
		float dTime = BattleManager.GetDeltaTime();
		_myTransform.position += _move * dTime;

		CharaBehavior parent = null;
		if(_parentChara != null) {
			parent = _parentChara.Target;
			if(parent == null || !parent.IsAlive()) {
				parent = null;
				_parentChara = null;
				if(_hitList != null) {
					_hitList.Clear();
					_hitList = null;
				}
			}
		}
		if(parent == null) {
			return;
		}

		List<chUtils.Pair<CharaBehavior, float>> hitList = UpdateTargetList();
		if(hitList.Count <= 0) {
			return;
		}
		float supportPushAdd = parent._charaStatus.GetSupportAtkPushPower_long();

		if(Constants.GetAttackFlag(_attackFlag, ATTACK_FLAG.MULTIHIT)) {
			_bStopMultihit = false;
			foreach(chUtils.Pair<CharaBehavior, float> p in hitList) {
				if(p.Chara == null) {
					continue;
				}
				parent.Attack(_dmgType, p.Chara, _damage, _pushPower + supportPushAdd, HitAttackFlag(), this, _nSkillTargetNum);
				_hitList.Add(p.Chara);
				_damage = (int)(_damage * _decRate);
				if(_bStopMultihit) {
					break;
				}
			}
			if(_bStopMultihit) {
				Finish();
			}
		} else {
			CharaBehavior hit = hitList[0].Chara;
			if(hit != null) {
				parent.Attack(_dmgType, hit, _damage, _pushPower + supportPushAdd, HitAttackFlag(), this);
			}
			Finish();
		}
	}

	void Update() {
		// out of the ground
		Vector3 pos = _myTransform.position;
		int x = GroundManager.GetGroundX(pos.x);
		if(x <= -1 || x >= GroundManager.groundWidth + 1 ||
		   pos.z < 0f || pos.z > GroundManager.groundDepth * GroundManager.boxDepth) {
			_parentChara = null;
			if(_hitList != null) {
				_hitList.Clear();
				_hitList = null;
			}
			Destroy(gameObject);
		}
	}

	// stops the effect's emission, lets its particles fade, and removes the bullet
	private void Finish() {
		float emitTime = 0f;
		ParticleSystem[] systems = _myEffect.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem s in systems) {
			s.enableEmission = false;
			emitTime = Mathf.Max(emitTime, s.startLifetime);
		}
		_myEffect.transform.parent = transform.parent;
		Destroy(_myEffect, emitTime);
		Destroy(gameObject);
	}
}
