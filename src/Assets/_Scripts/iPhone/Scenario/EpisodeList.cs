/// <summary>
/// A group of episodes of the episodeinfo master (a side story, a campaign, or the episodes of character id).
/// </summary>
public class EpisodeList
{
	/// <summary>
	/// daEpisode reads id only for chara lists, where it is the character id. Side and campaign
	/// lists are numbered by array position, and hide is not read there.
	/// </summary>
	public int				id;
	public bool				hide;
	public EpisodeInfo[]	episode;
}
