// Stand-in for UnityEngine.Profiler (Unity engine): memory figures from the .NET heap.
using System;

namespace UnityEngine {
	public static class Profiler {
		public static bool enabled { get; set; }
		public static uint usedHeapSize { get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); } }
		public static uint GetMonoUsedSize() { return usedHeapSize; }
		/// <summary>
		/// Heap size here equals used size; Unity reports the reserved heap.
		/// </summary>
		public static uint GetMonoHeapSize() { return usedHeapSize; }
		public static uint GetTotalAllocatedMemory() { return usedHeapSize; }
		public static void BeginSample(string name) { }
		public static void BeginSample(string name, Object targetObject) { }
		public static void EndSample() { }
	}
}
