//=============================================================================
//
// キャラステータス
//
//=============================================================================
using UnityEngine;
using System;
using System.Collections.Generic;

//-----------------------------------------------------------------------------
/**
* キャラクターステータスクラス
*/
public class CharaStatus
{
	/// <summary> 吹き飛ばしているパワー. </summary>
	public float _pushedPower;
	/// <summary> 吹き飛ばしている時間. </summary>
	public float _pushedTime;
	/// <summary> 吹き飛ばしている時間(算出して保持). </summary>
	public float _pushedTimeMax;
	/// <summary> 障害物無視. </summary>
	public bool _pushedIgnoreWall;
	/// <summary> 障害物に接触. </summary>
	public bool _wallContact;

	//! キャラの歩き速度レート.
	public float _walkRate;
	//! 移動法則.
	public float _slowRate;
	//! 残り移動低下時間.
	float _slowTime;
	//! 残り停止時間.
	float _stopTime;
	//! 脆化時間.
	float _boneTime;
	//! 暗闇時間.
	float _blindTime;
	//! 毒時間.
	float _poisonTime;
	/// <summary>
	/// Tick interval the poison timer resets to after each hit. It is only set when poison starts
	/// from a zero count, so re-applying poison keeps the running interval.
	/// </summary>
	float _poisonTimeMax;
	//! 毒の回数.
	int _poisonNum;
	//! 毒の与ダメージ.
	public int _poisonDamage;
	//! ダウン時間.
	public float _downTime;

	//ずっとエフェクト表示用.
	public float _alwaysTime;

	//回復能力.
	private float [] _abilityHealTime;
	/// <summary>
	/// Parallel to _abilityHealTime: entry i of that array is the countdown for _skillHealList[i].
	/// Both stay null when the character has no Heal ability, which disables the heal block in
	/// UpdateParameter.
	/// </summary>
	private List<skillParameter> _skillHealList;

	/// <summary> リジェネ再生時間. </summary>
	public float _regenerationTime;
	/// <summary> リジェネ再生時間(残り). </summary>
	public float _regenerationTimeMax;
	/// <summary> リジェネ回数. </summary>
	public int _regenerationNum;
	/// <summary> リジェネ回復値. </summary>
	public int _regenerationValue;
	/// <summary> リジェネ回復状態(フラグ). </summary>
	public long _regenerationFlag;

	//! 罠攻撃時間.
	public float _crackupTime;
	/// <summary>
	/// Trap-attack tick interval. Like the poison interval, it is only set when the trap count
	/// starts from zero.
	/// </summary>
	public float _crackupTimeMax;
	//! 罠攻撃の回数.
	int _crackupNum;
	//! 罠攻撃の与ダメージ.
	public int _crackupDamage;

	//! 不快時間.
	public float _silentTime;

	//! 魔法鋼絶対防御時間.
	public float _steelGuardTime;

	//! のろい時間.
	private List<CurseData> _curseList;
	//! 最小化時間.
	public float _minimumTime;
	//! 巨大化時間.
	public float _maximumTime;

	//! 陸移動レート.
	public float _land_WalkRate;

	// サポート特技対象時効果状態.
	private List<SupportData> _supportList;
	/// <summary>
	/// The _support_* fields cache totals over _supportList and are rebuilt by SupportParamsUpdate.
	/// The Get* accessors return these caches, so any change to the list must be followed by
	/// SupportParamsUpdate or the getters go stale. Multiplicative totals start at 1.0 and additive
	/// ones at 0, which are their values for an empty list.
	/// </summary>
	private int _support_SupportGuard;
	/// <summary>
	/// OR of _registUp over entries with no shield charges left; CalcAttackedPre uses it as the
	/// base resist flags.
	/// </summary>
	private long _support_SupportRegist;
	/// <summary>
	/// Holds the OR of every entry's _flagUp, as built by inner_GetSupportFlag. GetSupportFlag
	/// returns it, and CalcAttack ORs it into outgoing attack flags.
	/// </summary>
	private long _support_ShieldFlag;
	private float _support_SupportAttack = 1.0f;
	/// <summary>
	/// OR of _registUp over entries that still have shield charges. Any bit shared with an incoming
	/// attack flag zeroes that hit's damage in CalcAttackedPre.
	/// </summary>
	private long _support_ShieldRegist;
	private float _support_SupportMove = 1.0f;
	private float _support_SupportCritical;
	private float _support_SupportAtkSpeed = 1.0f;
	private float _support_SupportAtkPushPower;

	// statusScale.
	float _statusScaleAllTime;
	/// <summary>
	/// Seconds elapsed in the current scale animation, compared with _statusScaleAllTime (set to
	/// 1.5 by calcStatusParam).
	/// </summary>
	float _statusScalePassTime;
	/// <summary>
	/// True while UpdateParameter is interpolating localScale toward _statusScale_work_end.
	/// </summary>
	bool _bStatusScale;
	/// <summary>
	/// Set true on the update that finishes the scale animation and cleared again by
	/// UpdateParameterFrame.
	/// </summary>
	bool _bStatusScaleAnimEnd;

	/// <summary>
	/// Scale the animation starts from. It is read from the transform when the animation starts, so
	/// a new size change continues from wherever an unfinished animation left off.
	/// </summary>
	private Vector3 _statusScale_work_start = Vector3.one;
	private Vector3 _statusScale_work_end = Vector3.one;

	/// <summary>
	/// The *_minimum values are written by SetMinimum and the *_maximum values by SetMaximum.
	/// calcStatusParam multiplies each pair, so both effects can stack: scale 0.3 × 1.5 = 0.45.
	/// </summary>
	float _statusScale_minimum = 1.0f;
	float _statusAtk_minimum = 1.0f;
	float _statusMov_minimum = 1.0f;
	float _statusDef_minimum = 1.0f;
	float _statusBodyRadius_minimum = 1.0f;
	float _statusAtkRadius_minimum = 1.0f;
	float _statusScale_maximum = 1.0f;
	float _statusAtk_maximum = 1.0f;
	float _statusMov_maximum = 1.0f;
	float _statusDef_maximum = 1.0f;
	float _statusBodyRadius_maximum = 1.0f;
	float _statusAtkRadius_maximum = 1.0f;

	/// <summary>
	/// Read-only views of the scale-animation state for other battle code.
	/// </summary>
	internal bool isStatusScale { get { return _bStatusScale; } }
	internal bool isStatusScaleAnimEnd { get { return _bStatusScaleAnimEnd; } }
	internal float statusScaleAllTime { get { return _statusScaleAllTime; } }
	internal float statusScalePassTime { get { return _statusScalePassTime; } }
	internal Vector3 statusScale_work_end { get { return _statusScale_work_end; } }

	/// <summary>
	/// Owning character. All parameters, transforms, animation, material and status-gauge calls go
	/// through it.
	/// </summary>
	private CharaBehavior _myBehavior;
	/// <summary>
	/// Job read once in the constructor. It decides whether push power is reported as near or long
	/// range.
	/// </summary>
	private JOB_TYPE _myJob;

	/// <summary>
	/// Stays false until the first in-battle UpdateParameter, which then shows the buff icons once.
	/// </summary>
	private bool _firstInfo;

	/// <summary>
	/// Looping steel-guard particle instance, kept so SetSteelGuard can destroy it and never stacks
	/// two.
	/// </summary>
	private Transform _SteelGuardEffect;

	//コンストラクタ.
	public CharaStatus( CharaBehavior parent )
	{
		// 親情報保存
		_myBehavior = parent;
		// The job is copied here, so later changes to _param.jobType are not seen by the
		// push-power getters.
		_myJob = _myBehavior._param.jobType;

		//全部消しておく=初期化.
		_pushedPower = 0f;
		_pushedTime = 0f;
		_pushedTimeMax = 0f;
		_pushedIgnoreWall = false;
		_wallContact = false;

		_walkRate = 1.0f;
		_slowRate = 1f;
		_slowTime = 0f;
		_stopTime = 0f;
		_boneTime = 0f;
		_blindTime = 0f;
		_poisonTime = 0f;
		_poisonNum = 0;
		_poisonDamage = 0;
		_alwaysTime = 0f;

		_regenerationTime = 0f;
		_regenerationNum = 0;
		_regenerationValue = 0;
		_regenerationFlag = 0L;

		_silentTime = 0f;

		_steelGuardTime = 0f;

		_crackupTime = 0f;
		_crackupNum = 0;
		_crackupDamage = 0;

		_minimumTime = 0f;
		_maximumTime = 0f;

		// 10 is only the initial capacity; the list grows without limit.
		_supportList = new List<SupportData>( 10 );

		// Calling SetSlow with time 0 skips the resist and effect branch and only applies rate 1
		// and time 0. It also writes the walk speed into the MotionWalk and MotionWalkWarn
		// animation states, so the owner's animation must already be usable when this runs.
		SetSlow( 1f, 0f, 0, true );

		_firstInfo = false;

		_land_WalkRate = 1.0f;

		//呪いリスト作成.
		_curseList = new List<CurseData>();

		// Heal timers start at 0, so on the first battle update each one drops to 0 or below and
		// heals at once.
		_abilityHealTime = null;
		_skillHealList = null;
		{
			BattleParam param = _myBehavior._param;
			// Only a non-empty Heal ability list allocates the timer array, one slot per ability.
			List<skillParameter> healList = param.GetAbilityList( ABILITY_TYPE.Heal );
			if( healList != null && healList.Count > 0 )
			{
				_skillHealList = healList;
				_abilityHealTime = new float[healList.Count];
			}
		}
	}

	//パラメータの更新.
	public void UpdateParameter()
	{
		//バトル中以外時は更新しない.
		if( BattleManager.Get().GetBattleSequence() != BattleManager.eBattleSeq.Battle )
		{
			// Outside the Battle sequence nothing advances: every timer, tick and animation below
			// is frozen.
			return;
		}
		
		float deltaTime = BattleManager.GetDeltaTime();

		//吹き飛ばされ更新.
		if( _pushedTime > 0f )
		{
			// Push speed decays linearly with remaining time. With _pushedTimeMax 1 and 0.25 s
			// left, the character moves at 25% of _pushedPower. MINE characters are pushed toward
			// +x and all others toward −x.
			float rate = _pushedTime / _pushedTimeMax;
			float spdX =
				  ( ( _myBehavior._type == eCharaType.MINE ) ? ( 1f ) : ( -1f ) )
				* _pushedPower
				* rate
				* deltaTime;
			
			_myBehavior.MoveCore( new Vector3( spdX, 0f, 0f ) );
			// In ignore-wall mode _pushedTime is not decremented, so the rate stays fixed and the
			// push continues until _wallContact is false or x passes 1.5 × groundWidth.
			if( _pushedIgnoreWall )
			{
				if( !_wallContact || _myBehavior._transform.position.x > GroundManager.groundWidth * 1.5f )
				{
					_pushedTime = 0f;
					_pushedPower = 0f;
					_pushedIgnoreWall = false;
				}
			}
			else
			{
				//移動しきったかもしれないのでクリア.
				if( ( _pushedTime -= deltaTime ) <= 0f )
				{
					_pushedPower = 0f;
					_pushedIgnoreWall = false;
				}
			}
		}

		//スロウ更新.
		if( _slowTime > 0f )
		{
			// Expiry goes through SetSlow so the walk rate and walk-animation speeds are restored
			// along with the timer.
			_slowTime -= deltaTime;
			if( _slowTime <= 0f )
			{
				SetSlow( 1f, 0f, 0, true );
			}
		}

		//停止更新.
		if( _stopTime > 0f )
		{
			_stopTime -= deltaTime;
			if( _stopTime <= 0f )
			{
				// Clearing through SetStop re-enables animation and runs checkPushWall.
				SetStop( 0f, 0, true );
			}
		}

		//脆化更新.
		if( _boneTime > 0f )
		{
			_boneTime -= deltaTime;
			if( _boneTime <= 0f )
			{
				// SetBone with 0 also switches the bone material off.
				SetBone( 0f, 0, true );
			}
		}

		//暗闇更新.
		if( _blindTime > 0f )
		{
			_blindTime -= deltaTime;
			if( _blindTime <= 0f )
			{
				// SetBlind with 0 restores the material blend rate to 1.
				SetBlind( 0f, 0, true );
			}
		}

		//毒更新.
		if( _poisonNum > 0 )
		{
			// Poison is driven by the remaining count, not by time. Each time the timer runs out
			// it deals _poisonDamage as Force damage tagged ISPOISON, resets the timer and uses
			// one count. With the values CalcAttackedPost uses (15 ticks every 4.2 s), that is 63
			// s of poison.
			_poisonTime -= deltaTime;
			if( _poisonTime <= 0f )
			{
				CharaBehavior.AttackOther( eDamageType.Force, _myBehavior, _poisonDamage, 0f,
					Constants.AddAttackFlag( 0, ATTACK_FLAG.ISPOISON ) );
				_poisonTime = _poisonTimeMax;
				_poisonNum -= 1;
			}
		}

		//罠攻撃時間.
		if( _crackupNum > 0 )
		{
			_crackupTime -= deltaTime;
			if( _crackupTime <= 0f )
			{
				CharaBehavior.AttackOther( eDamageType.Force, _myBehavior, _crackupDamage, 0f,
					Constants.AddAttackFlag( 0, ATTACK_FLAG.ISCRACKUP ) );
				_crackupTime = _crackupTimeMax;
				_crackupNum -= 1;
			}
		}

		//サポート時間管理.
		bool isUpdateSp = false;
		// The loop runs backwards so removing an entry does not skip the next one. Only entries
		// with no shield charges and a non-negative time count down: time −1 entries never expire,
		// and shield entries are removed by hits instead.
		for( int i = _supportList.Count - 1; i >= 0; i-- )
		{
			if( _supportList[i]._shieldNum <= 0 && _supportList[i]._supportTime >= 0f )
			{
				_supportList[i]._supportTime -= deltaTime;
				if( _supportList[i]._supportTime <= 0f )
				{
					_supportList.Remove( _supportList[i] );
					isUpdateSp = true;
				}
			}
		}
		// Caches are rebuilt once, after all expired entries are gone.
		if( isUpdateSp )
		{
			SupportParamsUpdate();
		}

		//静寂更新.
		if( _silentTime > 0f )
		{
			_silentTime -= deltaTime;
			if( _silentTime <= 0f )
			{
				// Clearing passes forceEffect false; with time 0 that flag is not consulted
				// anyway.
				SetSilent( 0f, 0, false );
			}
		}

		//魔法鋼絶対防御.
		if( _steelGuardTime > 0f )
		{
			_steelGuardTime -= deltaTime;
			if( _steelGuardTime <= 0f )
			{
				// SetSteelGuard(0) destroys the barrier effect and re-enables animation.
				SetSteelGuard( 0f );
			}
		}

		//最小化.
		if( _minimumTime > 0f )
		{
			_minimumTime -= deltaTime;
			if( _minimumTime <= 0f )
			{
				// Ending minimize resets its multipliers to 1 and starts the scale animation back
				// toward normal size.
				SetMinimum( 0f, 0 );
			}
		}

		//巨大化.
		if( _maximumTime > 0f )
		{
			_maximumTime -= deltaTime;
			if( _maximumTime <= 0f )
			{
				SetMaximum( 0f, 0 );
			}
		}

		// 回復能力.
		{
			BattleParam param = _myBehavior._param;
			// Each Heal ability has its own timer. The interval is param1, or 3 s when param1 is
			// not positive. The heal is hpMax × param0, truncated: hpMax 1000 with param0 0.05
			// heals 50. The interval is added rather than assigned, so overshoot carries over: a
			// timer at −0.02 with interval 3 becomes 2.98.
			if( _skillHealList != null && _abilityHealTime != null )
			{
				for( int i = 0; i < _skillHealList.Count; ++ i )
				{
					skillParameter skillParam = _skillHealList[i];
					_abilityHealTime[i] -= deltaTime;
					if( _abilityHealTime[i] <= 0f )
					{
						float time = skillParam.param1;
						if( time <= float.Epsilon ){
							time = 3f;
						}
						_abilityHealTime[i] += time;

						int hp = (int)( param.hpMax * skillParam.param0 );
						_myBehavior.Heal( hp, 0L, false, _myBehavior );
					}
				}
			}
		}

		// INVISIBLE.
		if( BattleManager.Get().GetBattleSequence() == BattleManager.eBattleSeq.Battle )
		{
			BattleParam param = _myBehavior._param;
			skillParameter ability = param.GetAbility( ABILITY_TYPE.Invisible );
			if( ability != null )
			{
				// Only characters with the Invisible ability are affected. They are hidden while
				// no enemy is near, they are inside the ground bounds, alive, and not stopped,
				// steel-guarded, mutating, resurrecting or thrown. Otherwise visibility is set
				// back on every frame.
				if( _myBehavior._nearEnemyList.Count <= 0 &&
					GroundManager.isInboundX( _myBehavior._transform.position ) &&
					_myBehavior.IsAlive() &&
					!isStop() &&
					!isSteelGuard() &&
					!_myBehavior.isMutating() &&
					!_myBehavior.isResurrecting() &&
					!_myBehavior.isThrown() )
				{
					_myBehavior.SetVisible( false );
				}
				else
				{
					_myBehavior.SetVisible( true );
				}
			}
		}

		// リジェネ更新.
		if( _regenerationNum > 0 )
		{
			// SetRegeneration sets the timer to 0, so the first heal lands on the next battle
			// update. Later heals come every _regenerationTimeMax seconds until the count runs
			// out.
			_regenerationTime -= deltaTime;
			if( _regenerationTime <= 0f )
			{
				_myBehavior.Heal( _regenerationValue, _regenerationFlag, false, _myBehavior );
				_regenerationTime = _regenerationTimeMax;
				_regenerationNum -= 1;
			}
		}
		
		// ステータス情報が無効だったら生成する.
		if( _firstInfo == false ){
			// Runs once per instance. It shows icons for buffs that already exist when the
			// character appears, using the cached support totals.
			_firstInfo = true;

			// 召還時にあると効果がないとか辛いので表示しておく.
			BattleParam param = _myBehavior._param;
			if( 1.0f < param.chainStoryAtk ||
			    param.isAbilityAttackPowerUp() ||
			    GetSupportAttack() > 1.0f )
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.AttackUp );
			}
			if( param.isAbilityDefencePowerUp() ||
			    GetSupportGuard() > 0 )
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.GuardUp );
			}
			if( GetSupportRegist() != 0 ||
			    GetShieldRegist() != 0 )
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.RegistUp );
			}
			if( GetSupportFlag() != 0 )
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.WeaponUp );
			}
		}

		// ステータススケールのアニメーション.
		if( _bStatusScale )
		{
			// Elapsed time is measured against the 1.5 s set in calcStatusParam.
			_statusScalePassTime += BattleManager.GetDeltaTime();
			float rate = _statusScalePassTime / _statusScaleAllTime;
			// On completion the scale snaps exactly to the target, the body's local position is
			// restored, and the end flag is raised for other code to see.
			if(	rate >= 1.0f ){
				_bStatusScale = false;
				_myBehavior._transform.localScale = _statusScale_work_end;
				_myBehavior._bodyTransform.localPosition = _myBehavior._bodyLocalPosition;
				_bStatusScaleAnimEnd = true;
			}else{
				Vector3 dest = _statusScale_work_start;

				// x gets a decaying wobble of (1 − rate) × 0.1 × sin(12π·rate), six oscillations
				// over the animation, on top of the linear blend. At rate 1/24 the wobble is about
				// 0.096; at rate 0.5 it is 0 because sin(6π) = 0. y and z blend linearly.
				dest.x += ( _statusScale_work_end.x - dest.x ) * rate + ( 1f - rate ) * 0.1f * Mathf.Sin( 6*2*Mathf.PI * rate );
				dest.y += ( _statusScale_work_end.y - dest.y ) * rate;
				dest.z += ( _statusScale_work_end.z - dest.z ) * rate;

				_myBehavior._transform.localScale = dest;
			}
		}
	}

	public void UpdateParameterFrame()
	{
		// isStatusScaleAnimEnd stays true from the update that finishes the animation until this
		// is next called.
		_bStatusScaleAnimEnd = false;
	}

	//@{
	/** キャラにデバフを入れる. */
	public void SetDown( float time, long resistFlag, bool forceEffect = true )
	{
		// Resist is only checked for positive times. A resisted application leaves the current
		// down time untouched, while a time of 0 or less is stored directly as a clear.
		bool isResist = false;
		if( time > 0f )
		{
			// 効果が無かったときはエフェクトを出さない.
			isResist = Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.DOWN );
			if( forceEffect ){
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Down, isResist );
			}

			//自身のスキルにより効果を変更する.
			if( !isResist ){
				// A LowStatus ability keyed to DOWN scales the duration by its param0; for example
				// 0.5 turns 4 s into 2 s.
				skillParameter setDownRate = _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.DOWN );
				if( setDownRate != null )
				{
					time = time * setDownRate.param0;
				}
				// isDown reads this request flag. A zero-time call here only writes _downTime and
				// does not touch the flag.
				_myBehavior._isDownReq = true;
			}
		}
		
		if( !isResist ){
			_downTime = time;
		}
	}
	
	//! スロウ設定.
	public void SetSlow( float rate, float time, long resistFlag, bool forceEffect = true )
	{
		// Same pattern as the other debuff setters: time 0 or less clears, and a resisted positive
		// time changes nothing. The effect and icon are shown when forceEffect is set or no slow
		// is active; the icon carries the resist result.
		bool isResist = false;
		if( time > 0f )
		{
			// 効果が無かったときはエフェクトを出さない.
			isResist = Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.SLOW );
			if( forceEffect == true || _slowTime <= 0f ){
				if( !isResist ){
					// The particle is parented to the character so it follows movement; no
					// particle is spawned when the slow is resisted.
					Vector3 pos = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
					Transform t = BattleEffectManager.Get().SetParticleSystem( false, "Prefab/BtEffect_HT_StatusParalysis", pos, _myBehavior._bodyTransform.localScale );
					t.parent = _myBehavior._transform;
				}
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Slow, isResist );
			}

			// スキルによる状態異常耐性あり.
			if( !isResist ){
				skillParameter setSlowRate = _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.SLOW );
				if( setSlowRate != null )
				{
					time = time * setSlowRate.param0;
				}
			}
		}

		if( !isResist ){
			_slowRate = rate;
			_slowTime = time;

			// Walk rate = ability walk speed × slow rate; for example 1.2 × 0.5 gives 0.6. The
			// result is pushed into both walk animations.
			_walkRate = calcMoveRate();
			_myBehavior.charaAnim[ eCharaMotionState.MotionWalk.ToString() ].speed = _walkRate;
			_myBehavior.charaAnim[ eCharaMotionState.MotionWalkWarn.ToString() ].speed = _walkRate;
		}
	}

	//! 停止設定.
	public void SetStop( float time, long resistFlag, bool forceEffect = true )
	{
		bool isResist = false;
		if( time > 0f )
		{
			// 効果が無かったときはエフェクトを出さない.
			isResist = Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.FREEZE );
			if( forceEffect == true || _stopTime <= 0f ){
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Freeze, isResist );
			}
			
			// スキルによる状態異常耐性あり.
			if( !isResist ){
				skillParameter setStopRate = _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.FREEZE );
				if( setStopRate != null )
				{
					time = time * setStopRate.param0;
				}
			}
		}
		
		// A resisted freeze leaves _stopTime as it was.
		if( !isResist ){
			_stopTime = time;
		}
		
		// アニメの再生マスク.
		// 再生させると停止の時にアニメが止まるので=0になる.
		bool isAnimEnable = ( _stopTime <= 0 );
		// アニメの再生マスク.
		_myBehavior.charaAnimationEnable = isAnimEnable;
		// アニメーションが復活しているタイミングにここで終了.
		if( isAnimEnable ){
			_myBehavior.checkPushWall();
		}
	}

	//脆化.
	public void SetBone( float time, long resistFlag, bool forceEffect = true )
	{
		// Bone only applies to MINE characters; for any other type both applying and clearing
		// return here.
		if ( _myBehavior._type != eCharaType.MINE )
		{
			return;
		}

		bool isResist = false;
		if( time > 0f )
		{
			// 効果が無かったときはエフェクトを出さない.
			isResist = Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.BONE );
			if( forceEffect == true || _boneTime <= 0f ){
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Bone, isResist );
			}

			// スキルによる状態異常耐性あり.
			if( !isResist ){
				skillParameter setBone = _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.BONE );
				if( setBone != null )
				{
					time = time * setBone.param0;
				}
			}
		}
		
		if( !isResist ){
			_boneTime = time;
			// The material's bone look is toggled from whether the timer is still positive.
			_myBehavior._charaMat.SetBone( _boneTime > 0f );
		}
	}

	//暗闇.
	public void SetBlind( float time, long resistFlag, bool forceEffect = true )
	{
		bool isResist = false;
		if( time > 0f )
		{
			// 効果が無かったときはエフェクトを出さない.
			isResist = Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.BLIND );
			if( forceEffect == true || _blindTime <= 0f ){
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Blind, isResist );
			}

			// スキルによる状態異常耐性あり.
			if( !isResist ){
				skillParameter setBlind = _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.BLIND );
				if( setBlind != null )
				{
					time = time * setBlind.param0;
				}
			}
		}
		
		if( !isResist ){
			_blindTime = time;
			// Blend rate is 0 while blind and 1 otherwise.
			_myBehavior._charaMat.SetBlendRate( _blindTime > 0f ? 0f : 1f );	//ブレンド無し.
		}
	}

	//! 毒設定.
	public void SetPoison( int num, float dmgRate, float time, long resistFlag, bool forceEffect )
	{
		bool isResist = false;
		// The previous count decides whether this starts a new poison or refreshes one that is
		// running.
		int prtPoisonNum = _poisonNum;
		// Both a positive time and a positive count are needed for resist checks and effects. A
		// clearing call like (0, 0, 0, 0) skips this block and just zeroes the count below.
		if( time > 0f && num > 0 )
		{
			// 効果が無かったときはエフェクトを出さない.
			isResist = Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.POISON );
			if( forceEffect == true || _poisonNum <= 0 ){
				if( !isResist ){
					Vector3 pos = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
					Transform t = BattleEffectManager.Get().SetParticleSystem( false, "Prefab/BtEffect_HT_StatusPoison", pos, _myBehavior._bodyTransform.localScale );
					t.parent = _myBehavior._transform;
				}
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Poison, isResist );
			}

			// スキルによる状態異常耐性あり.
			if( !isResist ){
				skillParameter setPoison = _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.POISON );
				if( setPoison != null )
				{
					// The LowStatus ability scales per-tick damage, not duration.
					dmgRate = dmgRate * setPoison.param0;
				}
			}
		}
		
		if( !isResist ){
			// A new count replaces the old one rather than adding to it. The timer is only reset
			// when no poison was running, so a refresh keeps the current tick schedule.
			_poisonNum = num;
			if( prtPoisonNum <= 0 )
			{
				_poisonTime = time;
				_poisonTimeMax = time;
			}
			int poison = _poisonDamage;
			int baseValue = (int)( _myBehavior._param.hpMax * dmgRate );
			if( prtPoisonNum > 0 )
			{
				// When refreshing, the stronger damage wins. With hpMax 2000 and dmgRate 0.05 the
				// base is 100, so an active 80 becomes 100 and an active 120 stays 120.
				_poisonDamage = ( poison < baseValue ) ? ( baseValue ) : ( poison );
			}
			else
			{
				_poisonDamage = baseValue;
			}
		}
	}

	//罠攻撃.
	public void SetCrackup( int num, float dmgRate, float time, long resistFlag, bool forceEffect )
	{
		bool isResist = false;
		// Mirrors SetPoison for the trap-attack fields, including the replace-count and
		// keep-stronger-damage rules. It spawns the same particle as poison.
		int prtCrackupNum = _crackupNum;
		
		if( time > 0f && num > 0 )
		{
			// 効果が無かったときはエフェクトを出さない.
			isResist = Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.CRACKUP );
			if( forceEffect == true || _crackupNum <= 0 ){
				if( !isResist ){
					Vector3 pos = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
					Transform t = BattleEffectManager.Get().SetParticleSystem( false, "Prefab/BtEffect_HT_StatusPoison", pos, _myBehavior._bodyTransform.localScale );
					t.parent = _myBehavior._transform;
				}
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Crackup, isResist );
			}

			// スキルによる状態異常耐性あり.
			if( !isResist ){
				skillParameter setCrackup = _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.CRACKUP );
				if( setCrackup != null )
				{
					dmgRate = dmgRate * setCrackup.param0;
				}
			}
		}
		
		if( !isResist ){
			_crackupNum = num;
			if( prtCrackupNum <= 0 )
			{
				_crackupTime = time;
				_crackupTimeMax = time;
			}
			int crackup = _crackupDamage;
			int baseValue = (int)( _myBehavior._param.hpMax * dmgRate );
			if( prtCrackupNum > 0 )
			{
				_crackupDamage = ( crackup < baseValue ) ? ( baseValue ) : ( crackup );
			}
			else
			{
				_crackupDamage = baseValue;
			}
		}
	}

	//特技効果設定.
	public void SetSupport( CharaBehavior supportChara,
	                        float attackRate, float guardRate, long registFlag, long additionFlag, 
	                        float moveRate, float criticalUp, float atkSpeedUp, 
	                        float push_power, float supportTime )
	{
		// Rejects non-positive times. SetSupport_noCheckTime accepts them and turns them into a
		// non-expiring entry.
		if( supportTime > 0f ){
			SetSupport_noCheckTime( supportChara, attackRate, guardRate, registFlag, additionFlag,
			                        moveRate, criticalUp, atkSpeedUp, push_power, supportTime );
		}
	}
	//特技効果設定.
	public void SetSupport_noCheckTime( CharaBehavior supportChara,
	                        float attackRate, float guardRate, long registFlag, long additionFlag, 
	                        float moveRate, float criticalUp, float atkSpeedUp, 
	                        float push_power, float supportTime )
	{
		bool isNewAdd = true;
		SupportData supportData = null;
		// A non-null supporter refreshes its own existing entry, overwriting its values instead of
		// stacking them; a null supporter always creates a new entry.
		if( supportChara != null ){
			foreach( SupportData checkData in _supportList ){
				if( checkData._supportChara == supportChara ){
					supportData = checkData;
					isNewAdd = false;
					break;
				}
			}
		}
		if( supportData == null ){
			supportData = new SupportData();
		}
		// 設定.
		if( Mathf.Abs( atkSpeedUp ) < float.Epsilon ){
			// Zero attack-speed input is turned into the neutral multiplier 1.
			atkSpeedUp = 1f;
		}
		// Attack and move are stored as 1 + rate multipliers. Guard is this character's normalAtk
		// × guardRate, truncated: normalAtk 200 and rate 0.1 give 20, which CalcAttackedPre
		// subtracts from each hit.
		supportData._attackUp = 1.0f + attackRate;
		supportData._guardUp = (int)( _myBehavior._param.normalAtk * guardRate );
		supportData._registUp = registFlag;
		supportData._flagUp = additionFlag;
		// −1 marks an entry that UpdateParameter's countdown skips, so it never expires by time.
		supportData._supportTime = ( supportTime > 0f ? ( supportTime ) : ( -1f ) );
		supportData._shieldNum = 0;
		supportData._supportChara = supportChara;
		supportData._moveUp = 1.0f + moveRate;
		supportData._criticalUp = criticalUp;
		supportData._atkSpeedUp = atkSpeedUp;
		supportData._atkPushPower = push_power;

		// Icons and the power-up particle are only shown when a new entry is added, not when a
		// supporter refreshes its entry.
		if( isNewAdd ){
			// リストに追加しておく.
			_supportList.Add( supportData );

			// サポート情報が有効だったら生成する.
			if( supportData._attackUp > 1.0f )
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.AttackUp );
			}
			if( supportData._guardUp > 0 )
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.GuardUp );
			}
			if( supportData._registUp > 0 )
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.RegistUp );
			}
			if( supportData._flagUp > 0 )
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.WeaponUp );
			}

			// エフェクト.
			Transform t = BattleEffectManager.Get().SetParticleSystem( false, "Prefab/BtEffect_SP_PowerUp", _myBehavior._transform.position + GroundManager.GetOffsetEffect(), _myBehavior._bodyTransform.localScale );
			t.parent = _myBehavior._transform;
		}

		// サポートパラメータ算出.
		SupportParamsUpdate();
	}

	//特技効果設定.
	public void SetShield( float guardRate, long shieldFlag, int shieldCount )
	{
		// Each call adds a separate entry with no supporter and shieldCount charges. While charges
		// remain, its flags count toward GetShieldRegist instead of GetSupportRegist, and its
		// guard bonus is added to guard.
		SupportData supportData = new SupportData();

		// 設定.
		supportData._attackUp = 1.0f;
		supportData._guardUp = (int)( _myBehavior._param.normalAtk * guardRate );
		supportData._registUp = shieldFlag;
		supportData._flagUp = 0L;
		supportData._supportChara = null;
		supportData._shieldNum = shieldCount;
		supportData._moveUp = 1.0f;
		supportData._criticalUp = 0f;
		supportData._atkSpeedUp = 1f;
		supportData._atkPushPower = 0f;

		// リストに追加しておく.
		_supportList.Add( supportData );

		// サポートパラメータ算出.
		SupportParamsUpdate();

		// サポート情報が有効だったら生成する.
		if( supportData._guardUp > 0 )
		{
			_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.GuardUp );
		}
		if( supportData._registUp > 0 )
		{
			_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.RegistUp );
		}

		// エフェクト.
		Transform t = BattleEffectManager.Get().SetParticleSystem( false, "Prefab/BtEffect_SP_BarrierShield", _myBehavior._transform.position + GroundManager.GetOffsetEffect(), _myBehavior._bodyTransform.localScale );
		t.parent = _myBehavior._transform;
	}

	//! リジェネ設定.
	public void SetRegeneration( int num, float time, int val, long flag, CharaBehavior chara )
	{
		// Overwrites any running regeneration. Count 0 switches it off. The heal value and flag
		// are passed as given to Heal on each tick.
		_regenerationNum = num;
		_regenerationTime = 0f;
		_regenerationTimeMax = time;
		_regenerationValue = val;
		_regenerationFlag = flag;
	}

	//静寂設定.
	public void SetSilent( float time, long resistFlag, bool forceEffect )
	{
		// Follows the debuff pattern: time 0 or less clears, and a resisted positive time leaves
		// the current silence untouched.
		bool isResist = false;
		if( time > 0f )
		{
			// 効果が無かったときはエフェクトを出さない.
			isResist = Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.SILENT );
			if( _silentTime <= 0f || forceEffect == true ){
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Silent, isResist );
			}

			// スキルによる状態異常耐性あり.
			if( !isResist ){
				skillParameter setSilentRate = _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.SILENT );
				if( setSilentRate != null )
				{
					time = time * setSilentRate.param0;
				}
			}
		}
		
		if( !isResist ){
			_silentTime = time;
		}
	}

	//! CPU絶対防御設定.
	public void SetSteelGuard( float time )
	{
		// Steel guard has no resist check. A positive time stops animation and shows the barrier;
		// 0 ends both.
		bool isEnable = ( time > 0f );
		_steelGuardTime = time;
		// アニメの再生マスク.
		// 再生させると停止の時にアニメが止まるので=0になる.
		_myBehavior.charaAnimationEnable = !isEnable;
		if( isEnable ){
			// エフェクトを出しっぱなしになったら消す.
			if( _SteelGuardEffect != null ){
				// Any existing barrier effect is destroyed before a new one is created, so
				// re-applying never leaves two.
				GameObject.Destroy( _SteelGuardEffect.gameObject );
				_SteelGuardEffect = null;
			}
			// エフェクト.
			Vector3 pos = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
			_SteelGuardEffect = BattleEffectManager.Get().SetParticleSystem( true, "Prefab/BtEffect_SP_BarrierShield2", pos, _myBehavior._bodyTransform.localScale, true, false );
			_SteelGuardEffect.parent = _myBehavior._transform;
		}
		else
		{
			// エフェクトを出しっぱなしになったら消す.
			if( _SteelGuardEffect != null ){
				GameObject.Destroy( _SteelGuardEffect.gameObject );
				_SteelGuardEffect = null;
			}
			// アニメーションが復活しているタイミングにここで終了.
			_myBehavior.checkPushWall();
		}
	}

	//! キャラにのろいを入れる.
	public void SetCurse( int num, float damage, long resistFlag )
	{
		bool isResist = false;
		// A positive count adds a curse, unless it is resisted; a count of 0 or less removes every
		// curse.
		if( num > 0 )
		{
			isResist = Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.CURSE );
			if( !isResist ){
				//データ格納エフェクト.
				Vector3 pos = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
				Transform t = BattleEffectManager.Get().SetParticleSystem( false, "Prefab/BtEffect_HT_StatusPoison", pos, _myBehavior._bodyTransform.localScale );
				t.parent = _myBehavior._transform;

				// スキルによる状態異常耐性あり.
				float dmgRate = 1.0f;
				skillParameter setCurse = _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.CURSE );
				if( setCurse != null )
				{
					dmgRate = dmgRate * setCurse.param0;
				}

				// Each application is a separate entry, so curses stack instead of replacing each
				// other. Damage is truncated after scaling: 100 with a LowStatus param0 of 0.5
				// becomes 50.
				CurseData temp            = new CurseData();
				temp._curseNum            = num;
				temp._curseDamage         = (int)( damage * dmgRate );
				_curseList.Add( temp );
			}
			else
			{
				num = 0;
			}
			// The icon is shown whether or not the curse was resisted, with the resist result.
			_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Curse, isResist );
		}
		else
		{
			_curseList.Clear();
		}
	}
	
	//! キャラを最小化させる.
	public void SetMinimum( float time, long resistFlag )
	{
		// isEnable holds the resist result, so the state is only changed when it is false. An
		// applied minimize sets scale, attack, move and both radii to 0.3 and defence to 1.3.
		bool isEnable = false;
		if( time > 0.0f )
		{
			// 効果が無かったときはエフェクトを出さない.
			isEnable = Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.MINIMUM );
			if( !isEnable ){
				_statusScale_minimum = 0.3f;
				_statusAtk_minimum = _statusScale_minimum;
				_statusMov_minimum = _statusScale_minimum;
				_statusDef_minimum = _statusScale_minimum+1.0f;
				_statusAtkRadius_minimum = _statusScale_minimum;
				_statusBodyRadius_minimum = _statusScale_minimum;
				calcStatusParam();
			}
		}
		else
		{
			// Clearing resets every minimize multiplier to 1 and still restarts the scale
			// animation.
			_statusScale_minimum = 1.0f;
			_statusAtk_minimum = _statusScale_minimum;
			_statusMov_minimum = _statusScale_minimum;
			_statusDef_minimum = _statusScale_minimum;
			_statusAtkRadius_minimum = _statusScale_minimum;
			_statusBodyRadius_minimum = _statusScale_minimum;
			calcStatusParam();
		}

		if( !isEnable ){
			_minimumTime = time;
		}
	}
	//! キャラを最大化させる.
	public void SetMaximum( float time, long resistFlag )
	{
		// Same resist handling as SetMinimum. Maximize sets scale, attack and both radii to 1.5
		// and leaves move and defence at 1.
		bool isEnable = false;
		if( time > 0.0f )
		{
			// 効果が無かったときはエフェクトを出さない.
			isEnable = Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.MAXIMUM );
			if( !isEnable ){
				_statusScale_maximum = 1.5f;
				_statusAtk_maximum = _statusScale_maximum;
				_statusMov_maximum = 1.0f;
				_statusDef_maximum = 1.0f;
				_statusAtkRadius_maximum = _statusScale_maximum;
				_statusBodyRadius_maximum = _statusScale_maximum;
				calcStatusParam();
			}
		}
		else
		{
			_statusScale_maximum = 1.0f;
			_statusAtk_maximum = _statusScale_maximum;
			_statusMov_maximum = _statusScale_maximum;
			_statusDef_maximum = _statusScale_maximum;
			_statusAtkRadius_maximum = _statusScale_maximum;
			_statusBodyRadius_maximum = _statusScale_maximum;
			calcStatusParam();
		}
		
		if( !isEnable ){
			_maximumTime = time;
		}
	}
	
	//@brief ステータスを計算する.
	private void calcStatusParam()
	{
		// プロパティに設定するパラメータにまとめる.
		BattleParam param = _myBehavior._param;

		// Each stat is minimize × maximize. With both active, attack is 0.3 × 1.5 = 0.45 and
		// defence is 1.3 × 1 = 1.3.
		param.statusAtk = _statusAtk_minimum * _statusAtk_maximum;
		param.statusMov = _statusMov_minimum * _statusMov_maximum;
		param.statusDef = _statusDef_minimum * _statusDef_maximum;
		param.statusBodyRadius = _statusBodyRadius_minimum * _statusBodyRadius_maximum;
		param.statusAtkRadius = _statusAtkRadius_minimum * _statusAtkRadius_maximum;
		// The collider radius is divided by the combined scale; for example a scale of 0.3 gives
		// about 3.33 × the base radius, while localScale animates toward 0.3.
		float scaleRate = _statusScale_minimum * _statusScale_maximum;
		
		// サイズ反映.
		_myBehavior._sphereCollider.radius = _myBehavior._bodySphereColliderRadius * (1.0f/scaleRate);
		
		// サイズ反映.サイズのアニメーションを行う.
		_bStatusScale = true;
		_bStatusScaleAnimEnd = false;
		// Every call restarts a 1.5 s animation from the current localScale to a uniform target
		// scale.
		_statusScaleAllTime = 1.5f;
		_statusScalePassTime = 0.0f;
		
		_statusScale_work_end = new Vector3( scaleRate, scaleRate, scaleRate );
		_statusScale_work_start = _myBehavior._transform.localScale;
	}
	
	//! すべてのステータスをリセット(QTE(分身)で使用)する
	public void ResetStatus()
	{
		// The support list is emptied first, and the SupportParamsUpdate at the end turns the
		// caches back to neutral values. Each active status is cleared through its setter so
		// animation, material and effect side effects are undone too. Regeneration is always
		// zeroed; down and push state are not touched here.
		_supportList.Clear();
		// 効果なしになる特殊なステータスの処理
		if( isSlow() ){
			SetSlow( 1.0f, 0.0f, 0, true );
		}
		if( isStop() ){
			SetStop( 0f, 0, true );
		}
		if( isBone() ){
			SetBone( 0, 0, true );
		}
		if( isBlind() ){
			SetBlind( 0, 0, true );
		}
		if( isPoison() ){
			SetPoison( 0, 0, 0, 0, true );
		}
		SetRegeneration( 0, 0, 0, 0L, null );
		if( isSilent() ){
			SetSilent( 0, 0, true );
		}
		if( isSteelGuard() ){
			SetSteelGuard( 0 );
		}
		if( isCrackup() ){
			SetCrackup( 0, 0, 0, 0, true );
		}
		if( isCurse() ){
			SetCurse( 0, 0, 0 );
		}
		if( isMinimum() ){
			SetMinimum( 0.0f, 0 );
		}
		if( isMaximum() ){
			SetMaximum( 0.0f, 0 );
		}
		SupportParamsUpdate();
	}
	//@}

	/**
	 * ステータスを計算する.
	 * @param[in,out] damageType ダメージの種類.(return)
	 * @param[in,out] damage     与えようとしているダメージ量.(return)
	 * @param[in,out] attackFlag 攻撃側の効果フラグ.(return)
	 * @param[in] attacker 攻撃者(未設定の場合あり).
	 * @param[in] target 被攻撃者.
	 */
	public void CalcAttack( ref eDamageType damageType, ref int damage, ref long attackFlag, CharaBehavior attacker, CharaBehavior target )
	{
		// 脆い攻撃になっていたなら0.5倍.
		if( _boneTime > 0f )
		{
			// Outgoing damage from a boned attacker is halved and truncated, with no lower bound:
			// 101 becomes 50, and 1 becomes 0.
			damage = (int)( (float)damage * 0.5f );
		}

		// サポート状態異常耐性.
		// 与える効果フラグにも影響を及ぼす.
		float atkRate = GetSupportAttack();
		{
			// 与えるダメージに影響を与える.
			damage = (int)( damage * atkRate );
			// Applied after the bone halving: 50 × a support attack multiplier of 1.2 gives 60.
			// Support addition flags are added to what the hit carries.
			attackFlag = attackFlag | GetSupportFlag();
		}
	}
	
	/**
	 * ステータスを計算する.
	 * @param[in,out] damage      与えられようとしているダメージ量.(return)
	 * @param[in,out] attackFlag  攻撃側の効果フラグ.(return)
	 * @param[in,out] resistFlag  被攻撃側の耐性フラグ.(return)
	 * @param[in,out] dmgRate     耐性によるダメージへの倍率.(return)
	 * @param[in,out] dmgRate2    防御によるダメージへの倍率.(return)
	 * @param[in] damageType  ダメージ量の種類.
	 * @param[in] attacker    攻撃者.
	 * @param[in] target      被攻撃者.
	 */
	public void CalcAttackedPre( ref int damage, ref long attackFlag, ref long resistFlag, ref float dmgRate, ref float dmgRate2, eDamageType damageType, CharaBehavior attacker, CharaBehavior target )
	{
		// 脆い攻撃になっていたなら1.5倍.
		if( _boneTime > 0f )
		{
			// Incoming damage on a boned target is multiplied by 1.5 and truncated, with at least
			// 1: 3 becomes 4.
			damage = (int)( (float)damage * 1.5f );
			if( damage <= 0 ){
				damage = 1;
			}
		}
		
		// 守備力によるダメージカットを適用する
		// 罠による破壊はガード不可.
		// ガード不可から貫通に変更
		if( 
			!Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISCRACKUP ) &&
			!Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.GUARD_BREAK ) )
		{
			// The base guard bonus plus support guard is subtracted with a floor of 1: 50 − 30
			// leaves 20, and 10 − 30 leaves 1. Trap and guard-break hits skip this.
			int guardBonus = _myBehavior._param.guardBonus;
			// サポートで補正.
			guardBonus += GetSupportGuard();

			damage = Mathf.Max( damage - guardBonus, 1 );
		}

		//魔法鋼の加護.
		long shieldRegist = GetShieldRegist();
		// The shield check runs after the guard floor, so a shielded hit is the only way this
		// method reaches 0 damage.
		bool isShieldEnable = ( ( shieldRegist & attackFlag ) != 0 );	//ビットが入っていれば有効化する.
		if( isShieldEnable )
		{
			damage = 0;
		}
		
		// サポート状態異常耐性.
		// 与える効果フラグにも影響を及ぼす.
		{
			//ステータス補正（シールドをここで消す部分の処理）
			bool reCalc = false;
			// Every shield entry loses one charge per call, whether or not its flags matched this
			// hit, and a barrier particle is spawned for each entry. Entries that reach 0 charges
			// are removed and the caches rebuilt.
			for( int i = _supportList.Count - 1; i >= 0; i-- ){
				if( _supportList[i]._shieldNum > 0 )
				{
					_supportList[i]._shieldNum -= 1;		//数を減らして、効果を実際に処理する.
					if( _supportList[i]._shieldNum <= 0 ){	//消す.
						_supportList.Remove( _supportList[i] );
						reCalc = true;
					}
					// エフェクト.
					{
						Vector3 pos = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
						Transform t = BattleEffectManager.Get().SetParticleSystem( false, "Prefab/BtEffect_SP_BarrierShield", pos, _myBehavior._bodyTransform.localScale );
						t.parent = _myBehavior._transform;
					}
				}
			}
			if( reCalc )
			{
				SupportParamsUpdate();
			}
		}
		{
			// 与えるダメージに影響を与える.
			resistFlag = GetSupportRegist();
		}

		// KING-5=ハック対策.
		if( _myBehavior._param.isBigBossType() ) {
			// 録画時間を伸ばさない（時間変更アビとかだけ困ります）.
			resistFlag = Constants.AddAttackFlag( resistFlag, ATTACK_FLAG.SILENT );	//静寂
			// ダメージを伸ばさせない（攻撃さえ当てられなければ効果的だから要らないかも.
			resistFlag = Constants.AddAttackFlag( resistFlag, ATTACK_FLAG.MINIMUM );	//最小化
		}

		//魔法鋼の咆哮.
		skillParameter fire = _myBehavior._param.GetAbility( ABILITY_TYPE.Fire );
		skillParameter ice = _myBehavior._param.GetAbility( ABILITY_TYPE.Ice );
		
		//特技に寄る、属性フラグ書き換え.
		List<skillParameter> extraGuard = _myBehavior._param.GetAbilityList( ABILITY_TYPE.ExtraGuard );
		foreach( skillParameter skillp in extraGuard )
		{
			resistFlag = resistFlag | skillp.flag;
		}
		
		if( fire != null ){
			resistFlag = Constants.AddAttackFlag( resistFlag, ATTACK_FLAG.FIRE );	//火属性
		}
		if( ice != null ){
			resistFlag = Constants.AddAttackFlag( resistFlag, ATTACK_FLAG.ICE );	//水属性
		}
		
		// 特技IDとか無関係に共通処理になったので、それらを作って対処.
		float resistEle = 0.5f;		// 属性に耐性を持っていた場合.
		float weakEle = 2f;			// 属性が弱点だった場合.
		// 特技による耐性変更.
		skillParameter setRtoW = _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.ResistWeakRate );
		if( setRtoW != null )
		{
			resistEle = setRtoW.param0;
		}
		skillParameter setWtoR = _myBehavior._param.GetAbility_Param1( ABILITY_TYPE.ResistWeakRate );
		if( setWtoR != null )
		{
			weakEle = setWtoR.param1;
		}

		// 攻撃フラグから先に見ていく.
		// 火属性.
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.FIRE ) )
		{
			// 効果フラグから見ていく.
			if( Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.FIRE ) )
			{
				// 火属性耐性.
				dmgRate = dmgRate * resistEle;
			}
			else if( Constants.GetWeakFlag( _myBehavior._param.weakFlag, WEAK_FLAG.FIRE ) )
			{
				// 火属性弱点.
				dmgRate = dmgRate * weakEle;
			}
			// さらに特技で追加.
			List<skillParameter> extraRegistF = _myBehavior._param.GetAbilityList( ABILITY_TYPE.ElementResistance );
			foreach( skillParameter skillp in extraRegistF )
			{
				if( skillp.ability == ABILITY_TYPE.ElementResistance )
				{
					if( Constants.GetAttackFlag( skillp.flag, ATTACK_FLAG.FIRE ) )
					{
						dmgRate = dmgRate * skillp.param0;
					}
				}
			}
		}
		// 水属性についても同じようにする.
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ICE ) )
		{
			// 効果フラグから見ていく.
			if( Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.ICE ) )
			{
				// 水属性耐性.
				dmgRate = dmgRate * resistEle;
			}
			else if( Constants.GetWeakFlag( _myBehavior._param.weakFlag, WEAK_FLAG.ICE ) )
			{
				// 水属性弱点.
				dmgRate = dmgRate * weakEle;
			}
			// さらに特技で追加.
			List<skillParameter> extraRegistI = _myBehavior._param.GetAbilityList( ABILITY_TYPE.ElementResistance );
			foreach( skillParameter skillp in extraRegistI )
			{
				if( skillp.ability == ABILITY_TYPE.ElementResistance )
				{
					if( Constants.GetAttackFlag( skillp.flag, ATTACK_FLAG.ICE ) )
					{
						dmgRate = dmgRate * skillp.param0;
					}
				}
			}
		}

		// クリティカル / ガード関係の効果でダメージ軽減.
		bool damageCut = ( damageType != eDamageType.Critical );
		{
			//-----------------------------
			// ガード値を有効にする？
			long AparamFlag = _myBehavior._param.Aparam;
			if( Constants.GetActionFlag( AparamFlag, ACTION_FLAG.DEFPHYSICS ) && !Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISMAGIC ) )
			{
				// 物理であればダメージ軽減を有効化.
				damageCut = true;
			}
			if( Constants.GetActionFlag( AparamFlag, ACTION_FLAG.DEFMAGIC ) && Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISMAGIC ) )
			{
				// 魔法であればダメージ軽減を有効化.
				damageCut = true;
			}
			// 毒、罠、ガード貫通は除外.
			if ( ( damageCut == true ) && ( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISPOISON ) == false && Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISCRACKUP ) == false && !Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.GUARD_BREAK ) ) )
			{
				// 防御特化 / 魔防特化.
				if( !Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISMAGIC ) )
				{
					// 物理.
					dmgRate2 *= _myBehavior._param.defphysics;

					//ダメ耐性上昇.
					skillParameter resistRate = _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.Resist, null, true );
					if( resistRate != null )
					{
						dmgRate2 *= resistRate.param0;
					}
				}
				else
				{
					// 魔法.
					dmgRate2 *= _myBehavior._param.defmagic;

					//ダメ耐性上昇.
					skillParameter resistRate = _myBehavior._param.GetAbility_Param1( ABILITY_TYPE.Resist, null, true );
					if( resistRate != null )
					{
						dmgRate2 *= resistRate.param1;
					}
				}
			}

			// 停止状態被ダメージ量上昇.
			if( isStop() && ( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISPOISON ) == false && Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISCRACKUP ) == false ) )
			{
				// A frozen target takes 30% more from non-poison, non-trap hits. dmgRate and
				// dmgRate2 are multiplied in place, so callers must pass starting values, such as
				// 1.
				dmgRate *= 1.30f;
			}
		}
	}

	/**
	 * ステータスを計算する.
	 * @param[in] damage       与えられようとしているダメージ量.
	 * @param[in] pushPower    吹き飛ばしパワー.
	 * @param[in] attackFlag   攻撃側の効果フラグ.
	 * @param[in] registFlag   被攻撃側の耐性フラグ.
	 * @param[in] lockedSkill  吹き飛ばしを受けないか.
	 */
	public void CalcAttackedPost( int damage, float pushPower, long attackFlag, long registFlag, bool lockedSkill )
	{
		//-----------------------------
		// ステータス判定.

		// ガードによる吹き飛ばし軽減.
		// 戦術の条件からPUSH値を引き出しｘ度により、一定時間吹き飛びの状態を加える
		// 一定時間無敵のまま入るslowの数値がふきとびで上書きされた=ので移動したら解けるように修正
		if( pushPower > 0f && !lockedSkill && !_pushedIgnoreWall )
		{
			// A push starts only if the power is positive, the skill is not locked and no
			// ignore-wall push is running. A normal push restarts any running one at full strength
			// for 1 s, and a LowPush ability scales the power by its param0.
			_pushedPower = pushPower;
			_pushedTime = _pushedTimeMax = 1f;
			_myBehavior.reqState( eCharaState.DamageL );
			_pushedIgnoreWall = Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.IGNOREWALL );
			//ダメ耐性上昇.
			skillParameter resistRate = _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowPush, null, true );
			if( resistRate != null )
			{
				_pushedPower = _pushedPower * resistRate.param0;
			}
		}

		// While guts invincibility is on, the push above still applies. Freeze is cleared and no
		// flag status is applied.
		if ( _myBehavior.isGutsInvincibility == true )
		{
			// ゴッド（不屈）中はすべての状態異常を無効化する.
			// 敵もゴッドがあるからストップ以外混ぜとく.
			if( isStop() ){
				SetStop( 0f, 0, true );
			}

			return;
		}

		//フラグによる状態異常の付与.
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.DOWN ) ){
			// Each flag applies a fixed effect: down 4 s, slow to half speed for 60 s, freeze 10
			// s, bone 30 s and blind 60 s.
			SetDown( 4.0f, registFlag, true );
		}
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.SLOW ) ){
			SetSlow( 0.5f, 60.0f, registFlag, true );
		}
		// できなくなりへの対策.
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.FREEZE ) ){
			SetStop( 10.0f, registFlag, true );
		} else if ( ( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISPOISON ) == false ) && (Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISCRACKUP ) == false ) && isStop() ){
			SetStop( 0f, 0, true );
		}
		
		//脆化.
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.BONE ) ){
			SetBone( 30.0f, registFlag, true );
		}
		//暗闇.
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.BLIND ) ){
			SetBlind( 60.0f, registFlag, true );
		}

		// コイツの死亡周期が他のパラメータと違ったので.
		if( _myBehavior._param.hp <= 0 &&
			isStop() ){
			SetStop( 0f, 0, true );
		}

		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.POISON ) ){
			// Poison and trap attacks each run 15 ticks of 5% of hpMax every 4.2 s. Silence lasts
			// 30 s, and minimize and maximize last 20 s.
			SetPoison( 15, 0.05f, 4.2f, registFlag, true );
		}

		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.CRACKUP ) ){
			SetCrackup( 15, 0.05f, 4.2f, registFlag, true );
		}

		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.SILENT ) ){
			SetSilent( 30f, registFlag, true );
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.MINIMUM ) ){
			SetMinimum( 20f, registFlag );
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.MAXIMUM ) ){
			SetMaximum( 20f, registFlag );
		}
	}

	/**
	 * のろいの状態を計算する.
	 * @param[in] attacker    攻撃者.
	 * @param[in] attackFlag  攻撃側の効果フラグ.
	 * @param[in] registFlag  被攻撃側の耐性フラグ.
	 * @param[in] damageType  ダメージ種類.
	 */
	public void CalcAttackedPost_Curse( CharaBehavior attacker, long attackFlag, long registFlag, eDamageType damageType )
	{
		// Curses only come from skill damage by a known attacker that carries CURSE, and not while
		// the target has guts invincibility.
		if( attacker == null || damageType != eDamageType.Skill )
			return;
		
		//のろい以外を受けねばここを通る必要はない.
		if( !Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.CURSE ) )
			return;

		// ゴッド（不屈）中はすべての状態異常を無効化する.
		if ( _myBehavior.isGutsInvincibility == true )
		{
			return;
		}
		
		// 攻撃側の情報.
		SKILL_TYPE attackSkillID = SKILL_TYPE.MAX;
		int skillParam2 = 0;
		float skillParam3 = 1.0f;
		// Skill id and parameters come from the attacker's active skill utility when it has one,
		// and otherwise from its battle parameters. skillparam2 is truncated to a count, and
		// skillparam3 is the curse damage.
		if( attacker.skillUtil != null )
		{
			attackSkillID = attacker.skillUtil.SkillType;
			skillParam2 = (int)attacker.skillUtil.skillparam2;
			skillParam3 = attacker.skillUtil.skillparam3;
		}
		else
		{
			BattleParam param = attacker._param;
			attackSkillID = (SKILL_TYPE)param.atvSkillID;
			skillParam2 = (int)param.skillparam2;
			skillParam3 = param.skillparam3;
		}

		// 呪いはディフェンスで軽減できないので毒などとはわける.
		if( attackSkillID == SKILL_TYPE.SHOOT_CURSE ||
			attackSkillID == SKILL_TYPE.ATTACK_CURSE )
		{
			//呪い.
			SetCurse( skillParam2, skillParam3, registFlag );
		}
	}
	
	/** 状態異常回復時に状態異常を解除しておく. */
	public void CalcHeal( long attackFlag )
	{
		// Each status is cleared only when its flag is in attackFlag and the status is active. For
		// down this only writes _downTime; the request flag that isDown reads stays as it is.
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.DOWN ) && isDown() ){
			SetDown( 0f, 0, true );
		}
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.SLOW ) && isSlow() ){
			SetSlow( 1f, 0f, 0, true );
		}
		// できなくなりへの対策.
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.FREEZE ) && isStop() ){
			SetStop( 0f, 0, true );
		}
		
		//脆化.
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.BONE ) && isBone() ){
			SetBone( 0f, 0, true );
		}
		//暗闇.
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.BLIND ) && isBlind() ){
			SetBlind( 0f, 0, true );
		}

		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.POISON ) && isPoison() ){
			SetPoison( 0, 0, 0, 0, true );
		}

		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.CRACKUP ) && isCrackup() ){
			SetCrackup( 0, 0, 0, 0, true );
		}

		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.SILENT ) && isSilent() ){
			SetSilent( 0, 0, true );
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.CURSE ) && isCurse() ){
			SetCurse( 0, 0, 0 );
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.MINIMUM ) && isMinimum() ){
			SetMinimum( 0.0f, 0 );
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.MAXIMUM ) && isMaximum() ){
			SetMaximum( 0.0f, 0 );
		}
	}
	
	//! @name サポートパラメータ.
	public float GetSupportAttack()
	{
		// The public getters return cached totals. The matching inner_ functions recompute them
		// from the list and are called only by SupportParamsUpdate.
		return _support_SupportAttack;
	}
	private float inner_GetSupportAttack()
	{
		float ret = 1.0f;
		_supportList.ForEach(
			delegate( SupportData data ){
				// Attack multipliers from all entries multiply: 1.2 and 1.1 give 1.32. An empty
				// list gives 1.
				ret *= data._attackUp;
			}
		);
		return ret;
	}
	public int GetSupportGuard()
	{
		return _support_SupportGuard;
	}
	private int inner_GetSupportGuard()
	{
		int ret = 0;
		_supportList.ForEach(
			delegate( SupportData data ){
				// Guard bonuses from all entries are summed, shield entries included.
				ret += data._guardUp;
			}
		);
		return ret;
	}
	public long GetSupportRegist()
	{
		return _support_SupportRegist;
	}
	private long inner_GetSupportRegist()
	{
		long ret = 0L;
		_supportList.ForEach(
			delegate( SupportData data ){
				// シールドが有効な場合は耐性には影響を及ぼさない.
				if( data._shieldNum <= 0 ){
					// Entries that still have shield charges are left out, so their flags count
					// only toward shield resist.
					ret |= data._registUp;
				}
			}
		);
		return ret;
	}
	public long GetSupportFlag()
	{
		return _support_ShieldFlag;
	}
	private long inner_GetSupportFlag()
	{
		long ret = 0L;
		_supportList.ForEach(
			delegate( SupportData data ){
				ret |= data._flagUp;
			}
		);
		return ret;
	}
	public long GetShieldRegist()
	{
		return _support_ShieldRegist;
	}
	private long inner_GetShieldRegist()
	{
		long ret = 0L;
		_supportList.ForEach(
			delegate( SupportData data ){
				// シールドが有効な場合は耐性には影響を及ぼす.
				if( data._shieldNum > 0 ){
					// The reverse of inner_GetSupportRegist: only entries with charges left
					// contribute.
					ret |= data._registUp;
				}
			}
		);
		return ret;
	}
	public float GetSupportMove()
	{
		return _support_SupportMove;
	}
	private float inner_GetSupportMove()
	{
		float ret = 1.0f;
		_supportList.ForEach(
			delegate( SupportData data ){
				// Move multipliers are multiplied together like attack. calcMoveRate does not use
				// this total.
				ret *= data._moveUp;
			}
		);
		return ret;
	}
	public float GetSupportCritical()
	{
		return _support_SupportCritical;
	}
	private float inner_GetSupportCritical()
	{
		float ret = 0f;
		_supportList.ForEach(
			delegate( SupportData data ){
				// Critical bonuses add; attack-speed multipliers multiply, starting from 1.
				ret += data._criticalUp;
			}
		);
		return ret;
	}
	public float GetSupportAtkSpeed()
	{
		return _support_SupportAtkSpeed;
	}
	private float inner_GetSupportAtkSpeed()
	{
		float ret = 1f;
		_supportList.ForEach(
			delegate( SupportData data ){
				ret *= data._atkSpeedUp;
			}
		);
		return ret;
	}
	//! 攻撃時のノックバック値取得.
	public float GetSupportAtkPushPower()
	{
		return _support_SupportAtkPushPower;
	}
	/// <summary>
	/// Melee share of push power: 0 for ARCHERY, WIZARD and ALMIGHTY, and the full cached value for
	/// every other job. GetSupportAtkPushPower_long is the reverse, so a given job gets a non-zero
	/// push from at most one of the two.
	/// </summary>
	public float GetSupportAtkPushPower_near() {
		float ret = 0.0f;
		switch( _myJob )
		{
		case JOB_TYPE.ARCHERY:
		case JOB_TYPE.WIZARD:
		case JOB_TYPE.ALMIGHTY:
			break;
		default:
			ret = _support_SupportAtkPushPower;
			break;
		}
		return ret;
	}
	public float GetSupportAtkPushPower_long() {
		float ret = 0.0f;
		switch( _myJob )
		{
		case JOB_TYPE.ARCHERY:
		case JOB_TYPE.WIZARD:
		case JOB_TYPE.ALMIGHTY:
			ret = _support_SupportAtkPushPower;
			break;
		default:
			break;
		}
		return ret;
	}
	private float inner_GetSupportAtkPushPower()
	{
		float ret = 0f;
		_supportList.ForEach(
			delegate( SupportData data ){
				// Push-power bonuses from all entries are summed.
				ret += data._atkPushPower;
			}
		);
		return ret;
	}
	//@} ここまで.

	//動き方の計算など
	internal float calcMoveRate()
	{
		BattleParam param = _myBehavior._param;
		// Walk speed from abilities for this character type, times the slow rate.
		float ret = param.GetAbilityWalkSpeed( _myBehavior._type ) * _slowRate;
		
		return ret;
	}
	
	public bool isDown(){
		// Down is read from the owner's request flag, not from _downTime.
		bool r = _myBehavior._isDownReq;
		return r;
	}
	public bool isStop(){
		bool r = _stopTime > 0f;
		return r;
	}
	public bool isPoison(){
		bool r = _poisonNum > 0;
		return r;
	}
	public bool isSlow(){
		bool r = _slowTime > 0f;
		return r;
	}
	public bool isBone(){
		bool r = _boneTime > 0f;
		return r;
	}
	public bool isBlind(){
		bool r = _blindTime > 0f;
		return r;
	}
	public bool isSilent(){
		bool r = _silentTime > 0f;
		return r;
	}
	public bool isSteelGuard(){
		bool r = _steelGuardTime > 0f;
		return r;
	}
	public bool isCurse(){
		bool r = _curseList.Count > 0;
		return r;
	}
	public bool isCrackup(){
		bool r = _crackupNum > 0;
		return r;
	}
	public bool isMinimum(){
		bool r = _minimumTime > 0f;
		return r;
	}
	public bool isMaximum(){
		bool r = _maximumTime > 0f;
		return r;
	}

	//! 呪いダメージの減少回数を減らす.
	public void decCurse()
	{
		// Each curse entry loses one count, and entries that reach 0 are removed; the loop runs
		// backwards so removals are safe.
		for( int i = _curseList.Count - 1; i >= 0; i-- ){
			CurseData curData = _curseList[i];
			curData._curseNum -= 1;
			if( curData._curseNum <= 0 ){
				_curseList.Remove( curData );
			}
		}
	}
	//! 呪い[回数]
	public int getCurseNum()
	{
		// With entries (3, 50) and (1, 20) the totals are 4 counts, a maximum of 3 and 70 damage.
		// After one decCurse only (2, 50) remains, giving 50 damage. An empty list gives 0 for all
		// three.
		int value = 0;
		_curseList.ForEach(
			delegate( CurseData data ){
				value += data._curseNum;
			}
		);
		return value;
	}
	//! 呪い[最大回数].対象の中で最大の回数を返す
	public int getCurseMaxNum()
	{
		int value = 0;
		_curseList.ForEach(
			delegate( CurseData data ){
				if( value < data._curseNum ){
					value = data._curseNum;
				}
			}
		);
		return value;
	}
	//! 呪いダメージ量
	public int getCurseDamage()
	{
		int value = 0;
		_curseList.ForEach(
			delegate( CurseData data ){
				value += data._curseDamage;
			}
		);
		return value;
	}

	//! サポートパラメータを再計算する.
	private void SupportParamsUpdate()
	{
		// Rebuilds every cached support total from _supportList. It is called after each list
		// change: support and shield setup, time expiry, shield removal in CalcAttackedPre and
		// ResetStatus.
		_support_SupportAttack = inner_GetSupportAttack();
		_support_SupportGuard = inner_GetSupportGuard();
		_support_SupportRegist = inner_GetSupportRegist();
		_support_ShieldFlag = inner_GetSupportFlag();
		_support_ShieldRegist = inner_GetShieldRegist();
		_support_SupportMove = inner_GetSupportMove();
		_support_SupportCritical = inner_GetSupportCritical();
		_support_SupportAtkSpeed = inner_GetSupportAtkSpeed();
		_support_SupportAtkPushPower = inner_GetSupportAtkPushPower();
	}

	//呪いデータ.
	private class CurseData
	{
		/// <summary>
		/// One curse application: the counts left and the damage it contributes to getCurseDamage.
		/// </summary>
		public int _curseNum;
		public int _curseDamage;
	};

	// サポート情報ステータスのデータ.
	private class SupportData
	{
		public float _attackUp;
		public int _guardUp;
		public long _registUp;
		public long _flagUp;
		/// <summary>
		/// A positive value counts down; −1 never expires. Entries with shield charges skip the
		/// countdown and are removed when their charges reach 0.
		/// </summary>
		public float _supportTime;
		/// <summary>
		/// Shield charges left. While above 0, _registUp feeds shield resist instead of normal
		/// resist.
		/// </summary>
		public int _shieldNum;
		/// <summary>
		/// Supporter that created the entry; a new call from the same supporter refreshes it.
		/// Shields leave it null.
		/// </summary>
		public CharaBehavior _supportChara;
		public float _moveUp;
		public float _criticalUp;
		public float _atkSpeedUp;
		public float _atkPushPower;
	};
};
