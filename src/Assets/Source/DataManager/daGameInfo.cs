/// <summary>
/// Game-wide information from GAME_DATA (global settings, events, versions, feature status) and banners.
/// </summary>
public class daGameInfo
{
	// interval (seconds) at which the map screen refreshes the temporary data (/tmp)
	public int				TmpDataRefreshInterval = 300;

	/// <summary>
	/// These start null until filled: settings, version, crafting, apBuddy, vipStatus and banner.
	/// raid, cover, gauntlet and arena always start as empty objects.
	/// </summary>
	public GlobalInfo		settings;
	public RaidEvent		raid = new RaidEvent();
	public CoverEvent		cover = new CoverEvent();
	public VersionInfo		version;
	public AreaStatus		gauntlet = new AreaStatus();
	public CraftingStatus	crafting;
	public ArenaStatus		arena = new ArenaStatus();
	public AreaStatus		apBuddy;
	public VIPStatus		vipStatus;
	public BannerInfo[]		banner;
}
