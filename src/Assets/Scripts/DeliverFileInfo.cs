/// <summary>
/// A file served by the download server: its folder and its name.
/// </summary>
public class DeliverFileInfo {
	public string folder;
	public string file;

	public DeliverFileInfo(string folder, string file) {
		this.folder = folder;
		this.file = file;
	}

	// Path relative to the download root and to the local documents folder
	public string path {
		// Example: folder "img" and file "a.png" give "img/a.png".
		get { return folder + "/" + file; }
	}
}
