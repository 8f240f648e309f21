/// <summary>
/// Names of sound effects passed to SePlayer.PlaySE (same role as SeDef).
/// </summary>
public static class SoundFileData
{
	public const string SE_TOUCH = "SE_TOUCH";
	public const string SE_FIX = "SE_FIX";
	public const string SE_CANCEL = "SE_CANCEL";
}
