using UnityEngine;
using System.IO;

/// <summary>
/// Local files of the game: the documents folder that holds save data and downloads.
/// </summary>
public class FileLoader {
	public static string GetDocumentsPath() {
		string path = Application.persistentDataPath;
		if (!Directory.Exists(path)) {
			Directory.CreateDirectory(path);
		}
		return path;
	}
}
