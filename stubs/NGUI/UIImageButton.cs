// Stand-in for NGUI's UIImageButton (Tasharen NGUI 2.x): a button that swaps its sprite for normal, hover, pressed and disabled.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	public bool isEnabled {
		get {
			Collider col = NGUITools.Find<Collider>(gameObject);
			return col == null || col.enabled;
		}
		set {
			Collider col = NGUITools.Find<Collider>(gameObject);
			if (col == null) col = gameObject.AddComponent<BoxCollider>();
			if (col.enabled != value) {
				col.enabled = value;
				UpdateImage();
			}
		}
	}

	protected virtual void OnEnable() {
		// A prefab's image button always shows a sprite: one made without gets its own.
		if (target == null) target = NGUITools.FindInChildren<UISprite>(gameObject) ?? gameObject.AddComponent<UISprite>();
		UpdateImage();
	}

	void SetSprite(string sprite) {
		if (target != null && !string.IsNullOrEmpty(sprite)) {
			target.spriteName = sprite;
			target.MakePixelPerfect();
		}
	}

	void UpdateImage() {
		SetSprite(isEnabled ? normalSprite : disabledSprite);
	}

	protected virtual void OnHover(bool isOver) {
		if (isEnabled) SetSprite(isOver ? hoverSprite : normalSprite);
	}

	protected virtual void OnPress(bool pressed) {
		if (pressed) SetSprite(pressedSprite);
		else UpdateImage();
	}
}
