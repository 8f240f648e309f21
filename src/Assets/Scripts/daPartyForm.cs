/// <summary>
/// Arena party of the player as card indexes (-1 = empty slot).
/// </summary>
public class daPartyForm
{
	/// <summary>
	/// Four main and two sub slots, all empty by default.
	/// </summary>
	public long[]	main = new long[4] { -1L, -1L, -1L, -1L };
	public long[]	sub = new long[2] { -1L, -1L };

	public daPartyForm Clone()
	{
		daPartyForm ret = new daPartyForm();
		// Arrays are copied, so editing the clone leaves this form unchanged.
		ret.main = (main != null) ? (long[])main.Clone() : null;
		ret.sub = (sub != null) ? (long[])sub.Clone() : null;
		return ret;
	}

	/// <summary>Result of CheckValidTeam; callers read it as daParty.EPartyValid or as daArena.PARTYSELECT_ERROR.</summary>
	public struct ValidResult
	{
		public bool valid;

		public static implicit operator daParty.EPartyValid(ValidResult r)
		{
			return r.valid ? daParty.EPartyValid.eValid : daParty.EPartyValid.eInvalid;
		}

		public static implicit operator daArena.PARTYSELECT_ERROR(ValidResult r)
		{
			return r.valid ? daArena.PARTYSELECT_ERROR.VALID : daArena.PARTYSELECT_ERROR.NONE;
		}
	}

	/// <summary>A party is valid when at least one main slot holds a card.</summary>
	public ValidResult CheckValidTeam()
	{
		ValidResult ret = new ValidResult();
		if (main != null) {
			foreach (long idx in main) {
				// Sub slots are not checked. Example: main {-1,-1,5,-1} is valid; all -1 or a null
				// main is not.
				if (idx > -1L) ret.valid = true;
			}
		}
		return ret;
	}
}
