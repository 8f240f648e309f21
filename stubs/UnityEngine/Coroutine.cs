// Stand-in for UnityEngine.Coroutine (Unity engine): a running coroutine (a stack of iterators and what it waits for).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done = true;
		// What the coroutine waits for: a frame number, a time, the end of the frame, or a condition.
		internal int m_ResumeFrame;
		internal float m_ResumeTime;
		internal bool m_EndOfFrame;
		internal Func<bool> m_Until;

		internal Coroutine() { }
		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			m_Owner = owner;
			m_Root = routine;
			m_MethodName = methodName;
			m_Stack.Push(routine);
			m_Done = false;
		}

		internal bool Ready(bool endOfFrame) {
			if (m_Done) return false;
			if (m_EndOfFrame) return endOfFrame;
			if (Time.frameCount < m_ResumeFrame) return false;
			if (Time.time < m_ResumeTime) return false;
			if (m_Until != null && !m_Until()) return false;
			return true;
		}

		// Runs the coroutine until its next yield.
		internal void Step() {
			m_EndOfFrame = false; m_Until = null; m_ResumeTime = 0f; m_ResumeFrame = 0;
			while (m_Stack.Count > 0) {
				IEnumerator top = m_Stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch (Exception e) {
					Messages.Report(e);
					Finish();
					return;
				}
				// Stopped from inside (StopAllCoroutines, its object destroyed or deactivated).
				if (m_Done) return;
				if (!moved) { m_Stack.Pop(); continue; }
				object y = top.Current;
				switch (y) {
					case IEnumerator nested:
						m_Stack.Push(nested);
						continue;
					case Coroutine other:
						if (other.m_Done) continue;
						m_Until = () => other.m_Done;
						m_ResumeFrame = Time.frameCount + 1;
						return;
					case WaitForSeconds w:
						m_ResumeTime = Time.time + w.m_Seconds;
						m_ResumeFrame = Time.frameCount + 1;
						return;
					case WaitForEndOfFrame _:
						m_EndOfFrame = true;
						return;
					case WWW www:
						m_Until = () => www.isDone;
						m_ResumeFrame = Time.frameCount + 1;
						return;
					case AsyncOperation op:
						m_Until = () => op.isDone;
						m_ResumeFrame = Time.frameCount + 1;
						return;
					default:
						m_ResumeFrame = Time.frameCount + 1;
						return;
				}
			}
			Finish();
		}

		internal void Finish() {
			m_Done = true;
			m_Stack.Clear();
		}
	}

	// Part of the engine stand-in: the running coroutines of all scripts.
	internal static class Coroutines {
		static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal static void Reset() { s_Running.Clear(); }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName) {
			if (routine == null) return new Coroutine();
			if (!Object.Alive(owner) || !owner.gameObject.activeInHierarchy) {
				Debug.LogWarning("Coroutine couldn't be started because the game object '" + (owner != null ? owner.name : "") + "' is inactive!");
				return new Coroutine();
			}
			var c = new Coroutine(owner, routine, methodName);
			s_Running.Add(c);
			c.Step();
			if (c.m_Done) s_Running.Remove(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which) {
			for (int i = s_Running.Count - 1; i >= 0; i--) {
				Coroutine c = s_Running[i];
				if (ReferenceEquals(c.m_Owner, owner) && which(c)) { c.Finish(); s_Running.RemoveAt(i); }
			}
		}

		// Resumes every coroutine whose wait is over (endOfFrame: those waiting for WaitForEndOfFrame).
		internal static void Run(bool endOfFrame) {
			foreach (Coroutine c in s_Running.ToArray()) {
				if (c.m_Done || !c.Ready(endOfFrame)) continue;
				if (!Object.Alive(c.m_Owner)) { c.Finish(); continue; }
				c.Step();
			}
			s_Running.RemoveAll(c => c.m_Done);
		}

		internal static bool Any { get { return s_Running.Count > 0; } }
	}
}
