/*
 * Holds inspector references for a debug panel's two text inputs, their labels, OK and close
 * buttons, result label, quest menu and tweener, plus the cheat mode currently selected.
 */
using UnityEngine;

public class PanelDebugMenu : MonoBehaviour
{
	public UIInput _input1;
	public UIInput _input2;
	
	public UILabel _input1Label;
	public UILabel _input2Label;
	
	public UIButton _btnOk;
	public UIButton _btnClose;
	
	public UILabel _ResultOutput;

	public GameObject _questMenu;
	public UITweener _panelTweener;

	private enum CheatType
	{
		none = 0,
		FinishQuest,
		UnlockMap,
		UnlockQuest,
		SetRank
	}

	private CheatType currentType;
}
