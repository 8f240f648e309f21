// First-time guide pages: index into FirstDesc._itemList.
public enum eFirstDescID
{
	MEET_QUEST = 0,
	CHARA_QUEST = 1,
	RAID_SYSTEM = 4,
	WEAPON_EVOLVE = 6,
	WEAPON_REINFORCE = 7,
	SCENARIO_GUIDE = 10,
	DATA_DOWNLOAD = 14,
	SUPER_GUTS = 16,
	MEET_EVENT = 17,
	REVIVAL_ITEM = 18,
}
