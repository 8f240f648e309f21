/// <summary>
/// Character reinforcement material (chararein of the charainfo master; filled by charaReinParam_).
/// </summary>
public class charaReinParam
{
	public int		exp;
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
