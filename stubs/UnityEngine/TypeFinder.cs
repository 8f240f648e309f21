// Part of the engine stand-in: finds a class by name in the loaded assemblies (AddComponent(string) and the like).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	internal static class TypeFinder {
		static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();

		internal static Type Find(string name) {
			if (string.IsNullOrEmpty(name)) return null;
			lock (s_Cache) {
				if (s_Cache.TryGetValue(name, out Type cached)) return cached;
				Type found = null;
				foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
					found = asm.GetType(name, false) ?? asm.GetType("UnityEngine." + name, false);
					if (found != null) break;
				}
				s_Cache[name] = found;
				return found;
			}
		}

		// The concrete class derived from baseType whose name is the longest start of objectName.
		internal static Type Derived(Type baseType, string objectName) {
			Type best = null;
			if (string.IsNullOrEmpty(objectName)) return null;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && !t.IsAbstract && baseType.IsAssignableFrom(t) && objectName.StartsWith(t.Name, StringComparison.Ordinal)
						&& (best == null || t.Name.Length > best.Name.Length)) best = t;
			}
			return best;
		}
	}
}
