// Stand-in for the iOS ReplayKit native functions (the "__Internal" plugin that ReplayKit calls): the device
// supports screen recording; each call is recorded in Calls and printed, nothing is captured.
using System;
using System.Collections.Generic;

public static class ReplayKitPlugin
{
	// Whether the device can record its screen.
	public static bool IsAvailable = true;
	public static bool Recording { get; private set; }
	// Every call, in order ("start", "stop", "discard", "display").
	public static readonly List<string> Calls = new List<string>();

	static void Call(string name) { Calls.Add(name); Console.WriteLine("[replaykit] " + name + (Recording ? " (recording)" : "")); }

	public static void _startRecordingReplayKit() { Recording = true; Call("start"); }
	public static void _stopRecordingReplayKit() { Recording = false; Call("stop"); }
	public static void _dicardRecordingReplayKit() { Call("discard"); }
	public static void _displayRecordedContentReplayKit() { Call("display"); }
}
