/*
 * Shows one invite reward with a count title, an icon, a quantity and a cleared overlay. For
 * character rewards, Init starts an asset bundle load, and Update polls until the texture arrives,
 * then swaps the sprite for it.
 */
using UnityEngine;

public class FriendInviteItem : MonoBehaviour {
	public UISprite overlay;
	public UILabel title;
	public UILabel quantity;
	public UISprite iconSprite;
	public UITexture iconTexture;

	private string filename = null;	// アイコン読込テクスチャ名

	public FriendInviteItem()
	{
	}

	// Update is called once per frame
	void Update () {
		// アイコン更新
		if( filename != null )
		{
			Texture2D icon = null;
			{
				icon = AssetBundleManager.Get().GetObject(typeof(Texture2D), filename) as Texture2D;
			}
			if( icon != null )
			{
				iconSprite.enabled = false;
				iconTexture.mainTexture = icon;
				iconTexture.enabled = true;
				filename = null;
			}
		}
	
	}
	
	public void Init(FBInviteReward reward)
	{
		title.text = reward.count +" "+Text.Get ("U_HelperInfoItem_57");

		// アイコン
		if (reward.reward.asset_type_id < 4) {
			filename = string.Format ("cha_2d_icon_{0:D5}", reward.reward.asset_id );
			AssetBundleManager.Get ().LoadRequest (typeof(Texture2D), MapTextureManager._charaIconPath, filename);
		} else {
			filename = null;

			// The shift by one means a raw asset_type_id of 6 picks the fairy stone, and other ids
			// of 4 or more index item icons by asset_id.
			int assetType = reward.reward.asset_type_id - 1;
			if (assetType == 5) {
				iconSprite.spriteName = ItemTreasureBox._fairyStone;
			} else {
				iconSprite.spriteName = ItemTreasureBox._itemIconName [reward.reward.asset_id];
			}
		}

		iconTexture.enabled = false;
		iconSprite.enabled  = true;
		iconSprite.MakePixelPerfect();
		Vector3 s = iconSprite.transform.localScale;
		// Scales the sprite so its height becomes 30, so a pixel-perfect height of 60 gives a = 2
		// and halves every axis.
		float a = s.y / 30.0f;
		s /= a;
		iconSprite.transform.localScale = s;

		quantity.text = "x "+reward.reward.asset_count.ToString ();

		Show(reward.isCleared);
	}

	public void Show(bool show)
	{
		overlay.gameObject.SetActive(show);
	}
}
