/// <summary>
/// Wrapper of the Kamcord gameplay recorder. The device has no recorder (IsDeviceSupported is false),
/// so nothing is recorded and no view opens; the recording state is still kept.
/// </summary>
public class KamcordManager {
	public static KamcordManager mgr = new KamcordManager();

	private bool _recording = false;
	private bool _paused = false;
	private bool _videoAvailable = false;

	public bool IsDeviceSupported {
		get { return false; }
	}

	public void StartRecording() {
		// IsDeviceSupported is always false, so this returns at once and _recording never becomes
		// true.
		if (!IsDeviceSupported) {
			return;
		}
		_recording = true;
		_paused = false;
	}

	public void StopRecording() {
		_recording = false;
		_paused = false;
	}

	public void PauseRecording() {
		// A pause only counts while recording, so with no recording _paused stays false.
		_paused = _recording;
	}

	public void ResumeRecording() {
		_paused = false;
	}

	// The last recording may be shared
	public void SetVideoAvailable() {
		_videoAvailable = true;
	}

	// Share view of the last recording (no view without a recorder)
	public void ShowView() {
	}

	// Kamcord watch view (no view without a recorder)
	public void ShowWatchView() {
	}
}
