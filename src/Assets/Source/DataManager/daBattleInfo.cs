using System.Collections.Generic;

/// <summary>
/// The battleinfo master: battle_bg = [ { "id": stage number, "flag": bit flags of the stage } ].
/// </summary>
public class daBattleInfo
{
	public class BgInfo
	{
		public int	id;
		public int	flag;
	}

	private Dictionary<int, int>	_bgFlag = new Dictionary<int, int>();

	/// <summary>
	/// Builds a new table and swaps it in. A null list leaves an empty table, and on a duplicate id
	/// the later entry wins.
	/// </summary>
	public void ToObject(object data)
	{
		BgInfo[] list = MiniJSON.Json.ToObjectArray<BgInfo[]>(data);
		Dictionary<int, int> flags = new Dictionary<int, int>();
		if (list != null) {
			foreach (BgInfo bg in list) {
				if (bg != null) flags[bg.id] = bg.flag;
			}
		}
		_bgFlag = flags;
	}

	/// <summary>Flags of a battle stage (0 when the stage is not listed).</summary>
	public int GetBgFlag(int stageNo)
	{
		// Stage numbers missing from the table read as no flags at all.
		int flag;
		return _bgFlag.TryGetValue(stageNo, out flag) ? flag : 0;
	}
}
