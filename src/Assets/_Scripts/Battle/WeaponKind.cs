// Weapon category (weaponParameter.type, weaponReinforce.type from the weaponlist master).
public enum WeaponKind
{
	NULL = -1,
	NONE = 0,
	SWORD,
	AXE,
	MACE,
	FIST,
	BOW,
	GUN,
	RIFLE,
	HOLY,
	EVIL,
	ALL,
}
