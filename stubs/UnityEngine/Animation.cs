// Stand-in for UnityEngine.Animation and UnityEngine.AnimationState (Unity engine): play state and time advancing with
// simulated time (a clip that no prefab gave lasts AnimationClip.DefaultLength); no pose.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public sealed class Animation : Behaviour, IEnumerable {
		readonly List<AnimationState> m_States = new List<AnimationState>();

		AnimationClip m_Clip;
		// m_Clip is a stand-in for the prefab's default clip, not yet named; whether the component was last seen on.
		[NonSerialized] bool m_Unnamed, m_On;

		// The default clip; without prefab content, a clip of the default length, which takes the name of the first clip the code names.
		public AnimationClip clip {
			get { if (m_Clip == null) { m_Clip = new AnimationClip { name = "default" }; m_Unnamed = true; } return m_Clip; }
			set { m_Clip = value; m_Unnamed = false; }
		}
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public bool animatePhysics { get; set; }
		public AnimationCullingType cullingType { get; set; }
		public Bounds localBounds { get; set; }

		/// <summary>
		/// An unknown name makes and keeps a new state with a clip of the default length, where
		/// Unity gives null.
		/// </summary>
		public AnimationState this[string name] { get { return State(name, true); } }

		AnimationState State(string name, bool create) {
			if (name == null) return null;
			AnimationState s = m_States.FirstOrDefault(x => x.name == name);
			if (s == null && create && m_Unnamed && name != m_Clip.name) {
				AnimationState d = m_States.FirstOrDefault(x => x.clip == m_Clip);
				clip = new AnimationClip { name = name };
				if (d != null) { d.name = name; d.clip = m_Clip; s = d; }
			}
			if (s == null && create) {
				AnimationClip c = m_Clip != null && m_Clip.name == name ? m_Clip : new AnimationClip { name = name };
				s = new AnimationState(this, c, name);
				m_States.Add(s);
			}
			return s;
		}
		AnimationState DefaultState() { return State(clip.name, true); }

		public bool isPlaying { get { return m_States.Any(s => s.IsPlaying); } }
		public bool IsPlaying(string name) { AnimationState s = State(name, false); return s != null && s.IsPlaying; }

		public bool Play() { return Play(PlayMode.StopSameLayer); }
		public bool Play(PlayMode mode) { return Start(DefaultState(), mode); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode) { return Start(State(animation, true), mode); }
		bool Start(AnimationState s, PlayMode mode) {
			if (s == null) return false;
			foreach (AnimationState o in m_States)
				if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.Halt();
			s.Begin();
			return true;
		}
		/// <summary>
		/// fadeLength is ignored: the clip starts at once at full weight, with no fade as in Unity.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
		public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return PlayQueued(animation, queue); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue, PlayMode mode) { return PlayQueued(animation, queue, mode); }
		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers); }
		public AnimationState PlayQueued(string animation, QueueMode queue) { return PlayQueued(animation, queue, PlayMode.StopSameLayer); }
		/// <summary>
		/// Nothing is queued: the clip starts straight away and stops others by mode, where Unity
		/// waits for the playing clips to finish.
		/// </summary>
		public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode) {
			AnimationState s = State(animation, true);
			Start(s, mode);
			return s;
		}
		public void Blend(string animation) { Blend(animation, 1f, 0.3f); }
		public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }
		/// <summary>
		/// fadeLength is ignored: the weight jumps to targetWeight at once instead of fading there
		/// as in Unity.
		/// </summary>
		public void Blend(string animation, float targetWeight, float fadeLength) {
			AnimationState s = State(animation, true);
			s.weight = targetWeight;
			if (!s.IsPlaying) s.Begin();
		}

		public void Stop() { foreach (AnimationState s in m_States) s.Halt(); }
		public void Stop(string name) { State(name, false)?.Halt(); }
		public void Rewind() { foreach (AnimationState s in m_States) s.time = 0f; }
		public void Rewind(string name) { AnimationState s = State(name, false); if (s != null) s.time = 0f; }
		public void Sample() { }

		public void AddClip(AnimationClip clip, string newName) {
			if (clip == null) return;
			m_States.RemoveAll(s => s.name == newName);
			m_States.Add(new AnimationState(this, clip, newName));
		}
		/// <summary>
		/// The frame range and loop frame are ignored, so the clip is added whole.
		/// </summary>
		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName); }
		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame) { AddClip(clip, newName); }
		public void RemoveClip(string clipName) { m_States.RemoveAll(s => s.name == clipName); }
		public void RemoveClip(AnimationClip clip) { m_States.RemoveAll(s => s.clip == clip); }
		// A clip the prefab would have held: made with the default length when the name is new.
		public AnimationClip GetClip(string name) { return State(name, true)?.clip; }
		public int GetClipCount() { return m_States.Count; }
		public void SyncLayer(int layer) { }

		public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }

		// As in Unity, the default clip plays when the component comes on (its object active) if playAutomatically.
		internal void Sync() {
			bool on = m_Enabled && !m_Destroyed && m_GameObject.activeInHierarchy;
			if (on && !m_On && playAutomatically) Play();
			m_On = on;
		}
	}

	public sealed class AnimationState {
		readonly Animation m_Owner;
		bool m_Playing;
		float m_Time, m_Stamp;
		WrapMode m_WrapMode;

		internal AnimationState(Animation owner, AnimationClip clip, string name) {
			m_Owner = owner;
			this.clip = clip;
			this.name = name;
			m_WrapMode = clip.wrapMode;
		}

		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public float length { get { return clip.length; } }
		public float speed { get { return m_Speed; } set { Advance(); m_Speed = value; } }
		float m_Speed = 1f;
		public float weight { get; set; } = 1f;
		public int layer { get; set; }
		public WrapMode wrapMode { get { return m_WrapMode; } set { Advance(); m_WrapMode = value; } }
		public bool enabled {
			get { Advance(); return m_Playing; }
			set { Advance(); m_Playing = value; m_Stamp = Time.time; }
		}
		public float time {
			get { Advance(); return m_Time; }
			set { Advance(); m_Time = value; }
		}
		public float normalizedTime {
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}
		public float normalizedSpeed {
			get { return length > 0f ? speed / length : 0f; }
			set { speed = value * length; }
		}
		public void AddMixingTransform(Transform mix) { }
		public void AddMixingTransform(Transform mix, bool recursive) { }
		public void RemoveMixingTransform(Transform mix) { }

		internal bool IsPlaying { get { Advance(); return m_Playing; } }
		internal void Begin() { m_Playing = true; m_Time = m_Speed < 0f ? length : 0f; m_Stamp = Time.time; weight = 1f; }
		internal void Halt() { Advance(); m_Playing = false; m_Time = 0f; }

		WrapMode Mode { get { return m_WrapMode != WrapMode.Default ? m_WrapMode : m_Owner.wrapMode; } }

		// Moves the time on by the simulated time since the last look; a clip that does not loop stops at its end.
		void Advance() {
			float now = Time.time;
			if (!m_Playing) { m_Stamp = now; return; }
			m_Time += (now - m_Stamp) * m_Speed;
			m_Stamp = now;
			WrapMode mode = Mode;
			if (mode == WrapMode.Loop || mode == WrapMode.PingPong) return;
			bool ended = m_Speed >= 0f ? m_Time >= length : m_Time <= 0f;
			if (!ended) return;
			if (mode == WrapMode.ClampForever) { m_Time = m_Speed >= 0f ? length : 0f; return; }
			m_Playing = false;
			m_Time = 0f;
		}
	}
}
