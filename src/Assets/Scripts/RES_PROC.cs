/// <summary>
/// How a body node of a server answer is applied to the local data.
/// </summary>
public enum RES_PROC {
	REPLACE,
	OVERRIDE,
	/// <summary>
	/// The explicit 2 equals its implicit value, so REMOVE stays 3.
	/// </summary>
	APPEND = 2,
	REMOVE,
}
