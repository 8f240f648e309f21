/*
 * Holds a character ID, an index and a display mode, defaulting to Available.
 */
using UnityEngine;

public class BlackSmith
{
	public int charaID = 0;
	public long idx = 0;
	public CraftCharaItem.DisplayMode displayMode = CraftCharaItem.DisplayMode.Available;

}
