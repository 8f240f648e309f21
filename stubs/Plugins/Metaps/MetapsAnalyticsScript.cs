// Stand-in for MetapsAnalyticsScript (Metaps analytics SDK): sends nothing.
public static class MetapsAnalyticsScript
{
	public static void SetLogEnabled(bool enabled)
	{
	}
}
