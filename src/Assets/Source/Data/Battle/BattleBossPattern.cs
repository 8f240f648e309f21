/*
 * Describes one boss pattern: an id, a start and end HP value, a priority and up to seven skill
 * ids, each kept in a MemShuffle.ParamS_int and exposed through an int property.
 * makeListBattleBossSkill turns the nonzero skill ids into BattleBossSkill objects through
 * DataManager.bossparameter and caches them, and getListBattleBossSkill returns null until that
 * has run once.
 */
using System.Collections.Generic;

/// <summary>
/// ボスパターン
/// </summary>
public class BattleBossPattern
{
	/// <summary>
	/// Stays null until makeListBattleBossSkill builds it and is never rebuilt afterwards, so skill
	/// ids changed later do not show up in it.
	/// </summary>
	private List<BattleBossSkill> _listBattleBossSkill = null;

	MemShuffle.ParamS_int _patternid = new MemShuffle.ParamS_int( 0 );
	internal int patternid
	{
		get { return _patternid.Value; }
		set { _patternid.Value = value; }
	}

	MemShuffle.ParamS_int _hpstart = new MemShuffle.ParamS_int( 0 );
	internal int hpstart
	{
		get { return _hpstart.Value; }
		set { _hpstart.Value = value; }
	}

	MemShuffle.ParamS_int _hpend = new MemShuffle.ParamS_int( 0 );
	internal int hpend
	{
		get { return _hpend.Value; }
		set { _hpend.Value = value; }
	}

	MemShuffle.ParamS_int _skillid0 = new MemShuffle.ParamS_int( 0 );
	internal int skillid0
	{
		get { return _skillid0.Value; }
		set { _skillid0.Value = value; }
	}

	MemShuffle.ParamS_int _skillid1 = new MemShuffle.ParamS_int( 0 );
	internal int skillid1
	{
		get { return _skillid1.Value; }
		set { _skillid1.Value = value; }
	}

	MemShuffle.ParamS_int _skillid2 = new MemShuffle.ParamS_int( 0 );
	internal int skillid2
	{
		get { return _skillid2.Value; }
		set { _skillid2.Value = value; }
	}

	MemShuffle.ParamS_int _skillid3 = new MemShuffle.ParamS_int( 0 );
	internal int skillid3
	{
		get { return _skillid3.Value; }
		set { _skillid3.Value = value; }
	}

	MemShuffle.ParamS_int _skillid4 = new MemShuffle.ParamS_int( 0 );
	internal int skillid4
	{
		get { return _skillid4.Value; }
		set { _skillid4.Value = value; }
	}

	MemShuffle.ParamS_int _skillid5 = new MemShuffle.ParamS_int( 0 );
	internal int skillid5
	{
		get { return _skillid5.Value; }
		set { _skillid5.Value = value; }
	}

	MemShuffle.ParamS_int _skillid6 = new MemShuffle.ParamS_int( 0 );
	internal int skillid6
	{
		get { return _skillid6.Value; }
		set { _skillid6.Value = value; }
	}

	MemShuffle.ParamS_int _priority = new MemShuffle.ParamS_int( 0 );
	internal int priority
	{
		get { return _priority.Value; }
		set { _priority.Value = value; }
	}

	internal List<BattleBossSkill> getListBattleBossSkill()
	{
		return( _listBattleBossSkill );
	}

	internal void makeListBattleBossSkill()
	{
		if( _listBattleBossSkill != null ) return;

		_listBattleBossSkill = new List<BattleBossSkill>();
		// Order follows skillid0 to skillid6, so list order matches slot order with the gaps
		// closed up: ids {5,0,7,0,0,0,0} give two skills, for 5 then 7.
		int[] skillid = new int[]{ skillid0, skillid1, skillid2, skillid3, skillid4, skillid5, skillid6 };

		for( int i = 0; i < skillid.Length; i++ ) {
			if( skillid[i] != 0 ) {
				BattleBossSkill skill = DataManager.bossparameter.getBosSkill( skillid[i] );
				// Ids that getBosSkill cannot resolve are dropped silently, so the list can hold
				// fewer entries than there are nonzero ids.
				if( skill != null ) {
					_listBattleBossSkill.Add( skill );
				}
			}
		}
	}
}
