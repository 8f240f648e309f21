// Stand-in for NGUI's UIButtonColor (Tasharen NGUI 2.x): colours the target widget on hover and press.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover = new Color(0.6f, 1f, 0.2f, 1f);
	public Color pressed = Color.grey;
	public float duration = 0.2f;

	protected Color mColor;
	protected bool mStarted = false;
	protected bool mHighlighted = false;

	/// Colour of the target when not hovered, pressed or disabled.
	public Color defaultColor {
		get {
			if (!mStarted) Init();
			return mColor;
		}
		set {
			if (!mStarted) Init();
			mColor = value;
		}
	}

	protected virtual void Start() {
		if (!mStarted) Init();
	}

	protected void Init() {
		mStarted = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget widget = NGUITools.Find<UIWidget>(tweenTarget);
		mColor = (widget != null) ? widget.color : Color.white;
	}

	/// Sets the colour of the target's widget at once (no renderer, so no tween is needed).
	protected void SetColor(Color c) {
		if (!mStarted) Init();
		if (tweenTarget == null) return;
		UIWidget widget = NGUITools.Find<UIWidget>(tweenTarget);
		if (widget != null) widget.color = c;
	}

	protected virtual void OnDisable() {
		if (mStarted && tweenTarget != null) SetColor(mColor);
	}

	protected virtual void OnHover(bool isOver) {
		if (enabled) {
			if (!mStarted) Init();
			SetColor(isOver ? hover : mColor);
			mHighlighted = isOver;
		}
	}

	protected virtual void OnPress(bool isPressed) {
		if (enabled) {
			if (!mStarted) Init();
			SetColor(isPressed ? pressed : (mHighlighted ? hover : mColor));
		}
	}
}
