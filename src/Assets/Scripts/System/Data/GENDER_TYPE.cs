// Body type of a character (charaParameter.gender).
public enum GENDER_TYPE
{
	Human = 0,
	Beast,
	Bone,
	Boss,
	Clione,
	Crab,
	Dragon,
	Gel,
	Giant,
	Goblin,
	Golem,
	Kraken,
	Lizard,
	Metal,
	Oni,
	Shadow,
	Treant,
}
