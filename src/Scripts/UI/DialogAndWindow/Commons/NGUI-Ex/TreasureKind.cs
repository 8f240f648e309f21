// Kind of a reward; the server's asset_type_id is this value + 1. The first five follow CardType;
// card, chara, character and none are spellings of one kind from different versions of the code.
public enum TreasureKind
{
	card = 0,
	weapon_ev,
	weapon_rf,
	chara_rf,
	chara_lb,
	stone,
	item,
	gold,
	event_point,

	chara = card,
	character = card,
	none = card,
}
