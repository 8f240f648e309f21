/// <summary>
/// A book of the booklist master: a story with its chapter quests, shown from release_time (-1 = never).
/// </summary>
public class BookData
{
	public int		id;
	public string	title;
	public string	desc;
	public int[]	quest_list;
	public int		release_time;
}
