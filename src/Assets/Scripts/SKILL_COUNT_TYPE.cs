// Which attacks an ability counts (skill param0 of ABILITY_TYPE.HitNormalPlus and the like); 0 counts every attack.
public enum SKILL_COUNT_TYPE
{
	NORMAL = 1,
	SKILL = 2,
}
