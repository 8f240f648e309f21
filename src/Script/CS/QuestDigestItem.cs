/*
 * Shows a quest's icon, tinted by whether it is active, and an optional "episode-story" chapter
 * label. When Initialize finds the icon texture is not ready, it shows a dummy and sets
 * _setIconTex; Update then polls the texture manager every frame, swaps in the real icon once it
 * exists and reveals the chapter label. Initialize must run before Update does anything useful,
 * since it supplies _texManager.
 */
using UnityEngine;

public class QuestDigestItem : MonoBehaviour
{
	public UITexture _iconTex = null;
	public UILabel _chapterLabel = null;

	MapTextureManager _texManager = null;
	string _iconName = null;
	/// <summary>
	/// True while the dummy icon is shown and the real texture is still pending.
	/// </summary>
	bool _setIconTex = false;

	[SerializeField]
	private UISprite _iconSprite;

	void Update()
	{
		if ( _setIconTex )
		{
			if ( _texManager.IsIconTextureExists( _iconName ) )
			{
				_iconTex.gameObject.SetActive( true );
				_iconTex.enabled = false;	// エディタだとdisabledにしないと反映されない
				_iconTex.mainTexture = _texManager.GetIconTexture( _iconName );
				_iconTex.enabled = true;

				// The label is shown only if Initialize gave it text; empty text means no chapter
				// was set.
				if ( _chapterLabel.text.Length > 0 )
				{
					_chapterLabel.gameObject.SetActive( true );
				}
				_setIconTex = false;
			}
		}
	}
	
    public void Initialize(MapTextureManager texManager, string iconName, bool isActive)
    {
		// Passing -1 fails the positive check below, so no chapter label is shown.
		Initialize(texManager, iconName, isActive, -1, -1);
    }

	public void Initialize( MapTextureManager texManager, string iconName, bool isActive, int episodeNo, int storyNo )
	{
		_texManager = texManager;
		_iconName = iconName;

		_iconTex.enabled = false;
		if ( _texManager.IsIconTextureExists( _iconName ) )
		{
			_iconTex.mainTexture = _texManager.GetIconTexture( _iconName );
			_iconTex.enabled = true;	// エディタだとdisabledにしないと反映されない
			_setIconTex = false;
		}
		else
		{
			_iconTex.mainTexture = _texManager.GetDummyIconTex();
			_iconTex.enabled = true;
			_setIconTex = true;
		}

		if (isActive)
		{
			_iconTex.color = Color.white;
		}
		else
		{
			_iconTex.color = Color.gray;
		}

		// Both numbers must be positive; for example, 3 and 2 give "3-2", and the label stays
		// hidden while a dummy icon is shown.
		if ( episodeNo > 0 && storyNo > 0 )
		{
			_chapterLabel.text = episodeNo + "-" + storyNo;
			// アイコンがセット済みならエピソードナンバーのパネルを表示する.
			_chapterLabel.gameObject.SetActive( !_setIconTex );
		}
		else
		{
			_chapterLabel.text = string.Empty;
			_chapterLabel.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// 自分を破壊する
	/// </summary>
	public void DestroyItem()
	{
		_iconTex.enabled = false;
		_iconTex.mainTexture = null;
		// Deactivating first hides the item and stops its Update at once, before it is destroyed.
		this.gameObject.SetActive(false);
		NGUITools.Destroy(this.gameObject);
	}
}
