// Stand-in for UnityEngine.Resources (Unity engine): text files under Resources.Root, blank textures, materials,
// sounds and clips, and empty prefab placeholders for every other path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public static class Resources {
		// The folder holding the game's Resources files (the build copies src/Assets/Resources there).
		public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		static readonly string[] TextExtensions = { ".txt", ".csv", ".json", ".bytes", ".xml", ".html", ".htm", ".yaml" };
		static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd" };
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		internal static void Reset() {
			foreach (Object o in s_Cache.Values) if (o is GameObject go) Lifecycle.DestroyNow(go);
			s_Cache.Clear();
			lock (s_Files) s_Files.Clear();
		}

		public static Object Load(string path) { return Load(path, null); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance) {
			if (path == null) return null;
			path = path.Replace('\\', '/').Trim('/');
			string file = FindFile(path);
			Type type = systemTypeInstance;
			if (type == null) type = file != null ? (IsText(file) ? typeof(TextAsset) : IsImage(file) ? typeof(Texture2D) : typeof(GameObject)) : GuessType(path);

			if (type == typeof(TextAsset)) return file != null && IsText(file) ? Cached(path, "text", () => new TextAsset(File.ReadAllBytes(file)) { name = LastPart(path) }) : null;
			if (type == typeof(Texture) || type == typeof(Texture2D)) return Cached(path, "tex", () => Texture2D.Placeholder(LastPart(path), file));
			if (type == typeof(Material)) return Cached(path, "mat", () => new Material((Shader)null) { name = LastPart(path) });
			if (type == typeof(AudioClip)) return Cached(path, "audio", () => AudioClip.Create(LastPart(path), 44100, 1, 44100, false, false));
			if (type == typeof(Shader)) return Shader.Find(LastPart(path));
			if (type == typeof(AnimationClip)) return Cached(path, "clip", () => new AnimationClip { name = LastPart(path) });
			if (typeof(ScriptableObject).IsAssignableFrom(type)) return Cached(path, "so:" + type.FullName, () => { var so = ScriptableObject.CreateInstance(type); so.name = LastPart(path); return so; });
			GameObject template = (GameObject)Cached(path, "prefab", () => MakeTemplate(LastPart(path)));
			if (type == typeof(GameObject) || type == typeof(Object)) return template;
			if (typeof(Component).IsAssignableFrom(type)) return template.GetComponent(type);
			return template;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path, Type systemTypeInstance) {
			string dir = Path.Combine(Root, (path ?? "").Replace('\\', '/').Trim('/'));
			var result = new List<Object>();
			// A path naming one asset file gives an empty array here; Unity returns that asset
			// with its sub-assets.
			if (!Directory.Exists(dir)) return result.ToArray();
			foreach (string f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)) {
				if (f.EndsWith(".meta") || f.EndsWith(".cs")) continue;
				string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
				rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
				Object o = Load(rel, systemTypeInstance == typeof(Object) ? null : systemTypeInstance);
				if (o != null && systemTypeInstance.IsInstanceOfType(o)) result.Add(o);
			}
			return result.ToArray();
		}

		/// <summary>
		/// The load happens at once on the calling thread and the request is already done; Unity
		/// loads in the background over later frames.
		/// </summary>
		public static ResourceRequest LoadAsync(string path) { return new ResourceRequest(Load(path)); }
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest(Load(path, type)); }
		/// <summary>
		/// Nothing is unloaded and the operation is done at once; UnloadAsset below also does
		/// nothing, while Unity frees assets no object still uses.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true }; }
		public static void UnloadAsset(Object assetToUnload) { }

		static Object Cached(string path, string kind, Func<Object> make) {
			string key = kind + "|" + path;
			if (!s_Cache.TryGetValue(key, out Object o) || !Object.Alive(o)) s_Cache[key] = o = make();
			return o;
		}

		// A prefab placeholder: an empty object outside the scene that Instantiate clones.
		internal static GameObject MakeTemplate(string name) {
			var go = new GameObject(name);
			go.m_InScene = false;
			go.m_Prefab = true;
			go.m_PrefabRoot = true;
			return go;
		}

		static readonly Dictionary<string, string> s_Files = new Dictionary<string, string>();
		static string FindFile(string path) {
			string key = Root + "|" + path;
			lock (s_Files) {
				if (!s_Files.TryGetValue(key, out string file)) s_Files[key] = file = LookUp(path);
				return file;
			}
		}
		static string LookUp(string path) {
			string full = Path.Combine(Root, path);
			string dir = Path.GetDirectoryName(full), baseName = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			// A path that already carries its extension is accepted here; Unity's Load wants the
			// path without extension and finds nothing otherwise.
			if (File.Exists(full)) return full;
			foreach (string f in Directory.GetFiles(dir, baseName + ".*"))
				if (Path.GetFileNameWithoutExtension(f) == baseName && !f.EndsWith(".meta") && !f.EndsWith(".cs")) return f;
			return null;
		}
		static bool IsText(string file) { string e = Path.GetExtension(file).ToLowerInvariant(); return e == "" || TextExtensions.Contains(e); }
		static bool IsImage(string file) { return ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()); }
		static string LastPart(string path) { int i = path.LastIndexOf('/'); return i < 0 ? path : path.Substring(i + 1); }

		// Without a type and without a file, the folder names tell textures, materials and motions from prefabs.
		static Type GuessType(string path) {
			string[] folders = path.ToLowerInvariant().Split('/');
			for (int i = 0; i < folders.Length - 1; i++) {
				string f = folders[i];
				if (f == "texture" || f == "textures" || f == "image" || f == "images" || f == "tex") return typeof(Texture2D);
				if (f == "material" || f == "materials") return typeof(Material);
				if (f == "motion" || f == "motions" || f == "animation" || f == "animations") return typeof(AnimationClip);
			}
			return typeof(GameObject);
		}
	}

	// Stand-in for UnityEngine.ResourceRequest (Unity engine): an asset load that is done at once.
	public class ResourceRequest : AsyncOperation {
		readonly Object m_Asset;
		internal ResourceRequest(Object asset) { m_Asset = asset; m_Done = true; }
		public Object asset { get { return m_Asset; } }
	}
}
