// Stand-in for NGUI's UIDrawCall (Tasharen NGUI 2.x): only its Clipping enum, used by panels.
public class UIDrawCall
{
	public enum Clipping
	{
		None,
		HardClip,
		AlphaClip,
		SoftClip,
	}
}
