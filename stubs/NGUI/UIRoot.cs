// Stand-in for NGUI's UIRoot (Tasharen NGUI 2.x): the root of a UI; its height in virtual pixels.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		PixelPerfect,
		FixedSize,
		FixedSizeOnMobiles,
	}

	public static List<UIRoot> list = new List<UIRoot>();

	public Scaling scalingStyle = Scaling.FixedSize;
	public bool automatic = false;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	/// Height of the UI in virtual pixels.
	public int activeHeight {
		get {
			if (scalingStyle == Scaling.FixedSize || automatic == false) return Mathf.Max(2, manualHeight);
			int height = Mathf.Max(2, Screen.height);
			if (height < minimumHeight) return minimumHeight;
			if (height > maximumHeight) return maximumHeight;
			return height;
		}
	}

	public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

	public float GetPixelSizeAdjustment(int height) {
		height = Mathf.Max(2, height);
		if (scalingStyle == Scaling.FixedSize) return (float)manualHeight / height;
		if (height < minimumHeight) return (float)minimumHeight / height;
		if (height > maximumHeight) return (float)maximumHeight / height;
		return 1f;
	}

	/// <summary>
	/// NGUI's UIRoot also rescales its transform to fit activeHeight every frame; this stub never
	/// touches the transform.
	/// </summary>
	protected virtual void Awake() { list.Add(this); }

	protected virtual void OnDestroy() { list.Remove(this); }
}
