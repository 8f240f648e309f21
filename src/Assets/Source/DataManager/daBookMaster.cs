/// <summary>
/// The booklist master: { "booklist": [ BookList per BOOK_TYPE (MAIN, CHAIN, COVER, EVENT, COLLABO, FREE) ] }.
/// </summary>
public class daBookMaster
{
	public BookList[]	booklist;

	public void clear()
	{
		booklist = null;
	}

	public BookList GetBookList(BOOK_TYPE type)
	{
		// The array index is the BOOK_TYPE value, so booklist must follow the enum order.
		int index = (int)type;
		if (booklist == null || index < 0 || index >= booklist.Length || booklist[index] == null) {
			// A new empty list is returned on each miss and is not stored, so callers can always
			// iterate the result.
			return new BookList { list = new BookData[0] };
		}
		return booklist[index];
	}
}
