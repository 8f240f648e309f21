// Stand-in for UnityEngine.LayerMask (Unity engine): layer names to numbers; the project's layer table is fixed here.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers, then the project's own user layer "Player" at 8 (the first user layer).
		static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int> {
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
			{ "Player", 8 },
		};

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m = default(LayerMask); m.m_Mask = intVal; return m; }

		// -1 when the name is not a layer, as in Unity.
		public static int NameToLayer(string layerName)
		{
			int layer;
			return layerName != null && s_Layers.TryGetValue(layerName, out layer) ? layer : -1;
		}

		public static string LayerToName(int layer)
		{
			foreach (KeyValuePair<string, int> kv in s_Layers) if (kv.Value == layer) return kv.Key;
			return "";
		}
	}
}
