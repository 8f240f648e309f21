/*
 * Moves a projectile along its local right axis for the linked particle system's duration, then
 * deactivates it; its yaw comes from that system's start rotation. It is destroyed when it touches
 * a Player-tagged collider, except for the ones its direction lets it pass through.
 */
using UnityEngine;

public class SpriteArrow : MonoBehaviour
{
	public ParticleSystem _parentObj;

	public float _initialVelocity;

	private Transform _myTrans;

	private float _yRot;

	private float _counter;

	private float _maxDispTime;

	private void Start()
	{
		_myTrans = base.gameObject.transform;
		_counter = 0f;
		_yRot = _parentObj.startRotation;
		float y = _myTrans.rotation.y;
		_myTrans.Rotate(Vector3.up, y + _yRot);
		_maxDispTime = _parentObj.duration;
	}

	private void Update()
	{
		if (_counter >= _maxDispTime)
		{
			base.gameObject.SetActive(value: false);
			return;
		}
		Vector3 right = _myTrans.right;
		// Velocity is reapplied every frame, so the speed stays at _initialVelocity.
		base.rigidbody.velocity = right * _initialVelocity;
		_counter += Time.deltaTime;
	}

	public void OnTriggerEnter(Collider collisionInfo)
	{
		if (!(collisionInfo.gameObject.tag == "Player"))
		{
			return;
		}
		string text = collisionInfo.gameObject.name;
		// A yaw near 0 (between -1 and 1) passes through objects whose name contains "Chara"; any
		// other yaw passes through objects whose name contains "Enemy".
		if (_yRot > -1f && _yRot < 1f)
		{
			if (text.Contains("Chara"))
			{
				return;
			}
		}
		else if (text.Contains("Enemy"))
		{
			return;
		}
		Object.Destroy(base.gameObject);
	}
}
