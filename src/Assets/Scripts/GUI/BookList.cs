/// <summary>
/// The books of one BOOK_TYPE.
/// </summary>
public class BookList
{
	public BookData[]	list;
}
