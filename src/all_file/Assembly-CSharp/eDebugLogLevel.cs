/// <summary>
/// Severity of a debug log message, ordered from Normal up to Error.
/// </summary>
public enum eDebugLogLevel
{
	Normal,
	Warning,
	Error
}
