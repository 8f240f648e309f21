/// <summary>
/// An arena challenger (entry of challenge_list / arena_opponent); pos is 1-based.
/// </summary>
public class daPlayerInfo
{
	public int		id;
	public string	name;
	public int		rank;
	public int		points;
	public int		win_streak;
	public int		pos;
	public daParty	party;
}
