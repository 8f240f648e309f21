// Body type of a character (charaParameter.gender); the order follows skillParameter.eSkillFilterType.
public enum GENDER_TYPE
{
	Human = 0,
	Bone,
	Shadow,
	Goblin,
	Treant,
	Boss,
	Oni,
	Lizard,
	Dragon,
	Golem,
	Giant,
	Beast,
	Gel,
	Metal,
	Crab,
	Kraken,
	Clione,
}
