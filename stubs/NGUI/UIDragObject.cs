// Stand-in for NGUI's UIDragObject (Tasharen NGUI 2.x): moves the target by the drag delta.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public Transform target;
	public Vector3 scale = Vector3.one;
	public float scrollWheelFactor = 0f;
	public bool restrictWithinPanel = false;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public float momentumAmount = 35f;

	bool mPressed = false;

	protected virtual void OnPress(bool pressed) {
		if (enabled && target != null) mPressed = pressed;
	}

	/// <summary>
	/// Moves the target by the raw delta times scale, with no momentum or panel restriction, unlike
	/// NGUI's version.
	/// </summary>
	protected virtual void OnDrag(Vector2 delta) {
		if (!enabled || target == null) return;
		Vector3 offset = Vector3.Scale(new Vector3(delta.x, delta.y, 0f), scale);
		target.localPosition += offset;
	}
}
