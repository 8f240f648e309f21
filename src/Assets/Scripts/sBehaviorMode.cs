// One row of Constants._BehaviorModeArray: the behaviours of a (side, move type, battle type).
public struct sBehaviorMode
{
	public eCharaType		_charaType;
	public MOVE_TYPE		_moveType;
	public BATTLE_TYPE		_battleType;
	public eBehaviorMode[]	_modeArray;
}
