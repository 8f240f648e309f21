// Part of the engine stand-in: adding components, Awake/OnEnable/Start/OnDisable/OnDestroy, Update phases and destruction.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	internal static class Lifecycle {
		// Every live script in creation order (the Update order).
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		static readonly List<Object> s_PendingDestroy = new List<Object>();
		static readonly List<(Object obj, float time)> s_TimedDestroy = new List<(Object, float)>();
		// While building a hierarchy (scene, prefab, clone) awakening waits until the whole hierarchy exists.
		static int s_Suspend;
		static readonly List<GameObject> s_Queued = new List<GameObject>();

		internal static void Reset() {
			s_Behaviours.Clear(); s_PendingStart.Clear(); s_PendingDestroy.Clear(); s_TimedDestroy.Clear();
			s_Suspend = 0; s_Queued.Clear();
		}

		internal static bool CanAdd(Type t) {
			return t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
				&& t != typeof(Component) && t != typeof(Behaviour);
		}

		// Makes a component of that type on the object without waking it.
		internal static Component Create(GameObject go, Type type) {
			var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
			c.Attach(go);
			go.m_Components.Add(c);
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null) Messages.Call(ctor, c, null);
			if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
			return c;
		}

		internal static Component Add(GameObject go, Type type, bool fill) {
			if (type == typeof(Transform)) return go.transform;
			if (!CanAdd(type)) {
				Debug.LogError("AddComponent: cannot add a component of type " + type);
				return null;
			}
			Suspend();
			Component c;
			try {
				c = Create(go, type);
				if (fill) Filler.Fill(c);
			} finally {
				Resume(go);
			}
			return c;
		}

		// A script that a prefab instance held woke when the instance was made (active), even where the instance now
		// sits under an inactive parent: one added later (GetComponent on a prefab instance) wakes the same way.
		internal static void WakeInstance(Component c) {
			if (c is MonoBehaviour mb && !mb.m_Awoken && !mb.m_Destroyed && mb.m_GameObject.m_ActiveSelf && mb.m_GameObject.m_InSceneRoot && !mb.m_GameObject.activeInHierarchy) {
				mb.m_Awoken = true;
				Messages.CallLifecycle(mb, "Awake");
			}
		}

		internal static void Suspend() { s_Suspend++; }
		internal static void Resume(GameObject go) {
			if (go != null) s_Queued.Add(go);
			if (--s_Suspend > 0) return;
			while (s_Queued.Count > 0) {
				// Parents before children, so a hierarchy wakes from its root down.
				var list = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(s_Queued, Depth));
				s_Queued.Clear();
				foreach (GameObject g in list) if (!g.m_Destroyed) Refresh(g);
			}
		}

		static int Depth(GameObject go) {
			int d = 0;
			for (Transform t = go.transform.parent; t != null; t = t.parent) d++;
			return d;
		}

		// Brings the scripts of an object and its children in line with their active and enabled state.
		internal static void Refresh(GameObject go) {
			if (s_Suspend > 0) { s_Queued.Add(go); return; }
			foreach (Transform t in go.transform.SelfAndDescendants())
				foreach (Component c in t.gameObject.m_Components.ToArray())
					if (c is MonoBehaviour mb) Sync(mb);
					else if (c is Animation a) a.Sync();
		}
		internal static void EnabledChanged(Behaviour b) {
			if (b is MonoBehaviour mb && b.m_GameObject != null) {
				if (s_Suspend > 0) s_Queued.Add(b.m_GameObject); else Sync(mb);
			} else if (b is Animation a && b.m_GameObject != null) {
				if (s_Suspend > 0) s_Queued.Add(b.m_GameObject); else a.Sync();
			}
		}

		static void Sync(MonoBehaviour mb) {
			if (mb.m_Destroyed) return;
			bool active = mb.m_GameObject.activeInHierarchy;
			if (active && !mb.m_Awoken) {
				mb.m_Awoken = true;
				Messages.CallLifecycle(mb, "Awake");
				if (mb.m_Destroyed) return;
				active = mb.m_GameObject.activeInHierarchy;
			}
			bool on = active && mb.m_Enabled && mb.m_Awoken;
			if (on && !mb.m_OnEnabled) {
				mb.m_OnEnabled = true;
				if (!mb.m_Started && !s_PendingStart.Contains(mb)) s_PendingStart.Add(mb);
				Messages.CallLifecycle(mb, "OnEnable");
			} else if (!on && mb.m_OnEnabled) {
				mb.m_OnEnabled = false;
				Messages.CallLifecycle(mb, "OnDisable");
			}
			if (!mb.m_GameObject.activeInHierarchy) Coroutines.Stop(mb, c => true);
		}

		// ---- player loop phases ----
		internal static void RunStarts() {
			while (s_PendingStart.Count > 0) {
				var list = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				foreach (MonoBehaviour mb in list) {
					if (mb.m_Destroyed || mb.m_Started) continue;
					if (!mb.m_OnEnabled) continue;
					mb.m_Started = true;
					Messages.CallLifecycle(mb, "Start");
				}
			}
		}
		internal static void Run(string message) {
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (mb.m_Started && mb.m_OnEnabled && !mb.m_Destroyed && Messages.Has(mb.GetType(), message))
					Messages.CallLifecycle(mb, message);
		}

		// ---- destruction ----
		internal static void ScheduleDestroy(Object obj, float t) {
			if (t <= 0f) { if (!s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj); }
			else s_TimedDestroy.Add((obj, Time.time + t));
		}
		internal static void ProcessDestroys() {
			for (int i = s_TimedDestroy.Count - 1; i >= 0; i--)
				if (Time.time >= s_TimedDestroy[i].time) {
					s_PendingDestroy.Add(s_TimedDestroy[i].obj);
					s_TimedDestroy.RemoveAt(i);
				}
			while (s_PendingDestroy.Count > 0) {
				var list = s_PendingDestroy.ToArray();
				s_PendingDestroy.Clear();
				foreach (Object o in list) DestroyNow(o);
			}
			s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
		}

		internal static void DestroyNow(Object obj) {
			if (!Object.Alive(obj)) return;
			if (obj is GameObject go) DestroyObject(go);
			else if (obj is Component c) DestroyComponent(c);
			else obj.m_Destroyed = true;
		}

		static void DestroyObject(GameObject go) {
			var all = new List<Transform>(go.transform.SelfAndDescendants());
			foreach (Transform t in all)
				foreach (Component c in t.gameObject.m_Components.ToArray())
					if (c is MonoBehaviour mb && mb.m_OnEnabled && !mb.m_Destroyed) {
						mb.m_OnEnabled = false;
						Messages.CallLifecycle(mb, "OnDisable");
					}
			foreach (Transform t in all)
				foreach (Component c in t.gameObject.m_Components.ToArray())
					if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) {
						mb.m_Awoken = false;
						Messages.CallLifecycle(mb, "OnDestroy");
					}
			go.transform.SetParentSilently(null);
			foreach (Transform t in all) Kill(t.gameObject);
		}

		static void Kill(GameObject go) {
			foreach (Component c in go.m_Components) {
				c.m_Destroyed = true;
				if (c is MonoBehaviour mb) { Coroutines.Stop(mb, x => true); Invokes.Cancel(mb, null); }
			}
			go.m_Destroyed = true;
			Scene.Unregister(go);
		}

		static void DestroyComponent(Component c) {
			if (c is MonoBehaviour mb) {
				if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Messages.CallLifecycle(mb, "OnDisable"); }
				if (mb.m_Awoken) { mb.m_Awoken = false; Messages.CallLifecycle(mb, "OnDestroy"); }
				Coroutines.Stop(mb, x => true);
				Invokes.Cancel(mb, null);
			}
			c.m_Destroyed = true;
			c.m_GameObject?.m_Components.Remove(c);
		}
	}
}
