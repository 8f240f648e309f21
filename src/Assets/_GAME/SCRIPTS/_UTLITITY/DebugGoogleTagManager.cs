/*
 * Every frame, reads the maintenance flag, latest version and custom message from the tag manager
 * singleton into public fields and shows them as three lines in the debug label.
 */
using UnityEngine;

public class DebugGoogleTagManager : MonoBehaviour {
    public bool isServerDown = false;
	public double latestVersion;
	public string serverMessage;
	public UILabel debugText;
	
	private static string SERVER_MAINTENANCE_MODE = "maintenance";
	private static string SERVER_LATEST_VERSION = "latest_version";
	private static string SERVER_MESSAGE = "custom message";
        
    void Start () {
    }
    
    void Update() {
		isServerDown = GTM_Singleton<TagManagerObject>.Instance.GetBoolean (SERVER_MAINTENANCE_MODE);
		latestVersion = GTM_Singleton<TagManagerObject>.Instance.GetDouble (SERVER_LATEST_VERSION);
		serverMessage = GTM_Singleton<TagManagerObject>.Instance.GetString (SERVER_MESSAGE);
		
		// This assignment replaces the label text, so each frame rebuilds the output instead of
		// appending to the previous frame's.
		debugText.text = "Maintenance Status: " + isServerDown.ToString () + System.Environment.NewLine;
		debugText.text += "Latest Version: " + latestVersion.ToString () + System.Environment.NewLine;
		debugText.text += "Server message: " + serverMessage;
    }
}
