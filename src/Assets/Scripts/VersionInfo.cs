/// <summary>
/// Versions of the master data on the server (GAME_DATA "version").
/// </summary>
public class VersionInfo {
	/// <summary>
	/// Each field holds the server version of the master with the same name.
	/// </summary>
	public int charainfo;
	public int motionlist;
	public int weaponlist;
	public int skilllist;
	public int episodeinfo;
	public int questdigest;
	public int worldinfo;
	public int itemlist;
	public int booklist;
	public int missionlist;
	public int battleinfo;
	public int bossinfo;
	public int various;
	public int bundleinfo;
}
