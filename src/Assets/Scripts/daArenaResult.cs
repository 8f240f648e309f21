/// <summary>
/// Arena points held before and after a battle, as a pair.
/// </summary>
public class daArenaResult
{
	public int	prev_points;
	public int	curr_points;
}
