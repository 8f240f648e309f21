/*
 * Moves a character to another lane that holds opponents when its own lane has none. Berserk
 * characters instead march down their lane to column groundWidth. Friends only use this under auto
 * play. CheckEntry counts living, active, visible opponents per lane and marks lanes where another
 * living ally shares the character's column. It then tries one lane from GetRandomLine and walks
 * there only if that lane has opponents and no such ally. Execute walks to the target and, on
 * arrival, pins the move and return targets and clears the move request.
 */
using UnityEngine;
using System.Collections.Generic;
using chUtils;

public class bhSearchLine : baseBehavior
{
    public bhSearchLine( CharaBehavior chr ) : base( chr )
    {
        mode = eBehaviorMode.SearchLine;
    }

    public override bool CheckEntry()
    {
        if (_battleManager.GetBattleTime() < _chara._walkTime)
        {
            return false;
        }

        if (_chara._isCounterReq)
        {
            return false;
        }

        if (_chara.isParachuting())
        {
            return false;
        }

        if (_chara._isMoveReq)
        {
            return false;
        }

        if (_chara.GetState() == eCharaState.Attack)
        {
            return false;
        }

        if ( _chara._type == eCharaType.FRIEND && _battleManager.IsAutoPlay() == false )
        {
            return false;
        }

        if (!_chara._berserk)
        {
            // 画面表示しているチャラの処理
            int[] nNumArray = new int[GroundManager.groundDepth];
            // Lanes where another living ally stands in the same column.
            bool[] bNGLineArray = new bool[GroundManager.groundDepth];
            for(int i = 0; i < 3; ++i)
            {
                bNGLineArray[i] = false;
            }

            int nCurrentLineX = _chara.GroundX();
            int nLineZ = _chara.GroundZ();
            eCharaType findType = _chara._type == eCharaType.FRIEND ? eCharaType.ENEMY : eCharaType.FRIEND;

            List<CharaBehavior> charaList = _battleManager.GetAllCharaList();
            charaList.ForEach(delegate( CharaBehavior chr )
            {
                // 自分がいるラインを調べる
                if (chr._type == findType)
                {
                    if (chr._isActive && chr._isVisible && chr.IsAlive())
                    {
                        ++nNumArray[chr.GroundZ()];
                    }
                }
                else
                {
                    if (_chara == chr)
                    {
                        // Skipping itself keeps the character's own lane from being marked as
                        // blocked.
                        return;
                    }

                    if (chr.IsAlive() && chr.GroundX() == nCurrentLineX)
                    {
                        bNGLineArray[chr.GroundZ()] = true;
                    }
                }
            });

            // The character stays when its own lane already has opponents.
            if (nLineZ < GroundManager.groundDepth && nNumArray[nLineZ] > 0)
            {
                return false;
            }

            // Only one random candidate is tried; if it fails, this call makes no move.
            int nRandLine = GroundManager.GetRandomLine( nLineZ, 2 );
            if (nNumArray[nRandLine] != 0 && !bNGLineArray[nRandLine])
            {
                // 移動先を決めて歩かせる
                _chara._moveTarget = GroundManager.GetPos( _chara.GroundX(), nRandLine );
                _chara.SetState( eCharaState.Walk );
                // While set, the entry checks that test _isMoveReq, including this one, refuse
                // until Execute clears it.
                _chara._isMoveReq = true;
                return true;
            }
        }
        else
        {
            if (_chara.GetNearEnemy() != null)
            {
                return false;
            }

            if (_chara.GroundX() < GroundManager.groundWidth)
            {
                // A berserk character with no adjacent enemy walks its lane to column groundWidth
                // and makes that its return point.
                Vector3 end = GroundManager.GetPos( GroundManager.groundWidth, _chara.GroundZ() );
                _chara._moveTarget = end;
                _chara._returnTarget = end;
                _chara.SetState( eCharaState.Walk );
                return true;
            }
        }
        return false;
    }

    public override bool Execute()
    {
        // On arrival the targets are pinned to the current position and the request is cleared so
        // other behaviors can enter.
        if ( _chara.MoveTo( _chara._moveTarget ) < Constants.POSITION_DIFF_THRES )
        {
            // 移動終了
            _chara._moveTarget = _chara._transform.position;
            _chara._returnTarget = _chara._transform.position;
            _chara._isMoveReq = false;
            return true;
        }

        return false;
    }
}
