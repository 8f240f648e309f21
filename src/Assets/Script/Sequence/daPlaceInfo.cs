using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A place (town, landmark) of an area, from worldinfo.place; daQuest.updateMap adds its current quests.
/// </summary>
public class daPlaceInfo
{
	public int			areaId;
	public int			placeId;
	public string		name;
	public int			xpos;
	public int			ypos;
	public int			bg;
	public int			battleBg;
	public int			icon;
	public PlaceType	placeType;
	public int			gacha;
	public int			gauntletPath;
	public int			gauntletSection;
	public bool			enable;

	private List<int>	_quests = new List<int>();

	/// <summary>Number of new quests at this place.</summary>
	public int events {
		get {
			int count = 0;
			foreach (int qid in _quests) {
				QuestCurrent qc = DataManager.quest.findCurrent(qid);
				if (qc != null && qc.isNew) count++;
			}
			return count;
		}
	}

	/// <summary>Number of quests that can be played at this place.</summary>
	public int notifications {
		get { return _quests.Count; }
	}

	public Vector3 getPos()
	{
		return new Vector3(xpos, ypos, 0f);
	}

	public void addQuest(int questId)
	{
		if (!_quests.Contains(questId)) {
			_quests.Add(questId);
		}
	}

	public void clearQuestCurrent()
	{
		_quests.Clear();
	}

	/// <summary>Digests of the current quests of this place.</summary>
	public QuestDigest[] getQuests()
	{
		List<QuestDigest> list = new List<QuestDigest>();
		foreach (int qid in _quests) {
			QuestDigest digest = DataManager.quest.getDigestProgress(qid);
			if (digest != null) list.Add(digest);
		}
		return list.ToArray();
	}

	public void debugInfo()
	{
		Debug.Log("Place " + areaId + "-" + placeId + " " + name + " quests: " + string.Join(",", _quests));
	}
}
