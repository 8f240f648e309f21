// Kind of a reward; the server's asset_type_id is this value + 1.
public enum TreasureKind
{
	none = -1,
	card = 0,
	chara,
	chara_rf,
	chara_lb,
	character,
	weapon_ev,
	weapon_rf,
	item,
	gold,
	stone,
	event_point,
}
