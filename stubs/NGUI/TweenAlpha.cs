// Stand-in for NGUI's TweenAlpha (Tasharen NGUI 2.x): tweens the alpha of a widget or of a panel.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIWidget mWidget;
	UIPanel mPanel;
	bool mFound;

	void Find() {
		if (mFound && (mWidget != null || mPanel != null)) return;
		mFound = true;
		mPanel = NGUITools.Find<UIPanel>(gameObject);
		if (mPanel == null) mWidget = NGUITools.FindInChildren<UIWidget>(gameObject);
	}

	public float alpha {
		get {
			Find();
			if (mWidget != null) return mWidget.alpha;
			if (mPanel != null) return mPanel.alpha;
			return 0f;
		}
		set {
			Find();
			if (mWidget != null) mWidget.alpha = value;
			else if (mPanel != null) mPanel.alpha = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) {
		alpha = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha) {
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.alpha;
		comp.to = alpha;
		if (duration <= 0f) {
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
