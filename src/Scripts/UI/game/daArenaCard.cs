/// <summary>
/// A card of an arena party as the server sends it (card_id, card_idx, lv).
/// It is a CardInfo so that a party's cards can be copied into CardInfo arrays.
/// </summary>
public class daArenaCard : CardInfo
{
	public int	card_id;
	public long	card_idx = -1L;

	public daArenaCard()
	{
	}

	/// <summary>Copies the server fields onto the CardInfo ones and recomputes them.</summary>
	public void Update()
	{
		ID = card_id;
		idx = card_idx;
		type = CardType.Chara;
		update();
	}
}
