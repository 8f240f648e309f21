// Side of a character in battle. PLAYER = 0 and ENEMY = 1 also serve as facing directions
// (CharaMaterial.SetDirection((eCharaType)0/1)); the other player-side names of older versions alias PLAYER.
public enum eCharaType
{
	PLAYER = 0,
	ENEMY = 1,
	ALL = 2,

	FRIEND = PLAYER,
	MASTER = PLAYER,
	MINE = PLAYER,
	ALLY = PLAYER,
	PLAYER1 = PLAYER,
}
