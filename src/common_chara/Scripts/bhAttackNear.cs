/*
 * Runs a melee attack against a nearby enemy, and also carries out reserved counterattacks.
 * CheckEntry picks the target and the damage type and sets the cooldown and facing. Execute counts
 * the animation down, and can switch mid-swing into a counter when a counter request arrives.
 * ExecActionEvent deals one hit per call to the target, or to every nearby enemy when the attack
 * carries the multi-hit flag. A move request pending at the start of the attack is held back and
 * restored when the animation ends, and finishTask clears the per-attack state that CheckEntry and
 * Execute set on the character.
 */
using UnityEngine;

public class bhAttackNear : baseBehavior
{
	private bool			_bOnMove;				//攻撃終了時にMove判定が出来ていたら再度出来る状態にする
	private bool			_bAttackEnd;
	/// <summary>
	/// True while the current swing is a counter; Execute compares it with the character's counter
	/// request to notice a new counter.
	/// </summary>
	private bool			_bCounterAttack;
	private	CharaBehavior	_targetChara;			//現在攻撃中のターゲット
	private eDamageType		_dmgType;
	/// <summary>
	/// Hits dealt in the current swing; once it reaches the hit count, _bAttackEnd stops further
	/// hits.
	/// </summary>
	private int				_nAttackNum;

	public bhAttackNear ( CharaBehavior chr )
		: base (chr)
	{
		mode = eBehaviorMode.AttackNear;
	}

	public void ClearBaseBehavior()
	{
		// The target is cleared before the base reset, so the behavior no longer holds the
		// character it was attacking.
		_targetChara = null;
		base.ClearBaseBehavior();
	}

	public override bool CheckEntry()
	{
		_bCounterAttack = false;

		if( _battleManager.GetBattleTime() < _chara._actionTime ){
			return false;
		}
		if( _chara.isParachuting() ) {
			return false;
		}
		Vector3 position = _charaTransform.position;
		if( _chara._type == eCharaType.ENEMY ){
			// Enemies outside the ground's x bounds never start a melee attack.
			if( !GroundManager.isInboundX(position) ){
				return false;
			}
		}


		//近くに敵がいるか
		CharaBehavior target = null;

		//カウンター予約があれば攻撃する
		if( _chara._isCounterReq ) {
			// A reserved counter whose target is missing or dead is dropped, and the normal target
			// search below takes over.
			target = _chara._CounterTarget;
			_bCounterAttack = true;
			if( target == null || (target != null && !target.IsAlive()) ) {
				target = null;
				_bCounterAttack = false;
			}
		}
		//敵対ターゲット優先で攻撃
		if( _chara._enemyTarget != null && target == null ) {
			// The search goes hostile target first with 0.6, then current attack target with 1.0,
			// then nearest enemy overall; each step runs only if the previous one found nothing.
			target = _chara.GetNearEnemy( _chara._enemyTarget, 0.6f );
		}
		//攻撃ターゲット優先で攻撃
		if( _chara._attackTarget != null && target == null ) {
			target = _chara.GetNearEnemy( _chara._attackTarget, 1.0f );
		}
		//最も近い対象を探す
		if( target == null ) {
			target = _chara.GetNearEnemy();
		}

		if(target != null){
			BattleParam param = _chara._param;
			float critical = param.criticalRate + _chara._charaStatus.GetSupportCritical();
			// Counters never crit: they always use normal damage and animation slot 0.
			if (_bCounterAttack) {
				_dmgType = eDamageType.Normal;
				_chara.SetState(eCharaState.SpAttack, 0, 1.0f, 0.01f);		//カウンター用で攻撃アニメは0番目を使用する
				//カウンター攻撃中はダメージ受けアニメを取らないようにフラグを立てる
				_chara._isCounterAttack = true;
			} else if (Random.Range(0.0f, 1.0f) < critical) {
				_dmgType = eDamageType.Critical;
				_chara.SetState(eCharaState.SpAttack);
			} else {
				_dmgType = eDamageType.Normal;
				_chara.SetState(eCharaState.Attack);
			}
			float supValue = _chara._charaStatus.GetSupportAtkSpeed();
			bool isSetActionTime = false;
			JOB_TYPE jobType = param.jobType;
			// Archers and wizards with an InFighter ability whose param2 is positive use that
			// value as a fixed cooldown instead of the default reset.
			switch( jobType ) {
			case JOB_TYPE.ARCHERY:
			case JOB_TYPE.WIZARD:
				skillParameter skillParam = param.GetAbility_Param0( ABILITY_TYPE.InFighter );
				if( skillParam != null ) {
					float ft = skillParam.param2;
					if( ft > float.Epsilon ) {
						isSetActionTime = true;
						_chara.SetActionTime( ft * supValue );
					}
				}
				break;
			}

			if( isSetActionTime == false ) {
				_chara.ResetActionTime(1.0f * supValue);
			}

			//攻撃する時には相手の方を向く
			float enemyVec = target._transform.position.x - position.x;
			// Facing only changes when the x gap exceeds 0.01, so a target at almost the same x
			// leaves the facing as it was.
			if( Mathf.Abs(enemyVec) > 0.01f ) {
				_chara._charaMat.SetDirection((eCharaType)((enemyVec < 0.0f)? 0 : 1));
			}

			// The pending move request is parked and cleared, so the character does not move
			// mid-swing; Execute restores it when the swing ends.
			_bOnMove = _chara._isMoveReq;
			_chara._isMoveReq = false;
			_bAttackEnd = false;
			_nAttackNum = 0;
			_targetChara = target;
			_chara._attackTarget = target;
			// Only the remaining part of the clip is counted, because SetState may have joined an
			// animation already in progress.
			_animetionTime = _chara._animState.length - _chara._animState.time;
			return true;
		}
		return false;
	}

	public override bool Execute()
	{
		if(_chara.IsAlive() == false){
			return true;
		}

		Vector3 position = _charaTransform.position;
		if( _chara._type == eCharaType.ENEMY ){
			if( !GroundManager.isInboundX(position) ){
				return true;
			}
		}

		// ここで超過判定よりも前に攻撃がキャンセルされるなら再度近い対象を引いて有効になるか判定し有効なら攻撃する
		if( _chara._isCounterReq && _bCounterAttack != _chara._isCounterReq ) {
			//カウンター予約があるので攻撃する
			CharaBehavior target = _chara._CounterTarget;
			if( target != null && target.IsAlive() ) {
				_targetChara = target;
				_chara._attackTarget = _targetChara;
				_dmgType = eDamageType.Normal;
				_chara.SetState(eCharaState.SpAttack, 0, 1.0f, 0.01f);		//カウンター用で攻撃アニメは0番目を使用する
				_animetionTime = _chara._animState.length - _chara._animState.time;
				_bCounterAttack = true;
				// The OR keeps a move request parked by the first swing while also taking any
				// newer one.
				_bOnMove = _bOnMove || _chara._isMoveReq;
				_bAttackEnd = false;
				_nAttackNum = 0;
				float supValue = _chara._charaStatus.GetSupportAtkSpeed();
				_chara.ResetActionTime(1.0f * supValue);
				//カウンター攻撃中はダメージ受けアニメを取らないようにフラグを立てる
				_chara._isCounterAttack = true;
				return false;    // 次のモーションを再生しておくので1フレームで終了する
			}
		}

		_animetionTime -= BattleManager.GetDeltaTime();
		if( _animetionTime <= 0.0f ){
			int num = (_dmgType == eDamageType.Critical)? _chara._param.CRInumber : _chara._param.atknumber;
			if(1 == num){
				//ここで攻撃させておかないとAI処理のほうが先に呼ばれて位置がバグる
				ExecActionEvent();
			}
			// The move request held back at entry is handed back once the animation is over.
			_chara._isMoveReq = _bOnMove;
			_targetChara = null;
			return true;
		}
		return false;
	}

	public override void ExecActionEvent()
	{
		if(_bAttackEnd){ return; }

		BattleParam param = _chara._param;
		int atkVal = param.normalAtk;

		_nAttackNum++;
		float rev = (_dmgType == eDamageType.Critical)? param.CRIrevision : param.revision;
		int num = (_dmgType == eDamageType.Critical)? param.CRInumber : param.atknumber;
		//弓魔道師の場合たまタイプによる攻撃回数無視
		if (( param.jobType == JOB_TYPE.WIZARD)
		 || (param.jobType == JOB_TYPE.ARCHERY)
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

		atkVal = (int)((float)atkVal * rev);

		switch( param.jobType ) {
		case JOB_TYPE.ARCHERY:
		case JOB_TYPE.WIZARD:
			{
				float mult = 0.5f;
				skillParameter skillParam = param.GetAbility_Param0( ABILITY_TYPE.InFighter );
				if( skillParam != null ) {
					mult = skillParam.param0;
				}
				atkVal = (int)((float)atkVal * mult);
			}
			break;
		}

		long attack_flag = param.attackFlag;

		// カウンター時は属性追加
		if (_chara._isCounterReq) {
			// Counters add the flags stored for the counter on top of the normal attack flags.
			attack_flag |= _chara._CounterAttackFlag;
		}

		// 複数対象数時にn回分処理する
		if( _chara._nearEnemyList.Count > 0 ) {
			// 近くにいる対象すべてにnormalAtkの攻撃力でダメージを追加する
			if(		Constants.GetAttackFlag( attack_flag, ATTACK_FLAG.MULTIHIT )) {
				float push_power = _chara._charaStatus.GetSupportAtkPushPower_near();
				_chara._nearEnemyList.ForEach(delegate(chUtils.Pair<CharaBehavior, float> target) {
					// 自身を倒した場合はnullが入るので判別してスルーするように
					if( target == null || target.Chara == null ) {
						return;
					}
					_chara.Attack( _dmgType, target.Chara, atkVal, push_power, attack_flag );
				});
			} else {
				CharaBehavior target = _chara.GetNearEnemy(_targetChara, 1.0f);
				if(target){
					float					push_power = _chara._charaStatus.GetSupportAtkPushPower_near();
					_chara.Attack( _dmgType, target, atkVal, push_power, attack_flag );
				}else{
					// When the remembered target is no longer in reach, the return timer is reset.
					_chara.ResetReturnTime();
				}
			}
		}

		if( num <= _nAttackNum ){
			_bAttackEnd = true;
			_targetChara = null;
		}
	}

	public override void finishTask()
	{
		base.finishTask();
		_targetChara = null;
		_chara._isCounterAttack = false;
		_chara._isLastNormalAttack = false;
		// The hit count is reset so the next CheckEntry starts from zero.
		_nAttackNum = 0;
	}
}
