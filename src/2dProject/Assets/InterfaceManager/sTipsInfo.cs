// One battle tip (TipsText._data): the Text key of its text and where it may be shown
// (InterfaceManager.GetTipsInfo).
public struct sTipsInfo
{
	public string	text;
	public bool		raid;
	public bool		cover;
	public bool		fixedhelper;
	public bool		mission;
	public int[]	eneset;
	public int[]	town;
	public int[]	area;
	public int[]	disp_block;
}
