// Stand-in for NGUI's UIButton (Tasharen NGUI 2.x): a button whose enabled state is its collider's; disabled buttons take disabledColor.
using UnityEngine;

public class UIButton : UIButtonColor, IDumpable
{
	public Color disabledColor = Color.grey;

	/// A button is enabled when its collider is (the stand-in gives a button a box collider if it has none).
	public bool isEnabled {
		get {
			Collider col = GetCollider();
			return col != null && col.enabled;
		}
		set {
			Collider col = GetCollider();
			if (col == null) return;
			if (col.enabled != value) {
				col.enabled = value;
				UpdateColor(value, false);
			}
		}
	}

	Collider GetCollider() {
		Collider col = NGUITools.Find<Collider>(gameObject);
		if (col == null) col = gameObject.AddComponent<BoxCollider>();
		return col;
	}

	protected virtual void Awake() { GetCollider(); }

	protected virtual void OnEnable() {
		if (!isEnabled) UpdateColor(false, true);
	}

	protected override void OnHover(bool isOver) {
		if (isEnabled) base.OnHover(isOver);
	}

	protected override void OnPress(bool isPressed) {
		if (isEnabled) base.OnPress(isPressed);
	}

	/// Shows the button as enabled (default colour) or disabled (disabledColor).
	public void UpdateColor(bool shouldBeEnabled, bool immediate = false) {
		if (!mStarted) Init();
		if (tweenTarget != null) SetColor(shouldBeEnabled ? defaultColor : disabledColor);
	}

	public string DumpText() {
		return isEnabled ? null : "disabled";
	}
}
