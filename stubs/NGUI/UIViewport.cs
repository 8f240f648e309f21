// Stand-in for NGUI's UIViewport (Tasharen NGUI 2.x): fits a camera's view to a rectangle of the UI.
using UnityEngine;

public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;
}
