using UnityEngine;

/// <summary>
/// Runs in the editor too, so titles resize while they are being edited.
/// </summary>
[ExecuteInEditMode]
public class AutoSizeTitle : MonoBehaviour {

	public UILabel titleText;

	public UISprite backgroundSprite;

	// the two possible sprites that can be at the edges of the background sprite
	public UISprite leftEdgeDecorSprite;
	public UISprite rightEdgeDecorSprite;

	[Tooltip("Indicate if the right edge decor needs to be flipped in the X-axis (or not)")]
	public bool rightEdgeDecorFlip;

	public Vector3 edgeDecorTransform;

	[Tooltip("Space between left/right edges of text and left/right edges of background sprite")]
	public int textToEdgeSpace = 39;

	[Tooltip("How far to offset decor - negative to move inwards, positive to move outwards")]
	public int decorInsetSpace = -4;

	private int textWidth = 0;

	private string currentText;

	// Use this for initialization
	void Start () {
		updateBackgroundSprites ();
	}

	private void updateBackgroundSprites() {
		Vector3 backgroundSpriteTransform = backgroundSprite.transform.localScale;
		currentText = titleText.text;
		textWidth = titleText.lineWidth;

		// For example, a lineWidth of 200 with 39 spacing gives a background width of 278.
		backgroundSpriteTransform.x = textWidth + textToEdgeSpace * 2;

		backgroundSprite.transform.localScale = backgroundSpriteTransform;

		// Starting from the background's position keeps the decor at its y and z.
		Vector3 decorSpriteTransform = backgroundSprite.transform.localPosition;

		if(leftEdgeDecorSprite != null) {
			// For example, a centre of 0, width 278 and inset -4 put the left decor at -143 and
			// the right decor at 143.
			decorSpriteTransform.x = backgroundSprite.transform.localPosition.x - (backgroundSprite.transform.localScale.x / 2) + decorInsetSpace;

			leftEdgeDecorSprite.transform.localPosition = decorSpriteTransform;
			leftEdgeDecorSprite.transform.localScale = edgeDecorTransform;
			leftEdgeDecorSprite.MakePixelPerfect();
		}

		if(rightEdgeDecorSprite != null) {
			Vector3 decorScale = edgeDecorTransform;
			if(rightEdgeDecorFlip) {
				decorScale.x *= -1;
			}

			decorSpriteTransform.x = backgroundSprite.transform.localPosition.x + (backgroundSprite.transform.localScale.x / 2) + (-1 * decorInsetSpace);

			rightEdgeDecorSprite.transform.localPosition = decorSpriteTransform;
			rightEdgeDecorSprite.transform.localScale = decorScale;
			rightEdgeDecorSprite.MakePixelPerfect();
		}

		backgroundSprite.MakePixelPerfect();
	}

	// Update is called once per frame
	void Update () {
		// if we notice the width of the text box has changed - 
		// or the text itself has changed - update the background size.
		if (textWidth != titleText.lineWidth || titleText.text != currentText) {
			updateBackgroundSprites();
		}
	}
}
