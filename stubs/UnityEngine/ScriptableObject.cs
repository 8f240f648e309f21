// Stand-in for UnityEngine.ScriptableObject (Unity engine): a data object outside the scene.
using System;
using System.Reflection;

namespace UnityEngine {
	public class ScriptableObject : Object {
		public ScriptableObject() { }

		public static ScriptableObject CreateInstance(string className) {
			Type t = TypeFinder.Find(className);
			return t == null ? null : CreateInstance(t);
		}
		public static ScriptableObject CreateInstance(Type type) {
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			MethodInfo awake = Messages.FindMethod(type, "Awake", null, false);
			if (awake != null) Messages.Invoke(awake, so, null, false);
			MethodInfo enable = Messages.FindMethod(type, "OnEnable", null, false);
			if (enable != null) Messages.Invoke(enable, so, null, false);
			return so;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
