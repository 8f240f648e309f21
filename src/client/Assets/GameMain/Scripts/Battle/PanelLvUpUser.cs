/*
 * Fills the user level-up panel with the earning's before and after level, stamina, cost and
 * friend limit, then starts the base panel's showing.
 */
using UnityEngine;

public class PanelLvUpUser : PanelLvUpBase
{
	public UILabel		_txtLvPrev;
	public UILabel		_txtLvNow;
	public UILabel		_txtStamina;
	public UILabel		_txtCost;
	public UILabel		_txtFriendMax;

	public void SetLevelUpInfo( daBattleEarning earning )
	{
		_txtLvPrev.text = earning.prevLv.ToString();
		_txtLvNow.text = earning.nowLv.ToString();
		_txtStamina.text = earning.prevStamina + " > " + earning.nowStamina;
		_txtCost.text = earning.prevCost + " > " + earning.nowCost;
		_txtFriendMax.text = earning.prevFriendMax + " > " + earning.nowFriendMax;

		StartShowing();
	}
}
