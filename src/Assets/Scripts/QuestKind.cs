/// <summary>
/// Two quest kinds, where Standard is 0 and Route is 1.
/// </summary>
public enum QuestKind
{
	Standard = 0,
	Route,
}
