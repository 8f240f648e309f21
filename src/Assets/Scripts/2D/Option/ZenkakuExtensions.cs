using System.Text;

/// <summary>
/// string.ToZenkaku(): half-width ASCII letters, digits, symbols and spaces to their full-width forms
/// (PanelOption stores user and hero names in full width).
/// </summary>
public static class ZenkakuExtensions
{
	public static string ToZenkaku(this string text)
	{
		if (string.IsNullOrEmpty(text)) return text;
		StringBuilder sb = new StringBuilder(text.Length);
		foreach (char c in text) {
			if (c == ' ') sb.Append('\u3000');
			else if (c >= '!' && c <= '~') sb.Append((char)(c - '!' + '\uFF01'));
			else sb.Append(c);
		}
		return sb.ToString();
	}
}
