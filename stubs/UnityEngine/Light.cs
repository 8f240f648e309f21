// Stand-in for UnityEngine.Light and UnityEngine.GUIText (Unity engine): settings only.
namespace UnityEngine {
	public sealed class Light : Behaviour {
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public int cullingMask { get; set; } = -1;
	}


	public sealed class GUIText : Behaviour, IDumpable {
		public string text { get; set; } = "";
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public int fontSize { get; set; }
		public Vector2 pixelOffset { get; set; }
		public Material material { get; set; }
		public string DumpText() { return text; }
	}
}
