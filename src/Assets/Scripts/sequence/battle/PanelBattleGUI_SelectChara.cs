/*
 * Character selection slot in the battle GUI: Select hands its assigned character to the
 * registered callback when one is set, and setTexture swaps the displayed texture.
 */
using UnityEngine;

public class PanelBattleGUI_SelectChara : MonoBehaviour {
	public delegate void lamda_callback_func( CharaBehavior select_chara );
	public lamda_callback_func _lamdaCallback;

	public CharaBehavior	_selectChara;
	public UITexture _uiTexture;
	public StatusGage _statusGage;

	public void Select()
	{
		if( _lamdaCallback != null ) {
			_lamdaCallback( _selectChara );
		}
	}
	public void setTexture( Texture2D tex )
	{
		_uiTexture.mainTexture = tex;
	}	
}
