// Stand-in for FBResult (Facebook SDK for Unity, global namespace): the answer given to a FacebookDelegate.
public class FBResult
{
	readonly string m_Text;
	readonly string m_Error;

	public FBResult(string text, string error = null)
	{
		m_Text = text;
		m_Error = error;
	}

	public string Text { get { return m_Text; } }
	public string Error { get { return m_Error; } }
}
