/// <summary>
/// Arena team as sent to the server (serialized as JSON: atm = main card indexes, ats = sub).
/// </summary>
public class daTeamFormat
{
	/// <summary>
	/// Same layout as daPartyForm: four main, two sub, -1 for an empty slot.
	/// </summary>
	public long[]	atm = new long[4] { -1L, -1L, -1L, -1L };
	public long[]	ats = new long[2] { -1L, -1L };
}
