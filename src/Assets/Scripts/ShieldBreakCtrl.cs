using UnityEngine;

// A broken shield knocked off its owner (CharaBehavior.break_shield): it flies sideways with the given
// force, spins, falls and is removed.
public class ShieldBreakCtrl : MonoBehaviour {
	private const float _Gravity = 9.8f;
	private const float _JumpSpeed = 4.0f;
	private const float _SpinSpeed = 720.0f;
	private const float _LifeTime = 1.5f;

	private Vector3 _velocity;
	private float _spin;
	private float _passTime;
	private bool _isBreak;

	// force_x: sideways speed (its sign is the direction), delay: seconds before it starts to fly
	public void InitializeBreak(float force_x, float delay) {
		_velocity = new Vector3(force_x, _JumpSpeed, 0f);
		_spin = (force_x >= 0f) ? -_SpinSpeed : _SpinSpeed;
		_passTime = -delay;
		_isBreak = true;
	}

	void Update() {
		if(!_isBreak) return;
		float dt = BattleManager.GetDeltaTime();
		_passTime += dt;
		if(_passTime < 0f) return;

		_velocity.y -= _Gravity * dt;
		transform.position += _velocity * dt;
		transform.Rotate(0f, 0f, _spin * dt);

		if(_passTime >= _LifeTime) {
			_isBreak = false;
			Destroy(gameObject);
		}
	}
}
