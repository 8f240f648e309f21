// Stand-in for UnityEngine.Camera (Unity engine): the cameras in the scene and simple screen/world conversions, no rendering.
using System.Linq;

namespace UnityEngine {
	public sealed class Camera : Behaviour {
		public float orthographicSize { get; set; } = 1f;
		public bool orthographic { get; set; } = true;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public int eventMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public Rect pixelRect {
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public float pixelWidth { get { return rect.width * Screen.width; } }
		public float pixelHeight { get { return rect.height * Screen.height; } }
		/// <summary>
		/// Setting aspect is ignored here and it keeps following the pixel size, while Unity keeps
		/// a set aspect until ResetAspect.
		/// </summary>
		public float aspect { get { return pixelHeight == 0f ? 1f : pixelWidth / pixelHeight; } set { } }
		public RenderTexture targetTexture { get; set; }
		public bool useOcclusionCulling { get; set; }
		public bool hdr { get; set; }

		public static Camera main { get { return allCameras.FirstOrDefault(c => c.gameObject.tag == "MainCamera"); } }
		public static Camera current { get { return main; } }
		public static Camera[] allCameras {
			get {
				return Scene.AllObjects().Where(g => g.activeInHierarchy)
					.SelectMany(g => g.GetComponents<Camera>()).Where(c => c.enabled).ToArray();
			}
		}
		public static int allCamerasCount { get { return allCameras.Length; } }

		// Orthographic view: the screen's height spans 2 * orthographicSize world units around the camera position, along its axes.
		float UnitsPerPixel { get { return pixelHeight == 0f ? 1f : 2f * orthographicSize / pixelHeight; } }
		/// <summary>
		/// The mapping here is orthographic even when orthographic is false, and fieldOfView is not
		/// used; Unity maps through the field of view for a perspective camera.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			Vector3 c = transform.position;
			float u = UnitsPerPixel;
			return c + transform.rotation * new Vector3((p.x - pixelWidth * 0.5f - rect.x * Screen.width) * u, (p.y - pixelHeight * 0.5f - rect.y * Screen.height) * u, p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 d = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float u = UnitsPerPixel;
			return new Vector3(d.x / u + pixelWidth * 0.5f + rect.x * Screen.width, d.y / u + pixelHeight * 0.5f + rect.y * Screen.height, d.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
		public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(p.x * Screen.width, p.y * Screen.height, p.z); }
		public Vector3 WorldToViewportPoint(Vector3 p) { return ScreenToViewportPoint(WorldToScreenPoint(p)); }
		public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(ViewportToScreenPoint(p)); }
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0f)), transform.forward); }
		public Ray ViewportPointToRay(Vector3 p) { return ScreenPointToRay(ViewportToScreenPoint(p)); }
		public void Render() { }
		public void ResetAspect() { }
	}

}
