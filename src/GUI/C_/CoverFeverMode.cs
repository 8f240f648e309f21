public enum CoverFeverMode
{
	DEFAULT = 0,
}
