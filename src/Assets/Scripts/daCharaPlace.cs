/// <summary>
/// Birthplace of characters (worldinfo.chara_place).
/// </summary>
public class daCharaPlace
{
	public int		id;
	public string	name;
}
