// Part of the engine stand-in: finds script methods by name (private ones too) and calls them the way Unity does,
// catching and logging what game code throws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	internal static class Messages {
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo[]> s_Methods = new Dictionary<(Type, string), MethodInfo[]>();

		// All instance methods with that name, most derived first.
		static MethodInfo[] Methods(Type type, string name) {
			lock (s_Methods) {
				if (s_Methods.TryGetValue((type, name), out MethodInfo[] found)) return found;
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(Flags))
						if (m.Name == name && !m.IsGenericMethodDefinition) list.Add(m);
				found = list.ToArray();
				s_Methods[(type, name)] = found;
				return found;
			}
		}

		// The method a message with (or without) an argument reaches: one taking the argument, else one without parameters.
		internal static MethodInfo FindMethod(Type type, string name, object value, bool hasValue) {
			MethodInfo noArgs = null, oneArg = null;
			foreach (MethodInfo m in Methods(type, name)) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (noArgs == null) noArgs = m; }
				else if (ps.Length == 1 && oneArg == null) {
					Type pt = ps[0].ParameterType;
					// Unlike Unity, a string argument here also reaches a number, bool or enum
					// parameter when the text parses as one.
					bool fits = value == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null || !hasValue) : pt.IsInstanceOfType(value) || Parse(value, pt) != null;
					if (fits) oneArg = m;
				}
			}
			return hasValue ? (oneArg ?? noArgs) : (noArgs ?? oneArg);
		}

		// A text argument (as the host sends it) read as a number, bool or enum parameter; null when it does not read.
		static object Parse(object value, Type pt) {
			if (!(value is string text)) return null;
			try {
				if (pt.IsEnum) return Enum.Parse(pt, text, true);
				if (pt.IsPrimitive) return Convert.ChangeType(text, pt, System.Globalization.CultureInfo.InvariantCulture);
			} catch (Exception) { }
			return null;
		}

		internal static object Invoke(MethodInfo m, object target, object value, bool hasValue) {
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1) {
				Type pt = ps[0].ParameterType;
				args = new[] { value == null || pt.IsInstanceOfType(value) ? value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) : Parse(value, pt) };
			}
			return Call(m, target, args);
		}

		internal static object Call(MethodBase m, object target, object[] args) {
			try {
				return m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Report(e.InnerException ?? e);
			} catch (ArgumentException e) {
				Report(e);
			}
			return null;
		}

		// An exception from game code: logged and recorded, and the frame goes on (as in Unity).
		internal static void Report(Exception e) {
			Debug.LogException(e);
			lock (Player.Errors) Player.Errors.Add(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		// Calls a lifecycle message (Awake, Start, Update...) when the script has it; an IEnumerator result starts a coroutine.
		internal static void CallLifecycle(MonoBehaviour mb, string name) {
			MethodInfo m = FindMethod(mb.GetType(), name, null, false);
			if (m == null || m.GetParameters().Length != 0) return;
			object r = Call(m, mb, null);
			// Any lifecycle message that returns an IEnumerator runs as a coroutine here. Unity
			// does this for Start but not for Awake or Update.
			if (r is IEnumerator e) Coroutines.Start(mb, e, null);
		}
		internal static bool Has(Type type, string name) { return Methods(type, name).Length > 0; }

		internal static void Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options) {
			if (!Object.Alive(go)) return;
			if (!SendOne(go, name, value, hasValue) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}
		internal static void SendToAll(List<GameObject> targets, string name, object value, SendMessageOptions options) {
			bool any = false;
			foreach (GameObject go in targets) any |= SendOne(go, name, value, true);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}
		static bool SendOne(GameObject go, string name, object value, bool hasValue) {
			if (!Object.Alive(go) || !go.activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in go.m_Components.ToArray()) {
				if (!(c is MonoBehaviour mb) || c.m_Destroyed) continue;
				MethodInfo m = FindMethod(c.GetType(), name, value, hasValue);
				if (m == null) continue;
				any = true;
				object r = Invoke(m, c, value, hasValue);
				if (r is IEnumerator e) Coroutines.Start(mb, e, null);
			}
			return any;
		}
	}
}
