/*
 * Shows modal message windows one at a time and queues any that are requested while one is open.
 * SetErrorWindow instantiates the prefab and calls ShowErrorWindow, which sizes the box, sets up
 * the buttons, disables input and hides an open web view. OK, Cancel or the Android back key fires
 * the callback once and plays the panel tween in reverse. When that tween ends, TweenEventReceiver
 * restores input, destroys the window and calls CheckNextWindow, which shows the next queued
 * request or clears the static showing flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class SystemWindow : MonoBehaviour {

	public UITweener _tweenPanel = null;
	public UISprite _base = null;

	public UILabel _message = null;

	public UILabel _okMsg = null;
	public UILabel _cancelMsg = null;

	public GameObject _nullButton = null;
	public Transform _nullItems = null;

	public UIButton _btnOK = null;
	public UIButton _btnCancel = null;

	/// <summary>
	/// Receives true for OK and false for Cancel.
	/// </summary>
	private Action<bool> _callback;

	/// <summary>
	/// Holds WindowElement requests that wait, in call order, while a window is open. It is shared
	/// by all instances.
	/// </summary>
	private static Queue _windowList = new Queue();
	/// <summary>
	/// Set by ShowErrorWindow and cleared only when CheckNextWindow finds the queue empty.
	/// </summary>
	private static bool _onShow = false;

	/// <summary>
	/// The web view is made visible again on close only if this window hid it.
	/// </summary>
	private bool _webHide = false;

	/// <summary>
	/// Ensures the callback fires at most once, even if OK, Cancel and the back key all arrive.
	/// </summary>
	private bool _decided = false;
	
	private bool _isPlayingTween = false;
	
	// Use this for initialization
	void Awake () {
		_isPlayingTween = false;
	}
	
	// Update is called once per frame
	void Update () {		
		// Back acts as Cancel when the cancel button is shown and otherwise as OK. It is ignored
		// while the closing tween plays.
		if (SequenceManager.IsAndroidBack() && !_isPlayingTween)
		{
			if (_btnCancel.gameObject.activeSelf)
			{
				if (_btnCancel.isEnabled)
				{
        			Cancel();
				}
			}
			else if(_btnOK.gameObject.activeSelf)
			{
				if (_btnOK.isEnabled)
				{
					Execute();
				}
			}
		}
	}
	
	void OnDestroy()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
	
	/* ----------------------------------- */
	/**	Private Method
	*/
	
	private class WindowElement {
		
		public Action<bool> callback;
		public string message;
		public string okButton;
		public string cancelButton;
		
		public WindowElement (Action<bool> _cb, string _msg, string _ok, string _cancel)
		{
			callback = _cb;
			message = _msg;
			okButton = _ok;
			cancelButton = _cancel;
		}
	}
	
	private int CountWidth (string str)
	{
		int wid = 0;
		var lstChr = str.ToCharArray ();
		foreach (var c in lstChr) {
			// Characters above 128 count twice, so "ab" gives 2 and "aé" gives 3.
			if (c > 128)	// 128以下が半角系文字
				wid++;
			wid++;
		}
		return wid;
	}
	
	private void setWindowSize (string message, bool withButton)
	{
		int maxMessageWidth = 10;
		var _str = message.Split (new[] {'\n'});
		foreach (var str in _str) {
			var width = str.Length;
			if (maxMessageWidth < width)
				maxMessageWidth = width;
		}

		// The box width is the text width plus 140, clamped to 550 through 850. Text 300 wide
		// gives 440, which is raised to 550, and text 800 wide gives 940, which is cut to 850.
		float maxWidth = PanelCommonDialog.GetMaxTxtWidth(_message, message) +60.0f;
		// Each line adds the label's y scale plus 5, and the box adds 70. With a scale of 30 and
		// two lines that is 140, or 200 with buttons.
		float messageHeight = (_message.transform.localScale.y + 5.0f) * _str.Length;
		Vector3 size = new Vector3 (maxWidth+80, messageHeight+70, 1.0f);
		if (maxWidth > size.x)
			size.x = maxWidth;

		if (size.x < 550.0f) {
			size.x = 550.0f;
		}
		
		if (size.x > 850.0f) {
			size.x = 850.0f;
		}
			

		if (withButton)
			size.y += 60.0f;

		_base.transform.localScale = size;
		_message.lineWidth = (int)maxWidth +60;
		
		
		var npos = _nullItems.localPosition;
		// Anchors the item root at the top edge of the box, half its height above the centre.
		npos.y = size.y / 2.0f;
		_nullItems.localPosition = npos;
			
		var pos = _message.transform.localPosition;
		pos.y = -40.0f;
		_message.transform.localPosition = pos;
		_message.text = message.Replace ("\\n", "\n");
		
		if (withButton)
		{
			var npos2 = _nullButton.transform.localPosition;
			// Buttons sit 40 units below the last message line.
			npos2.y = -40.0f - messageHeight - 40.0f;
			_nullButton.transform.localPosition = npos2;
		}
	}
	
	/* ----------------------------------- */
	/**	Public Method
	*/
	
	public static void SetErrorWindow (Action<bool> callback, string message, string okButton, string cancelButton)
	{
		if (!_onShow) {
			// base object
			GameObject root = (GameObject)Instantiate (Resources.Load ("2D/Prefab/System/SystemWindow"));
			root.name = "SystemWindow";
			// The window survives scene loads.
			DontDestroyOnLoad (root);

			var op = root.GetComponent<SystemWindow> ();
			op.ShowErrorWindow (new WindowElement (callback, message, okButton, cancelButton));
			return;
		}
		_windowList.Enqueue (new WindowElement (callback, message, okButton, cancelButton));
	}

	public static bool isWindowExist
	{
		get
		{
			return _onShow || _windowList.Count > 0;
		}
	}

	/// <summary>
	/// Called by a window that has finished closing. Each queued request gets a fresh instance.
	/// </summary>
	public static void CheckNextWindow (SystemWindow org)
	{
		org = null;

		if (_windowList.Count > 0) {
			var elem = (WindowElement)_windowList.Dequeue ();
			GameObject root = (GameObject)Instantiate (Resources.Load ("2D/Prefab/System/SystemWindow"));
			root.name = "SystemWindow";
			DontDestroyOnLoad (root);
			var op = root.GetComponent<SystemWindow> ();
			op.ShowErrorWindow (elem);
		} else {
			_onShow = false;
		}
	}

	private void ShowErrorWindow (WindowElement elem)
	{
		_onShow = true;
		_callback = elem.callback;
		// The tween calls TweenEventReceiver when it ends, in either direction.
		_tweenPanel.eventReceiver = gameObject; _tweenPanel.callWhenFinished = "TweenEventReceiver";	// as the prefab set it

		bool showButton = true;
		// With neither label, the box gets no extra height for buttons.
		if (elem.okButton == null && elem.cancelButton == null)
			showButton = false;

		setWindowSize (elem.message, showButton);
		// A null OK label hides OK and centres Cancel. Otherwise, a null Cancel label hides Cancel
		// and centres OK.
		if (elem.okButton == null) {
			_btnOK.gameObject.SetActive(false);
			_btnCancel.transform.localPosition = Vector3.zero;
		} else {
			if (elem.cancelButton == null) {
				_btnCancel.gameObject.SetActive(false);
				_btnOK.transform.localPosition = Vector3.zero;
			}
		}
		if (elem.okButton != null)
		{
			_btnOK.gameObject.SetActive(true);
			_btnOK.isEnabled = true;
			_okMsg.text  = elem.okButton;
		}

		if (elem.cancelButton != null)
		{
			_btnCancel.gameObject.SetActive(true);
			_btnCancel.isEnabled = true;
			_cancelMsg.text   = elem.cancelButton;
		}

		// init
		SequenceManager.EnableInput (false);
		_webHide = false;
		var webView = WebViewer.FindWebViewInstance (null, true);
		if (webView != null) {
			_webHide = true;
			webView.SendMessage ("SetVisibility", false, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Disables OK, plays a sound and calls back with true before the panel starts closing.
	/// </summary>
	void Execute()
	{
		if (_decided)
			return;
		
		_btnOK.isEnabled = false;
		_decided = true;
		SoundManager.GetSePlayer ().PlaySE ("SE_TOUCH");
		if (_callback != null)
			_callback(true);

		// Playing in reverse closes the panel, and TweenEventReceiver finishes the teardown.
		_tweenPanel.Play(false);
		_isPlayingTween = true;
		var webView = WebViewer.FindWebViewInstance (null, false);
		if (webView != null && _webHide) {
			webView.SendMessage ("SetVisibility", true, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Mirrors Execute, but calls back with false.
	/// </summary>
	void Cancel ()
	{
		if (_decided)
			return;
		
		_btnCancel.isEnabled = false;
		_decided = true;
		SoundManager.GetSePlayer ().PlaySE ("SE_CANCEL");
		if (_callback != null)
			_callback(false);

		_tweenPanel.Play (false);
		_isPlayingTween = true;
		var webView = WebViewer.FindWebViewInstance (null, false);
		if (webView != null && _webHide) {
			webView.SendMessage ("SetVisibility", true, SendMessageOptions.DontRequireReceiver);
		}
	}
	

	/// <summary>
	/// A forward finish means the open animation ended, so the window stays. A reverse finish
	/// restores input, destroys the window and advances the queue.
	/// </summary>
	void TweenEventReceiver()
	{
		_isPlayingTween = false;
		if (_tweenPanel.direction == AnimationOrTween.Direction.Forward) {
			SequenceManager.EnableInput (false);
			return;
		}

		SequenceManager.EnableInput (true);
		gameObject.SetActive (false);

		Destroy (gameObject);
		CheckNextWindow (this);
	}
}
