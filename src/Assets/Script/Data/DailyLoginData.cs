/*
 * Holds a daily login reward pool, plus the won item index and rarity, and stores them in
 * PlayerPrefs under "DailyLoginRwd{i}{field}" keys. savePool writes the state and clears isLoaded.
 * loadPool restores it only when the saved flag exists and the in-memory pool is empty, then sets
 * isLoaded. readyForLoginCheck compares server time with the value given to setLastCheckedTime,
 * and unloadPool clears both the pool and that time.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyLoginData
{
    public ItemDetail[] pool;
    public ItemDetail   awardedItem;
    public int          rarityLevel;

    public int rewardedItem;

    public bool isLoaded;
    private int lastCheckedTime;

    /// <summary>
    /// ログインボーナスがレジストされてるか
    /// </summary>
    public bool loginBonusAvailable()
    {
        // A null pool and a zero-length pool both count as no bonus; loadPool relies on this so it
        // never overwrites a pool already in memory.
        return pool != null && pool.Length != 0;
    }

    public void setLastCheckedTime(int time)
    {
        lastCheckedTime = time;
    }

    /// <summary>
    /// シーケンスを開く前の時点でログインボーナスの内容を更新する
    /// 6時間以上経過しているならOKとする
    /// セーブロード後、初回の起動か		
    /// </summary>
    public bool readyForLoginCheck()
    {
        int diffTime= DataManager.getServerTime() - lastCheckedTime;

        // More than 21600 (6*60*60) must have passed, strictly; after unloadPool resets
        // lastCheckedTime to 0, any server time above 21600 passes.
        return diffTime > 6 * 60 * 60;
    }

    /// <summary>
    /// パラメータ廃棄処理
    /// </summary>
    public void unloadPool()
    {
        pool = null;
        lastCheckedTime = 0;
    }

    /// <summary>
    /// パラメータをPlayerprefにレジストする
    /// </summary>
    public void savePool()
    {
        // Requires a non-null pool; entry i is written as four ints keyed by its index, e.g.
        // pool[2].val goes to "DailyLoginRwd2val".
        for ( int i = 0; i < pool.Length; i++)
        {
            PlayerPrefs.SetInt("DailyLoginRwd" + i + "type",    (int)pool[i].type);
            PlayerPrefs.SetInt("DailyLoginRwd" + i + "treasure",(int)pool[i].treasure);
            PlayerPrefs.SetInt("DailyLoginRwd" + i + "val",     pool[i].val);
            PlayerPrefs.SetInt("DailyLoginRwd" + i + "id",      pool[i].id);
        }

        PlayerPrefs.SetInt("DailyLoginItemWon", rewardedItem);
        PlayerPrefs.SetInt("DailyLoginRarity", rarityLevel);
        PlayerPrefs.SetInt("DailyLoginSaved", 1);

        isLoaded = false;
    }

    /// <summary>
    /// セーブデータが存在し、かつアイテムポールが設定されておらず、
    /// 未設定ならプレイヤーデータからポールをロードする
    /// </summary>
    public void loadPool()
    {
        if ( !PlayerPrefs.HasKey("DailyLoginSaved") || loginBonusAvailable() ) return;

        List<ItemDetail> poolTmp = new List<ItemDetail>();

        // Always rebuilds exactly six entries, and any absent key reads back as 0.
        for ( int i = 0; i < 6; i++)
        {
            ItemDetail detailTmp = new ItemDetail();

            detailTmp.type     = (TreasureKind)  PlayerPrefs.GetInt("DailyLoginRwd" + i + "type");
            detailTmp.treasure = (TreasureType)  PlayerPrefs.GetInt("DailyLoginRwd" + i + "treasure");
            detailTmp.val      = PlayerPrefs.GetInt("DailyLoginRwd" + i + "val");
            detailTmp.id       = PlayerPrefs.GetInt("DailyLoginRwd" + i + "id");

            poolTmp.Add(detailTmp);
        }

        pool           = poolTmp.ToArray();
        rewardedItem   = PlayerPrefs.GetInt("DailyLoginItemWon");
        rarityLevel    = PlayerPrefs.GetInt("DailyLoginRarity");

        isLoaded = true;
    }

}
