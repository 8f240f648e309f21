// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer and LineRenderer (Unity engine): materials and flags, no drawing.
namespace UnityEngine {
	public class Renderer : Component, IDumpable {
		Material[] m_Materials = new Material[0];
		[System.NonSerialized] bool m_Instanced;

		public bool enabled { get; set; } = true;
		/// <summary>
		/// True whenever enabled on an active object; Unity's isVisible means some camera sees the
		/// renderer.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int lightmapIndex { get; set; } = -1;
		// The model's art is a blank placeholder: a unit box at the object, scaled by its transform.
		public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		public Material sharedMaterial {
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}
		public Material[] sharedMaterials {
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; }
		}
		// Unity gives this renderer its own copies of its materials on first use.
		public Material material {
			get { Instance(); if (m_Materials.Length == 0) m_Materials = new[] { new Material((Shader)null) }; return m_Materials[0]; }
			set { sharedMaterial = value; m_Instanced = true; }
		}
		public Material[] materials {
			get { Instance(); return (Material[])m_Materials.Clone(); }
			set { sharedMaterials = value; m_Instanced = true; }
		}
		// The screen as text: the texture and the colour given to its material.
		public string DumpText() {
			Material m = m_Materials.Length > 0 ? m_Materials[0] : null;
			if (m == null) return null;
			string s = m.mainTexture != null ? "texture " + m.mainTexture.name : null;
			if (m.m_Props.ContainsKey("_Color")) s = (s == null ? "" : s + " ") + "color " + m.color;
			return s;
		}
		void Instance() {
			if (m_Instanced) return;
			m_Instanced = true;
			for (int i = 0; i < m_Materials.Length; i++)
				if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer {
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public bool updateWhenOffscreen { get; set; }
		public Bounds localBounds { get; set; }
		public void BakeMesh(Mesh mesh) { }
	}

	public sealed class LineRenderer : Renderer {
		Vector3[] m_Positions = new Vector3[0];
		public bool useWorldSpace { get; set; } = true;
		public void SetVertexCount(int count) { System.Array.Resize(ref m_Positions, System.Math.Max(0, count)); }
		public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position; }
		/// <summary>
		/// SetWidth and SetColors keep nothing, so the line has no width or colours to read back;
		/// Unity applies them to the drawn line.
		/// </summary>
		public void SetWidth(float start, float end) { }
		public void SetColors(Color start, Color end) { }
	}
}
