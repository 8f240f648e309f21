/*
 * Holds character master data and several related game tables. The plain classes whose names end
 * in an underscore carry public fields, and their ToObject methods copy those values into runtime
 * types; most charaParameter values are held in MemShuffle wrapper objects that are read and
 * written through Value. daCharacter_.ToObject builds each table of a daCharacter. daCharacter
 * then finds rows by id with Array.BinarySearch using its own comparers, so SortList must run
 * after the tables are filled and before any lookup. The rest holds config defaults, cover-rate
 * fever timing checked against DataManager.getServerTime, and drama and quest records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runtime record for one character. Most values sit in MemShuffle wrappers behind properties named
/// like the wrapper without its leading underscore, and each getter and setter only forwards to
/// Value. limit_break, hpflag, master_flag, skillid, modelscale, is_enemy, meet_chara and
/// disp_quest are plain fields and are read and written directly.
/// </summary>
public class charaParameter
{
	public readonly static int HERO_CID = 7015;
	public readonly static int HERO_CID_2 = 7024;
	public readonly static int FINA_CID = 7017;

	/// <summary>
	/// Each wrapper is constructed with its starting value: 0 for numbers and string.Empty for
	/// strings. The exceptions further down are revision, CRIrevision, atknumber, CRInumber, ring
	/// and title.
	/// </summary>
	private MemShuffle.ParamS_int		_cid = new MemShuffle.ParamS_int(0);
	public int cid {
		get { return _cid.Value; }
		set { _cid.Value = value; }
	}

	private MemShuffle.ParamS_string	_name = new MemShuffle.ParamS_string(string.Empty);
	public string name {
		get { return _name.Value; }
		set { _name.Value = value; }
	}

	private MemShuffle.ParamS_int		_growth = new MemShuffle.ParamS_int(0);
	public int growth {
		get { return _growth.Value; }
		set { _growth.Value = value; }
	}

	private MemShuffle.ParamS_int		_rarity = new MemShuffle.ParamS_int(0);
	public int rarity {
		get { return _rarity.Value; }
		set { _rarity.Value = value; }
	}

	private MemShuffle.ParamS_int		_cost = new MemShuffle.ParamS_int(0);
	public int cost {
		get { return _cost.Value; }
		set { _cost.Value = value; }
	}

	private MemShuffle.ParamS_int		_gender = new MemShuffle.ParamS_int(0);
	public int gender {
		get { return _gender.Value; }
		set { _gender.Value = value; }
	}

	private MemShuffle.ParamS_int		_jobtype = new MemShuffle.ParamS_int(0);
	public int jobtype {
		get { return _jobtype.Value; }
		set { _jobtype.Value = value; }
	}

	private MemShuffle.ParamS_int		_movetype = new MemShuffle.ParamS_int(0);
	public int movetype {
		get { return _movetype.Value; }
		set { _movetype.Value = value; }
	}

	private MemShuffle.ParamS_int		_battletype = new MemShuffle.ParamS_int(0);
	public int battletype {
		get { return _battletype.Value; }
		set { _battletype.Value = value; }
	}

	public int limit_break;

	private MemShuffle.ParamS_int		_maxlv = new MemShuffle.ParamS_int(0);
	public int maxlv {
		get { return _maxlv.Value; }
		set { _maxlv.Value = value; }
	}

	private MemShuffle.ParamS_int		_inihp = new MemShuffle.ParamS_int(0);
	public int inihp {
		get { return _inihp.Value; }
		set { _inihp.Value = value; }
	}

	private MemShuffle.ParamS_int		_iniap = new MemShuffle.ParamS_int(0);
	public int iniap {
		get { return _iniap.Value; }
		set { _iniap.Value = value; }
	}

	public int hpflag;
	public int master_flag;
	public int[] skillid;

	private MemShuffle.ParamS_int		_skill_cost = new MemShuffle.ParamS_int(0);
	public int skill_cost {
		get { return _skill_cost.Value; }
		set { _skill_cost.Value = value; }
	}

	private MemShuffle.ParamS_string	_skillname = new MemShuffle.ParamS_string(string.Empty);
	public string skillname {
		get { return _skillname.Value; }
		set { _skillname.Value = value; }
	}

	private MemShuffle.ParamS_string	_skilltext = new MemShuffle.ParamS_string(string.Empty);
	public string skilltext {
		get { return _skilltext.Value; }
		set { _skilltext.Value = value; }
	}

	private MemShuffle.ParamS_float		_skillparam0 = new MemShuffle.ParamS_float(0);
	public float skillparam0 {
		get { return _skillparam0.Value; }
		set { _skillparam0.Value = value; }
	}

	private MemShuffle.ParamS_float		_skillparam1 = new MemShuffle.ParamS_float(0);
	public float skillparam1 {
		get { return _skillparam1.Value; }
		set { _skillparam1.Value = value; }
	}

	private MemShuffle.ParamS_float		_skillparam2 = new MemShuffle.ParamS_float(0);
	public float skillparam2 {
		get { return _skillparam2.Value; }
		set { _skillparam2.Value = value; }
	}

	private MemShuffle.ParamS_float		_skillparam3 = new MemShuffle.ParamS_float(0);
	public float skillparam3 {
		get { return _skillparam3.Value; }
		set { _skillparam3.Value = value; }
	}

	private MemShuffle.ParamS_float		_skillparam4 = new MemShuffle.ParamS_float(0);
	public float skillparam4 {
		get { return _skillparam4.Value; }
		set { _skillparam4.Value = value; }
	}

	private MemShuffle.ParamS_float		_skillparam5 = new MemShuffle.ParamS_float(0);
	public float skillparam5 {
		get { return _skillparam5.Value; }
		set { _skillparam5.Value = value; }
	}

	private MemShuffle.ParamS_float		_skillparam6 = new MemShuffle.ParamS_float(0);
	public float skillparam6 {
		get { return _skillparam6.Value; }
		set { _skillparam6.Value = value; }
	}

	private MemShuffle.ParamS_long		_skillflag = new MemShuffle.ParamS_long(0);
	public long skillflag {
		get { return _skillflag.Value; }
		set { _skillflag.Value = value; }
	}

	private MemShuffle.ParamS_int		_iparam0 = new MemShuffle.ParamS_int(0);
	public int iparam0 {
		get { return _iparam0.Value; }
		set { _iparam0.Value = value; }
	}

	private MemShuffle.ParamS_int		_pattern0 = new MemShuffle.ParamS_int(0);
	public int pattern0 {
		get { return _pattern0.Value; }
		set { _pattern0.Value = value; }
	}

	private MemShuffle.ParamS_int		_pattern1 = new MemShuffle.ParamS_int(0);
	public int pattern1 {
		get { return _pattern1.Value; }
		set { _pattern1.Value = value; }
	}

	private MemShuffle.ParamS_int		_pattern2 = new MemShuffle.ParamS_int(0);
	public int pattern2 {
		get { return _pattern2.Value; }
		set { _pattern2.Value = value; }
	}

	private MemShuffle.ParamS_int		_pattern3 = new MemShuffle.ParamS_int(0);
	public int pattern3 {
		get { return _pattern3.Value; }
		set { _pattern3.Value = value; }
	}

	private MemShuffle.ParamS_int		_pattern4 = new MemShuffle.ParamS_int(0);
	public int pattern4 {
		get { return _pattern4.Value; }
		set { _pattern4.Value = value; }
	}

	private MemShuffle.ParamS_int		_pattern5 = new MemShuffle.ParamS_int(0);
	public int pattern5 {
		get { return _pattern5.Value; }
		set { _pattern5.Value = value; }
	}

	private MemShuffle.ParamS_int		_pattern6 = new MemShuffle.ParamS_int(0);
	public int pattern6 {
		get { return _pattern6.Value; }
		set { _pattern6.Value = value; }
	}

	private MemShuffle.ParamS_int		_pattern7 = new MemShuffle.ParamS_int(0);
	public int pattern7 {
		get { return _pattern7.Value; }
		set { _pattern7.Value = value; }
	}

	private MemShuffle.ParamS_int		_pattern8 = new MemShuffle.ParamS_int(0);
	public int pattern8 {
		get { return _pattern8.Value; }
		set { _pattern8.Value = value; }
	}

	/// <summary>
	/// firstautoskill and autoskill expose their wrapper fields publicly as well as through
	/// properties, so other code can reach the wrapper objects themselves and not just the float
	/// values.
	/// </summary>
	public MemShuffle.ParamS_float		_firstautoskill = new MemShuffle.ParamS_float(0);
	public float firstautoskill {
		get { return _firstautoskill.Value; }
		set { _firstautoskill.Value = value; }
	}
	public MemShuffle.ParamS_float		_autoskill = new MemShuffle.ParamS_float(0);
	public float autoskill {
		get { return _autoskill.Value; }
		set { _autoskill.Value = value; }
	}

	private MemShuffle.ParamS_float		_atkspeed = new MemShuffle.ParamS_float(0);
	public float atkspeed {
		get { return _atkspeed.Value; }
		set { _atkspeed.Value = value; }
	}

	private MemShuffle.ParamS_float		_movspeed = new MemShuffle.ParamS_float(0);
	public float movspeed {
		get { return _movspeed.Value; }
		set { _movspeed.Value = value; }
	}

	private MemShuffle.ParamS_float		_shotspeed = new MemShuffle.ParamS_float(0);
	public float shotspeed {
		get { return _shotspeed.Value; }
		set { _shotspeed.Value = value; }
	}

	private MemShuffle.ParamS_long		_attackflag = new MemShuffle.ParamS_long(0);
	public long attackflag {
		get { return _attackflag.Value; }
		set { _attackflag.Value = value; }
	}

	private MemShuffle.ParamS_int		_weakflag = new MemShuffle.ParamS_int(0);
	public int weakflag {
		get { return _weakflag.Value; }
		set { _weakflag.Value = value; }
	}

	private MemShuffle.ParamS_int		_defbonus = new MemShuffle.ParamS_int(0);
	public int defbonus {
		get { return _defbonus.Value; }
		set { _defbonus.Value = value; }
	}

	private MemShuffle.ParamS_float		_defphysics = new MemShuffle.ParamS_float(0);
	public float defphysics {
		get { return _defphysics.Value; }
		set { _defphysics.Value = value; }
	}

	private MemShuffle.ParamS_float		_defmagic = new MemShuffle.ParamS_float(0);
	public float defmagic {
		get { return _defmagic.Value; }
		set { _defmagic.Value = value; }
	}

	private MemShuffle.ParamS_float		_critical = new MemShuffle.ParamS_float(0);
	public float critical {
		get { return _critical.Value; }
		set { _critical.Value = value; }
	}

	private MemShuffle.ParamS_float		_guard = new MemShuffle.ParamS_float(0);
	public float guard {
		get { return _guard.Value; }
		set { _guard.Value = value; }
	}

	private MemShuffle.ParamS_float		_atkrange = new MemShuffle.ParamS_float(0);
	public float atkrange {
		get { return _atkrange.Value; }
		set { _atkrange.Value = value; }
	}

	private MemShuffle.ParamS_float		_bodyrange = new MemShuffle.ParamS_float(0);
	public float bodyrange {
		get { return _bodyrange.Value; }
		set { _bodyrange.Value = value; }
	}

	private MemShuffle.ParamS_string	_modelname = new MemShuffle.ParamS_string(string.Empty);
	public string modelname {
		get { return _modelname.Value; }
		set { _modelname.Value = value; }
	}

	public float modelscale;

	private MemShuffle.ParamS_int		_motionid = new MemShuffle.ParamS_int(0);
	public int motionid {
		get { return _motionid.Value; }
		set { _motionid.Value = value; }
	}

	private MemShuffle.ParamS_int		_effectid = new MemShuffle.ParamS_int(0);
	public int effectid {
		get { return _effectid.Value; }
		set { _effectid.Value = value; }
	}

	private MemShuffle.ParamS_string	_spmotname = new MemShuffle.ParamS_string(string.Empty);
	public string spmotname {
		get { return _spmotname.Value; }
		set { _spmotname.Value = value; }
	}

	private MemShuffle.ParamS_string	_chargemotion = new MemShuffle.ParamS_string(string.Empty);
	public string chargemotion {
		get { return _chargemotion.Value; }
		set { _chargemotion.Value = value; }
	}

	private MemShuffle.ParamS_float		_charge = new MemShuffle.ParamS_float(0);
	public float charge {
		get { return _charge.Value; }
		set { _charge.Value = value; }
	}

	private MemShuffle.ParamS_int		_weaponid = new MemShuffle.ParamS_int(0);
	public int weaponid {
		get { return _weaponid.Value; }
		set { _weaponid.Value = value; }
	}

	private MemShuffle.ParamS_int		_weaponid2 = new MemShuffle.ParamS_int(0);
	public int weaponid2 {
		get { return _weaponid2.Value; }
		set { _weaponid2.Value = value; }
	}

	public bool is_enemy;

	private MemShuffle.ParamS_string	_illustrator = new MemShuffle.ParamS_string(string.Empty);
	public string illustrator {
		get { return _illustrator.Value; }
		set { _illustrator.Value = value; }
	}
		
	private MemShuffle.ParamS_string	_voice_artist = new MemShuffle.ParamS_string(string.Empty);
	public string voice_artist {
		get { return _voice_artist.Value; }
		set { _voice_artist.Value = value; }
	}

	private MemShuffle.ParamS_string	_sptext = new MemShuffle.ParamS_string(string.Empty);
	public string sptext {
		get { return _sptext.Value; }
		set { _sptext.Value = value; }
	}

	private MemShuffle.ParamS_int		_first_quest = new MemShuffle.ParamS_int(0);
	public int first_quest {
		get { return _first_quest.Value; }
		set { _first_quest.Value = value; }
	}

	private MemShuffle.ParamS_int		_place = new MemShuffle.ParamS_int(0);
	public int place {
		get { return _place.Value; }
		set { _place.Value = value; }
	}

	public bool meet_chara;
	public bool disp_quest;

	private MemShuffle.ParamS_string	_profile = new MemShuffle.ParamS_string(string.Empty);
	public string profile {
		get { return _profile.Value; }
		set { _profile.Value = value; }
	}

	private MemShuffle.ParamS_long		_Aparam = new MemShuffle.ParamS_long(0);
	public long Aparam {
		get { return _Aparam.Value; }
		set { _Aparam.Value = value; }
	}

	/// <summary>
	/// revision, CRIrevision, atknumber and CRInumber start at 1 rather than 0. charaParameter_
	/// uses the same defaults, so copying a record that never set them leaves these at 1.
	/// </summary>
	private MemShuffle.ParamS_float		_revision = new MemShuffle.ParamS_float(1.0f);
	public float revision {
		get { return _revision.Value; }
		set { _revision.Value = value; }
	}

	private MemShuffle.ParamS_float		_CRIrevision = new MemShuffle.ParamS_float(1.0f);
	public float CRIrevision {
		get { return _CRIrevision.Value; }
		set { _CRIrevision.Value = value; }
	}

	private MemShuffle.ParamS_int		_atknumber = new MemShuffle.ParamS_int(1);
	public int atknumber {
		get { return _atknumber.Value; }
		set { _atknumber.Value = value; }
	}

	private MemShuffle.ParamS_int		_CRInumber = new MemShuffle.ParamS_int(1);
	public int CRInumber {
		get { return _CRInumber.Value; }
		set { _CRInumber.Value = value; }
	}

	/// <summary>
	/// ring starts at -1 here, but charaParameter_.ToObject always overwrites it with its own ring
	/// field, which defaults to 0.
	/// </summary>
	private MemShuffle.ParamS_int		_ring = new MemShuffle.ParamS_int(-1);
	public int ring {
		get { return _ring.Value; }
		set { _ring.Value = value; }
	}

	/// <summary>
	/// title is the one wrapper built with the parameterless constructor, so its starting Value
	/// comes from MemShuffle.ParamS_string and not from an explicit argument here.
	/// </summary>
	private MemShuffle.ParamS_string	_title = new MemShuffle.ParamS_string();
	public string title {
		get { return _title.Value; }
		set { _title.Value = value; }
	}

	/**
	 * バリデートチェック
	 */
	public bool validate() {
		// The check is handed to CharacterFactory.CheckValidate and its result is not read. This
		// method returns true whenever that call returns normally, so the bool tells the caller
		// nothing about the data.
		CharacterFactory.CheckValidate(this);
		return true;
	}

	/**
	 * プレイヤーかどうか
	 */
	public bool IsPlayer() {
		// IsPlayer and IsEnemy are exact opposites of is_enemy, so every record counts as exactly
		// one of the two.
		return ((this.is_enemy == false) ? true : false);
	}
	
	/**
	 * エネミーかどうか
	 */
	public bool IsEnemy() {
		return ((this.is_enemy == true) ? true : false);
	}

	public string model_name {
		get {
			string result = this.modelname;
			// Falls back to a name built from cid when modelname is null or empty. D5 zero-pads
			// the id to at least five digits: cid 123 gives "char00123_body" and cid 7015 gives
			// "char07015_body", while a six-digit cid keeps all six digits.
			if ((result == null) || (result == string.Empty)) {
				result = string.Format("char{0:D5}_body", this.cid);
			}
			return result;
		}
	}

	public int GetRarityIndex()
	{
		// The rarity-to-index mapping lives in CardInfo.GetRarityIndex; this only passes along the
		// stored rarity.
		return CardInfo.GetRarityIndex(this.rarity);
	}
}

/// <summary>
/// Owns the four runtime tables and also serves as the comparer for each element type. It is passed
/// as the IComparer both to Array.Sort in SortList and to Array.BinarySearch in the lookups.
/// Because sorting and searching share one comparer, the order they assume by cid or id always
/// agrees.
/// </summary>
public class daCharacter : IComparer<charaParameter>, IComparer<charaReinParam>, IComparer<charaLimitBreakParam>, IComparer<sameCharacter>
{
	//--- キャラパラメータ
	public charaParameter[]	charainfo;
	//--- キャラ強化パラメータ
	public charaReinParam[]		chararein;
	//--- キャラリミットブレイクパラメータ
	public charaLimitBreakParam[]	charalb;
	//--- キャラ驚き時にSEを被せるかどうかの確認パラメータ
	public sameCharacter[]	samechara;


	/**
	 * キャラ情報テーブルのソートメソッド用
	 */
	int IComparer<charaParameter>.Compare(charaParameter x, charaParameter y)
	{
		// Orders character rows by cid ascending. get searches with a probe that carries only a
		// cid, so cid must stay the only key compared here.
		return x.cid.CompareTo(y.cid);
	}

	int IComparer<charaReinParam>.Compare(charaReinParam x, charaReinParam y)
	{
		// Reinforcement and limit-break rows are keyed by id rather than by cid.
		return x.id.CompareTo(y.id);
	}
	int IComparer<charaLimitBreakParam>.Compare(charaLimitBreakParam x, charaLimitBreakParam y)
	{
		return x.id.CompareTo(y.id);
	}

	int IComparer<sameCharacter>.Compare(sameCharacter x, sameCharacter y)
	{
		// sameCharacter rows are ordered by their own cid, not by src_cid, because getSrcCharaId
		// searches by the character being checked and answers with src_cid.
		return x.cid.CompareTo(y.cid);
	}
	
	/**
	 * クリア
	 */
	public void clear(){
		// Only the character and reinforcement tables are dropped. charalb and samechara keep
		// whatever they held, so getLimitBreak and getSrcCharaId still answer after clear.
		charainfo = null;
		chararein = null;
	}

	/**
	 * キャラ情報の取得
	 */
	public charaParameter get(int id){
		// A null table means nothing is loaded, and the lookup answers null instead of throwing.
		if( charainfo == null ) return null;

		// A throwaway charaParameter is the search key, and the comparer reads only its cid. The
		// search is correct only while charainfo is sorted by cid, as SortList leaves it; if two
		// rows share a cid, BinarySearch may return either one.
		charaParameter obj = new charaParameter();
		obj.cid = id;
		int index = Array.BinarySearch(charainfo,obj,this);
		// BinarySearch gives a negative bitwise complement when the id is missing, and that case
		// becomes null.
		if( index >= 0 ) return charainfo[index];
		return null;
	}

	/**
	 * リミットブレイク情報の取得
	 */
	public charaLimitBreakParam getLimitBreak(int id){
		if( charalb == null ) return null;
		// Same probe-and-search pattern as get, over charalb sorted by id.
		charaLimitBreakParam obj = new charaLimitBreakParam();
		obj.id = id;
		int index = Array.BinarySearch(charalb,obj,this);
		if( index >= 0 ) return charalb[index];
		return null;
	}
	
	/**
	 * リインフォース情報の取得
	 */
	public charaReinParam getReinforce(int id){
		if( chararein == null ) return null;

		// Same pattern again over chararein, which also has to have been sorted by SortList.
		charaReinParam obj = new charaReinParam();
		obj.id = id;
		int index = Array.BinarySearch(chararein,obj,this);
		if( index >= 0 ) return chararein[index];
		return null;
	}
	
	/**
	 * 被り確認情報を取得して本体のキャラIDを返す
	 */
	public int getSrcCharaId(int cid)
	{
		// -1 is the not-found answer both when the table is absent and when no row has this cid.
		if( samechara == null ) return -1;
		sameCharacter obj = new sameCharacter();
		obj.cid = cid;
		int index = Array.BinarySearch(samechara,obj,this);
		// Returns the mapped src_cid rather than the row. For example, a row with cid 10 and
		// src_cid 3 makes getSrcCharaId(10) return 3, while getSrcCharaId(3) returns -1 unless 3
		// has its own row.
		if( index >= 0 ) return samechara[index].src_cid;
		return -1;
	}
	
	/**
	 * テーブルのソート
	 */
	public void SortList() {
		// Each table present is sorted in place, and the element type picks the matching Compare
		// above. This must run after the tables are filled and before get, getLimitBreak,
		// getReinforce or getSrcCharaId.
		if( charainfo != null ) Array.Sort(charainfo,this);
		if( chararein != null ) Array.Sort(chararein,this);
		if( charalb != null ) Array.Sort(charalb,this);
		if( samechara != null ) Array.Sort(samechara,this);
	}
}

/// <summary>
/// Plain-field counterpart of charaParameter with the same member names; ToObject copies every
/// value into a runtime record.
/// </summary>
public class charaParameter_
{
	public int		cid;
	public string	name;
	public int		growth;
	public int		rarity;
	public int		cost;
	public int		gender;
	public int		jobtype;
	public int		movetype;
	public int		battletype;
	public int		limit_break;
	public int		maxlv;
	public int		inihp;
	public int		iniap;
	public int		hpflag;
	public int		master_flag;
	public int[]	skillid;
	public int		skill_cost;
	public string skillname;
	public string skilltext;
	public float	skillparam0;
	public float	skillparam1;
	public float	skillparam2;
	public float	skillparam3;
	public float	skillparam4;
	public float	skillparam5;
	public float	skillparam6;
	public long		skillflag;
	public int		iparam0;
	public int		pattern0;
	public int		pattern1;
	public int		pattern2;
	public int		pattern3;
	public int		pattern4;
	public int		pattern5;
	public int		pattern6;
	public int		pattern7;
	public int		pattern8;
	public float	firstautoskill;
	public float	autoskill;
	public float	atkspeed;
	public float	movspeed;
	public float	shotspeed;
	public long		attackflag;
	public int		weakflag;
	public int		defbonus;
	public float	defphysics;
	public float	defmagic;
	public float	critical;
	public float	guard;
	public float	atkrange;
	public float	bodyrange;
	public string modelname;
	public float	modelscale;
	public int		motionid;
	public int		effectid;
	public string spmotname;
	public string chargemotion;
	public float	charge;
	public int		weaponid;
	public int		weaponid2;
	public bool		is_enemy;
	public string illustrator;
	public string voice_artist;
	public string sptext;
	public int		first_quest;
	public int		place;
	public bool		meet_chara;
	public bool		disp_quest;
	public string	profile;
	public long		Aparam;
	public int		ring;
	public string	title;
	/// <summary>
	/// These four defaults match charaParameter's, so a source that never sets them still hands
	/// over 1.
	/// </summary>
	public float	revision = 1.0f;
	public float	CRIrevision = 1.0f;
	public int		atknumber = 1;
	public int		CRInumber = 1;

	/// <summary>
	/// Copies field by field into an existing charaParameter, so every wrapped value passes through
	/// its property setter.
	/// </summary>
	public void ToObject(charaParameter obj)
	{
		obj.cid = cid;
		obj.name = name;
		obj.growth = growth;
		obj.rarity = rarity;
		obj.cost = cost;
		obj.gender = gender;
		obj.jobtype = jobtype;
		obj.movetype = movetype;
		obj.battletype = battletype;
		obj.limit_break = limit_break;
		obj.maxlv = maxlv;
		obj.inihp = inihp;
		obj.iniap = iniap;
		obj.hpflag = hpflag;
		obj.master_flag = master_flag;
		// skillid is copied into a new array so the runtime record does not share it with this
		// object. A null skillid throws NullReferenceException at Length, which leaves obj filled
		// only up to master_flag.
		obj.skillid = new int[skillid.Length];
		for (int i=0; i<skillid.Length; i++) {
			obj.skillid[i] = skillid[i];
		}
		obj.skill_cost = skill_cost;
		obj.skillname = skillname;
		obj.skilltext = skilltext;
		obj.skillparam0 = skillparam0;
		obj.skillparam1 = skillparam1;
		obj.skillparam2 = skillparam2;
		obj.skillparam3 = skillparam3;
		obj.skillparam4 = skillparam4;
		obj.skillparam5 = skillparam5;
		obj.skillparam6 = skillparam6;
		obj.skillflag = skillflag;
		obj.iparam0 = iparam0;
		obj.pattern0 = pattern0;
		obj.pattern1 = pattern1;
		obj.pattern2 = pattern2;
		obj.pattern3 = pattern3;
		obj.pattern4 = pattern4;
		obj.pattern5 = pattern5;
		obj.pattern6 = pattern6;
		obj.pattern7 = pattern7;
		obj.pattern8 = pattern8;
		obj.firstautoskill = firstautoskill;
		obj.autoskill = autoskill;
		obj.atkspeed = atkspeed;
		obj.movspeed = movspeed;
		obj.shotspeed = shotspeed;
		obj.attackflag = attackflag;
		obj.weakflag = weakflag;
		obj.defbonus = defbonus;
		obj.defphysics = defphysics;
		obj.defmagic = defmagic;
		obj.critical = critical;
		obj.guard = guard;
		obj.atkrange = atkrange;
		obj.bodyrange = bodyrange;
		obj.modelname = modelname;
		obj.modelscale = modelscale;
		obj.motionid = motionid;
		obj.effectid = effectid;
		obj.spmotname = spmotname;
		obj.chargemotion = chargemotion;
		obj.charge = charge;
		obj.weaponid = weaponid;
		obj.weaponid2 = weaponid2;
		obj.is_enemy = is_enemy;
		obj.illustrator = illustrator;
		obj.voice_artist = voice_artist;
		obj.sptext = sptext;
		obj.first_quest = first_quest;
		obj.place = place;
		obj.meet_chara = meet_chara;
		obj.disp_quest = disp_quest;
		obj.profile = profile;
		// title is copied here with the other strings. ring is copied last and replaces
		// charaParameter's -1 starting value.
		obj.title = title;
		obj.Aparam = Aparam;
		obj.revision = revision;
		obj.CRIrevision = CRIrevision;
		obj.atknumber = atknumber;
		obj.CRInumber = CRInumber;
		obj.ring = ring;
	}
}

/// <summary>
/// Plain counterpart of a limit-break row; ToObject copies all six fields one to one.
/// </summary>
public class charaLimitBreakParam_
{
	public int id;
	public int jobtype;
	public string name;
	public string profile;
	public int rarity;
	public int ring;

	public void ToObject(charaLimitBreakParam obj)
	{
		obj.id = id;
		obj.jobtype = jobtype;
		obj.name = name;
		obj.profile = profile;
		obj.rarity = rarity;
		obj.ring = ring;
	}
}

/// <summary>
/// Plain counterpart of a reinforcement row, with the same fields as the limit-break one plus exp.
/// </summary>
public class charaReinParam_
{
	public int exp;
	public int id;
	public int jobtype;
	public string name;
	public string profile;
	public int rarity;
	public int ring;

	public void ToObject(charaReinParam obj)
	{
		obj.exp = exp;
		obj.id = id;
		obj.jobtype = jobtype;
		obj.name = name;
		obj.profile = profile;
		obj.rarity = rarity;
		obj.ring = ring;
	}
}

/// <summary>
/// Plain counterpart of a sameCharacter row, which maps a cid to its src_cid.
/// </summary>
public class sameCharacter_
{
	public int cid;
	public int src_cid;

	public void ToObject(sameCharacter obj)
	{
		obj.cid = cid;
		obj.src_cid = src_cid;
	}
}

/// <summary>
/// Plain counterpart of the whole daCharacter table set, holding arrays of the underscore types.
/// </summary>
public class daCharacter_
{
	//--- キャラパラメータ
	public charaParameter_[]	charainfo;
	//--- キャラ強化パラメータ
	public charaReinParam_[]		chararein;
	//--- キャラリミットブレイクパラメータ
	public charaLimitBreakParam_[]	charalb;
	//--- キャラ驚き時にSEを被せるかどうかの確認パラメータ
	public sameCharacter_[]	samechara;

	/// <summary>
	/// Nothing here sorts the new arrays, so SortList has to be called on obj before any of its
	/// lookups.
	/// </summary>
	public void ToObject(daCharacter obj)
	{
		// A table is rebuilt only when the source array is non-null and non-empty. Otherwise the
		// target's existing array stays as it was, so an empty source neither clears nor replaces
		// it. Each element is a fresh runtime object filled by the element's own ToObject, kept in
		// source order.
		if (charainfo != null && charainfo.Length > 0) {
			obj.charainfo = new charaParameter[charainfo.Length];
			for (int i=0; i<charainfo.Length; i++) {
				obj.charainfo[i] = new charaParameter();
				charainfo[i].ToObject(obj.charainfo[i]);
			}
		}
		if (chararein != null && chararein.Length > 0) {
			obj.chararein = new charaReinParam[chararein.Length];
			for (int i=0; i<chararein.Length; i++) {
				obj.chararein[i] = new charaReinParam();
				chararein[i].ToObject(obj.chararein[i]);
			}
		}
		if (charalb != null && charalb.Length > 0) {
			obj.charalb = new charaLimitBreakParam[charalb.Length];
			for (int i=0; i<charalb.Length; i++) {
				obj.charalb[i] = new charaLimitBreakParam();
				charalb[i].ToObject(obj.charalb[i]);
			}
		}
		if (samechara != null && samechara.Length > 0) {
			obj.samechara = new sameCharacter[samechara.Length];
			for (int i=0; i<samechara.Length; i++) {
				obj.samechara[i] = new sameCharacter();
				samechara[i].ToObject(obj.samechara[i]);
			}
		}
	}
}

/// <summary>
/// Holds five int arrays. daConfig starts with an instance of this class whose arrays are all null
/// until something fills them.
/// </summary>
public class sellRingRate {
	public int[] chara;
	public int[] chara_rf;
	public int[] chara_lb;
	public int[] weapon_rf;
	public int[] weapon_ev;
}

/// <summary>
/// Config values with built-in defaults; each field keeps its initializer until overwritten.
/// ring_cnt starts as an empty array rather than null.
/// </summary>
public class daConfig
{
	public int stamina_recover = 480;
	public int power_recover = 600;
	public int normalgacha_rate = 200;
	public int card_limit = 300;
	public int present_recv = 10;
	public int exp_up = 604800;
	public int[] ring_cnt = new int[0];
	public sellRingRate sell_ring = new sellRingRate();
	public bool resume_update = true;
	/// <summary>
	/// battleArcanaPoint indexes this array with the int value of a HelperType, so the entries must
	/// line up with that enum's values.
	/// </summary>
	public int[] battle_arcana = {
		10,	// フレンドポイント
		25,	// ヘルパー（動物）
		25	// ヘルパー（人）
	};
	public int helper_recycle = 43200;
	public int friend_recycle = 3600;
	public int friend_last = 86400;
	public bool friend = false;
	public float raid_cont_add_time = 10.0f;
	public int raid_rescue_max = 5;			// 救助者最大数
	public int mission_grace_period = 43200;
	public int battleArcanaPoint(HelperType type)
	{
		// HelperType.Max is answered with -1 rather than used as an index. Any other value is cast
		// to int and used directly, so with the three-entry default array a value below 0 or of 3
		// or more throws IndexOutOfRangeException.
		if (type == HelperType.Max) {
			return -1;
		}
		return this.battle_arcana[(int)type];
	}
}

/**
 * フィーバー情報
 */
public class FeverInfo {
	public FeverType	type;			// フィーバータイプ
	public int			val;			// 効果値
	/// <summary>
	/// daCover compares validtime directly with DataManager.getServerTime(), so both must be in the
	/// same units.
	/// </summary>
	public int			validtime;		// 期限
}

/// <summary>
/// One entry of the result array that daCover.GetResult fills from JSON.
/// </summary>
public class CoverResult {
	public int	cover_id;		// カバーID
	public string name;			// カバー名
	public string text;			// コメント
	public int	rank;			// ランク
}

/**
 * カバー率内部保持
 */
public class daCover {
	/// <summary>
	/// cover_id and point start at 0 on a new instance, while ClearProgress sets them to -1.
	/// </summary>
	public int			cover_id;
	public int			point;
	public FeverInfo	fever;
	public CoverResult[]	result;
	public string feverText;

	/// <summary>
	/// Set by setFeverMode, and cleared by ClearProgress, by clearFeverModeEffect, or by
	/// hasFeverEffect once the fever is gone.
	/// </summary>
	private	bool		_dispFeverMode = false;

	/**
	 * リザルトが存在するか
	 */
	public bool hasResult {
		// A null result array and an empty one both count as having no result.
		get { return (this.result != null) && (this.result.Length > 0); }
	}

	/**
	 * カバー進行情報のクリア
	 */
	public void ClearProgress()
	{
		// -1 marks cover_id and point as having no progress, distinct from the 0 a new instance
		// starts with.
		this.cover_id = -1;
		this.point = -1;
		this.fever = null;
		this.result = null;
		this.feverText = null;
		_dispFeverMode = false;
	}

	/**
	 * フィーバータイムメッセージの登録
	 */
	public void setFeverMode(string msg) {
		// Records only the text and the flag and leaves fever alone, so hasFeverEffect still turns
		// the flag off when no unexpired fever is held.
		this.feverText = msg;
		_dispFeverMode = true;
	}

	/**
	 * カバー結果情報の取得
	 */
	public void GetResult(System.Object data)
	{
		// MiniJSON converts data into the CoverResult array, and the new array replaces any
		// earlier result whole.
		this.result = MiniJSON.Json.ToObjectArray<CoverResult[]>(data);
	}

	/**
	 * フィーバーモードの状態を取得
	 */
	public FeverType feverMode {
		get {
			if( this.fever == null ) return FeverType.None;
			// A fever counts only while validtime is strictly after the current server time; at
			// that time or later the mode is None.
			if( this.fever.validtime > DataManager.getServerTime() ){
				return this.fever.type;
			}
			return FeverType.None;
		}
	}

	/**
	 * 残り時間文字列の取得
	 */
	public string timeLeft {
		get {
			if( this.fever == null ) return string.Empty;
			// delta is clamped at 0, so an expired fever shows " 0:00". Minutes are right-aligned
			// to two characters and seconds are zero-padded. For example, delta 125 gives m 2, s 5
			// and " 2:05", and delta 3725 gives "62:05"; more than 99 minutes widens the field.
			int delta = this.fever.validtime - DataManager.getServerTime();
			if( delta < 0 ) delta = 0;
			int m = delta / 60;
			int s = delta % 60;
			return string.Format("{0,2}:{1:D2}",m,s);
		}
	}

	/**
	 * フィーバー時の雑魚演出を施すかどうか
	 */
	public bool hasFeverEffect() {
		// Reading the flag can also expire it. With no fever, or with validtime already before
		// server time, the flag is turned off and stays off until setFeverMode runs again.
		if( (this.fever == null) || (this.fever.validtime < DataManager.getServerTime()) ) _dispFeverMode = false;
		return (_dispFeverMode == true);
	}

	/**
	 * フィーバー時の雑魚演出フラグを削除
	 */
	public void clearFeverModeEffect() {
		_dispFeverMode = false;
	}

	/**
	 * カバー率ゲンザブロー・オープンしているかどうか
	 */
	public bool isOpen {
		// isOpen and isPlayable both read DataManager.gameinfo.cover, not any field of this
		// instance.
		get { return DataManager.gameinfo.cover.isOpen; }
	}
	
	/**
	 * カバー率ゲンザブロー・プレイ可能かどうか
	 */
	public bool isPlayable {
		get { return DataManager.gameinfo.cover.isPlayable; }
	}
}

public class daDrama {
	public int		dramaID;
	public int		chapter;
	public string[]	charaList;
	public string[]	opening;
	public string[]	ending;
	public int		ver;

	/// <summary>
	/// Runnable only with a non-empty charaList and at least one of opening or ending non-empty.
	/// For example, a null opening with a two-line ending passes, while an empty charaList fails
	/// whatever opening and ending hold.
	/// </summary>
	public bool isExecutable() {
		if( (charaList == null) || (charaList.Length == 0) ) return false;
		if( (opening == null) || (opening.Length == 0) ){
			if( (ending == null) || (ending.Length == 0) ) return false;
		}
		
		return true;
	}
}

//クエスト一覧から、「ドラマ再生」ボタンを押すと再生されるドラマ
public class daDramaMaster {
	/// <summary>
	/// dramadata is a jagged array, so each inner array can hold a different number of strings.
	/// </summary>
	public string[][] dramadata;
	public string[] chapter_list;
	public string[] chara_data_list;
}

/// <summary>
/// Groups a quest's id, place id, name and type with its daDramaMaster.
/// </summary>
public class QuestMaster {
	public	daDramaMaster		drama;
	public	string				name;
	public	int					type;
	public	int					quest_id;
	public	int					place_id;
}
