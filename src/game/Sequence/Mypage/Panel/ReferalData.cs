/// <summary>
/// A page of the player's referrals (/user/referrals).
/// </summary>
public class ReferalData
{
	/// <summary>
	/// Count of all referrals; friendInfo holds only the current page.
	/// </summary>
	public int				totalRow;
	public int				currentpage;
	public int				perPage;
	public string			pageText;
	public FriendInfo[]		friendInfo;
}
