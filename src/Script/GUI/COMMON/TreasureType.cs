// Rarity of a treasure box.
public enum TreasureType
{
	None = 0,
	Normal,
	Silver,
	Gold,
	Max,
}
