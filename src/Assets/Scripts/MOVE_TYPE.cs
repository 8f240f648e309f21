// Move pattern of a character (charaParameter.movetype). Player default 0, enemy fallback 1 (CharacterFactory),
// 8 loads the dragon motions (BOSS); the rest follow the order of Constants._BehaviorModeArray.
public enum MOVE_TYPE
{
	NORMAL = 0,
	WALK = 1,
	STOP = 2,
	WRAP = 3,
	AVOID = 4,
	GUARD = 5,
	AROUND = 6,
	WEAK = 7,
	BOSS = 8,
	BOSS2 = 9,
}
