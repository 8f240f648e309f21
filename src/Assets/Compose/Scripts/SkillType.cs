namespace SkillParam
{
	/// <summary>
	/// Ability values of skills as WeaponInfo compares them (skillParameter.ability).
	/// </summary>
	public static class SkillType
	{
		/// <summary>
		/// NULL means the skill has no ability, and WeaponInfo then shows the no-ability
		/// placeholder.
		/// </summary>
		public const ABILITY_TYPE NULL = ABILITY_TYPE.NONE;
	}
}
