using UnityEngine;

// UI root that scales the UI to a fixed virtual width (the screen height follows the aspect ratio).
public class NGUIRootCustom : MonoBehaviour
{
	public int		manualWidth = 960;
	public int		manualHeight = 640;

	void Awake()
	{
		UpdateScale();
	}

	private void UpdateScale()
	{
		// A zero or negative width would make the scale below divide by zero, so the current scale
		// is kept.
		if( manualWidth <= 0 ) {
			return;
		}
		// Example: a 1136x640 screen with manualWidth 960 gives 2*1136/(640*960) ≈ 0.0037.
		float size = 2f * Screen.width / ( (float)Screen.height * manualWidth );
		transform.localScale = new Vector3( size, size, size );
	}
}
