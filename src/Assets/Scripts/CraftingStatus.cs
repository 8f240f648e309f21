/// <summary>
/// Characters busy crafting (GAME_DATA.crafting).
/// </summary>
public class CraftingStatus
{
	public CraftingCharacter[]	crafting_character = new CraftingCharacter[0];

	/// <summary>
	/// Linear scan by idx that returns the first matching entry and skips null entries; returns
	/// null when the array is null, empty or has no match.
	/// </summary>
	public CraftingCharacter getCraftingCharacter(long idx)
	{
		if (crafting_character == null) return null;
		foreach (CraftingCharacter chara in crafting_character) {
			if (chara != null && chara.idx == idx) return chara;
		}
		return null;
	}
}
