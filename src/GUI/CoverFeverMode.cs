/// <summary>
/// Fever modes of a cover event as ItemListItem compares them with daCover.feverMode.
/// </summary>
public static class CoverFeverMode
{
	/// <summary>
	/// A const, so it can serve as a case label or default value.
	/// </summary>
	public const FeverType DEFAULT = FeverType.None;
}
