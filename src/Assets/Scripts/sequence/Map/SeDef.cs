/// <summary>
/// Names of sound effects passed to SePlayer.PlaySE.
/// </summary>
public static class SeDef
{
	public const string SE_TOUCH = "SE_TOUCH";
	public const string SE_FIX = "SE_FIX";
	public const string SE_CANCEL = "SE_CANCEL";
	public const string SE_CHARA_QUEST_CLEAR = "SE_CHARA_QUEST_CLEAR";
	public const string SE_EVENT_OPEN = "SE_EVENT_OPEN";
}
