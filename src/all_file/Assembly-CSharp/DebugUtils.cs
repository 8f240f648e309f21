/*
 * Wraps Unity logging. Normal and warning calls compile away unless DISP_DEBUG_LOG is defined, and
 * their bodies are empty even then. Errors go through safeLog, which truncates the message and
 * picks the Debug method. Assert logs the caller's file and line, pauses the editor and throws.
 * LogDelay queues error messages under a lock so another thread can report them; update, called
 * from the game thread, writes them out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System;

public class DebugUtils
{
	private static void safeLog(string log, int type)
	{
		//文字数が多すぎたら適度に弾く
		if (log.Length > 18000) {
			// A message over 18000 characters keeps only its first 18000. A type other than 0, 1
			// or 2 logs nothing.
			log = log.Substring(0, 18000);
		}

		if (type == 0) {
			UnityEngine.Debug.Log(log);
		}
		else
		if (type == 1) {
			UnityEngine.Debug.LogWarning(log);
		}
		else
		if (type == 2) {
			UnityEngine.Debug.LogError(log);
		}
	}

	[Conditional("DISP_DEBUG_LOG")]
	public static void Log (string log, eDebugLogLevel level = eDebugLogLevel.Normal)
	{

	}
	[Conditional("DISP_DEBUG_LOG")]
	public static void LogNormal(string log)
	{
	}
	[Conditional("DISP_DEBUG_LOG")]
	public static void LogWarning(string log)
	{
	}

	public static void LogError(string log)
	{
		if (log != string.Empty) {
			safeLog(log, 2);
		}
	}

	public static void Assert(bool condition, string msg = "")
	{
		if (!condition)
		{
			//エラーログ吐いてから落とす
			StackFrame frame = new StackFrame(1, true);
			string fileName =  frame.GetFileName();
			int lineNo = frame.GetFileLineNumber();
			DebugUtils.LogError("Assertion Failed!! " + msg + " - File: " + fileName + " Line: " + lineNo);
			UnityEngine.Debug.Break();
			throw new Exception();
		}
	}

	public static float getUsedMemoryMB()
	{
		uint usedHeapSizeByte = UnityEngine.Profiler.usedHeapSize;
		// Converts bytes to megabytes: 52428800 bytes gives 50.0.
		float usedHeapSizeMB = (float)usedHeapSizeByte / 1024f / 1024f;
		return usedHeapSizeMB;
	}

	/// <summary>
	/// ログを遅延表示させるためのサブクラス。ゲームスレッド以外での呼び出しに有効。
	/// </summary>
	public class LogDelay
	{
		static LogDelay m_inst = null;

		struct LogString
		{
			//0: Log, 1: Warning, 2: Error
			public int m_type;
			public string m_log;
		}

		List<LogString> m_listLog;

		private LogDelay()
		{
			m_listLog = new List<LogString>();
		}

		/// <summary>
		/// create must run before LogError, which locks on m_inst's list and needs a live instance.
		/// dest discards any messages still queued.
		/// </summary>
		public static void create()
		{
			m_inst = new LogDelay();
		}

		public static void dest()
		{
			m_inst = null;
		}

		public static void LogNormalFunc(string log)
		{
		}

		public static void LogWarningFunc(string log)
		{
		}

		public static void LogErrorFunc(string log)
		{
			// Inside LogDelay this name resolves to LogDelay.LogError, so the message is queued
			// rather than written at once.
			LogError(log);
		}

		[Conditional("DISP_DEBUG_LOG")]
		public static void LogNormal(string log)
		{
		}

		[Conditional("DISP_DEBUG_LOG")]
		public static void LogWarning(string log)
		{
		}

		public static void LogError(string log)
		{
			if(log != string.Empty)
			{
				lock (m_inst.m_listLog)
				{
					string stackTrace = StackTraceUtility.ExtractStackTrace();
					
					LogString l;
					l.m_type = 2;
					// The stack is captured when the message is queued, so the trace shows the
					// original caller rather than update.
					l.m_log = log + "stack: " + stackTrace;
					m_inst.m_listLog.Add(l);
				}
			}
		}

		public static void update()
		{
			if (m_inst == null)
			{
				return;
			}

			lock (m_inst.m_listLog)
			{
				if (m_inst.m_listLog.Count > 0)
				{
					m_inst.m_listLog.ForEach((st_log) =>
					                         {
						// Only type 2 entries are written. Types 0 and 1 are dropped when the list
						// is cleared.
						switch (st_log.m_type)
						{
						case 0:
							break;
						case 1:
							break;
						case 2:
							DebugUtils.LogError(st_log.m_log);
							break;
						}
					});

					m_inst.m_listLog.Clear();
				}
			}
		}
	} // class LogDelay
}
