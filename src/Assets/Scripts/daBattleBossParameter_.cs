/// <summary>
/// JSON mirror of the bossinfo master: { "pattern": [...], "skill": [...] }.
/// </summary>
public class daBattleBossParameter_
{
	/// <summary>
	/// One boss pattern row. ToObject copies every field, unchanged, into a new BattleBossPattern.
	/// </summary>
	public class Pattern_
	{
		public int	patternid;
		public int	hpstart;
		public int	hpend;
		public int	skillid0;
		public int	skillid1;
		public int	skillid2;
		public int	skillid3;
		public int	skillid4;
		public int	skillid5;
		public int	skillid6;
		public int	priority;

		public BattleBossPattern ToObject()
		{
			BattleBossPattern obj = new BattleBossPattern();
			obj.patternid = patternid;
			obj.hpstart = hpstart;
			obj.hpend = hpend;
			obj.skillid0 = skillid0;
			obj.skillid1 = skillid1;
			obj.skillid2 = skillid2;
			obj.skillid3 = skillid3;
			obj.skillid4 = skillid4;
			obj.skillid5 = skillid5;
			obj.skillid6 = skillid6;
			obj.priority = priority;
			return obj;
		}
	}

	/// <summary>
	/// One boss skill row, copied field by field into a new BattleBossSkill. The 64-bit skillflag
	/// is copied as is.
	/// </summary>
	public class Skill_
	{
		public int		skillid;
		public int		skillid0;
		public long		skillflag;
		public int		iparam0;
		public float	skillparam0;
		public float	skillparam1;
		public float	skillparam2;
		public float	skillparam3;
		public float	skillparam4;
		public float	skillparam5;
		public float	skillparam6;
		public float	atkspeed;
		public float	charge;
		public string	chargemotion;
		public string	spmotname;

		public BattleBossSkill ToObject()
		{
			BattleBossSkill obj = new BattleBossSkill();
			obj.skillid = skillid;
			obj.skillid0 = skillid0;
			obj.skillflag = skillflag;
			obj.iparam0 = iparam0;
			obj.skillparam0 = skillparam0;
			obj.skillparam1 = skillparam1;
			obj.skillparam2 = skillparam2;
			obj.skillparam3 = skillparam3;
			obj.skillparam4 = skillparam4;
			obj.skillparam5 = skillparam5;
			obj.skillparam6 = skillparam6;
			obj.atkspeed = atkspeed;
			obj.charge = charge;
			obj.chargemotion = chargemotion;
			obj.spmotname = spmotname;
			return obj;
		}
	}

	/// <summary>
	/// Either array may be null. ToObject carries that null through to the target instead of making
	/// an empty array.
	/// </summary>
	public Pattern_[]	pattern;
	public Skill_[]		skill;

	/// <summary>
	/// Rebuilds each array on the target at the same length and order, so target index i comes from
	/// index i here. Any arrays already on the target are replaced.
	/// </summary>
	public void ToObject(daBattleBossParameter obj)
	{
		if (pattern != null) {
			obj.pattern = new BattleBossPattern[pattern.Length];
			for (int i = 0; i < pattern.Length; ++i) {
				// A null entry stays null at its index instead of being skipped, so the lengths
				// match. For example, three patterns with the second null give a three-slot array
				// whose slot 1 is null.
				obj.pattern[i] = (pattern[i] != null) ? pattern[i].ToObject() : null;
			}
		} else {
			obj.pattern = null;
		}
		if (skill != null) {
			obj.skill = new BattleBossSkill[skill.Length];
			for (int i = 0; i < skill.Length; ++i) {
				obj.skill[i] = (skill[i] != null) ? skill[i].ToObject() : null;
			}
		} else {
			obj.skill = null;
		}
	}
}
