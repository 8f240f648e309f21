// Stand-in for NGUI's UIAtlas (Tasharen NGUI 2.x): a sprite atlas (material, sprite list, replacement atlas).
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	/// <summary>
	/// Sprites here keep only a name and outer and inner rects; NGUI's sprites also carry padding.
	/// </summary>
	[System.Serializable]
	public class Sprite
	{
		public string name = "Unity Bug";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	[SerializeField] Material material;
	[SerializeField] List<Sprite> sprites = new List<Sprite>();
	[SerializeField] UIAtlas mReplacement;

	public Material spriteMaterial {
		get { return (mReplacement != null) ? mReplacement.spriteMaterial : material; }
		set {
			if (mReplacement != null) mReplacement.spriteMaterial = value;
			else material = value;
		}
	}

	public List<Sprite> spriteList {
		get { return (mReplacement != null) ? mReplacement.spriteList : sprites; }
		set {
			if (mReplacement != null) mReplacement.spriteList = value;
			else sprites = value;
		}
	}

	public Texture texture {
		get { Material m = spriteMaterial; return (m != null) ? m.mainTexture : null; }
	}

	public UIAtlas replacement {
		get { return mReplacement; }
		// Unlike NGUI, this setter marks no widget for a redraw when the replacement changes.
		set {
			UIAtlas rep = value;
			if (rep == this) rep = null;
			mReplacement = rep;
		}
	}

	public Sprite GetSprite(string name) {
		if (mReplacement != null) return mReplacement.GetSprite(name);
		if (string.IsNullOrEmpty(name)) return null;
		for (int i = 0; i < sprites.Count; ++i) {
			Sprite s = sprites[i];
			if (s != null && s.name == name) return s;
		}
		return null;
	}

	public List<string> GetListOfSprites() {
		if (mReplacement != null) return mReplacement.GetListOfSprites();
		List<string> list = new List<string>();
		for (int i = 0; i < sprites.Count; ++i) {
			Sprite s = sprites[i];
			if (s != null && !string.IsNullOrEmpty(s.name)) list.Add(s.name);
		}
		return list;
	}
}
