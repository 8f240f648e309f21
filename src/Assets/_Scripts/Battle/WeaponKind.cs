// Weapon category (weaponParameter.type, weaponReinforce.type from the weaponlist master).
// SWORD..RIFLE are the keys of the "weapon" counts in the battle mission report (BattleManager).
public enum WeaponKind
{
	NULL = -1,
	SWORD = 0,
	AXE = 1,
	MACE = 2,
	BOW = 3,
	EVIL = 4,
	HOLY = 5,
	NONE = 6,
	ALL = 7,
	FIST = 8,
	GUN = 9,
	RIFLE = 10,
}
