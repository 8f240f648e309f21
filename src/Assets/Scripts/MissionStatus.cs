/// <summary>
/// Mission progress values from 0 to 2: Challenge, then Cleared, then GotReward.
/// </summary>
public enum MissionStatus
{
	Challenge = 0,
	Cleared,
	GotReward,
}
