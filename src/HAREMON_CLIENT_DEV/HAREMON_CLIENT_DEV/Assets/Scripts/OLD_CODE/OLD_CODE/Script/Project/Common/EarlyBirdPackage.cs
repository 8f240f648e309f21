/*
 * One purchasable bundle card. InitPackage sets the name and id, then adds a row for the bundle's
 * own asset. It follows with one row per add_itemlist entry, sorted by asset id, picks the
 * background, and leaves purchasing disarmed. SetPrice, called once store prices are known, shows
 * the price and arms the card. EnablePurchase toggles that flag while a purchase is underway.
 * PurchasePackage passes itemID to PurchaseDelegate.Buy only while armed.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class EarlyBirdPackage : MonoBehaviour 
{
	[SerializeField]
	private UILabel label;
	
	[SerializeField]
	private UILabel packagePriceLabel;
	
	[SerializeField]
	private UIGrid uiRoot;
	
	[SerializeField]
	private UIButton purchaseButton;

	[SerializeField]
	private UISprite background;

	public string itemID;

	/// <summary>
	/// Purchase gate: false after InitPackage, true after SetPrice, and switched by EnablePurchase.
	/// </summary>
	private bool isReadyForPurchase;

    private GameObject _rootObject;

    private readonly string earlyBirdBGSprite = "main_gui_HelperJobPlate_Blue";
    private readonly string packageBGSprite = "main_gui_HelperJobPlate_Green";

	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
	
	}
	
	public void EnablePurchase(bool enable)
	{
		isReadyForPurchase = enable;
	}
	
	public void InitPackage(shopStoneInfo bundle, MapTextureManager texManager, bool isEb = true, GameObject rootObject = null)
	{
        _rootObject = rootObject;
		label.text = bundle.name;
		itemID = bundle.id;


		// The bundle's main asset is wrapped in a bundledItemInfo so it goes through the same row
		// setup as the add-on items.
		bundledItemInfo itemInfo = new bundledItemInfo ();
		itemInfo.asset_id = bundle.asset_id;
		itemInfo.asset_count = bundle.asset_count;
		itemInfo.asset_type_id = bundle.asset_type_id;
		GameObject itemPrefab = (GameObject)NGUITools.AddChild (uiRoot.gameObject, Resources.Load("2D/Prefab/Map/BundlePackageItem") as GameObject);
		EarlyBirdItem item = itemPrefab.GetComponent<EarlyBirdItem>();

		item.InitItem (texManager, itemInfo);

        background.spriteName = isEb ? earlyBirdBGSprite : packageBGSprite;

        List<bundledItemInfo> itemList = new List<bundledItemInfo>();
        // The add-ons are copied into a new list so the sort reorders only that list, not
        // bundle.add_itemlist.
        itemList.AddRange(bundle.add_itemlist);
        itemList.Sort(SortByAssetID);

        bool hasSmith = false;
		foreach (var subItem in itemList)
		{
			GameObject subItemPrefab = (GameObject)NGUITools.AddChild (uiRoot.gameObject, Resources.Load("2D/Prefab/Map/BundlePackageItem") as GameObject);
			EarlyBirdItem earlyBirdItem = subItemPrefab.GetComponent<EarlyBirdItem>();
			earlyBirdItem.InitItem (texManager, subItem);

            int weaponSmithIndex = 4;
            string lang = PlayerPrefs.GetString("CUR_LANG", Language.ENGLISH.ToString());
            // A type index of 4 corresponds to asset_type_id 5. If any such item appears while the
            // stored language is French, the grid cells are widened by 20 once after the loop.
            if (((int)subItem.asset_type_id - 1) == weaponSmithIndex &&
                lang.ToUpper().Equals(Language.FRENCH.ToString()))
            {
                hasSmith = true;
            }
		}
        if (hasSmith)
        {
            uiRoot.cellWidth += 20;
        }
		// Asks the grid to lay out the newly added rows.
		uiRoot.repositionNow = true;
		
		isReadyForPurchase = false;
	}
	
	public void SetPrice(string price)
	{
		isReadyForPurchase = true;
		packagePriceLabel.text = Text.Get("Earlybird_BuyFor") + price;
	}
	
	public void PurchasePackage()
	{
		if (!isReadyForPurchase)
		{	// this package is for initialize current or something else, ignore this.
			return ;
		}
		
		PurchaseDelegate.Buy( itemID );
	}

    private static int SortByAssetID(bundledItemInfo a, bundledItemInfo b)
    {
        // Orders rows by ascending asset_id. For example, ids 7 and 3 return 4, so 3 comes first.
        return a.asset_id - b.asset_id;
    }
}
