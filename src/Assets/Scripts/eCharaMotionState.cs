// Motion of a character; the names are the animation clip names (CharacterFactory.SetAnimation).
public enum eCharaMotionState
{
	MotionNone,
	MotionWalk,
	MotionWait,
	MotionAttack,
	MotionSpAttack,
	MotionShot,
	MotionSpShot,
	MotionGuard,
	MotionStun,
	MotionColliHit,
	MotionDamageS,
	MotionDamageL,
	MotionDead,
	MotionWin,
	MotionSkill,
	MotionExtra,
	MotionSkillAccumulate,
	MotionWaitWarn,
	MotionWalkWarn,
}
