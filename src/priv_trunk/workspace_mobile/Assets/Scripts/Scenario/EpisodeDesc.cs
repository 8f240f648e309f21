/// <summary>
/// Where a quest sits in the episodes: id (character id for character episodes, else the group index),
/// index of the episode, its name, and step = index of the quest in the episode.
/// </summary>
public class EpisodeDesc
{
	public int		id;
	public int		index;
	public string	name;
	public int		step;
}
