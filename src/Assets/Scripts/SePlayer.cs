/*
 * Plays sounds by name, each on a new child GameObject with its own AudioSource, and tracks them
 * in a list. play() builds the source, scales its volume by the user SE or voice setting, and
 * starts it unless everything is paused. Update() drops entries whose source was destroyed and
 * destroys non-looping sounds that have stopped. The pause flags keep paused sources out of that
 * cleanup, and the volume setters reapply the user scale to every live source.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays sound effects and voices by name, each on its own AudioSource under this object.
/// SE clips come from Resources (Sound/SE/&lt;name&gt;), voices from the Voice bundles.
/// </summary>
public class SePlayer : MonoBehaviour {
	private const string SEPath = "Sound/SE/";
	private const string VoiceBundlePath = "Bundle/Voice";

	/// <summary>
	/// volume is the caller's volume before the user scale, kept so applyVolumes can rescale it
	/// later; paused marks sources that Update must not clean up.
	/// </summary>
	private class Sound {
		public string name;
		public AudioSource source;
		public float volume;
		public bool isVoice;
		public bool paused;
	}

	private List<Sound> _sounds = new List<Sound>();
	private float _userSEVolume = 1.0f;
	private float _userVoiceVolume = 1.0f;
	private bool _pausedAll = false;

	void Update() {
		// forget the sounds that ended or whose object was destroyed
		for (int i = _sounds.Count - 1; i >= 0; i--) {
			// Walking backwards keeps the remaining indexes valid while entries are removed.
			Sound s = _sounds[i];
			if (s.source == null) {
				_sounds.RemoveAt(i);
			} else if (!s.paused && !s.source.loop && !s.source.isPlaying) {
				// A paused source also reports not playing, so only sounds that are neither
				// looping nor paused are treated as finished here.
				Destroy(s.source.gameObject);
				_sounds.RemoveAt(i);
			}
		}
	}

	#region SE
	public void PlaySE(string name) {
		PlaySE(name, Vector3.zero, 1.0f, false, 1.0f);
	}

	public void PlaySE(string name, float volume, bool loop = false, float pitch = 1.0f) {
		PlaySE(name, Vector3.zero, volume, loop, pitch);
	}

	public void PlaySE(string name, Vector3 pos, float volume = 1.0f, bool loop = false, float pitch = 1.0f) {
		if (string.IsNullOrEmpty(name)) {
			return;
		}
		AudioClip clip = Resources.Load(SEPath + name, typeof(AudioClip)) as AudioClip;
		play(name, clip, pos, volume, loop, pitch, false);
	}

	// Source of a playing sound effect (the caller may stop and destroy it)
	public AudioSource GetSESource(string name) {
		// Searches newest first, so when several sounds share a name the latest one is returned;
		// voices are skipped.
		for (int i = _sounds.Count - 1; i >= 0; i--) {
			Sound s = _sounds[i];
			if (s.name == name && !s.isVoice && s.source != null) {
				return s.source;
			}
		}
		return null;
	}
	#endregion

	#region voice
	// Plays a voice loaded from the Voice bundles; returns its source, or null when the clip is not loaded
	public AudioSource PlayVoice(string name, Vector3 pos, float volume = 1.0f, float pitch = 1.0f) {
		if (string.IsNullOrEmpty(name)) {
			return null;
		}
		// The clip must already be held by the bundle manager; nothing is loaded here, and a
		// missing clip plays nothing.
		AudioClip clip = AssetBundleManager.Get().GetObject(typeof(AudioClip), name, VoiceBundlePath) as AudioClip;
		if (clip == null) {
			return null;
		}
		return play(name, clip, pos, volume, false, pitch, true);
	}
	#endregion

	#region control
	public void Stop(string name) {
		for (int i = _sounds.Count - 1; i >= 0; i--) {
			Sound s = _sounds[i];
			// Matches SE and voices alike, stopping every sound with that name.
			if (s.name == name) {
				removeAt(i);
			}
		}
	}

	public void StopAll() {
		for (int i = _sounds.Count - 1; i >= 0; i--) {
			removeAt(i);
		}
		_pausedAll = false;
	}

	public void PauseAll() {
		_pausedAll = true;
		foreach (Sound s in _sounds) {
			// Only sources playing at this moment are paused and marked; stopped ones stay
			// eligible for Update's cleanup.
			if (s.source != null && s.source.isPlaying) {
				s.source.Pause();
				s.paused = true;
			}
		}
	}

	public void ResumeAll() {
		_pausedAll = false;
		foreach (Sound s in _sounds) {
			if (s.source != null && s.paused) {
				s.source.Play();
			}
			// The flag is cleared on every entry, so a sound that has ended can be cleaned up by
			// Update again.
			s.paused = false;
		}
	}
	#endregion

	#region volume
	public void SetUserSEVolume(float volume) {
		_userSEVolume = Mathf.Clamp01(volume);
		applyVolumes();
	}

	public void SetUserVoiceVolume(float volume) {
		_userVoiceVolume = Mathf.Clamp01(volume);
		applyVolumes();
	}

	public float GetUserVoiceVolume() {
		return _userVoiceVolume;
	}
	#endregion

	private AudioSource play(string name, AudioClip clip, Vector3 pos, float volume, bool loop, float pitch, bool isVoice) {
		GameObject go = new GameObject(name);
		go.transform.parent = transform;
		go.transform.position = pos;

		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = clip;
		source.loop = loop;
		source.pitch = pitch;
		// Example: a volume of 0.5 with a user SE volume of 0.8 gives 0.4.
		source.volume = volume * (isVoice ? _userVoiceVolume : _userSEVolume);

		Sound s = new Sound();
		s.name = name;
		s.source = source;
		s.volume = volume;
		s.isVoice = isVoice;
		// A sound started during PauseAll is created paused and does not play; ResumeAll starts it
		// because its paused flag is set.
		s.paused = _pausedAll;
		_sounds.Add(s);

		if (!_pausedAll) {
			source.Play();
		}
		return source;
	}

	private void applyVolumes() {
		foreach (Sound s in _sounds) {
			if (s.source != null) {
				s.source.volume = s.volume * (s.isVoice ? _userVoiceVolume : _userSEVolume);
			}
		}
	}

	private void removeAt(int index) {
		Sound s = _sounds[index];
		_sounds.RemoveAt(index);
		if (s.source != null) {
			s.source.Stop();
			Destroy(s.source.gameObject);
		}
	}
}
