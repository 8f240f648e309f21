// Stand-in for GoogleAnalyticsV3 (Google Analytics plugin for Unity): the tracker component; it sends nothing.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	public enum DebugMode
	{
		ERROR,
		WARNING,
		INFO,
		VERBOSE,
	}

	public string androidTrackingCode;
	public string IOSTrackingCode;
	public string otherTrackingCode;
	public string productName;
	public string bundleIdentifier;
	public string bundleVersion;
	public DebugMode logLevel = DebugMode.WARNING;
	public bool UncaughtExceptionReporting;
	public bool sendLaunchEvent;

	public virtual void Awake()
	{
	}

	public void LogEvent(EventHitBuilder builder)
	{
	}
}
