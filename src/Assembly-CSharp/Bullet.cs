/*
 * Provides the base projectile for magic shots and other bullet attacks. Initialize snaps the
 * bullet to its parent, attaches the effect and stores the combat values. When asked, it also
 * applies the parent's Bullet abilities: chance-based flags, a decay rate and a damage multiplier.
 * It marks the bullet ISBULLET and plays a shot sound picked by weapon and side. FixedUpdate moves
 * the bullet by its velocity, gets opponents in range from UpdateTargetList and deals hits through
 * parent.Attack, to every one of them under MULTIHIT, or else to the first entry, piercing when
 * SHOT_THROUGH is set and that target died. _hitList stops the same character being hit twice, and
 * _damage is multiplied by _decRate after each counted hit.
 */
using UnityEngine;
using System.Collections.Generic;

// 魔法弾その他の弾型攻撃はすべてこれから派生する
public class Bullet : MonoBehaviour
{
	//射出したキャラタイプ
	protected eCharaType _myType;
	// 自身のTransform
	protected Transform _myTransform;
	// 移動エフェクト
	protected GameObject _myEffect;
	// 速度
	protected Vector2 _velocity;
	// 当たり判定
	protected float _radius;
	// ダメージ
	protected int _damage;
	//減衰率
	protected float _decRate;
	// 攻撃フラグ
	protected long _attackFlag;
	// ノックバック
	protected float _pushPower;
	
	// 親のキャラバビヘイビア
	protected WeakReferenceGeneric<CharaBehavior> _parentChara;

	// ダメージタイプ
	protected eDamageType _dmgType;

	// MultihitによるStop処理か
	protected bool _bStopMultihit;

	// ヒットしたことのあるキャラリスト
	protected List<CharaBehavior> _hitList = new List<CharaBehavior>();

	// ターゲットリストの再利用問題対応
	protected List<chUtils.Pair<CharaBehavior, float>> _targetList = new List<chUtils.Pair<CharaBehavior, float>>( 10 );

	// スキルの対象人数
	protected int _nSkillTargetNum = 1;

	// public も対応（魔法弾　アタッチしているゲームオブジェクトを参照していたため作成）
	public Vector2 Velocity	{ get { return _velocity; } }
	public int Damage		{ get { return _damage; } }
	public float PushPower	{ get { return _pushPower; } }
	public GameObject effect	{ get { return _myEffect; } }

	/// <summary>
	/// FixedUpdate clears this flag before attacking and reads it after each Attack call, which
	/// receives this bullet, so setting it during an attack ends the bullet.
	/// </summary>
	public void StopMultihit() {
		_bStopMultihit = true;
	}

	// Use this for initialization
	void Awake ()
	{
		_myTransform = transform;
	}
	
	
	/// <summary>
	/// エフェクトオブジェクトと親キャラ、弾の速度、攻撃力、攻撃判定フラグ、弾の衝撃力を指定します。
	/// </summary>
	/// <param name='velocity'>
	/// 弾の進む方向と速度
	/// </param>
	/// <param name='force'>
	/// この弾に当たった時のノックバックの高さ
	/// </param>
	public void Initialize(GameObject effectObj, CharaBehavior parent, eCharaType mytype,
		Vector2 vel, int damage, long attackflag, float pushPower, eDamageType dmgtype, bool bCheckAbility)
	{
		// This overload uses a skill target count of 1.
		Initialize( effectObj, parent, mytype, vel, damage, attackflag, pushPower, dmgtype, bCheckAbility, 1 );
	}

	public void Initialize(GameObject effectObj, CharaBehavior parent, eCharaType mytype,
		Vector2 vel, int damage, long attackflag, float pushPower, eDamageType dmgtype, bool bCheckAbility, int target_num)
	{
		// 初期座標がおかしくなるのでまずは親キャラに合わせる
		_myTransform.position = parent._transform.position;

		// rush:地上表示の高さオフセット
		_myEffect = effectObj;
		Transform eTrans = _myEffect.transform;
		eTrans.parent = _myTransform;
		eTrans.localPosition = GroundManager.GetOffsetEffect();

		_parentChara = new WeakReferenceGeneric<CharaBehavior>( parent );
		_myType = mytype;
		_velocity = vel;
		_radius = 0.1f;
		_damage	= damage;
		_decRate = 1f;
		_attackFlag = attackflag;
		_pushPower = pushPower;
		_dmgType = dmgtype;
		_nSkillTargetNum = target_num;

		// The effect is turned 180 degrees about y when the bullet travels toward +x.
		if ( vel.x > 0 ) {
			eTrans.Rotate( new Vector3( 0, 180, 0 ) );
		}

		// ↓魔法については遠距離魔法のみが純粋な Bullet の対象になるのでまとめて対象とする
		if ( _dmgType != eDamageType.Skill && bCheckAbility ) {
			skillParameter skillBullet = null;
			skillParameter skillBullet_attack = null;
			long _flag = 0;
			// skillParameter リストのループ
			{
				List<skillParameter> skillBulletAry = parent._param.GetAbilityList( ABILITY_TYPE.Bullet );
				skillBulletAry.ForEach( (sk1) => {
					//5神スキル追加（バフ用と思われる）
					bool bOk = true;
					// A positive param3 is the chance that this ability's flag is added; for
					// example 0.3 adds it on about 30% of shots, and 0 or less always adds it.
					float	baf = sk1.param3;
					if(baf > float.Epsilon){
						bOk = false;
						if(Random.Range(0.0f,1.0f) < baf ){
							bOk = true;
						}
					}
					if(bOk){
						_flag |= sk1.flag;
					}
					// The ability with the smallest param0 supplies the decay rate, and the one
					// with the smallest param2 supplies the damage multiplier, whatever the chance
					// rolls gave.
					if ( skillBullet == null || skillBullet.param0 > sk1.param0 ) {
						skillBullet = sk1;
					}
					if ( skillBullet_attack == null || skillBullet_attack.param2 > sk1.param2 ) {
						skillBullet_attack = sk1;
					}
				});
			}
			
			// Example: a param0 of 0.8 makes damage 100, then 80, then 64 over successive hits.
			if ( skillBullet != null ) {
				_attackFlag |= _flag;
				_decRate = skillBullet.param0;
			}
			// A param2 near zero is ignored; otherwise damage is scaled and truncated, for example
			// 100 * 1.5 = 150.
			if ( skillBullet_attack != null && Mathf.Abs( skillBullet_attack.param2 ) > float.Epsilon ) {
				_damage = (int)( _damage * skillBullet_attack.param2 );
			}
		}

		// This flag is added after the ability flags, so it is always set.
		_attackFlag = Constants.AddAttackFlag( _attackFlag, ATTACK_FLAG.ISBULLET );

		// SE出す
		// 状態にあわせる
		// 0 -> Player 1 -> Enemy
		string file;
		// A gun or rifle picks its sound first; otherwise the sound depends on the ISMAGIC flag
		// and on the shooter's side.
		WeaponKind	wpn_type = parent._param.WeaponParam == null ? WeaponKind.NULL : (WeaponKind)parent._param.WeaponParam.type;
		if ( wpn_type == WeaponKind.GUN ) {
			file = "SE_GUN_SHOT_01";
		} else if ( wpn_type == WeaponKind.RIFLE ) {
			file = "SE_RIFLE_GUN2";
		} else if ( _myType == eCharaType.MASTER ) {
			if ( Constants.GetAttackFlag( _attackFlag, ATTACK_FLAG.ISMAGIC ) ) {
				file = "SE_MAGIC_SHOT_01";
			} else {
				file = "SE_ARROW_SHOT_01";
			}
		} else {
			if ( Constants.GetAttackFlag( _attackFlag, ATTACK_FLAG.ISMAGIC ) ) {
				file = "SE_MAGIC_SHOT_02";
			} else {
				file = "SE_ARROW_SHOT_02";
			}
		}
		SoundManager.GetSePlayer().PlaySE( file, _myTransform.position, 1.0f, false );
	}

	public void setPosition( Vector3 pos )
	{
		_myTransform.position = pos;
	}
	
	//---------------------------------------
	// 更新
	//---------------------------------------
	private void FixedUpdate()
	{
		// Translate moves along the bullet's own axes, by velocity times the battle delta.
		float dTime = BattleManager.GetDeltaTime();
		
		// 物理パラメータなしで移動
		_myTransform.Translate( _velocity.x * dTime, _velocity.y * dTime, 0.0f );
		
		CharaBehavior parent = null;
		if ( _parentChara != null ) {
			// nullチェック
			parent = _parentChara.Target;
			// Once the parent is lost the bullet keeps flying but can no longer hit; Update later
			// removes it when it leaves the field.
			if ( parent == null || !parent.IsAlive() ) {
				parent = null;
				_parentChara = null;
				if ( _hitList != null ) {
					_hitList.Clear();
					_hitList = null;
				}
			}
		}
		
		// エフェクト部分
		// 敵を捜す
		if ( parent != null ) {
			List< chUtils.Pair<CharaBehavior, float> > hitList = UpdateTargetList();

			// Multihit処理
			if ( Constants.GetAttackFlag( _attackFlag, ATTACK_FLAG.MULTIHIT ) ) {
				// マルチヒット
				_bStopMultihit = false;
				// Every listed target is hit in this same step, and damage decays between hits.
				foreach( chUtils.Pair<CharaBehavior, float> p in hitList ) {
					if ( p.Chara == null ) {
						// A null entry leaves FixedUpdate entirely, skipping the remaining targets
						// and the stop check below.
						return;
					}
					float supportPushAdd	= parent._charaStatus.GetSupportAtkPushPower_long();

					// ダメージ等を与えます
					parent.Attack( _dmgType, p.Chara, _damage, _pushPower + supportPushAdd, _attackFlag, this, _nSkillTargetNum );
					// リストに投入 ( attack より下にしないとヘイトが当たる )
					_hitList.Add( p.Chara );

					// 攻撃力の低下処理
					_damage = (int)( _damage * _decRate );

					// プログラマブルな侵入禁止処理
					if ( _bStopMultihit ) {
						break;
					}
				}

				// プログラマブルな侵入禁止処理
				if ( _bStopMultihit ) {
					float emitTime = 0f;
					// Emission stops and the effect is destroyed only after its longest particle
					// lifetime, so the trail fades out while the bullet itself goes at once.
					ParticleSystem[] systems = _myEffect.GetComponentsInChildren<ParticleSystem>();
					foreach( ParticleSystem s in systems ) {
						s.enableEmission = false;
						emitTime = Mathf.Max( emitTime, s.startLifetime );
					}
					_myEffect.transform.parent = transform.parent;	// エフェクト側だけ消さないようにする

					// スキルの場合は効果中にもかかわらず消える可能性を防ぐ
					Destroy( _myEffect, emitTime );
					Destroy( gameObject );
				}
				
			} else {
				// ターゲットのみに当たるタイプ
				if ( hitList.Count > 0 ) {
					_bStopMultihit = false;
					bool bDestroyMyself = true;

					CharaBehavior hit = hitList[0].Chara;

					if ( hit != null ) {
						float supportPushAdd	= parent._charaStatus.GetSupportAtkPushPower_long();

						parent.Attack( _dmgType, hit, _damage, _pushPower + supportPushAdd, _attackFlag, this);
					}

					// The bullet survives only when SHOT_THROUGH is set and the target died from
					// this hit; in that case the target is remembered and damage decays.
					if ( _bStopMultihit ) {
						bDestroyMyself = true;
					} else if ( Constants.GetAttackFlag( _attackFlag, ATTACK_FLAG.SHOT_THROUGH ) && hit != null && !hit.IsAlive() ) {
						// 貫通
						bDestroyMyself = false;

						_hitList.Add( hit );
						// 攻撃力の低下処理
						_damage = (int)( _damage * _decRate );
					}

					if ( bDestroyMyself ) {
						float emitTime = 0f;
						ParticleSystem[] systems = _myEffect.GetComponentsInChildren<ParticleSystem>();
						foreach( ParticleSystem s in systems ) {
							s.enableEmission = false;
							emitTime = Mathf.Max( emitTime, s.startLifetime );
						}
						_myEffect.transform.parent = transform.parent;	// エフェクト側だけ消さないようにする

						// スキルの場合は効果中にもかかわらず消える可能性を防ぐ
						Destroy( _myEffect, emitTime );
						Destroy( gameObject );
					}
				}
			}
			
		}
	}
	
	private void Update()
	{
		// 画面外出現チェック
		int x = GroundManager.GetGroundX( _myTransform.position.x );
		// Bullets outside one ground cell beyond either edge are removed.
		if ( x <= -1 || x >= GroundManager.groundWidth + 1 ) {
			_parentChara = null;
			if ( _hitList != null ) {
				_hitList.Clear();
				_hitList = null;
			}
			Destroy( gameObject );
			return;
		}
	}

	// ターゲットリスト作成
	protected List<chUtils.Pair<CharaBehavior, float>> UpdateTargetList()
	{
		// The same list object is refilled on each call, so a caller must use the result before
		// the next call.
		_targetList.Clear();
		// Only characters of the opposite side are checked.
		eCharaType ctype = ( _myType == eCharaType.MASTER ) ? eCharaType.ENEMY : eCharaType.MASTER;
		
		List<CharaBehavior> enemyList = BattleManager.Get().GetAllCharaList( ctype );
		enemyList.ForEach( ( chr ) => {
			if (chr == null) {
				return;
			}
			if (!chr._isActive) {
				return;
			}
			if( chr.GetState() == eCharaState.Dead ) {
				return;
			}
			Transform eTrans = chr._transform;
			// Note:完全に外側に行った場合も当たる可能性
			if (!GroundManager.isInboundX(eTrans.position)) {
				return;
			}
			
			// 当たってたら送らない
			if (_hitList.Contains( chr )) { return; }

			// Invisible characters can be hit only by Skill damage.
			if ( !chr._isVisible && _dmgType != eDamageType.Skill ) {
				return;
			}
			
			// 中心地からの距離
			float r = _radius + chr._param.bodyRadius * chr._param.statusBodyRadius;
			// 相手位置
			float vx = (eTrans.position.x - _myTransform.position.x);
			float vz = (eTrans.position.z - _myTransform.position.z);

            // 同じ線上にいたら残っておく（参考値）
            if (r * r >= vz*vz ) {
				// Characters in the same lane (|vz| ≤ r) that lie ahead in the flight direction
				// are flagged, with the shortest distance kept. This runs before the jump and hit
				// tests, so airborne characters are still flagged.
				if ( _velocity.x >= 0 && vx >= 0 || _velocity.x < 0 && vx < 0 ) {
					chr._bNearBullet = true;
					float xlen = Mathf.Abs( vx );
					if ( chr._fNearBulletLen > xlen ) {
						chr._fNearBulletLen = xlen;
					}
				}
			}

            // A character jumping higher than 0.20 cannot be hit.
            if (chr.isJump() && chr.JumpHeight > 0.20f)
            {
                return;
            }
            
			// 長方形判定として今はする
			Vector2 diff = new Vector2(vx, vz);
			// return する場合にはメモリ確保を控えた方がいい・・・
			if (diff.x > r || diff.y > r) {
				// This early exit only rejects positive offsets beyond r; the circle test below
				// decides the rest. For example, with r = 0.3, vx = 0.2 and vz = 0.1 give len ≈
				// 0.224, which is a hit.
				return;
			}
			float len = diff.magnitude;
			
			// 内側なら真
			if( len < r )	{
				_targetList.Add( new chUtils.Pair<CharaBehavior, float>( chr, len ) );
			}
		});
		
		// ターゲットListを昇順でソートする
		_targetList.Sort( new chUtils.CompareFindList() );
		return _targetList;
	}
}
