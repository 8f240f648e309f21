// Quest category. createQuestDigest sets it from the index of the quest list in the questdigest master.
public enum QuestType
{
	Main = 0,
	Sub,
	Side,
	Free,
	Event,
	Campaign,
	Chara,
	Solo,
	Other,
	None,
}
