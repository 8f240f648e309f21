/// <summary>
/// Server connection settings file. The game reads nothing from it yet; the server hosts are set by Utility.CheckURL.
/// </summary>
public class FileConfig
{
	/// <summary>
	/// Only stored; nothing in this class reads it.
	/// </summary>
	private string _fileName;

	public FileConfig( string fileName )
	{
		_fileName = fileName;
	}
}
