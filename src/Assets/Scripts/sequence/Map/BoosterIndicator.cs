/*
 * Shows or hides a single indicator object on request.
 */
using UnityEngine;

public class BoosterIndicator : MonoBehaviour
{
	public GameObject	_nullIndicator;

	public void Show( bool show )
	{
		_nullIndicator.SetActive( show );
	}
}
