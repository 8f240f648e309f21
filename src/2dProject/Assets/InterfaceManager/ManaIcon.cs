/*
 * Drives one mana gem icon of an element type through a small state machine run in Update. MoveTo
 * sends it to a position in a gauge, either in a straight line or along a spinning arc that ends
 * in a short scale bounce and camera shake. Erase shrinks it away and Erase2 flies it off, and
 * both destroy it. A separate active effect object is kept at the icon's position and scale by
 * hand. Initialize must run before any other method, because it sets the transform, sprite and
 * effect they use.
 */
using UnityEngine;

public class ManaIcon : MonoBehaviour
{
	private enum eMode {
		Standby = 0,
		MoveLinear,
		MoveAnimation,
		Scale,
		Disappear,
		Disappear2
	};
	
	public GameObject		_objIcon;

	private Transform		_myTrans;			// 自分の座標
	private Transform		_activeEffect;		// 表示されている時のエフェクト

	private UITweener _activeTweener;

	private UISprite		_sprite;		// マナアイコン
	
	private eMode			_iconMode;			// 移動モード
	private ELEMENT_TYPE	_myType;
	
	private Vector3			_startPos;			// 開始地点
	private Vector3			_currentPos;		// 現在地
	private Vector3			_targetPos;			// 目標地
	private Vector2			_moveSpeed;			// スピード

	private float			_moveWaitTime;
	private float			_moveTime;			// 移動時間
	private float			_moveTimeMax;		// 移動時間の最大
	private Vector3			_moveRandom;		// 移動ランダム

	private bool			_animFlag;			// アニメーションフラグ(MoveSpeを使っていない)
	private bool			_reqSound;			// 移動SEフェイク

	private bool			_showActiveEffect;	// アクティブエフェクトを表示する

	private int				_gageIndex;			// 運んでいるゲージのインデックス

	private float			_eraseTime;			// 消滅時の移動時間
	private float			_eraseTimeMax;		// 消滅時の移動時間の最大
	private Vector3			_eraseStartPos;		// 消滅時の開始地点


	/// <summary>
	/// Indexed by (int)ELEMENT_TYPE, so element values must fall in 0 to 4.
	/// </summary>
	private static readonly string[] _manaTexName = {
		"btl_gui_jem_blue_03",
		"btl_gui_jem_green_03",
		"btl_gui_jem_purple_03",
		"btl_gui_jem_red_03",
		"btl_gui_jem_yellow_03",
	};

	void Awake()
	{
		_moveWaitTime	= 0.0f;
		_iconMode		= eMode.Standby;
		_showActiveEffect = false;
		// -1 means the icon carries no gauge slot yet.
		_gageIndex		= -1;
	}

	
	
	// Update is called once per frame
	void Update () {
		switch(_iconMode){

		// 直線移動
		case eMode.MoveLinear:
			// The wait passed to MoveTo delays the start of both kinds of movement.
			if(_moveWaitTime > 0.0f){
				_moveWaitTime -= Time.deltaTime;
			}else{
				UpdateMoveLinear();
			}
			break;

		// アニメーション移動
		case eMode.MoveAnimation:
			if(_moveWaitTime > 0.0f){
				_moveWaitTime -= Time.deltaTime;
			}else{
				UpdateMoveAnimation();
			}
			break;

		// 拡大縮小アニメーション
		case eMode.Scale:
			UpdateScale();
			break;

		case eMode.Disappear:
			UpdateDisappear();
			break;
		case eMode.Disappear2:
			UpdateDisappear2();
			break;
		}

		// MoveTo hides the effect without clearing _showActiveEffect, so the effect reappears here
		// on the next frame at the current position.
		if(_showActiveEffect && !_activeEffect.gameObject.activeInHierarchy){
			_activeEffect.gameObject.SetActive(true);
			_activeEffect.localPosition = _currentPos;
		}
	}
	
	
	
	//初期化
	public void Initialize(ELEMENT_TYPE type, Vector3 position, bool animate, GameObject nullActiveEffect, GameObject objEffPrefab)
	{
		_myTrans = this.transform;

		//位置の設定.
		_myTrans.position = position;

		// The world position is set first, then read back as a local position, because all later
		// movement works in local space.
		position = _myTrans.localPosition;

		//アイコンのテクスチャの設定.
		_sprite = _objIcon.GetComponent<UISprite>();
		
		//アクティブエフェクトの生成.
		GameObject obj = NGUITools.AddChild(nullActiveEffect, objEffPrefab);
		_activeEffect = obj.transform;
		_activeTweener = obj.GetComponentInChildren<UITweener>();
		obj.SetActive(false);
		
		//座標.
		_currentPos = position;
		_startPos = position;
		_targetPos = position;
		_moveSpeed = Vector2.zero;
		
		_animFlag = animate;
		
		_moveWaitTime = 0.0f;
		_activeEffect.localPosition = position;

		_myType = type;
		_sprite.spriteName = _manaTexName[(int)type];
		_iconMode = eMode.Standby;

		_gageIndex = -1;
	}
	
	//破棄
	public void DestroyIcon()
	{
		//エフェクトを破棄
		Destroy(_activeEffect.gameObject);
		_activeEffect = null;
		
		//インスタンスの破棄
		Destroy(gameObject);
	}
	
	//ElementTypeの取得
	public ELEMENT_TYPE GetElementType()
	{
		return _myType;
	}

	// 指定座標へ移動開始
	public void MoveTo(Vector3 pos, int index, float waitTime)
	{
		// すでに移動中ならば上書きされる
		_gageIndex = index;
		// The gauge index is stored even when the icon is under 1 unit from the target and does
		// not move.
		Vector3 diff = _currentPos - pos;
		float len = diff.magnitude;
		if(len < 1.0f){
			return;
		}
		_startPos = _currentPos;
		_targetPos = pos;

		// Crossing with -z gives a vector at right angles in the XY plane, the sideways bulge of
		// the arc; a move of (100,0,0) gives (0,10,0).
		_moveRandom = Vector3.Cross(_targetPos-_startPos, new Vector3(0,0,-1)) * 0.1f;
		_moveTime = _moveTimeMax = 1.0f;
		
		_iconMode = (_animFlag) ? eMode.MoveAnimation : eMode.MoveLinear;
		_moveWaitTime = waitTime;

		// Screen size cancels out to twice the distance per second, so a 100-unit move runs at 200
		// units per second and takes about half a second.
		_moveSpeed.x =  Screen.width * ( (_targetPos.x - _currentPos.x) / (Screen.width/2.0f) );
		_moveSpeed.y =  Screen.height * ( (_targetPos.y - _currentPos.y) / (Screen.height/2.0f) );

		_activeEffect.gameObject.SetActive(false);
		// Only the animated move plays its sound, once, on its first frame.
		_reqSound = (_iconMode == eMode.MoveAnimation);
	}

	// 即座に指定座標へ移動させる
	public void SetPosition(Vector3 pos)
	{
		_myTrans.localPosition = pos;
		_currentPos = pos;
		_activeEffect.localPosition = pos;
	}
	public Vector3 GetPosition()
	{
		return _myTrans.localPosition;
	}

	// 使われなかった時
	public void Erase()
	{
		_iconMode = eMode.Disappear;
		SetActiveEffect(false);
	}

	public void Erase2()
	{
		_iconMode = eMode.Disappear2;
		// Detaches from the parent so the fly-off path below is in world space.
		_myTrans.parent = null;
		_eraseTime = 1.0f;
		_eraseTimeMax = _eraseTime;
		_eraseStartPos = _myTrans.position;
		SetActiveEffect(false);
	}

	public int GetGageIndex()
	{
		return _gageIndex;
	}

	public void SetActiveEffect(bool active){
		if(!active){
			_activeEffect.gameObject.SetActive(false);
		}else{
			_activeEffect.gameObject.SetActive(true);
			if(_activeTweener != null){
				// Restarts the effect's tween whenever the effect is switched on.
				_activeTweener.Play(true);
				_activeTweener.Reset();
			}
		}
		_showActiveEffect = active;
	}

	public bool IsActive()
	{
		return _showActiveEffect;
	}

	public bool IsStandby()
	{
		return (_iconMode == eMode.Standby);
	}

	public bool IsMoveAnim()
	{
		return (_iconMode == eMode.MoveAnimation);
	}

	void UpdateMoveLinear()
	{
		float dx = _moveSpeed.x * Time.deltaTime;
		float dy = _moveSpeed.y * Time.deltaTime;

		_currentPos.x += dx;
		_currentPos.y += dy;

		Vector3 dist = _targetPos - _currentPos;
		// Holds the plain remaining distance; once it is below this frame's step the icon snaps to
		// the target and stops.
		float lenSq = dist.magnitude;

		Vector2 length = new Vector2(dx,dy);
		float lenSpeed = length.magnitude;

		if(lenSq < lenSpeed){
			_currentPos = _targetPos;
			_iconMode = eMode.Standby;
		}
		_myTrans.localPosition = _currentPos;
		_activeEffect.localPosition = _currentPos;

		_myTrans.localScale = Vector3.one;
		_activeEffect.localScale = Vector3.one;
	}
	void UpdateMoveAnimation()
	{
		_moveTime -= Time.deltaTime;
		float rate = 1.0f-_moveTime/_moveTimeMax;
		// Squaring eases the start; at half time rate is 0.25, giving scale about 2.41 with the
		// icon about 8% of the way along.
		rate *= rate;
		float scaleRate = Mathf.Sin(Mathf.PI * rate);
		float moveRate = Mathf.Cos(0.5f*Mathf.PI*rate);

		Vector3 scale = Vector3.one*(1.0f+2.0f*scaleRate);

		// The sideways bulge follows the scale curve, so the arc is widest at the largest size and
		// gone at both ends.
		_currentPos = moveRate*_startPos + (1.0f-moveRate)*_targetPos + scaleRate*_moveRandom;
		_myTrans.Rotate(0.0f,0.0f,500.0f*Time.deltaTime);

		// At rate 1 both curves reach 0 and the icon sits on the target; _animFlag is cleared, so
		// later MoveTo calls use linear movement.
		if(rate >= 1.0f){
			_animFlag = false;

			_currentPos = _targetPos;
			scale = Vector3.one;

			_myTrans.rotation = Quaternion.identity;
			_moveTime = _moveTimeMax = 0.2f;
			_iconMode = eMode.Scale;
			CameraManager.Get().SetShake(0.2f, 0.5f);
		}
		_myTrans.localPosition   = _currentPos;
		_activeEffect.localPosition = _currentPos;

		_myTrans.localScale = scale;
		_activeEffect.localScale = scale;

		if (_reqSound){
			_reqSound = false;
			SoundManager.GetSePlayer().PlaySE ("SE_BATTLE_ITEM");
		}
    }
	void UpdateScale()
	{
		_moveTime -= Time.deltaTime;
		// Scale peaks at 1.2 halfway through the 0.2 s and returns to 1 once the sine turns
		// negative.
		float scaleRate = Mathf.Sin(_moveTime/_moveTimeMax*Mathf.PI);
		Vector3 scale = Vector3.one*(1.0f+scaleRate*0.2f);
		if(scaleRate <= 0.0f){
			scale = Vector3.one;
			_iconMode = eMode.Standby;
		}
		_myTrans.localScale = scale;
		_activeEffect.localScale = scale;
	}
	void UpdateDisappear()
	{
		Vector3 scale = _myTrans.localScale;

		// Shrinks by 0.1 per frame whatever the frame time, so from scale 1 it vanishes after 10
		// frames.
		scale.x = Mathf.Max(0.0f, scale.x - 0.1f );
		scale.y = Mathf.Max(0.0f, scale.y - 0.1f );

		_myTrans.localScale = scale;

		if(scale.x <= 0.0f || scale.y <= 0.0f ){
			this.DestroyIcon();
		}
	}

	void UpdateDisappear2()
	{
		_eraseTime -= Time.deltaTime;
		if(_eraseTime <= 0.0f){
			DestroyIcon();
			return;
		}

		float rate = 1.0f-_eraseTime/_eraseTimeMax;
		Vector3 position = _eraseStartPos;
		// Over one second x gains 1 unit, while y rises to +1 at a third of the way, returns to 0
		// at two thirds and ends at -1.
		float rateY = Mathf.Sin(1.5f * Mathf.PI *rate);
		position.x += rate;
		position.y += rateY;

		_myTrans.position = position;
	}
}
