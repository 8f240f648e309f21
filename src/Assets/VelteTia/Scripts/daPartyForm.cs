/// <summary>
/// Arena party of the player as card indexes (-1 = empty slot).
/// </summary>
public class daPartyForm
{
	public long[]	main = new long[4] { -1L, -1L, -1L, -1L };
	public long[]	sub = new long[2] { -1L, -1L };

	public daPartyForm Clone()
	{
		daPartyForm ret = new daPartyForm();
		ret.main = (main != null) ? (long[])main.Clone() : null;
		ret.sub = (sub != null) ? (long[])sub.Clone() : null;
		return ret;
	}

	/// <summary>A party is valid when at least one main slot holds a card.</summary>
	public daParty.EPartyValid CheckValidTeam()
	{
		if (main != null) {
			foreach (long idx in main) {
				if (idx > -1L) return daParty.EPartyValid.eValid;
			}
		}
		return daParty.EPartyValid.eInvalid;
	}
}
