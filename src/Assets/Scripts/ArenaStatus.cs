/// <summary>
/// Availability of the arena (GAME_DATA.arena): statusv2 1 = open, rank = player level required.
/// </summary>
public class ArenaStatus
{
	public int		statusv2;
	public int		rank;
	public string	message;
	public string	rank_message;
	public int		challenge_left;
	public int		challenge_time;
	public int		refresh_cost;
	public int		refresh_battle_cost;
}
