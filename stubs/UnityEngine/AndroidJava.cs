// Stand-in for UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy, AndroidJNI helpers (Unity engine): there is
// no Android runtime, so calls do nothing and return defaults; each call is recorded (Calls) and logged, as OpenURL is.
using System;

namespace UnityEngine {
	public class AndroidJavaObject : IDisposable {
		public AndroidJavaObject(string className, params object[] args) { ClassName = className; }
		internal string ClassName { get; }

		// "Class.field.Method(arg, arg)" for each call made, in order.
		public static readonly System.Collections.Generic.List<string> Calls = new System.Collections.Generic.List<string>();

		public void Call(string methodName, params object[] args) { Record(methodName, args); }
		public T Call<T>(string methodName, params object[] args) { Record(methodName, args); return Plain<T>(methodName); }
		public void CallStatic(string methodName, params object[] args) { Record(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { Record(methodName, args); return Plain<T>(methodName); }
		public T Get<T>(string fieldName) { return Plain<T>(fieldName); }
		public void Set<T>(string fieldName, T val) { }
		public T GetStatic<T>(string fieldName) { return Plain<T>(fieldName); }
		public void SetStatic<T>(string fieldName, T val) { }
		public IntPtr GetRawObject() { return IntPtr.Zero; }
		public IntPtr GetRawClass() { return IntPtr.Zero; }
		public void Dispose() { }
		// A Java object answer is another plain object (so calls on it go on doing nothing); anything else the default.
		T Plain<T>(string name) {
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(ClassName + "." + name) : default(T);
		}

		void Record(string methodName, object[] args) {
			string call = ClassName + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")";
			lock (Calls) Calls.Add(call);
			Debug.Log("AndroidJava " + call);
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
