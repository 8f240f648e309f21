/*
 * Static helpers: a screen-ratio test, a fixed HD flag, setting the data provider's hosts by
 * language, and a texture-loading coroutine.
 */
using System.Collections;
using UnityEngine;

public class Utility
{
	
	public Utility ()
    {
	}
	
	
	public static bool CheckForIPAD()
    {
          float ratio = (float)Screen.width / (float)Screen.height;
	   
		// Only ratios strictly between 1.3 and 1.5 pass: 1024x768 gives 1.333 and passes, 1136x640
		// gives 1.775 and fails.
		return ratio > 1.3f && ratio < 1.5f;

    }
	
	public static bool CheckForHD()
    {
		return false;
    }
	
	//Forces all web packets to go the server set (en/fr)
	public static void CheckURL()
	{
		string url = "http://webapp.example";
		string sslUrl = "https://webapp.example";
		if (Text.Language == Language.ENGLISH)
		{
			url += "/en";
			sslUrl += "/en";
		}
		else if (Text.Language == Language.FRENCH)
		{
			url += "/fr";
			sslUrl += "/fr";
		}
		DataManager.accessor.provider.ServerHost = url;
		DataManager.accessor.provider.SSLServerHost = sslUrl;
	}
	
	
	public static IEnumerator DownloadTexture(string textureName, UITexture UITex)
	{
		Texture2D tex = null;
		
		// Polls once per frame with no limit until the asset bundle manager returns a Texture2D.
		while (tex == null)
		{
			tex = AssetBundleManager.Get().GetObject(typeof(Texture2D),textureName) as Texture2D;
			yield return new WaitForEndOfFrame();
		}
		
		UITex.mainTexture = tex;
	}

    
}
