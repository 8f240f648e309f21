// Part of the engine stand-in: MonoBehaviour.Invoke / InvokeRepeating timers on simulated time.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	internal static class Invokes {
		class Entry {
			public MonoBehaviour owner;
			public string method;
			public float due, repeat;
			public bool cancelled;
		}
		static readonly List<Entry> s_Entries = new List<Entry>();

		internal static void Reset() { s_Entries.Clear(); }

		internal static void Add(MonoBehaviour owner, string method, float time, float repeat) {
			s_Entries.Add(new Entry { owner = owner, method = method, due = Time.time + time, repeat = repeat });
		}
		internal static void Cancel(MonoBehaviour owner, string method) {
			foreach (Entry e in s_Entries)
				if (ReferenceEquals(e.owner, owner) && (method == null || e.method == method)) e.cancelled = true;
			s_Entries.RemoveAll(e => e.cancelled);
		}
		internal static bool IsInvoking(MonoBehaviour owner, string method) {
			return s_Entries.Exists(e => !e.cancelled && ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
		}

		internal static void Run() {
			foreach (Entry e in s_Entries.ToArray()) {
				if (e.cancelled || Time.time < e.due) continue;
				if (!Object.Alive(e.owner)) { e.cancelled = true; continue; }
				if (e.repeat > 0f) e.due += e.repeat; else e.cancelled = true;
				MethodInfo m = Messages.FindMethod(e.owner.GetType(), e.method, null, false);
				if (m == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
				else Messages.Invoke(m, e.owner, null, false);
			}
			s_Entries.RemoveAll(e => e.cancelled);
		}
	}
}
