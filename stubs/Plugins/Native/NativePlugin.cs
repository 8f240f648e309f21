// Stand-in for NativePlugin (the game's native iOS/Android device plugin): each device call gets a plain answer.
// Idle timer, break key and alerts do nothing (an alert is printed and never answered); the network is always
// connected (the server stand-in runs on this machine); files are read and written for real; the UUID is made
// once and kept in PlayerPrefs "UUID", as the device plugin kept it.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class NativePlugin
{

	// Keeps the screen awake while true; no screen here.
	public static void AvoidIdleTimer(bool avoid)
	{
	}

	// The device's hardware back/break key hook; nothing to hook here.
	public static void InitBreakKey()
	{
	}

	public static void TerminateBreakKey()
	{
	}

	// The build's source revision; this build has none.
	public static string GetSVNResivison()
	{
		return string.Empty;
	}

	public static bool IsConnectNetwork()
	{
		return true;
	}

	// Answers (true, uuid) at once. reissue makes a new one. A new UUID depends only on how many were made for this
	// data folder (kept beside it), so runs from a fresh data folder repeat exactly and a reissued one differs.
	public static void GetUUID(bool reissue, Action<bool, string> callback)
	{
		string uuid = PlayerPrefs.HasKey("UUID") ? PlayerPrefs.GetString("UUID") : string.Empty;
		if (reissue || string.IsNullOrEmpty(uuid))
		{
			byte[] bytes = new byte[16];
			int issued = PlayerPrefs.GetInt("NativePlugin.IssuedUUIDs", 0);
			PlayerPrefs.SetInt("NativePlugin.IssuedUUIDs", issued + 1);
			new System.Random(0x5EED + issued).NextBytes(bytes);
			bytes[7] = (byte)((bytes[7] & 0x0F) | 0x40);
			bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
			uuid = new Guid(bytes).ToString();
			PlayerPrefs.SetString("UUID", uuid);
			PlayerPrefs.Save();
		}
		if (callback != null) callback(true, uuid);
	}

	// HMAC-SHA1 of data under key, as lowercase hex.
	public static string HMACSHA1(string data, string key)
	{
		using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key ?? string.Empty)))
		{
			byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(data ?? string.Empty));
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash) sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}

	// Reads a whole file; null when it does not exist or cannot be read.
	public static byte[] ReadBinary(string path)
	{
		try { return File.Exists(path) ? File.ReadAllBytes(path) : null; }
		catch (IOException) { return null; }
		catch (UnauthorizedAccessException) { return null; }
	}

	public static void WriteBinary(string path, byte[] data)
	{
		string dir = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
		File.WriteAllBytes(path, data ?? new byte[0]);
	}

	// The text last put on the clipboard.
	public static string ClipBoard { get; private set; }

	public static void SetClipBoard(string text)
	{
		ClipBoard = text;
		Console.WriteLine("[clipboard] " + text);
	}

	// A native two-button alert; the device would send "Index0"/"Index1" to callbackObject.callbackMethod when a
	// button is pressed. No one can press it here: it is printed and left unanswered.
	public static void ShowAlert2(string title, string message, string button0, string button1, string callbackObject, string callbackMethod)
	{
		Console.WriteLine("[alert] " + title + ": " + message + " [" + button0 + "] [" + button1 + "]");
	}
}
