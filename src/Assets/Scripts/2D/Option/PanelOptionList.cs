/*
 * Forwards option list button clicks, with a touch sound, by SendMessage to the object given to
 * Initialize, which must be called before any click.
 */
using UnityEngine;

public class PanelOptionList : MonoBehaviour {
	
	private GameObject rootObject;
	
	public void Initialize( GameObject menuObject ) {
		rootObject = menuObject;
	}

	void OnClickChangeName () {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		rootObject.SendMessage("SetChangeName");
	}
	
	void OnClickSettings () {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		rootObject.SendMessage("SetSoundSetting");
	}
	
	void OnClickTransfer () {
		
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		rootObject.SendMessage("SetIssueID");
	}
	
}
