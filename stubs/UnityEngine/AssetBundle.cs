// Stand-in for UnityEngine.AssetBundle and UnityEngine.AssetBundleRequest (Unity engine): bundles whose assets are the
// placeholders Resources gives for the same names.
using System;

namespace UnityEngine {
	public sealed class AssetBundle : Object {
		internal AssetBundle(string url) { name = url ?? ""; }

		public Object mainAsset { get { return Load(LastPart(name)); } }
		/// <summary>
		/// Contains gives true for any name in this stub, where Unity gives false for an asset the
		/// bundle lacks.
		/// </summary>
		public bool Contains(string assetName) { return true; }
		public Object Load(string assetName) { return Resources.Load(assetName); }
		public Object Load(string assetName, Type type) { return Resources.Load(assetName, type); }
		public Object LoadAsset(string assetName, Type type) { return Resources.Load(assetName, type); }
		public T LoadAsset<T>(string assetName) where T : Object { return Resources.Load(assetName, typeof(T)) as T; }
		public AssetBundleRequest LoadAsync(string assetName, Type type) { return new AssetBundleRequest(Load(assetName, type)); }
		public AssetBundleRequest LoadAssetAsync(string assetName, Type type) { return LoadAsync(assetName, type); }
		/// <summary>
		/// LoadAll gives an empty array here, while Unity gives every asset in the bundle.
		/// </summary>
		public Object[] LoadAll() { return new Object[0]; }
		public Object[] LoadAll(Type type) { return new Object[0]; }
		public void Unload(bool unloadAllLoadedObjects) { m_Destroyed = true; }

		public static AssetBundle CreateFromMemoryImmediate(byte[] binary) { return new AssetBundle("memory"); }
		public static AssetBundle CreateFromFile(string path) { return new AssetBundle(path); }

		static string LastPart(string path) {
			int i = path.LastIndexOfAny(new[] { '/', '\\' });
			string s = i < 0 ? path : path.Substring(i + 1);
			int q = s.IndexOfAny(new[] { '?', '.' });
			return q < 0 ? s : s.Substring(0, q);
		}
	}

	public sealed class AssetBundleRequest : AsyncOperation {
		readonly Object m_Asset;
		internal AssetBundleRequest(Object asset) { m_Asset = asset; m_Done = true; }
		public Object asset { get { return m_Asset; } }
		public Object[] allAssets { get { return m_Asset == null ? new Object[0] : new[] { m_Asset }; } }
	}
}
