/// <summary>
/// Quest flag priority values run 0 to 3 in declaration order.
/// </summary>
public enum eQuestFlagPriority
{
	EVENT_BEFORE = 0,
	EVENT_UNLOCK,
	EVENT_AFTER,
	EVENT_FINISH,
}
