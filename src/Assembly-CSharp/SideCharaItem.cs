/*
 * Fills one row of the reserve-character list from a CharaBehavior and passes its click on to the
 * owning PanelSideCharacter. SetSideCharacter reads the character's parameters to set the icon,
 * mana cost, HP bar, name, level, job plate and skill name. OnClickSelect hands the stored
 * character back to the parent.
 */
using UnityEngine;

public class SideCharaItem : MonoBehaviour
{
	public UITexture _charaIcon;

	public UISprite _manaIcon;

	public UILabel _manaLabel;

	public UIFilledSprite _hpGage;

	public UILabel _charaName;

	public UILabel _level;

	public UISprite _jobPanel;

	public UISprite _jobIcon;

	public UILabel _skillName;

	private PanelSideCharacter _panelSideChara;

	private CharaBehavior _charaBehavior;

	private string _charaIconName;

	private readonly string[] _manaIconName = new string[6]
	{
		"btl_gui_jem_blue_02",
		"btl_gui_jem_green_02",
		"btl_gui_jem_purple_02",
		"btl_gui_jem_red_02",
		"btl_gui_jem_yellow_02",
		"btl_gui_jem_s_empty"
	};

	/// <summary>
	/// The plate table and the icon table are both indexed by charaParameter.jobtype, so it must
	/// fall in 0..4.
	/// </summary>
	private readonly string[] _jobPanelTable = new string[5]
	{
		"main_gui_HelperJobPlate_Red",
		"main_gui_HelperJobPlate_Yellow",
		"main_gui_HelperJobPlate_Purple",
		"main_gui_HelperJobPlate_Green",
		"main_gui_HelperJobPlate_Blue"
	};

	private readonly string[] _jobIconTable = new string[5]
	{
		"main_gui_JobIcon00",
		"main_gui_JobIcon01",
		"main_gui_JobIcon02",
		"main_gui_JobIcon03",
		"main_gui_JobIcon04"
	};

	private void Awake()
	{
		_panelSideChara = null;
		_charaBehavior = null;
	}

	public void SetSideCharacter(PanelSideCharacter parent, CharaBehavior chara)
	{
		_panelSideChara = parent;
		_charaBehavior = chara;
		if (_charaBehavior == null)
		{
			// A missing character hides this row instead of filling it.
			DebugUtils.Assert(condition: false, "Character not found!\n");
			base.gameObject.SetActive(value: false);
			return;
		}
		_charaIcon.mainTexture = InterfaceManager.Get().GetCharaTexManager().GetIconTexture(chara._param.cid);
		_manaIcon.spriteName = _manaIconName[(int)Constants.GetJobMana(chara._param.jobType)];
		_manaLabel.text = "×　" + chara._param.skillCost;
		// The fill is current HP times the stored reciprocal of max HP: 300 × (1/600) = 0.5, a
		// half-filled bar.
		_hpGage.fillAmount = (float)_charaBehavior._param.hp * _charaBehavior._param.inv_hpMax;
		// Only the hero's name comes from elsewhere: the selected helper's name when it is a
		// helper, otherwise the player's hero name.
		if (_charaBehavior._param.cid != charaParameter.HERO_CID)
		{
			_charaName.text = _charaBehavior._param.dispName;
		}
		else if (chara._param.isHelper)
		{
			_charaName.text = DataManager.battle.selectedHelper.name;
		}
		else
		{
			_charaName.text = DataManager.user.player.heroName;
		}
		_level.text = _charaBehavior._param.lv.ToString();
		charaParameter charaParam = chara._param.getCharaParameter();
		_jobPanel.spriteName = _jobPanelTable[charaParam.jobtype];
		_jobIcon.spriteName = _jobIconTable[charaParam.jobtype];
		// Resizes the icon to the native size of the sprite just chosen.
		_jobIcon.MakePixelPerfect();
		_skillName.text = charaParam.skillname;
	}

	private void OnClickSelect()
	{
		_panelSideChara.SelectCharacter(_charaBehavior);
	}
}
