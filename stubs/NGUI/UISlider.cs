// Stand-in for NGUI's UISlider (Tasharen NGUI 2.x): a value in 0..1 (optionally in steps) that reports its changes.
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public enum Direction
	{
		Horizontal,
		Vertical,
	}

	public delegate void OnValueChange(float val);

	public static UISlider current;

	public Transform foreground;
	public Transform thumb;
	public Direction direction = Direction.Horizontal;
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	public OnValueChange onValueChange;
	public int numberOfSteps = 0;

	[SerializeField] float rawValue = 1f;

	public float sliderValue {
		get {
			float val = rawValue;
			if (numberOfSteps > 1) val = Mathf.Round(val * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return val;
		}
		set { Set(value, false); }
	}

	protected virtual void Start() {
		Set(rawValue, true);
	}

	/// Sets the raw value; on a change (or when forced) tells onValueChange and eventReceiver.functionName.
	public void Set(float input, bool force) {
		float val = Mathf.Clamp01(input);
		if (val < 0.001f) val = 0f;
		float prevStep = sliderValue;
		rawValue = val;
		float nextStep = sliderValue;
		if (force || prevStep != nextStep) {
			current = this;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName)) {
				eventReceiver.SendMessage(functionName, nextStep, SendMessageOptions.DontRequireReceiver);
			}
			if (onValueChange != null) onValueChange(nextStep);
			current = null;
		}
	}

	public void ForceUpdate() { Set(rawValue, true); }
}
