/*
 * Sends a character toward the weakest opponent, meaning the active, visible, living one with the
 * lowest hp. Berserk characters instead march down their own lane. Before walking, CheckEntry
 * decides what to do. Long-range types only switch to the weak opponent's lane, other types head
 * for its cell, and berserk ones with no adjacent enemy go to column groundWidth. For
 * non-long-range types, Execute chases the chosen opponent's live position and searches again when
 * the timer runs out or the target is gone. It finishes when it reaches the target or finds none.
 */
using UnityEngine;
using System.Collections.Generic;
using chUtils;

public class bhMoveWeak : baseBehavior
{
    /// <summary>
    /// Opponent being chased; cleared on arrival or when no candidate exists.
    /// </summary>
    CharaBehavior m_weakChara;
    /// <summary>
    /// Seconds until the next search, counted down by the battle delta time.
    /// </summary>
    float         m_ResearchTime = 0.0f;

    public bhMoveWeak(CharaBehavior chr) : base(chr)
    {
        mode = eBehaviorMode.MoveWeak;
    }

    public void ClearBaseBehavior()
    {
        m_weakChara = null;
        base.ClearBaseBehavior();
    }

    /// <summary>
    /// Linear scan that keeps the lowest hp; the strict comparison keeps the earlier of equal
    /// values, so hp 30, 20, 20 yields the first 20.
    /// </summary>
    CharaBehavior searchWeakChara()
    {
        CharaBehavior weakChara = null;
        int weakLife = 0;

        // Searches the opposite side of the character's own type.
        eCharaType findCharaType = eCharaType.FRIEND;
        if (_chara._type == eCharaType.FRIEND)
        {
            findCharaType = eCharaType.ENEMY;
        }

        List<CharaBehavior> charaList = _battleManager.GetAllCharaList( findCharaType );
        charaList.ForEach(delegate( CharaBehavior chr )
        {
            if (chr != null && chr._isActive && chr._isVisible && chr.IsAlive())
            {
                if (weakChara == null || weakLife > chr._param.hp)
                {
                    weakChara = chr;
                    weakLife = chr._param.hp;
                }
            };
        });

        return weakChara;
    }

    public override bool CheckEntry()
    {
        if (_battleManager.GetBattleTime() < _chara._walkTime)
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

        if (!_chara._berserk)
        {
            if ( _chara._param.battleType != BATTLE_TYPE.LONG_ATTACK )
            {
                CharaBehavior weak = searchWeakChara();
                if (weak != null)
                {
                    m_weakChara = weak;
                    // The first chase gets 3 seconds before searching again; later switches get 1
                    // second.
                    m_ResearchTime = 3.0f;
                    // The stored target is the centre of the opponent's cell at this moment, while
                    // Execute follows the opponent's actual position.
                    _chara._moveTarget = GroundManager.GetPos( m_weakChara.GroundX(), m_weakChara.GroundZ() );
                    _chara.SetState( eCharaState.Walk );
                    return true;
                }
            }
            else
            {
                CharaBehavior weak = searchWeakChara();
                if (weak && weak.GroundZ() != _chara.GroundZ())
                {
                    // Keeps its own column and only changes lane; no entry when already in the
                    // weak opponent's lane.
                    _chara._moveTarget = GroundManager.GetPos( _chara.GroundX(), weak.GroundZ() );
                    _chara.SetState( eCharaState.Walk );
                    return true;
                }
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
                // With no adjacent enemy, the berserk character walks its lane to column
                // groundWidth and makes that its return point too.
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
        if ( _chara.IsAlive() == false)
        {
            return true;
        }

        if (_chara._param.battleType == BATTLE_TYPE.LONG_ATTACK)
        {
            if ( _chara.MoveTo( _chara._moveTarget ) < Constants.POSITION_DIFF_THRES )
            {
                // Long-range characters stop where they end up and pin both move and return
                // targets there.
                _chara._moveTarget = _chara._transform.position;
                _chara._returnTarget = _chara._transform.position;
                return true;
            }
        }
        else
        {
            bool is_research = false;
            this.m_ResearchTime -= BattleManager.GetDeltaTime();
            if (m_ResearchTime <= 0)
            {
                is_research = true;
            }

            if (m_weakChara == null || !m_weakChara.IsAlive())
            {
                is_research = true;
            }

            if (is_research)
            {
                CharaBehavior weak = searchWeakChara();
                // Finding the same opponent again does not restart the timer, so it stays at or
                // below zero and the search repeats each call until another opponent is chosen.
                if (weak != null && this.m_weakChara != weak)
                {
                    m_weakChara = weak;
                    _chara._moveTarget = GroundManager.GetPos( m_weakChara.GroundX(), m_weakChara.GroundZ() );
                    _chara.SetState( eCharaState.Walk );
                    this.m_ResearchTime = 1.0f;
                }
            }

            if (m_weakChara != null)
            {
                Vector3 target = m_weakChara._transform.position;
                // The chase follows the opponent's live position, not the cell centre stored as
                // the move target.
                if ( _chara.MoveTo( target ) < Constants.POSITION_DIFF_THRES )
                {
                    _chara._moveTarget = _chara._transform.position;
                    _chara._returnTarget = _chara._transform.position;
                    m_weakChara = null;
                    return true;
                }
            }
            else
            {
                m_weakChara = null;
                // No opponent is left, so the behavior ends.
                return true;
            }
        }

        return false;
    }
}
