/// <summary>
/// A top banner (/data/banner result) or one the client makes for raid / cover events.
/// start/end are server times (0 = no limit); target holds BannerTarget bits (0 = every platform).
/// </summary>
public class BannerInfo
{
	public int			id;
	public string		name;
	public BannerType	type = BannerType.NONE;
	public string		url;
	/// <summary>
	/// TopBannerChain looks this id up for the quest digest and the episode numbers.
	/// </summary>
	public int			quest_id;
	public int			area_id;
	public int			place_id;
	public int			start;
	public int			end;
	public int			status;
	public BannerTarget	target;
}
