/*
 * Fires a ranged volley of straight-flying bullets at opposing characters lined up ahead.
 * CheckEntry decides whether an attack can start: it needs an enemy in line and no counter
 * request, parachute or blindness, and it rolls for a critical and sets the shot animation and
 * cooldown. Execute counts the animation down. ExecActionEvent spawns one bullet per call until
 * the volley's hit count is reached. finishTask gives gun and rifle users part of their cooldown
 * back when the volley was cut short.
 */
using UnityEngine;
using System.Collections.Generic;

public class bhAttackLine : baseBehavior
{
	/// <summary>
	/// Set once the last bullet of the volley is spawned, so further action events do nothing until
	/// CheckEntry starts a new volley.
	/// </summary>
	private bool			_bAttackEnd;
	/// <summary>
	/// Bullets fired so far in the current volley; finishTask compares it with the expected count.
	/// </summary>
	private int				_nAttackNum;
	private bool			_bWeaponGunType;
	private eDamageType		_dmgType;


	public bhAttackLine ( CharaBehavior chr )
		: base (chr)
	{
		mode = eBehaviorMode.AttackLine;
		weaponParameter weaponParam = chr._param.WeaponParam;
		if(weaponParam != null){
			switch(weaponParam.type){
			case WeaponKind.GUN:
			case WeaponKind.RIFLE:
				// Only these two weapon kinds get the cooldown refund in finishTask.
				_bWeaponGunType = true;
				break;
			}
		}
	}


	public override bool CheckEntry()
	{
		if( _battleManager.GetBattleTime() < _chara._actionTime ){
			return false;
		}
		if( _chara._isCounterReq ) {
			return false;
		}
		if( _chara.isParachuting() ) {
			return false;
		}
		if( _chara._charaStatus.isBlind() ) {
			return false;
		}
		eCharaType eEnemy = (_chara._type == eCharaType.PLAYER)? eCharaType.ENEMY : eCharaType.PLAYER;
		bool isPriorityEnemy = (_chara._type == eCharaType.ENEMY);
		bool isPriorityPlayer = (_chara._type == eCharaType.PLAYER);
		List< chUtils.Pair<CharaBehavior, float> > lineList;
		// Only targets the opposing side, within 100 units along the line; the two flags ask the
		// battle manager to prioritise by the caller's own side.
		lineList = _battleManager.FindLine ( _chara, eEnemy, 100.0f, isPriorityEnemy, isPriorityPlayer );
		if (lineList.Count > 0) {
			float critical = _chara._param.criticalRate + _chara._charaStatus.GetSupportCritical();
			// Critical chance is the base rate plus support bonuses, so a sum of 1.0 or more
			// always crits.
			if (Random.Range(0.0f, 1.0f) < critical) {
				_dmgType = eDamageType.Critical;
				_chara.SetState(eCharaState.SpShot);
			} else {
				_dmgType = eDamageType.Normal;
				_chara.SetState(eCharaState.Shot);
			}
			float supValue = _chara._charaStatus.GetSupportAtkSpeed();
			_chara.ResetActionTime(1.0f * supValue);
			_chara._charaMat.SetDirection(_chara._type);
			_bAttackEnd = false;
			_nAttackNum = 0;
			// The full clip length becomes the volley's duration that Execute counts down.
			_animetionTime = _chara._animState.length;
			return true;
		}
		return false;
	}

	public override bool Execute()
	{
		if(_chara.IsAlive() == false){
			return true;
		}
		_animetionTime -= BattleManager.GetDeltaTime();
		if( _animetionTime <= 0.0f ){
			// Single-shot volleys fire here at the end of the animation; multi-shot volleys rely
			// on action events firing during it.
			int num = (_dmgType == eDamageType.Critical)? _chara._param.CRInumber : _chara._param.atknumber;
			if(1 == num){
				//ここで攻撃させておかないとAI処理のほうが先に呼ばれて位置がバグる
				ExecActionEvent();
			}
			return true;
		}
		return false;
	}

	public override void ExecActionEvent()
	{
		if(_bAttackEnd){ return; }

		// Players shoot toward negative x and enemies toward positive x, which sets the sign of
		// the bullet velocity.
		float unitAng = (_chara._type == eCharaType.PLAYER) ? -1.0f : 1.0f;
		long attack_flag = _chara._param.attackFlag;

		BattleParam param = _chara._param;
		if (param.genderType != GENDER_TYPE.Gel && param.jobType == JOB_TYPE.WIZARD){
			attack_flag = Constants.AddAttackFlag(attack_flag,ATTACK_FLAG.ISMAGIC);
		}
		
		_nAttackNum++;
		float rev = (_dmgType == eDamageType.Critical)? param.CRIrevision : param.revision;
		int num = (_dmgType == eDamageType.Critical)? param.CRInumber : param.atknumber;
		// Healers, supporters and shields always fire one shot at unscaled power, whatever the
		// crit or normal hit count says.
		if (( param.jobType == JOB_TYPE.HEALER)
		 || (param.jobType == JOB_TYPE.SUPPORTER)
		 || (param.jobType == JOB_TYPE.SHIELD)
		){
			num = 1;
			rev = 1.0f;
		}

		//最後の攻撃ならフラグを立てて後で処理する
		if( num <= _nAttackNum ){
			_chara._isLastNormalAttack = true;
		}else{
			_chara._isLastNormalAttack = false;
		}

		// 通常攻撃力
		int atkVal = param.normalAtk;
		// For example, normalAtk 100 with revision 0.8 gives 80; an InFighter ability then scales
		// it again by its param1.
		atkVal = (int)((float)atkVal * rev);

		skillParameter enh = param.GetAbility_Param1( ABILITY_TYPE.InFighter );
		if( enh != null ){
			atkVal = (int)((float)atkVal * enh.param1);
		}
		
		// 弾を発射
		GameObject teamObj = new GameObject("bullet");
		// Each bullet gets its own parent object under the shared bullet group, and the Bullet
		// component drives the instantiated prefab clone.
		teamObj.transform.parent = _battleManager.Group_Bullet;
		GameObject	bulletClone;
		GameObject prefab = _battleEffectManager.getBulletPrefab(param, _dmgType);

		bulletClone = Object.Instantiate(prefab) as GameObject;
		Bullet bullet = teamObj.AddComponent<Bullet>();
		bullet.Initialize(bulletClone, _chara, _chara._type, new Vector2(param.shotSpeed * unitAng, 0.0f), atkVal, attack_flag, 0, _dmgType, true );
		if( num <= _nAttackNum ){
			_bAttackEnd = true;
		}
	}

	public override void finishTask()
	{
		base.finishTask();
		_chara._isLastNormalAttack	= false;		//まぁ大丈夫だろ
		if(_bWeaponGunType){
			int attackNumber = getAttackNumber();
			if(_nAttackNum<0 || _nAttackNum>=attackNumber){
				return;
			}
			// For example, 1 of 4 shots fired gives rate 0.25, so 75% of attackSpeed comes off the
			// action time; a full or over-counted volley gets nothing back.
			float rate		= (float)_nAttackNum / (float)attackNumber;
			float subTime	= _chara._param.attackSpeed * (1.0f - rate);
			_chara.subActionTime(subTime);
		}
	}

	private int getAttackNumber(){
		int num = 0;
		BattleParam param = _chara._param;
		num = (_dmgType == eDamageType.Critical)? param.CRInumber : param.atknumber;
		if (( param.jobType == JOB_TYPE.HEALER)
			|| (param.jobType == JOB_TYPE.SUPPORTER)
			|| (param.jobType == JOB_TYPE.SHIELD)
		){
			num = 1;
		}

		return num;
	}
}
