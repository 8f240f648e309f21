// Stand-in for NGUI's UIPanel (Tasharen NGUI 2.x): holds widgets; alpha and clipping rectangle.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public bool showInPanelTool = true;
	public bool generateNormals = false;
	public bool depthPass = false;
	public bool widgetsAreStatic = false;

	[SerializeField] float mAlpha = 1f;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	[SerializeField] Vector2 mClipSoftness = new Vector2(40f, 40f);

	Transform mTrans;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public float alpha {
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public UIDrawCall.Clipping clipping {
		get { return mClipping; }
		set { mClipping = value; }
	}

	/// Clipping rectangle: x, y = centre, z, w = width, height (in the panel's local space).
	public Vector4 clipRange {
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public Vector2 clipSoftness {
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	/// Whether the point (in the panel's local space) is inside the clipping rectangle.
	public bool IsVisible(Vector3 localPos) {
		if (mClipping == UIDrawCall.Clipping.None || mClipRange.z <= 0f || mClipRange.w <= 0f) return true;
		float hx = mClipRange.z * 0.5f, hy = mClipRange.w * 0.5f;
		return localPos.x >= mClipRange.x - hx && localPos.x <= mClipRange.x + hx
			&& localPos.y >= mClipRange.y - hy && localPos.y <= mClipRange.y + hy;
	}

	public void Refresh() { }

	/// Offset that keeps the bounds inside the clipping rectangle (zero when they fit).
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max) {
		if (mClipRange.z <= 0f || mClipRange.w <= 0f) return Vector3.zero;
		float hx = mClipRange.z * 0.5f, hy = mClipRange.w * 0.5f;
		Vector2 cmin = new Vector2(mClipRange.x - hx, mClipRange.y - hy);
		Vector2 cmax = new Vector2(mClipRange.x + hx, mClipRange.y + hy);
		if (mClipping == UIDrawCall.Clipping.SoftClip) {
			cmin.x += mClipSoftness.x; cmin.y += mClipSoftness.y;
			cmax.x -= mClipSoftness.x; cmax.y -= mClipSoftness.y;
		}
		return new Vector3(ConstrainAxis(min.x, max.x, cmin.x, cmax.x), ConstrainAxis(min.y, max.y, cmin.y, cmax.y), 0f);
	}

	/// NGUI 2.x rule (NGUIMath.ConstrainRect): larger content may not leave gaps, smaller content stays inside.
	static float ConstrainAxis(float min, float max, float areaMin, float areaMax) {
		float content = max - min, area = areaMax - areaMin;
		if (content > area) {
			float diff = content - area;
			areaMin -= diff;
			areaMax += diff;
		}
		float offset = 0f;
		if (min < areaMin) offset += areaMin - min;
		if (max > areaMax) offset -= max - areaMax;
		return offset;
	}
}
