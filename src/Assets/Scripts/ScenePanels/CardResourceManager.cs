using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Card icon textures of a list screen, loaded from the Card_Icon bundles and released by depth.
/// </summary>
public class CardResourceManager : MonoBehaviour
{
	// Depth of the textures: UnloadResouces(depth) releases every texture at that depth or deeper
	public enum RESOURCE_DEPTH
	{
		System = 0,
	}

	private const string IconBundlePath = "Bundle/Card_Icon";
	// Depth of the icons loaded by the lists
	private const int ListDepth = 100;

	private Dictionary<string, int> _textures = new Dictionary<string, int>();
	private Texture2D _dummyIcon = null;

	// True when the texture is loaded or being loaded
	public bool IsExist( string texName )
	{
		return _textures.ContainsKey( texName );
	}

	public void LoadIconTexture( string texName )
	{
		if( !_textures.ContainsKey( texName ) ) {
			_textures[ texName ] = ListDepth;
		}
		AssetBundleManager.Get().LoadRequest( typeof( Texture2D ), IconBundlePath, texName );
	}

	// The texture, or null while it loads (asks for it when nobody did)
	public Texture2D GetTexture( string texName )
	{
		Texture2D tex = AssetBundleManager.Get().GetObject( typeof( Texture2D ), texName, IconBundlePath ) as Texture2D;
		if( tex == null && !IsExist( texName ) ) {
			LoadIconTexture( texName );
		}
		return tex;
	}

	// Empty icon shown while the real one loads
	public Texture2D GetDummyIconTex()
	{
		if( _dummyIcon == null ) {
			string path = ( Text.Language == Language.FRENCH ) ? "2D/Texture/Card/cha_2d_icon_empty_fr" : "2D/Texture/Card/cha_2d_icon_empty";
			_dummyIcon = Resources.Load( path ) as Texture2D;
		}
		return _dummyIcon;
	}

	// Releases the textures at the given depth or deeper; force also releases those still loading
	public void UnloadResouces( int depth, bool force )
	{
		List<string> names = new List<string>();
		foreach( KeyValuePair<string, int> pair in _textures ) {
			if( pair.Value < depth ) {
				continue;
			}
			bool loaded = AssetBundleManager.Get().GetObject( typeof( Texture2D ), pair.Key, IconBundlePath ) != null;
			if( loaded || force ) {
				names.Add( pair.Key );
			}
		}
		foreach( string texName in names ) {
			_textures.Remove( texName );
			AssetBundleManager.Get().ReleaseObject( IconBundlePath, texName, true );
		}
	}
}
