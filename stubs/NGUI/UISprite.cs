// Stand-in for NGUI's UISprite (Tasharen NGUI 2.x): a widget that shows one sprite of an atlas, by name.
using UnityEngine;

public class UISprite : UIWidget, IDumpable
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled,
	}

	public enum FillDirection
	{
		Horizontal,
		Vertical,
		Radial90,
		Radial180,
		Radial360,
	}

	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;
	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected FillDirection mFillDirection = FillDirection.Radial360;
	[SerializeField] protected float mFillAmount = 1.0f;
	[SerializeField] protected bool mInvert = false;

	public virtual Type type {
		get { return mType; }
		set { if (mType != value) { mType = value; MarkAsChanged(); } }
	}

	public UIAtlas atlas {
		get { return mAtlas; }
		set { if (mAtlas != value) { mAtlas = value; MarkAsChanged(); } }
	}

	public string spriteName {
		get { return mSpriteName; }
		set {
			if (mSpriteName != value) { mSpriteName = value; MarkAsChanged(); }
		}
	}

	public FillDirection fillDirection {
		get { return mFillDirection; }
		set { if (mFillDirection != value) { mFillDirection = value; mChanged = true; } }
	}

	public float fillAmount {
		get { return mFillAmount; }
		set {
			float val = Mathf.Clamp01(value);
			if (mFillAmount != val) { mFillAmount = val; mChanged = true; }
		}
	}

	public bool invert {
		get { return mInvert; }
		set { if (mInvert != value) { mInvert = value; mChanged = true; } }
	}

	public override Material material {
		get {
			if (mMat != null) return mMat;
			return (mAtlas != null) ? mAtlas.spriteMaterial : null;
		}
		set { base.material = value; }
	}

	public UIAtlas.Sprite GetAtlasSprite() {
		return (mAtlas != null) ? mAtlas.GetSprite(mSpriteName) : null;
	}

	public virtual string DumpText() {
		return mSpriteName;
	}
}
