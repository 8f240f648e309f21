/*
 * Fills a character's level-up panel from one CharaResultInfo, showing previous and current level,
 * attack and HP. It records characters that opened a new quest in a static list that outlives the
 * panel. SetLevelUpInfo ends by calling StartShowing from the base class.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelLvUpChara : PanelLvUpBase
{
	// characters whose level-up opened a new character quest (shown later on the map)
	public static List<CharaResultInfo> _newQuestCharaList = new List<CharaResultInfo>();

	public GameObject	_nullInfoPanel;
	public UITexture	_texChara;
	public UILabel		_txtLvPrev;
	public UILabel		_txtLvNow;
	public UILabel		_txtMaxLv;
	public UILabel		_txtAtk;
	public UILabel		_txtHp;
	public UILabel		_txtNewQuest;

	public void SetLevelUpInfo( CharaResultInfo info )
	{
		_nullInfoPanel.SetActive( true );
		_txtLvPrev.text = info.prev.lv.ToString();
		_txtLvNow.text = info.now.lv.ToString();
		_txtMaxLv.text = info.now.maxlv.ToString();
		_txtAtk.text = info.prev.atk + " > " + info.now.atk;
		_txtHp.text = info.prev.hp + " > " + info.now.hp;

		if( info.newOpenedQuest != null ) {
			_txtNewQuest.gameObject.SetActive( true );
			_txtNewQuest.text = Text.Get( "PanelLvUpChara_NewQuest" );
			// The check keeps a repeated call with the same info from being listed twice. Nothing
			// in this class ever clears the list.
			if( ! _newQuestCharaList.Contains( info ) ) {
				_newQuestCharaList.Add( info );
			}
		}
		else {
			_txtNewQuest.gameObject.SetActive( false );
		}

		if( info.charaTex != null ) {
			SetCharaTex( info.charaTex );
		}

		StartShowing();
	}

	public void SetCharaTex( Texture tex )
	{
		_texChara.mainTexture = tex;
		_texChara.gameObject.SetActive( tex != null );
	}

	public void HideInfoPanel()
	{
		_nullInfoPanel.SetActive( false );
	}
}
