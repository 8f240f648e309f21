/*
 * Makes a bullet that circles a centre point instead of flying straight. Each physics step it
 * moves to basePosition plus an offset of length RotRadius, turned about the vertical axis by
 * RotValue + baseRotValue, with the sign mirrored for MASTER. Those four values and BitBulletState
 * are written from outside every step by BitBulletCtrl.reposition. The bullet reuses Bullet's
 * target search, strikes the first entry of the sorted list and then destroys itself. It also
 * destroys itself when its parent character is gone or dead, or when, in state 2 or higher, it
 * drifts two ground cells past either edge.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// ビットバレット.
/// ビットバレット専用の弾です。
/// </summary>
public class BitBullet : Bullet
{
	// 回転半径
	private float m_fRotRadius;
	internal float RotRadius {
		get {return m_fRotRadius;}
		set {m_fRotRadius = value;}
	}
	// 回転角度
	private float m_fRotValue;
	internal float RotValue {
		get {return m_fRotValue;}
		set {m_fRotValue = value;}
	}
	// 基準角度
	private float m_fbaseRotValue;
	internal float baseRotValue {
		get {return m_fbaseRotValue;}
		set {m_fbaseRotValue = value;}
	}
	// 基準ポジション
	private Vector3 m_basePos;
	internal Vector3 basePosition {
		get {return m_basePos;}
		set {m_basePos = value;}
	}
	// 状態
	private int m_state;
	internal int BitBulletState {
		get {return m_state;}
		set {m_state = value;}
	}
	
	void Awake()
	{
		_myTransform = transform;
	}


	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="effectObj">エフェクトオブジェクト.</param>
	/// <param name="parent">親キャラ.</param>
	/// <param name="mytype">タイプ.</param>
	/// <param name="damage">ダメージ.</param>
	/// <param name="attackflag">攻撃フラグ.</param>
	/// <param name="pushPower">強さ.</param>
	/// <param name="dmgtype">ダメージのタイプ.</param>
	public void Initialize(GameObject effectObj, CharaBehavior parent, eCharaType mytype, int damage, long attackflag, float pushPower, eDamageType dmgtype)
	{
		// The orbit values start at zero, so the bit sits on basePosition until the controller's
		// reposition writes real values.
		m_fRotRadius = 0;
		m_fRotValue = 0;
		m_fbaseRotValue = 0;
		m_state = 0;

		// rush:地上表示の高さオフセット
		_myEffect = effectObj;
		Transform eTrans = _myEffect.transform;
		eTrans.parent = _myTransform;
		eTrans.localPosition = GroundManager.GetOffsetEffect();

		_parentChara = new WeakReferenceGeneric<CharaBehavior>( parent );
		_myType = mytype;
		// This hit radius is smaller than the 0.1 that Bullet.Initialize uses.
		_radius = 0.03f;
		_damage	= damage;
		_decRate = 1f;
		_attackFlag = attackflag;
		_pushPower  =pushPower;
		_dmgType = dmgtype;

		// FixedUpdate here sets the position directly and never moves by _velocity; only the sign
		// of _velocity.x matters, through UpdateTargetList's near-bullet marking.
		if ( mytype == eCharaType.MASTER ) {
			_velocity.x = -1.0f;
		} else {
			_velocity.x = 1.0f;
		}

		// Both flags are added to the caller's flags, so every bit counts as a bullet and as
		// ISMAGICCIRCLE.
		_attackFlag = Constants.AddAttackFlag( _attackFlag, ATTACK_FLAG.ISBULLET );
		_attackFlag = Constants.AddAttackFlag( _attackFlag, ATTACK_FLAG.ISMAGICCIRCLE );
	}
	
	//---------------------------------------
	// 更新
	//---------------------------------------
	private void FixedUpdate()
	{
		float dTime = BattleManager.GetDeltaTime();
		
		CharaBehavior parent = null;
		if ( _parentChara != null ) {
			// nullチェック
			parent = _parentChara.Target;
			if ( parent == null || !parent.IsAlive() ) {
				parent = null;
				_parentChara = null;
				if ( _hitList != null ) {
					_hitList.Clear();
					_hitList = null;
				}
				Destroy( gameObject );
				return;
			}
		}
		
		// BitBulletの場合には回転させて、自身の周りを動くようにする
		if (parent != null)
		{
			// Example with radius 1: at a total angle of 0 the offset is (-1,0,0) for MASTER and
			// (1,0,0) otherwise; at 90 both give (0,0,-1), so the two sides mirror each other
			// across the x axis.
			float hugouValue = (_myType == eCharaType.MASTER)? -1F : 1F;
			// 回転（上から見たとき）
			Vector3	rotV = new Vector3((hugouValue * m_fRotRadius), 0, 0);

			Quaternion eX = Quaternion.Euler( 0, hugouValue * (m_fRotValue + m_fbaseRotValue), 0 );
			rotV = eX * rotV;

			Vector3 p = this.basePosition;
			
			_myTransform.position = p + rotV;
		}

		// エフェクト部分
		// 敵を捜す
		if ( parent != null ) {
			// Any non-empty list ends the bit, even when its first entry is null and no damage is
			// dealt.
			List< chUtils.Pair<CharaBehavior, float> > hitList = UpdateTargetList();

			if ( hitList.Count > 0 ) {
				CharaBehavior hit = hitList[0].Chara;

				if ( hit != null ) {
					float supportPushAdd	= parent._charaStatus.GetSupportAtkPushPower_long();
					// ダメージ等を与えます
					parent.Attack( _dmgType, hit, _damage, _pushPower + supportPushAdd, _attackFlag, this);
				}
				// 自爆
				Destroy( gameObject );
			}
		}		
	}
	
	private void Update()
	{
		// States 0 and 1 orbit the parent, so the off-field check only applies once thrown; its
		// margin is one cell wider than Bullet's -1 and groundWidth + 1.
		if (BitBulletState >= 2){

			// 画面外出現チェック
			int x = GroundManager.GetGroundX( _myTransform.position.x );
			if ( x <= -2 || x >= GroundManager.groundWidth + 2 ) {
				_parentChara = null;
				if ( _hitList != null ) {
					_hitList.Clear();
					_hitList = null;
				}
				Destroy( gameObject );
				return;
			}
		}

	}
	
}
