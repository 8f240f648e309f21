/*
 * Handles the idle state. Entry sets Wait; Execute returns true to leave it when the character is
 * dead, still has a live enemy target, can take its sub target, or is a MASTER sent back toward
 * _returnTarget. Otherwise it faces the default direction and, for attack or shield MASTERs,
 * chases the character that damaged them.
 */
using UnityEngine;

public class bhWait : baseBehavior
{
	public bhWait( CharaBehavior chr ) : base(chr)
	{
		mode = eBehaviorMode.Wait;
	}

	public override bool CheckEntry()
	{
		_chara.SetState( eCharaState.Wait );
		return true;
	}

	public override bool Execute()
	{
		if ( !_chara.IsAlive() ) {
			return true;
		}
		// A dead attack target is dropped, and the return timer restarts.
		if ( _chara._attackTarget != null && !_chara._attackTarget.IsAlive() ) {
			_chara._attackTarget = null;
			_chara.ResetReturnTime();
		}
		
		if ( _chara.GetNearEnemy() == null && !_chara._isMoveReq ) {
			if ( _chara._enemyTarget != null && _chara._enemyTarget.IsAlive() ) {
				return true;
			}
			// The sub target is promoted only when there is no main target.
			if ( _chara._enemyTarget == null && _chara._enemyTargetSub != null ) {
				_chara._enemyTarget = _chara._enemyTargetSub;
				return true;
			}
			// 帰還移動指定値以上離れてmasterなら帰還
			if ( _battleManager.GetBattleTime() > _chara._returnTime
				&& _chara._type == eCharaType.MASTER ) {
				float diff = ( _chara._returnTarget - _chara._transform.position ).magnitude;
				if ( diff > Constants.POSITION_DIFF_RETURN ) {
					_chara.RequestMoveTarget( _chara._returnTarget, false, false);
					return true;
				}
			}
			_chara._charaMat.SetDirection( _chara._type );
		}

		if ( _chara._type == eCharaType.MASTER ) {
			// ターゲットが前衛の可能性が出てきたため追跡
			if ( _chara._damagedTarget != null && _chara._damagedTarget.IsAlive() && !_chara._isMoveReq ) {
				if ( _chara._enemyTarget == null && _chara._enemyTargetSub == null && _chara.GetNearEnemy() == null ) {
					// アタッカー、ガード限定
					if ( _chara._param.jobType == JOB_TYPE.ATTACK || _chara._param.jobType == JOB_TYPE.SHIELD ) {
						// The chase is requested, yet false is still returned, so waiting
						// continues this step.
						_chara.RequestEnemyTarget( _chara._damagedTarget, false, false);
					}
				}
			}
		}
		return false;
	}
}
