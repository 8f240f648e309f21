// Stand-in for NGUI's UIInput (Tasharen NGUI 2.x): a text field shown through its label; submits to onSubmit and eventReceiver.functionName.
using UnityEngine;

public class UIInput : MonoBehaviour, IDumpable
{
	public enum KeyboardType
	{
		Default = 0,
		ASCIICapable = 1,
		NumbersAndPunctuation = 2,
		URL = 3,
		NumberPad = 4,
		PhonePad = 5,
		NamePhonePad = 6,
		EmailAddress = 7,
	}

	public delegate char Validator(string currentText, char nextChar);
	public delegate void OnSubmit(string inputString);

	public static UIInput current;

	public UILabel label;
	public int maxChars = 0;
	public string caratChar = "|";
	public Validator validator;
	public KeyboardType type = KeyboardType.Default;
	public bool isPassword = false;
	public bool autoCorrect = false;
	public bool useLabelTextAtStart = false;
	public Color activeColor = Color.white;
	public GameObject selectOnTab;
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	public OnSubmit onSubmit;

	string mText = "";
	string mDefaultText = "";
	Color mDefaultColor = Color.white;
	bool mDoInit = true;

	public virtual string text {
		get {
			if (mDoInit) Init();
			return mText;
		}
		set {
			if (mDoInit) Init();
			mText = value ?? "";
			if (maxChars > 0 && mText.Length > maxChars) mText = mText.Substring(0, maxChars);
			UpdateLabel();
		}
	}

	public string defaultText {
		get {
			if (mDoInit) Init();
			return mDefaultText;
		}
		set {
			if (mDoInit) Init();
			mDefaultText = value ?? "";
			UpdateLabel();
		}
	}

	public bool selected {
		get { return UICamera.selectedObject == gameObject; }
		set {
			if (!value && UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
			else if (value) UICamera.selectedObject = gameObject;
		}
	}

	protected virtual void Awake() { if (mDoInit) Init(); }

	void Init() {
		mDoInit = false;
		if (label == null) label = NGUITools.FindInChildren<UILabel>(gameObject);
		if (label != null) {
			if (useLabelTextAtStart) mText = label.text;
			mDefaultText = label.text;
			mDefaultColor = label.color;
			label.supportEncoding = false;
			label.password = isPassword;
		}
	}

	void UpdateLabel() {
		if (label == null) return;
		// No caret is shown here, while NGUI adds caratChar to the label while the field is
		// selected.
		string shown = string.IsNullOrEmpty(mText) ? mDefaultText : mText;
		label.supportEncoding = false;
		label.text = shown;
		label.color = (!string.IsNullOrEmpty(mText) || shown != mDefaultText) ? activeColor : mDefaultColor;
	}

	/// Text typed by the user: characters are added (through the validator), a new line submits.
	public void OnInput(string input) {
		// Typed text arrives only through this call, because there is no Update; NGUI also reads
		// the keyboard each frame while the field is selected.
		if (mDoInit) Init();
		string t = mText;
		foreach (char ch in input) {
			if (ch == '\b') {
				if (t.Length > 0) t = t.Substring(0, t.Length - 1);
			} else if (ch == '\r' || ch == '\n') {
				text = t;
				Submit();
				return;
			} else if (ch >= ' ') {
				char c = ch;
				if (validator != null) c = validator(t, c);
				if (c == 0) continue;
				if (maxChars > 0 && t.Length >= maxChars) continue;
				t += c;
			}
		}
		text = t;
	}

	/// What NGUI does on Enter: current is set, onSubmit and eventReceiver.functionName get the text, the field is deselected.
	public void Submit() {
		if (mDoInit) Init();
		current = this;
		if (onSubmit != null) onSubmit(mText);
		if (eventReceiver == null) eventReceiver = gameObject;
		if (!string.IsNullOrEmpty(functionName)) eventReceiver.SendMessage(functionName, mText, SendMessageOptions.DontRequireReceiver);
		current = null;
		selected = false;
	}

	public string DumpText() {
		return text;
	}
}
