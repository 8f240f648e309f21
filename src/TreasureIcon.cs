/*
 * Shows a treasure-drop icon. SetIcon places it, picks a sprite by treasure type or a raid sprite,
 * plays its Animation and spawns a detached particle effect. MoveTo starts a 0.75 s curved flight
 * to a 2D target. Update advances the flight only after the SetWaitTime delay has passed and the
 * animation has stopped. SetIcon must come before MoveTo, because it sets _myTrans and
 * _currentPos.
 */
using UnityEngine;

public class TreasureIcon : MonoBehaviour
{
	public UISprite _iconSprite;
	public Animation _animation;
	
	private Transform _myTrans;
	private Vector3 _startPos;
	private Vector3 _currentPos;
	private Vector3 _targetPos;
	private Vector3 _moveSpeed;
	
	private float _moveTime = 0;
	private float _moveTimeMax = 0;
	/// <summary>
	/// Sideways bulge of the flight path, set by MoveTo.
	/// </summary>
	private Vector3 _moveRandom = Vector3.zero;
	private bool _moveIcon = false;
	
	private float _moveWaitTime = 0.0f;
	
	private void Update()
	{
		if(!_moveIcon)
		{
			return;
		}
		if(_moveWaitTime > 0.0f)
		{
			_moveWaitTime -= Time.deltaTime;
		}
		else if(!_animation.isPlaying)
		{
			UpdateMoveAnimation();
		}
	}
	
	public void SetIcon(Vector3 position, TreasureType type, bool isRaid)
	{
		_myTrans = transform;
		_myTrans.position = position;
		// Read back as a local position after the world position is set, because the flight works
		// in local space.
		_currentPos = _myTrans.localPosition;
		switch(type)
		{
		case TreasureType.Gold:
			_iconSprite.spriteName = "btl_gui_tresure_info_03";
			break;
		case TreasureType.Silver:
			_iconSprite.spriteName = "btl_gui_tresure_info_02";
			break;
		default:
			_iconSprite.spriteName = "btl_gui_tresure_info_01";
			break;
		}
		// A raid overrides every type.
		if(isRaid)
		{
			_iconSprite.spriteName = "btl_gui_tresure_info_04";
		}
		
		_moveWaitTime = 0.0f;

		_animation.Play();

		// エフェクト
		GameObject obj = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Battle/GUI_Effect_01") as GameObject);
		Transform effectTransform = obj.transform;
		effectTransform.localPosition = new Vector3(0.0f, 0.0f, -500);
		// The effect is detached, so the icon's later movement and scaling do not carry it along.
		// It is destroyed after duration plus start lifetime.
		effectTransform.parent = null;
		ParticleSystem ps = obj.GetComponent<ParticleSystem>();
		Destroy(obj, ps.duration + ps.startLifetime);
	}
	
	public void SetWaitTime(float waittime)
	{
		_moveWaitTime = waittime;
	}
	
	public void MoveTo(Vector3 targetPos2d)
	{
		Vector3 diff = _currentPos - targetPos2d;
		float distance = diff.magnitude;
		// Targets within 1 unit snap into place with no flight and no sound, and IsMove stays
		// false.
		if(distance < 1.0f)
		{
			_myTrans.localPosition = targetPos2d;
			return;
		}
		
		_targetPos = targetPos2d;
		_startPos = _currentPos;
		// The cross product with (0,0,-1) turns the path 90 degrees in the xy plane. A path of
		// (100,0,0) gives a bulge of (0,10,0).
		_moveRandom = Vector3.Cross((_targetPos - _startPos), new Vector3(0.0f, 0.0f, -1.0f)) * 0.1f;
		float time = 0.75f;
		_moveTime = _moveTimeMax = time;
		_moveSpeed.x = Screen.width * ((_targetPos.x - _currentPos.x) / (Screen.width * 0.5f));
		_moveSpeed.y = Screen.height * ((_targetPos.y - _currentPos.y) / (Screen.height * 0.5f));
		
		_moveIcon = true;
		SoundManager.GetSePlayer().PlaySE("SE_BATTLE_ITEM");
	}
	
	private void UpdatePosition()
	{
		float moveX = _moveSpeed.x * Time.deltaTime;
		float moveY = _moveSpeed.y * Time.deltaTime;
		_currentPos.x += moveX;
		_currentPos.y += moveY;
		
		Vector3 moveDiff = _targetPos - _currentPos;
		float moveDistance = moveDiff.magnitude;
		Vector2 moveXY = new Vector2(moveX, moveY);
		float moveAmount = moveXY.magnitude;
		if(moveDistance < moveAmount)
		{
			_currentPos = _targetPos;
			_moveIcon = false;
		}
		Vector3 posTarget = _currentPos;
		posTarget.z = -2;
		_myTrans.localPosition = posTarget;
	}
	
	private void UpdateMoveAnimation()
	{
		_moveTime -= Time.deltaTime;
		
		// Progress is squared, so the flight starts slowly. At half time t = 0.25, animX = 0.924,
		// animY = 0.707 and the scale is 2.41. The scale peaks at 3 when t = 0.5.
		float sinVal = 1.0f - (_moveTime / _moveTimeMax);
		sinVal *= sinVal;
		float animY = Mathf.Sin(Mathf.PI * sinVal);
		float animX = Mathf.Cos((Mathf.PI / 2) * sinVal);
		Vector3 scale = Vector3.one * (1.0f + (2.0f * animY));
		_currentPos = (animX * _startPos) + ((1.0f - animX) * _targetPos) + (animY * _moveRandom);
		// An overshooting frame snaps to the target, resets the scale, ends the move and shakes
		// the camera.
		if(sinVal >= 1.0f)
		{
			_currentPos = _targetPos;
			scale = Vector3.one;
			_moveIcon = false;
			CameraManager.Get().SetShake(0.2f, 0.5f);
		}
		_myTrans.localPosition = _currentPos;
		_myTrans.localScale = scale;
	}
	
	public bool IsMove()
	{
		return _moveIcon;
	}
}
