/*
 * On Start, activates only the animation object whose index equals Text.Language.
 */
using UnityEngine;

public class PanelDefeatBonus : MonoBehaviour 
{
	
	public GameObject[] animObj;

	void Start () 
	{	
		
		for (int i = 0; i < animObj.Length; i++)
			animObj[i].SetActive(false);
		animObj[(int)Text.Language].SetActive(true);
	}
	
}
