// Stand-in for UnityEngine.AudioSource and UnityEngine.AudioListener (Unity engine): play state and time advancing with
// simulated time, silent.
namespace UnityEngine {
	public sealed class AudioSource : Behaviour, IDumpable {
		[System.NonSerialized] bool m_Playing;
		[System.NonSerialized] float m_Time, m_Stamp;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool ignoreListenerVolume { get; set; }
		public bool ignoreListenerPause { get; set; }
		public bool bypassEffects { get; set; }
		public int priority { get; set; } = 128;
		public float panLevel { get; set; } = 1f;
		public float pan { get; set; }
		public float spread { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;

		public bool isPlaying { get { Advance(); return m_Playing; } }
		public float time {
			get { Advance(); return m_Time; }
			set { Advance(); m_Time = value; }
		}
		public int timeSamples {
			get { return clip == null ? 0 : (int)(time * clip.frequency); }
			set { if (clip != null) time = (float)value / clip.frequency; }
		}

		public void Play() { m_Playing = clip != null; m_Time = 0f; m_Stamp = Time.time; }
		public void Play(ulong delay) { Play(); }
		/// <summary>
		/// The delay is ignored: playback and time start at once here, while Unity starts the clip
		/// only after the delay.
		/// </summary>
		public void PlayDelayed(float delay) { Play(); }
		public void PlayScheduled(double time) { Play(); }
		/// <summary>
		/// PlayOneShot does nothing in this stub, while Unity plays the clip once on this source.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { m_Playing = false; m_Time = 0f; }
		public void Pause() { Advance(); m_Playing = false; }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }

		// In Player.Dump: the clip that plays and its volume.
		public string DumpText() {
			return isPlaying && clip != null ? "playing " + clip.name + " vol=" + volume.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : null;
		}

		void Advance() {
			float now = Time.time;
			if (m_Playing && clip != null) {
				m_Time += (now - m_Stamp) * pitch;
				float len = clip.length;
				if (m_Time >= len) {
					if (loop && len > 0f) m_Time %= len;
					else { m_Playing = false; m_Time = 0f; }
				}
			}
			m_Stamp = now;
		}
	}

	public sealed class AudioListener : Behaviour {
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

}
