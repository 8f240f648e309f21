// Stand-in for UnityEngine.StackTraceUtility (Unity engine).
using System.Diagnostics;

namespace UnityEngine {
	public static class StackTraceUtility {
		/// <summary>
		/// Gives .NET's stack trace text, not Unity's format.
		/// </summary>
		public static string ExtractStackTrace() { return new StackTrace(1, true).ToString(); }
		public static string ExtractStringFromException(object exception) { return exception?.ToString() ?? ""; }
	}
}
