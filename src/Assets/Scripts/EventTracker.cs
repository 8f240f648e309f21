/// <summary>
/// Analytics wrapper: the game reports its events here. No analytics service is connected,
/// so the events are only counted.
/// </summary>
public static class EventTracker {
	private static bool _initialized = false;
	private static int _playerLevel = 0;
	private static int _eventCount = 0;

	public static void Init() {
		_initialized = true;
	}

	public static void SetPlayerLevel(int level) {
		_playerLevel = level;
	}

	public static void TrackEvent(string category, long value) {
		TrackEvent(category, null, null, null, value);
	}

	public static void TrackEvent(string category, string action, long value) {
		TrackEvent(category, action, null, null, value);
	}

	public static void TrackEvent(string category, string action, string label, string subLabel, long value) {
		// Before Init every call is dropped; after it only _eventCount grows, so the arguments are
		// not kept anywhere.
		if (_initialized) {
			_eventCount++;
		}
	}

	// Event for the Metaps analytics service
	public static void TrackEventMetaps(string category, string action, long value) {
		if (_initialized) {
			_eventCount++;
		}
	}

	public static void TrackPurchase(string productID, int price, string currency, string receipt) {
		// The price travels as the value, and currency and receipt fill the label slots.
		TrackEvent("Purchase", productID, currency, receipt, price);
	}

	public static void TrackTutorialStep(int step) {
		// The value carries the level last given to SetPlayerLevel, which is 0 until it is first
		// called.
		TrackEvent("Tutorial", "Step", step.ToString(), null, _playerLevel);
	}

	public static void TrackTutorialComplete() {
		TrackEvent("Tutorial", "Complete", null, null, _playerLevel);
	}
}
