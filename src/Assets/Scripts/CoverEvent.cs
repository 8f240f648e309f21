/// <summary>
/// Cover (area conquest) event schedule (GAME_DATA.cover). The event is shown from dist_start to
/// dist_end and can be played until event_end; between event_end and dist_end only the results show.
/// </summary>
public class CoverEvent
{
	public int		area_id;
	public string	name;
	public int		dist_start;
	public int		dist_end;
	public int		event_end;

	public bool isOpen {
		get {
			int now = DataManager.getServerTime();
			// The window is half-open: now equal to dist_end already counts as closed. A
			// dist_start of 0 or below means no event and is never open.
			return dist_start > 0 && dist_start <= now && now < dist_end;
		}
	}

	public bool isPlayable {
		// Playable is a sub-window of isOpen, so an event_end later than dist_end has no effect.
		get { return isOpen && DataManager.getServerTime() < event_end; }
	}
}
