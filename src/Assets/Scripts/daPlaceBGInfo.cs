/// <summary>
/// Town background layout (worldinfo.place_bg): scale x/y and offset.
/// </summary>
public class daPlaceBGInfo
{
	public int		id;
	public float	x = 1f;
	public float	y = 1f;
	public float	ofs_x;
	public float	ofs_y;
}
