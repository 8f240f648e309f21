// State of a character in battle (CharaBehavior._state).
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
	Move,
	Live,
}
