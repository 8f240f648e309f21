/*
 * Lazily created singleton around ReplayKitPlugin's screen-recording calls. The rkMgr getter
 * builds the instance and runs Init, which caches whether the plugin reports itself available. The
 * public start, stop and show methods return without doing anything when that cached flag is
 * false.
 */
using UnityEngine;
using FiveRocks;

public class ReplayKit
{
	private static ReplayKit _inst;
	private bool isDeviceSupported;
	
	public bool newVideoAvailable;

	public ReplayKit() {}


	private void _startRecordingReplayKit()
	{
		ReplayKitPlugin._startRecordingReplayKit();
	}
	
	private void _stopRecordingReplayKit()
	{
		ReplayKitPlugin._stopRecordingReplayKit();
	}

	private void _dicardRecordingReplayKit()
	{
		ReplayKitPlugin._dicardRecordingReplayKit();
	}
	
	private void _displayRecordedContentReplayKit()
	{
		ReplayKitPlugin._displayRecordedContentReplayKit();
	}

	
	public static ReplayKit rkMgr
	{
	    get
	    {
	        if (_inst == null)
	        {
	            _inst = new ReplayKit();
	            // Init runs only here, so an instance made with the public constructor keeps
	            // isDeviceSupported false until Init is called.
	            _inst.Init();
	        }
	
	        return _inst;
	    }
	}

	public bool IsDeviceSupported
	{
	    get { return isDeviceSupported; }
	}

	public void Init()
	{
		isDeviceSupported = ReplayKitPlugin.IsAvailable;
	}

	public void StartRecording()
	{
		
		if (!isDeviceSupported)
			return;

		this._startRecordingReplayKit();
	}

	public void StopRecording()
	{
		if (!isDeviceSupported)
			return;

		this._stopRecordingReplayKit();
	}

	public void ShowRecordedContent()
	{
		if (!isDeviceSupported)
			return;

		this._displayRecordedContentReplayKit();
	}
}
