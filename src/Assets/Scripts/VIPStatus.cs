/// <summary>
/// VIP state of the player (GAME_DATA.vip).
/// </summary>
public class VIPStatus
{
	public class Details
	{
		public int	level;
		public int	max_lv;
		public int	next_level_purchase;
		public int	total_purchase;
		public int	power_recover;
		public int	stamina_recover;
	}

	/// <summary>
	/// Starts non-null so details can be read before any data is assigned.
	/// </summary>
	public Details	details = new Details();
}
