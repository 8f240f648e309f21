// Stand-in for NGUI's UIFilledSprite (Tasharen NGUI 2.x): a sprite drawn in part, by fillAmount.
public class UIFilledSprite : UISprite
{
	public override Type type { get { return Type.Filled; } }

	public override string DumpText() {
		return spriteName + " fill=" + fillAmount.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
	}
}
