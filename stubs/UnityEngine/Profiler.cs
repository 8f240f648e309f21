// Stand-in for UnityEngine.Profiler and UnityEngine.StackTraceUtility (Unity engine).
using System;
using System.Diagnostics;

namespace UnityEngine {
	public static class Profiler {
		public static bool enabled { get; set; }
		public static uint usedHeapSize { get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); } }
		public static uint GetMonoUsedSize() { return usedHeapSize; }
		public static uint GetMonoHeapSize() { return usedHeapSize; }
		public static uint GetTotalAllocatedMemory() { return usedHeapSize; }
		public static void BeginSample(string name) { }
		public static void BeginSample(string name, Object targetObject) { }
		public static void EndSample() { }
	}

	public static class StackTraceUtility {
		public static string ExtractStackTrace() { return new StackTrace(1, true).ToString(); }
		public static string ExtractStringFromException(object exception) { return exception?.ToString() ?? ""; }
	}
}
