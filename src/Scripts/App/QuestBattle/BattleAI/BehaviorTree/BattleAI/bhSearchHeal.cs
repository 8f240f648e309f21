/*
 * Behavior-tree action that moves a healer to a nearby grid cell where its heal radius covers more
 * allies than at its current spot. CheckEntry does the whole search. It counts allies in range
 * now, turns toward the nearest enemy when there is no other ally, and marks lanes that hold
 * long-range enemies. It then scans cells up to two columns either side across lanes -1 to 1,
 * skipping cells near enemies or taken by allies. On finding a better cell it writes _moveTarget,
 * sets Walk and raises _isMoveReq. Execute walks there and clears those fields on arrival.
 */
using UnityEngine;
using System.Collections.Generic;

public class bhSearchHeal : baseBehavior
{
	public bhSearchHeal(CharaBehavior chr) : base(chr)
	{
		mode = eBehaviorMode.SearchHeal;
	}

	public override bool CheckEntry()
	{
		// Under manual play a player character never enters this behavior.
		if(_chara._type == eCharaType.PLAYER && !BattleManager.Get().IsAutoPlay())
		{
			return false;
		}

		BattleParam.sHealerParam healerParam = _chara._param.getHealerParam();
		// The ally list can contain this character itself, which is why the counting loops skip
		// _chara.
		List<CharaBehavior> allyList = _battleManager.GetMemberList(_chara._type, true, false, true, false);
		List<CharaBehavior> enemyList = _battleManager.GetMemberList(_chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER, true, false, true, false);

		// ヒール回復範囲こ２乗
		float healRadSq = healerParam._healRadius * healerParam._healRadius;

		// moveTarget stays at the current position unless a candidate cell beats the current
		// count.
		Vector3 moveTarget = _chara._transform.position;
		int maxCount = 0;
		int oldCount = -1;

		int oldGrouX = _chara.GroundX();
		int oldGrouY = _chara.GroundZ();
		// 現在位置から周り回復できるキャラクター数を計算する
		foreach(var character in allyList )
		{
			if(character != _chara)
			{
				Vector3 vec = character.transform.position - moveTarget;
				if(vec.sqrMagnitude <= healRadSq)
				{
					maxCount++;
				}
			}
		}
		// oldCount keeps the count at the current spot so the final check can tell whether any
		// cell improved on it; e.g. 2 allies in range here and a cell reaching 3 makes maxCount 3
		// and starts a move.
		oldCount = maxCount;
		// 自分以外の味方がいない場合は敵に近づく
		if((allyList.Count == 1 && maxCount == 0))
		{
			// 疎回復先には攻撃を受けないエリアに行く
			float minDist = float.PositiveInfinity;
			CharaBehavior target = null;
			foreach(var enemy in enemyList)
			{
				Vector3 vec = enemy.transform.position - _chara.transform.position;
				//*****最近遠距離攻撃Charaいるだったら停止
				float sqrDist = vec.sqrMagnitude;
				// Any enemy this close ends the check without moving.
				if(sqrDist <= _charaBattleParam.attackRadius)
				{
					return false;
				}

				if(sqrDist < minDist)
				{
					minDist = sqrDist;
					target = enemy;
				}
			}

			// With no ally to heal, the nearest enemy becomes the character's target, and the
			// behavior still reports false so it does not run.
			if(target != null)
			{
				_chara.RequestEnemyTarget(target, false, false);
				return false;
			}
			return false;
		}


		// ********** 長距離攻撃Lineチェック ********** //
		int longFlag = 0;
		bool hitShield = false;
		bool hitTank = false;
		// 周辺Gridを判定して(x, y)-zLineにいれば長距離攻撃LineをflagにたてX以外を埋める
		for ( int lane = -1; lane <= 1; lane++ )
		{
			foreach( var enemy in enemyList )
			{
				if( enemy._param.battleType == BATTLE_TYPE.LONG_ATTACK && enemy.GroundZ() == lane )
				{
					// Lanes -1, 0 and 1 map to bits 0, 1 and 2, and one long-range enemy per lane
					// is enough, hence the break; e.g. long attackers in lanes -1 and 1 give
					// longFlag 0b101 = 5.
					longFlag |= ( 1 << ((lane + 1) & 31) );
					break;
				}

			}
		}
		// ***** 敵が長距離攻撃Character全員全然Line違うなら Xいれる
		hitShield = (longFlag) == 0x07;
		if(!hitShield && hitTank)
		{
			maxCount = -1;
		}

		// 全体回復するCharacterの移動候補地点探索
		for ( int diffGridPosX = -2; diffGridPosX <= 2; diffGridPosX++ )
		{
			for ( int diffGridPosZ = -1; diffGridPosZ <= 1; diffGridPosZ++ )
			{
				if ( diffGridPosX == 0 && diffGridPosZ == 0 )
				{
					continue;
				}
				int checkGridPosX = oldGrouX + diffGridPosX;
				// The lane index is absolute, not an offset from the current lane, so the three
				// rows scanned are lanes -1 to 1 in each nearby column.
				int checkGridPosZ = diffGridPosZ;
				Vector3 checkPosition = GroundManager.GetPos( checkGridPosX, checkGridPosZ );
				bool isMoveableTarget = false;
				bool isInLongLine = false;

				// チェック予定地点に他のキャラがいないかチェック
				foreach ( CharaBehavior character in enemyList )
				{
					float sqrSquareLength = 3.2399998f;
					// A cell is rejected when any enemy stands on it or is heading to it, measured
					// as squared distance under this threshold.
					if ((character.transform.position - checkPosition).sqrMagnitude
						< sqrSquareLength
						|| (character._moveTarget - checkPosition).sqrMagnitude
						< sqrSquareLength)
					{
						isMoveableTarget = true;
						break;
					}

					// This is the candidate lane's bit, using the same mapping as longFlag.
					int dummy = 1 << (diffGridPosZ + 1);
					if(!hitShield && (longFlag & dummy) != 0)
					{
						isInLongLine = true;
					}
				}
				if(isMoveableTarget || isInLongLine)
				{
					continue;
				}

				// 予定地点の回復できるキャラクター数をカウント。多く回復される地点があったならそちらへ移動
				int chackCnt = 0;
				bool isAlly = false;

				foreach ( CharaBehavior ally in allyList )
				{
					// A cell is skipped when an ally already stands on it or has it as its exact
					// _moveTarget.
					if((ally.GroundX() == checkGridPosX && ally.GroundZ() == checkGridPosZ) || ally._moveTarget == checkPosition)
					{
						isAlly = true;
						break;
					}

					if ( ally != _chara )
					{
						if((ally.transform.position - checkPosition).sqrMagnitude <= healRadSq)
						{
							chackCnt++;
						}
					}
				}
				if(isAlly)
				{
					continue;
				}

				// The comparison is strictly greater, so ties keep the first cell found in scan
				// order, which is the leftmost column and the lowest lane.
				if ( chackCnt > maxCount )
				{
					moveTarget = checkPosition;
					maxCount = chackCnt;
				}
			}
		}
		if(oldCount==maxCount)
		{
			return false;
		}
		_chara._moveTarget = moveTarget;
		_chara.SetState(eCharaState.Walk);

		_chara._isMoveReq = true;
		return true;
	}

	public override bool Execute()
	{
		// Once within the arrival threshold, the move and return targets are reset to where the
		// character stopped and the move request is cleared; returning true marks arrival, while
		// false keeps it walking.
		if ( _chara.MoveTo( _chara._moveTarget, false ) < Constants.POSITION_DIFF_THRES ) {
			_chara._moveTarget = _chara._transform.position;
			_chara._returnTarget = _chara._transform.position;
			_chara._isMoveReq = false;
			return true;
		}
		return false;
	}
}
