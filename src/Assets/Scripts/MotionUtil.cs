using UnityEngine;

// Small motion helper put on a transform (CharaBehavior.WeaponReset): ResetScale brings the local scale
// back to one over the given time.
public class MotionUtil : MonoBehaviour {
	public enum eUtilMode {
		ResetScale,
	}

	private eUtilMode _mode;
	private float _time;
	private float _passTime;
	private Vector3 _startScale;

	public void Initialize(eUtilMode mode, float time) {
		_mode = mode;
		_time = time;
		_passTime = 0f;
		_startScale = transform.localScale;
		enabled = true;
	}

	void Update() {
		switch(_mode) {
		case eUtilMode.ResetScale:
			_passTime += Time.deltaTime;
			float rate = (_time > 0f) ? Mathf.Clamp01(_passTime / _time) : 1f;
			transform.localScale = Vector3.Lerp(_startScale, Vector3.one, rate);
			if(rate >= 1f) {
				enabled = false;
			}
			break;
		}
	}
}
