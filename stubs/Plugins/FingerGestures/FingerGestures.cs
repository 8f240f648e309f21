// Stand-in for FingerGestures (touch gesture asset, global namespace): its static gesture events, which the host
// or a test raises through the Raise* methods.
using UnityEngine;

public static class FingerGestures
{
	public delegate void FingerDownEventHandler(int fingerIndex, Vector2 fingerPos);
	public delegate void FingerUpEventHandler(int fingerIndex, Vector2 fingerPos, float timeHeldDown);
	public delegate void FingerTapEventHandler(int fingerIndex, Vector2 fingerPos);
	public delegate void FingerMoveEventHandler(int fingerIndex, Vector2 fingerPos);
	public delegate void FingerDragBeginEventHandler(int fingerIndex, Vector2 fingerPos, Vector2 startPos);
	public delegate void FingerDragMoveEventHandler(int fingerIndex, Vector2 fingerPos, Vector2 delta);
	public delegate void FingerDragEndEventHandler(int fingerIndex, Vector2 fingerPos);

	public static event FingerDownEventHandler OnFingerDown;
	public static event FingerUpEventHandler OnFingerUp;
	public static event FingerTapEventHandler OnFingerTap;
	public static event FingerTapEventHandler OnFingerDoubleTap;
	public static event FingerMoveEventHandler OnFingerMoveBegin;
	public static event FingerMoveEventHandler OnFingerMove;
	public static event FingerDragBeginEventHandler OnFingerDragBegin;
	public static event FingerDragMoveEventHandler OnFingerDragMove;
	public static event FingerDragEndEventHandler OnFingerDragEnd;

	/// <summary>
	/// The asset raises these events itself from touch input every frame. Here they fire only
	/// through a Raise method. If one handler throws, the rest of that event's handlers are
	/// skipped.
	/// </summary>
	public static void RaiseFingerDown(int fingerIndex, Vector2 fingerPos) { FingerDownEventHandler h = OnFingerDown; if (h != null) Guard(() => h(fingerIndex, fingerPos)); }
	public static void RaiseFingerUp(int fingerIndex, Vector2 fingerPos, float timeHeldDown) { FingerUpEventHandler h = OnFingerUp; if (h != null) Guard(() => h(fingerIndex, fingerPos, timeHeldDown)); }
	public static void RaiseFingerTap(int fingerIndex, Vector2 fingerPos) { FingerTapEventHandler h = OnFingerTap; if (h != null) Guard(() => h(fingerIndex, fingerPos)); }
	public static void RaiseFingerDoubleTap(int fingerIndex, Vector2 fingerPos) { FingerTapEventHandler h = OnFingerDoubleTap; if (h != null) Guard(() => h(fingerIndex, fingerPos)); }
	public static void RaiseFingerMoveBegin(int fingerIndex, Vector2 fingerPos) { FingerMoveEventHandler h = OnFingerMoveBegin; if (h != null) Guard(() => h(fingerIndex, fingerPos)); }
	public static void RaiseFingerMove(int fingerIndex, Vector2 fingerPos) { FingerMoveEventHandler h = OnFingerMove; if (h != null) Guard(() => h(fingerIndex, fingerPos)); }
	public static void RaiseFingerDragBegin(int fingerIndex, Vector2 fingerPos, Vector2 startPos) { FingerDragBeginEventHandler h = OnFingerDragBegin; if (h != null) Guard(() => h(fingerIndex, fingerPos, startPos)); }
	public static void RaiseFingerDragMove(int fingerIndex, Vector2 fingerPos, Vector2 delta) { FingerDragMoveEventHandler h = OnFingerDragMove; if (h != null) Guard(() => h(fingerIndex, fingerPos, delta)); }
	public static void RaiseFingerDragEnd(int fingerIndex, Vector2 fingerPos) { FingerDragEndEventHandler h = OnFingerDragEnd; if (h != null) Guard(() => h(fingerIndex, fingerPos)); }

	// What a handler throws is logged and the program goes on, as Unity does with the asset's Update.
	static void Guard(System.Action raise) { try { raise(); } catch (System.Exception e) { Player.Report(e); } }

	// A whole tap as the asset reports it: down, tap, up.
	public static void RaiseTap(int fingerIndex, Vector2 fingerPos)
	{
		RaiseFingerDown(fingerIndex, fingerPos);
		RaiseFingerTap(fingerIndex, fingerPos);
		// The hold time is always 0.1 seconds, where the asset reports how long the finger really
		// stayed down.
		RaiseFingerUp(fingerIndex, fingerPos, 0.1f);
	}
}
