// Stand-in for UnityEngine.Mesh and UnityEngine.MeshFilter (Unity engine): vertex data kept as given.
namespace UnityEngine {
	public sealed class Mesh : Object {
		int[] m_Triangles = new int[0];

		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public int[] triangles { get { return m_Triangles; } set { m_Triangles = value ?? new int[0]; } }
		public int vertexCount { get { return vertices.Length; } }
		public int subMeshCount { get; set; } = 1;
		public Bounds bounds { get; set; }
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; m_Triangles = new int[0]; }
		public void Clear(bool keepVertexLayout) { Clear(); }
		/// <summary>
		/// Both recalculations do nothing, so bounds and normals keep what was assigned; Unity
		/// computes them from the vertices and triangles.
		/// </summary>
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }
		public void Optimize() { }
		public void MarkDynamic() { }
		public int[] GetTriangles(int submesh) { return m_Triangles; }
		public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; }
	}

	public sealed class MeshFilter : Component {
		Mesh m_Mesh;
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
		public Mesh mesh { get { return m_Mesh ?? (m_Mesh = new Mesh()); } set { m_Mesh = value; } }
	}
}
