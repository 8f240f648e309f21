// Ground columns (GroundManager.GetPos x) of the PvP battle. Enemies enter from column -1 to 0 and
// players from 6 to 5, as in BattleManager/EnemyManager; the player party stands on GUARD (the front line,
// GroundManager.frontLine) and FRONT (the line behind it).
public static class GroundConsts
{
	public enum eLineID
	{
		ENEMY_START_TARGET_LINE = -1,
		ENEMY_TARGET_LINE = 0,
		FRIEND_TARGET_LINE = 5,
		FRIEND_START_TARGET_LINE = 6,
	}

	/// <summary>
	/// GUARD and FRONT lie between ENEMY_TARGET_LINE 0 and FRIEND_TARGET_LINE 5.
	/// </summary>
	public enum ePlayerLine
	{
		GUARD = 3,
		FRONT = 4,
	}
}
