// Stand-in for NGUI's UILabel (Tasharen NGUI 2.x): a text widget; keeps the text as given (colour tags included).
using UnityEngine;

public class UILabel : UIWidget, IDumpable
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
	}

	[SerializeField] UIFont mFont;
	[SerializeField] string mText = "";
	[SerializeField] int mMaxLineWidth = 0;
	[SerializeField] int mMaxLineHeight = 0;
	[SerializeField] bool mEncoding = true;
	[SerializeField] int mMaxLineCount = 0;
	[SerializeField] bool mPassword = false;
	[SerializeField] bool mShowLastChar = false;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] UIFont.SymbolStyle mSymbols = UIFont.SymbolStyle.Uncolored;
	[SerializeField] bool mShrinkToFit = false;
	[SerializeField] int mLineHeight = 0;

	/// The game's NGUI build lets a label localize its own text; the stand-in holds no string table, so this is only a flag
	/// (on, as in the game's prefabs, so that callers that check it set the text themselves).
	public bool Localize = true;

	string mProcessedText;
	bool mShouldBeProcessed = true;
	Vector2 mSize = Vector2.zero;

	// A prefab's label always has a font; one without gets a shared blank font (as atlases are blank placeholders).
	static UIFont s_BlankFont;
	public UIFont font {
		// NGUI's own getter gives null when no font is set; this one gives the shared blank font
		// instead.
		get { return mFont != null ? mFont : ((object)s_BlankFont != null ? s_BlankFont : (s_BlankFont = new UIFont())); }
		set { if (mFont != value) { mFont = value; Invalidate(); } }
	}

	public string text {
		get { return mText; }
		set {
			if (value == null) value = "";
			if (mText != value) { mText = value; Invalidate(); }
		}
	}

	public bool supportEncoding {
		get { return mEncoding; }
		set { if (mEncoding != value) { mEncoding = value; Invalidate(); } }
	}

	public UIFont.SymbolStyle symbolStyle {
		get { return mSymbols; }
		set { if (mSymbols != value) { mSymbols = value; Invalidate(); } }
	}

	public int lineWidth {
		get { return mMaxLineWidth; }
		set { if (mMaxLineWidth != value) { mMaxLineWidth = value; Invalidate(); } }
	}

	public int lineHeight {
		get { return mLineHeight; }
		set { if (mLineHeight != value) { mLineHeight = value; Invalidate(); } }
	}

	public int maxLineHeight {
		get { return mMaxLineHeight; }
		set { if (mMaxLineHeight != value) { mMaxLineHeight = value; Invalidate(); } }
	}

	public bool multiLine {
		get { return mMaxLineCount != 1; }
		set { if ((mMaxLineCount != 1) != value) { mMaxLineCount = value ? 0 : 1; Invalidate(); } }
	}

	public int maxLineCount {
		get { return mMaxLineCount; }
		set { if (mMaxLineCount != value) { mMaxLineCount = Mathf.Max(value, 0); Invalidate(); } }
	}

	public bool password {
		get { return mPassword; }
		set { if (mPassword != value) { mPassword = value; Invalidate(); } }
	}

	public bool showLastPasswordChar {
		get { return mShowLastChar; }
		// Unlike NGUI, this setter does not mark the text for processing, so processedText keeps
		// its old mask until another property invalidates it.
		set { mShowLastChar = value; }
	}

	public bool shrinkToFit {
		get { return mShrinkToFit; }
		set { if (mShrinkToFit != value) { mShrinkToFit = value; Invalidate(); } }
	}

	public Effect effectStyle {
		get { return mEffectStyle; }
		set { if (mEffectStyle != value) { mEffectStyle = value; mChanged = true; } }
	}

	public Color effectColor {
		get { return mEffectColor; }
		set { if (!mEffectColor.Equals(value)) { mEffectColor = value; mChanged = true; } }
	}

	public override Material material {
		get {
			if (mMat != null) return mMat;
			return (mFont != null) ? mFont.material : null;
		}
		set { base.material = value; }
	}

	/// The text as it is printed: wrapped to the line width (password masked).
	public string processedText {
		get {
			if (mShouldBeProcessed) ProcessText();
			return mProcessedText;
		}
	}

	/// Size of the printed text in units of the font size (scaled by the transform in NGUI 2.x).
	public override Vector2 relativeSize {
		get {
			if (mShouldBeProcessed) ProcessText();
			return mSize;
		}
	}

	void Invalidate() {
		mShouldBeProcessed = true;
		mChanged = true;
	}

	void ProcessText() {
		mShouldBeProcessed = false;
		string t = mText ?? "";
		if (mPassword) {
			string s = "";
			if (mShowLastChar && t.Length > 0) {
				for (int i = 1; i < t.Length; ++i) s += "*";
				s += t[t.Length - 1];
			} else {
				s = new string('*', t.Length);
			}
			t = s;
		}
		float scale = Mathf.Abs(cachedTransform.localScale.x);
		if (scale <= 0f) scale = 1f;
		float width = (mMaxLineWidth > 0 && !mShrinkToFit) ? mMaxLineWidth / scale : 0f;
		int lines = mMaxLineCount;
		if (mMaxLineHeight > 0) {
			float sy = Mathf.Abs(cachedTransform.localScale.y);
			if (sy <= 0f) sy = 1f;
			int byHeight = Mathf.FloorToInt(mMaxLineHeight / sy);
			if (byHeight > 0) lines = (lines > 0) ? Mathf.Min(lines, byHeight) : byHeight;
		}
		mProcessedText = UIFont.Wrap(t, width, lines, mEncoding);
		mSize = CalcSize(mProcessedText);
	}

	Vector2 CalcSize(string t) {
		if (string.IsNullOrEmpty(t)) return Vector2.one;
		Vector2 v = UIFont.Measure(t, mEncoding);
		return new Vector2(Mathf.Max(v.x, 1f), Mathf.Max(v.y, 1f));
	}

	public string DumpText() {
		return mText;
	}
}
