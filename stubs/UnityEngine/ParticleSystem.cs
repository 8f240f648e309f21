// Stand-in for UnityEngine.ParticleSystem (Unity engine): play state over simulated time (duration 1 s, not looping), no particles.
namespace UnityEngine {
	public sealed class ParticleSystem : Component {
		[System.NonSerialized] bool m_Playing, m_Paused;
		[System.NonSerialized] float m_Start;

		public float duration { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public float startRotation { get; set; }
		public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);
		public float playbackSpeed { get; set; } = 1f;
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;
		public float gravityModifier { get; set; }
		public int maxParticles { get; set; } = 1000;
		/// <summary>
		/// Always 0; Clear, Emit and Simulate below do nothing, since no particles exist, whereas
		/// Unity's Emit spawns particles and Simulate advances them.
		/// </summary>
		public int particleCount { get { return 0; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		float Elapsed { get { return (Time.time - m_Start) * playbackSpeed; } }
		public float time { get { return m_Playing ? Elapsed : 0f; } set { m_Start = Time.time - value; } }
		public bool isPlaying {
			get {
				// Unity stops once the last particle dies; here that is estimated as delay plus
				// duration plus one lifetime, 2 s at the defaults.
				if (m_Playing && !loop && Elapsed >= startDelay + duration + startLifetime) m_Playing = false;
				return m_Playing && !m_Paused;
			}
		}
		public bool isStopped { get { return !isPlaying && !m_Paused; } }
		public bool isPaused { get { return m_Paused; } }
		public bool IsAlive() { return isPlaying; }
		public bool IsAlive(bool withChildren) { return isPlaying; }

		public void Play() { Play(true); }
		public void Play(bool withChildren) {
			if (!m_Paused) m_Start = Time.time;
			m_Playing = true; m_Paused = false;
			if (withChildren) foreach (ParticleSystem p in Children()) p.Play(false);
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) {
			m_Playing = m_Paused = false;
			if (withChildren) foreach (ParticleSystem p in Children()) p.Stop(false);
		}
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) {
			m_Paused = m_Playing;
			if (withChildren) foreach (ParticleSystem p in Children()) p.Pause(false);
		}
		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Emit(int count) { }
		public void Simulate(float t) { }
		public void Simulate(float t, bool withChildren) { }
		public void Simulate(float t, bool withChildren, bool restart) { }

		ParticleSystem[] Children() {
			var all = GetComponentsInChildren<ParticleSystem>(true);
			return System.Array.FindAll(all, p => p != this);
		}
	}

}
