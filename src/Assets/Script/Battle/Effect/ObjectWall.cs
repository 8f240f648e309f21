/*
 * An earth wall effect. It plays a particle effect at once, attaches a rock prefab after 0.4
 * seconds and destroys itself after the given lifetime. When created with bWall, it also registers
 * its transform with BattleManager for that lifetime.
 */
using UnityEngine;

public class ObjectWall : MonoBehaviour {

    private Transform _myTransform;

    private float _lifeTime;

	private float _genObjTime;

    public void Initialize(float time, bool bWall)
    {
        _myTransform = transform;

        _lifeTime = time;

		// 0.4秒後に表示開始.
		_genObjTime = 0.4f;

		var wallPos = _myTransform.position + GroundManager.GetOffsetFieldObject();
		BattleEffectManager.Get().SetParticleSystem(false, "Prefab/BtEffect_SP_EarthWall", wallPos, Vector3.one);

		_bWall = bWall;
		if(_bWall) {
			BattleManager.Get().addWallTransform(transform);
		}
    }
	
    /// <summary>
    /// Records whether the transform was registered, so expiry unregisters it before the object is
    /// destroyed and no stale entry is left behind.
    /// </summary>
    bool _bWall;
	
	void FixedUpdate() {
        var deltaTime = BattleManager.GetDeltaTime();

		if (_genObjTime > 0.0f) {
			_genObjTime -= deltaTime;
			if (_genObjTime <= 0.0f) {
				var obj = Instantiate(Resources.Load("Effect/Prefab/BtEffect_SP_EarthWall_rock")) as GameObject;
				var child = obj.transform;
				child.parent = _myTransform;
				child.localPosition = GroundManager.GetOffsetFieldObject();
			}
		}

        _lifeTime -= deltaTime;

        if (_lifeTime <= 0.0f)
        {
			if(_bWall) {
				BattleManager.Get().deleteWallTransform(_myTransform);
			}
            Destroy(gameObject);
			_myTransform = null;
        }
    }
}
