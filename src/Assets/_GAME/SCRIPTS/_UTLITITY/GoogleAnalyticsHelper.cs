/*
 * Subclass of GoogleAnalyticsV3 that fills in tracking codes, app details and logging options,
 * then runs the base Awake.
 */
using UnityEngine;

public class GoogleAnalyticsHelper : GoogleAnalyticsV3
{
	static GoogleAnalyticsHelper instance;
	
	static string trackingID = "YOUR_TRACKING_ID";
	
	public static GoogleAnalyticsHelper Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GoogleAnalyticsHelper();
			}
			
			return instance;
		}
	}
	
	public override void Awake()
	{
		// Awake replaces any instance made by the Instance getter with the scene object.
		instance = this;
		
		androidTrackingCode = trackingID;
		IOSTrackingCode = trackingID;
		otherTrackingCode = trackingID;	
		productName = "Chain Chronicle Global";
		bundleIdentifier = "sg.galnovo.chainchronicleglobal";
		bundleVersion = "2.0.20";
		logLevel = GoogleAnalyticsV3.DebugMode.VERBOSE;
		UncaughtExceptionReporting = true;
		sendLaunchEvent = true;
		
		// Runs last so the base setup sees the values assigned above.
		base.Awake();
	}	
	
	private void Update()
	{
	
	}
}
