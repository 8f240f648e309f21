// Stand-in for NGUI's UISlicedSprite (Tasharen NGUI 2.x): a nine-sliced sprite.
public class UISlicedSprite : UISprite
{
	public override Type type { get { return Type.Sliced; } }
}
