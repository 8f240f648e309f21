/// <summary>
/// Availability of a feature (GAME_DATA.pvp, GAME_DATA.ap_buddy): status 1 = open, rank = player level required.
/// </summary>
public class AreaStatus
{
	public int		status;
	public int		rank;
	public string	message;
	public string	rank_message;
}
