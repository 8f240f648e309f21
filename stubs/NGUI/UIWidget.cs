// Stand-in for NGUI's UIWidget (Tasharen NGUI 2.x): base of labels, sprites and textures (colour, alpha, depth, pivot).
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mDepth = 0;
	[SerializeField] protected Material mMat;
	[SerializeField] protected Texture mTex;

	protected bool mChanged = true;
	protected UIPanel mPanel;
	Transform mTrans;

	public Color color {
		get { return mColor; }
		set { if (!mColor.Equals(value)) { mColor = value; mChanged = true; } }
	}

	public float alpha {
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; color = c; }
	}

	public Pivot pivot {
		get { return mPivot; }
		set { if (mPivot != value) { mPivot = value; mChanged = true; } }
	}

	public int depth {
		get { return mDepth; }
		set { if (mDepth != value) { mDepth = value; mChanged = true; } }
	}

	public Transform cachedTransform {
		get { if (mTrans == null) mTrans = transform; return mTrans; }
	}

	public virtual Material material {
		get { return mMat; }
		set { mMat = value; mChanged = true; }
	}

	public virtual Texture mainTexture {
		get { return (mTex != null) ? mTex : ((mMat != null) ? mMat.mainTexture : null); }
		set { mTex = value; mChanged = true; }
	}

	public UIPanel panel {
		get {
			if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
			return mPanel;
		}
		set { mPanel = value; }
	}

	/// Size of the widget in pixels: NGUI 2.x widgets take their size from the local scale.
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	public Vector2 pivotOffset {
		get {
			Vector2 v = Vector2.zero;
			switch (mPivot) {
				case Pivot.Top: case Pivot.Center: case Pivot.Bottom: v.x = -0.5f; break;
				case Pivot.TopRight: case Pivot.Right: case Pivot.BottomRight: v.x = -1f; break;
			}
			switch (mPivot) {
				case Pivot.Left: case Pivot.Center: case Pivot.Right: v.y = 0.5f; break;
				case Pivot.BottomLeft: case Pivot.Bottom: case Pivot.BottomRight: v.y = 1f; break;
			}
			return v;
		}
	}

	public virtual void MarkAsChanged() { mChanged = true; }

	public void MarkAsChangedLite() { mChanged = true; }

	public virtual void MakePixelPerfect() {
		Vector3 pos = cachedTransform.localPosition;
		pos.x = Mathf.RoundToInt(pos.x);
		pos.y = Mathf.RoundToInt(pos.y);
		pos.z = Mathf.RoundToInt(pos.z);
		cachedTransform.localPosition = pos;
	}

	/// <summary>
	/// The panel and forceVisible are ignored and no vertices are built. NGUI fills the widget's
	/// geometry here; this stub only returns and clears the changed flag.
	/// </summary>
	public bool UpdateGeometry(UIPanel p, bool forceVisible) { return UpdateGeometry(); }

	public bool UpdateGeometry() {
		bool changed = mChanged;
		mChanged = false;
		return changed;
	}
}
