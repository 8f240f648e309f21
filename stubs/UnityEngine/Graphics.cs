// Stand-in for UnityEngine.Graphics (Unity engine): no drawing happens.
namespace UnityEngine {
	/// <summary>
	/// Every call here does nothing, while Unity draws or copies pixels.
	/// </summary>
	public static class Graphics {
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
		public static void Blit(Texture source, Material mat) { }
		public static void Blit(Texture source, Material mat, int pass) { }
		public static void DrawTexture(Rect screenRect, Texture texture) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
	}
}
