using System.Text;

/// <summary>
/// Text helpers for NGUI labels.
/// </summary>
public static class StringExtensions
{
	// characters that must not begin a line
	private const string NO_LINE_START = "、。，．・：；？！ー）」』】〕〉》”’ぁぃぅぇぉっゃゅょァィゥェォッャュョ,.!?)]";

	/// <summary>
	/// Re-wraps text that a label has wrapped: a line break placed before a character that must not
	/// begin a line is moved after that character.
	/// </summary>
	public static string ReProcessText(string text)
	{
		if (string.IsNullOrEmpty(text)) return text;
		StringBuilder sb = new StringBuilder(text.Length);
		int i = 0;
		while (i < text.Length) {
			char c = text[i];
			if (c == '\n' && i + 1 < text.Length && NO_LINE_START.IndexOf(text[i + 1]) >= 0) {
				sb.Append(text[i + 1]);
				sb.Append('\n');
				i += 2;
				continue;
			}
			sb.Append(c);
			i++;
		}
		return sb.ToString();
	}
}
