// Stand-in for NGUI's UICamera (Tasharen NGUI 2.x): the UI event state, and Tap() that delivers a touch (OnPress, OnClick) to an object.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public Camera pressedCam;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float clickTime = 0f;
		public ClickNotification clickNotification = ClickNotification.Always;
		public bool touchBegan = true;
		public bool pressStarted = false;
		public bool dragStarted = false;
	}

	public static Vector2 lastTouchPosition = Vector2.zero;
	public static RaycastHit lastHit;
	public static UICamera current = null;
	public static Camera currentCamera = null;
	public static int currentTouchID = -1;
	public static MouseOrTouch currentTouch = null;
	public static bool inputHasFocus = false;
	public static GameObject genericEventHandler;
	public static GameObject fallThrough;
	public static GameObject hoveredObject;

	static GameObject mSel = null;
	static int mTouchCount = 0;

	/// The object that has the input focus; changing it sends OnSelect(false) to the old one and OnSelect(true) to the new one.
	public static GameObject selectedObject {
		get { return mSel; }
		set {
			if (mSel != value) {
				if (mSel != null) Notify(mSel, "OnSelect", false);
				mSel = value;
				inputHasFocus = (mSel != null && NGUITools.Find<UIInput>(mSel) != null);
				if (mSel != null) Notify(mSel, "OnSelect", true);
			}
		}
	}

	public static int touchCount { get { return mTouchCount; } }

	public static bool IsHighlighted(GameObject go) {
		return hoveredObject != null && hoveredObject == go;
	}

	/// Sends the message (to the generic handler too), without requiring a receiver.
	public static void Notify(GameObject go, string funcName, object obj) {
		if (go == null) return;
		if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		if (genericEventHandler != null && genericEventHandler != go) {
			if (obj == null) genericEventHandler.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
			else genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// Whether a touch would reach the object: active, and its collider (if any) enabled.
	public static bool CanTap(GameObject go) {
		if (go == null || !go.activeInHierarchy) return false;
		Collider[] cols = go.GetComponents<Collider>();
		if (cols != null && cols.Length > 0) {
			bool any = false;
			for (int i = 0; i < cols.Length; ++i) if (cols[i].enabled) any = true;
			if (!any) return false;
		}
		return true;
	}

	/// A touch on the object as NGUI delivers it: lastHit on the object, OnPress(true), selection, OnPress(false), OnClick.
	/// Returns false (and sends nothing) when the object cannot be touched.
	public static bool Tap(GameObject go) {
		if (!CanTap(go)) return false;
		MouseOrTouch touch = new MouseOrTouch();
		touch.current = go;
		touch.pressed = go;
		touch.pressStarted = true;
		currentTouch = touch;
		currentTouchID = 0;
		mTouchCount = 1;

		RaycastHit hit = new RaycastHit();
		hit.collider = NGUITools.Find<Collider>(go);
		hit.point = go.transform.position;
		lastHit = hit;

		hoveredObject = go;
		Notify(go, "OnPress", true);
		selectedObject = go;
		if (go != null && go.activeInHierarchy) {
			Notify(go, "OnPress", false);
			if (go != null && go.activeInHierarchy) Notify(go, "OnClick", null);
		}

		mTouchCount = 0;
		currentTouch = null;
		currentTouchID = -1;
		return true;
	}
}
