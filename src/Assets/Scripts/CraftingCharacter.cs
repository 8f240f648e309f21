/// <summary>
/// A character (card idx) that is crafting, with the seconds left.
/// </summary>
public class CraftingCharacter
{
	public long	idx;
	public int	card_id;
	/// <summary>
	/// Seconds left as last received; nothing in this class counts it down.
	/// </summary>
	public int	remaining_time;

	public int remainingTime {
		get { return remaining_time; }
	}
}
