// Stand-in for UnityEngine.GUIText (Unity engine): a text whose value Player.Dump shows.
namespace UnityEngine {
	/// <summary>
	/// Holds values only, where Unity draws this text on screen.
	/// </summary>
	public sealed class GUIText : Behaviour, IDumpable {
		public string text { get; set; } = "";
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public int fontSize { get; set; }
		public Vector2 pixelOffset { get; set; }
		public Material material { get; set; }
		public string DumpText() { return text; }
	}
}
