// Mission category (MissionDigest.type). Two spellings are used by different callers.
public enum MissionType
{
	NORMAL = 0,
	EVENT = 1,
	NormalMission = NORMAL,
	EventMission = EVENT,
}
