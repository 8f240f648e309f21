/*
 * Runs a retreat: the character walks facing away from its default side with a slow applied and
 * any stop lifted. It moves 5 units per second, +x for MASTER and -x for others, and never
 * finishes.
 */
using UnityEngine;

public class exRunAway : baseBehavior
{
	Vector3	_startPosition;
	Vector3	_targetPosition;

	public exRunAway( CharaBehavior chr ) : base(chr)
	{
		mode			= eBehaviorMode.exRunAway;

		_chara.SetState( eCharaState.Walk );
		_chara._charaMat.SetDirection( _chara._type == eCharaType.MASTER ? eCharaType.ENEMY : eCharaType.MASTER );

		_chara._charaStatus.SetSlow( 3f, 0f, 0, true );
        if (_chara._charaStatus.isStop())
        {
            _chara._charaStatus.SetStop(0f, 0, true);
        }
	}
	
	public override bool Execute()
	{
		float dir = _chara._type == eCharaType.MASTER ? 1f : -1f;

		// なんかよくわからんが自分の向いてる方向に移動するっぽい
		_chara._transform.Translate( new Vector3( 5f * BattleManager.GetDeltaTime() * dir, 0f, 0f ) );

		return false;
	}
}
