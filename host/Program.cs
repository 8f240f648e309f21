// The start: does Unity's part. Registers the scene roots, starts the server stand-in, loads the first
// scene and runs frames, taking commands on standard input (see the README).
using System;
using System.IO;
using StandIn.Server;
using UnityEngine;

public static class Program
{
	// Scene name -> root class, as the built scenes hold them. BlankTransition holds no root.
	static readonly string[,] Scenes = {
		{ "Logo", "PanelDorbetorLogo" }, { "TitleTop", "SeqTitle" }, { "AtlasReplacer", "AtlasReplacer" },
		{ "BlankTransition", null }, { "Intro", "SeqIntro" }, { "Map", "SeqMap" }, { "Event", "SeqEvent" },
		{ "Battle", "BattleManager" }, { "PVPTest", "PVPManager" }, { "Reward", "SeqReward" },
		{ "Present", "SeqPresent" }, { "Compose", "SeqCompose" }, { "ComposeResult", "SeqComposeResult" },
		{ "Party", "SeqParty" }, { "Friend", "SeqFriend" }, { "Option", "SeqOption" },
		{ "GauntletEntry", "SeqGauntletEntry" }, { "Lottery", "SeqLottery" }, { "Shop", "SeqShop" },
		{ "Arena", "SeqArena" }, { "DebugSequence", "DebugSequence" }, { "SampleGUIViewer", "SampleGUIViewer" },
		{ "WebDebugViewer", "WebDebugViewer" }, { "WeaponChecker", "WeaponChecker" },
	};

	// Clips whose end the code waits for past the default length, as the prefabs hold them: the summon effect jumps to
	// 3.9 s, "just before the next scene", on a tap.
	static readonly (string, float)[] Clips = { ("GachaAuthor01", 4f) };

	public static GameServer Boot(string dataPath)
	{
		Player.Reset(dataPath);
		foreach (var (name, length) in Clips)
			Player.RegisterClip(name, length);
		var game = typeof(DebugUtils).Assembly;
		for (int i = 0; i < Scenes.GetLength(0); i++) {
			Type root = Scenes[i, 1] == null ? null : game.GetType(Scenes[i, 1]);
			if (Scenes[i, 1] == null || root != null)
				Player.RegisterScene(Scenes[i, 0], root);
		}
		var server = new GameServer(Path.Combine(AppContext.BaseDirectory, "ServerData"));
		server.Start();
		WWW.HostMap["webapp.example"] = "127.0.0.1:" + server.Port;
		WWW.HostMap["cdn.example"] = "127.0.0.1:" + server.Port;
		return server;
	}

	public static int Main(string[] args)
	{
		string scene = "Logo", data = "data";
		for (int i = 0; i + 1 < args.Length; i++) {
			if (args[i] == "--scene") scene = args[++i];
			else if (args[i] == "--data") data = args[++i];
		}
		using (Boot(Path.GetFullPath(data))) {
			Application.LoadLevel(scene);
			Player.Frame();
			string line;
			while ((line = Console.ReadLine()) != null) {
				if (!Command(line.Trim()))
					break;
			}
		}
		return 0;
	}

	// A finger's drag: down, move begin and drag begin, a move per frame over 10 frames, drag end and up.
	static void Drag(Vector2 from, Vector2 to)
	{
		FingerGestures.RaiseFingerDown(0, from);
		Player.Frame();
		FingerGestures.RaiseFingerMoveBegin(0, from);
		FingerGestures.RaiseFingerDragBegin(0, from, from);
		Vector2 last = from;
		for (int i = 1; i <= 10; i++) {
			Vector2 pos = Vector2.Lerp(from, to, i / 10f);
			FingerGestures.RaiseFingerMove(0, pos);
			FingerGestures.RaiseFingerDragMove(0, pos, pos - last);
			last = pos;
			Player.Frame();
		}
		FingerGestures.RaiseFingerDragEnd(0, to);
		FingerGestures.RaiseFingerUp(0, to, 11f / 30f);
		Player.Frame();
	}

	// One command of the host; false on quit.
	public static bool Command(string line)
	{
		string[] w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#"))
			return true;
		string rest = w.Length > 2 ? w[2] : null;
		switch (w[0]) {
		case "quit":
			return false;
		case "wait":
			Player.Run(w.Length > 1 ? float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture) : 1f);
			return true;
		case "until":
			// Some waits of the game are on the real clock (DateTime.Now), so this one is bounded by a real minute.
			var clock = System.Diagnostics.Stopwatch.StartNew();
			if (!Player.RunUntil(() => Application.loadedLevelName == w[1] || clock.Elapsed.TotalSeconds > 60, float.MaxValue) || clock.Elapsed.TotalSeconds > 60)
				Console.WriteLine("until: " + w[1] + " not loaded within a minute (loaded: " + Application.loadedLevelName + ")");
			return true;
		case "dump":
			Console.WriteLine("scene " + Application.loadedLevelName);
			Console.Write(Player.Dump());
			return true;
		case "load":
			// What the editor does on opening a scene while the game runs: the debug scenes, which no route reaches.
			Application.LoadLevel(w[1]);
			break;
		case "screentap":
			// A touch on the screen as the gesture plugin reports it (result, reveal and drama screens wait on it).
			FingerGestures.RaiseTap(0, new Vector2(Screen.width / 2f, Screen.height / 2f));
			break;
		case "drag":
			// A finger pressed at (X1, Y1) (screen pixels), moved to (X2, Y2) over a few frames and lifted, as the gesture plugin reports it.
			float[] p = Array.ConvertAll(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1..5], f => float.Parse(f, System.Globalization.CultureInfo.InvariantCulture));
			Drag(new Vector2(p[0], p[1]), new Vector2(p[2], p[3]));
			return true;
		case "key":
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]));
			break;
		case "send":
		case "tap":
		case "type":
			GameObject go = w.Length > 1 ? Player.Find(w[1]) : null;
			// A name with spaces ("HelperInfoItem 00"): words are joined to it while no object has the shorter name.
			while (go == null && rest != null) {
				string[] more = rest.Split(new[] { ' ' }, 2);
				w[1] += " " + more[0];
				rest = more.Length > 1 ? more[1] : null;
				go = Player.Find(w[1]);
			}
			if (go == null)
				Console.WriteLine(w[0] + ": no active object " + (w.Length > 1 ? w[1] : ""));
			else if (w[0] == "tap")
				UICamera.Tap(go);
			else if (w[0] == "type") {
				UIInput input = go.GetComponent<UIInput>();
				input.text = rest ?? "";
				input.Submit();
			}
			else if (rest != null) {
				string[] m = rest.Split(new[] { ' ' }, 2);
				if (m.Length > 1)
					go.SendMessage(m[0], m[1], SendMessageOptions.RequireReceiver);
				else
					go.SendMessage(m[0], SendMessageOptions.RequireReceiver);
			}
			break;
		default:
			Console.WriteLine("unknown command " + w[0]);
			return true;
		}
		Player.Frame();
		return true;
	}
}
