// Stand-in for TagManagerObject (Google Tag Manager plugin): the container's values; no container is ever loaded,
// so every key answers its default: false, 0 and the empty string.
public class TagManagerObject
{
	public bool GetBoolean(string key) { return false; }
	public double GetDouble(string key) { return 0.0; }
	public string GetString(string key) { return string.Empty; }
}
