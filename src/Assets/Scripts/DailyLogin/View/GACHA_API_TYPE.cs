// Server body node type used by the daily login panel (the value of RES_TYPE.TMP_DATA).
public enum GACHA_API_TYPE
{
	/// <summary>
	/// Sent as an int in body["type"]. processServerData casts it to RES_TYPE, so the two enums
	/// must stay in step.
	/// </summary>
	DAILY_LOGIN = 12,
}
