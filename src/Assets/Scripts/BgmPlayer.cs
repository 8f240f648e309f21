using UnityEngine;

/// <summary>
/// Plays the background music by name (clips from Resources, Sound/BGM/&lt;name&gt;), with an optional
/// intro before the loop, fades and the user's volume.
/// </summary>
public class BgmPlayer : MonoBehaviour {
	private const string BGMPath = "Sound/BGM/";

	private AudioSource _source = null;
	private string _playName = null;		// the looping part
	private string _introName = null;		// intro still playing, or null
	private float _volume = 1.0f;			// volume asked by the caller
	private float _userVolume = 1.0f;
	private float _fade = 1.0f;
	private float _fadeFrom = 1.0f;
	private float _fadeTo = 1.0f;
	private float _fadeTime = 0.0f;
	private float _fadeElapsed = 0.0f;
	private bool _stopAfterFade = false;

	void Update() {
		if (_source == null) {
			return;
		}

		if (_fadeTime > 0.0f) {
			_fadeElapsed += Time.deltaTime;
			float t = Mathf.Clamp01(_fadeElapsed / _fadeTime);
			_fade = Mathf.Lerp(_fadeFrom, _fadeTo, t);
			if (t >= 1.0f) {
				_fadeTime = 0.0f;
				if (_stopAfterFade) {
					Stop();
					return;
				}
			}
			applyVolume();
		}

		// intro ended: go on with the loop
		if (_introName != null && !_source.isPlaying) {
			_introName = null;
			startClip(_playName, true);
		}
	}

	public void Play(string name) {
		if (name == _playName && _introName == null && _source != null && _source.isPlaying && !_stopAfterFade) {
			resetFade();
			applyVolume();
			return;
		}
		_volume = 1.0f;
		_introName = null;
		_playName = name;
		resetFade();
		startClip(name, true);
	}

	public void PlayIntroLoop(string intro, string loop, float volume = 1.0f) {
		_volume = volume;
		_playName = loop;
		_introName = intro;
		resetFade();
		startClip(intro, false);
	}

	public void Stop() {
		if (_source != null) {
			_source.Stop();
		}
		_playName = null;
		_introName = null;
		resetFade();
	}

	// Lowers the music over time; to 0 it stops
	public void FadeOut(float time, float toVolume = 0.0f) {
		if (_playName == null) {
			return;
		}
		startFade(time, toVolume);
		_stopAfterFade = toVolume <= 0.0f;
		if (_stopAfterFade && _fadeTime <= 0.0f) {
			Stop();
		}
	}

	// Brings the music back to full volume over time
	public void FadeIn(float time) {
		if (_playName == null) {
			return;
		}
		startFade(time, 1.0f);
		_stopAfterFade = false;
	}

	// Name of the music playing (the loop name when an intro plays first), or null
	public string GetPlayName() {
		return _playName;
	}

	public bool IsPlaying(string name) {
		return _playName != null && _playName == name;
	}

	public void SetUserBGMVolume(float volume) {
		_userVolume = Mathf.Clamp01(volume);
		applyVolume();
	}

	public float GetUserBGMVolume() {
		return _userVolume;
	}

	private void startClip(string name, bool loop) {
		if (_source == null) {
			_source = GetComponent<AudioSource>();
			if (_source == null) {
				_source = gameObject.AddComponent<AudioSource>();
			}
		}
		_source.Stop();
		_source.clip = Resources.Load(BGMPath + name, typeof(AudioClip)) as AudioClip;
		_source.loop = loop;
		applyVolume();
		_source.Play();
	}

	private void startFade(float time, float to) {
		_fadeFrom = _fade;
		_fadeTo = to;
		_fadeElapsed = 0.0f;
		_fadeTime = time;
		if (time <= 0.0f) {
			_fade = to;
			_fadeTime = 0.0f;
			applyVolume();
		}
	}

	private void resetFade() {
		_fade = 1.0f;
		_fadeFrom = 1.0f;
		_fadeTo = 1.0f;
		_fadeTime = 0.0f;
		_stopAfterFade = false;
	}

	private void applyVolume() {
		if (_source != null) {
			_source.volume = _volume * _fade * _userVolume;
		}
	}
}
