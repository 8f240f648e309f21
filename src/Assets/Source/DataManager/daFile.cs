using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The asset-bundle files the server delivers (deliver list: "files": { "Folder": ["name.ext", ...] })
/// and which of them AssetBundleManager has already stored under FileLoader.GetDocumentsPath()/Bundle.
/// </summary>
public class daFile
{
	/// <summary>
	/// Folder name -&gt; file names with extension, exactly as the deliver list gives them.
	/// </summary>
	private Dictionary<string, List<string>>	_serverFiles = new Dictionary<string, List<string>>();
	private string	_hash = string.Empty;
	private string	_dataPath = string.Empty;

	/// <summary>Number of bundle files in the server's list.</summary>
	public int serverBundleFiles {
		// Walks every folder on each read, under the same lock that processServerBundleFileList
		// holds for the swap.
		get {
			int count = 0;
			lock (this) {
				foreach (List<string> files in _serverFiles.Values) count += files.Count;
			}
			return count;
		}
	}

	public string hash {
		get { return _hash; }
	}

	/// <summary>Asset type stored in a bundle folder.</summary>
	public static Type getTypeByPath(string path)
	{
		// A folder starting with "Motion" gives AnimationClip, whatever follows the prefix.
		// Unlisted folders give Texture2D; a null path gives Object.
		if (path == null) return typeof(UnityEngine.Object);
		if (path.StartsWith("Motion")) return typeof(AnimationClip);
		switch (path) {
			case "Voice":
			case "BGM":
			case "SE":
				return typeof(AudioClip);
			case "Character":
			case "Weapon":
			case "Atlas":
			case "Effect":
				return typeof(GameObject);
			default:
				return typeof(Texture2D);
		}
	}

	public void updateDataFilePath()
	{
		_dataPath = Path.Combine(FileLoader.GetDocumentsPath(), "Bundle");
	}

	/// <summary>
	/// The indexer throws when "files" is missing. A folder whose value is not a list gets an empty
	/// list, and null entries are dropped.
	/// </summary>
	public void processServerBundleFileList(Dictionary<string, object> data, string listHash)
	{
		Dictionary<string, List<string>> list = new Dictionary<string, List<string>>();
		Dictionary<string, object> files = data["files"] as Dictionary<string, object>;
		if (files != null) {
			foreach (KeyValuePair<string, object> pair in files) {
				List<string> names = new List<string>();
				List<object> entries = pair.Value as List<object>;
				if (entries != null) {
					foreach (object entry in entries) {
						if (entry != null) names.Add(entry.ToString());
					}
				}
				list[pair.Key] = names;
			}
		}
		// List and hash are swapped under one lock, so a reader never sees the new list with the
		// old hash. A null hash is stored as empty.
		lock (this) {
			_serverFiles = list;
			_hash = listHash ?? string.Empty;
		}
	}

	/// <summary>Whether the server lists asset name (without extension) in folder path.</summary>
	public bool isServerFileExists(string path, string name)
	{
		// The folder must match exactly. The name is compared without its extension, so "a.png"
		// and "a.jpg" both match "a".
		lock (this) {
			List<string> files;
			if (!_serverFiles.TryGetValue(path, out files)) return false;
			foreach (string file in files) {
				if (Path.GetFileNameWithoutExtension(file) == name) return true;
			}
		}
		return false;
	}

	private bool isLocalFileExists(string folder, string file)
	{
		// The path is filled on first use when updateDataFilePath has not run yet.
		if (string.IsNullOrEmpty(_dataPath)) updateDataFilePath();
		// AssetBundleManager keeps a downloaded bundle as Bundle/<folder>/<name><BundleExt>
		return File.Exists(Path.Combine(Path.Combine(_dataPath, folder), Path.GetFileNameWithoutExtension(file) + AssetBundleManager.BundleExt));
	}

	/// <summary>
	/// "Folder/name.ext" of the server files not stored yet: of files (every server file when null),
	/// only in includePath folders (all when null), never in excludePath folders; sorted when sort is true.
	/// </summary>
	public List<string> getNonExistFileList(List<string> files, List<string> includePath, List<string> excludePath, bool sort)
	{
		// Given entries are used as they are, without a check against the server list. Each entry
		// costs one file-system check, made outside the lock.
		List<string> ret = new List<string>();
		List<string> candidates = new List<string>();
		if (files != null) {
			candidates.AddRange(files);
		} else {
			lock (this) {
				foreach (KeyValuePair<string, List<string>> pair in _serverFiles) {
					foreach (string file in pair.Value) candidates.Add(pair.Key + "/" + file);
				}
			}
		}
		foreach (string entry in candidates) {
			// The split is at the last slash, so "A/B/c.png" gives folder "A/B". Entries with no
			// slash, or only a leading one, are skipped.
			int slash = entry.LastIndexOf('/');
			if (slash <= 0) continue;
			string folder = entry.Substring(0, slash);
			string file = entry.Substring(slash + 1);
			if (includePath != null && !includePath.Contains(folder)) continue;
			// A folder in both lists is excluded.
			if (excludePath != null && excludePath.Contains(folder)) continue;
			if (!isLocalFileExists(folder, file)) ret.Add(entry);
		}
		// Ordinal sort, so the order does not depend on the current culture.
		if (sort) ret.Sort(StringComparer.Ordinal);
		return ret;
	}
}
