// Stand-in for UnityEngine.Time (Unity engine): simulated time; each frame lasts 1 / Application.targetFrameRate (30 when unset).
namespace UnityEngine {
	public static class Time {
		static double s_Time, s_Unscaled, s_FixedTime;
		static bool s_InFixedStep;
		static float s_Delta, s_UnscaledDelta;
		static int s_Frame;
		internal static double s_LevelLoadTime;
		static float s_TimeScale = 1f;

		// Inside FixedUpdate, as in Unity, time is the fixed step's and deltaTime is fixedDeltaTime.
		public static float time { get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); } }
		public static float deltaTime { get { return s_InFixedStep ? fixedDeltaTime : s_Delta; } }
		public static float unscaledTime { get { return (float)s_Unscaled; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }
		public static float smoothDeltaTime { get { return s_Delta; } }
		public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
		public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelLoadTime); } }
		public static float fixedTime { get { return (float)s_FixedTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get { return s_Frame; } }
		public static int renderedFrameCount { get { return s_Frame; } }
		public static float timeScale {
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		// One frame's length in seconds.
		internal static float FrameLength {
			get { int fps = Application.targetFrameRate; return 1f / (fps <= 0 ? 30 : fps); }
		}

		internal static void Advance() {
			s_Frame++;
			s_UnscaledDelta = FrameLength;
			s_Delta = s_UnscaledDelta * s_TimeScale;
			int fps = Application.targetFrameRate;
			double exact = 1.0 / (fps <= 0 ? 30 : fps);
			s_Unscaled += exact;
			s_Time += exact * s_TimeScale;
		}

		// Enters the next fixed step once scaled time has reached it (so none while timeScale is 0); false when time is caught up.
		internal static bool NextFixedStep() {
			s_InFixedStep = s_FixedTime + fixedDeltaTime <= s_Time + 1e-6;
			if (s_InFixedStep) s_FixedTime += fixedDeltaTime;
			return s_InFixedStep;
		}

		internal static void MarkLevelLoad() { s_LevelLoadTime = s_Time; }

		internal static void Reset() {
			s_Time = s_Unscaled = s_LevelLoadTime = s_FixedTime = 0.0;
			s_InFixedStep = false;
			s_Delta = s_UnscaledDelta = 0f;
			s_Frame = 0;
			s_TimeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
