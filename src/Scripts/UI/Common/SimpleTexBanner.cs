/*
 * Fills a banner with an optional texture from Resources and optional text, hiding whichever part
 * is missing; path and file name join with one slash, e.g. "Banner/" and "top" give "Banner/top".
 */
using UnityEngine;

public class SimpleTexBanner : MonoBehaviour
{
	public UITexture	_texBanner;
	public UILabel		_txtBanner;

	public void Initialize( string path, string fileName, string text )
	{
		string texPath = fileName;
		if( ! string.IsNullOrEmpty( path ) ) {
			texPath = path.TrimEnd( '/' ) + "/" + fileName;
		}

		Texture2D tex = null;
		if( ! string.IsNullOrEmpty( fileName ) ) {
			tex = Resources.Load( texPath ) as Texture2D;
		}
		_texBanner.mainTexture = tex;
		_texBanner.gameObject.SetActive( tex != null );

		if( string.IsNullOrEmpty( text ) ) {
			_txtBanner.text = string.Empty;
			_txtBanner.gameObject.SetActive( false );
		}
		else {
			_txtBanner.text = text;
			_txtBanner.gameObject.SetActive( true );
		}
	}
}
