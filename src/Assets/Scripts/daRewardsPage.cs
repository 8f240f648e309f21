/// <summary>
/// Arena reward table (reward_list of /arena/rewards).
/// </summary>
public class daRewardsPage
{
	public daArenaReward[]	rewards;
}
