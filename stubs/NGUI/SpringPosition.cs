// Stand-in for NGUI's SpringPosition (Tasharen NGUI 2.x): moves the object towards a target position over simulated time.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public bool worldSpace = false;
	public bool ignoreTimeScale = false;
	public GameObject eventReceiver;
	public string callWhenFinished;
	public OnFinished onFinished;

	Transform mTrans;
	float mThreshold = 0f;

	protected virtual void Start() {
		mTrans = transform;
	}

	protected virtual void Update() {
		if (mTrans == null) mTrans = transform;
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (worldSpace) {
			if (mThreshold == 0f) mThreshold = (target - mTrans.position).magnitude * 0.001f;
			mTrans.position = NGUIMath.SpringLerp(mTrans.position, target, strength, delta);
			if (mThreshold >= (target - mTrans.position).magnitude) {
				mTrans.position = target;
				Finish();
			}
		} else {
			if (mThreshold == 0f) mThreshold = (target - mTrans.localPosition).magnitude * 0.001f;
			mTrans.localPosition = NGUIMath.SpringLerp(mTrans.localPosition, target, strength, delta);
			if (mThreshold >= (target - mTrans.localPosition).magnitude) {
				mTrans.localPosition = target;
				Finish();
			}
		}
	}

	void Finish() {
		enabled = false;
		if (onFinished != null) onFinished();
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished)) {
			eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
		}
	}

	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength) {
		SpringPosition sp = NGUITools.Find<SpringPosition>(go);
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.mThreshold = 0f;
		if (!sp.enabled) sp.enabled = true;
		return sp;
	}
}
