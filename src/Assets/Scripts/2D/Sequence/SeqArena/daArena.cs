/// <summary>
/// Arena (PvP ladder) state: filled from ARENA_INFO, plus the client-side selection state.
/// </summary>
public class daArena
{
	public enum ArenaMode {
		Normal = 0,
		Revenge = 1,
	}

	public enum PARTYSELECT {
		NONE = 0,
		ATTACK,
		DEFEND,
	}

	public enum PARTYSELECT_ERROR {
		NONE = 0,
		VALID,
	}

	// server data
	public int				curr_rank;
	public int				points;
	public int				win_streak;
	public int				bonus_points;
	public int				bonus_atk;
	public int				bonus_hp;
	public float			rank_pct;
	public int				battle_cnt;
	public int				battle_limit;
	public int				battle_interval;
	public int				battle_time_left;
	public int				reset_time_left;
	public int				collect;
	public daArenaReward[]	curr_rewards;
	public daPlayerInfo[]	challenge_list;
	public daPartyForm		def_party;
	public daPartyForm		attack_party;
	public daArenaResult	battle_result;
	public daArenaOpponent	Current_Opponent;

	// client state
	public int				ChallengerPos;
	public bool				RevengeMode;
	public daParty			cur_opp;
	public int				cur_oppID;
	public string			cur_oppName;
	public PARTYSELECT		partySelecttype = PARTYSELECT.NONE;

	/// <summary>
	/// Created on first use by GetPartyManager and dropped by DestroyPartyManager.
	/// </summary>
	private PartyManager	_partyManager;

	/// <summary>
	/// Callers get the same instance on every call until DestroyPartyManager runs.
	/// </summary>
	public PartyManager GetPartyManager()
	{
		if (_partyManager == null) {
			_partyManager = new PartyManager();
		}
		return _partyManager;
	}

	/// <summary>
	/// Only drops the reference. The next GetPartyManager call builds a new PartyManager instead of
	/// reusing the old one.
	/// </summary>
	public void DestroyPartyManager()
	{
		_partyManager = null;
	}
}
