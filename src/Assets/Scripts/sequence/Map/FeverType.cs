/// <summary>
/// Fever levels 0 to 2; AreaCompState labels only GreatFever differently.
/// </summary>
public enum FeverType
{
	None = 0,
	Fever,
	GreatFever,
}
