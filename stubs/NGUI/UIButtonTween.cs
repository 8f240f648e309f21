// Stand-in for NGUI's UIButtonTween (Tasharen NGUI 2.x): plays the tweens of a target when the trigger happens.
using AnimationOrTween;
using UnityEngine;

public class UIButtonTween : MonoBehaviour
{
	public GameObject tweenTarget;
	public int tweenGroup = 0;
	public Trigger trigger = Trigger.OnClick;
	public Direction playDirection = Direction.Forward;
	public bool resetOnPlay = false;
	public EnableCondition ifDisabledOnPlay = EnableCondition.DoNothing;
	/// <summary>
	/// Here this only applies when the target has no tweens at all; NGUI's UIButtonTween also
	/// disables the target once its tweens finish.
	/// </summary>
	public DisableCondition disableWhenFinished = DisableCondition.DoNotDisable;
	public bool includeChildren = false;
	public GameObject eventReceiver;
	public string callWhenFinished;
	public UITweener.OnFinished onFinished;

	bool mHighlighted = false;

	protected virtual void Start() {
		if (tweenTarget == null) tweenTarget = gameObject;
	}

	protected virtual void OnHover(bool isOver) {
		if (!enabled) return;
		if (trigger == Trigger.OnHover || (trigger == Trigger.OnHoverTrue && isOver) || (trigger == Trigger.OnHoverFalse && !isOver)) Play(isOver);
		mHighlighted = isOver;
	}

	protected virtual void OnPress(bool isPressed) {
		if (!enabled) return;
		if (trigger == Trigger.OnPress || (trigger == Trigger.OnPressTrue && isPressed) || (trigger == Trigger.OnPressFalse && !isPressed)) Play(isPressed);
	}

	protected virtual void OnClick() {
		if (enabled && trigger == Trigger.OnClick) Play(true);
	}

	protected virtual void OnDoubleClick() {
		if (enabled && trigger == Trigger.OnDoubleClick) Play(true);
	}

	protected virtual void OnSelect(bool isSelected) {
		if (!enabled) return;
		if (trigger == Trigger.OnSelect || (trigger == Trigger.OnSelectTrue && isSelected) || (trigger == Trigger.OnSelectFalse && !isSelected)) Play(true);
	}

	protected virtual void OnActivate(bool isActive) {
		if (!enabled) return;
		if (trigger == Trigger.OnActivate || (trigger == Trigger.OnActivateTrue && isActive) || (trigger == Trigger.OnActivateFalse && !isActive)) Play(isActive);
	}

	/// Plays (or toggles) every tween of the group on the target (and its children if asked).
	public void Play(bool forward) {
		GameObject go = (tweenTarget == null) ? gameObject : tweenTarget;
		if (!go.activeInHierarchy) {
			if (ifDisabledOnPlay != EnableCondition.EnableThenPlay) return;
			NGUITools.SetActive(go, true);
		}
		UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>();
		if (tweens == null || tweens.Length == 0) {
			if (disableWhenFinished != DisableCondition.DoNotDisable) NGUITools.SetActive(go, false);
			return;
		}
		if (playDirection == Direction.Reverse) forward = !forward;
		for (int i = 0; i < tweens.Length; ++i) {
			UITweener tw = tweens[i];
			if (tw.tweenGroup != tweenGroup) continue;
			if (resetOnPlay) tw.ResetForward(forward);
			if (playDirection == Direction.Toggle) tw.Toggle();
			else tw.Play(forward);
			if (onFinished != null) tw.onFinished = onFinished;
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished)) {
				tw.eventReceiver = eventReceiver;
				tw.callWhenFinished = callWhenFinished;
			}
		}
	}
}
