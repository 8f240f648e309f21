using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Local cache of quest dramas (daDrama by dramaID = quest id and chapter), kept in a file under
/// the persistent data path so that a drama is downloaded once.
/// </summary>
public class dramaDataBase
{
	private const string FILE_NAME = "drama.dat";

	private Dictionary<int, SortedDictionary<int, daDrama>> _dramas = new Dictionary<int, SortedDictionary<int, daDrama>>();

	public dramaDataBase()
	{
		Load();
	}

	private static string filePath {
		get { return Path.Combine(Application.persistentDataPath, FILE_NAME); }
	}

	/// <summary>Adds (or replaces) a drama chapter; save = write the cache at once.</summary>
	public void add(daDrama drama, bool save)
	{
		if (drama == null) return;
		SortedDictionary<int, daDrama> chapters;
		if (!_dramas.TryGetValue(drama.dramaID, out chapters)) {
			chapters = new SortedDictionary<int, daDrama>();
			_dramas[drama.dramaID] = chapters;
		}
		chapters[drama.chapter] = drama;
		if (save) Save();
	}

	/// <summary>The cached chapters of a quest's drama in chapter order, or null.</summary>
	public List<daDrama> findDrama(int questID)
	{
		SortedDictionary<int, daDrama> chapters;
		if (!_dramas.TryGetValue(questID, out chapters) || chapters.Count == 0) return null;
		return new List<daDrama>(chapters.Values);
	}

	public void Save()
	{
		List<object> list = new List<object>();
		foreach (SortedDictionary<int, daDrama> chapters in _dramas.Values) {
			foreach (daDrama d in chapters.Values) {
				Dictionary<string, object> dict = new Dictionary<string, object>();
				dict["dramaID"] = d.dramaID;
				dict["chapter"] = d.chapter;
				dict["ver"] = d.ver;
				dict["charaList"] = ToList(d.charaList);
				dict["opening"] = ToList(d.opening);
				dict["ending"] = ToList(d.ending);
				list.Add(dict);
			}
		}
		try {
			File.WriteAllText(filePath, MiniJSON.Json.Serialize(list));
		} catch (Exception e) {
			Debug.LogWarning("dramaDataBase.Save: " + e.Message);
		}
	}

	private void Load()
	{
		try {
			if (!File.Exists(filePath)) return;
			daDrama[] list = MiniJSON.Json.ToObjectArray<daDrama[]>(MiniJSON.Json.Deserialize(File.ReadAllText(filePath)));
			if (list == null) return;
			foreach (daDrama d in list) {
				add(d, false);
			}
		} catch (Exception e) {
			Debug.LogWarning("dramaDataBase.Load: " + e.Message);
		}
	}

	private static List<object> ToList(string[] array)
	{
		return (array != null) ? new List<object>(array) : null;
	}
}
