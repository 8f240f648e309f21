/*
 * Holds localized strings in static dictionaries and returns them by key for the current language.
 * The static constructor picks the language from a saved preference or from the system language,
 * then parses a caret-separated table from a cached download or, if none exists, from a bundled
 * resource. LoadLocalizedTextFromServer can reparse the table from a download and cache it to
 * disk. Both loaders point m_currentText at the current language's texts, which Get reads and the
 * Language setter swaps. Load errors are swallowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// A utility class that's a simple wrapper around UTF text storage.
/// Localized text is loaded from the following paths in precedent order.
/// 1) File retrieved from server.
/// 2) Local file retrieved from disk, which was previously successfully downloaded from server.
/// 3) Local file from the Assets/Resources directory.
/// </summary>
public static class Text
{
	/// <summary>
	/// Maps each row's first cell to its text. It stays null until a load succeeds, and until then
	/// Get returns every key unchanged.
	/// </summary>
	private static Dictionary<string, string> m_currentText;

	/// <summary>
	/// The outer key is a header cell from the third column on, and the inner key is a row's first
	/// cell. The outer entry is chosen by language name, so those header cells must name languages.
	/// </summary>
	private static Dictionary<string, Dictionary<string, string>> s_allTexts;

	private static Language s_language;
	
	private static int m_textLength;
	
	/// <summary>
	/// Any exception, such as a saved language that will not parse, also skips the disk load.
	/// </summary>
	static Text ()
	{
		try {
			const string key = "CUR_LANG";
			if (PlayerPrefs.HasKey (key)) {
				var lang = (Language)Enum.Parse (typeof(Language), PlayerPrefs.GetString (key));
				s_language = lang;
			} else {
				var lang = (Language)Enum.Parse (typeof(Language), GetSupportedSystemLanguage ());
				// This assignment goes through the setter, so the detected language is saved too.
				Language = lang;
			}
			LoadLocalizedTextFromDisk ();
		} catch (Exception) {
		}
	}

	public static Language Language {
		get {
			return s_language;
		}
		set {
			s_language = value;
			// Before the first load the language is only stored. A language with no column in the
			// table throws here.
			if (m_currentText != null && s_allTexts != null) {
				m_currentText = s_allTexts [s_language.ToString ()];
			}
			const string key = "CUR_LANG";
			PlayerPrefs.SetString (key, s_language.ToString ());
		}
	}

#region DataAccess
	private static void WriteToDisk (string textFromServerFile)
	{
		var fileName = Application.persistentDataPath + "/localtext.txt";
		using (var fs = new FileStream (fileName, FileMode.Create))
		{
			using (var sw = new StreamWriter (fs)) {
				sw.Write (textFromServerFile);
				sw.Close();
				sw.Dispose();
			}
			fs.Close();
			fs.Dispose();
		}
	}
	
	private static string ReadFromDisk ()
	{
		var fileName = Application.persistentDataPath + "/localtext.txt";
		// An empty string here makes the loaders fall back to the bundled resource.
		if (!File.Exists(fileName)) return String.Empty;
		
		string textFromDisk;
		using (var fs = new FileStream(fileName, FileMode.Open)) {
			using (var sw = new StreamReader (fs)) {
				textFromDisk = sw.ReadToEnd();
				sw.Close();
				sw.Dispose();
			}
			fs.Close();
			fs.Dispose();
		}
		return textFromDisk;
	}
	
	private static string ReadFromResources ()
	{
		TextAsset resourceAtlas = Resources.Load("localtext") as TextAsset;
		return resourceAtlas.text;
	}

	public static int Size ()
	{
		return m_textLength;
	}

	/// <summary>
	/// Probes key01, key02 and so on until Get returns empty or echoes the key back, and returns
	/// the index of the first miss. With key01 and key02 present and key03 absent, it returns 3.
	/// </summary>
	public static int SizeByKey (string key)
	{
		int ret = 0;
		string buf = String.Empty;
		for (int i = 0;;i++) {
			var indexedKey = String.Format ("{0}{1:D2}", key, (i + 1));
			buf = Get (indexedKey);
			if (String.IsNullOrEmpty (buf) || buf == indexedKey) {
				ret = i + 1;
				break;
			}
		}
		return ret;
	}
#endregion DataAccess

	/// <summary>
	/// Returns the key itself when nothing is loaded or the key is absent. SizeByKey relies on this
	/// echo.
	/// </summary>
	public static string Get (string key)
	{
		try {
			if (m_currentText != null && m_currentText.ContainsKey (key)) {
				return m_currentText [key];
			}
			return key;
		} catch (Exception) {
			return String.Empty;
		}
	}

	/// <summary>
	/// Only English and French pass, so German gives GERMAN, which becomes ENGLISH. The result must
	/// match a Language member for Enum.Parse.
	/// </summary>
	public static string GetSupportedSystemLanguage ()
	{
		string ret = Application.systemLanguage.ToString ().ToUpper ();
		
		if(!ret.Equals (Language.ENGLISH.ToString ()) && !ret.Equals (Language.FRENCH.ToString ())) {
			ret = Language.ENGLISH.ToString ();
		}
		return ret;
	}

	public static void LoadLocalizedTextFromServer (WWW www)
	{
		try {
			s_allTexts = new Dictionary<string, Dictionary<string, string>> ();
			
			string[] lines;
			if (www == null || www.hasError ()) {
				// has not yet downloaded
				var textFileFromDisk = ReadFromDisk ();
				if (textFileFromDisk != null && textFileFromDisk != String.Empty) {
					lines = textFileFromDisk.Split ("\n" [0]);
				} else {
					TextAsset resourceAtlas = Resources.Load ("localtext") as TextAsset;
					lines = resourceAtlas.text.Split ("\n" [0]);
				}
			} else {
				// download successfully
				lines = www.text.Split ("\n" [0]);
				// The raw download is cached before parsing, so later starts read it through
				// ReadFromDisk.
				WriteToDisk (www.text);
			}
			m_textLength = lines.Length;
			
			var keys = lines [0].Split ("^" [0]);
			for (int i = 1; i < m_textLength; i++) {
				// Column 0 is the lookup key, column 1 is skipped, and the values start at column
				// 2.
				var values = lines [i].Split ("^" [0]);
				for (int j = 2; j < values.Length; j++) {
					var key = keys [j].Replace ("\r", string.Empty);
					var lang = values [0].Replace ("\r", string.Empty);
					// Literal backslash-n and backslash-r become real breaks. A quoted cell loses
					// its outer quotes and doubled quotes collapse, so "say ""hi""" becomes say
					// "hi".
					var val = values [j].Replace ("\\n", "\n").Replace ("\\r", "\r");
					if (val.StartsWith ("\"") && val.EndsWith ("\"")) {
						val = val.Substring (1, val.Length - 2).Replace ("\"\"", "\"");
					}
					// add the text under a language key
					if (s_allTexts.ContainsKey (key)) {
						// When a first cell repeats, the earliest row's value is kept.
						if (!s_allTexts [key].ContainsKey (lang)) {
							s_allTexts [key].Add (lang, val);
						}
					} else {
						var langDict = new Dictionary<string, string> ();
						langDict.Add (lang, val);
						s_allTexts.Add (key, langDict);
					}
				}
			}
			// If no header cell matches the language, this throws, and m_currentText stays
			// unchanged although s_allTexts was rebuilt.
			m_currentText = s_allTexts [s_language.ToString ()];
		} catch (Exception) {
		}
	}
	
	public static void LoadLocalizedTextFromDisk ()
	{
		try {
			s_allTexts = new Dictionary<string, Dictionary<string, string>> ();
			
			var textFileFromDisk = ReadFromDisk ();
			if (textFileFromDisk == String.Empty) {
				textFileFromDisk = ReadFromResources ();
			}
			string[] lines = textFileFromDisk.Split ("\n" [0]);
			m_textLength = lines.Length;
			
			var keys = lines [0].Split ("^" [0]);
			for (int i = 1; i < m_textLength; i++) {
				var values = lines [i].Split ("^" [0]);
				for (int j = 2; j < values.Length; j++) {
					var key = keys [j].Replace ("\r", string.Empty);
					var lang = values [0].Replace ("\r", string.Empty);
					var val = values [j].Replace ("\\n", "\n").Replace ("\\r", "\r");
					if (val.StartsWith ("\"") && val.EndsWith ("\"")) {
						val = val.Substring (1, val.Length - 2).Replace ("\"\"", "\"");
					}
					// add the text under a language key
					if (s_allTexts.ContainsKey (key)) {
						if (!s_allTexts [key].ContainsKey (lang)) {
							s_allTexts [key].Add (lang, val);
						}
					} else {
						var langDict = new Dictionary<string, string> ();
						langDict.Add (lang, val);
						s_allTexts.Add (key, langDict);
					}
				}
			}
			m_currentText = s_allTexts [s_language.ToString ()];
		} catch (Exception) {
			DebugUtils.LogError("Exception Caught");
		}
	}
}
