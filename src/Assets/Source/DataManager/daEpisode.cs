/*
 * Holds the episodeinfo master and derives from it, for each quest id, an EpisodeDesc and the
 * quest count of that quest's episode. createEpisodeList parses the four lists outside the lock,
 * then stores them and adds their descriptions. mergeQuestInfo then adds entries only for quests
 * that no episode lists. The getters look up these maps or scan the stored arrays, and return
 * null, false or -1 when nothing matches. clear empties everything under the same lock.
 */
using System.Collections.Generic;

/// <summary>
/// The episodeinfo master: main story episodes, side stories, campaigns (chain quests) and character episodes.
/// JSON: { "episodeinfo": { "main": [EpisodeInfo], "side": [EpisodeList], "campaign": [EpisodeList], "chara": [EpisodeList] } }
/// </summary>
public class daEpisode
{
	private EpisodeInfo[]	_main;
	private EpisodeList[]	_side;
	private EpisodeList[]	_campaign;
	private EpisodeList[]	_chara;
	private Dictionary<int, EpisodeDesc>	_descList = new Dictionary<int, EpisodeDesc>();
	private Dictionary<int, int>			_lastQuest = new Dictionary<int, int>();	// quest id -> quest count of its episode

	public void clear()
	{
		lock (this) {
			_main = null;
			_side = null;
			_campaign = null;
			_chara = null;
			_descList = new Dictionary<int, EpisodeDesc>();
			_lastQuest = new Dictionary<int, int>();
		}
	}

	/// <summary>
	/// data must hold the "episodeinfo" key, since the dictionary indexer throws without it; a
	/// missing list key leaves that list null.
	/// </summary>
	public void createEpisodeList(Dictionary<string, object> data)
	{
		Dictionary<string, object> info = data["episodeinfo"] as Dictionary<string, object>;
		if (info == null) return;

		EpisodeInfo[] main = info.ContainsKey("main") ? MiniJSON.Json.ToObjectArray<EpisodeInfo[]>(info["main"]) : null;
		EpisodeList[] side = info.ContainsKey("side") ? MiniJSON.Json.ToObjectArray<EpisodeList[]>(info["side"]) : null;
		EpisodeList[] campaign = info.ContainsKey("campaign") ? MiniJSON.Json.ToObjectArray<EpisodeList[]>(info["campaign"]) : null;
		EpisodeList[] chara = info.ContainsKey("chara") ? MiniJSON.Json.ToObjectArray<EpisodeList[]>(info["chara"]) : null;

		// The maps are added to, not emptied first, so entries from an earlier load stay unless
		// their quest is listed again.
		lock (this) {
			_main = main;
			_side = side;
			_campaign = campaign;
			_chara = chara;
			if (_main != null) {
				for (int i = 0; i < _main.Length; ++i) {
					// For a main episode, id and index are both its position; the third main
					// episode gives id 2 and index 2.
					addDesc(_main[i], i, i);
				}
			}
			addDescList(_side, false);
			addDescList(_campaign, false);
			// Character lists are added last, so a quest that is also in a side story or campaign
			// ends up with the character description.
			addDescList(_chara, true);
		}
	}

	private void addDescList(EpisodeList[] list, bool isChara)
	{
		if (list == null) return;
		for (int i = 0; i < list.Length; ++i) {
			if (list[i] == null || list[i].episode == null) continue;
			for (int j = 0; j < list[i].episode.Length; ++j) {
				// For side and campaign lists, id and index are both the list's position; for
				// character lists, id is the list's id and index is the episode's position, so
				// episode 1 of list id 500 gives id 500 and index 1.
				addDesc(list[i].episode[j], isChara ? list[i].id : i, isChara ? j : i);
			}
		}
	}

	private void addDesc(EpisodeInfo ep, int id, int index)
	{
		if (ep == null || ep.quest == null) return;
		for (int s = 0; s < ep.quest.Length; ++s) {
			EpisodeDesc desc = new EpisodeDesc();
			desc.id = id;
			desc.index = index;
			desc.name = ep.name;
			// step is the quest's zero-based position in its episode, and _lastQuest holds the
			// episode's quest count, which lets isLastEpisode compare step with count - 1.
			desc.step = s;
			_descList[ep.quest[s]] = desc;
			_lastQuest[ep.quest[s]] = ep.quest.Length;
		}
	}

	/// <summary>
	/// Adds a description for the quests of the questdigest master that no episode lists.
	/// </summary>
	public void mergeQuestInfo(List<object> questAllList)
	{
		if (questAllList == null) return;
		lock (this) {
			foreach (object listObj in questAllList) {
				List<object> questList = listObj as List<object>;
				if (questList == null) continue;
				foreach (object q in questList) {
					Dictionary<string, object> digest = q as Dictionary<string, object>;
					if (digest == null || !digest.ContainsKey("quest_id")) continue;
					// int.Parse throws on a quest_id or step that is not a whole number, which
					// ends the merge part-way.
					int qid = int.Parse(digest["quest_id"].ToString());
					// Merged quests get no _lastQuest entry, so isLastEpisode returns false for
					// them.
					if (_descList.ContainsKey(qid)) continue;
					EpisodeDesc desc = new EpisodeDesc();
					desc.id = qid;
					desc.index = 0;
					desc.name = digest.ContainsKey("name") && digest["name"] != null ? digest["name"].ToString() : string.Empty;
					desc.step = digest.ContainsKey("step") ? int.Parse(digest["step"].ToString()) : 0;
					_descList[qid] = desc;
				}
			}
		}
	}

	public EpisodeDesc getEpisodeDesc(int qid)
	{
		EpisodeDesc desc;
		if (_descList.TryGetValue(qid, out desc)) return desc;
		return null;
	}

	/// <summary>True when the quest is the last one of its episode.</summary>
	public bool isLastEpisode(int qid)
	{
		EpisodeDesc desc = getEpisodeDesc(qid);
		int count;
		if (desc == null || !_lastQuest.TryGetValue(qid, out count)) return false;
		// In an episode of 4 quests, only the quest with step 3 counts as the last.
		return desc.step == count - 1;
	}

	public EpisodeInfo[] getMainEpisode()
	{
		return _main;
	}

	public EpisodeInfo getMainEpisodeInfo(int idx)
	{
		if (_main == null || idx < 0 || idx >= _main.Length) return null;
		return _main[idx];
	}

	/// <summary>Index of the main episode that holds the quest, or -1.</summary>
	public int getMainBlockNo(int qid)
	{
		if (_main == null) return -1;
		for (int i = 0; i < _main.Length; ++i) {
			if (_main[i] != null && _main[i].quest != null && System.Array.IndexOf(_main[i].quest, qid) >= 0) return i;
		}
		return -1;
	}

	public EpisodeList[] getSideStoryEpisode()
	{
		return _side;
	}

	public EpisodeList[] getCampaginEpisode()
	{
		return _campaign;
	}

	/// <summary>Campaign number and step of a quest, from 1 (-1, -1 when it is not a campaign quest).</summary>
	public void getCampaginIndex(int qid, out int index, out int step)
	{
		index = -1;
		step = -1;
		if (_campaign == null) return;
		for (int i = 0; i < _campaign.Length; ++i) {
			if (_campaign[i] == null || _campaign[i].episode == null) continue;
			foreach (EpisodeInfo ep in _campaign[i].episode) {
				if (ep == null || ep.quest == null) continue;
				int s = System.Array.IndexOf(ep.quest, qid);
				if (s >= 0) {
					// Both results count from 1, so the second quest of the first campaign gives
					// index 1 and step 2.
					index = i + 1;
					step = s + 1;
					return;
				}
			}
		}
	}

	/// <summary>Episodes of a character, or null.</summary>
	public EpisodeInfo[] getCharaEpisode(int cid)
	{
		if (_chara == null) return null;
		foreach (EpisodeList list in _chara) {
			if (list != null && list.id == cid) return list.episode;
		}
		return null;
	}
}
