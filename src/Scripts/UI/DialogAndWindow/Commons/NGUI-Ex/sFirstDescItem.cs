/// <summary>
/// A first-time guide page: title, message and the client flag set once it is read.
/// </summary>
public struct sFirstDescItem
{
	public string		title;
	public string		message;
	public USER_FLAGS	flag;
}
