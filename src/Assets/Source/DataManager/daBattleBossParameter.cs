/*
 * Indexes the pattern and skill arrays by id for getBossPattern and getBosSkill, which return null
 * for an unknown id. SortList must run again after either array is filled or replaced, because the
 * lookups read only the maps it built.
 */
using System.Collections.Generic;

/// <summary>
/// Boss attack patterns and boss skills of the bossinfo master (filled by daBattleBossParameter_).
/// </summary>
public class daBattleBossParameter
{
	public BattleBossPattern[]	pattern;
	public BattleBossSkill[]	skill;

	private Dictionary<int, BattleBossPattern>	_patternMap = new Dictionary<int, BattleBossPattern>();
	private Dictionary<int, BattleBossSkill>	_skillMap = new Dictionary<int, BattleBossSkill>();

	/// <summary>Builds the lookup tables by id.</summary>
	public void SortList()
	{
		Dictionary<int, BattleBossPattern> patternMap = new Dictionary<int, BattleBossPattern>();
		if (pattern != null) {
			foreach (BattleBossPattern p in pattern) {
				// A repeated patternid or skillid keeps the later entry, and null entries are
				// skipped.
				if (p != null) patternMap[p.patternid] = p;
			}
		}
		Dictionary<int, BattleBossSkill> skillMap = new Dictionary<int, BattleBossSkill>();
		if (skill != null) {
			foreach (BattleBossSkill s in skill) {
				if (s != null) skillMap[s.skillid] = s;
			}
		}
		// The new maps replace the old ones only after both are complete.
		_patternMap = patternMap;
		_skillMap = skillMap;
	}

	public BattleBossPattern getBossPattern(int id)
	{
		BattleBossPattern ret;
		return _patternMap.TryGetValue(id, out ret) ? ret : null;
	}

	public BattleBossSkill getBosSkill(int id)
	{
		BattleBossSkill ret;
		return _skillMap.TryGetValue(id, out ret) ? ret : null;
	}
}
