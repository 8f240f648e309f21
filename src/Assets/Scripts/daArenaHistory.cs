/// <summary>
/// One arena history entry: opponent, their party, points before and after.
/// </summary>
public class daArenaHistory
{
	public int		opponent_id;
	public string	opponent_name;
	public daParty	opp_team;
	public int		points_bef;
	public int		points_aft;
	public int		revenge;
	public int		win_streak;
}
