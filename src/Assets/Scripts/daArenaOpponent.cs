/// <summary>
/// The opponent of the arena battle being entered (arena_opponent).
/// </summary>
public class daArenaOpponent
{
	public int		id;
	public string	name;
	public daParty	party;

	/// <summary>Makes the party's cards usable as CardInfo.</summary>
	public void Update()
	{
		// A missing party is replaced by an empty one, so party.Update never runs on null.
		if (party == null) {
			party = new daParty();
			party.Initialize();
		}
		party.Update();
	}
}
