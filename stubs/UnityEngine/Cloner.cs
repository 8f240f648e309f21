// Part of the engine stand-in: Object.Instantiate. Clones an object with its children and components, copying the
// fields Unity would serialize and pointing references inside the cloned hierarchy at their clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	/// <summary>
	/// Makes every copied object and component first, recording each original-to-clone pair in a
	/// map, so that the field copy that follows can point references at any clone in the hierarchy;
	/// lifecycle calls stay suspended until fields, name and placement are set, and objects that
	/// are neither a GameObject nor a component get a member-wise copy.
	/// </summary>
	internal static class Cloner {
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent) {
			if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return CloneAsset(original);

			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root;
			Lifecycle.Suspend();
			try {
				root = CloneObject(source, null, map);
				foreach (var pair in new List<KeyValuePair<object, object>>(map))
					if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
				root.name = source.name + "(Clone)";
				Transform t = root.transform;
				if (parent != null) t.SetParent(parent, false);
				if (position.HasValue) t.position = position.Value;
				if (rotation.HasValue) t.rotation = rotation.Value;
			} finally {
				Lifecycle.Resume(null);
			}
			Lifecycle.Refresh(root);
			return original is GameObject ? root : (Object)map[original];
		}

		static GameObject CloneObject(GameObject src, Transform parent, Dictionary<object, object> map) {
			var dst = new GameObject(src.name);
			map[src] = dst;
			map[src.transform] = dst.transform;
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.m_Prefab = src.m_Prefab;
			dst.m_PrefabRoot = src.m_PrefabRoot;
			dst.tag = src.tag;
			dst.layer = src.layer;
			Transform st = src.transform, dt = dst.transform;
			if (parent != null) dt.SetParentSilently(parent);
			dt.localPosition = st.localPosition;
			dt.localRotation = st.localRotation;
			dt.localScale = st.localScale;
			foreach (Component c in src.m_Components.ToArray()) {
				if (c is Transform || c.m_Destroyed) continue;
				Component copy = Lifecycle.Create(dst, c.GetType());
				if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
				map[c] = copy;
			}
			foreach (Transform child in st.m_Children.ToArray())
				if (!child.m_Destroyed) CloneObject(child.gameObject, dt, map);
			return dst;
		}

		static void CopyFields(Component src, Component dst, Dictionary<object, object> map) {
			foreach (FieldInfo f in Filler.Fields(src.GetType())) {
				if (f.IsStatic || f.IsInitOnly || f.IsLiteral) continue;
				// Stand-in components copy their whole state; game scripts only what Unity serializes.
				if (!Filler.IsStandIn(f.DeclaringType) && !Filler.IsSerialized(f)) continue;
				if (f.IsNotSerialized) continue;
				if (TryCopy(f.GetValue(src), f.FieldType, map, 0, out object v)) f.SetValue(dst, v);
			}
		}

		// Copies a serializable value; false for values Unity would not serialize (they keep the clone's own default).
		static bool TryCopy(object value, Type type, Dictionary<object, object> map, int depth, out object result) {
			result = null;
			if (depth > 8) return false;
			if (typeof(Delegate).IsAssignableFrom(type)) return false;
			// In this stub, a null array, list or serializable-class field stays null in the
			// clone, whereas Unity's serialization gives such a field an empty array or list or a
			// new instance.
			if (value == null) return !type.IsValueType;
			if (type.IsValueType || value is string) { result = value; return true; }
			if (value is Object o) {
				result = map.TryGetValue(o, out object mapped) ? mapped : o;
				return true;
			}
			if (value is Array arr && type.IsArray) {
				Type et = type.GetElementType();
				if (!Serializable(et)) return false;
				var copy = Array.CreateInstance(et, arr.Length);
				for (int i = 0; i < arr.Length; i++)
					if (TryCopy(arr.GetValue(i), et, map, depth + 1, out object e)) copy.SetValue(e, i);
				result = copy;
				return true;
			}
			Type vt = value.GetType();
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>)) {
				Type et = vt.GetGenericArguments()[0];
				if (!Serializable(et)) return false;
				var list = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)value)
					list.Add(TryCopy(item, et, map, depth + 1, out object e) ? e : null);
				result = list;
				return true;
			}
			if (SerializableClass(vt)) {
				object copy = RuntimeHelpers.GetUninitializedObject(vt);
				ConstructorInfo ctor = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				try { ctor?.Invoke(copy, null); } catch (Exception) { }
				for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (Filler.IsSerialized(f) && TryCopy(f.GetValue(value), f.FieldType, map, depth + 1, out object fv)) f.SetValue(copy, fv);
				result = copy;
				return true;
			}
			return false;
		}

		// Types whose values Unity keeps in a serialized field.
		static bool Serializable(Type t) {
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsValueType) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return SerializableClass(t);
		}
		static bool SerializableClass(Type t) {
			return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsSerializable && t.Assembly != typeof(object).Assembly
				&& !(t.Namespace ?? "").StartsWith("System");
		}

		// Assets (textures, materials, scriptable objects): a field-by-field copy.
		static Object CloneAsset(Object original) {
			Object copy = original.CloneMembers();
			copy.name = original.name + "(Clone)";
			return copy;
		}
	}
}
