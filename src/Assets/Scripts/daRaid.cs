using System.Collections.Generic;

#region RaidInfoおよび、そこから参照されるクラス①

/// <summary>
/// ボスデータ。
/// </summary>
public class BossParam
{
    /// <summary>
    /// 名前。
    /// </summary>
    public string name;
    
    /// <summary>
    /// レベル。
    /// </summary>
    public int lv;
    
    /// <summary>
    /// 体力現在値。
    /// </summary>
    public int hp;
    
    /// <summary>
    /// 体力最大値。
    /// </summary>
    public int hpMax;
    
    /// <summary>
    /// 敵セット。
    /// </summary>
    public int boss_eneid;

    /// <summary>
    /// ボスの持つ力。
    /// </summary>
    public int strength;
}

/// <summary>
/// ボス攻撃者のプレイヤー情報。
/// </summary>
public class RaidAttacker
{
    /// <summary>
    /// プレイヤーUID。
    /// </summary>
    public int uid;
    
    /// <summary>
    /// プレイヤー名。
    /// </summary>
    public string name;

    /// <summary>
    /// プレイヤーの与ダメージ。
    /// </summary>
    public int damage;
}
#endregion

#region RaidInfoおよび、そこから参照されるクラス②

/// <summary>
/// プレイヤーのボス撃破状況の戦績。
/// </summary>
public class RaidRecord
{
    /// <summary>
    /// タイトル。（倒しました…など）
    /// </summary>
    public string title;

    /// <summary>
    /// 結果。
    /// </summary>
    public string result;

    /// <summary>
    /// 討伐報酬の内容。
    /// </summary>
    public string defeatBonus;
}

/// <summary>
/// レイドイベントごとのデータ。
/// </summary>
public class RaidInfo
{
    /// <summary>
    /// ボスキャラID。
    /// </summary>
    public int boss_id;

    /// <summary>
    /// 発見者UID。
    /// </summary>
    public int discoverer;

    /// <summary>
    /// 発見者名。
    /// </summary>
    public string discoverer_name;

    /// <summary>
    /// ボスキャラクター情報。
    /// </summary>
    public BossParam boss_param;

    /// <summary>
    /// ボス攻撃者情報。
    /// </summary>
    public RaidAttacker[] attacker;

    /// <summary>
    /// ボス撃破期限（サーバー時刻）。
    /// </summary>
    public int validtime;

    /// <summary>
    /// このプレイヤーが発見したボスかどうか。
    /// </summary>
    public bool own;

    /// <summary>
    /// スマッシュヒットを実行済みかどうか。
    /// </summary>
    public bool smashed;
}
#endregion

#region RaidDefeatInfoおよび、他の情報

/// <summary>
/// デフィートボーナス:取得情報。
/// </summary>
public class RaidDefeatInfo
{
    public RaidDefeatInfo(){
    }
    /// <summary>
    /// スマッシュ達成判定。
    /// </summary>
    public int smash;

    /// <summary>
    /// 次回達成状態への遷移に必要な討伐数。
    /// </summary>
    public int next;
}
#endregion

/// <summary>
/// Raid lobby state for one player. ClearProgress returns everything here except numBoss to its
/// empty state, with -1 marking "no owned boss".
/// </summary>
public class daRaid
{
    /// <summary>
    /// イベント有効フラグ。
    /// </summary>
    public bool listEnable;
    
    /// <summary>
    /// ボス情報リスト。
    /// </summary>
    public RaidInfo[] raidEventList;

    /// <summary>
    /// 現在実行中のボス情報。
    /// </summary>
    public RaidInfo execCurrent;

    /// <summary>
    /// 戦績。
    /// </summary>
    public RaidRecord record;

    /// <summary>
    /// デフィートボーナス:取得情報。
    /// </summary>
    public RaidDefeatInfo defeatInfo;

    /// <summary>
    /// 討伐用のジェム消費数。
    /// </summary>
    public int usingSoul;

    /// <summary>
    /// 討伐したボスの数。
    /// </summary>
    public int numBoss;

    /// <summary>
    /// スーパーソウルを使用するかどうか。
    /// </summary>
    public bool useSuperSoul;

    /// <summary>
    /// このプレイヤーが発見したボスID。
    /// </summary>
    public int ownedBossID;

    /// <summary>
    /// このプレイヤーが発見したボスのレベル。
    /// </summary>
    public int ownedBossLV;

    /// <summary>
    /// 新たに発見したボスがあるか。
    /// </summary>
    private bool _newOwnedBoss;
    
    /// <summary>
    /// ロビー情報をクリア。
    /// </summary>
    public void ClearProgress()
    {
        listEnable = false;
        this.raidEventList = null;
        this.execCurrent = null;
        this.record = null;
        this.defeatInfo = null;
        this.usingSoul = 0;
        this.useSuperSoul = false;
        this.ownedBossID = -1;
        this.ownedBossLV = -1;
        this._newOwnedBoss = false;
    }
    
    /// <summary>
    /// ボス情報で実行するボスを更新する。
    /// </summary>
    /// <param name="info">ボスデータ</param>
    /// <param name="soul">使用するソウルジェム数</param>
    /// <param name="superSoul">スーパーソウルを使用するか</param>
    public void execRaidBoss(RaidInfo info, int soul, bool superSoul)
    {
        // Stores the given reference as is; nothing checks that it belongs to raidEventList.
        execCurrent = info;
        usingSoul = soul;
        useSuperSoul = superSoul;
    }

    public void setOwnedBoss(int bossID, int bossLV)
    {
        // The flag stays set until clearNewOwnedBossEffect or ClearProgress runs, so the new-boss
        // effect can be consumed later.
        this._newOwnedBoss = true;
        this.ownedBossID = bossID;
        this.ownedBossLV = bossLV;
    }

	public RaidInfo findRaidInfo (int bossID)
	{
        // IDs of zero or below never match, even if such an entry is in the list.
        if(bossID <= 0)
        {
            return null;
        }
        if (this.raidEventList == null)
        {
            return null;
        }

        // Returns the first entry with this ID; later duplicates are never reached.
        foreach (RaidInfo info in this.raidEventList)
        {
            if (info.boss_id == bossID)
            {
                return info;
            }
        }
        return null;
	}

    /// <summary>
    /// イベント有効フラグ変更。
    /// </summary>
    /// <param name="_isOpen">イベント開始：true、イベント終了：false</param>
    /// <returns>フラグの状態が変化した場合はtrue、そうでない場合はfalse</returns>
    public bool changeOpenFlag(bool _isOpen)
    {
        // Closing only takes effect once no boss entries remain, so an event that is ending stays
        // listed while bosses can still be fought. Example: open with 2 entries,
        // changeOpenFlag(false) leaves listEnable true and returns false.
        bool wasOpen = this.listEnable;

        if(_isOpen){
            this.listEnable = true;
        } else {
            // A zero-length array is replaced with null here, so after a close both "no list"
            // states look the same.
            if((this.raidEventList == null)||(this.raidEventList.Length == 0)){
                this.listEnable = false;
                this.raidEventList = null;
            }
        }

        // True only on an actual transition. Opening an already open event, or a close blocked by
        // remaining bosses, returns false.
        return (wasOpen != this.listEnable);
    }

    /// <summary>
    /// 発見済みボスIDの有無を検査する
    /// </summary>
    /// <returns>発見済みボスIDを所持していればtrue</returns>
    public bool hasNewOwnedBoss()
    {
        return this._newOwnedBoss;
    }

    /// <summary>
    /// 発見したボスのフラグをクリア
    /// </summary>
    public void clearNewOwnedBossEffect()
    {
        this._newOwnedBoss = false;
    }

    /// <summary>
    /// ボスリストが存在するか？
    /// </summary>
    /// <returns>ボスリストに要素があればtrue</returns>
    public bool active
    {
        get
        {
            bool retval = false;
            retval =
                (this.raidEventList != null) &&
                (0 < this.raidEventList.Length);
            return retval;
        }
    }
    
    /// <summary>
    /// ボスIDと一致するボスをボスリストから削除する
    /// </summary>
    /// <param name="bossID">削除するボスのID</param>
    public void removeRaidInfo(int bossID)
    {
        if (this.raidEventList == null)
        {
            return;
        }

        // Every entry with a matching boss_id is dropped, not just the first. Removing the last
        // entry leaves an empty array rather than null, which active and isEntriable both treat as
        // having no bosses.
        List<RaidInfo> tmpRidList = new List<RaidInfo>();

        for (int i = 0; i < this.raidEventList.Length; i++)
        {
            if (this.raidEventList[i].boss_id != bossID)
            {
                tmpRidList.Add(this.raidEventList[i]);
            }
        }

        this.raidEventList = tmpRidList.ToArray();
    }
    
    /// <summary>
    /// まだ挑めるボスが存在するか？
    /// </summary>
    public bool isEntriable
    {
        get
        {
            if (this.raidEventList == null)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < this.raidEventList.Length; ++i)
                {
                    RaidInfo ri = this.raidEventList[i];
                    // Strict comparison: a boss whose validtime equals the server time counts as
                    // expired. Expired entries stay in the list; they are only skipped here.
                    if (DataManager.getServerTime() < ri.validtime)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
