// Stand-in for UnityEngine.Light (Unity engine): settings only.
namespace UnityEngine {
	public sealed class Light : Behaviour {
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public int cullingMask { get; set; } = -1;
	}
}
