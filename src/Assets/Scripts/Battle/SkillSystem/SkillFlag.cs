// In the version of bhSkillUtil the attack flags lived in a namespace SkillFlag (`using SkillFlag;`,
// `SkillFlag.ATTACK_FLAG.MULTIHIT`); here that name forwards to the constants of the global enum ATTACK_FLAG.
namespace SkillFlag {
	public static class ATTACK_FLAG {
		public const global::ATTACK_FLAG MULTIHIT = global::ATTACK_FLAG.MULTIHIT;
	}
}
