/// <summary>
/// One arena leaderboard row: rank, name, points and the party.
/// </summary>
public class daArenaLeaderItem
{
	public int		rank;
	public string	name;
	public int		points;
	public daParty	party;
}
