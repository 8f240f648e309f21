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

	public string DumpText() {
		Texture t = mainTexture;
		return (t != null) ? "texture " + t.name : null;
	}
}
