/*
 * Survives scene loads and, on Awake or when SwitchFont is called, sets each reference font's
 * replacement to the English or French font at the same index.
 */
using UnityEngine;

public class FontReplacer : MonoBehaviour 
{
			
	public UIFont[] FontReferenceAtlas;
	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
		SwitchFont();
	}	
	
	public void SwitchFont()
	{
		switch(Text.Language)
		{
		case Language.ENGLISH:
			for (int i = 0; i < FontReferenceAtlas.Length; i++)
			{
		        // English and French are indexed with the same i, so each must be at least as long
		        // as FontReferenceAtlas.
		        if (FontReferenceAtlas[i] != English[i])
		        {
		            FontReferenceAtlas[i].replacement = English[i];
		        }
			}
			break;
		
		case Language.FRENCH:
			for (int i = 0; i < FontReferenceAtlas.Length; i++)
			{
		        if (FontReferenceAtlas[i] != French[i])
		        {
		            FontReferenceAtlas[i].replacement = French[i];
		        }
			}
			break;
		}
	}
			
	public UIFont[] French;
	public UIFont[] English;
		
	
	
}
