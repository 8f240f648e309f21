// Stand-in for UnityEngine.LogType (Unity engine): the kinds of log message, Unity's numbers.
namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}
}
