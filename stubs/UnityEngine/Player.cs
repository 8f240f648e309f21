// Part of the engine stand-in (no Unity counterpart): the driver of the player loop, used by the host and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine {
	public static class Player {
		// Exceptions thrown by game code (Update, coroutines, messages...), as logged.
		public static readonly List<string> Errors = new List<string>();

		// Destroys everything, resets time and input, and uses dataPath for persistentDataPath and PlayerPrefs.
		// Registered scenes are kept.
		public static void Reset(string dataPath) {
			Scene.Reset();
			Lifecycle.Reset();
			Coroutines.Reset();
			Invokes.Reset();
			Time.Reset();
			Input.Reset();
			Resources.Reset();
			Application.Reset(dataPath);
			lock (AndroidJavaObject.Calls) AndroidJavaObject.Calls.Clear();
			PlayerPrefs.Reload();
			s_QuitSent = false;
			lock (Errors) Errors.Clear();
		}

		public static void RegisterScene(string name, Type rootType) { Scene.RegisterScene(name, rootType); }
		// The length of an animation clip that the prefabs hold (others last AnimationClip.DefaultLength).
		public static void RegisterClip(string name, float length) { AnimationClip.s_Lengths[name] = length; }

		// Loads a scene at once (as the first scene of the build is loaded at start).
		public static void LoadScene(string name) {
			Scene.RequestLoad(name, false);
			Scene.ProcessLoads();
		}

		// One frame of the player loop.
		public static void Frame() {
			Time.Advance();
			Input.BeginFrame();
			Phase(Lifecycle.RunStarts);
			// FixedUpdate once per fixed step of scaled time, as in Unity.
			while (Time.NextFixedStep()) Phase(() => Lifecycle.Run("FixedUpdate"));
			Phase(() => Lifecycle.Run("Update"));
			Phase(Invokes.Run);
			Phase(() => Coroutines.Run(false));
			Phase(Lifecycle.RunStarts);
			Phase(() => Lifecycle.Run("LateUpdate"));
			Phase(() => Coroutines.Run(true));
			Phase(Lifecycle.ProcessDestroys);
			Phase(Scene.ProcessLoads);
			Input.EndFrame();
			if (Application.QuitRequested && !s_QuitSent) {
				s_QuitSent = true;
				Phase(() => Broadcast("OnApplicationQuit", null, false));
			}
		}
		static bool s_QuitSent;

		// The app going to the background (true) or coming back (false): OnApplicationPause to every active script.
		public static void Pause(bool paused) { Phase(() => Broadcast("OnApplicationPause", paused, true)); }

		static void Broadcast(string message, object value, bool hasValue) {
			foreach (MonoBehaviour mb in Lifecycle.s_Behaviours.ToArray()) {
				if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) continue;
				var m = Messages.FindMethod(mb.GetType(), message, value, hasValue);
				if (m != null) Messages.Invoke(m, mb, value, hasValue);
			}
		}
		// An exception from game code that a stand-in called (a plugin's event handler): logged and recorded, as in a frame.
		public static void Report(Exception e) { Messages.Report(e); }

		// Whatever goes wrong in one phase is logged and recorded; the frame goes on.
		static void Phase(Action phase) {
			try { phase(); } catch (Exception e) { Messages.Report(e); }
		}

		public static void Run(float seconds) {
			int frames = Math.Max(1, (int)Math.Round(seconds / Time.FrameLength));
			for (int i = 0; i < frames; i++) Frame();
		}

		// Runs frames until the condition holds (checked before each frame); false when maxSeconds pass first.
		public static bool RunUntil(Func<bool> cond, float maxSeconds) {
			float end = Time.realtimeSinceStartup + maxSeconds;
			while (true) {
				if (cond()) return true;
				if (Time.realtimeSinceStartup >= end) return false;
				Frame();
			}
		}

		// An active object by name, or by path from a root ("SeqMap/_panelMenu/_btnQuest").
		public static GameObject Find(string nameOrPath) { return Scene.Find(nameOrPath); }

		// The active objects as an indented tree; components that are IDumpable add their text.
		public static string Dump() {
			var sb = new StringBuilder();
			foreach (GameObject root in Scene.Roots())
				if (root.activeInHierarchy) DumpObject(sb, root, 0);
			return sb.ToString();
		}
		static void DumpObject(StringBuilder sb, GameObject go, int depth) {
			sb.Append(' ', depth * 2).Append(go.name);
			foreach (Component c in go.m_Components)
				if (c is IDumpable d && !c.m_Destroyed && (!(c is Behaviour b) || b.enabled)) {
					string text = null;
					try { text = d.DumpText(); } catch (Exception e) { text = "<" + e.GetType().Name + ">"; }
					if (!string.IsNullOrEmpty(text)) sb.Append("  ").Append(text.Replace("\n", "\\n"));
				}
			sb.Append('\n');
			foreach (Transform t in go.transform.m_Children.ToArray())
				if (!t.m_Destroyed && t.gameObject.activeSelf) DumpObject(sb, t.gameObject, depth + 1);
		}
	}
}
