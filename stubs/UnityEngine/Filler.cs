// Part of the engine stand-in: stands in for scene and prefab contents by filling the serialized object fields of a
// component that a scene or a prefab creates (see DESIGN.md): parents' components are reused (engine and NGUI ones only up to the prefab's top), else a child object named
// after the field is made and filled the same way; arrays and lists (of serializable elements) start empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	internal static class Filler {
		const int MaxDepth = 6;
		// Most objects one filling may make (a guard against wide hierarchies).
		const int MaxObjects = 3000;
		static int s_Depth, s_Made;
		static readonly List<Type> s_Filling = new List<Type>();

		// Types of the stand-in assemblies keep their own defaults (e.g. an NGUI button's target is its own object).
		internal static bool IsStandIn(Type t) {
			string n = t.Assembly.GetName().Name;
			return n == "UnityEngine" || n == "NGUI" || n == "Plugins";
		}

		internal static bool IsSerialized(FieldInfo f) {
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		// Instance fields of a type and its bases, up to the engine's own classes.
		internal static IEnumerable<FieldInfo> Fields(Type type) {
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(flags)) yield return f;
		}

		static bool IsObjectType(Type t) { return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t); }

		// Element types Unity serializes in an array or list (which it never leaves null).
		static bool IsSerializable(Type t) {
			return typeof(Object).IsAssignableFrom(t) || t.IsValueType || t == typeof(string) || t.IsDefined(typeof(SerializableAttribute), false);
		}

		internal static void Fill(Component c) {
			Type type = c.GetType();
			if (s_Depth >= MaxDepth || s_Filling.Contains(type)) return;
			if (s_Depth == 0) s_Made = 0;
			s_Depth++;
			s_Filling.Add(type);
			try {
				foreach (FieldInfo f in Fields(type)) {
					if (IsStandIn(f.DeclaringType) || !IsSerialized(f)) continue;
					FillField(c, f);
				}
			} finally {
				s_Filling.RemoveAt(s_Filling.Count - 1);
				s_Depth--;
			}
		}

		static void FillField(Component c, FieldInfo f) {
			Type ft = f.FieldType;
			object value = f.GetValue(c);
			if (ft.IsArray) {
				if (value == null && ft.GetArrayRank() == 1 && IsSerializable(ft.GetElementType())) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
				// Elements of a serializable class are never null in Unity (an initializer's new T[n] gets n instances).
				Type et = ft.GetElementType();
				if (value is Array a && a.Rank == 1 && !et.IsValueType && !IsObjectType(et) && et != typeof(string) && et.IsDefined(typeof(SerializableAttribute), false) && et.GetConstructor(Type.EmptyTypes) != null)
					for (int i = 0; i < a.Length; i++) {
						if (a.GetValue(i) == null) a.SetValue(Activator.CreateInstance(et), i);
						FillPlain(c, a.GetValue(i));
					}
				return;
			}
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) {
				if (value == null && IsSerializable(ft.GetGenericArguments()[0])) f.SetValue(c, Activator.CreateInstance(ft));
				return;
			}
			if (!IsObjectType(ft) || Object.Alive(value as Object)) return;
			if (s_Made >= MaxObjects || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour)) return;
			if (ft == typeof(GameObject)) { f.SetValue(c, NewChild(c, f.Name)); return; }
			if (ft == typeof(Transform)) { f.SetValue(c, NewChild(c, f.Name).transform); return; }
			for (Transform t = c.transform; t != null; t = t.gameObject.m_PrefabRoot && IsStandIn(ft) ? null : t.parent) {
				Component found = t.gameObject.FindComponent(ft);
				if (found != null) { f.SetValue(c, found); return; }
			}
			// A scene's root class is never made again inside another object: the live one is used, if any.
			if (Scene.IsRootType(ft)) {
				f.SetValue(c, Object.FindObjectOfType(ft));
				return;
			}
			if (!Lifecycle.CanAdd(ft) || s_Filling.Contains(ft) || s_Depth >= MaxDepth) return;
			GameObject child = NewChild(c, f.Name);
			f.SetValue(c, Lifecycle.Add(child, ft, true));
		}

		// The object fields of a serializable class's instance held by a component: children of the component's object.
		static void FillPlain(Component c, object o) {
			foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				if (!IsSerialized(f) || s_Made >= MaxObjects || Object.Alive(f.GetValue(o) as Object)) continue;
				if (f.FieldType == typeof(GameObject)) f.SetValue(o, NewChild(c, f.Name));
				else if (f.FieldType == typeof(Transform)) f.SetValue(o, NewChild(c, f.Name).transform);
				else if (typeof(Component).IsAssignableFrom(f.FieldType) && Lifecycle.CanAdd(f.FieldType) && !s_Filling.Contains(f.FieldType) && s_Depth < MaxDepth)
					f.SetValue(o, Lifecycle.Add(NewChild(c, f.Name), f.FieldType, true));
			}
		}

		static GameObject NewChild(Component owner, string name) {
			s_Made++;
			var go = new GameObject(name);
			go.m_Prefab = true;
			go.transform.SetParentSilently(owner.transform);
			return go;
		}
	}
}
