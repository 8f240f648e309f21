// Stand-in for NGUI's UIFont (Tasharen NGUI 2.x): a bitmap font; measures and wraps text with a fixed glyph metric.
using System.Text;
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle
	{
		None,
		Uncolored,
		Colored,
	}

	[SerializeField] UIFont mReplacement;
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] Material mMat;
	[SerializeField] int mSize = 24;

	public UIFont replacement {
		get { return mReplacement; }
		set { if (value != this) mReplacement = value; }
	}

	public UIAtlas atlas {
		get { return (mReplacement != null) ? mReplacement.atlas : mAtlas; }
		set { mAtlas = value; }
	}

	public Material material {
		get { return (mReplacement != null) ? mReplacement.material : mMat; }
		set { mMat = value; }
	}

	public int size {
		get { return (mReplacement != null) ? mReplacement.size : mSize; }
		set { mSize = value; }
	}

	/// Width of one character, in units of the font size (narrow for ASCII, full for other scripts).
	public static float GlyphWidth(char c) {
		return (c < 0x2E80) ? 0.5f : 1f;
	}

	/// Length of an NGUI colour tag ("[rrggbb]" or "[-]") starting at index, or 0.
	public static int ParseSymbol(string text, int index) {
		if (index + 2 < text.Length && text[index] == '[') {
			if (text[index + 1] == '-' && text[index + 2] == ']') return 3;
			if (index + 7 < text.Length && text[index + 7] == ']') {
				for (int i = 1; i < 7; ++i) {
					if (!System.Uri.IsHexDigit(text[index + i])) return 0;
				}
				return 8;
			}
		}
		return 0;
	}

	/// Removes the colour tags from a text.
	public static string StripSymbols(string text) {
		if (text == null) return null;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; ) {
			int n = ParseSymbol(text, i);
			if (n > 0) { i += n; continue; }
			sb.Append(text[i++]);
		}
		return sb.ToString();
	}

	/// Size of the printed text in units of the font size: x = widest line, y = line count.
	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle) {
		return Measure(text, encoding);
	}

	public static Vector2 Measure(string text, bool encoding) {
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		float maxX = 0f, x = 0f;
		int lines = 1;
		for (int i = 0; i < text.Length; ) {
			if (encoding) {
				int n = ParseSymbol(text, i);
				if (n > 0) { i += n; continue; }
			}
			char c = text[i++];
			if (c == '\n') { ++lines; x = 0f; continue; }
			if (c == '\r') continue;
			x += GlyphWidth(c);
			if (x > maxX) maxX = x;
		}
		return new Vector2(maxX, lines);
	}

	/// Wraps the text so that no line is wider than maxWidth (in units of the font size); 0 means no limit.
	public string WrapText(string text, float maxWidth, int maxLineCount, bool encoding) {
		return Wrap(text, maxWidth, maxLineCount, encoding);
	}

	public static string Wrap(string text, float maxWidth, int maxLineCount, bool encoding) {
		if (string.IsNullOrEmpty(text)) return text ?? "";
		if (maxWidth <= 0f && maxLineCount <= 0) return text;
		StringBuilder sb = new StringBuilder(text.Length + 8);
		float x = 0f;
		int lines = 1;
		int lastSpace = -1;
		for (int i = 0; i < text.Length; ) {
			if (encoding) {
				int n = ParseSymbol(text, i);
				if (n > 0) { sb.Append(text, i, n); i += n; continue; }
			}
			char c = text[i++];
			if (c == '\n') {
				if (maxLineCount > 0 && lines >= maxLineCount) break;
				sb.Append(c); ++lines; x = 0f; lastSpace = -1;
				continue;
			}
			float w = GlyphWidth(c);
			if (maxWidth > 0f && x + w > maxWidth && x > 0f) {
				if (maxLineCount > 0 && lines >= maxLineCount) break;
				if (c == ' ') { sb.Append('\n'); ++lines; x = 0f; lastSpace = -1; continue; }
				if (lastSpace >= 0 && c < 0x2E80) {
					sb[lastSpace] = '\n';
					x = 0f;
					for (int k = lastSpace + 1; k < sb.Length; ++k) x += GlyphWidth(sb[k]);
				} else {
					sb.Append('\n'); x = 0f;
				}
				++lines; lastSpace = -1;
			}
			if (c == ' ') lastSpace = sb.Length;
			sb.Append(c);
			x += w;
		}
		return sb.ToString();
	}
}
