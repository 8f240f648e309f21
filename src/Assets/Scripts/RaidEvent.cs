/// <summary>
/// Raid event schedule (GAME_DATA.raid). Times are server unix times.
/// </summary>
public class RaidEvent
{
	public int		raid_id;
	public int		event_start;
	public int		event_end;
	public int		close;
	public int		full_time;
	public int		part_time;
	public float	atk_up;
	public bool		disable_continue;

	/// <summary>The raid event is running now.</summary>
	public bool isOpen {
		get {
			int now = DataManager.getServerTime();
			// Needs a nonzero event_start. The start second counts as open, while the event_end
			// second does not.
			return event_start > 0 && event_start <= now && now < event_end;
		}
	}

	/// <summary>The raid event has not started yet.</summary>
	public bool isBefore {
		get { return DataManager.getServerTime() < event_start; }
	}
}
