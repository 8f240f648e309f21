// Stand-in for NGUI's TweenColor (Tasharen NGUI 2.x): tweens the colour of a widget.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;

	/// <summary>
	/// Only a UIWidget among the children gets coloured here, while NGUI's TweenColor also colours
	/// a Light or a renderer's material.
	/// </summary>
	public Color color {
		get {
			if (mWidget == null) mWidget = NGUITools.FindInChildren<UIWidget>(gameObject);
			return (mWidget != null) ? mWidget.color : Color.black;
		}
		set {
			if (mWidget == null) mWidget = NGUITools.FindInChildren<UIWidget>(gameObject);
			if (mWidget != null) mWidget.color = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) {
		color = Color.Lerp(from, to, factor);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color) {
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.from = comp.color;
		comp.to = color;
		if (duration <= 0f) {
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
