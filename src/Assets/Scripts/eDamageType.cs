// Kind of a hit (CharaBehavior.AttackOther).
public enum eDamageType
{
	Normal,
	Critical,
	Guard,
	Counter,
	Miss,
	Skill,
	Force,
}
