/*
 * Keeps a 64-bit set of unlocked achievements for each player, saves it to PlayerPrefs as a
 * decimal string under a key built from the player's open_id, and reports unlocks to
 * GameCenterManager using the matching string in ACHIEVEMENT_KEYS. Boot clears the in-memory state
 * and starts authentication, and Init then reloads the saved bits, so Init needs the player data
 * to exist. UpdateAchievementProgress sets a bit, saves at once and reports only while
 * authenticated. Sync replays every set bit, so unlocks earned while signed out can reach the
 * service later.
 */
using UnityEngine;
using Ionic.Zlib;

internal static class AchievementManager
{
	/// <summary>
	/// Achievement tags.
	/// </summary>
	public enum AchievementTag
	{
		/// <summary>
		/// Each value is both a bit position in _achievementFlagCache and an index into
		/// ACHIEVEMENT_KEYS. The 35 entries fit in the 64-bit ulong, and max is the loop bound in
		/// Sync.
		/// </summary>
		achievement_1 = 0,
		achievement_2,
		achievement_3,
		achievement_4,
		achievement_5,
		achievement_6,
		achievement_7,
		achievement_8,
		achievement_9,
		achievement_10,
		achievement_11,
		achievement_12,
		achievement_13,
		achievement_14,
		achievement_15,
		achievement_16,
		achievement_17,
		achievement_18,
		achievement_19,
		achievement_20,
		achievement_21,
		achievement_22,
		achievement_23,
		achievement_24,
		achievement_25,
		achievement_26,
		achievement_27,
		achievement_28,
		achievement_29,
		achievement_30,
		achievement_31,
		achievement_32,
		achievement_33,
		achievement_34,
		achievement_35,
		max
	}

	#region Data fields

	/// <summary>
	/// Achievement keys, indexed by AchievementTag.
	/// </summary>
	static string[] ACHIEVEMENT_KEYS = new string[] {
		"CgkIxbSp4aINEAIQAQ", "CgkIxbSp4aINEAIQAg",	"CgkIxbSp4aINEAIQAw", "CgkIxbSp4aINEAIQBA", "CgkIxbSp4aINEAIQBQ",
		"CgkIxbSp4aINEAIQBg", "CgkIxbSp4aINEAIQBw", "CgkIxbSp4aINEAIQCA", "CgkIxbSp4aINEAIQCQ", "CgkIxbSp4aINEAIQCg",
		"CgkIxbSp4aINEAIQCw", "CgkIxbSp4aINEAIQDA", "CgkIxbSp4aINEAIQDQ", "CgkIxbSp4aINEAIQDg", "CgkIxbSp4aINEAIQDw",
		"CgkIxbSp4aINEAIQEA", "CgkIxbSp4aINEAIQEQ", "CgkIxbSp4aINEAIQEg", "CgkIxbSp4aINEAIQEw", "CgkIxbSp4aINEAIQFA",
		"CgkIxbSp4aINEAIQFQ", "CgkIxbSp4aINEAIQFg", "CgkIxbSp4aINEAIQFw", "CgkIxbSp4aINEAIQGA", "CgkIxbSp4aINEAIQGQ",
		"CgkIxbSp4aINEAIQGg", "CgkIxbSp4aINEAIQGw", "CgkIxbSp4aINEAIQHA", "CgkIxbSp4aINEAIQHQ", "CgkIxbSp4aINEAIQHg",
		"CgkIxbSp4aINEAIQHw", "CgkIxbSp4aINEAIQIA", "CgkIxbSp4aINEAIQIQ", "CgkIxbSp4aINEAIQIg", "CgkIxbSp4aINEAIQIw"
	};
	
	/// <summary>
	/// Bit n set means tag n is unlocked; for example, tags 0 and 3 give 1 + 8 = 9.
	/// </summary>
	static ulong _achievementFlagCache = 0;
	/// <summary>
	/// Counts recruits toward achievement_4. It is pinned at 65535 once that achievement fires, so
	/// counting stops.
	/// </summary>
	static ushort _recruitedUnits = 0;
	static bool _dmgTaken = false;

	#endregion // Data fields

	public static void Boot()
	{
		GameCenterManager.Instance.AuthenticateWithCheck((bool success) => 
		{
			if(!success)
			{
				GameCenterManager.Instance.UpdateRefusedCount ();
			}
		});
		// Only Init restores the saved flags after this reset.
		_achievementFlagCache = 0;
		_recruitedUnits = 0;
		_dmgTaken = false;
	}
	
	#region Properties
	public static bool DmgTaken
	{
		get { return _dmgTaken; }
		set { _dmgTaken = value; }
	}
	#endregion // Properties

	#region Public methods
	public static void RecruitUnit()
	{
		// The 65535 guard keeps the ushort from wrapping and also serves as a done marker. On the
		// tenth recruit the achievement is reported and the counter is set to the maximum, so it
		// never fires again.
		if (_recruitedUnits < 65535)
		{
			_recruitedUnits += 1;
			if (_recruitedUnits == 10)
			{
				UpdateAchievementProgress(AchievementTag.achievement_4);
				_recruitedUnits = 65535;
			}
		}
	}
	
	/// <summary>
	/// Loads the locally stored achievement flags into the cache.
	/// </summary>
	public static void Init ()
	{
		if (PlayerPrefs.HasKey ("ACH+" + DataManager.user.player.open_id))
		{
			// ulong.Parse throws unless the stored string is a plain decimal number, which is the
			// form UpdateAchievementFlagCache writes.
			_achievementFlagCache = ulong.Parse(PlayerPrefs.GetString("ACH+" + DataManager.user.player.open_id));
		}
	}
	
	public static void UpdateAchievementProgress(AchievementTag pTag, float pProg = 100f)
	{
		// Setting a bit that is already set changes nothing, so repeat calls only re-save and
		// re-report. For example, achievement_4 (value 3) ORs in 1UL << 3 = 8.
		_achievementFlagCache |= (1UL << (int)pTag);
		// The save happens before the authentication check, so an unlock made while signed out is
		// kept locally for Sync.
		UpdateAchievementFlagCache ();
		if (GameCenterManager.Instance.IsUserAuthenticated())
		{
			string gameCenterKey = string.Empty;
			gameCenterKey = ACHIEVEMENT_KEYS[(int)pTag];
			GameCenterManager.Instance.UpdateAchievement(gameCenterKey, pProg);
		}
	}

	/// <summary>
	/// Updates achievement flag cache.
	/// Saves the locally logged flags to PlayerPrefs.
	/// </summary>
    public static void UpdateAchievementFlagCache()
	{
		// The open_id in the key gives each player on the device a separate flag set; this needs
		// DataManager.user.player to be set.
		PlayerPrefs.SetString("ACH+" + DataManager.user.player.open_id, _achievementFlagCache.ToString());
		PlayerPrefs.Save ();
	}
	
	/// <summary>
	/// Sends every cached achievement flag to GameCenterManager.
	/// 
	/// Must be called after Init ().
	/// </summary>
    public static void Sync()
    {
		// Starting at -1 makes the pre-increment in the loop test yield 0 first, so indexes 0 to
		// max-1 are visited.
		int idx = -1;
		while ((++idx) < (int)AchievementTag.max)
		{
			ulong flag = 1UL << idx;
			if ((_achievementFlagCache & flag) == flag)
			{
				string gameCenterKey = string.Empty;
				gameCenterKey = ACHIEVEMENT_KEYS[idx];
				// The cache records only unlocked or not, never partial progress, so every replay
				// sends 100.
				GameCenterManager.Instance.UpdateAchievement (gameCenterKey, 100f);
			}
		}
    }
	#endregion // Public methods
}
