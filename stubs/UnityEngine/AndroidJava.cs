// Stand-in for UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy, AndroidJNI helpers (Unity engine): there is
// no Android runtime, so calls return defaults; each call is recorded in Calls and printed ("[java] Class.method(args)").
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class AndroidJavaObject : IDisposable {
		public AndroidJavaObject(string className, params object[] args) { ClassName = className; }
		internal string ClassName { get; }

		// The calls made so far, as printed.
		public static readonly List<string> Calls = new List<string>();

		public void Call(string methodName, params object[] args) { Record(methodName, args); }
		public T Call<T>(string methodName, params object[] args) { Record(methodName, args); return Plain<T>(methodName); }
		public void CallStatic(string methodName, params object[] args) { Record(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { Record(methodName, args); return Plain<T>(methodName); }
		public T Get<T>(string fieldName) { return Plain<T>(ClassName + "." + fieldName); }
		public void Set<T>(string fieldName, T val) { }
		public T GetStatic<T>(string fieldName) { return Plain<T>(ClassName + "." + fieldName); }
		public void SetStatic<T>(string fieldName, T val) { }
		public IntPtr GetRawObject() { return IntPtr.Zero; }
		public IntPtr GetRawClass() { return IntPtr.Zero; }
		public void Dispose() { }
		void Record(string methodName, object[] args) {
			string call = ClassName + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")";
			lock (Calls) Calls.Add(call);
			Debug.Log("[java] " + call);
		}
		// A Java object answer is another plain object (so calls on it go on doing nothing); anything else the default.
		static T Plain<T>(string name) {
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name) : default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(className) { }
	}

	public class AndroidJavaProxy {
		public readonly string javaInterface;
		public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }
		public virtual AndroidJavaObject Invoke(string methodName, object[] args) { return null; }
	}

	public sealed class AndroidJavaException : Exception {
		public AndroidJavaException(string message) : base(message) { }
	}
}
