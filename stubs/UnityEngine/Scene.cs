// Part of the engine stand-in: the objects in the scene, the registered scenes and level loading.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	internal static class Scene {
		static readonly List<GameObject> s_All = new List<GameObject>();
		internal static readonly Dictionary<string, Type> s_Scenes = new Dictionary<string, Type>();
		internal static readonly List<string> s_Order = new List<string>();
		class Load { public string name; public bool additive; public AsyncOperation op; }
		static readonly List<Load> s_Loads = new List<Load>();

		internal static void Register(GameObject go) { s_All.Add(go); }
		internal static void Unregister(GameObject go) { s_All.Remove(go); }

		// Objects whose root is in the scene (not Resources templates), active or not, in creation order.
		internal static IEnumerable<GameObject> AllObjects() {
			return s_All.ToArray().Where(g => !g.m_Destroyed && g.m_InSceneRoot);
		}
		internal static IEnumerable<GameObject> Roots() {
			return AllObjects().Where(g => g.transform.parent == null);
		}

		// Unity's GameObject.Find: an active object by name, or by a path "a/b/c" from a root object.
		internal static GameObject Find(string name) {
			if (string.IsNullOrEmpty(name)) return null;
			// "PATH/.." names the parent of the active object at PATH (the dialog whose panel is shown)
			if (name.EndsWith("/..")) { GameObject child = Find(name.Substring(0, name.Length - 3)); return child != null && child.transform.parent != null ? child.transform.parent.gameObject : null; }
			if (name.IndexOf('/') < 0) return AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
			string path = name.TrimStart('/');
			int cut = path.IndexOf('/');
			string first = cut < 0 ? path : path.Substring(0, cut), rest = cut < 0 ? "" : path.Substring(cut + 1);
			IEnumerable<GameObject> starts = Roots().Where(g => g.name == first);
			if (!name.StartsWith("/")) starts = starts.Concat(AllObjects().Where(g => g.name == first && g.transform.parent != null));
			foreach (GameObject g in starts) {
				Transform t = rest.Length == 0 ? g.transform : g.transform.Find(rest);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		internal static void Reset() {
			foreach (GameObject go in s_All.ToArray()) go.m_Destroyed = true;
			foreach (GameObject go in s_All.ToArray()) foreach (Component c in go.m_Components) c.m_Destroyed = true;
			s_All.Clear();
			s_Loads.Clear();
		}

		internal static void RegisterScene(string name, Type rootType) {
			if (!s_Scenes.ContainsKey(name)) s_Order.Add(name);
			s_Scenes[name] = rootType;
		}

		internal static bool IsRootType(Type t) {
			if (Filler.IsStandIn(t)) return false;
			foreach (Type r in s_Scenes.Values) if (r != null && (r == t || r.IsSubclassOf(t))) return true;
			return false;
		}

		internal static AsyncOperation RequestLoad(string name, bool additive) {
			var op = new AsyncOperation();
			s_Loads.Add(new Load { name = name, additive = additive, op = op });
			return op;
		}
		internal static bool LoadPending { get { return s_Loads.Count > 0; } }

		// Runs the level loads asked for during the frame.
		internal static void ProcessLoads() {
			// Loads asked for while loading wait for the next frame's end, as in Unity.
			var loads = s_Loads.ToArray();
			s_Loads.Clear();
			foreach (Load l in loads) {
				LoadNow(l.name, l.additive);
				l.op.m_Done = true;
			}
		}

		static void LoadNow(string name, bool additive) {
			if (name == null || !s_Scenes.TryGetValue(name, out Type root)) {
				string msg = "Level '" + name + "' couldn't be loaded because it has not been registered.";
				Debug.LogError(msg);
				// Unity only logs this error; here the message is also kept in Player.Errors.
				lock (Player.Errors) Player.Errors.Add(msg);
				return;
			}
			if (!additive)
				foreach (GameObject go in Roots().ToArray())
					if (!go.m_KeepOnLoad && !go.m_Destroyed) Lifecycle.DestroyNow(go);
			Application.s_LoadedLevelName = name;
			Application.s_LoadedLevel = s_Order.IndexOf(name);
			Time.MarkLevelLoad();
			// Each scene holds its NGUI camera, the object named "Camera" that panels find by name.
			new GameObject("Camera").AddComponent<Camera>();
			if (root == null) return;
			var rootObject = new GameObject(root.Name);
			rootObject.m_Prefab = true;
			Lifecycle.Add(rootObject, root, true);
		}
	}
}
