/*
 * Handles the result pose: Wait on a time-up, Win otherwise. Each Execute moves 30% of the
 * remaining distance toward the target, for example 10 then 7 then 4.9, and it never finishes.
 */
using UnityEngine;

public class exResult : baseBehavior
{
    Vector3	_startPosition;
    Vector3	_targetPosition;

    public exResult( CharaBehavior chr ) : base(chr)
    {
        mode			= eBehaviorMode.exResult;

        _startPosition = _chara._transform.position;
		_targetPosition = _startPosition;
        
        if ( _battleManager.IsTimeUp() ) {
            _chara.SetState( eCharaState.Wait );
        } else {
            _chara.SetState( eCharaState.Win );
        }

		_chara._charaMat.SetDirection( _chara._type );
    }

	public void SetTargetPosition( Vector3 pos )
	{
		_targetPosition = pos;
	}
	
	public override bool Execute()
    {
		// とりあえず前の人を追いかける
        Vector3 pos = _chara._transform.position;
		pos += ( _targetPosition - pos ) * 0.3f;
        _chara._transform.position = pos;

        return false;
    }
}
