/// <summary>
/// One arena reward: an asset's type, its id and its count.
/// </summary>
public class daArenaReward
{
	public int	asset_type_id;
	public int	asset_id;
	public int	asset_count;
}
