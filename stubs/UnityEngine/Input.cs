// Stand-in for UnityEngine.Input (Unity engine): keys pressed by the host or a test (Input.PressKey) for the next frame,
// a mouse and touches that nothing presses, and a still gyroscope.
using System.Collections.Generic;

namespace UnityEngine {
	public static class Input {
		static readonly HashSet<KeyCode> s_Queued = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		static readonly Gyroscope s_Gyro = new Gyroscope();

		// Presses a key for the next frame (down that frame, up the frame after).
		public static void PressKey(KeyCode key) { lock (s_Queued) s_Queued.Add(key); }

		internal static void BeginFrame() {
			s_Up.Clear();
			s_Up.UnionWith(s_Held);
			s_Held.Clear();
			s_Down.Clear();
			lock (s_Queued) { s_Down.UnionWith(s_Queued); s_Queued.Clear(); }
			s_Held.UnionWith(s_Down);
			s_Up.ExceptWith(s_Held);
		}
		internal static void EndFrame() { }
		internal static void Reset() {
			lock (s_Queued) s_Queued.Clear();
			s_Down.Clear(); s_Held.Clear(); s_Up.Clear();
		}

		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static bool GetKeyDown(string name) { return TryKey(name, out KeyCode k) && GetKeyDown(k); }
		public static bool GetKey(string name) { return TryKey(name, out KeyCode k) && GetKey(k); }
		public static bool GetKeyUp(string name) { return TryKey(name, out KeyCode k) && GetKeyUp(k); }
		static bool TryKey(string name, out KeyCode k) { return System.Enum.TryParse(name, true, out k); }
		/// <summary>
		/// Buttons and axes of any name read as released and zero here; Unity throws an
		/// ArgumentException for a name not set up in the Input Manager.
		/// </summary>
		public static bool GetButton(string buttonName) { return false; }
		public static bool GetButtonDown(string buttonName) { return false; }
		public static bool GetButtonUp(string buttonName) { return false; }
		public static float GetAxis(string axisName) { return 0f; }
		public static float GetAxisRaw(string axisName) { return 0f; }
		public static bool anyKey { get { return s_Held.Count > 0; } }
		public static bool anyKeyDown { get { return s_Down.Count > 0; } }
		/// <summary>
		/// inputString stays empty even for keys given by PressKey, while in Unity it holds the
		/// characters typed this frame.
		/// </summary>
		public static string inputString { get { return ""; } }

		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		/// <summary>
		/// mousePosition can be set here, unlike Unity's read-only one.
		/// </summary>
		public static Vector3 mousePosition { get; set; }
		public static bool mousePresent { get { return false; } }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static Touch GetTouch(int index) { throw new System.ArgumentOutOfRangeException(nameof(index), "Index out of bounds."); }
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static Vector3 acceleration { get { return new Vector3(0f, 0f, -1f); } }
		public static Gyroscope gyro { get { return s_Gyro; } }
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }
		public static bool compensateSensors { get; set; } = true;
		public static string compositionString { get { return ""; } }
		public static Vector2 compositionCursorPos { get; set; }
		public static void ResetInputAxes() { }
	}

	// Stand-in for UnityEngine.Touch (Unity engine).
	public struct Touch {
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	// Stand-in for UnityEngine.Gyroscope (Unity engine): a device lying still.
	public sealed class Gyroscope {
		public bool enabled { get; set; }
		public float updateInterval { get; set; } = 0.0167f;
		public Vector3 rotationRate { get { return Vector3.zero; } }
		public Vector3 rotationRateUnbiased { get { return Vector3.zero; } }
		public Vector3 gravity { get { return new Vector3(0f, 0f, -1f); } }
		public Vector3 userAcceleration { get { return Vector3.zero; } }
		public Quaternion attitude { get { return Quaternion.identity; } }
	}

}
