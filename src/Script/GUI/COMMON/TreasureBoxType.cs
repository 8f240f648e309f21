/// <summary>
/// Values are 0, 1 and 2 in declaration order, card first.
/// </summary>
public enum TreasureBoxType
{
	card = 0,
	stone,
	event_point,
}
