/*
 * Drives a group of BitBullets, held by weak reference, as a ring around one shared centre. In
 * state 0 the ring follows the parent and its radius grows from 0 to m_fRotRadius over one second;
 * in state 1 it simply follows the parent. throwBitBullet moves it to state 2, where the centre
 * drifts by m_velocity and the radius blends to the throw radius over two seconds; state 3 keeps
 * drifting. Each FixedUpdate advances the shared angle, drops lost bits and pushes centre, radius,
 * angle and state into every bit through reposition. The controller destroys itself when no bits
 * remain, and destroys all bits when the parent dies; initialize must run before addBitBullet.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ビット弾の管理クラス
/// </summary>
public class BitBulletCtrl : MonoBehaviour
{
	// 親のキャラバビヘイビア
	protected WeakReferenceGeneric<CharaBehavior> _parentChara;
	
	// ビットの位置
	private Vector3	m_Position = Vector3.zero;

	// ビットリスト
	private List<WeakReferenceGeneric<BitBullet>> m_BitList = new List<WeakReferenceGeneric<BitBullet>>();


	// 状態. 0:生成後（自キャラから離れる） 1:通常(自キャラの周りを回転) 2:よそに投げる3:投げた後停止(投げる　→ 回転　→　停止）
	private int m_state;

	// 投げるときのベロシティ
	protected Vector2 m_velocity;

	// deltaRotValue
	private float m_fdeltaRotValue;

	// ビットの回転半径
	private float m_fRotRadius;
	// 回転角度
	private float m_fRotValue;
	// 投げる時の半径
	private float m_fthrowRotRadius;
	// 現在の値
	private float m_fNowRotRadius;
	// 状態0になってからの時間
	private float m_fState0Time;

	// 弾の数
	private int m_nBitNum;
	internal int BitNum {
		get{return m_nBitNum;}
		set{m_nBitNum = value;}
	}
	private int m_nBitMaxNum;
	internal int BitMaxNum {
		get{return m_nBitMaxNum;}
		set{m_nBitMaxNum = value;}
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="parent">親キャラ.</param>
	internal void initialize(CharaBehavior parent, Vector2 vel, float rotRadius, float throwRotRadius, float deltaRotValue)
	{
		// The maximum is only exposed through BitMaxNum for callers to read.
		m_nBitMaxNum = 5;
		_parentChara = new WeakReferenceGeneric<CharaBehavior> (parent);
		// parent is dereferenced here, so it must be non-null.
		m_Position = parent._transform.position;
		// 回転半径
		m_fRotRadius = rotRadius;
		// 投げるときの回転半径
		m_fthrowRotRadius = throwRotRadius;
		// 増分量
		this.m_fdeltaRotValue = deltaRotValue;

		// 回転半径は最初は0
		m_fNowRotRadius = 0;

		// 状態は初期化後通常
		this.m_state = 0;

		m_velocity = vel;

		m_fState0Time = 0;
	}

	/// <summary>
	/// ビットを投げます
	/// </summary>
	internal void throwBitBullet()
	{
		CharaBehavior parent = null;
		if (_parentChara != null){
			parent = _parentChara.Target;
		}

		if (parent != null)
		{
			// Only a ring that is still around the parent can be thrown, so a second call does not
			// restart state 2. Clearing the parent's BitBulletCtrl detaches the ring, while this
			// controller keeps its own weak reference.
			if ((this.m_state == 0) || (this.m_state == 1)){
				this.m_state = 2;
				parent.BitBulletCtrl =null;
			}
		}

		// The timer is reset on every call, and the state-2 radius blend is measured from this
		// point.
		m_fState0Time = 0;
	}

	/// <summary>
	/// BitBulletを自分のものとして加えます。
	/// </summary>
	/// <param name="bit">Bit.</param>
	internal void addBitBullet(BitBullet bit)
	{
		CharaBehavior parent = null;
		if (_parentChara != null){
			parent = _parentChara.Target;
			// This branch needs initialize to have set _parentChara; otherwise parent stays null
			// at the next line.
			if (parent == null || !parent.IsAlive()) {
				this.bitAllClear ();
				m_BitList.Clear ();
				Destroy (gameObject);
				return;
			}
		}
		m_Position = parent._transform.position;

		WeakReferenceGeneric<BitBullet> wBit = new WeakReferenceGeneric<BitBullet> (bit);
		m_BitList.Add(wBit);

		// ビットの再配置
		m_nBitNum = m_BitList.Count;
		// Passing true respaces every bit evenly, for example 4 bits get base angles 0, 90, 180
		// and 270.
		this.reposition(true);
	}
	
	//---------------------------------------
	// 更新
	//---------------------------------------
	private void FixedUpdate()
	{
		float dTime = BattleManager.GetDeltaTime();
		
		// The timer counts from initialize, or from the last throwBitBullet call.
		m_fState0Time += dTime;

		CharaBehavior parent = null;
		if (_parentChara != null){
			// nullチェック
			parent = _parentChara.Target;
			if (parent == null || !parent.IsAlive()) {
				this.bitAllClear ();
				m_BitList.Clear ();
				// The object cast compares the plain reference and bypasses Unity's overloaded ==,
				// so a parent that is destroyed but still referenced still gets its slot cleared.
				if ((object)parent != null) {
					parent.BitBulletCtrl = null;
				}
				Destroy (gameObject);
				return;
			}
		}
		// 1:1秒後くらいまでは半径が増える
		if (m_state == 0) {
			// Example: with m_fRotRadius 2, the radius is 1 at 0.5 s and reaches the full 2 once a
			// second has passed.
			if (m_fState0Time < 1.0f) {
				m_fNowRotRadius = m_fRotRadius * m_fState0Time;
			} else {
				m_fNowRotRadius = m_fRotRadius;
				m_state = 1;
			}
			this.m_Position = parent._transform.position;
		// 2:親の近くで円運動して回る
		} else if (m_state == 1) {
			this.m_Position = parent._transform.position;
		// 3:2秒後くらいまでは半径が増える
		} else if (m_state == 2) {
			// Example: with radius 1, throw radius 3 and 1 s since the throw, timeRate is 0.5 and
			// the radius is 2.
			float timeRate = m_fState0Time/2.0f;

			if (timeRate >= 1.0f) {
				m_state ++;
				m_fNowRotRadius = this.m_fthrowRotRadius;
			}else{
				m_fNowRotRadius = m_fRotRadius + (this.m_fthrowRotRadius - m_fRotRadius) * timeRate;
			}

			// ３：Bit位置はだんだん移動する
			this.m_Position += new Vector3(m_velocity.x * dTime, m_velocity.y * dTime, 0.0f);

		}else{
			// 回転運動を停止する（円運動しなくなる）
			this.m_Position += new Vector3(m_velocity.x * dTime, m_velocity.y * dTime, 0.0f);

		}

		// The angle is in degrees per second, and only values above 360 are folded back, one turn
		// per step.
		m_fRotValue += m_fdeltaRotValue * dTime;
		
		// 360°を超えてしまったら修正
		if (m_fRotValue > 360){
			m_fRotValue -= 360;
		}

		// 状態変更が必要かな
		bool bReposition = false;
		// The loop walks backwards so that removing an entry does not skip the next one.
		for(int i = m_BitList.Count - 1; i>=0;i--){
			WeakReferenceGeneric<BitBullet> wBit = m_BitList[i];
			// ビットが消されたか、nullのもの
			if (wBit == null || wBit.Target == null) {
				m_BitList.Remove(wBit);
				bReposition = true;
			}
		}

		// Passing false keeps each bit's base angle, so after a bit is lost the remaining bits
		// keep their old spacing.
		this.reposition(false);

	}

	// 属しているビットの再配置処理
	private void reposition(bool bAdd)
	{
		// もし0なら自信を消します
		if (m_BitList.Count <= 0) {
			// An empty ring removes the controller itself, whether the last bit was lost or never
			// added.
			Destroy(gameObject);
			return;
		}

		m_nBitNum = m_BitList.Count;

		int index = 0;
		m_BitList.ForEach( (wb) => {
			if (wb == null) {
				return;
			}
			BitBullet bit = wb.Target;
			if (bit == null) {
				return;
			}

			if(bAdd){
				bit.baseRotValue = 360.0f * index / m_nBitNum;
			}

			bit.RotRadius = this.m_fNowRotRadius;
			bit.basePosition = this.m_Position;
			bit.RotValue = this.m_fRotValue;

			// ビットの状態を教えてあげる
			bit.BitBulletState = this.m_state;

			index ++;
		});
		
		
		
	}
	
	// ビットを全部削除する
	private void bitAllClear()
	{
		// The bits' objects are destroyed but the list is left as it is; both callers clear it
		// afterwards.
		m_BitList.ForEach( (wb) => {
			if (wb == null) {
				return;
			}
			BitBullet bit = wb.Target;
			if (bit == null) {
				return;
			}
			// 削除する
			Destroy(bit.gameObject);
		});
		
	}
}
