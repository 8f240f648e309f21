using UnityEngine;

/// <summary>
/// A route between two places of an area, from worldinfo.route; it holds at most one route quest
/// whose chapters (battles) and treasures are the steps of the route.
/// </summary>
public class daRouteInfo
{
	public int		areaId;
	public int		from;
	public int		to;
	public int		battleBg;
	public bool		enable;

	private int		_questId;

	/// <summary>Number of steps (battles and treasures) of the route quest.</summary>
	public int steps {
		get {
			QuestDigest digest = getQuest();
			if (digest == null) return 0;
			int count = (digest.chapter_list != null) ? digest.chapter_list.Length : 0;
			if (digest.route_treasure != null) count += digest.route_treasure.Length;
			return count;
		}
	}

	/// <summary>Steps done so far (all of them once the quest is cleared).</summary>
	public int stepNow {
		get {
			if (_questId == 0) return 0;
			QuestCurrent qc = DataManager.quest.findCurrent(_questId);
			if (qc != null) return qc.current_chapter;
			return DataManager.quest.isCleared(_questId) ? steps : 0;
		}
	}

	/// <summary>1 while the route has a new quest.</summary>
	public int events {
		get {
			if (_questId == 0) return 0;
			QuestCurrent qc = DataManager.quest.findCurrent(_questId);
			return (qc != null && qc.isNew) ? 1 : 0;
		}
	}

	/// <summary>1 while the route has a quest to play.</summary>
	public int notifications {
		get { return (_questId != 0) ? 1 : 0; }
	}

	public void setQuest(int questId)
	{
		_questId = questId;
		enable = true;
	}

	public QuestDigest getQuest()
	{
		if (_questId == 0) return null;
		return DataManager.quest.getDigestProgress(_questId);
	}

	public void clearQuestCurrent()
	{
		_questId = 0;
	}

	/// <summary>Whether step index of the route is a treasure or a battle.</summary>
	public RouteStepType getStepType(int index)
	{
		QuestDigest digest = getQuest();
		if (digest == null || index < 0 || index >= steps) return RouteStepType.None;
		if (digest.route_treasure != null) {
			foreach (TreasureList t in digest.route_treasure) {
				if (t != null && t.pre == index) return RouteStepType.Treasure;
			}
		}
		return RouteStepType.Battle;
	}

	/// <summary>Map positions of both ends, their distance and the angle (degrees) of the path.</summary>
	public void getPathInfo(out Vector3 fromPt, out Vector3 toPt, out float distance, out float angle)
	{
		daAreaInfo area = DataManager.map.getAreaInfo(areaId);
		fromPt = (area != null) ? area.getLandmarkPos(from) : Vector3.zero;
		toPt = (area != null) ? area.getLandmarkPos(to) : Vector3.zero;
		float dx = toPt.x - fromPt.x;
		float dy = toPt.y - fromPt.y;
		distance = Mathf.Sqrt(dx * dx + dy * dy);
		angle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
	}

	public void debugInfo()
	{
		Debug.Log("Route " + areaId + ":" + from + "->" + to + " quest " + _questId + " step " + stepNow + "/" + steps);
	}
}
