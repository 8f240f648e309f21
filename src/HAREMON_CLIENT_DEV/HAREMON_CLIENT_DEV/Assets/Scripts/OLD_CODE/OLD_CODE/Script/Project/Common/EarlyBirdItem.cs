/*
 * Shows one reward row of a bundle. The bundledItemInfo overload writes a name prefix chosen by
 * asset kind and an "x count" quantity, then calls the id-based overload to set up the icon. Asset
 * type ids above 4 get an NGUI sprite. Lower ids show a blank character placeholder texture, and
 * Update polls each frame until the real icon texture can be fetched. After it swaps the texture
 * in, Update clears _spriteName so polling stops.
 */
using UnityEngine;

public class EarlyBirdItem : MonoBehaviour 
{
	public UILabel itemName;

	public UILabel itemQuantity;

	public UITexture texture;

	public UISprite sprite;

	public UISprite bg;

	private string _spriteName;
	
	private MapTextureManager _texManager;

	// Use this for initialization
	void Start()
	{
	
	
	}

	public void InitItem(MapTextureManager texManager, int assetId, int assetTypeId)
	{
		_texManager = texManager;

		if (assetTypeId > 4)
		{
			texture.enabled = false;
			sprite.enabled = true;
			
			// Type id 6 (6 - 1 == 5) uses the fairy stone sprite. Other ids above 4 index
			// _itemIconName by assetId.
			if( assetTypeId - 1 == 5 )
			{
				// 宝玉番
				sprite.spriteName = ItemTreasureBox._fairyStone;
			}
			else
			{
				// アイテム番
				sprite.spriteName = ItemTreasureBox._itemIconName[assetId];
			}
			_spriteName = null;
		}
		else
		{
			// キャラ用の表示
			bg.enabled = false;
			texture.mainTexture = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;
			texture.enabled = true;
			sprite.enabled = false;

			// Example: assetId 42 gives "cha_2d_icon_00042". This name is what Update keeps
			// looking up until a texture is returned.
			_spriteName = string.Format("cha_2d_icon_{0:D5}", assetId );
		}
	}

	public void InitItem(MapTextureManager texManager, bundledItemInfo item )
	{
		// アセット区分
		TreasureKind kindType = (TreasureKind)(item.asset_type_id - 1);
		
		switch (kindType)
		{
		case TreasureKind.card:		itemName.text = "Arcana ";	break;
		case TreasureKind.chara_rf:	itemName.text = "Enhancer ";	break;
		case TreasureKind.weapon_rf:	itemName.text = "Smith ";		break;
		case TreasureKind.weapon_ev:	itemName.text = "Weapon ";		break;
		case TreasureKind.stone:	itemName.text = "Prysma ";	break;
		case TreasureKind.item:	itemName.text = DataManager.item.GetName (item.asset_id) + ' ';	break;
		}

		// The "#,##0" format groups thousands, so 12345 shows as "x 12,345".
		itemQuantity.text = "x " + item.asset_count.ToString("#,##0");
		InitItem( texManager, item.asset_id, item.asset_type_id );
	}
	
	void Update()
	{
		if (texture.enabled && _spriteName != null)
		{
			Texture2D tex = null;
			// Without a texture manager, the icon is read directly from AssetBundleManager by the
			// same name.
			if (_texManager == null)
			{
				tex = AssetBundleManager.Get().GetObject(typeof(Texture2D), _spriteName) as Texture2D;
			}
			else
			{
				tex = _texManager.GetIconTexture(_spriteName);
			}
			if (tex != null)
			{
				texture.enabled = false;
				texture.mainTexture = tex;
				texture.enabled = true;
				
				_spriteName = null;
			}
		}
	}
}
