// Stand-in for NGUI's NGUIMath (Tasharen NGUI 2.x): the few maths helpers the other stand-ins use.
using UnityEngine;

public static class NGUIMath
{
	/// Framerate-independent spring interpolation factor.
	public static float SpringLerp(float strength, float deltaTime) {
		if (deltaTime > 1f) deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		deltaTime = 0.001f * strength;
		float cumulative = 0f;
		for (int i = 0; i < ms; ++i) cumulative = Mathf.Lerp(cumulative, 1f, deltaTime);
		return cumulative;
	}

	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime) {
		return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	/// Bounds of the widgets under content, in the local space of root (NGUI 2.x widget size = local scale).
	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform content) {
		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		for (int i = 0; i < widgets.Length; ++i) {
			UIWidget w = widgets[i];
			Vector2 size = w.relativeSize;
			Vector2 offset = w.pivotOffset;
			float x0 = offset.x * size.x, y0 = offset.y * size.y;
			Vector3 a = ToRoot(root, w.cachedTransform, new Vector3(x0, y0 - size.y, 0f));
			Vector3 b = ToRoot(root, w.cachedTransform, new Vector3(x0 + size.x, y0, 0f));
			minX = Mathf.Min(minX, Mathf.Min(a.x, b.x));
			minY = Mathf.Min(minY, Mathf.Min(a.y, b.y));
			maxX = Mathf.Max(maxX, Mathf.Max(a.x, b.x));
			maxY = Mathf.Max(maxY, Mathf.Max(a.y, b.y));
		}
		return new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, 0f), new Vector3(maxX - minX, maxY - minY, 0f));
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans) {
		return CalculateRelativeWidgetBounds(trans, trans);
	}

	/// A point in the local space of t, taken up to the local space of root by positions and scales (rotation left out).
	static Vector3 ToRoot(Transform root, Transform t, Vector3 p) {
		while (t != null && t != root) {
			Vector3 s = t.localScale;
			Vector3 o = t.localPosition;
			p = new Vector3(p.x * s.x + o.x, p.y * s.y + o.y, p.z * s.z + o.z);
			t = t.parent;
		}
		return p;
	}
}
