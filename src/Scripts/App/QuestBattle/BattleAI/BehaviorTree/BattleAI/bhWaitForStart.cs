/*
 * Behavior that holds a character in Wait until the battle sequence reaches Battle: CheckEntry
 * enters while it has not, and Execute finishes once it has.
 */
using UnityEngine;
/// <summary>
/// Action: バトル開始待ち
/// </summary>
public class bhWaitForStart : baseBehavior
{

	public bhWaitForStart(CharaBehavior chr) : base(chr)
	{
	}

	public override bool CheckEntry()
	{
		bool ret = _battleManager.GetBattleSequence() == BattleManager.eBattleSeq.Battle;
		if(!ret)
		{
			_chara.SetState(eCharaState.Wait);
		}
		return !ret;
	}

	public override bool Execute()
	{
		return _battleManager.GetBattleSequence() == BattleManager.eBattleSeq.Battle;
	}
}
