// Stand-in for NGUI's UITexture (Tasharen NGUI 2.x): a widget that draws one texture.
using UnityEngine;

public class UITexture : UIWidget, IDumpable
{
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);
	[SerializeField] Shader mShader;

	public Rect uvRect {
		get { return mRect; }
		set { mRect = value; mChanged = true; }
	}

	public Shader shader {
		get {
			if (mShader != null) return mShader;
			return (mMat != null) ? mMat.shader : null;
		}
		set { mShader = value; mChanged = true; }
	}

	// A texture widget of a scene draws with a material: one is made when the widget was given none.
	public override Material material {
		get { if (mMat == null) mMat = new Material(shader ?? Shader.Find("Unlit/Transparent Colored")) { name = "UITexture" }; return mMat; }
		set { base.material = value; }
	}

	public string DumpText() {
		Texture t = mainTexture;
		return (t != null) ? "texture " + t.name : null;
	}
}
