/// <summary>
/// Settings of one limited deal (an entry of limdeal_settings).
/// </summary>
public class LimitedDealData
{
	public bool		enabled;
	/// <summary>
	/// LimitedDealCondition.Init copies this into _condition.
	/// </summary>
	public int		threshold;
	public string	key;
}
