// Kind of battle helper; indexes daConfig.battle_arcana.
public enum HelperType
{
	Friend = 0,
	NonFriend,
	SpGuest,
	Max,
}
