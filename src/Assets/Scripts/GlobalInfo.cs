/// <summary>
/// Global game settings sent by the server (GAME_DATA "global").
/// </summary>
public class GlobalInfo {
	/// <summary>
	/// All fields stay false or 0 until the server data fills them.
	/// </summary>
	public bool compose_up;		// compose bonus campaign running
	public bool purchase;		// stone purchase available
	public int raid_item;		// raid item time limit
	public bool review;			// review request enabled
}
