// Stand-in for UnityEngine.Handheld (Unity engine): device calls that do nothing here.
namespace UnityEngine {
	public static class Handheld {
		static int s_Style = -1;
		public static bool use32BitDisplayBuffer { get; set; } = true;
		public static void Vibrate() { }
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { s_Style = (int)style; }
		public static int GetActivityIndicatorStyle() { return s_Style; }
		public static void StartActivityIndicator() { }
		public static void StopActivityIndicator() { }
		/// <summary>
		/// No movie plays here; Unity shows it full screen.
		/// </summary>
		public static bool PlayFullScreenMovie(string path) { return true; }
	}
}
