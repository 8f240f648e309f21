/*
 * A fire trap on one ground cell. Initialize stores the owner, damage and lifetime and starts a
 * particle effect. FixedUpdate attaches a looping fire prefab after 0.4 seconds and deals fire
 * damage once per second to characters in that cell. It destroys the trap when the lifetime runs
 * out.
 */
using UnityEngine;

public class ObjectTrap : MonoBehaviour {

    private Transform _myTransform;

    private int _damage;

    private float _lifeTime;

	private float _genObjTime;

    private float _counter;

    private int _gridx;

    private int _gridz;

    private CharaBehavior _parentChara;

    void Awake()
    {
        _lifeTime = 1.0f;
        _counter = 1.0f;

        var pos = transform.position;

        // The cell is read once from the spawn position, so moving the object later does not move
        // the damage area.
        _gridx = GroundManager.GetGroundX(pos.x);
        _gridz = GroundManager.GetGroundZ(pos.z);
    }

    public void Initialize(CharaBehavior parent, int dmg, float time)
    {
        _parentChara = parent;

        _myTransform = transform;

        _damage = dmg;

        _lifeTime = time;

		// 0.4秒後に表示開始.
		_genObjTime = 0.4f;

		var trapPos = _myTransform.position + GroundManager.GetOffsetFieldObject();
		BattleEffectManager.Get().SetParticleSystem(true, "Prefab/BtEffect_SP_FireWall", trapPos, Vector3.one);
    }

    void FixedUpdate()
    {
        var deltaTime = BattleManager.GetDeltaTime();

		if (_genObjTime > 0.0f) {
			_genObjTime -= deltaTime;
			if (_genObjTime <= 0.0f) {
				var obj = Instantiate(Resources.Load("Effect/Prefab/BtEffect_SP_FireWall_fire")) as GameObject;
				var child = obj.transform;
				child.parent = _myTransform;
				child.localPosition = GroundManager.GetOffsetFieldObject();
				// Only the first child with a ParticleSystem is set to loop, so the fire keeps
				// playing instead of stopping after one cycle.
				int num = child.GetChildCount();
				for(int i=0; i<num; i++) {
					var ch = child.GetChild(i);
					var par = ch.GetComponent<ParticleSystem>();
					if (par != null) {
						par.loop = true;
						break;
					}
				}
			}
		}

        _counter -= deltaTime;

        if (_counter <= 0.0f)
        {
            // Adding 1 instead of resetting keeps a one-second cadence even when a step
            // overshoots. The first hit comes one second after Awake, so a lifetime of 3.5 gives
            // three hits.
            _counter += 1.0f;

            var list = BattleManager.Get().GetMemberList(eCharaType.ALL, true, false, true, false);

            list.ForEach(delegate(CharaBehavior chr)
            {
                // A character is hit when it stands in the same grid cell; distance inside the
                // cell plays no part.
                if (_gridx == chr.GroundX() && _gridz == chr.GroundZ())
                {
                    CharaBehavior.AttackOther(eDamageType.Skill, chr, _damage, 0f, Constants.AddAttackFlag(0L, ATTACK_FLAG.FIRE));
                }
            });
        }

        _lifeTime -= deltaTime;

        if (_lifeTime <= 0.0f)
        {
            Destroy(gameObject);
        }
    }
}
