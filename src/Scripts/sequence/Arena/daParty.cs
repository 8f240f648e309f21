/// <summary>
/// An arena party: 4 main and 2 sub cards.
/// </summary>
public class daParty
{
	public enum EPartyValid {
		eValid = 0,
		eInvalid,
	}

	public const int MAIN_NUM = 4;
	public const int SUB_NUM = 2;

	public daArenaCard[]	main;
	public daArenaCard[]	sub;

	/// <summary>
	/// Slots start null until cards are assigned; Update skips empty slots.
	/// </summary>
	public void Initialize()
	{
		main = new daArenaCard[MAIN_NUM];
		sub = new daArenaCard[SUB_NUM];
	}

	/// <summary>
	/// Updates each filled slot, main before sub, and tolerates arrays left null without
	/// Initialize.
	/// </summary>
	public void Update()
	{
		if (main != null) {
			foreach (daArenaCard card in main) {
				if (card != null) card.Update();
			}
		}
		if (sub != null) {
			foreach (daArenaCard card in sub) {
				if (card != null) card.Update();
			}
		}
	}
}
