// Stand-in for UnityEngine.PlayerPrefs (Unity engine): key/value settings kept in a file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {
	public static class PlayerPrefs {
		const string FileName = "playerprefs.txt";
		static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
		static bool s_Loaded;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key) is int v ? v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key) is float v ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key) is string v ? v : defaultValue; }
		public static bool HasKey(string key) { Load(); lock (s_Values) return key != null && s_Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Load(); lock (s_Values) if (key != null && s_Values.Remove(key)) Write(); }
		public static void DeleteAll() { Load(); lock (s_Values) { s_Values.Clear(); Write(); } }
		public static void Save() { Load(); lock (s_Values) Write(); }

		static void Set(string key, object value) {
			if (key == null) return;
			Load();
			// Every change rewrites the whole file at once, so Save only repeats that write; Unity
			// keeps changes in memory until Save or quitting.
			lock (s_Values) { s_Values[key] = value; Write(); }
		}
		static object Get(string key) {
			Load();
			lock (s_Values) return key != null && s_Values.TryGetValue(key, out object v) ? v : null;
		}

		// Reads the file of the current data folder again (after Player.Reset).
		internal static void Reload() {
			lock (s_Values) { s_Values.Clear(); s_Loaded = false; }
			Load();
		}

		// File format: one entry a line, "type<TAB>escaped key<TAB>escaped value", type i, f or s.
		static void Load() {
			lock (s_Values) {
				if (s_Loaded) return;
				s_Loaded = true;
				if (!File.Exists(FilePath)) return;
				foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8)) {
					string[] p = line.Split('\t');
					if (p.Length != 3) continue;
					string key = Unescape(p[1]), value = Unescape(p[2]);
					if (p[0] == "i" && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) s_Values[key] = i;
					else if (p[0] == "f" && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) s_Values[key] = f;
					else if (p[0] == "s") s_Values[key] = value;
				}
			}
		}
		static void Write() {
			var sb = new StringBuilder();
			foreach (var kv in s_Values) {
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string value = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			try {
				Directory.CreateDirectory(Application.persistentDataPath);
				File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
			} catch (IOException e) {
				Debug.LogWarning("PlayerPrefs: " + e.Message);
			}
		}
		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s) {
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] != '\\' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
	}
}
