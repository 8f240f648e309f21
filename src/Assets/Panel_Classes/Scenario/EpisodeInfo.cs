/// <summary>
/// One episode of the episodeinfo master: its name, the titles of its chapters and their quest ids.
/// </summary>
public class EpisodeInfo
{
	public string	name;
	public string[]	title;
	/// <summary>
	/// Entry i goes with title[i]. An episode with a null quest array is left out of the list.
	/// </summary>
	public int[]	quest;
}
