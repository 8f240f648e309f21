// NGUI colour tags to put into label text: NGUIFontColorTag.red + "text" + NGUIFontColorTag.close
public static class NGUIFontColorTag
{
	public const string red		= "[ff0000]";
	public const string green	= "[00ff00]";
	public const string blue	= "[0000ff]";
	public const string close	= "[-]";
}
