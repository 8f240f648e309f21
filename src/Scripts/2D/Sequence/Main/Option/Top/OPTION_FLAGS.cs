// Bits of PlayerInfo.optionFlag.
public enum OPTION_FLAGS
{
	/// <summary>
	/// Each member is a distinct single bit, so the flags combine with bitwise OR.
	/// </summary>
	USE_PUSH_NOTIFY		= 1 << 0,
	NOTIFY_FULL_RECOVER	= 1 << 1,
	NOTIFY_RAID_RESCUE	= 1 << 2,
	ON_KAMCORD			= 1 << 3,
	ON_EFFECT			= 1 << 4,
}
