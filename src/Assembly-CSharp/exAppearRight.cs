/*
 * Runs an entrance move: the constructor places the character at an x offset from its spot, and
 * Execute slides it back. A larger z moves the start left and shortens the time; for example, z =
 * 1 with the defaults starts 0.65 to the right and lasts 0.38 s.
 */
using UnityEngine;

public class exAppearRight : baseBehavior
{
	Vector3	_startPosition;
	Vector3	_targetPosition;
	float	_appearTime;
	float	_appearTimeMax;

	public exAppearRight( CharaBehavior chr ) : base(chr)
	{
		mode			= eBehaviorMode.exAppearRight;
		_targetPosition	= _chara._transform.position;

		float			appears_x = 0.75f;		// ソース設定値
		float			appears_speed = 0.48f;	// ソース設定値

		// ＰＶＰ敵モブ
		if ( PVPEnemyManager.Get() != null ) {
			appears_speed = 1.3f;	//登場速度
			if ( _chara._type == eCharaType.ENEMY ) {
				appears_x = -2.0f;	//星6開始座標
			} else {
				appears_x = 2.0f;	//星6開始座標
			}
		}

		_startPosition	= new Vector3( _targetPosition.x + appears_x - 0.1f * _targetPosition.z, _targetPosition.y, _targetPosition.z );
		_appearTimeMax	= _appearTime = appears_speed - 0.1f * _targetPosition.z;

		_chara._transform.position = _startPosition;
		_chara.SetState( eCharaState.Walk );
	}

	public override bool Execute()
	{
		_appearTime -= BattleManager.GetDeltaTime();
		// rate falls from 1 to 0 and is clamped, and reaching 0 ends the behaviour.
		float rate = Mathf.Max( _appearTime / _appearTimeMax, 0f );
		
		Vector3 pos = _startPosition * rate + _targetPosition * ( 1f - rate );
		_chara._transform.position = pos;
		
		return rate <= 0f;
	}
}
