/*
 * Requests face, whole-body and icon textures for the characters in a battle, and remembers which
 * asset name belongs to which card id. The two Load methods gather cards (party, helper, and for
 * PvP the enemies), skip repeated ids, queue three loads per card and record the names in three
 * lists. LoadExtraCharaFaceAndBody adds single cards later. The Get methods look a card id up in
 * the matching list and fetch the object by its recorded name, so they only find cards requested
 * earlier through this component.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharaTexManager : MonoBehaviour {

    /// <summary>
    /// Pairs a card id with the asset name queued for it. Lookups compare only the id.
    /// </summary>
    private struct CharaTexData
    {
        public int      _cid;
        public string   _texName;

        public CharaTexData(int id, string name)
        {
            _cid = id;
            _texName = name;
        }
    }

    /// <summary>
    /// Created in Awake and nulled in OnDestroy, so the Load and Get methods must run between those
    /// two calls.
    /// </summary>
    private List<CharaTexData>  _faceData;
    private List<CharaTexData>  _bodyData;
    private List<CharaTexData>  _iconData;

    private AssetBundleManager  _pAssetBundleManager = null;
    
    // 初期化
    void Awake()
    {
        _faceData = new List<CharaTexData>();
        _bodyData = new List<CharaTexData>();
        _iconData = new List<CharaTexData>();

        // Cached once; every load and lookup in this component goes through this manager.
        _pAssetBundleManager = AssetBundleManager.Get();
    }

    //========================================================================
    // デストラクタ.
    //========================================================================
    private void OnDestroy()
    {
        _pAssetBundleManager = null;

        _faceData = null;
        _bodyData = null;
        _iconData = null;
    }

    // キャラクター（テクスチャ）読み込み
    public void LoadBattleCharaTexture()
    {
        // The party is chosen by DataManager.battle.partyIdx. Its main and sub slot arrays hold
        // card indexes, and negative entries are skipped.
        PartyForm form = DataManager.user.player.GetPartyForm(DataManager.battle.partyIdx);
        long[] mainCardIDAr = form.mainForm;
        long[] subCardIDAr = form.subForm;

        //=== メインパーティのカードIDを取得 ===
        List<CardInfo> mainCardInfoAr = new List<CardInfo>();
        for (int idx = 0; idx < mainCardIDAr.Length; ++idx)
        {
            if (mainCardIDAr[idx] >= 0)
            {
                var cardInfo = DataManager.user.player.GetCardInfoByIndex(mainCardIDAr[idx]);
                // Indexes that resolve to no card are dropped instead of stopping the whole load.
                if (cardInfo == null) continue;

                mainCardInfoAr.Add(cardInfo);
            }
        }

        //=== サブパーティのカードIDを取得 ===
        for (int idx = 0; idx < subCardIDAr.Length; ++idx)
        {
            if (subCardIDAr[idx] >= 0)
            {
                var cardInfo = DataManager.user.player.GetCardInfoByIndex(subCardIDAr[idx]);
                if (cardInfo == null) continue;

                // Sub-party cards go into the same list as the main party, so they get identical
                // treatment below.
                mainCardInfoAr.Add(cardInfo);
            }
        }

        //=== ヘルパーのカードＩＤを取得 ===
        CardInfo helperCardInfo = null;
        FixedHelperData fixedHelper = null;

        //== クエスト固定ヘルパーの確認 ==
        if (DataManager.quest.lastPlayedQuest != null)
        {
            // A fixed helper is looked up only when a last played quest exists. Without one, the
            // selected helper, if any, is used instead.
            fixedHelper = DataManager.quest.GetFixedHelperData(DataManager.quest.lastPlayedQuest.quest_id);
        }

        //== クエスト固定ヘルパーの適用or未適用時の判定 ==
        //=== クエスト固定ヘルパーが存在 ===
        if (fixedHelper != null)
        {
            helperCardInfo = fixedHelper.makeCardInfo();
            // The fixed helper's card info is built here and joins the list like any party card.
            mainCardInfoAr.Add(helperCardInfo);
        }
        //=== クエスト固定ヘルパーが存在しない ===
        else {
            //== ヘルパーの本体のカードIDを得る ==
            if (DataManager.battle.selectedHelper != null)
            {
                //ヘルパーの本体であるCardInfoを取得
                helperCardInfo = DataManager.battle.selectedHelper.card;
                mainCardInfoAr.Add(helperCardInfo);
            }
        }

        // Ids already queued in this call are skipped, so a card that appears in both the party
        // and the helper slot is requested once.
        List<int> loadedCardIdList = new List<int>();
        int cardID = 0;

        //== pathファイル作成 ==
        string assetName = string.Empty;
        foreach ( CardInfo cardInfo in mainCardInfoAr)
        {
            cardID = cardInfo.ID;

            // ダブりチェック
            if (loadedCardIdList.Contains(cardID))
            {
                // ダブっていたら何もしない
                continue;
            }
            else
            {
                loadedCardIdList.Add(cardID);
            }

            // D5 pads the id to five digits: card 123 gives cha_2d_face_00123. The whole-body and
            // icon names below follow the same pattern.
            assetName = string.Format("cha_2d_face_{0:D5}", cardID );
            _pAssetBundleManager.LoadRequest(
                typeof(Texture2D),
                "Bundle/Trimmed_BustUp",
                assetName
                );
            _faceData.Add(new CharaTexData(cardID, assetName));

            assetName = string.Format("cha_2d_whole_{0:D5}", cardID);
            _pAssetBundleManager.LoadRequest(
                typeof(Texture2D),
                "Bundle/Trimmed_Whole",
                assetName
                );
            _bodyData.Add(new CharaTexData(cardID, assetName));

            assetName = string.Format("cha_2d_icon_{0:D5}", cardID);
            _pAssetBundleManager.LoadRequest(
                typeof(Texture2D),
                "Bundle/Card_Icon",
                assetName
                );
            _iconData.Add(new CharaTexData(cardID, assetName));
        }
    }

    // キャラクター（テクスチャ）読み込み
    public void LoadPVPCharaTexture()
    {
        // Same flow as LoadBattleCharaTexture, except that the party comes from the PvP data, no
        // quest helper is checked, and enemy cards are appended before the duplicate filter.
        PartyForm form = DataManager.pvpBattle.playerForm;
        long[] mainCardIDAr = form.mainForm;
        long[] subCardIDAr = form.subForm;

        //=== メインパーティのカードIDを取得 ===
        List<CardInfo> mainCardInfoAr = new List<CardInfo>();
        for (int idx = 0; idx < mainCardIDAr.Length; ++idx)
        {
            if (mainCardIDAr[idx] >= 0)
            {
                var cardInfo = DataManager.user.player.GetCardInfoByIndex(mainCardIDAr[idx]);
                if (cardInfo == null) continue;

                mainCardInfoAr.Add(cardInfo);
            }
        }

        //=== サブパーティのカードIDを取得 ===
        for (int idx = 0; idx < subCardIDAr.Length; ++idx)
        {
            if (subCardIDAr[idx] >= 0)
            {
                var cardInfo = DataManager.user.player.GetCardInfoByIndex(subCardIDAr[idx]);
                if (cardInfo == null) continue;

                mainCardInfoAr.Add(cardInfo);
            }
        }

        //ヘルパーのカードＩＤを取得
        if (DataManager.battle.selectedHelper != null)
        {
            //ヘルパーの本体であるCardInfoを取得
            CardInfo helperCardInfo = DataManager.battle.selectedHelper.card;
            mainCardInfoAr.Add(helperCardInfo);
        }

        //敵キャラクター
        foreach (long enemyID in DataManager.pvpBattle.GetEnemyIds())
        {
            // Enemy cards are resolved through the PvP data rather than the player's collection.
            // Ids with no info are skipped.
            CardInfo cardInfo = DataManager.pvpBattle.GetEnemyInfoByIndex(enemyID);
            if (cardInfo == null) continue;

            mainCardInfoAr.Add(cardInfo);
        }

        // The duplicate filter is local to each call, so calling a Load method twice appends a
        // second set of entries. Lookups still return the first match.
        List<int> loadedCardIdList = new List<int>();
        int cardID = 0;

        //== pathファイル作成 ==
        string assetName = string.Empty;
        foreach (CardInfo cardInfo in mainCardInfoAr)
        {
            cardID = cardInfo.ID;

            // ダブりチェック
            if (loadedCardIdList.Contains(cardID))
            {
                // ダブっていたら何もしない
                continue;
            }
            else
            {
                loadedCardIdList.Add(cardID);
            }

            assetName = string.Format("cha_2d_face_{0:D5}", cardID);
            _pAssetBundleManager.LoadRequest(
                typeof(Texture2D),
                "Bundle/Trimmed_BustUp",
                assetName
                );
            _faceData.Add(new CharaTexData(cardID, assetName));

            assetName = string.Format("cha_2d_whole_{0:D5}", cardID);
            _pAssetBundleManager.LoadRequest(
                typeof(Texture2D),
                "Bundle/Trimmed_Whole",
                assetName
                );
            _bodyData.Add(new CharaTexData(cardID, assetName));

            assetName = string.Format("cha_2d_icon_{0:D5}", cardID);
            _pAssetBundleManager.LoadRequest(
                typeof(Texture2D),
                "Bundle/Card_Icon",
                assetName
                );
            _iconData.Add(new CharaTexData(cardID, assetName));
        }
    }

    /// <summary>
    /// Adds face and whole-body textures for one more card. Each is requested only when GetObject
    /// finds nothing under that name yet, and no icon is requested.
    /// </summary>
    public void LoadExtraCharaFaceAndBody(int cid)
    {
        string assetName = string.Format("cha_2d_face_{0:D5}", cid);
        if (_pAssetBundleManager.GetObject(typeof(Texture2D), assetName, null) == null)
        {
            _pAssetBundleManager.LoadRequest(
                typeof(Texture2D),
                "Bundle/Trimmed_BustUp",
                assetName
                );
            _faceData.Add(new CharaTexData(cid, assetName));
        }

        assetName = string.Format("cha_2d_whole_{0:D5}", cid);
        if (_pAssetBundleManager.GetObject(typeof(Texture2D), assetName, null) == null)
        {
            _pAssetBundleManager.LoadRequest(
                typeof(Texture2D),
                "Bundle/Trimmed_Whole",
                assetName
                );
            _bodyData.Add(new CharaTexData(cid, assetName));
        }
    }

    public Texture2D GetFaceTexture(int cid)
    {
        // Linear search that fetches by the name of the first entry with this id. Returns null
        // when the id was never requested through this component.
        foreach (CharaTexData data in _faceData)
        {
            if (data._cid == cid)
            {
                return (Texture2D)_pAssetBundleManager.GetObject(
                    typeof(Texture2D),
                    data._texName,
                    null);
            }
        }
        return null;
    }
    public Texture2D GetBodyTexture(int cid)
    {
        // Same lookup as GetFaceTexture, over the whole-body list.
        foreach (CharaTexData data in _bodyData)
        {
            if (data._cid == cid)
            {
                return (Texture2D)_pAssetBundleManager.GetObject(
                    typeof(Texture2D),
                    data._texName,
                    null);
            }
        }
        return null;
    }
    public Texture2D GetIconTexture(int cid)
    {
        // Same lookup as GetFaceTexture, over the icon list.
        foreach (CharaTexData data in _iconData)
        {
            if (data._cid == cid)
            {
                return (Texture2D)_pAssetBundleManager.GetObject(
                    typeof(Texture2D),
                    data._texName,
                    null);
            }
        }
        return null;
    }
}
