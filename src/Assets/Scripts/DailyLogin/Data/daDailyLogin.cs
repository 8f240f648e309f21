/*
 * Keeps the daily login bonus pool and the ids of the bonuses won from it, and limits login checks
 * to one per six hours of server time. SetReward records which pool entries were won and a rarity
 * level capped at 20. SavePool writes the pool and the won ids to PlayerPrefs and clears isLoaded.
 * LoadPool restores them only when a saved flag exists and no pool is in memory, and then sets
 * isLoaded. UnLoadPool empties the pool and zeroes the check time. LoadDebugPool builds a pool
 * from a tab-separated text resource instead.
 */
using UnityEngine;

/// <summary>
/// One bonus entry of the pool, filled field by field from server data, saved prefs or the debug
/// resource.
/// </summary>
public class daDailyLoginItem
{
    public int login_bonus_id;
    public int asset_id;
    public int asset_type_id;
    public int asset_count;
    public string message;
    public int rate;
    public int day_count;
    public daDailyLoginItem()
    {
        
    }

    /// <summary>
    /// Converts the entry for display. asset_type_id is cast to TreasureKind before one is
    /// subtracted, so it is one-based against that enum: 3 gives the kind whose value is 2. The
    /// treasure grade is always Silver.
    /// </summary>
    public ItemDetail GetItem()
    {
        return new ItemDetail()
        {
            val = asset_count,
            id = this.asset_id,
            type = (TreasureKind)asset_type_id - 1,
            treasure = TreasureType.Silver
        };
    }
}

public class daDailyLogin  
{
    
    public int uid;
    public daDailyLoginItem[] available_bonus;
    public int rarityLevel;
    public int rewardedItemCount;
    public int[] rewardItemIDs;
    public bool isLoaded; 
    /// <summary>
    /// Server time of the last check, in the same units as DataManager.getServerTime. It is set
    /// through SetLastCheckedTime and zeroed by UnLoadPool.
    /// </summary>
    int lastCheckedTime;

    public daDailyLogin()
    {
        
    }

    public bool LoginBonusAvailable()
    {
        // A null pool and an empty pool both count as no bonus. SavePool and LoadPool use this as
        // their gate.
        return available_bonus != null && available_bonus.Length > 0;
    }

    public void SetLastCheckedTime(int time)
    {
        this.lastCheckedTime = time;
    }

    /// <summary>
    /// ローグインチェックを実行しても良いか
    /// 前回実行時刻より6時間経っているか
    /// </summary>
    /// <returns></returns>
    public bool ReadyForLoginCheck()
    {
        int timeElapsed = DataManager.getServerTime() - this.lastCheckedTime;
        // The limit is 21600 seconds and the test is strict, so exactly six hours elapsed still
        // returns false.
        if (timeElapsed > (6  * 60 * 60))
        {   // 6時間
            return true;
        }
        return false;
    }

    public void SetReward(daDailyLoginItem rewardItem)
    {
        // Rarity is capped at 20, the number of rarity slots PanelDailyLogin creates. A day_count
        // of 27 gives 20.
        rarityLevel = System.Math.Min(20,rewardItem.day_count);
        rewardItemIDs = new int[1];
        rewardItemIDs[0] = rewardItem.login_bonus_id;
        rewardedItemCount = 1;
    }

    /// <summary>
    /// rewardItems must hold at least one entry, because rarity is read from index 0; an empty
    /// array throws there. Only the first entry decides rarity.
    /// </summary>
    public void SetReward(daDailyLoginItem[] rewardItems)
    {
        rewardItemIDs = new int[rewardItems.Length];
        rewardedItemCount = rewardItems.Length;
        rarityLevel = System.Math.Min(20, rewardItems[0].day_count);

        for(int i = 0; i < rewardedItemCount; i++)
        {
            rewardItemIDs[i] = rewardItems[i].login_bonus_id;
        }
    }

    public void UnLoadPool()
    {
        this.available_bonus = null;
        this.lastCheckedTime = 0;
    }

    public void SavePool()
    {
        // Nothing is saved, not even the flag, when there is no pool.
        if(!LoginBonusAvailable()) return;
        
        PlayerPrefs.SetInt("DailyLoginSaved", 1);

        PlayerPrefs.SetInt("DailyLoginRarity", rarityLevel);
        PlayerPrefs.SetInt("DailyLoginItemsWonCount", this.rewardedItemCount);
        

        // Writes as many entries as the pool holds, under keys such as "DailyLoginRwd2type".
        // LoadPool always reads back exactly six.
        for(int i = 0; i < available_bonus.Length; i++)
        {
            PlayerPrefs.SetInt("DailyLoginRwd" + i + "bonusId", this.available_bonus[i].login_bonus_id);
            PlayerPrefs.SetInt("DailyLoginRwd" + i + "type", this.available_bonus[i].asset_type_id);
            PlayerPrefs.SetInt("DailyLoginRwd" + i + "val", this.available_bonus[i].asset_count);
            PlayerPrefs.SetInt("DailyLoginRwd" + i + "id", this.available_bonus[i].asset_id);
        }

        for(int i = 0; i < rewardedItemCount; i ++)
        {
            PlayerPrefs.SetInt("DailyLoginItemWon_" + i, this.rewardItemIDs[i]);
        }

        // Flushes the prefs to disk now rather than on quit.
        PlayerPrefs.Save();
        // false means the in-memory data was not restored from prefs. PanelDailyLogin's exit
        // handler sends the open-bonus request only in that case.
        isLoaded = false;


    }

    public void LoadPool()
    {
        if(!PlayerPrefs.HasKey("DailyLoginSaved")) return;
        // A pool already in memory wins over the saved copy, so the restore only fills an empty
        // state.
        if(LoginBonusAvailable()) return;

        rarityLevel = PlayerPrefs.GetInt("DailyLoginRarity");
        // Six entries are assumed. PlayerPrefs.GetInt returns 0 for a missing key, so absent
        // entries become all-zero items.
        available_bonus = new daDailyLoginItem[6];
      
        for(int i = 0; i < 6; i++)
        {
            available_bonus[i] = new daDailyLoginItem();
            available_bonus[i].login_bonus_id = PlayerPrefs.GetInt("DailyLoginRwd" + i + "bonusId");
            available_bonus[i].asset_type_id = PlayerPrefs.GetInt("DailyLoginRwd" + i + "type");
            available_bonus[i].asset_count = PlayerPrefs.GetInt("DailyLoginRwd" + i + "val");
            available_bonus[i].asset_id = PlayerPrefs.GetInt("DailyLoginRwd" + i + "id");
        }
        
        rewardedItemCount = PlayerPrefs.GetInt("DailyLoginItemsWonCount");
        rewardItemIDs = new int[rewardedItemCount];
        
        for(int i = 0; i < rewardedItemCount; ++i)
        {
            rewardItemIDs[i] = PlayerPrefs.GetInt("DailyLoginItemWon_" + i);
        }

        // Marks that the rewards came from the saved copy, so the exit handler skips the server
        // request.
        this.isLoaded = true;
    }

    /// <summary>
    /// Reads row loginDay of the LoginReward resource. Each bonus takes five tab-separated columns
    /// starting at column 1. Columns i+1 to i+3 are type, asset id and count, and column i+4 is
    /// skipped. The loop test i + 3 &lt; Length makes sure the count column exists.
    /// </summary>
    public void LoadDebugPool(int loginDay)
    {
        var items = new System.Collections.Generic.List<daDailyLoginItem>();
       
        var textFile = Resources.Load("LoginReward") as TextAsset;
        // "\n"[0] is the char '\n', which selects the char overload of Split.
        var lines = textFile.text.Split("\n"[0]);
        var values = lines[loginDay].Split("\t"[0]);
        
        for(int i = 1; i + 3 < values.Length; i += 5)
        {
            var item = new daDailyLoginItem();
            // The id is the column index, so successive items get ids 1, 6, 11 and so on.
            item.login_bonus_id = i;
            item.asset_type_id = int.Parse(values[i + 1]);
            item.asset_id = int.Parse(values[i + 2]);
            item.asset_count = int.Parse(values[i + 3]);
            items.Add(item);
        }

        this.available_bonus = items.ToArray();

        // Marks pool entries 3 and 1 as won, so the row must yield at least four items. Rarity is
        // set to loginDay directly, without the cap of 20.
        rewardItemIDs = new int[2] { available_bonus[3].login_bonus_id, available_bonus[1].login_bonus_id };
        rewardedItemCount = rewardItemIDs.Length;
        rarityLevel = loginDay;
    }

}
