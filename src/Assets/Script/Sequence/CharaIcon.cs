/*
 * Shows the map character. SetCharacter places and shows it, turning the sprite toward the move
 * when moving is true. From AnimateCharacter until StopCharacter, which returns to frame 0, Update
 * alternates two walking frames every _animInterval seconds. The sprite name comes from type and
 * frame: Hero on frame 1 is map_chara_00_01.
 */
using UnityEngine;

// The player's character walking on the area map.
public class CharaIcon : MonoBehaviour
{
	// area data gives it as a number (daAreaInfo.chara)
	public enum CharaType
	{
		Hero = 0,
		Max,
	}

	public UISprite		_sprChara;
	public float		_animInterval = 0.2f;

	private CharaType	_charaType = CharaType.Hero;
	private int			_direction = 1;		// 1: right, -1: left
	private bool		_isAnimating;
	private int			_frame;
	private float		_counter;
	private Vector3		_lastPos;

	public void SetCharacter( CharaType type, Vector3 pos )
	{
		SetCharacter( type, pos, false );
	}

	// moving: turns the character to the direction of the move
	public void SetCharacter( CharaType type, Vector3 pos, bool moving )
	{
		_charaType = type;
		gameObject.SetActive( true );
		// Only a change in x turns the character, so a purely vertical move keeps the last facing.
		// _lastPos starts at the origin, so the first moving call compares against (0, 0, 0).
		if( moving && pos.x != _lastPos.x ) {
			SetCharaDirection( ( pos.x > _lastPos.x ) ? 1 : -1 );
		}
		transform.localPosition = pos;
		_lastPos = pos;
		UpdateSprite();
	}

	public void SetCharaDirection( int direction )
	{
		_direction = ( direction < 0 ) ? -1 : 1;
		Vector3 scale = _sprChara.transform.localScale;
		scale.x = Mathf.Abs( scale.x ) * _direction;
		_sprChara.transform.localScale = scale;
	}

	public void AnimateCharacter()
	{
		_isAnimating = true;
		_counter = 0f;
	}

	public void StopCharacter()
	{
		_isAnimating = false;
		_frame = 0;
		UpdateSprite();
	}

	void Update()
	{
		if( ! _isAnimating ) {
			return;
		}
		_counter += Time.deltaTime;
		if( _counter >= _animInterval ) {
			_counter -= _animInterval;
			_frame = ( _frame + 1 ) % 2;
			UpdateSprite();
		}
	}

	private void UpdateSprite()
	{
		_sprChara.spriteName = string.Format( "map_chara_{0:D2}_{1:D2}", (int)_charaType, _frame );
	}
}
