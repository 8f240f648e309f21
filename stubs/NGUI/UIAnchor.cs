// Stand-in for NGUI's UIAnchor (Tasharen NGUI 2.x): which side of the screen (or container) an object sticks to.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public Camera uiCamera = null;
	public GameObject container = null;
	public UIWidget widgetContainer = null;
	public UIPanel panelContainer = null;
	public Side side = Side.Center;
	public bool halfPixelOffset = true;
	public bool runOnlyOnce = false;
	public Vector2 relativeOffset = Vector2.zero;
	public Vector2 pixelOffset = Vector2.zero;
}
