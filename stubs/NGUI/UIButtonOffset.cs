// Stand-in for NGUI's UIButtonOffset (Tasharen NGUI 2.x): shifts the target while hovered or pressed.
using UnityEngine;

public class UIButtonOffset : MonoBehaviour
{
	public Transform tweenTarget;
	public Vector3 hover = Vector3.zero;
	public Vector3 pressed = new Vector3(2f, -2f);
	public float duration = 0.2f;

	Vector3 mPos;
	bool mShifted = false;

	protected virtual void Start() {
		if (tweenTarget == null) tweenTarget = transform;
	}

	protected virtual void OnDisable() { Restore(); }

	/// <summary>
	/// The target jumps to the offset at once and duration is ignored, while NGUI's UIButtonOffset
	/// tweens it there.
	/// </summary>
	void Shift(Vector3 offset) {
		if (tweenTarget == null) tweenTarget = transform;
		if (!mShifted) {
			mPos = tweenTarget.localPosition;
			mShifted = true;
		}
		tweenTarget.localPosition = mPos + offset;
	}

	void Restore() {
		if (mShifted && tweenTarget != null) tweenTarget.localPosition = mPos;
		mShifted = false;
	}

	protected virtual void OnPress(bool isPressed) {
		if (!enabled) return;
		if (isPressed) Shift(pressed);
		else Restore();
	}

	protected virtual void OnHover(bool isOver) {
		if (!enabled) return;
		if (isOver) Shift(hover);
		else Restore();
	}
}
