/// <summary>
/// Silent replacement of UnityEngine.Debug, taken by "using Debug = FakeDebug;" in editor builds
/// of the files that must not log.
/// </summary>
public static class FakeDebug {
}
