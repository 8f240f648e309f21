// Stand-in for UnityEngine.AnimationClip and UnityEngine.AnimationEvent (Unity engine): a named clip with a length; no curves.
using System.Collections.Generic;

namespace UnityEngine {
	public class AnimationClip : Object {
		// Length of the clips that no prefab content gives.
		internal const float DefaultLength = 1f;
		readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
		// Lengths of clips that the prefabs held, by name, as the host registers them.
		internal static readonly Dictionary<string, float> s_Lengths = new Dictionary<string, float>();
		float? m_Length;

		public float length { get { return m_Length ?? (name != null && s_Lengths.TryGetValue(name, out float l) ? l : DefaultLength); } set { m_Length = value; } }
		public float frameRate { get; set; } = 30f;
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; } = true;
		public Bounds localBounds { get; set; }
		public AnimationEvent[] events {
			get { return m_Events.ToArray(); }
			set { m_Events.Clear(); if (value != null) m_Events.AddRange(value); }
		}

		public void AddEvent(AnimationEvent evt) { if (evt != null) m_Events.Add(evt); }
		public void ClearCurves() { }
		public void EnsureQuaternionContinuity() { }
	}

	public sealed class AnimationEvent {
		public string functionName { get; set; } = "";
		public string stringParameter { get; set; } = "";
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
		public float time { get; set; }
		public SendMessageOptions messageOptions { get; set; }
	}
}
