/*
 * Plain data classes hold the shop's stone entries, gem-priced goods, boosters and purchasable
 * stones. Read-only properties compare their start and end times with DataManager.getServerTime()
 * to decide whether a sale or item is currently available. daShopItem finds goods by ID or title
 * and answers whether any currently enabled goods contain a given item code.
 */
using System.Collections.Generic;

/// <summary>
/// Shopに並ぶアイテム基本情報データ
/// </summary>
public class StoneShopInfo
{
    public string name;      // 表
    public string price;     // 表
    public string itemid;     // 表
    public int itemnum;      // 表
    public int foxid;      // 表

	public string sale;
	public string bonus;
	public int end;

	public bool isSaleItem
	{
		get
		{
			return sale != null && sale.Length > 0;
		}
	}
	public bool onSaleNow
	{
		get
		{
			// An end of 0 or below means no end time, so this is false; with end 100 and server
			// time 90 it is true.
			return end > 0 && end > DataManager.getServerTime();
		}
	}
}

public class daStoneShopItem
{
    /// <summary>
    /// ショップアイテムリスト
    /// </summary>
    public StoneShopInfo[] itemlist;
}

public class ShopItemDesc
{
	public int goods_id;	//[新]商品ID
	public string title;	//商品名
	public string text;		//商品説明文
	public string img;		//商品画像
	public int start;		//開始時刻※０の場合は限定セール以外
	public int end;			//終了時刻
	public int limit;		//購入回数制限※Boosterの場合はー１
	public int price;		//購入ジェム数
	public int bought;		//何回購入したか※Boosterの場合は―１
	public ItemDetail[] item_list;		//アイテムリスト

	public bool enable
	{
		get
		{
			// A limit of 0 or below, or a negative start or end, skips that check. With limit 3
			// and bought 3 the goods are disabled, and a start of 0 always passes.
			if (limit > 0 && bought >= limit) return false;
			if (start >= 0 && start > DataManager.getServerTime()) return false;
			if (end >= 0 && end < DataManager.getServerTime()) return false;
			return true;
		}
	}
}

public class bundledItemInfo
{
	public int login_bonus_id;
	public int asset_id;
	public int asset_type_id;
	public int asset_count;
}
public class shopStoneInfo
{
	public string id;
	public int fox;
	public string sale;
	public string name;
	public int price;
	public int asset_id;
	public int asset_type_id;
	public int asset_count;
	public bundledItemInfo[] add_itemlist;
	public string bonus;
	public int end;
}
public class purchaseItem
{
	public shopStoneInfo[] list;
	public int validtime = 0;

    /// <summary>
    /// Collects each stone's id in list order; a null list makes the foreach throw.
    /// </summary>
    public string[] GetItems() {
        List<string> t = new List<string>();
        foreach (shopStoneInfo info in this.list) {
            t.Add(info.id);
        }
        return t.ToArray();
    }
}

public class daShopItem
{
	public ShopItemDesc[] list;
	public ShopItemDesc[] booster_list;
	public purchaseItem purchase;
	public int validtime = 0;

	/// <summary>
	/// Linear search that returns the first match, or null if none; unlike isItemBuyable, it does
	/// not check the list for null.
	/// </summary>
	public ShopItemDesc findItemByGoodsID (int goods_id)
	{
		foreach (ShopItemDesc v in this.list)
		{
			if (v.goods_id == goods_id) return v;
		}
		return null;
	}

	public ShopItemDesc findBoosterByGoodsID (int goods_id)
	{
		foreach (ShopItemDesc v in this.booster_list)
		{
			if (v.goods_id == goods_id) return v;
		}
		return null;
	}

	public ShopItemDesc findItemByTitle (string title)
	{
		foreach (ShopItemDesc v in this.list)
		{
			if (v.title == title) return v;
		}
		return null;
	}

	//アイテムが購入できるかどうかの調査に使用している
	public bool isItemBuyable(ItemCode code)
    {
		if (this.list == null) return false;	// the shop list is not loaded yet
		foreach (ShopItemDesc v in this.list)
		{
			if (v.enable)
			{
				// Only entries of kind item whose id equals the numeric item code count, and
				// disabled goods are skipped.
				foreach (ItemDetail d in v.item_list)
				{
					if (d.type == TreasureKind.item && d.id == (int)code)
						return true;
				}
			}
		}

		return false;
    }
}
