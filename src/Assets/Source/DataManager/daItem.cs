/// <summary>
/// The itemlist master: { "itemlist": [ { "id": int, "name": string, "text": string }, ... ] }.
/// </summary>
public class daItem
{
	/// <summary>
	/// One entry of itemlist; GetName searches these by id.
	/// </summary>
	public class ItemData
	{
		public int		id;
		public string	name;
		public string	text;
	}

	public ItemData[]	itemlist;

	public void clear()
	{
		itemlist = null;
	}

	/// <summary>Name of an item, or an empty string when the master does not hold it.</summary>
	public string GetName(int id)
	{
		// Linear scan on every call. On a duplicate id the first entry wins, and a null name comes
		// back as an empty string, never null.
		if (itemlist != null) {
			foreach (ItemData item in itemlist) {
				if (item != null && item.id == id) return item.name ?? string.Empty;
			}
		}
		return string.Empty;
	}
}
