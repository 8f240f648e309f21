// Kind of a PvP battle in the version of PVPEnemyManager, compared with daPVPBattle.battleType: the 3 vs 3
// battle with lasting hit points (daPVPCard.curr_hp) is the gauntlet.
public static class PVP_BATTLE_TYPE
{
	/// <summary>
	/// This has the same value as Gauntlet, so changing it changes every 3 vs 3 check.
	/// </summary>
	public const daPVPBattle.BattleType _3VS3 = daPVPBattle.BattleType.Gauntlet;
}
