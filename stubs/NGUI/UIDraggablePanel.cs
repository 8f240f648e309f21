// Stand-in for NGUI's UIDraggablePanel (Tasharen NGUI 2.x): a scrollable clipped panel; keeps positions, clip range and scroll bars in step.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public enum ShowCondition
	{
		Always,
		OnlyIfNeeded,
		WhenDragging,
	}

	public delegate void OnDragFinished();

	public bool restrictWithinPanel = true;
	public bool disableDragIfFits = false;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool smoothDragStart = true;
	public Vector3 scale = Vector3.one;
	public float scrollWheelFactor = 0f;
	public float momentumAmount = 35f;
	public Vector2 relativePositionOnReset = Vector2.zero;
	public bool repositionClipping = false;
	public bool iOSDragEmulation = true;
	public UIScrollBar horizontalScrollBar;
	public UIScrollBar verticalScrollBar;
	/// <summary>
	/// Nothing here reads this, because there is no LateUpdate; in NGUI the bars are faded in and
	/// out by it each frame.
	/// </summary>
	public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;
	public OnDragFinished onDragFinished;

	Transform mTrans;
	UIPanel mPanel;
	Vector3 mMomentum = Vector3.zero;
	bool mPressed = false;
	bool mIgnoreCallbacks = false;

	public UIPanel panel {
		get { Init(); return mPanel; }
	}

	/// Bounds of the contents in the panel's local space.
	public Bounds bounds {
		get { Init(); return NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans); }
	}

	public bool shouldMoveHorizontally {
		get {
			float size = bounds.size.x;
			if (mPanel != null && mPanel.clipping == UIDrawCall.Clipping.SoftClip) size += mPanel.clipSoftness.x * 2f;
			return size > ((mPanel != null) ? mPanel.clipRange.z : 0f);
		}
	}

	public bool shouldMoveVertically {
		get {
			float size = bounds.size.y;
			if (mPanel != null && mPanel.clipping == UIDrawCall.Clipping.SoftClip) size += mPanel.clipSoftness.y * 2f;
			return size > ((mPanel != null) ? mPanel.clipRange.w : 0f);
		}
	}

	public Vector3 currentMomentum { get { return mMomentum; } set { mMomentum = value; } }

	void Init() {
		if (mTrans == null) mTrans = transform;
		if (mPanel == null) {
			mPanel = NGUITools.Find<UIPanel>(gameObject);
			if (mPanel == null) mPanel = gameObject.AddComponent<UIPanel>();
		}
	}

	protected virtual void Awake() { Init(); }

	protected virtual void Start() {
		Init();
		UpdateScrollbars(true);
		if (horizontalScrollBar != null) horizontalScrollBar.onChange += OnHorizontalBar;
		if (verticalScrollBar != null) verticalScrollBar.onChange += OnVerticalBar;
	}

	void OnHorizontalBar(UIScrollBar sb) {
		if (mIgnoreCallbacks) return;
		float x = (horizontalScrollBar != null) ? horizontalScrollBar.scrollValue : 0f;
		float y = (verticalScrollBar != null) ? verticalScrollBar.scrollValue : 0f;
		SetDragAmount(x, y, false);
	}

	void OnVerticalBar(UIScrollBar sb) { OnHorizontalBar(sb); }

	/// Moves the contents back inside the clipping area; true when it had to move them.
	public bool RestrictWithinBounds(bool instant) {
		Init();
		Bounds b = bounds;
		Vector3 constraint = mPanel.CalculateConstrainOffset(b.min, b.max);
		if (constraint.magnitude > 0.001f) {
			if (!instant && dragEffect == DragEffect.MomentumAndSpring) {
				SpringPanel.Begin(gameObject, mTrans.localPosition + constraint, 13f);
			} else {
				MoveRelative(constraint);
				mMomentum = Vector3.zero;
			}
			return true;
		}
		return false;
	}

	public void DisableSpring() {
		SpringPanel sp = NGUITools.Find<SpringPanel>(gameObject);
		if (sp != null) sp.enabled = false;
	}

	/// Sets the scroll bars from the position of the contents in the clipping area.
	public void UpdateScrollbars(bool recalculateBounds) {
		// recalculateBounds is ignored because bounds is measured afresh on every read, while NGUI
		// caches the bounds until it is asked to recalculate them.
		Init();
		if (horizontalScrollBar == null && verticalScrollBar == null) return;
		Bounds b = bounds;
		Vector4 clip = mPanel.clipRange;
		float hx = clip.z * 0.5f, hy = clip.w * 0.5f;
		Vector2 bmin = b.min, bmax = b.max;
		mIgnoreCallbacks = true;
		if (horizontalScrollBar != null && bmax.x > bmin.x) {
			float contentMin = (clip.x - hx) - bmin.x;
			float contentMax = bmax.x - (clip.x + hx);
			UpdateScrollbar(horizontalScrollBar, contentMin, contentMax, clip.z, false);
		}
		if (verticalScrollBar != null && bmax.y > bmin.y) {
			float contentMin = (clip.y - hy) - bmin.y;
			float contentMax = bmax.y - (clip.y + hy);
			UpdateScrollbar(verticalScrollBar, contentMin, contentMax, clip.w, true);
		}
		mIgnoreCallbacks = false;
	}

	static void UpdateScrollbar(UIScrollBar sb, float contentMin, float contentMax, float viewSize, bool inverted) {
		float contentSize = contentMin + contentMax + viewSize;
		if (contentSize <= 0f) return;
		contentMin = Mathf.Clamp01(contentMin / contentSize);
		contentMax = Mathf.Clamp01(contentMax / contentSize);
		float contentPadding = contentMin + contentMax;
		sb.barSize = 1f - contentPadding;
		float v = (contentPadding > 0.001f) ? (inverted ? contentMax / contentPadding : contentMin / contentPadding) : 0f;
		sb.scrollValue = v;
	}

	/// Scrolls to a relative position: x 0 = left, 1 = right; y 0 = top, 1 = bottom.
	public void SetDragAmount(float x, float y, bool updateScrollbars) {
		Init();
		DisableSpring();
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		Vector4 cr = mPanel.clipRange;
		float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
		float left = b.min.x + hx, right = b.max.x - hx;
		float bottom = b.min.y + hy, top = b.max.y - hy;
		if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) {
			left -= mPanel.clipSoftness.x;
			right += mPanel.clipSoftness.x;
			bottom -= mPanel.clipSoftness.y;
			top += mPanel.clipSoftness.y;
		}
		float ox = Mathf.Lerp(left, right, x);
		float oy = Mathf.Lerp(top, bottom, y);
		if (!updateScrollbars) {
			Vector3 pos = mTrans.localPosition;
			if (scale.x != 0f) pos.x += cr.x - ox;
			if (scale.y != 0f) pos.y += cr.y - oy;
			mTrans.localPosition = pos;
		}
		cr.x = ox;
		cr.y = oy;
		mPanel.clipRange = cr;
		if (updateScrollbars) UpdateScrollbars(false);
	}

	/// Back to the starting scroll position (relativePositionOnReset).
	public void ResetPosition() {
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, false);
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, true);
	}

	/// Moves the contents by the offset; the clip range moves the other way so the panel stays put.
	public void MoveRelative(Vector3 relative) {
		Init();
		mTrans.localPosition += relative;
		Vector4 cr = mPanel.clipRange;
		cr.x -= relative.x;
		cr.y -= relative.y;
		mPanel.clipRange = cr;
		UpdateScrollbars(false);
	}

	/// <summary>
	/// enabled and disableDragIfFits are not checked here, unlike NGUI's Press, which skips a
	/// disabled panel or one whose contents fit when disableDragIfFits is set.
	/// </summary>
	public void Press(bool pressed) {
		mPressed = pressed;
		if (pressed) {
			mMomentum = Vector3.zero;
			DisableSpring();
		} else {
			if (restrictWithinPanel) RestrictWithinBounds(dragEffect == DragEffect.None);
			if (onDragFinished != null) onDragFinished();
		}
	}

	/// Drags the contents by a delta (in the panel's local units), scaled by scale.
	public void Drag(Vector2 delta) {
		if (!mPressed) return;
		Vector3 offset = Vector3.Scale(new Vector3(delta.x, delta.y, 0f), scale);
		MoveRelative(offset);
		if (restrictWithinPanel && dragEffect != DragEffect.MomentumAndSpring) RestrictWithinBounds(true);
	}

	public void Scroll(float delta) {
		if (enabled && scrollWheelFactor != 0f) {
			DisableSpring();
			// The momentum built here is never applied, because there is no LateUpdate; NGUI moves
			// the contents by it each frame.
			mMomentum -= scale * (delta * scrollWheelFactor);
		}
	}
}
