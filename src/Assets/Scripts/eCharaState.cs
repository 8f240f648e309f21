// State of a character in battle (CharaBehavior._state). Move is the name another version gives Walk.
public enum eCharaState
{
	None,
	Walk,
	Wait,
	Attack,
	SpAttack,
	Shot,
	SpShot,
	Guard,
	Stun,
	ColliHit,
	DamageS,
	DamageL,
	Dead,
	Win,
	Skill,
	Extra,
	SkillAccumulate,
	Live,

	Move = Walk,
}
