/// <summary>
/// A world (home) of worldinfo.world: its area and texts.
/// </summary>
public class daWorldInfo
{
	public int		id;
	public int		areaId;
	public string	name;
	public string	text;
}
