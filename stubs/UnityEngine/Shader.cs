// Stand-in for UnityEngine.Shader (Unity engine): one named shader object per name.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Shader : Object {
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name) {
			if (name == null) return null;
			lock (s_Shaders) {
				// Unknown names still give a shader here, unlike Unity, which returns null.
				if (!s_Shaders.TryGetValue(name, out Shader s)) s_Shaders[name] = s = new Shader { name = name };
				return s;
			}
		}
		public static int PropertyToID(string name) { return name == null ? 0 : name.GetHashCode(); }
		public static void WarmupAllShaders() { }
		public bool isSupported { get { return true; } }
		public int renderQueue { get { return 2000; } }
	}
}
