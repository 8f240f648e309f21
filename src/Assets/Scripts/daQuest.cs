/*
 * Holds quest definitions and the player's quest progress. createQuestDigest loads digests keyed
 * by quest id, typing them by the index of the list they came from, and indexes which
 * character-meeting quests sit at each area and place. updateCurrent, removeCurrent and
 * clearCurrent stage server progress in _questNextList. Once isQuestUpdated is set, updateMap
 * makes that progress current and registers each quest on its map place or route. enterQuest and
 * exitQuest track the quest being played and record clears, and getDigestProgress merges a digest
 * copy with current progress.
 */
using System.Collections.Generic;

public class daQuest
{
    /// <summary>
    /// Only sets up the digest and meet-quest tables. ClearProgress must also run before progress,
    /// playable or cleared checks, because they use the dictionaries it creates.
    /// </summary>
    public daQuest()
    {
        clear();
    }

    public void ClearProgress()
    {
        _questCurrentList = new Dictionary<int, QuestCurrent>();
        _questNextList = new Dictionary<int, QuestCurrent>();
        _questFinished = new Dictionary<int, List<int>>();
        _newChampaignQuestList = new List<int>();

        _lastPlayedQuest = null;
        _nextMainQuest = null;
        _lastClearedQuestID = NotClearedQuestID;

        hasCampaignPresent = false;
    }
    
    /// <summary>
    /// Drops the quest definitions and the meet-quest index but keeps progress.
    /// </summary>
    public void clear()
    {
        _questDigestList = new Dictionary<int, QuestDigest>();
        _dicMeetQuestList = new Dictionary<KeyValuePair<int, int>, List<int>>();
    }

	public void clearNewChampaignQuestList()
	{
		_newChampaignQuestList.Clear();
	}

	public List<int> getNewCampaignQuestList()
	{
		return _newChampaignQuestList;
	}

	/// <summary>
	/// Gives QuestType.None for an unknown id.
	/// </summary>
	public QuestType getType(int qid)
	{
		QuestDigest _digest = findDigest(qid);
		if (_digest == null)
		{
			return QuestType.None;
		}

		return _digest.type;
	}

	/// <summary>
	/// True for a known quest present in either the current or the staged progress, so a quest is
	/// playable as soon as the server stages it, before updateMap runs.
	/// </summary>
	public bool isPlayable(int questID)
	{
		bool result = false;
		if (isQuestExist(questID) == true)
		{
			if (_questCurrentList.ContainsKey(questID) == true || _questNextList.ContainsKey(questID) == true)
			{
				result = true;
			}
		}
		return result;
	}

    public bool hasCampaignPresent { get; set; }

    /// <summary>
    /// Collects digests whose append_skill belongs to charaID, ordered by ascending skill idx.
    /// CompareBySkillIndex subtracts, so idx 1 against idx 3 gives -2 and idx 1 comes first.
    /// </summary>
    public QuestDigest [] findAppendSkill(int charaID)
    {
        List<QuestDigest> list = new List<QuestDigest>();
        foreach (KeyValuePair<int, QuestDigest> kv in _questDigestList)
        {
            if (kv.Value.append_skill != null && kv.Value.append_skill.cid == charaID)
            {
                list.Add(kv.Value);
            }
        }
        list.Sort(CompareBySkillIndex);
        return list.ToArray();
    }

    static int CompareBySkillIndex(QuestDigest a, QuestDigest b)
    {
        return a.append_skill.idx - b.append_skill.idx;
    }

    /// <summary>
    /// Returns the Event or Campaign quests staged in _questNextList but not yet in
    /// _questCurrentList, that is, those added since the last updateMap. Master digests are
    /// returned, not copies.
    /// </summary>
    public List<QuestDigest> getCharaQuestDiff()
    {
        List<QuestDigest> _list = new List<QuestDigest>();
        foreach (KeyValuePair<int, QuestCurrent> q in _questNextList)
        {
           if (_questCurrentList.ContainsKey(q.Key) == false)
           {
				QuestDigest _digest = findDigest(q.Key);
				if (_digest != null)
                {
					if (_digest.type == QuestType.Event || _digest.type == QuestType.Campaign)
					{
						_list.Add(_digest);
					}
                }
           }
        }
		return _list;
    }

	public void createQuestDigest(List<object> questAllList)
	{
        // The position of each inner list in questAllList becomes the QuestType of its digests, so
        // the list at index 0 maps to the enum's value 0. The first digest seen for a quest id is
        // stored; later duplicates still get their type set and are checked, but are not stored.
        for (int index = 0; index < questAllList.Count; index++)
        {
            List<object> questList = questAllList[index] as List<object>;
            QuestDigest[] digestArray = MiniJSON.Json.ToObjectArray<QuestDigest[]>(questList);
            if (digestArray != null)
            {
                foreach (QuestDigest digest in digestArray)
                {
                    // Yields the rest of the thread's time slice between digests.
                    System.Threading.Thread.Sleep(0);
                    if (digest == null)
                    {
                        continue;
                    }
                    digest.type = (QuestType)index;
                    if (_questDigestList.ContainsKey(digest.quest_id) == false)
                    {
                        _questDigestList.Add(digest.quest_id, digest);
                    }
                    // A digest with no chapters and no route treasure is logged but still kept.
                    int waveCount = digest.chapter_list.Length;
                    if (digest.route_treasure != null)
                    {
                        waveCount += digest.route_treasure.Length;
                    }
                    if (waveCount == 0)
                    {
                        DebugUtils.LogError(Text.Get("daQuest_v2_859") + digest.quest_id);
                    }
                }
            }
        }
        // Needs DataManager.chara and DataManager.episode already loaded. Entries are appended to
        // _dicMeetQuestList, which only clear resets.
        createMeetQuestList();
	}

    /// <summary>
    /// For every character with disp_quest set, takes the first quest of its first episode and
    /// files it under that quest's (area_id, place_id). Example: a quest at area 2, place 5 goes
    /// into the list for key (2, 5), together with other characters' quests met there.
    /// </summary>
    private void createMeetQuestList ()
    {
        foreach (charaParameter chara in DataManager.chara.charainfo)
        {
            if (chara.disp_quest == false)
            {
                continue;
            }
            EpisodeInfo [] episodes = DataManager.episode.getCharaEpisode (chara.cid);
            if (episodes == null)
            {
                continue;
            }
            EpisodeInfo info = episodes[0]; // 最初のエピソードのみ
            if (info == null)
            {
                DebugUtils.LogError(Text.Get("daQuest_v2_860"));
                continue;
            }
            System.Threading.Thread.Sleep (0);
            if (info.quest != null && info.quest.Length > 0)
            {
                int qid = info.quest [0];
                QuestDigest qdigest = findDigest (qid);
                if (qdigest == null)
                {
                    continue;
                }

                KeyValuePair<int,int> key = new KeyValuePair<int,int>(qdigest.area_id, qdigest.place_id);
                List<int> list = null;
                if (_dicMeetQuestList.ContainsKey (key))
                {
                    list = _dicMeetQuestList [key];
                }
                else
                {
                    list = new List<int>();
                    _dicMeetQuestList.Add(key, list);
                }
                list.Add (qid);
            }
        }
    }
    
    /// <summary>
    /// Returns null rather than an empty list when no character is met at that place.
    /// </summary>
    public List<int> getMeetQuestList (int areaID, int placeID)
    {
        KeyValuePair<int, int> key = new KeyValuePair<int, int>(areaID, placeID);
        if (_dicMeetQuestList.ContainsKey (key))
        {
            return _dicMeetQuestList [key];
        }
        return null;
    }

	public void clearCurrent(RES_TYPE type)
	{
		// Picks the staged quests of the family being refreshed: Main and Sub for MAIN_QUEST_LIST,
		// Event and Campaign for CHARA_QUEST_LIST, and every other type for any other value. Keys
		// are collected first because removing from a Dictionary while enumerating it throws
		// InvalidOperationException.
		List<int> deletes = new List<int>();

		foreach (KeyValuePair<int, QuestCurrent> qc in _questNextList)
		{
			if (isQuestExist(qc.Key) == true)
			{
                if (type == RES_TYPE.MAIN_QUEST_LIST)
                {
                    if (qc.Value.type == QuestType.Main || qc.Value.type == QuestType.Sub)
                    {
                        // メインのクエストリストの更新
                        deletes.Add(qc.Key);
                    }
                } else if (type == RES_TYPE.CHARA_QUEST_LIST) {
                    if (qc.Value.type == QuestType.Event || qc.Value.type == QuestType.Campaign)
                    {
                        // キャラクエストリストの更新
                        deletes.Add(qc.Key);
                    }
                } else {
                    if (qc.Value.type != QuestType.Main &&
                        qc.Value.type != QuestType.Sub &&
                        qc.Value.type != QuestType.Event &&
                        qc.Value.type != QuestType.Campaign)
                    {
                        // サブクエストリストの更新
                        deletes.Add(qc.Key);
                    }
                }
			}
		}

		foreach (int key in deletes)
		{
			_questNextList.Remove(key);
		}
	}
	
	public void updateCurrent(RES_TYPE type, List<object> quests)
	{
		// Unknown quest ids are skipped and a new id is staged. A campaign quest from a character
		// list whose max from getCampaginIndex is 1 is also queued in _newChampaignQuestList. A
		// quest already staged is refreshed by deserializing over the existing object.
		foreach (object obj in quests)
		{
			QuestCurrent quest = new QuestCurrent();
			MiniJSON.Json.ToObject(quest, obj);
			
			if (quest == null)
			{
				continue;
			}
			else
			{
				if (isQuestExist(quest.id) == false)
				{
					continue;
				}
				
				if (_questNextList.ContainsKey(quest.id) == false)
				{
					_questNextList.Add(quest.id, quest);
                    if (type == RES_TYPE.CHARA_QUEST_LIST && quest.type == QuestType.Campaign)
                    {
                        int index = 0;
                        int max = 0;
                        DataManager.episode.getCampaginIndex(quest.id, /* out parameter */ out index, /* out parameter */ out max);
                        if(max == 1){
                            //キャンペーンって表示が有効かつ、キャンペーンクエストが存在する場合メニューの更新
                            //キャンペーン開放時にクエスト一覧を変更するために使用
                            _newChampaignQuestList.Add(quest.id);
                        }
                    }
				}
				else
				{
					MiniJSON.Json.ToObject(_questNextList[quest.id], obj);
				}
			}
		}
	}

	public void removeCurrent(RES_TYPE type, List<object> quests)
	{
		// Unstages each listed known quest. When it is the quest last entered, its current stepNow
		// advances by one after a negative value is raised to 0, so -1 becomes 1 and 2 becomes 3.
		QuestCurrent [] _digests = MiniJSON.Json.ToObjectArray<QuestCurrent []>(quests);
		
		foreach (QuestCurrent qc in _digests)
		{
			if (isQuestExist(qc.id) == true)
			{
				if (_questNextList.ContainsKey(qc.id) == true)
				{
					_questNextList.Remove(qc.id);
				}

				if (_lastPlayedQuest != null && _lastPlayedQuest.quest_id == qc.id)
				{
					if (_questCurrentList.ContainsKey(qc.id) == true)
					{
						if (_questCurrentList[qc.id].stepNow < 0)
						{
							_questCurrentList[qc.id].stepNow = 0;
						}
						_questCurrentList[qc.id].stepNow ++;
					}
				}
				
			}
		}

	}

    public QuestDigest nextMainQuest
    {
        get
        {
            return _nextMainQuest;
        }
    }

	public QuestDigest lastPlayedQuest        // 最後に選択したクエスト
	{
		get
		{
			return _lastPlayedQuest;
		}
	}

	public int lastClearedQuestID        // 最後に完了したクエストID
	{
		get
		{
			return _lastClearedQuestID;
		}
	}

	/// <summary>
	/// Resets the last cleared id to the -999 marker. A questID of -1 means no quest: the last
	/// played quest and the saved mission are cleared. Otherwise a progress copy of the digest is
	/// kept, with a negative chapter_step raised to 0.
	/// </summary>
	public void enterQuest (int questID)
	{
		_lastClearedQuestID = NotClearedQuestID;

		if (questID == -1)
		{
			_lastPlayedQuest = null;

            // ミッション更新
            DataManager.missionlist.ClearLastChallengedMission();

			return ;
		}

		_lastPlayedQuest = getDigestProgress(questID);
		DebugUtils.Assert(_lastPlayedQuest != null, "Digest of Quest to start can not be found. qid:" + questID);

		if (_lastPlayedQuest.chapter_step < 0)
		{
			_lastPlayedQuest.chapter_step = 0;
		}
        // A route quest counts as opening its route when its from place is enabled and its to
        // place is not; both places must exist in the area.
        isRouteOpenQuest = false;
        if (_lastPlayedQuest.isRouteQuest)
        {
            daAreaInfo area = DataManager.map.getAreaInfo(_lastPlayedQuest.area_id);
            if (area != null)
            {
                isRouteOpenQuest = area.getPlace(_lastPlayedQuest.from).enable && area.getPlace(_lastPlayedQuest.to).enable == false;
            }
        }

        // ミッションを保存
        DataManager.missionlist.SaveLastChallengedQuestMission(questID);
	}
	
	public void exitQuest (BattleResult res)
	{
		// Only a win on the final step records the clear. With stepMax 3 and stepCurrent 2, 2 + 1
		// == 3, so the quest id becomes lastClearedQuestID and is added to the finished table
		// under its type.
		if (res == BattleResult.WIN)
		{
			if (_lastPlayedQuest != null)
			{
				if (_lastPlayedQuest.stepCurrent + 1 == _lastPlayedQuest.stepMax)
				{
					_lastClearedQuestID = _lastPlayedQuest.quest_id;
					AddFinishedQuest((int)_lastPlayedQuest.type, _lastPlayedQuest.quest_id);
				}
			}
		}
	}

    /// <summary>
    /// Runs only while isQuestUpdated is set, and resets it at the end. The map's quest lists are
    /// emptied and rebuilt from every staged quest. Standard quests go to the place with their
    /// place_id, and Route quests go to the route with the same from and to, in that direction
    /// only.
    /// </summary>
    public void updateMap()
    {
		if (isQuestUpdated == false)
		{
			return ;
		}
		
		DataManager.map.clearQuestCurrent();
		// Current progress is replaced before the loop so that getDigestProgress, which reads
		// _questCurrentList, sees the staged values. The dictionary copy shares its QuestCurrent
		// objects with _questNextList.
		_questCurrentList = new Dictionary<int, QuestCurrent>(_questNextList);
		
		// _nextMainQuest ends up as the last Main quest met in dictionary enumeration order, or
		// null when none is staged.
		_nextMainQuest = null;
        foreach (KeyValuePair<int, QuestCurrent> p in _questNextList)
        {
            QuestDigest digest = findDigest(p.Key);
            if (digest != null)
            {
                if(digest.type == QuestType.Main)
                {
                    _nextMainQuest = getDigestProgress(p.Key);
                }

                daAreaInfo area = DataManager.map.getAreaInfo(digest.area_id);
                if (digest.kind == QuestKind.Standard)
                {
                    daPlaceInfo place = area.places.Find ( // タウン
                                                          delegate (daPlaceInfo it)
                    {
                        return it.placeId == digest.place_id;
                    }
                    );
                    if (place != null)
                    {
                        place.addQuest(digest.quest_id);
                    }
                }
                else
                    if (digest.kind == QuestKind.Route)
                    {
                        daRouteInfo route = area.routes.Find ( // ルート
                                                              delegate (daRouteInfo it)
                        {
                            return it.from == digest.from && it.to == digest.to;
                        }
                        );
                        if (route != null)
                        {
                            route.setQuest(digest.quest_id);
                        }
                    }
                    else
                    {
                        DebugUtils.Assert (false, "digest.kind Error");
                    }
            }
        }
		
		// キャッシュの更新
		_questCurrentList = new Dictionary<int, QuestCurrent>(_questNextList);
		
		// 完了したので無効にする
		isQuestUpdated = false;
	}


	public bool isQuestExist (int questId)
	{
		return _questDigestList.ContainsKey (questId);
	}

	public QuestDigest findDigest (int questId)
	{
		QuestDigest result = null;
		
		if (_questDigestList.ContainsKey (questId))
		{
			result = _questDigestList [questId];
		}
		
		return result;
	}
	
	public QuestDigest getDigestProgress (int questId)
	{
		// Returns a deep copy of the digest, or null for an unknown id; without a current entry
		// the copy keeps its stored values.
		QuestDigest result = null;
		
		if (_questDigestList.ContainsKey (questId))
		{
			result = _questDigestList [questId].DeepCopy ();
			
			QuestCurrent current = findCurrent (questId);
			if (current != null)
			{
				// chapter_step is stepNow plus treasure, so stepNow 2 and treasure 1 give 3.
				result.chapter_step = (current.stepNow) + current.treasure;

				// 特殊クエスト
				if (current.start > 0 || current.end > 0)
				{
					// A time window from the progress entry is written into flag.time, creating
					// flag and time when they are missing.
					if (result.flag == null)
					{
						result.flag = new QuestDigestFlag();
					}
					if (result.flag.time == null)
					{
						result.flag.time = new QDFlagTime();
					}
					result.flag.time.start = current.start;
					result.flag.time.end = current.end;
				}

				// エネセトラ
				if (result.eneset_treasure != null)
				{
					// Every enemy-set treasure starts closed, and the indices in treasure_idx
					// reopen theirs; an index past the array end is logged and skipped. Example:
					// three treasures with treasure_idx [0, 2] leave only index 1 closed.
					for (int i = 0; i < result.eneset_treasure.Length; i ++)
					{
						result.eneset_treasure[i].isClosed = true;
					}

					if (current.treasure_idx != null)
					{
						if (result.eneset_treasure.Length < current.treasure_idx.Length)
						{
                            DebugUtils.LogError(Text.Get("daQuest_v2_872") + current.id + "EnesetTreasure:" + result.eneset_treasure.Length + " :" + current.treasure_idx.Length);
						}

						for (int i = 0; i < current.treasure_idx.Length; i ++)
						{
							int index = current.treasure_idx[i];

							if (index < result.eneset_treasure.Length)
							{
								result.eneset_treasure[index].isClosed = false;
							}
							else
							{
								DebugUtils.LogError(Text.Get("daQuest_v2_873") + index + "/Max:" + result.eneset_treasure.Length);
							}
						}
					}
				}
			}
		}
		
		return result;
	}

	public QuestCurrent findCurrent (int questId)
	{
		if (_questCurrentList.ContainsKey (questId))
		{
			return _questCurrentList [questId];
		}
		
		return null;
	}

	/// <summary>
	/// Returns current quests of the given type whose window holds the server time. Start and end
	/// both 0 mean no limit; otherwise start &lt;= now &lt; end must hold, so a nonzero start with
	/// end 0 is left out.
	/// </summary>
	public QuestCurrent [] getAllQuest (QuestType type)
	{
		List<QuestCurrent> list = new List<QuestCurrent>();
		foreach (KeyValuePair<int, QuestCurrent> qc in _questCurrentList)
		{
			if (qc.Value.type == type)
			{
				int cur = DataManager.getServerTime();
				if ((qc.Value.start == 0 && qc.Value.end == 0) ||
				    (qc.Value.start <= cur && cur < qc.Value.end))
				{
					list.Add(qc.Value);
				}
			}
		}
		return list.ToArray();
	}

    /// <summary>
    /// Marker for no cleared quest, set by ClearProgress and enterQuest.
    /// </summary>
    readonly int NotClearedQuestID = -999;

    public bool isQuestUpdated { get; set; }
    private Dictionary<int, QuestDigest>       _questDigestList;      // クエスト
    private Dictionary<KeyValuePair<int, int>, List<int>> _dicMeetQuestList;    // キャラと出会う機会のあるクエストIDリスト
    private Dictionary<int, QuestCurrent>      _questCurrentList;     // 今現在のクエストリスト
	/// <summary>
	/// Staged by updateCurrent, removeCurrent and clearCurrent; updateMap copies it into
	/// _questCurrentList.
	/// </summary>
	private Dictionary<int, QuestCurrent>      _questNextList;        // 次のクエストリスト

    private List<int>                          _newChampaignQuestList;//キャンペーンで存在が追加されたキャラクエスト
	private QuestDigest                        _nextMainQuest;        // 次のメインクエスト
	private QuestDigest                        _lastPlayedQuest;      // 最後に選択したクエスト
	private int                                _lastClearedQuestID;   // 最後に完了したクエストID

    /// <summary>
    /// Quest ids per QuestType value, duplicates allowed; CheckQuestFinished rebuilds it and
    /// exitQuest extends it.
    /// </summary>
    private Dictionary<int, List<int>>         _questFinished;      // 過去クリア済みクエスト

    public bool isRouteOpenQuest { get; private set; }

	/// <summary>
	/// Replaces the finished table with the server list. Each element must be a dictionary, and one
	/// without quest_id is stored as id -1 under type -1.
	/// </summary>
	public void CheckQuestFinished(object data)
	{
		List<object> lo = data as List<object>;

		_questFinished.Clear();

		foreach (object o in lo)
		{
			Dictionary<string, object> go = o as Dictionary<string, object>;
			int qid = -1;
			int qtype = -1;
			if (go.ContainsKey("quest_id"))
			{
				qid = int.Parse(go["quest_id"].ToString());
				qtype = int.Parse(go["type"].ToString());
			}
			
			AddFinishedQuest(qtype, qid);
		}
	}
	
	private void AddFinishedQuest(int type, int qid)
	{
		if (_questFinished.ContainsKey(type) == false)
		{
			List<int> list = new List<int>();
			list.Add(qid);
			_questFinished.Add(type, list);
		}
		else
		{
			_questFinished[type].Add(qid);
		}
	}
	
	/// <summary>
	/// Searches every type's list, so a cleared quest is found whatever type it was filed under.
	/// </summary>
	public bool isCleared(int qid)
	{
		foreach (KeyValuePair<int, List<int>> p in _questFinished)
		{
			if (p.Value.Contains(qid))
			{
				return true;
			}
		}
		
		return false;
	}

    /// <summary>
    /// このクエスト中に固定ヘルパーに会うことがあるか？
    /// </summary>
    /// <param name="qid">対象クエストID</param>
    /// <returns>固定ヘルパーに会うならtrue</returns>
    public bool IsExistFixedHelper(int qid)
    {
        // Both fixed-helper queries read a progress copy, and answer false or null for an unknown
        // quest.
        QuestDigest qdgst = this.getDigestProgress(qid);
        if (qdgst == null)
        {
            return false;
        }

		return qdgst.isExistFixedHelper;
    }

    /// <summary>
    /// 対象クエストで出会うことのある固定ヘルパーデータを取得する
    /// </summary>
    /// <param name="qid">対象クエストID</param>
    /// <returns>対象クエストの固定ヘルパーデータ</returns>
    public FixedHelperData GetFixedHelperData(int qid)
    {
        QuestDigest qdgst = this.getDigestProgress(qid);
        if (qdgst == null)
        {
            return null;
        }

        return qdgst.getFixedHelperData();
    }
}
