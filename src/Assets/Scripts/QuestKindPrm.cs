/// <summary>
/// Two values, with None as the zero default and Free as 1.
/// </summary>
public enum QuestKindPrm
{
	None = 0,
	Free,
}
