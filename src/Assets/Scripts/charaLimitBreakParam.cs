/// <summary>
/// Character limit-break material (charalb of the charainfo master; filled by charaLimitBreakParam_).
/// </summary>
public class charaLimitBreakParam
{
	public int		id;
	public int		jobtype;
	public string	name;
	public string	profile;
	public int		rarity;
	public int		ring;

	public int GetRarityIndex()
	{
		// The raw rarity goes through the same index the card textures use.
		return CardInfo.GetRarityIndex(this.rarity);
	}
}
