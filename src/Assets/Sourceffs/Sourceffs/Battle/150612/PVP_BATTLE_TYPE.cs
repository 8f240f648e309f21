// Team size of a PvP battle.
public enum PVP_BATTLE_TYPE
{
	_3VS3,
}
