// Job of a character (charaParameter.jobtype, 0..5; Constants.getJobTypeFlagString uses bit i as (JOB_TYPE)i).
// The names that other versions give the same jobs alias them.
public enum JOB_TYPE
{
	WARRIOR = 0,
	SHIELD = 1,
	ARCHERY = 2,
	WIZARD = 3,
	HEALER = 4,
	ALMIGHTY = 5,

	NORMAL = WARRIOR,
	ATTACK = WARRIOR,
	ASSAULT = WARRIOR,
	STRIKER = WARRIOR,
	LEADER = WARRIOR,
	SUPPORTER = HEALER,
}
