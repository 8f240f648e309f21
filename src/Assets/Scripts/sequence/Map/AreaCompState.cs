/*
 * Sets the labels and toggles of an area status panel; each method touches only its own widgets,
 * so they can be called in any order.
 */
using UnityEngine;

public class AreaCompState : MonoBehaviour
{
	public UILabel		_txtCoverName;
	public UILabel		_txtVictoryPoint;
	public GameObject	_nullFeverInfo;
	public UILabel		_txtFeverType;
	public UILabel		_txtFeverTime;
	public GameObject	_btnInfo;

	public void Initialize( string coverName )
	{
		_txtCoverName.text = ( coverName != null ) ? coverName : string.Empty;
	}

	public void SetVictoryPoint( int point )
	{
		// Negative points are shown as 0; for example, -5 shows "0".
		_txtVictoryPoint.text = ( point < 0 ) ? "0" : point.ToString();
	}

	public void SetFeverInfo( FeverType type, string timeLeft )
	{
		_nullFeverInfo.SetActive( true );
		// Only GreatFever has its own text; None and Fever both show the normal fever text.
		_txtFeverType.text = ( type == FeverType.GreatFever ) ? Text.Get( "Fever_Great" ) : Text.Get( "Fever_Normal" );
		_txtFeverTime.text = timeLeft;
	}

	public void HideFeverInfo()
	{
		_nullFeverInfo.SetActive( false );
	}

	public void HideInfoButton( bool hide )
	{
		_btnInfo.SetActive( ! hide );
	}
}
