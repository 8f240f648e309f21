// Server body node proc used by the daily login panel (the value of RES_PROC.APPEND).
public enum GACHA_API_PROC
{
	/// <summary>
	/// Sent as an int in body["proc"]. processServerData casts it back to RES_PROC, so this value
	/// must match that enum.
	/// </summary>
	OPEN_LOGIN_BONUS = 2,
}
