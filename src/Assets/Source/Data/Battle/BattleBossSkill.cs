/// <summary>
/// One skill of a boss pattern (bossinfo data, looked up with DataManager.bossparameter.getBosSkill)
/// </summary>
public class BattleBossSkill
{
	/// <summary>
	/// skillid is the key that daBattleBossParameter.SortList indexes skills by, and getBosSkill
	/// finds a skill with it; when two skills share a skillid, only the later one in the array can
	/// be found.
	/// </summary>
	MemShuffle.ParamS_int _skillid = new MemShuffle.ParamS_int( 0 );
	internal int skillid
	{
		get { return _skillid.Value; }
		set { _skillid.Value = value; }
	}

	/// <summary>
	/// Each numeric value lives in a MemShuffle holder that starts at zero, and its property reads
	/// and writes only through that holder's Value.
	/// </summary>
	MemShuffle.ParamS_int _skillid0 = new MemShuffle.ParamS_int( 0 );
	internal int skillid0
	{
		get { return _skillid0.Value; }
		set { _skillid0.Value = value; }
	}

	/// <summary>
	/// skillparam0 to skillparam6 are seven float parameters that start at 0f; nothing in this
	/// class gives them a meaning.
	/// </summary>
	MemShuffle.ParamS_float _skillparam0 = new MemShuffle.ParamS_float( 0f );
	internal float skillparam0
	{
		get { return _skillparam0.Value; }
		set { _skillparam0.Value = value; }
	}

	MemShuffle.ParamS_float _skillparam1 = new MemShuffle.ParamS_float( 0f );
	internal float skillparam1
	{
		get { return _skillparam1.Value; }
		set { _skillparam1.Value = value; }
	}

	MemShuffle.ParamS_float _skillparam2 = new MemShuffle.ParamS_float( 0f );
	internal float skillparam2
	{
		get { return _skillparam2.Value; }
		set { _skillparam2.Value = value; }
	}

	MemShuffle.ParamS_float _skillparam3 = new MemShuffle.ParamS_float( 0f );
	internal float skillparam3
	{
		get { return _skillparam3.Value; }
		set { _skillparam3.Value = value; }
	}

	MemShuffle.ParamS_float _skillparam4 = new MemShuffle.ParamS_float( 0f );
	internal float skillparam4
	{
		get { return _skillparam4.Value; }
		set { _skillparam4.Value = value; }
	}

	MemShuffle.ParamS_float _skillparam5 = new MemShuffle.ParamS_float( 0f );
	internal float skillparam5
	{
		get { return _skillparam5.Value; }
		set { _skillparam5.Value = value; }
	}

	MemShuffle.ParamS_float _skillparam6 = new MemShuffle.ParamS_float( 0f );
	internal float skillparam6
	{
		get { return _skillparam6.Value; }
		set { _skillparam6.Value = value; }
	}

	/// <summary>
	/// skillflag is kept as a 64-bit long rather than an int.
	/// </summary>
	MemShuffle.ParamS_long _skillflag = new MemShuffle.ParamS_long( 0 );
	internal long skillflag
	{
		get { return _skillflag.Value; }
		set { _skillflag.Value = value; }
	}

	MemShuffle.ParamS_int _iparam0 = new MemShuffle.ParamS_int( 0 );
	internal int iparam0
	{
		get { return _iparam0.Value; }
		set { _iparam0.Value = value; }
	}

	MemShuffle.ParamS_float _atkspeed = new MemShuffle.ParamS_float( 0f );
	internal float atkspeed
	{
		get { return _atkspeed.Value; }
		set { _atkspeed.Value = value; }
	}

	MemShuffle.ParamS_float _charge = new MemShuffle.ParamS_float( 0f );
	internal float charge
	{
		get { return _charge.Value; }
		set { _charge.Value = value; }
	}

	/// <summary>
	/// spmotname and chargemotion are plain strings outside the holders and stay null until
	/// assigned, so a reader must handle a missing motion name.
	/// </summary>
	internal string spmotname;
	internal string chargemotion;
}
