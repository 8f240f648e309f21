using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Reflection;
using System.Text;
using System;

/// <summary>
/// Only one live instance is expected. A second Awake asserts and returns early, leaving the first
/// instance and its provider in place, so a duplicate component on another object does not replace
/// the shared provider.
/// </summary>
public class DataAccessor : MonoBehaviour {
    /// <summary>
    /// Set once by the first Awake. It is used only to detect a second Awake and to let
    /// CheckInstance assert that initialization happened.
    /// </summary>
    private static DataAccessor _inst;
    /// <summary>
    /// Holds the cards from the latest CARD_LIST node. Every CARD_LIST node resets it to null, and
    /// only an APPEND node fills it, so after a dispatch it is non-null only if that dispatch
    /// appended cards. receivePresent reads it right after dispatching to decide whether the reward
    /// card list should be cleared.
    /// </summary>
    private CardInfo[] _addCardArray;
    /// <summary>
    /// While true, a CARD_LIST APPEND adds its cards to the reward card list without creating a new
    /// list first. This lets receivePresent, which opens the list itself, collect cards from
    /// several presents into one list. receivePresent sets it for multi-present responses and
    /// clears it after any successful response.
    /// </summary>
    private bool _presentCardMergeMode;
    /// <summary>
    /// Transaction currently being sent by FinishPurchase. A call with the same ID while it is set
    /// is logged and dropped, which keeps a purchase from being reported twice. It is reset to
    /// empty when the stonePurchase callback has handled the outcome.
    /// </summary>
    private string _nowTransactionID = string.Empty;
    /// <summary>
    /// Static and created in Awake as a component on the same GameObject. Each request, download
    /// and master-data call is routed through it, and getWebURL and isNeedRelogin read it without
    /// calling CheckInstance, so they need Awake to have run first.
    /// </summary>
    private static ServerProvider _provider = null;

    /// <summary>
    /// Joins the provider's host and a relative path with one slash. For example, host "H" and path
    /// "img/a.png" give "H/img/a.png". A path that already starts with a slash keeps it, so the
    /// result contains two slashes.
    /// </summary>
    public string getWebURL(string path) {
        return _provider.ServerHost + "/" + path;
    }

    /// <summary>
    /// Unity calls this before Start. Because _provider is static, code on another object that
    /// calls into this class before this Awake runs finds _provider still null.
    /// </summary>
    void Awake() {
        if(_inst != null) {
            DebugUtils.Assert(false, "DataAccessor Awake() is called twice ");
            return;
        }
        _inst = this;

        // The component is added by type name and cast with "as", so the provider lives on the
        // same GameObject as this accessor. Deactivating that object stops the coroutines this
        // class starts on it.
        _provider = gameObject.AddComponent("ServerProvider") as ServerProvider;
        _presentCardMergeMode = false;
    }

    /// <summary>
    /// Exposes the shared provider to other code so they use the same host and session state as the
    /// request methods here.
    /// </summary>
    public ServerProvider provider {
        get { return _provider; }
    }

    /// <summary>
    /// Only reports through DebugUtils.Assert and does not return or throw itself. Callers go on to
    /// use _provider right after it, so whether a missing provider halts anything depends on
    /// DebugUtils.
    /// </summary>
    private void CheckInstance() {
        DebugUtils.Assert(_inst != null, "inst = NULL");
        DebugUtils.Assert(_provider != null, "prov = NULL");
    }

    /// <summary>
    /// Maps a response dictionary to a DP_RESULT. "res" takes precedence and is parsed as an
    /// integer cast straight to the enum, so any number the server sends becomes a value even if it
    /// has no name. Otherwise "status" is compared without case: "successful" gives OK, and "error"
    /// with status_no 15 gives ERR_PURCHASE_ALREADY_INSERTED. Any other combination or missing key
    /// gives ERR_UNKNOWN; for example {"status":"Error","status_no":3} yields ERR_UNKNOWN. A null
    /// dictionary throws at the first ContainsKey.
    /// </summary>
    private DP_RESULT getAPIResult(Dictionary<string, object> result) {
        DP_RESULT resultENUM = DP_RESULT.ERR_UNKNOWN;
        // A non-numeric "res" value makes int.Parse throw instead of falling back to ERR_UNKNOWN.
        if (result.ContainsKey("res")) {
            resultENUM = (DP_RESULT)(int.Parse(result["res"].ToString()));
        } else if (result.ContainsKey("status")) {
            string status = result["status"].ToString();

            if (status.ToLower() == "successful") {
                resultENUM = DP_RESULT.OK;
            } else if (status.ToLower() == "error") {
                // Convert.ToInt32 accepts both a JSON number and a numeric string here. A missing
                // status_no key throws KeyNotFoundException.
                int status_no = Convert.ToInt32(result["status_no"]);

                if (status_no == 15) {
                    resultENUM = DP_RESULT.ERR_PURCHASE_ALREADY_INSERTED;
                }
            }
        }

        return resultENUM;
    }

    // ダウンロードキューを解放する
    public void releaseDownload2(int handle) {
        // Frees a queue entry created by requestDownload2. The handle should not be used with
        // getDownloadInfo or startDownload2 afterwards.
        CheckInstance();

        _provider.releaseDownload2(handle);
    }

    // ダウンロードキューの情報を取得する
    public DownloadInfo getDownloadInfo(int handle) {
        // Returns the provider's record for a handle. startDownload2's completion callback reads
        // the same record.
        CheckInstance();

        return _provider.getDownloadInfo(handle);
    }

    //! ダウンロードキューを追加する (ダウンロード用関数)
    public int requestDownload2(DeliverFileInfo fileinfo) {
        // Queues a bundle with the provider and returns the handle that startDownload2,
        // getDownloadInfo and releaseDownload2 take.
        CheckInstance();
        return _provider.requestDownloadBundle(fileinfo);
    }


    /// <summary>
    /// Runs the provider's download coroutine on this component. The WebClient callback is passed
    /// through unchanged, so whatever it configures is decided by the caller.
    /// </summary>
    public void downloadFile(Action<WebClient> wc, DeliverFileInfo info) {
        CheckInstance();
        StartCoroutine(_provider.downloadFile(wc, info));
    }

    //! ダウンロード開始
    public void startDownload2(Action<DP_RESULT> resultCallBack, int handle) {
        // Starts the queued download for the handle and forwards the provider's DP_RESULT to the
        // caller once the coroutine reports. The coroutine belongs to this MonoBehaviour, so it
        // stops if the object is deactivated or destroyed.
        CheckInstance();
        StartCoroutine(_provider.downloadFile2((DP_RESULT result) => {
            DeliverFileInfo info = _provider.getDownloadInfo(handle).info;

            // ダウンロード結果を通知する
            resultCallBack(result);
        },
        handle));
    }

    /// <summary>
    /// Runs the provider's login coroutine and lets provider.checkLogin turn the raw reply into a
    /// DP_RESULT. processError and useFbToken are passed to the provider unchanged, and no body
    /// dispatch happens here.
    /// </summary>
    public void startLogin(Action<DP_RESULT> resultCallBack, bool processError, bool useFbToken = true) {
        CheckInstance();
        StartCoroutine(_provider.login(delegate(object data) {
            DP_RESULT result = _provider.checkLogin(data);
            resultCallBack(result);
        }, processError, useFbToken));
    }

    /// <summary>
    /// Applies one body node to client state. "type", "proc" and "data" must each exist and be
    /// non-null; the first one missing returns TYPE_ERROR, PROC_ERROR or DATA_ERROR respectively in
    /// that order, and that code goes into the dispatch result list in place of the node's type.
    /// Otherwise it switches on type and then on proc and returns the parsed type, even when that
    /// proc is ignored for that type. Callers such as getFriendList test the returned list for a
    /// specific type to learn whether the server sent that data.
    /// </summary>
    private RES_TYPE processServerData(Dictionary<string, object> node) {
        // 必須キーの存在チェック
        if(!node.ContainsKey("type") || node["type"] == null) {
            return RES_TYPE.TYPE_ERROR;
        }
        if (!node.ContainsKey("proc") || node["proc"] == null) {
            return RES_TYPE.PROC_ERROR;
        }
        if (!node.ContainsKey("data") || node["data"] == null) {
            return RES_TYPE.DATA_ERROR;
        }

        // The values go through ToString and int.Parse, so both 7 and "7" are accepted, while a
        // fractional or non-numeric value throws. Out-of-range numbers become unnamed enum values
        // and fall to the default branches.
        RES_TYPE type = (RES_TYPE)(int.Parse(node["type"].ToString()));
        RES_PROC proc = (RES_PROC)(int.Parse(node["proc"].ToString()));

        // Records that a proc changed the cache. Among the branches shown it only controls whether
        // FRIEND_LIST copies its "validtime" into FriendListExpire.
        bool bUpdateCache = false;

        switch (type) {
            // ユーザー情報
            case RES_TYPE.USER_DATA:
            {
                // Absolute level change used after the proc switch to decide whether a level-up
                // event is tracked. It stays 0 for APPEND, REMOVE and unknown procs.
                int levelDiff = 0;
                PlayerInfo newPlayer = new PlayerInfo();

                switch(proc) {
                    case RES_PROC.REPLACE:
                    {
                        bUpdateCache = true;

                        // REPLACE builds a fresh PlayerInfo from the data and then compares it
                        // with the old player. If the old level was 0 the difference is the new
                        // level (0 to 5 gives 5); otherwise it is the absolute gap (12 to 14 gives
                        // 2). With no previous player the difference stays 0, so a first load
                        // tracks nothing.
                        MiniJSON.Json.ToObject(newPlayer, node["data"]);
                        // レベルアップの算出
                        if(DataManager.user.player != null) {
                            if (DataManager.user.player.lv == 0) {
                                levelDiff = newPlayer.lv;
                            } else {
                                levelDiff = Math.Abs(DataManager.user.player.lv - newPlayer.lv);
                            }
                        }
                        DataManager.user.player = newPlayer;
                        // heroName falls back to the player's name when the data did not provide
                        // one, so later code that escapes heroName (skipTutorial) has a value.
                        // OVERRIDE applies the same fallback.
                        if (DataManager.user.player.heroName == null) {
                            DataManager.user.player.heroName = DataManager.user.player.name;
                        }

                        // チュートリアルが初期化したかどうかをみる
                        Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                        // REPLACE marks a missing "tutorial" key as -1 instead of keeping whatever
                        // default a new PlayerInfo has. "data" must be a JSON object here;
                        // otherwise the "as" cast yields null and ContainsKey throws.
                        if(!data.ContainsKey("tutorial")) {
                            DataManager.user.player.tutorial = -1;
                        }
                        break;
                    }
                    // OVERRIDE hands the existing player object to ToObject instead of a new one,
                    // so fields the data leaves untouched keep their previous values. It needs
                    // DataManager.user.player to already exist.
                    case RES_PROC.OVERRIDE:
                    {
                        levelDiff = DataManager.user.player.lv;

                        int prevTutorial = DataManager.user.player.tutorial;
                        MiniJSON.Json.ToObject(DataManager.user.player, node["data"]);
                        levelDiff = Math.Abs(levelDiff - DataManager.user.player.lv);
                        
                        // A tutorial event is tracked only when the step rises by exactly one. For
                        // example 4 to 5 tracks step 4, while 4 to 6, 5 to 4 or no change track
                        // nothing.
                        if (prevTutorial - DataManager.user.player.tutorial == -1) { // Tutorial Steps only count up
                            EventTracker.TrackTutorialStep(prevTutorial);
                        }

                        if (DataManager.user.player.heroName == null) {
                            DataManager.user.player.heroName = DataManager.user.player.name;
                        }
                        break;
                    }
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }

                // A level event is tracked whenever the level changed. The "from" level is rebuilt
                // as the current level minus levelDiff, so a REPLACE from 12 to 14 gives a
                // difference of 2 and the label "12->14".
                if(levelDiff > 0) {
                    EventTracker.TrackEvent("Player", "Levels", DataManager.user.player.lv.ToString(), null, 0);
					string levelUpString = (DataManager.user.player.lv - levelDiff).ToString() + "->" + DataManager.user.player.lv;
					EventTracker.TrackEventMetaps("Player Lv " + levelUpString, "Level Up", 1);
                }
                
                // Runs for every USER_DATA node whatever its proc, including ignored APPEND and
                // REMOVE nodes. It saves open_id under the "FriendID" PlayerPrefs key and reports
                // the level to the tracker, so a player must already be loaded.
                PlayerPrefs.SetString("FriendID", DataManager.user.player.open_id);
                EventTracker.SetPlayerLevel(DataManager.user.player.lv);
                break;
            }
            // カード情報
            case RES_TYPE.CARD_LIST: {
                // Cleared for every CARD_LIST node so that receivePresent sees cards only when
                // this very dispatch contained an APPEND.
                _addCardArray = null;

                switch(proc) {
                    // REPLACE swaps in a new card array parsed from the data, and update() is run
                    // on each card before any other code reads them.
                    case RES_PROC.REPLACE: {
                        bUpdateCache = true;

                        DataManager.user.player.card = MiniJSON.Json.ToObjectArray<CardInfo[]>(node["data"]);
                        foreach(CardInfo card in DataManager.user.player.card) {
                            card.update();
                        }

                        break;
                    }
                    // OVERRIDE merges each listed card into the existing CardInfo found by "idx".
                    // Entries without "idx" are skipped, and non-list data is ignored. The card
                    // must already be held, because the lookup result is used directly.
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;

                        List<object> cardList = node["data"] as List<object>;
                        if(cardList != null) {
                            CardInfo card;
                            foreach(object info in cardList) {
                                Dictionary<string, object> data = info as Dictionary<string, object>;
                                if(data.ContainsKey("idx")) {
                                    // "idx" goes through ToString and long.Parse, so a numeric
                                    // string and a JSON number are both accepted.
                                    card = DataManager.user.player.GetCardInfoByIndex(long.Parse(data["idx"].ToString()));
                                    MiniJSON.Json.ToObject(card, data);
                                    card.update();
                                }
                            }
                        }
                        break;
                    }
                    // APPEND merges by idx: a card with an idx already held replaces that entry in
                    // place, otherwise the array grows by one at the end. For example held [1,2]
                    // plus appended [2,3] gives [1, new 2, 3]. Because size grows with each
                    // addition, a second copy of the same idx in one batch replaces the copy just
                    // appended instead of adding twice.
                    case RES_PROC.APPEND: {
                        bUpdateCache = true;

                        _addCardArray = MiniJSON.Json.ToObjectArray<CardInfo[]>(node["data"]);
                        foreach(CardInfo card in _addCardArray) {
                            card.update();
                        }

                        if (_addCardArray != null) {
                            if (DataManager.user.player.card == null) {
                                DataManager.user.player.card = _addCardArray;
                            } else {
                                // size starts at the held length and is bumped after each
                                // Array.Resize so the inner search also covers cards appended
                                // earlier in this batch.
                                int size = DataManager.user.player.card.Length;

                                foreach(CardInfo appendCard in _addCardArray) {
                                    bool replace = false;
                                    for(int i = 0; i < size; ++i) {
                                        if(DataManager.user.player.card[i].idx == appendCard.idx) {
                                            DataManager.user.player.card[i] = appendCard;
                                            replace = true;
                                            break;
                                        }
                                    }
                                    if(replace) {
                                        continue;
                                    }
                                    Array.Resize(ref DataManager.user.player.card, size+1);
                                    DataManager.user.player.card[size] = appendCard;
                                    ++size;
                                }
                            }
                            // Outside merge mode each APPEND starts a new reward card list. In
                            // merge mode receivePresent has already created the list and cards
                            // accumulate in it. Replaced cards are also added to the reward list,
                            // not only new ones.
                            if(_presentCardMergeMode == false) {
                                SeqReward.CreateNewCardList();
                            }
                            foreach(CardInfo info in _addCardArray) {
                                SeqReward.AddCardList(info);
                            }
                        }
                        break;
                    }
                    // REMOVE collects the "idx" values of the listed entries and removes them in
                    // one RemoveCards call. Entries without "idx" are skipped, and non-list data
                    // results in an empty array being passed.
                    case RES_PROC.REMOVE: {
                        bUpdateCache = true;

                        // 削除はIDで削除する
                        List<long> removeList = new List<long>();
                        List<object> infoList = node["data"] as List<object>;
                        if (infoList != null) {
                            foreach (object info in infoList) {
                                Dictionary<string, object> data = info as Dictionary<string, object>;
                                if (data.ContainsKey("idx")) {
                                    removeList.Add(long.Parse(data["idx"].ToString()));
                                }
                            }
                        }

                        DataManager.user.player.RemoveCards(removeList.ToArray());
                        break;
                    }
                    default:
                        break;
                }
                break;
            }
            // アイテム情報
            case RES_TYPE.ITEM_LIST:
                // REPLACE, OVERRIDE and APPEND all behave the same for items: each entry sets the
                // count to "cnt" rather than adding to it. For example, APPEND {item_id:5, cnt:3}
                // leaves item[5] at 3 even if it held 7. REMOVE is ignored.
                switch (proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE:
                    case RES_PROC.APPEND: {
                        bUpdateCache = true;

                        List<object> itemList = node["data"] as List<object>;
                        if (itemList != null) {
                            foreach (object info in itemList) {
                                Dictionary<string, object> item = info as Dictionary<string, object>;
                                // Entries must carry both "item_id" and "cnt". Ids are accepted
                                // only from 1 to 999999, and anything else is skipped without
                                // error.
                                if (item.ContainsKey("item_id") && item.ContainsKey("cnt")) {
                                    int id = int.Parse(item["item_id"].ToString());
                                    if (0 < id && id < 1000000) {
                                        DataManager.user.player.item[id] = int.Parse(item["cnt"].ToString());
                                        string name = DataManager.item.GetName(id);
									    EventTracker.TrackEvent("Economy", name, DataManager.user.player.item[id].ToString(), item["cnt"].ToString(), 0);
										EventTracker.TrackEventMetaps("Economy", name, DataManager.user.player.item[id]);
                                    }
                                }
                            }
                        }
                        break;
                    }
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }
                break;
            // フレンドリスト
            case RES_TYPE.FRIEND_LIST: {
                // FRIEND_LIST data must be a JSON object holding a "list". Any other shape returns
                // DATA_ERROR, so getFriendList does not find FRIEND_LIST in the result list and
                // reports ERR_NOT_FOUND.
                Dictionary<string, object> dataDict = node["data"] as Dictionary<string, object>;
                if(dataDict == null) {
                    return RES_TYPE.DATA_ERROR;
                }
                // extra_ap_time is copied only while the ap_buddy status from GAME_DATA is 1. A
                // GAME_DATA node that sets apBuddy must therefore come before this node for the
                // value to be used.
                if(DataManager.gameinfo.apBuddy != null && DataManager.gameinfo.apBuddy.status == 1 && dataDict.ContainsKey("extra_ap_time")){
                    DataManager.user.player.extra_ap_time = Convert.ToInt32(dataDict["extra_ap_time"]);
                }

                switch(proc) {
                    // REPLACE takes the new list as is, marks every entry as a friend, and resets
                    // friendCnt to its length. getFriendList compares that count with the list
                    // length to decide whether to refetch.
                    case RES_PROC.REPLACE:
                        bUpdateCache = true;

                        DataManager.user.friendList = MiniJSON.Json.ToObjectArray<FriendInfo[]>(dataDict["list"]);
                        foreach(FriendInfo fInfo in DataManager.user.friendList) {
                            fInfo.card.update();
                            fInfo.isFriend = true;
                        }

                        DataManager.user.player.friendCnt = DataManager.user.friendList.Length;

                        break;
                    // OVERRIDE keeps current friends whose uid is not in the new list and then
                    // appends all new entries, so updated friends move to the end. For example
                    // current [A,B,C] with new [B',D] gives [A,C,B',D]. friendList must already
                    // exist.
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;

                        FriendInfo[] newList = MiniJSON.Json.ToObjectArray<FriendInfo[]>(dataDict["list"]);
                        
                        // Current entries are copied into a fresh list rather than edited in
                        // place, so the array is replaced in one assignment.
                        List<FriendInfo> overrideList = new List<FriendInfo>();
                        foreach(FriendInfo currentInfo in DataManager.user.friendList) {
                            bool add = false;
                            foreach(FriendInfo newInfo in newList) {
                                if(currentInfo.uid == newInfo.uid) {
                                    add = true;
                                    break;
                                }
                            }
                            if(add == false) {
                                overrideList.Add(currentInfo);
                            }
                        }
                        foreach(FriendInfo fInfo in newList) {
                            fInfo.card.update();
                            fInfo.isFriend = true;
                            overrideList.Add(fInfo);
                        }

                        DataManager.user.friendList = overrideList.ToArray();
                        DataManager.user.player.friendCnt = DataManager.user.friendList.Length;
                        
                        break;
                    }
                    // REMOVE keeps every current friend whose uid is absent from the listed
                    // entries. Only uid is compared; the other fields of the listed entries are
                    // not read.
                    case RES_PROC.REMOVE: {
                        bUpdateCache = true;

                        FriendInfo[] removeList = MiniJSON.Json.ToObjectArray<FriendInfo[]>(dataDict["list"]);
                        List<FriendInfo> newList = new List<FriendInfo>();
                        foreach(FriendInfo fInfo in DataManager.user.friendList) {
                            bool add = true;
                            foreach(FriendInfo listInfo in removeList) {
                                if(fInfo.uid == listInfo.uid) {
                                    add = false;
                                    break;
                                }
                            }
                            if(add) {
                                newList.Add(fInfo);
                            }
                        }
                        DataManager.user.friendList = newList.ToArray();
                        DataManager.user.player.friendCnt = DataManager.user.friendList.Length;

                        break;
                    }
                    // APPEND merges by uid in the same way as the card APPEND: a matching uid
                    // replaces the entry in place and a new uid grows the array by one. Entries
                    // are marked as friends before merging.
                    case RES_PROC.APPEND: {
                        bUpdateCache = true;

                        FriendInfo[] addArray = MiniJSON.Json.ToObjectArray<FriendInfo[]>(dataDict["list"]);
                        foreach (FriendInfo fInfo in addArray) {
                            fInfo.isFriend = true;
                            fInfo.card.update();
                        }
                        if (addArray != null) {
                            if (DataManager.user.friendList == null) {
                                DataManager.user.friendList = addArray;
                            } else {
                                // The search covers entries appended earlier in this batch,
                                // because size grows with each append.
                                int size = DataManager.user.friendList.Length;

                                foreach (FriendInfo fi in addArray) {
                                    bool replace = false;
                                    for (int i = 0; i < size; ++i) {
                                        if (DataManager.user.friendList[i].uid == fi.uid) {
                                            DataManager.user.friendList[i] = fi;
                                            replace = true;
                                            break;
                                        }
                                    }
                                    if (replace) {
                                        continue;
                                    }
                                    Array.Resize(ref DataManager.user.friendList, size + 1);
                                    DataManager.user.friendList[size] = fi;
                                    ++size;
                                }
                            }
                        }
                        // friendCnt is refreshed even when the parsed array was null, so it tracks
                        // the current list length either way.
                        DataManager.user.player.friendCnt = DataManager.user.friendList.Length;

                        break;
                    }
                    default: {
                        break;
                    }
                }

                // The expiry is updated only when a proc changed the list, so an ignored proc
                // cannot extend how long the cached list counts as fresh.
                if(bUpdateCache) {
                    if(dataDict.ContainsKey("validtime")) {
                        DataManager.user.FriendListExpire = int.Parse(dataDict["validtime"].ToString());
                    }
                }

                break;
            }
            // Place and event-place lists share one path. REPLACE, OVERRIDE and APPEND all pass
            // the list to map.updatePlaceFlag, REMOVE is ignored, and non-list data does nothing.
            case RES_TYPE.PLACE_LIST:
            case RES_TYPE.EVENT_PLACE_LIST:{
                List<object> data = node["data"] as List<object>;

                switch(proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE:
                    case RES_PROC.APPEND: {
                        bUpdateCache = true;
                        if (data != null) {
                            DataManager.map.updatePlaceFlag(data);
                        }
                        break;
                    }
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }
                break;
            }
            // The three quest list types share this path and pass their own type down so
            // DataManager.quest keeps them apart.
            case RES_TYPE.MAIN_QUEST_LIST:
            case RES_TYPE.CHARA_QUEST_LIST:
            case RES_TYPE.OTHER_QUEST_LIST: {
                List<object> data = node["data"] as List<object>;

                // The updated flag is raised for every such node, including REMOVE and unknown
                // procs, before the proc is examined.
                DataManager.quest.isQuestUpdated = true;

                switch(proc) {
                    // Only REPLACE clears the current list of this type first; OVERRIDE and APPEND
                    // update entries on top of what is held. Non-list data skips both steps.
                    case RES_PROC.REPLACE: {
                        bUpdateCache = true;
                        if (data != null) {
                            DataManager.quest.clearCurrent(type);
                            DataManager.quest.updateCurrent(type, data);
                        }
                        break;
                    }
                    case RES_PROC.OVERRIDE:
                    case RES_PROC.APPEND: {
                        bUpdateCache = true;
                        if (data != null) {
                            DataManager.quest.updateCurrent(type, data);
                        }
                        break;
                    }
                    // REMOVE passes the listed entries to removeCurrent for this quest type. How
                    // entries are matched is decided there.
                    case RES_PROC.REMOVE: {
                        bUpdateCache = true;
                        if (data != null) {
                            DataManager.quest.removeCurrent(type, data);
                        }
                        break;
                    }
                    default:
                        break;
                }
                break;
            }
            // HELP_LIST data must be a JSON object with a "list". Otherwise DATA_ERROR is
            // returned, and getHelperList reports ERR_NOT_FOUND and clears the helper list.
            case RES_TYPE.HELP_LIST: {
                Dictionary<string, object> dataDict = node["data"] as Dictionary<string, object>;
                if(dataDict == null) {
                    return RES_TYPE.DATA_ERROR;
                }

                switch(proc) {
                    case RES_PROC.REPLACE: {
                        bUpdateCache = true;

                        // update() is run on each helper's card before helperMaster is replaced.
                        // getHelperList then rebuilds the helper list from helperMaster.
                        FriendInfo[] helpInfo = MiniJSON.Json.ToObjectArray<FriendInfo[]>(dataDict["list"]);
                        foreach(FriendInfo info in helpInfo) {
                            info.card.update();
                        }
                        DataManager.battle.helperMaster = helpInfo;
                        // Without "validtime" the expiry becomes the current server time.
                        // getHelperList treats the cache as fresh while helperValidTime is at
                        // least the server time, so such a list stays fresh only until the server
                        // clock moves past it.
                        if(dataDict.ContainsKey("validtime")) {
                            DataManager.battle.helperValidTime = int.Parse(dataDict["validtime"].ToString());
                        } else {
                            DataManager.battle.helperValidTime = DataManager.getServerTime();
                        }

                        break;
                    }
                    // OVERRIDE merges by uid the same way as the friend OVERRIDE: untouched
                    // helpers stay in order and the new entries follow them. helperMaster must
                    // already exist.
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;

                        FriendInfo[] newList = MiniJSON.Json.ToObjectArray<FriendInfo[]>(dataDict["list"]);
                        List<FriendInfo> overrideList = new List<FriendInfo>();
                        foreach(FriendInfo currentInfo in DataManager.battle.helperMaster) {
                            bool add = false;
                            foreach(FriendInfo newInfo in newList) {
                                if(currentInfo.uid == newInfo.uid) {
                                    add = true;
                                    break;
                                }
                            }
                            if(add == false) {
                                overrideList.Add(currentInfo);
                            }
                        }
                        foreach(FriendInfo fInfo in newList) {
                            fInfo.card.update();
                            overrideList.Add(fInfo);
                        }
                        DataManager.battle.helperMaster = overrideList.ToArray();

                        if(dataDict.ContainsKey("validtime")) {
                            DataManager.battle.helperValidTime = int.Parse(dataDict["validtime"].ToString());
                        } else {
                            DataManager.battle.helperValidTime = DataManager.getServerTime();
                        }
                        break;
                    }
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }

                break;
            }
            // Offered-friend data must be a JSON object with "list". REPLACE and OVERRIDE both
            // replace the whole list, and APPEND and REMOVE are ignored.
            case RES_TYPE.FRIEND_OFFERED_LIST: {
                Dictionary<string, object> dataDict = node["data"] as Dictionary<string, object>;
                if (dataDict == null) {
                    return RES_TYPE.DATA_ERROR;
                }

                switch (proc) {
                    // OfferedListExpire is written only when "validtime" is present, so a reply
                    // without it keeps the old expiry, which getFriendOfferedList compares against
                    // the server time.
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;

                        DataManager.user.offeredList = MiniJSON.Json.ToObjectArray<FriendInfo[]>(dataDict["list"]);
                        foreach (FriendInfo fInfo in DataManager.user.offeredList) {
                            fInfo.card.update();
                        }

                        if(dataDict.ContainsKey("validtime")) {
                            DataManager.user.OfferedListExpire = int.Parse(dataDict["validtime"].ToString());
                        }
                        break;
                    }
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }

                break;
            }
            // USER_PARAM needs JSON-object data. Only "friend_offered" is read; it replaces
            // offeredCount with a new object, whose validtime questEntry and getFriendOfferedList
            // check.
            case RES_TYPE.USER_PARAM: {
                Dictionary<string, object> dataDict = node["data"] as Dictionary<string, object>;
                if (dataDict == null) {
                    return RES_TYPE.DATA_ERROR;
                }

                switch (proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;

                        if (dataDict.ContainsKey("friend_offered")) {
                            DataManager.user.offeredCount = new FriendOfferedCount();
                            MiniJSON.Json.ToObject(DataManager.user.offeredCount, dataDict["friend_offered"]);
                        }
                        break;
                    }
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }

                break;
            }
            // レイドクエスト
            case RES_TYPE.RAID_BOSS_LIST: {
                // Raid boss data is a list. REPLACE and OVERRIDE both replace the whole event
                // list, and APPEND is ignored.
                List<object> raidList = node["data"] as List<object>;

                switch(proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;

                        if (raidList != null) {
                            DataManager.raid.raidEventList = MiniJSON.Json.ToObjectArray<RaidInfo[]>(raidList);
                            foreach (RaidInfo raidInfo in DataManager.raid.raidEventList) {
                                // Each boss name is copied from the character master by
                                // boss_eneid, so getMasterCharaInfo must have finished loading
                                // (including its thread) before raid lists arrive.
                                int charaId = raidInfo.boss_param.boss_eneid;
                                charaParameter charaParam = DataManager.chara.get(charaId);
                                DebugUtils.Assert(charaParam != null, "Missing Raid Boss Info");
                                raidInfo.boss_param.name = charaParam.name;
                            }
                        }

                        break;
                    }
                    // REMOVE drops held raids whose boss_id appears in the listed entries.
                    case RES_PROC.REMOVE: {
                        bUpdateCache = true;
                        if (raidList != null) {
                            RaidInfo[] raidInfos = DataManager.raid.raidEventList;
                            RaidInfo[] removelist = MiniJSON.Json.ToObjectArray<RaidInfo[]>(raidList);

                            // Removal happens on a copy while the loop walks the original array,
                            // so the collection being enumerated is never changed.
                            List<RaidInfo> newlist = new List<RaidInfo>(raidInfos);
                            
                            foreach (RaidInfo rInfo in raidInfos) {
                                foreach (RaidInfo removeInfo in removelist) {
                                    if (rInfo.boss_id == removeInfo.boss_id)
                                        newlist.Remove(rInfo);
                                }
                            }
                            DataManager.raid.raidEventList = newlist.ToArray();
                        }
                        break;
                    }
                    case RES_PROC.APPEND:
                    default:
                        break;
                }
                break;
            }
            // GET_CARD_ID data must be a list of integers. Non-list data leaves ownedCard
            // untouched for every proc.
            case RES_TYPE.GET_CARD_ID: {
                List<object> dataList = node["data"] as List<object>;
                if (dataList != null) {
                    switch(proc) {
                        case RES_PROC.REPLACE:
                        case RES_PROC.OVERRIDE: {
                            bUpdateCache = true;
                            // REPLACE and OVERRIDE both replace the owned set wholesale.
                            DataManager.user.player.ownedCard = MiniJSON.Json.ToObjectArray<int[]>(dataList);
                            break;
                        }
                        // APPEND adds only ids not already owned, so the array stays free of
                        // duplicates. For example [3,5] plus [5,7] gives [3,5,7].
                        case RES_PROC.APPEND: {
                            bUpdateCache = true;
                            int[] cardArray = MiniJSON.Json.ToObjectArray<int[]>(dataList);
                            if (cardArray != null) {
                                if (DataManager.user.player.ownedCard == null) {
                                    DataManager.user.player.ownedCard = cardArray;
                                } else {
                                    int size = DataManager.user.player.ownedCard.Length;
                                    foreach (int cid in cardArray) {
                                        if (!DataManager.user.player.ownedCard.Contains(cid)) {
                                            Array.Resize(ref DataManager.user.player.ownedCard, size + 1);
                                            DataManager.user.player.ownedCard[size] = cid;
                                            ++size;
                                        }
                                    }
                                }
                            }
                            break;
                        }
                        case RES_PROC.REMOVE:
                        default:
                            break;
                    }
                }
                break;
            }
            // TMP_DATA carries counters in a JSON object, and non-object data changes nothing.
            // REPLACE resets, OVERRIDE sets only the keys present, and APPEND adds to the present
            // count. stonePurchase builds such a node with only "present_cnt" to raise the count
            // locally.
            case RES_TYPE.TMP_DATA: {
                switch (proc) {
                    case RES_PROC.REPLACE: {
                        bUpdateCache = true;
                        Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                        if (data != null) {
                            // REPLACE treats missing keys as zero, so a reply without
                            // "present_cnt" or "raid_cnt" zeroes those counters. The raid open
                            // flag is changed only when "raid_flag" is present.
                            DataManager.user.player.presentCnt = (data.ContainsKey("present_cnt")) ? int.Parse(data["present_cnt"].ToString()) : 0;
                            bool old_raidFlag = false;

                            if (data.ContainsKey("raid_flag")) {
                                old_raidFlag = bool.Parse(data["raid_flag"].ToString());
                                DataManager.raid.changeOpenFlag(old_raidFlag);
                            }

                            DataManager.raid.numBoss = (data.ContainsKey("raid_cnt")) ? int.Parse(data["raid_cnt"].ToString()) : 0;
                        }
                        break;
                    }
                    // OVERRIDE leaves counters untouched when their keys are absent. A raid flag
                    // of true without "raid_cnt" adds one boss to numBoss.
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;
                        Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                        if (data != null) {
                            if (data.ContainsKey("present_cnt")) {
                                DataManager.user.player.presentCnt = int.Parse(data["present_cnt"].ToString());
                            }

                            if (data.ContainsKey("raid_flag")) {
                                bool raid_flag = bool.Parse(data["raid_flag"].ToString());
                                DataManager.raid.changeOpenFlag(raid_flag);

                                if (data.ContainsKey("raid_cnt")) {
                                    DataManager.raid.numBoss = int.Parse(data["raid_cnt"].ToString());
                                } else if (raid_flag == true) {
                                    DataManager.raid.numBoss += 1;
                                }
                            } else if (data.ContainsKey("raid_cnt")) {
                                DataManager.raid.numBoss = int.Parse(data["raid_cnt"].ToString());
                            }
                        }
                        break;
                    }
                    // APPEND adds "present_cnt" to the held count, so presentCnt 3 with
                    // {present_cnt:2} becomes 5. The raid keys are handled as in OVERRIDE.
                    case RES_PROC.APPEND: {
                        bUpdateCache = true;
                        Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                        if (data != null) {
                            if (data.ContainsKey("present_cnt")) {
                                DataManager.user.player.presentCnt += int.Parse(data["present_cnt"].ToString());
                            }

                            if (data.ContainsKey("raid_flag")) {
                                bool raid_flag = bool.Parse(data["raid_flag"].ToString());
                                DataManager.raid.changeOpenFlag(raid_flag);

                                if (data.ContainsKey("raid_cnt")) {
                                    DataManager.raid.numBoss = int.Parse(data["raid_cnt"].ToString());
                                } else if (raid_flag == true) {
                                    DataManager.raid.numBoss += 1;
                                }
                            } else if (data.ContainsKey("raid_cnt")) {
                                DataManager.raid.numBoss = int.Parse(data["raid_cnt"].ToString());
                            }
                        }
                        break;
                    }
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }
                break;
            }
            // Presents arrive as a list. REPLACE replaces the list and REMOVE deletes by idx, and
            // both reset presentCnt to the resulting length. APPEND is ignored.
            case RES_TYPE.PRESENT_LIST: {
                List<object> presentList = node["data"] as List<object>;

                switch (proc) {
                    case RES_PROC.REPLACE: {
                        bUpdateCache = true;
                        if (presentList != null) {
                            DataManager.user.player.presentList = MiniJSON.Json.ToObjectArray<PresentInfo[]>(presentList);
                            DataManager.user.player.presentCnt =
                                (DataManager.user.player.presentList != null) ? DataManager.user.player.presentList.Length : 0;
                        }
                        break;
                    }
                    // REMOVE needs presentList to already exist.
                    case RES_PROC.REMOVE: {
                        bUpdateCache = true;
                        if (presentList != null) {
                            PresentInfo[] orgList = DataManager.user.player.presentList;
                            PresentInfo[] removeArray = MiniJSON.Json.ToObjectArray<PresentInfo[]>(presentList);

                            // Removal works on a copy while the original array is walked, and it
                            // matches on idx only.
                            List<PresentInfo> newlist = new List<PresentInfo>(orgList);
                            foreach (PresentInfo pInfo in orgList) {
                                foreach (PresentInfo removeInfo in removeArray) {
                                    if (pInfo.idx == removeInfo.idx) {
                                        newlist.Remove(pInfo);
                                    }
                                }
                            }
                            DataManager.user.player.presentList = newlist.ToArray();
                            DataManager.user.player.presentCnt =
                                (DataManager.user.player.presentList != null) ? DataManager.user.player.presentList.Length : 0;
                        }
                        break;
                    }
                    case RES_PROC.APPEND:
                    default:
                        break;
                }
                break;
            }
            // GAME_DATA data is a JSON object of optional sections, and REPLACE and OVERRIDE treat
            // it the same. A section present with a value replaces its DataManager.gameinfo object
            // with a fresh one, and an absent section keeps the old object. For "pvp", "arena",
            // "ap_buddy" and "vip" a null value also keeps the old object, while a null "crafting"
            // clears it.
            case RES_TYPE.GAME_DATA: {
                Dictionary<string, object> dataDict = node["data"] as Dictionary<string, object>;
                switch (proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;

                        // "global", "raid", "cover" and "version" are rebuilt whenever their key
                        // exists, without a null check.
                        if (dataDict.ContainsKey("global")) {
                            DataManager.gameinfo.settings = new GlobalInfo();
                            MiniJSON.Json.ToObject(DataManager.gameinfo.settings, dataDict["global"]);
                        }
                        if (dataDict.ContainsKey("raid")) {
                            DataManager.gameinfo.raid = new RaidEvent();
                            MiniJSON.Json.ToObject(DataManager.gameinfo.raid, dataDict["raid"]);
                        }
                        if (dataDict.ContainsKey("cover")) {
                            DataManager.gameinfo.cover = new CoverEvent();
                            MiniJSON.Json.ToObject(DataManager.gameinfo.cover, dataDict["cover"]);
                        }
                        if (dataDict.ContainsKey("version")) {
                            DataManager.gameinfo.version = new VersionInfo();
                            MiniJSON.Json.ToObject(DataManager.gameinfo.version, dataDict["version"]);
                        }
                        if(dataDict.ContainsKey("pvp")) {
                            if(dataDict["pvp"] != null) {
                                DataManager.gameinfo.gauntlet = new AreaStatus();
                                MiniJSON.Json.ToObject(DataManager.gameinfo.gauntlet, dataDict["pvp"]);
                            }
                        }
                        if (dataDict.ContainsKey("crafting")) {
                            if (dataDict["crafting"] == null) {
                                DataManager.gameinfo.crafting = null;
                            } else {
                                DataManager.gameinfo.crafting = new CraftingStatus();
                                MiniJSON.Json.ToObject(DataManager.gameinfo.crafting, dataDict["crafting"]);
                            }
                        }
                        if(dataDict.ContainsKey("arena")) {
                            if(dataDict["arena"] != null) {
                                DataManager.gameinfo.arena = new ArenaStatus();
                                MiniJSON.Json.ToObject(DataManager.gameinfo.arena, dataDict["arena"]);
                            }
                        }
                        // apBuddy is the object FRIEND_LIST checks before copying extra_ap_time,
                        // so it matters which node comes first in a body.
                        if(dataDict.ContainsKey("ap_buddy")) {
                            if(dataDict["ap_buddy"] != null) {
                                DataManager.gameinfo.apBuddy = new AreaStatus();
                                MiniJSON.Json.ToObject(DataManager.gameinfo.apBuddy, dataDict["ap_buddy"]);
                            }
                        }

                        if (dataDict.ContainsKey("vip")) {
                            if (dataDict["vip"] != null) {
                                DataManager.gameinfo.vipStatus = new VIPStatus();
                                MiniJSON.Json.ToObject(DataManager.gameinfo.vipStatus, dataDict["vip"]);
                                // previousPrysma uses -1 to mean unset, so it is seeded from
                                // total_purchase only on the first VIP data and keeps that value
                                // on later updates.
                                if (PanelVIP.previousPrysma == -1) {
                                    PanelVIP.previousPrysma = DataManager.gameinfo.vipStatus.details.total_purchase;
                                }

                                // A recover value of 0 from the VIP details leaves
                                // DataManager.config unchanged instead of overwriting it with
                                // zero.
                                if(DataManager.gameinfo.vipStatus.details.power_recover != 0)
                                    DataManager.config.power_recover = DataManager.gameinfo.vipStatus.details.power_recover;
                                if(DataManager.gameinfo.vipStatus.details.stamina_recover != 0)
                                    DataManager.config.stamina_recover = DataManager.gameinfo.vipStatus.details.stamina_recover;
                            }
                        }
                        break;
                    }
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }
                break;
            }
            // STONE_CNT data is a plain number. REPLACE and OVERRIDE set the absolute count, and
            // APPEND adds to it. Either way the change is also added to the VIP total_purchase
            // when VIP data is loaded.
            case RES_TYPE.STONE_CNT: {
                switch (proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;
                        if (node.ContainsKey("data")) {
                            // The difference is taken before the overwrite. For example, 100 held
                            // with data 130 gives diff 30; data 80 gives -20 and lowers
                            // total_purchase by 20.
                            int diff = int.Parse(node["data"].ToString()) - DataManager.user.player.soulStone;
                            DataManager.user.player.soulStone = int.Parse(node["data"].ToString());
							EventTracker.TrackEvent("Economy", "Prysma", DataManager.user.player.soulStone.ToString(), diff.ToString(), 0);
							EventTracker.TrackEventMetaps("Economy", "Prysma", DataManager.user.player.soulStone);
                            if (DataManager.gameinfo.vipStatus != null) {
                                DataManager.gameinfo.vipStatus.details.total_purchase += diff;
                            }
                        }
                        break;
                    }
                    // APPEND treats the data itself as the difference. stonePurchase sends a
                    // synthesized node of this shape with the top-up amount.
                    case RES_PROC.APPEND: {
                        bUpdateCache = true;
                        if (node.ContainsKey("data")) {
                            int diff = int.Parse(node["data"].ToString());
                            DataManager.user.player.soulStone += diff;
                            EventTracker.TrackEvent("Economy", "Prysma", DataManager.user.player.soulStone.ToString(), node["data"].ToString(), 0);
							EventTracker.TrackEventMetaps("Economy", "Prysma", DataManager.user.player.soulStone);
                            if (DataManager.gameinfo.vipStatus != null) {
                                DataManager.gameinfo.vipStatus.details.total_purchase += diff;
                            }
                        }
                        break;
                    }
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }
                break;
            }
            // Event user data is merged into the existing DataManager.cover object, which is not
            // replaced.
            case RES_TYPE.EVENT_USER_DATA: {
                Dictionary<string, object> dataDict = node["data"] as Dictionary<string, object>;
                switch (proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;
                        if (dataDict != null) {
                            MiniJSON.Json.ToObject(DataManager.cover, dataDict);

                            // Only REPLACE marks a missing "point" as -1, while OVERRIDE keeps the
                            // previous point value.
                            if (!dataDict.ContainsKey("point") && proc == RES_PROC.REPLACE) {
                                DataManager.cover.point = -1;
                            }
                        }
                        break;
                    }
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }
                break;
            }
            // Raid user data always replaces defeatInfo with a new object for REPLACE and
            // OVERRIDE, so fields missing from the data return to their defaults.
            case RES_TYPE.RAID_USER_DATA: {
                Dictionary<string, object> dataDict = node["data"] as Dictionary<string, object>;
                switch (proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;
                        if (dataDict != null) {
                            DataManager.raid.defeatInfo = new RaidDefeatInfo();
                            MiniJSON.Json.ToObject(DataManager.raid.defeatInfo, dataDict);
                        }
                        break;
                    }
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default: {
                        break;
                    }
                }
                break;
            }
            // REPLACE and OVERRIDE both build a new deck from the data. update() is told which of
            // the two it was.
            case RES_TYPE.USER_DECK: {
                switch (proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;
                        Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                        DataManager.user.player.deck = new PartyDeck();
                        MiniJSON.Json.ToObject(DataManager.user.player.deck, data);

                        DataManager.user.player.deck.update(proc == RES_PROC.REPLACE);
                        break;
                    }
                    // REMOVE looks at keys "mainForm0" through "mainForm4" and clears each slot
                    // whose key is present. The values are never read; only the presence of a key
                    // counts.
                    case RES_PROC.REMOVE: {
                        bUpdateCache = true;
                        Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                        for (int i = 0; i < 5; i++) {
                            if (data.ContainsKey("mainForm" + i))
                                DataManager.user.player.deck.remove(i);
                        }
                        break;
                    }
                    default: {
                        break;
                    }
                }
                break;
            }
            // Missions follow the quest pattern: the updated flag is raised for every node,
            // REPLACE clears this type before updating, and OVERRIDE and APPEND update in place.
            case RES_TYPE.MISSION_LIST: {
                List<object> dataList = node["data"] as List<object>;

                DataManager.missionlist.isMissionUpdated = true;

                switch (proc) {
                    case RES_PROC.REPLACE: {
                        bUpdateCache = true;
                        if (dataList != null) {
                            DataManager.missionlist.ClearCurrent(type);
                            DataManager.missionlist.UpdateCurrent(type, dataList);
                        }
                        break;
                    }
                    case RES_PROC.OVERRIDE:
                    case RES_PROC.APPEND: {
                        bUpdateCache = true;
                        if (dataList != null) {
                            DataManager.missionlist.UpdateCurrent(type, dataList);
                        }
                        break;
                    }
                    case RES_PROC.REMOVE: {
                        bUpdateCache = true;
                        if (dataList != null) {
                            DataManager.missionlist.RemoveCurrent(type, dataList);
                        }
                        break;
                    }
                    default:
                        break;
                }
                break;
            }
            // PVP info is created on first use and then merged into, so fields the data omits keep
            // earlier values.
            case RES_TYPE.PVP_INFO: {
                switch (proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;

                        Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                        if(DataManager.pvpInfo == null) {
                            DataManager.pvpInfo = new daPVP();
                        }
                        MiniJSON.Json.ToObject(DataManager.pvpInfo, data);
                        // current_state is reset to finished_state after each load, and the
                        // opponent and hero lists are rebuilt from the freshly merged data.
                        DataManager.pvpInfo.current_state = DataManager.pvpInfo.finished_state;
                        DataManager.pvpInfo.InitializeCurrentOpponents();
                        DataManager.pvpInfo.InitializeFinishedOpponents();
                        DataManager.pvpInfo.InitializeHeroes();
                        break;
                    }
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                } 
                break;
            }
            // Reset-time data is applied only when PVP info already exists. Before PVP_INFO has
            // been received, this node is dropped silently.
            case RES_TYPE.PVP_RESET_TIME: {
                switch (proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;
                        Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                        // pvp_reset is created on demand and merged into on later nodes.
                        if(DataManager.pvpInfo != null) {
                            if(DataManager.pvpInfo.pvp_reset == null) {
                                DataManager.pvpInfo.pvp_reset = new daPVPReset();
                            }
                            MiniJSON.Json.ToObject(DataManager.pvpInfo.pvp_reset, data);
                        }
                        break;
                    }
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                } 
                break;
            }
            // Only heal_cost and heal_rate are read, each only when present, and only once PVP
            // info exists.
            case RES_TYPE.PVP_SETTINGS: {
                switch (proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;

                        Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                        if(DataManager.pvpInfo != null) {
                            if(data.ContainsKey("heal_cost")) {
                                DataManager.pvpInfo.heal_cost = (int)Convert.ToInt32(data["heal_cost"]);
                            }
                            if(data.ContainsKey("heal_rate")) {
                                DataManager.pvpInfo.heal_rate = (int)Convert.ToInt32(data["heal_rate"]);
                            }
                        }
                        break;
                    }
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                }
                break;
            }
            // Ignores proc. It reacts to add_referee_status: 0 sets referrerID to "0"; 2 sets or
            // clears the referrer from referee_info; 1 and other values change nothing. addReferee
            // reads the same node again for its own callback.
            case RES_TYPE.REFEREE_ADD: {
                Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                if (data.ContainsKey("add_referee_status")) {
                    int status = (int)Convert.ToInt32(data["add_referee_status"]);
                    switch (status) {
                        case 0:
                            ReferralSystemMgr.instance.referrerID = "0";
                            break;
                        case 2:
                            if (data.ContainsKey("referee_info")) {
                                if (data["referee_info"] == null) {
                                    ReferralSystemMgr.instance.referrer = null;
                                } else {
                                    ReferralSystemMgr.instance.referrer = new FriendInfo();
                                    MiniJSON.Json.ToObject(ReferralSystemMgr.instance.referrer, data["referee_info"]);
                                    ReferralSystemMgr.instance.referrer.card.update();
                                }
                            } 
                            break;
                        case 1:
                        default:
                            break;
                    }
                }
                break;
            }
            // Ignores proc, and each key is applied only when present. is_expired is read only
            // when referee_info is null; if it is absent then, the lookup throws.
            case RES_TYPE.REFERRAL_INFO: {                
                Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                if (data.ContainsKey("referral_feature_status")) {
                    ReferralSystemMgr.instance.Enabled = Convert.ToBoolean(data["referral_feature_status"]);
                }
                if (data.ContainsKey("referral_exp_days")) {
                    ReferralSystemMgr.instance.referralExpiredDays = Convert.ToInt32(data["referral_exp_days"]);
                }
                if (data.ContainsKey("referee_info")) {
                    if (data["referee_info"] == null) {
                        ReferralSystemMgr.instance.referrer = null;
                        ReferralSystemMgr.instance.referralIsExpired = Convert.ToBoolean(data["is_expired"]);
                    } else {
                        ReferralSystemMgr.instance.referrer = new FriendInfo();
                        MiniJSON.Json.ToObject(ReferralSystemMgr.instance.referrer, data["referee_info"]);
                        ReferralSystemMgr.instance.referrer.card.update();
                    }
                }
                // The reward list is emptied and rebuilt from the list in order, so a reply
                // carrying "referral_rewards" fully replaces the held rewards.
                if (data.ContainsKey("referral_rewards")) {
                    ReferralSystemMgr.instance.CleanRewards();
                    List<object> rwList = data["referral_rewards"] as List<object>;
                    for (int i = 0; i < rwList.Count(); i++) {
                        Dictionary<string, object> rwData = rwList[i] as Dictionary<string, object>;
                        UserReferralRewardInfo rwInfo = new UserReferralRewardInfo();
                        rwInfo.ParseInfo(rwData);
                        ReferralSystemMgr.instance.referralRewards.Add(rwInfo);
                    }
                }
                break;
            }
            // Recognized but no state is changed. The type is still returned and added to the
            // dispatch result list.
            case RES_TYPE.REFERRAL_LIST: {
                break;
            }
            // Arena info is created on first use and merged into after that. The arena request
            // methods later read battle_result, challenge_list, def_party and attack_party from
            // it, so it must exist before them.
            case RES_TYPE.ARENA_INFO: {
                switch (proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;
                        Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                        if(DataManager.arenaInfo == null) {
                            DataManager.arenaInfo = new daArena();
                        }
                        MiniJSON.Json.ToObject(DataManager.arenaInfo, data);
                        break;
                    }
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                } 
                break;
            }
            // VIP info is created lazily and merged only when the data is a JSON object.
            case RES_TYPE.VIP_INFO: {
                switch (proc) {
                    case RES_PROC.REPLACE:
                    case RES_PROC.OVERRIDE: {
                        bUpdateCache = true;
                        Dictionary<string, object> data = node["data"] as Dictionary<string, object>;
                        if (data != null){
                            if (DataManager.vipInfo == null) {
                                DataManager.vipInfo = new daVIPInfo();
                            }
                            MiniJSON.Json.ToObject(DataManager.vipInfo, data);
                        }
                        break;
                    }
                    case RES_PROC.APPEND:
                    case RES_PROC.REMOVE:
                    default:
                        break;
                } 
                break;
            }
            // An unrecognized type changes nothing but is still returned, so callers see it in the
            // result list.
            default:
                break;
        }

        // The type is returned even when the proc was ignored, so its presence in the result list
        // shows the node arrived, not that it changed anything.
        return type;
    }

    /// <summary>
    /// Returns null when the response has no "body", which is why callers test the list for null
    /// before calling Contains. Otherwise the body is walked and each node's outcome is listed in
    /// order.
    /// </summary>
    public List<RES_TYPE> dispatchServerData(Dictionary<string, object> data) {
        if(!data.ContainsKey("body")) {
            return null;
        }

        return dispatchServerDataReEnt(data["body"], null);
    }

    /// <summary>
    /// Walks the body depth-first. Lists are descended with the same result list so nested lists
    /// flatten, JSON objects are processed as nodes, and anything else is logged. For example [{A},
    /// [{B}, {C}]] yields [A, B, C]; a null body logs an error and yields an empty list.
    /// </summary>
    private List<RES_TYPE> dispatchServerDataReEnt(object data, List<RES_TYPE> res) {
        List<RES_TYPE> resList = res == null ? new List<RES_TYPE>() : res;

        if (data is List<object>) {
            List<object> dataList = data as List<object>;
            foreach (object info in dataList) {
                dispatchServerDataReEnt(info, resList);
            }
        }
        else if (data is Dictionary<string, object>) {
            Dictionary<string, object> node = data as Dictionary<string, object>;
            resList.Add(processServerData(node));
        }
        else {
            // Scalars are not nodes, so a list of numbers logs one error per element.
            DebugUtils.LogError("[DispatchServerData] Data Empty!!");
        }

        return resList;
    }

    /// <summary>
    /// Advances the tutorial on the server, optionally sending a player name and hero name. Each
    /// name is added only when non-null. For example step 3 with userName "A B" and no hero gives
    /// "/tutorial?tid=3&amp;name=A%20B".
    /// </summary>
    public void proceedTutorialWithName(Action<DP_RESULT> resultCallBack, int step, string userName, string heroName ) {
        CheckInstance();
        string api = "/tutorial?tid=" + step;
        if(userName != null) {
            api += "&name=" + Uri.EscapeUriString(userName);
        }
        if(heroName != null) {
            api += "&hero=" + Uri.EscapeUriString(heroName);
        }

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            // The result is read first, but dispatch runs whatever it is, so state in a failed
            // reply is still applied.
            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            // Checked after dispatch so that it sees the step the server just returned. Any step
            // above 256 ends the tutorial locally.
            if(DataManager.user.player.tutorial > 256) {
                TutorialManager.FinishTutorial();
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Same flow as proceedTutorialWithName without the name parameters.
    /// </summary>
    public void proceedTutorial(Action<DP_RESULT> resultCallBack, int step) {
        CheckInstance();
        string api = "/tutorial?tid=" + step;

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            if(DataManager.user.player.tutorial > 256) {
                TutorialManager.FinishTutorial();
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Asks the server to skip the whole tutorial and posts a mission JSON in the form field
    /// "mission". Both names are escaped into the path, and Uri.EscapeUriString throws on null, so
    /// name and heroName must be loaded.
    /// </summary>
    public void skipTutorial(Action<DP_RESULT> resultCallBack) {
        CheckInstance();
        string api = "/tutorial/skipall?hero=" + Uri.EscapeUriString(DataManager.user.player.heroName) + "&name=" + Uri.EscapeUriString(DataManager.user.player.name);
        WWWForm param = new WWWForm();
        
        // The mission JSON is written by hand piece by piece. Every Append must keep its commas
        // and braces, or the field is malformed. Apart from "cid", which carries one id, each key,
        // including the nested "sc", "job" and "weapon" objects, is sent as 0.
        StringBuilder builder = new StringBuilder();
        builder.Append("{");
        builder.Append("\"cid\":[7015],");		//：遊戲開始報酬是7008號角色，但是我們脫離要重置掉
        builder.Append("\"fid\":0,");			//：助戰檯返回值
        builder.Append("\"ms\":0,");				//：主角等級之類的
        builder.Append("\"md\":0,");				//：主角等級之類的
        builder.Append("\"sc\":{");				//→SC-1		
        builder.Append("\"1\":0,");				//：隱藏平時不需要看的任務
        builder.Append("\"2\":0,");				//：隱藏平時不需要看的任務
        builder.Append("\"3\":0,");				//：隱藏平時不需要看的任務
        builder.Append("\"4\":0},");			//：隱藏平時不需要看的任務
        builder.Append("\"es\":0,");
        builder.Append("\"at\":0,");				//→AT-9
        builder.Append("\"he\":0,");				//：(隱藏)發行受贈的回復藥 只發行避免遺失的藥水 避免間接重複
        builder.Append("\"da\":0,");				//：(隱藏)發行受贈的回復藥 只發行避免遺失的藥水 避免間接重複
        builder.Append("\"ba\":0,");				//：(隱藏)發行受贈的回復藥 只發行避免遺失的藥水 避免間接重複
        builder.Append("\"bu\":0,");			//：(隱藏)發行受贈的回復藥 只發行避免遺失的藥水 避免間接重複
        builder.Append("\"job\":{");		//→JOB-6
        builder.Append("\"0\":0,");			//：投票結果根據解說選出來的技能
        builder.Append("\"1\":0,");			//：投票結果根據解說選出來的技能
        builder.Append("\"2\":0,");			//：投票結果根據解說選出來的技能
        builder.Append("\"3\":0,");				//：投票結果根據解說選出來的技能
        builder.Append("\"4\":0},");			//：投票結果根據解說選出來的技能
        builder.Append("\"weapon\":{");		//→WEAPON-1
        builder.Append("\"0\":0,");			//：武器工房的解放
        builder.Append("\"1\":0,");			//：武器工房的解放
        builder.Append("\"2\":0,");			//：武器工房的解放
        builder.Append("\"3\":0,");			//：武器工房的解放
        builder.Append("\"4\":0,");			//：武器工房的解放
        builder.Append("\"5\":0,");			//：武器工房的解放
        builder.Append("\"8\":0,");				//：武器工房的解放
        builder.Append("\"9\":0,");				//：武器工房的解放
        builder.Append("\"10\":0},");			//：武器工房的解放
        builder.Append("\"box\":0}");
        // The form is passed to callAPI with the path, so these fields go in the request body
        // while the names stay in the query string.
        param.AddField("mission", builder.ToString());

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            if(DataManager.user.player.tutorial > 256) {
                TutorialManager.FinishTutorial();
            }

            resultCallBack(result);
        }, param));
    }

    /// <summary>
    /// Asks the provider's day-proceed check and applies whatever body comes back, whatever the
    /// result.
    /// </summary>
    public void checkDayProceed(Action<DP_RESULT> resultCallBack) {
        CheckInstance();
        
        StartCoroutine(_provider.checkDayProceed(delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Read directly from the provider without CheckInstance.
    /// </summary>
    public bool isNeedRelogin() {
        return _provider.isNeedRelogin();
    }

    /// <summary>
    /// Fetches the full user snapshot and applies it through the dispatcher.
    /// </summary>
    public void updateAllData(Action<DP_RESULT> resultCallBack) {
        CheckInstance();
        StartCoroutine(_provider.callAPI("/user/all_data", delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            // The "new" lists are cleared after dispatch, so quest and mission entries added by
            // this full refresh are not left flagged as new.
            DataManager.quest.clearNewChampaignQuestList();
            DataManager.missionlist.ClearNewMissionList(MissionType.NormalMission);
            DataManager.missionlist.ClearNewMissionList(MissionType.EventMission);

            // finished_quest sits beside the body rather than inside it, so it is handled here
            // after dispatch.
            if (dataDict.ContainsKey("finished_quest")) {
                DataManager.quest.CheckQuestFinished(dataDict["finished_quest"]);
            }

            resultCallBack(result);
        }));
    }

    public void updateUserFlag(Action<DP_RESULT> resultCallBack, USER_FLAGS flag) {
        CheckInstance();

        // The flag is ORed into the local mask before sending, and the whole mask goes in the
        // query. For example clientFlag 5 with flag 2 sends 7. The local mask keeps the bit even
        // if the request fails.
        DataManager.user.player.clientFlag |= (int)flag;

        // callAPIErrorIgnore is used, and the reply is still read and dispatched.
        StartCoroutine(_provider.callAPIErrorIgnore("/user/set_flag?flag=" + DataManager.user.player.clientFlag, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Sends optionFlag as it is stored, so the caller must update
    /// DataManager.user.player.optionFlag before calling.
    /// </summary>
    public void updateOptionFlag(Action<DP_RESULT> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.callAPIErrorIgnore("/user/set_option?flag=" + DataManager.user.player.optionFlag, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Returns ERR_API_NOT_MODIFIED without a request when a cached helper list is still valid and,
    /// after updateHelperList, holds more than HelperMinimum helpers. Otherwise it fetches
    /// /user/help. An OK reply without a HELP_LIST node becomes ERR_NOT_FOUND and clears the helper
    /// list.
    /// </summary>
    public void getHelperList(Action<DP_RESULT> resultCallBack) {
        CheckInstance();
        
        // Validity means helperValidTime is at least the server time, as set by HELP_LIST.
        if(DataManager.battle.helperMaster != null) {
            if(DataManager.battle.helperValidTime >= DataManager.getServerTime()) {
                DataManager.battle.updateHelperList();
                if(DataManager.battle.helper.Length > DataManager.battle.HelperMinimum) {
                    resultCallBack(DP_RESULT.ERR_API_NOT_MODIFIED);
                    return;
                }
            }
        }

        StartCoroutine(_provider.callAPI("/user/help",
            delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            // Dispatch runs only for an OK result, so a failed reply leaves both helperMaster and
            // helper untouched.
            if(result == DP_RESULT.OK) {
                List<RES_TYPE> resTypeList = dispatchServerData(dataDict);
                if(resTypeList != null && resTypeList.Contains(RES_TYPE.HELP_LIST)) {
                    DataManager.battle.updateHelperList();
                } else {
                    result = DP_RESULT.ERR_NOT_FOUND;
                    DataManager.battle.helper = null;
                }
            }
            resultCallBack(result);
        }, null, ErrorRetry.Normal));
    }

    /// <summary>
    /// Requests the treasure for a quest route. The quest is entered before the request is sent, so
    /// it is marked entered even if the request fails.
    /// </summary>
    public void getTreasure(Action<DP_RESULT> resultCallBack, QuestType questType, int questID) {
        CheckInstance();

        DataManager.quest.enterQuest(questID);
        string api = "/quest/treasure?type=" + (int)questType + "&qid=" + questID;

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);

                ItemDetail item = null;
                if(dataDict.ContainsKey("treasure")) {
                    item = new ItemDetail();
                    MiniJSON.Json.ToObject(item, dataDict["treasure"]);
                }
                // On OK, lastRouteTreasure is set to null when the reply has no "treasure", so a
                // stale item from a previous route does not linger.
                DataManager.map.lastRouteTreasure = item;
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Enters a quest. During the tutorial the path uses the current tutorial step instead of the
    /// quest parameters; otherwise it names type, quest, helper and, when offeredCount is missing
    /// or expired, oc=1. For example type 1, qid 20, helper 7, valid count, party 0 gives
    /// "/quest/entry?type=1&amp;qid=20&amp;fid=7&amp;pt=0".
    /// </summary>
    public void questEntry(Action<DP_RESULT> resultCallBack, QuestType questType, int questID, int helperID, int partyIdx = 0) {
        CheckInstance();
        string api = string.Empty;
        if(SequenceManager.IsTutorial()) {
            api = "/tutorial/entry?tid=" + DataManager.user.player.tutorial;
        } else {
            api = "/quest/entry?type=" + (int)questType + "&qid=" + questID + "&fid=" + helperID;
            if(DataManager.user.offeredCount == null ||
                DataManager.getServerTime() > DataManager.user.offeredCount.validtime) {
                api += "&oc=1";
            }
        }
        // The party index is added in both branches; the tutorial path already has "?tid=", so "&"
        // is correct for both.
        api += "&pt=" + partyIdx;

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);

                // The callback result becomes the battle-entry outcome, so a reply without a
                // complete battleInfo reports ERR_BATTLE_ENTRY_FAILURE even though the call itself
                // was OK.
                result = processBattleEntry(dataDict);

                // Retry count and wave limit come from the current quest entry and are read back
                // by battleResult when building the result request.
                QuestCurrent qc = DataManager.quest.findCurrent(questID);
                if(qc != null) {
                    DataManager.battle.tryCount = qc.continue_count;
                    DataManager.battle.waveMax = qc.wave;
                }

                // Tracking needs the quest digest, area and place for this quest to be present in
                // master data.
                if (!SequenceManager.IsTutorial() && qc != null) {
                    EventTracker.TrackEvent("Quest", "Quest Entry", qc.type.ToString(), questID.ToString(), 1);
                    QuestDigest qd = DataManager.quest.findDigest(qc.id);
                    daAreaInfo area = DataManager.map.getAreaInfo(qd.area_id);
                    daPlaceInfo place = area.getPlace(qd.place_id);
                    EventTracker.TrackEvent("Quest", area.name, place.name, questID.ToString(), 1);
					EventTracker.TrackEventMetaps("Quest Entry " + questID, qc.type.ToString(), 1);
					EventTracker.TrackEventMetaps("Quest Location " + area.name + " " + place.name, qc.type.ToString(), 1);
                }

                // The drama is reset before the check so that a drama from an earlier battle is
                // not shown again.
                DataManager.battle.drama = null;
                if(dataDict.ContainsKey("drama")) {
                    DataManager.battle.drama = new daDrama();
                    MiniJSON.Json.ToObject(DataManager.battle.drama, dataDict["drama"]);
                }

                // Without "stmRefillTime" the refill time falls back to the current server time.
                int time = DataManager.getServerTime();
                if(dataDict.ContainsKey("stmRefillTime")) {
                    time = int.Parse(dataDict["stmRefillTime"].ToString());
                }
                DataManager.user.player.stmRefillTime = time;
                // The quest is entered again after processing and the battle is started last, once
                // eneset, battle fields and helper are in place.
                DataManager.quest.enterQuest(questID);
                DataManager.battle.start(BattleMode.Quest);
            }
            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Enters a raid boss battle. "&amp;item=1" is added when useSuper is set. For example boss 4,
    /// power 2, helper 7, useSuper, party 1 gives
    /// "/raid/entry?bid=4&amp;use=2&amp;fid=7&amp;item=1&amp;pt=1".
    /// </summary>
    public void raidEntry(Action<DP_RESULT> resultCallBack, int bossID, int power, bool useSuper, int helperID, int partyIdx) {
        CheckInstance();
        string api = "/raid/entry?bid=" + bossID + "&use=" + power + "&fid=" + helperID;
        if(useSuper == true) {
            api += "&item=1";
        }
        api += "&pt=" + partyIdx;

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);

                EventTracker.TrackEvent("Quest", "Raid Entry", bossID.ToString(), null, 0);
				EventTracker.TrackEventMetaps("Quest " + bossID, "Raid Entry", 1);
                GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder()
                    .SetEventCategory("Raid").SetEventAction("Raids Attempted")
                    .SetEventLabel("Player level #"+DataManager.user.player.lv.ToString())
                    .SetEventValue(1));

                // Unlike questEntry, the outcome of processBattleEntry does not change the result
                // passed to the callback, and the raid battle starts regardless.
                processBattleEntry(dataDict);

                DataManager.battle.drama = null;
                if(dataDict.ContainsKey("drama")) {
                    DataManager.battle.drama = new daDrama();
                    MiniJSON.Json.ToObject(DataManager.battle.drama, dataDict["drama"]);
                }

                // Entering quest -1 marks that no regular quest is being played during the raid.
                DataManager.quest.enterQuest(-1);
                DataManager.battle.start(BattleMode.RaidBoss);
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Builds the battle from a reply's "battleInfo" and returns OK only when it holds "eneset",
    /// "chara" and "timestamp"; otherwise it returns ERR_BATTLE_ENTRY_FAILURE and nothing is set.
    /// "battleInfo" must be a JSON object.
    /// </summary>
    private DP_RESULT processBattleEntry(Dictionary<string, object> result) {
        DP_RESULT resultENUM = DP_RESULT.ERR_BATTLE_ENTRY_FAILURE;
        if(result.ContainsKey("battleInfo")) {
            Dictionary<string, object> battleInfo = result["battleInfo"] as Dictionary<string, object>;
            if(battleInfo.ContainsKey("eneset") && battleInfo.ContainsKey("chara") && battleInfo.ContainsKey("timestamp")) {
                // ネストされたJSONで来るので、それをパースする
                string eneset = battleInfo["eneset"].ToString();
                // "eneset" and "chara" arrive as JSON text nested inside the JSON, so each is
                // parsed a second time.
                string chara = battleInfo["chara"].ToString();
                string timestamp = battleInfo["timestamp"].ToString();

                // Both keys are dropped before battleInfo is mapped onto DataManager.battle below,
                // so their raw strings are not mapped as battle fields. eneset is assigned from
                // its own parse instead.
                battleInfo.Remove("eneset");
                battleInfo.Remove("chara");

                // The enemy sets are parsed into an array and stored on the battle;
                // BattleDataManager is later built from the same array.
                object varses = MiniJSON.Json.Deserialize(eneset);
                DataManager.battle.eneset = MiniJSON.Json.ToObjectArray<EnesetList[]>(varses);

                // The chara text is wrapped as {"body": ...} so it runs through the normal
                // dispatcher. For example "[{...},{...}]" becomes {"body":[{...},{...}]}.
                string serverData = "{\"body\":" + chara + "}";
                Dictionary<string, object> dict = MiniJSON.Json.Deserialize(serverData) as Dictionary<string, object>;
                dispatchServerData(dict);

                // 戦闘情報をシリアライズ
                MiniJSON.Json.ToObject(DataManager.battle, result["battleInfo"]);

                //「Conditions」の値をnameから呼出せるようにする
                DataManager.battle.condition = null;
                // Conditions are also nested JSON text. The condition is cleared first, so a
                // battle without conditions has none, and it is built through daBattleCondition_
                // only when the text parses.
                if (battleInfo.ContainsKey("conditions") && battleInfo["conditions"] != null) {
                    string conditions = battleInfo["conditions"].ToString();
                    object imsi1 = MiniJSON.Json.Deserialize(battleInfo["conditions"].ToString());
                    if(imsi1 != null ) {
                        daBattleCondition_ cond = new daBattleCondition_();
                        DataManager.battle.condition = new daBattleCondition();
                        MiniJSON.Json.ToObject(cond, imsi1);
                        cond.ToObject(DataManager.battle.condition);
                    }
                }

                //助戦ステートを確認する
                if (DataManager.battle.selectedHelper != null) {
                    // The selected helper is swapped for the matching entry by uid, searching
                    // friendList first and helperMaster only if nothing was found. Within each
                    // loop the last match wins. With no match the previous selection stays.
                    int fid = DataManager.battle.selectedHelper.uid;
                    FriendInfo searchhelper = null;
                    if (DataManager.user.friendList != null) {
                        foreach (FriendInfo f in DataManager.user.friendList) {
                            if (fid == f.uid) {
                                searchhelper = f;
                            }
                        }
                    }

                    if (searchhelper == null) {
                        if (DataManager.battle.helperMaster != null) {
                            foreach (FriendInfo f in DataManager.battle.helperMaster) {
                                if (fid == f.uid) {
                                    searchhelper = f;
                                }
                            }
                        }
                    }

                    if (searchhelper != null) {
                        DataManager.battle.selectedHelper = searchhelper;
                    }
                }

                // バトルデータベース作成
                BattleDataManager.SetEnemyList(DataManager.battle.id, DataManager.battle.eneset);
                // Reached only after every step above, so OK means the enemy list was handed to
                // BattleDataManager under the battle id just mapped.
                resultENUM = DP_RESULT.OK;
            }
        }
        return resultENUM;
    }

    /// <summary>
    /// Tells the server the battle is ready. Only the result is returned and nothing is dispatched.
    /// </summary>
    public void battleReady(Action<DP_RESULT> resultCallBack) {
        CheckInstance();
        StartCoroutine(_provider.callAPI("/quest/ready",
            delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Fetches the raid record. On OK the record is always replaced; a missing "result" becomes
    /// empty, a missing "title" becomes localized text, and a missing "text" leaves defeatBonus at
    /// its default.
    /// </summary>
    public void setRaidRecord(Action<DP_RESULT> resultCallBack, int bossID) {
        CheckInstance();
        string api = "/raid/record?bid=" + bossID;

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);

                DataManager.raid.record = new RaidRecord();
                if (dataDict.ContainsKey("result")) {
                    DataManager.raid.record.result = dataDict["result"] as string;
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_607"));
                    DataManager.raid.record.result = string.Empty;
                }
                if (dataDict.ContainsKey("title")) {
                    DataManager.raid.record.title = dataDict["title"] as string;
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_608"));
                    DataManager.raid.record.title = Text.Get("DataAccessor_v2_609");
                }
                if (dataDict.ContainsKey("text")) {
                    DataManager.raid.record.defeatBonus = dataDict["text"] as string;
                }
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Asks members for raid help. Each id adds its own "fid" parameter; for example boss 2 with
    /// [4,9] gives "/raid/call?bid=2&amp;fid=4&amp;fid=9". A null list sends only the boss.
    /// </summary>
    public void callRaidRescue(Action<DP_RESULT> resultCallBack, int bossID, int[] memberList) {
        CheckInstance();
        string api = "/raid/call?bid=" + bossID;
        if(memberList != null) {
            foreach(int memberID in memberList) {
                api += "&fid=" + memberID;
            }
        }

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            dispatchServerData(dataDict);

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Refreshes raid lists with ErrorRetry.Normal and dispatches the reply whatever the result.
    /// </summary>
    public void updateRaidInfo(Action<DP_RESULT> resultCallBack) {
        CheckInstance();
        StartCoroutine(_provider.callAPI("/raid/list", delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            resultCallBack(result);
        }, null, ErrorRetry.Normal));
    }

    /// <summary>
    /// Claims a mission reward and dispatches the reply only on OK.
    /// </summary>
    public void setMissionRecord(Action<DP_RESULT> resultCallBack, int missionID) {
        CheckInstance();

        string api = "/mission/get_reward?mission_id=" + missionID;

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Compares the player snapshot taken before the result request with the player after dispatch
    /// and fills the earning shown on the result screen. Rewards, recovered AP, levels, friend
    /// limit, experience ratios, stamina, cost and money each come from one side or both. The
    /// earning is also stored on DataManager.battle.
    /// </summary>
    private daBattleEarning processBattleEarning(object data, PlayerInfo playerPrev) {
        Dictionary<string, object> dataDict = data as Dictionary<string, object>;
        daBattleEarning ret = new daBattleEarning();

        // "earns" is mapped first, so the values set below override any fields of the same name.
        if(dataDict.ContainsKey("earns")) {
            MiniJSON.Json.ToObject(ret, dataDict["earns"]);
        }

        if(dataDict.ContainsKey("recovery_val")) {
            ret.recoverAP = int.Parse(dataDict["recovery_val"].ToString());
        }

        // A quest_reward whose id is 10 has its value taken back out of nowMoney. For example
        // money 1500 after dispatch with such a reward of 200 gives nowMoney 1300.
        int tempMoney = 0;
        if(dataDict.ContainsKey("quest_reward")) {
            ItemDetail item = new ItemDetail();
            MiniJSON.Json.ToObject(item, dataDict["quest_reward"]);
            if(item.id == 10) {
                tempMoney = item.val;
            }
        }

        ret.prevLv = playerPrev.lv;
        ret.nowLv = DataManager.user.player.lv;
        ret.prevFriendMax = playerPrev.friendMax;
        ret.nowFriendMax = DataManager.user.player.friendMax;

        int prevCurrent = playerPrev.disp_exp;
        int prevNext = playerPrev.next_exp;
        int nowCurrent = DataManager.user.player.disp_exp;
        int nowNext = DataManager.user.player.next_exp;
        
        // A zero next_exp is treated as 1 to avoid dividing by zero.
        if(nowNext == 0) nowNext = 1;
        if(prevNext == 0) prevNext = 1;

        // For example disp_exp 30 and next_exp 120 give a rate of 0.25 and expToNext 90. Rates
        // above 1 are clamped below.
        ret.nowExpRate = (float)nowCurrent / (float)nowNext;
        ret.prevExpRate = (float)prevCurrent / (float)prevNext;
        ret.expToNext = nowNext - nowCurrent;

        if(ret.nowExpRate > 1.0f) {
            ret.nowExpRate = 1.0f;
        }
        if(ret.prevExpRate > 1.0f) {
            ret.prevExpRate = 1.0f;
        }

        ret.prevStamina = playerPrev.staminaMax;
        ret.nowStamina = DataManager.user.player.staminaMax;
        ret.prevCost = playerPrev.costMax;
        ret.nowCost = DataManager.user.player.costMax;
        ret.prevMoney = playerPrev.money;
        ret.nowMoney = DataManager.user.player.money - tempMoney;

        // The party used is the pre-battle form at DataManager.battle.partyIdx. The array is sized
        // for every slot, filled while skipping -1 slots, and then trimmed. For example main
        // [5,-1,8] and sub [-1,-1] reserve 5 entries, fill 2 and trim to 2.
        int charaCount = 0;
        PartyForm pfBattle = playerPrev.forms[DataManager.battle.partyIdx];
        int totalChara = pfBattle.mainForm.Length + pfBattle.subForm.Length;
        ret.chara = new CharaResultInfo[totalChara];
        foreach(long idx in pfBattle.mainForm) {
            if(idx == -1) continue;
            ret.chara[charaCount] = new CharaResultInfo();
            ret.chara[charaCount].Create(playerPrev.GetCardInfoByIndex(idx), DataManager.user.player.GetCardInfoByIndex(idx));
            checkNewBondQuest(ref ret.chara[charaCount]);
            ++charaCount;
        }
        foreach(long idx in pfBattle.subForm) {
            if(idx == -1) continue;
            ret.chara[charaCount] = new CharaResultInfo();
            ret.chara[charaCount].Create(playerPrev.GetCardInfoByIndex(idx), DataManager.user.player.GetCardInfoByIndex(idx));
            checkNewBondQuest(ref ret.chara[charaCount]);
            ++charaCount;
        }
        Array.Resize(ref ret.chara, charaCount);

        DataManager.battle.earning = ret;

        return ret;
    }

    /// <summary>
    /// Sets newOpenedQuest on a character result when a quest in the character-quest diff belongs
    /// to an episode whose id equals the character ID and has a flag for that character with lv
    /// above 1. The break leaves only the inner loop, so the last matching quest wins; with none it
    /// stays null. The diff is fetched again for each character.
    /// </summary>
    private void checkNewBondQuest(ref CharaResultInfo info) {
        List<QuestDigest> diffs = DataManager.quest.getCharaQuestDiff();
        info.newOpenedQuest = null;

        foreach(QuestDigest d in diffs) {
            EpisodeDesc ed = DataManager.episode.getEpisodeDesc(d.quest_id);
            if(ed.id == info.charaID && d.flag != null && d.flag.chara != null) {
                for(int j = 0; j < d.flag.chara.Length; ++j) {
                    if(d.flag.chara[j].cid == info.charaID && d.flag.chara[j].lv > 1) {
                        info.newOpenedQuest = d;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shorthand that sends a loss time of "0.0" and both finish flags as false.
    /// </summary>
    public void battleResult(Action<DP_RESULT, daBattleEarning> resultCallBack, BattleResult battleResult, string exInfo) {
        this.battleResult(resultCallBack, battleResult, "0.0", false, false, exInfo);
    }

    /// <summary>
    /// Sends a battle result for the current mode. The player is deep-copied before the request so
    /// processBattleEarning can compare before and after. In the quest mode it adds the win fields,
    /// retry and wave counts and a mission form. In the raid mode it sends damage and treasure
    /// owners. Another mode asserts and never calls the callback.
    /// </summary>
    public void battleResult(Action<DP_RESULT, daBattleEarning> resultCallBack, BattleResult battleResult, string lossTime, bool noDeadFinish, bool skillFinish, string exInfo) {
        CheckInstance();
        BattleMode mode = DataManager.battle.getBattleMode();
        PlayerInfo playerPrev = DataManager.user.player.DeepCopy();

        daBattleEarning earning = null;
        WWWForm messageForm = new WWWForm();

        if(mode == BattleMode.Quest) {
            int qid = 0;
            if(DataManager.quest != null && DataManager.quest.lastPlayedQuest != null) {
                qid = DataManager.quest.lastPlayedQuest.quest_id;
            }

            // qid is 0 when no last played quest exists. A win adds time, d and s; for example qid
            // 20, time "45.2", noDead true, skill false and waveMax 3 give
            // "...&time=45.2&d=1&s=0&wc=3". The res value is the integer of the BattleResult enum.
            string api = "/quest/result?qid=" + qid + "&res=" + (int)battleResult;
            if(battleResult == BattleResult.WIN) {
				api += "&time=" + lossTime + "&d=" + (noDeadFinish ? 1 : 0) + "&s=" + (skillFinish ? 1 : 0);
            }

            // The retry count is sent only when above zero, while the wave count is sent whenever
            // it is zero or above.
            if(DataManager.battle.tryCount > 0) {
                api += "&cc=" + DataManager.battle.tryCount;
            }

            if(DataManager.battle.waveMax >= 0) {
                api += "&wc=" + DataManager.battle.waveMax;
            }

            // A non-empty exInfo goes in the form body as "mission", the same field name
            // skipTutorial uses.
            if(exInfo != null && exInfo.Length > 0) {
                messageForm.AddField("mission", exInfo);
            }

            StartCoroutine(_provider.callAPI(api, delegate(object data) {
                Dictionary<string, object> dataDict = data as Dictionary<string, object>;

                DP_RESULT result = getAPIResult(dataDict);

                if(result == DP_RESULT.OK) {
                    // Fever mode is set before dispatch. The earning is computed after dispatch so
                    // it sees the updated player.
                    if(dataDict.ContainsKey("fever")) {
                        DataManager.cover.setFeverMode(dataDict["fever"].ToString());
                    }

                    dispatchServerData(dataDict);

                    if(!SequenceManager.IsTutorial()) {
                        QuestDigest qd = DataManager.quest.findDigest(qid);
                        EventTracker.TrackEvent("Quest", "Quest " + battleResult.ToString(), qd.type.ToString(), qid.ToString(), 1);
						EventTracker.TrackEventMetaps("Quest: " +qid, "Quest " + battleResult.ToString(), 1);
                    }

                    earning = processBattleEarning(dataDict, playerPrev);

                    // When "raid" has a boss_eneid, its "lv" must also be present, because both
                    // are parsed without checks.
                    if(dataDict.ContainsKey("raid")) {
                        Dictionary<string, object> raid = dataDict["raid"] as Dictionary<string, object>;
                        if(raid.ContainsKey("boss_eneid")) {
                            int eneid = int.Parse(raid["boss_eneid"].ToString());
                            int level = int.Parse(raid["lv"].ToString());
                            DataManager.raid.setOwnedBoss(eneid, level);
                        }
                    }

                    // The reward item gets the quest's treasure box from reward_data before being
                    // stored as the last played quest's reward.
                    if(dataDict.ContainsKey("quest_reward")) {
                        if(DataManager.quest.lastPlayedQuest != null) {
                            ItemDetail item = new ItemDetail();
                            MiniJSON.Json.ToObject(item, dataDict["quest_reward"]);
                            item.treasure = DataManager.quest.lastPlayedQuest.reward_data.box;
                            DataManager.quest.lastPlayedQuest.reward = item;
                        }
                    }

                    // The campaign-present flag is reset on each OK quest result and set only when
                    // the reply has "campaign_present".
                    DataManager.quest.hasCampaignPresent = false;
                    if(dataDict.ContainsKey("campaign_present")) {
                        DataManager.quest.hasCampaignPresent = true;
                    }

                    // The quest is exited last, after the earning and reward have been read from
                    // the quest state.
                    DataManager.quest.exitQuest(battleResult);
                } // End DP_RESULT.OK
                // The callback runs for any result; earning is null unless the result was OK.
                resultCallBack(result, earning);
            }, messageForm));
        } else if(mode == BattleMode.RaidBoss) {
            // The boss comes from the raid currently being played, so execCurrent must be set.
            // Each treasure owner index adds its own "&t=".
            string api = "/raid/result?bid=" + DataManager.raid.execCurrent.boss_id + "&res=" +
                ((int)battleResult) + "&damage=" + DataManager.battle.raidDamage;
            if(DataManager.battle.treasureOwnerIndex != null) {
                int[] owners = DataManager.battle.treasureOwnerIndex.ToArray();
                if(owners != null) {
                    foreach(int ownerIndex in owners) {
                        api += "&t=" + ownerIndex;
                    }
                }
            }

            if(exInfo != null && exInfo.Length > 0) {
                messageForm.AddField("mission", exInfo);
            }

            StartCoroutine(_provider.callAPI(api, delegate(object data) {
                Dictionary<string, object> dataDict = data as Dictionary<string, object>;

                DP_RESULT result = getAPIResult(dataDict);

                if(result == DP_RESULT.OK) {
                    GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder()
                        .SetEventCategory("Raid").SetEventAction("Raids Completed")
                        .SetEventLabel("Player Level" + DataManager.user.player.lv.ToString())
                        .SetEventValue(1));

                    if(dataDict.ContainsKey("fever")) {
                        DataManager.cover.setFeverMode(dataDict["fever"].ToString());
                    }

                    dispatchServerData(dataDict);

                    earning = processBattleEarning(dataDict, playerPrev);
                } // End DP_RESULT.OK
                resultCallBack(result, earning);
            }, messageForm));
        } else {
            DebugUtils.Assert(false, "Invalid Battle Mode");
        }
    }

    /// <summary>
    /// Renames the player. The first parameter present gets "?" and the second "&amp;": name only
    /// gives "?name=X", hero only "?hero=Y", both "?name=X&amp;hero=Y", and neither sends the bare
    /// path.
    /// </summary>
    public void playerRename(Action<DP_RESULT> resultCallBack, string userName, string heroName) {
        CheckInstance();
        string api = "/user/rename";
        bool nullValue = true;
        if(userName != null || heroName != null) {
            if(userName != null) {
                api += "?name=" + Uri.EscapeUriString(userName);
                nullValue = false;
            }
            if(heroName != null) {
                api += ((nullValue) ? "?" : "&") + "hero=" + Uri.EscapeUriString(heroName);
            }
        }

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Continues a battle. A qid or bid of -1 omits that parameter; for example type 2, qid 20 and
    /// bid -1 give "/user/continue?type=2&amp;qid=20".
    /// </summary>
    public void battleContinue(Action<DP_RESULT> resultCallBack, int qid, int bid, ITEMUSE_TYPE type) {
        CheckInstance();
        string api = "/user/continue?type=" + (int)type + ((qid != -1) ? "&qid=" + qid : "") + ((bid != -1) ? "&bid=" + bid : "");

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Recovers AP with the given payment type. Dispatch and tracking happen only on OK. The
    /// description names the payment type, and a type other than the two tested keeps only the
    /// prefix.
    /// </summary>
    public void recoverAP(Action<DP_RESULT> resultCallBack, ITEMUSE_TYPE type) {
        CheckInstance();
        string api = "/user/recover_ap?type=" + (int)type;

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);

                string description = "Item Used : ";

                if(type == ITEMUSE_TYPE.USE_SOUL_STONE) {
                    description = description + " Prysma";
                } else if(type == ITEMUSE_TYPE.USE_ITEM) {
                    description = description + " Items";
                }

				EventTracker.TrackEvent("Total", "Gem Purchases", "AP Recovery", null, 0);
				EventTracker.TrackEvent("Purchase", "Recover AP", description, null, 0);
				EventTracker.TrackEventMetaps("Shop", "Recover AP " + description, 1);
				GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Purchases").SetEventAction("Gem Purchases").SetEventLabel("AP Recovery").SetEventValue(1));
				GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Purchases").SetEventAction("Gem Purchases").SetEventLabel("Player level #" + DataManager.user.player.lv.ToString()).SetEventValue(1));
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Same flow as recoverAP for BP.
    /// </summary>
    public void recoverBP(Action<DP_RESULT> resultCallBack, ITEMUSE_TYPE type) {
        CheckInstance();
        string api = "/user/recover_bp?type=" + (int)type;

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);

                string description = "Item Used : ";

                if(type == ITEMUSE_TYPE.USE_SOUL_STONE) {
                    description = description + " Prysma";
                } else if(type == ITEMUSE_TYPE.USE_ITEM) {
                    description = description + " Items";
                }

				EventTracker.TrackEvent("Total", "Gem Purchases", "BP Recovery", null, 0);
				EventTracker.TrackEvent("Purchase", "Recover BP", description, null, 0);
				EventTracker.TrackEventMetaps("Shop", "Recover BP " + description, 1);
				GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Purchases").SetEventAction("Gem Purchases").SetEventLabel("BP Recovery").SetEventValue(1));
				GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Purchases").SetEventAction("Gem Purchases").SetEventLabel("Player level #" + DataManager.user.player.lv.ToString()).SetEventValue(1));
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Runs a gacha draw. If param contains "tutorial=1", the path becomes the current tutorial
    /// step and param itself is not sent; otherwise the path is "/" + apiString + "?" + param.
    /// param must be non-null.
    /// </summary>
    public void execGacha(Action<DP_RESULT> resultCallBack, string param, string apiString) {
        CheckInstance();

        string apiExecGacha;
        if(param.IndexOf("tutorial=1") >= 0) {
            apiExecGacha = "/tutorial?tid="+DataManager.user.player.tutorial;
        } else {
            apiExecGacha = "/" + apiString + "?" + param;
        }

        StartCoroutine(_provider.callAPI(apiExecGacha, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);

                string gachaID = "0";
                if(dataDict.ContainsKey("gacha_id")) {
                    gachaID = dataDict["gacha_id"].ToString();
                }

                // On OK with "present_card_list", a new reward card list is created and each entry
                // with "cid" is added as a CardInfo. type defaults to 0 and is_new to false when
                // absent. Each element must be a JSON object, because the foreach casts it
                // directly.
                if(dataDict.ContainsKey("present_card_list")) {
                    List<object> presentCardList = dataDict["present_card_list"] as List<object>;
                    SeqReward.CreateNewCardList();
                    foreach(Dictionary<string, object> presentCard in presentCardList) {
                        if(presentCard.ContainsKey("cid")) {
                            int cid = int.Parse(presentCard["cid"].ToString());
                            int type = 0;
                            if(presentCard.ContainsKey("type")) {
                                type = int.Parse(presentCard["type"].ToString());
                            }
                            bool isNew = false;
                            if(presentCard.ContainsKey("is_new")) {
                                isNew = bool.Parse(presentCard["is_new"].ToString());
                            }
                            SeqReward.AddCardList(new CardInfo(cid, (CardType)type) {is_new = isNew});

                            // Tracking is skipped on the tutorial path. An apiString of "gacha" is
                            // tracked as a gacha purchase, and any other apiString is tracked as
                            // an exchange.
                            if(!apiExecGacha.Contains("tutorial")) {
								if (apiString == "gacha") {
									GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Purchases").SetEventAction("Gacha Purchases").SetEventLabel("Player level #" + DataManager.user.player.lv.ToString()).SetEventValue(1));
									EventTracker.TrackEvent("Total", "Gem Purchases", "Gacha", null, 0);

									// The price type is taken from the first of "t=0" through
									// "t=5" found in param as a substring, checked in that order.
									// If none is found the label stays empty and the typed events
									// are skipped.
									string gachaPriceType = string.Empty;
									if (param.Contains("t=0")) {
										gachaPriceType = "Normal";
									} else if (param.Contains("t=1")) {
										gachaPriceType = "Prysma";
									} else if (param.Contains("t=2")) {
										gachaPriceType = "Prysma Item";
									} else if (param.Contains("t=3")) {
										gachaPriceType = "Raid Boss";
									} else if (param.Contains("t=4")) {
										gachaPriceType = "Event Prysma";
									} else if (param.Contains("t=5")) {
										gachaPriceType = "Event Premium";
									}

									if (gachaPriceType == "Prysma") {
                                        EventTracker.TrackEvent("Purchase", "Premium Gacha", 1);
									}
									if (gachaPriceType != string.Empty) {
										GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Purchases").SetEventAction("Type of Purchase").SetEventLabel(gachaPriceType).SetEventValue(1));
										EventTracker.TrackEvent("Gacha", gachaPriceType, cid.ToString(), null, 0);
										EventTracker.TrackEvent("Gacha", gachaID, gachaPriceType, cid.ToString(), 0);
										EventTracker.TrackEventMetaps("Gacha " + cid, gachaPriceType, 1);
									}

									GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Cards").SetEventAction("Purchased as Gacha").SetEventLabel("Card ID #" + cid).SetEventValue(1));
									EventTracker.TrackEvent("Units", "Units Acquired", "ID: " + cid, "Gacha", 0);
									EventTracker.TrackEventMetaps("Units " + cid, "Units Acquired", 1);
								} else { //Gacha Ball
									GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Cards").SetEventAction("Purchased with Fortune Rings").SetEventLabel("Card ID #" + cid).SetEventValue(1));
									GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Purchases").SetEventAction("Type of Purchase").SetEventLabel("Fortune Ring Exchange").SetEventValue(1));
									EventTracker.TrackEvent("Units", "Units Acquired", "ID: " + cid, "Fortune Rings", 0);
									EventTracker.TrackEvent("Gacha", "Fortune Ring Exchange", cid.ToString(), null, 0);
									EventTracker.TrackEventMetaps("Gacha " + cid, "Fortune Ring Exchange", 1);
									EventTracker.TrackEventMetaps("Units " + cid, "Units Acquired", 1);
								}
                            }
                        }
                    }
                }
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Composes material cards into a base card. A deep copy of the base card is taken before the
    /// request, so the result screen can compare before and after. The material card IDs are looked
    /// up before the request as well, so the lookups do not depend on the card list after the reply
    /// is applied.
    /// </summary>
    public void execCompose(Action<DP_RESULT> resultCallBack, long baseidx, long[] materials) {
        CheckInstance();

        // 強化前データ
        CardInfo before = DataManager.user.player.GetCardInfoByIndex(baseidx).DeepCopy();
        String api;
        // During the tutorial the path is the current tutorial step and no card indexes are sent.
        if(SequenceManager.IsTutorial()) {
            api = "/tutorial?tid=" + DataManager.user.player.tutorial;
        } else {
            DebugUtils.Assert(baseidx != 0, "Invalid CardIndex was specified:" + baseidx);
            api = "/card/compose?ba=" + baseidx;

            foreach(long mid in materials) {
                DebugUtils.Assert(mid != 0, "Invalid CardIndex was specified:" + mid);
                api += "&mt=" + mid;
            }
        }

        // The base card ID and the money held are captured before the request so the tracking
        // after the reply can use them.
        int cardID = before.ID;
        int moneyBefore = DataManager.user.player.money;
        List<long> materialCardIds = new List<long>();
        foreach (long val in materials) {
            long cardId = DataManager.user.player.GetCardIDByIndex(val);
            materialCardIds.Add(cardId);
        }

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);

                CardInfo after = DataManager.user.player.GetCardInfoByIndex(baseidx);

                if (!SequenceManager.IsTutorial()) {
					int money = 0;
					string cardIDString = "UNKNOWN";
					// The money-used amount is the absolute gap between item 10's count and the
					// returned "money"; the separate analytics event uses moneyBefore minus money
					// instead.
					if (dataDict.ContainsKey("money")) {
						money = int.Parse(dataDict["money"].ToString());
						if (money > 0) {
							EventTracker.TrackEvent("Enhancement", "Material/Gold Used", null, null, Math.Abs(DataManager.user.player.item[10] - money));
							EventTracker.TrackEventMetaps("Enhancement", "Gold Used", Math.Abs(DataManager.user.player.item[10] - money));
							GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Cards").SetEventAction("Enhancement Material").SetEventLabel("Gold Spent").SetEventValue(moneyBefore - money));
						}
					}
					for(int i = 0; i < materials.Length; ++i) {
                        EventTracker.TrackEvent("Enhancement", "Material/Gold Used", materials[i].ToString(), null, 0);
						EventTracker.TrackEventMetaps("Enhancement " + materials[i], "Material Used", 1);
						cardIDString = materialCardIds[i].ToString();
						GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Cards").SetEventAction("Enhancement Material").SetEventLabel("Card ID #" + cardIDString).SetEventValue(1));
                    }

					cardIDString = cardID.ToString();
					GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Cards").SetEventAction("Enhancement Target").SetEventLabel("Card ID #" + cardIDString).SetEventValue(1));
					EventTracker.TrackEventMetaps("Enhancement " + cardID, "Enhancement Target", 1);
					EventTracker.TrackEvent("Enhancement", "Cards", cardID.ToString(), null, 0);
                }

                // The result compares the pre-compose copy with the card after dispatch.
                // successMode defaults to 0 when "success" is absent, and the result is stored on
                // the player as composeInfo.
                CharaResultInfo elem = new CharaResultInfo();
                elem.Create(before, after);
                checkNewBondQuest(ref elem);

                if(dataDict.ContainsKey("success")) {
                    elem.successMode = int.Parse(dataDict["success"].ToString());
                } else {
                    elem.successMode = 0;
                }
                DataManager.user.player.composeInfo = elem;
                DataManager.user.player.SetCardInfo(after);
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Saves party formations and card locks. During the tutorial only the current tutorial step is
    /// sent and the method returns early. Otherwise each changed form is posted as repeated "m{i}"
    /// and "s{i}" fields, followed by "lk" and "ul" fields for locks and unlocks.
    /// </summary>
    public void setParties(Action<DP_RESULT> resultCallBack, int mainIdx, PartyForm[] forms, long[] lockCards, long[] unlockCards) {
        CheckInstance();

        string api = string.Empty;
        if(SequenceManager.IsTutorial()) {
            api = "/tutorial?tid=" + DataManager.user.player.tutorial;
            StartCoroutine(_provider.callAPI(api, delegate(object data) {
                Dictionary<string, object> dataDict = data as Dictionary<string, object>;

                DP_RESULT result = getAPIResult(dataDict);
                dispatchServerData(dataDict);

                resultCallBack(result);
            }));
            return;
        }

        api = "/user/parties?pt=" + mainIdx;
        WWWForm param = new WWWForm();

        //フォーメーションの変更がなかったら送信を飛ばすようにしておく
        for(int i = 0; i < DataManager.user.player.forms.Length; i++) {
            // forms must be at least as long as the player's form list, and each form's main and
            // sub arrays at least as long as the stored ones, since they are indexed in step.
            bool formChanged = false;
            PartyForm pfBefore = DataManager.user.player.GetPartyForm(i),
                        pfAfter = forms[i];

            // The main party is always sent; other forms are sent only when some main or sub slot
            // differs from the stored form.
            if(i == mainIdx) {
                formChanged = true;
            } else {
                for(int m = 0; m < pfBefore.mainForm.Length; m++) {
                    if(pfBefore.mainForm[m] != pfAfter.mainForm[m]) {
                        formChanged = true;
                        break;
                    }
                }
                for(int s = 0; s < pfBefore.subForm.Length; s++) {
                    if(pfBefore.subForm[s] != pfAfter.subForm[s]) {
                        formChanged = true;
                        break;
                    }
                }
            }

            if(!formChanged) continue; // 変更がない

            // フォーメーション変更
            if(pfAfter.mainForm[0] == -1) {
                // A form whose first main slot is -1 is sent as the single value "-1", and its sub
                // slots are not sent.
                param.AddField("m" + i, "-1");
            } else {
                // Each non-empty slot repeats the same field name, for example form 2 with main
                // [10,-1,12] posts m2=10 and m2=12. -1 slots are skipped.
                foreach(long idx in pfAfter.mainForm) {
                    DebugUtils.Assert(idx != 0, "Invalid CardIndex was specified:" + idx);
                    if(idx == -1) continue;
                    param.AddField("m"+i, idx.ToString());
                }
                foreach(long idx in pfAfter.subForm) {
                    DebugUtils.Assert(idx != 0, "Invalid CardIndex was specified:" + idx);
                    if(idx == -1) continue;
                    param.AddField("s"+i, idx.ToString());
                }
            }
        }

        // ソートロック変更
        if(lockCards != null) {
            // Lock and unlock lists are optional; null sends no field, and -1 entries are skipped.
            foreach(long idx in lockCards) {
                DebugUtils.Assert(idx != 0, "Invalid CardIndex was specified:" + idx);
                if(idx == -1) continue;
                param.AddField("lk", idx.ToString());
            }
        }

        // ソートアンロック
        if(unlockCards != null) {
            foreach(long idx in unlockCards) {
                DebugUtils.Assert(idx != 0, "Invalid CardIndex was specified:" + idx);
                if(idx == -1) continue;
                param.AddField("ul", idx.ToString());
            }
        }

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            resultCallBack(result);
        }, param));
    }

    /// <summary>
    /// Sells cards, sending each index as a repeated "c" parameter. For example [4,9] gives
    /// "/card/sell?c=4&amp;c=9", and an empty array sends the bare path.
    /// </summary>
    public void sellCard(Action<DP_RESULT> resultCallBack, long[] cardList) {
        CheckInstance();

        //Param作って'&'でつないで送る
        bool firstParam = true;
        string api = "/card/sell";
        foreach(long idx in cardList) {
            DebugUtils.Assert(idx != 0, "Invalid CardIndex was specified:" + idx);
            api += (firstParam ? "?" : "&") + "c=" + idx;
            firstParam = false;
        }

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                // Tracking runs before dispatch. A CARD_LIST REMOVE in the reply would otherwise
                // take the sold cards out before their IDs are read.
                if (!SequenceManager.IsTutorial()) {
                    for (int i = 0; i < cardList.Length; ++i) {
                        EventTracker.TrackEvent("Sell", "Cards - By ID", cardList[i].ToString(), null, 0);
						long cardID = DataManager.user.player.GetCardInfoByIndex(cardList[i]).ID;
						GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Cards").SetEventAction("Sold").SetEventLabel("Card ID #" + cardID.ToString()).SetEventValue(1));
						EventTracker.TrackEventMetaps("Sell " + cardList[i], "Cards - By ID", 1);
                    }
                }

                dispatchServerData(dataDict);
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Extends the card box and dispatches and tracks only on OK.
    /// </summary>
    public void extendCardBox(Action<DP_RESULT> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.callAPI("/card/extend", delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);

                EventTracker.TrackEvent("Total", "Gem Purchases", "Expand Arcana Frame", null, 0);
                EventTracker.TrackEvent("Purchase", "Expand Arcana Frame", 1);
				GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Purchases").SetEventAction("Gem Purchases").SetEventLabel("Purchased for Arcana Frame").SetEventValue(1));
				GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Purchases").SetEventAction("Gem Purchases").SetEventLabel("Player level #" + DataManager.user.player.lv.ToString()).SetEventValue(1));
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Uses an item; on OK the item is tracked by name and the reply dispatched.
    /// </summary>
    public void useItem(Action<DP_RESULT> resultCallBack, int itemID) {
        CheckInstance();
        
        StartCoroutine(_provider.callAPI("/item/use?item=" + itemID, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                if (!SequenceManager.IsTutorial()) {
                    EventTracker.TrackEvent("Use", "Items", DataManager.item.GetName(itemID) + " ID: " + itemID.ToString(), null, 0);
					GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Items").SetEventAction("Usage").SetEventLabel(DataManager.item.GetName(itemID) + " ID #" + itemID.ToString()).SetEventValue(1));
					EventTracker.TrackEventMetaps("Use " + DataManager.item.GetName(itemID), "ItemID", 1);
                }

                dispatchServerData(dataDict);
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Fetches shop items priced in stones. The reply is dispatched whatever the result. When
    /// "itemlist" is absent, the callback receives the itemlist of a freshly constructed
    /// daStoneShopItem.
    /// </summary>
    public void checkStoneItem(Action<DP_RESULT, StoneShopInfo[]> resultCallBack) {
        CheckInstance();
        
        StartCoroutine(_provider.checkStoneItem(delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            dispatchServerData(dataDict);

            daStoneShopItem items = new daStoneShopItem();
            if(dataDict.ContainsKey("itemlist")) {
                MiniJSON.Json.ToObject(items, dataDict);
            }
            resultCallBack(result, items.itemlist);
        }));
    }

    // AP Upgrade Deal購入可能タイミング更新
    public void confirmLimitedDeal(bool purchased) {
        // Reports whether the limited deal was bought, as b=1 or b=0. Every local condition is
        // turned off before the request whatever the outcome, and the reply is only read for its
        // result, with no caller callback.
        string api = "/shop/dealupdate?os=" + DataManager.user.os.ToLower() + "&b=" + ((purchased) ? '1' : '0');

		foreach (LimitedDealCondition cond in DataManager.limitedDealConditions) {
			cond.UpdateCondition(false);
		}

        CheckInstance();
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
        }));
    }

    // アイテムページャー取得用
    public void checkLimitedDeal(Action<shopStoneInfo,bool,string> resultCallBack, string key) {
        // Fetches the limited deal for one key and shows the progress icon until the reply
        // arrives. The callback receives the first purchasable item, whether "type" is 1, and the
        // page icon.
        string api = "/shop/limited?os="+ DataManager.user.os.ToLower() + "&bk=" + key;
        CheckInstance();
        SequenceManager.ShowProgressIcon(true);

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            // The icon is hidden before any branch, so every path through the reply leaves it off.
            SequenceManager.ShowProgressIcon(false);
            if(result == DP_RESULT.OK) {
                // With a purchase block the whole reply is merged into DataManager.shop first, and
                // then the item list is checked.
                if(dataDict.ContainsKey("purchase") && dataDict["purchase"] != null) {
                    MiniJSON.Json.ToObject(DataManager.shop, dataDict);

                    Dictionary<string, object> items = dataDict["purchase"] as Dictionary<string, object>;

                    // When the purchase block is not an object, has no list or yields no first
                    // item, every limited condition is turned off and the callback receives null,
                    // false and an empty icon.
                    if(items == null) {
                        foreach (LimitedDealCondition cond in DataManager.limitedDealConditions) {
                            cond.UpdateCondition(false);
                        }
                        resultCallBack(null, false, string.Empty);
                        return;
                    }

                    if (!items.ContainsKey("list") || items["list"] == null) {
                        foreach (LimitedDealCondition cond in DataManager.limitedDealConditions) {
                            cond.UpdateCondition(false);
                        }
                        resultCallBack(null, false, string.Empty);
                        return;
                    }

                    shopStoneInfo[] item_data = MiniJSON.Json.ToObjectArray<shopStoneInfo[]>(items["list"]);
                    if(item_data == null || item_data.Length == 0 || item_data[0] == null) {
                        foreach (LimitedDealCondition cond in DataManager.limitedDealConditions) {
                            cond.UpdateCondition(false);
                        }
                        resultCallBack(null, false, string.Empty);
                        return;
                    }

                    // first_off is true only when "type" parses as the integer 1.
                    bool first_off = false;
                    if(dataDict.ContainsKey("type") && dataDict["type"] != null) {
                        int ty = 0;
                        string ty_s = dataDict["type"].ToString();
                        if (int.TryParse(ty_s, out ty))
                            if (ty == 1)
                                first_off = true;
                    }

                    string pageIC = string.Empty;
                    if(dataDict.ContainsKey("icon") && dataDict["icon"] != null) {
                        pageIC = dataDict["icon"].ToString();
                        if (pageIC == null) {
                            pageIC = string.Empty;
                        }
                    }
                    resultCallBack(item_data[0], first_off, pageIC);
                    return;
                }

                // An OK reply without a purchase block also turns every condition off. A non-OK
                // reply leaves the conditions as they were but still reports null.
                foreach(LimitedDealCondition cond in DataManager.limitedDealConditions) {
                    cond.UpdateCondition(false);
                }
            }
            resultCallBack(null, false, string.Empty);
        }));
    }

    // アリーナランキングボード
    public void ArenaLeaderBoard(Action<object[]> resultcallback) {
        // Fetches the arena ranking. The callback receives object[]{result, entries}. entries
        // stays null unless "count_leaderboard" is above zero and "leaderboard" is present, in
        // which case the parsed array replaces the preallocated one.
        CheckInstance();
        string api = "/arena/leaderboard?sid=" + DataManager.session.getSID();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            daArenaLeaderItem[] infoArray = null;
            int count = 0;
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                
                if(dataDict.ContainsKey("count_leaderboard")) {
                    count = Convert.ToInt32(dataDict["count_leaderboard"]);
                    DebugUtils.Assert(count > 0, "Board count is 0");
                    if(count > 0) {
                        infoArray = new daArenaLeaderItem[count];
                    }
                }
                if(dataDict.ContainsKey("leaderboard") && infoArray != null) {
                    infoArray = MiniJSON.Json.ToObjectArray<daArenaLeaderItem[]>(dataDict["leaderboard"]);
                }
            }

            resultcallback(new object[] { result, infoArray });
        }));
    }

    // アリーナ戦闘履歴
    public void ArenaHistoryBoard(Action<object[]> resultcallback) {
        // Fetches the arena battle history in the same {result, entries} shape. Unlike the
        // leaderboard, "battle_history" is parsed even when no count key was sent.
        CheckInstance();
        string api = "/arena/history?sid=" + DataManager.session.getSID();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            daArenaHistory[] infoArray = null;
            int count = 0;
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                if(dataDict.ContainsKey("count_history")) {
                    count = Convert.ToInt32(dataDict["count_history"]);
                    DebugUtils.Assert(count > 0, "Board count is 0");
                    if(count > 0) {
                        infoArray = new daArenaHistory[count];
                    }
                }
                if(dataDict.ContainsKey("battle_history")) {
                    infoArray = MiniJSON.Json.ToObjectArray<daArenaHistory[]>(dataDict["battle_history"]);
                }
            }
            resultcallback(new object[] { result, infoArray });
        }));
    }

    // アリーナ再検索
    public void ArenaRefreshBattleCount(Action<DP_RESULT> resultcallback) {
        // Refreshes the arena battle count and dispatches only on OK.
        CheckInstance();
        string api = "/arena/refreshbattle?sid=" + DataManager.session.getSID();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
            }
            resultcallback(result);
        }));
    }

    // アリーナ報酬一覧
    public void ArenaRewardsPage(Action<DP_RESULT,daRewardsPage> resultcallback) {
        // The page object exists before the request, so the callback gets an empty page on failure
        // instead of null.
        CheckInstance();
        string api = "/arena/rewards?sid=" + DataManager.session.getSID();
        daRewardsPage page = new daRewardsPage();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                if(dataDict.ContainsKey("reward_list")) {
                    MiniJSON.Json.ToObject(page, dataDict["reward_list"]);
                }
            }
            resultcallback(result, page);
        }));
    }

    // アリーナ戦闘結果送信
    public void ArenaChallengeResult(Action<DP_RESULT,daBattleEarning> resultcallback, int revenge, int win, int opponent_id) {
        // Sends an arena result; for example win 1, opponent 55 and revenge 0 give
        // "/arena/result?r=1&o=55&rv=0&sid=..." with the session ID. Only prevPts, nowPts and
        // treasure are filled in the earning, and DataManager.arenaInfo must exist when
        // "battle_result" comes back.
        CheckInstance();
        string api = "/arena/result?";
        api += "r=" + win.ToString() + "&";
        api += "o=" + opponent_id.ToString() + "&";
        api += "rv=" + revenge.ToString() + "&";
        api += "sid=" + DataManager.session.getSID();
        daBattleEarning earnings = new daBattleEarning();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                if(dataDict.ContainsKey("battle_result")) {
                    if(DataManager.arenaInfo.battle_result == null) {
                        DataManager.arenaInfo.battle_result = new daArenaResult();
                    }
                    MiniJSON.Json.ToObject(DataManager.arenaInfo.battle_result, dataDict["battle_result"]);

                    earnings.prevPts = DataManager.arenaInfo.battle_result.prev_points;
                    earnings.nowPts = DataManager.arenaInfo.battle_result.curr_points;
                    if(dataDict.ContainsKey("treasure")) {
                        earnings.treasure = MiniJSON.Json.ToObjectArray<ItemDetail[]>(dataDict["treasure"]);

                    }
                }
            }

            resultcallback(result,earnings);
        }));
    }

    // アリーナ挑戦者リストの再取得
    public void ArenaChallengerRefresh(Action<DP_RESULT> resultcallback) {
        // Refetches the arena challenger list. The parsed "challenge_list" replaces the stored
        // array.
        CheckInstance();
        string api = "/arena/refresh?sid=" + DataManager.session.getSID();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                if(dataDict.ContainsKey("challenge_list")) {
                    if(DataManager.arenaInfo.challenge_list == null) {
                        DataManager.arenaInfo.challenge_list = new daPlayerInfo[3];
                    }
                    DataManager.arenaInfo.challenge_list = MiniJSON.Json.ToObjectArray<daPlayerInfo[]>(dataDict["challenge_list"]);
                }
            }
            resultcallback(result);
        }));
    }

    // アリーナ挑戦
    public void ArenaChallenge(Action<object[]> resultcallback, daParty partyForm, int id, int revenge, int pos) {
        // Starts an arena challenge. Every main and sub slot is sent in order, a card index for
        // filled slots and -1 for empty ones, so the server receives slot positions. For example
        // main [card 10, empty] gives "am=10&am=-1&". sid is appended last and consumes the
        // trailing "&".
        CheckInstance();
        string api = "/arena/challenge?";
        DebugUtils.Assert(id > 0, "ID is invalid");
        api += "o=" + id.ToString() + "&";
        api += "rv=" + revenge.ToString() + "&";
        api += "p=" + pos.ToString() + "&";
        for(int i = 0; i < partyForm.main.Length; i++) {
            if(partyForm.main[i] != null) {
                api += "am=" + partyForm.main[i].card_idx + "&";
            } else {
                api += "am=" + -1 + "&";
            }
        }
        for(int i = 0; i < partyForm.sub.Length; i++) {
            if(partyForm.sub[i] != null) {
                api += "as=" + partyForm.sub[i].card_idx + "&";
            } else {
                api += "as=" + -1 + "&";
            }
        }
        api += "sid=" + DataManager.session.getSID();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            int index = 0;
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                // For error codes 98400 or 98100 with an opponent and a challenge list present,
                // the returned opponent replaces the slot at pos - 1 and the code is cast into the
                // result. For example pos 2 fills index 1, which also goes to the callback.
                if(dataDict.ContainsKey("error_code")) {
                    int code = Convert.ToInt32(dataDict["error_code"]);
                    if(code == 98400 || code == 98100) {
                        if(dataDict.ContainsKey("arena_opponent") && DataManager.arenaInfo.challenge_list != null) {
                            daPlayerInfo one = new daPlayerInfo();
                            MiniJSON.Json.ToObject(one, dataDict["arena_opponent"]);
                            index = one.pos -1;
                            DebugUtils.Assert(pos > -1 || pos < 3 , "Error: Position is outside of array boundary");
                            DataManager.arenaInfo.challenge_list[index] = one;
                            result = (DP_RESULT)code;
                        }
                    }
                    
                } else if(dataDict.ContainsKey("arena_opponent")) {
                    // Without an error code, the opponent fills Current_Opponent, created on first
                    // use, and Update() is run on it.
                    if(DataManager.arenaInfo.Current_Opponent == null) {
                        DataManager.arenaInfo.Current_Opponent = new daArenaOpponent();
                    }
                    MiniJSON.Json.ToObject(DataManager.arenaInfo.Current_Opponent, dataDict["arena_opponent"]);
                    DataManager.arenaInfo.Current_Opponent.Update();

                }
            }
            // The callback gets object[]{result, index}; index stays 0 unless a slot was replaced.
            resultcallback(new object[] { result, index });
        }));
    }

    // アリーナ防衛パーティー設定
    public void ArenaSetDefParty(Action<DP_RESULT> resultcallback, daPartyForm partyForm) {
        // Saves the arena defence party. Non-negative slot values are copied into a daTeamFormat,
        // slots with -1 keep its defaults, and the object is posted as JSON in the form field
        // "team".
        CheckInstance();

        daTeamFormat newform = new daTeamFormat();
        string api = "/arena/team?sid=" + DataManager.session.getSID();
        WWWForm messageForm = new WWWForm();

        for(int i = 0; i < partyForm.main.Length; i++) {
            if(partyForm.main[i] > -1) {
                newform.atm[i] = partyForm.main[i];
            }
        }
        for(int i = 0; i < partyForm.sub.Length; i++) {
            if(partyForm.sub[i] > -1) {
                newform.ats[i] = partyForm.sub[i];
            }
        }

        messageForm.AddField("team", MiniJSON.Json.Serialize(newform));
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                if(dataDict.ContainsKey("arena_def")) {
                    if(DataManager.arenaInfo.def_party == null) {
                        DataManager.arenaInfo.def_party = new daPartyForm();
                    }
                    MiniJSON.Json.ToObject(DataManager.arenaInfo.def_party, dataDict["arena_def"]);
                }
            }
            resultcallback(result);
        }, messageForm));
    }
    // アリーナ侵攻パーティー設定
    public void ArenaSetAtkParty(Action<DP_RESULT> resultcallback, daPartyForm partyForm) {
        // Same as ArenaSetDefParty for the attack party; the reply's "attack_party" is merged into
        // arenaInfo.
        CheckInstance();

        daTeamFormat newform = new daTeamFormat();
        WWWForm messageForm = new WWWForm();
        string api = "/arena/teamattack?sid=" + DataManager.session.getSID();

        for(int i = 0; i < partyForm.main.Length; i++) {
            if(partyForm.main[i] > -1) {
                newform.atm[i] = partyForm.main[i];
            }
        }
        for(int i = 0; i < partyForm.sub.Length; i++) {
            if(partyForm.sub[i] > -1) {
                newform.ats[i] = partyForm.sub[i];
            }
        }
        messageForm.AddField("team", MiniJSON.Json.Serialize(newform));
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                if(dataDict.ContainsKey("attack_party")) {
                    if(DataManager.arenaInfo.attack_party == null) {
                        DataManager.arenaInfo.attack_party = new daPartyForm();
                    }
                    MiniJSON.Json.ToObject(DataManager.arenaInfo.attack_party, dataDict["attack_party"]);
                }
            }
            resultcallback(result);
        }, messageForm));
    }

    // アリーナメインデータ取得
    public void ArenaGetInfo(Action<DP_RESULT> resultCallBack) {
        // Fetches arena info and dispatches it only on OK; the ARENA_INFO node creates arenaInfo
        // if needed.
        string api = "/arena/info?sid=" + DataManager.session.getSID();
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Fetches gauntlet opponents with the given retry mode. The callback gets object[]{result,
    /// reply}. On OK the opponent and treasure lists replace those in pvpInfo, which must exist; a
    /// maintenance result sets pvpInfo to null.
    /// </summary>
    public void getPVPOpponents(Action<object[]> resultCallBack, ErrorRetry errorRetryType = ErrorRetry.Normal) {
        string api = "/gauntlet/entry?sid=" + DataManager.session.getSID();
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                if(dataDict.ContainsKey("curr_opponents")) {
                    DataManager.pvpInfo.opponents = MiniJSON.Json.ToObjectArray<daPVPOpponent[]>(dataDict["curr_opponents"]);
                    DataManager.pvpInfo.InitializeCurrentOpponents();
                }
                if(dataDict.ContainsKey("curr_treasures")) {
                    DataManager.pvpInfo.curr_treasures = MiniJSON.Json.ToObjectArray<daPVPTreasure[]>(dataDict["curr_treasures"]);
                }
            } else if(result == DP_RESULT.ERR_CODE_GAUNTLET_MAINT) {
                // Clearing pvpInfo here means later PVP methods that read it directly need a fresh
                // PVP_INFO first.
                DataManager.pvpInfo = null;
            }
            resultCallBack(new object[] { result, dataDict });
        }, null, errorRetryType));
    }

    /// <summary>
    /// Claims gauntlet treasure. The sub-step is set before the request and stays set even if it
    /// fails. The request carries current_state.
    /// </summary>
    public void getPVPTreasure(Action<object[]> resultCallBack) {
        string api = "/gauntlet/treasureclaim?";
        DataManager.pvpInfo.currentSubSubStep = daPVP.GauntletStepType.GAUNTLET_TREASURE;
        api += "s=" + DataManager.pvpInfo.current_state;
        api += "&sid=" + DataManager.session.getSID();
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                if(dataDict.ContainsKey("finished_treasures")) {
                    DataManager.pvpInfo.finished_treasures = MiniJSON.Json.ToObjectArray<daPVPTreasure[]>(dataDict["finished_treasures"]);
                }
                if(dataDict.ContainsKey("finished_state")) {
                    // A returned finished_state sets both the finished and current state. It must
                    // be a string, because it is cast directly.
                    DataManager.pvpInfo.current_state = DataManager.pvpInfo.finished_state = (string)dataDict["finished_state"];
                }
            } else if(result == DP_RESULT.ERR_CODE_GAUNTLET_MAINT) {
                DataManager.pvpInfo = null;
            }
            resultCallBack(new object[] { result, dataDict });
        }, null, ErrorRetry.Normal));
    }

    /// <summary>
    /// Registers PVP heroes, adding each hero's idx as a "ph" parameter. For example idx 3 and 8
    /// give "/pvp/reghero?ph=3&amp;ph=8"; no heroes give "/pvp/reghero?". No session ID is added.
    /// </summary>
    public void registerForPVP(Action<object[]> resultCallBack) {
        string api = "/pvp/reghero?";
        List<string> paramList = new List<string>();
        foreach(daPVPHero hero in DataManager.pvpInfo.pvp_heroes) {
            paramList.Add("ph=" + hero.idx);
        }
        api += string.Join("&", paramList.ToArray());
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                // When the reply has "data", the whole reply, not just that key, is merged into
                // pvpInfo.
                if(dataDict.ContainsKey("data")) {
                    MiniJSON.Json.ToObject(DataManager.pvpInfo, dataDict);
                }
            } else if(result == DP_RESULT.ERR_CODE_GAUNTLET_MAINT) {
                DataManager.pvpInfo = null;
            }
            resultCallBack(new object[] { result, dataDict });
        }));
    }

    /// <summary>
    /// Fetches PVP info with the caller's retry mode and dispatches it on OK; maintenance clears
    /// pvpInfo.
    /// </summary>
    public void getPVPInfo(Action<object[]> resultCallBack, ErrorRetry retryType) {
        string api = "/pvp/info?sid=" + DataManager.session.getSID();
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
            } else if(result == DP_RESULT.ERR_CODE_GAUNTLET_MAINT) {
                DataManager.pvpInfo = null;
            }

            resultCallBack(new object[] { result, dataDict });
        }, null, retryType));
    }

    /// <summary>
    /// Reports a gauntlet battle. "hs" carries our heroes, "ohs" the opponent cards on a loss or an
    /// empty list on a win, and "ms" the stored mana. Each is a JSON array built from a text
    /// template and URL-escaped.
    /// </summary>
    public void reportPVPBattle(Action<object[]> resultCallBack, bool isWin) {
        string api = "/gauntlet/finish?sid=" + DataManager.session.getSID();
        api += "&res=" + (isWin ? 1 : 0);
        api += "&s=" + DataManager.pvpInfo.current_state;
        //get heroes
        api += "&hs=";
        string hp_list = "[";
        // Each entry is made by replacing the words heroID and health in this template; for
        // example idx 3 with health 120 gives {"idx":3, "hp": 120}.
        string entry = "{\"idx\":heroID, \"hp\": health}";
        List<string> heroParams = new List<string>();
        // Heroes with idx -1 are left out, so only filled slots are reported.
        foreach(daPVPHero hero in DataManager.pvpInfo.pvp_heros) {
            if(hero.idx == -1)
                continue;
            string heroParam = entry.Replace("heroID", hero.idx.ToString());
            heroParam = heroParam.Replace("health", hero.health.ToString());
            heroParams.Add(heroParam);
        }
        hp_list += string.Join(",", heroParams.ToArray()) + "]";
        hp_list = WWW.EscapeURL(hp_list);
        api += hp_list;
        //Get Opponent Heros if they lost
        if(isWin) {
            // A win sends an empty opponent list; a loss sends each card of the selected opponent
            // with its current HP.
            api += "&ohs=" + WWW.EscapeURL("[]");
        } else {
            api += "&ohs=";
            string opp_list = "[";
            heroParams.Clear();
            foreach(daPVPCard opp in DataManager.pvpInfo.GetSelectedOpponent().cards) {
                string heroParam = entry.Replace("heroID", opp.idx.ToString());
                heroParam = heroParam.Replace("health", opp.curr_hp.ToString());
                heroParams.Add(heroParam);
            }
            opp_list += string.Join(",", heroParams.ToArray()) + "]";
            opp_list = WWW.EscapeURL(opp_list);
            api += opp_list;
        }
        //get Stored Mana
        heroParams.Clear();
        api += "&ms=";
        string mana_list = "[";
        // The template is switched for mana entries, and the cleared list is reused; for example
        // id 2 with count 5 gives {"id":2,"count":5}.
        entry = "{\"id\":manaType,\"count\":amount}";
        foreach(daPVPMana mana in DataManager.pvpInfo.storedMana) {
            string manaEntry = entry.Replace("manaType", mana.id.ToString());
            manaEntry = manaEntry.Replace("amount", mana.count.ToString());
            heroParams.Add(manaEntry);
        }
        mana_list += string.Join(",", heroParams.ToArray()) + "]";
        mana_list = WWW.EscapeURL(mana_list);
        api += mana_list;
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
            } else if(result == DP_RESULT.ERR_CODE_GAUNTLET_MAINT) {
                DataManager.pvpInfo = null;
            }

            resultCallBack(new object[] { result, dataDict });
        }));
    }

    /// <summary>
    /// Resets PVP. When isInstant is set an "s" parameter comes before sid. The reply is dispatched
    /// on OK, and maintenance clears pvpInfo.
    /// </summary>
    public void resetPVP(Action<object[]> resultCallBack, bool isInstant = false) {
        string api = "/pvp/reset?";
        if(isInstant) {
            api += "s=YOUR_RESET_KEY";
            api += "&";
        }
        api += "sid=" + DataManager.session.getSID();
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
            } else if(result == DP_RESULT.ERR_CODE_GAUNTLET_MAINT) {
                DataManager.pvpInfo = null;
            }

            resultCallBack(new object[] { result, dataDict });
        }));
    }

    /// <summary>
    /// Heals the gauntlet team; on OK the heal is tracked and then the reply dispatched.
    /// </summary>
    public void healPVPTeam(Action<object[]> resultCallBack) {
        string api = "/gauntlet/heal?sid=" + DataManager.session.getSID();
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
				EventTracker.TrackEvent("Gauntlet", "Heal", 1);
				GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Gauntlet").SetEventAction("Prysma Heals").SetEventLabel("Player level #" + DataManager.user.player.lv.ToString()).SetEventValue(1));
                dispatchServerData(dataDict);
            } else if(result == DP_RESULT.ERR_CODE_GAUNTLET_MAINT) {
                DataManager.pvpInfo = null;
            }

            resultCallBack(new object[] { result, dataDict });
        }));
    }

    //VIP情報を取得する処理
    public void GetVIPInfo(Action<DP_RESULT> resultCallBack) {
        // Fetches the VIP bonus and dispatches it on OK; the VIP_INFO node creates vipInfo if
        // needed.
        string api = "/vip/bonus?sid=" + DataManager.session.getSID();
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
            }

            resultCallBack(result);
        }));
    }

    //クラフトの状態を取得する処理
    public void GetCraftingInfo(Action<DP_RESULT> resultCallBack) {
        // Fetches the crafting state. craftingInfo is replaced only when "craft_info" is present
        // and not null; the two modifiers are optional, and lastCheckedTime is stamped with the
        // server time.
        string api = "/craft/info?sid=" + DataManager.session.getSID();
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                if(dataDict.ContainsKey("craft_info") && dataDict["craft_info"] != null) {
                    daCraftingInfo info = new daCraftingInfo();
                    info.weapons = MiniJSON.Json.ToObjectArray<daCraftingWeapon[]>(dataDict["craft_info"]);

                    if(dataDict.ContainsKey("level_modifier") && dataDict["level_modifier"] != null) {
                        info.lvlModifier = Convert.ToSingle(dataDict["level_modifier"]);
                    }
                    if(dataDict.ContainsKey("rarity_modifier") && dataDict["rarity_modifier"] != null) {
                        info.rarityModifier = Convert.ToSingle(dataDict["rarity_modifier"]);
                    }

                    DataManager.craftingInfo = info;
                    DataManager.craftingInfo.lastCheckedTime = DataManager.getServerTime();
                }
            }

            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Starts crafting a shard with a card. After dispatch the local weapon record gets the card
    /// index, card ID and status 1. DataManager.craftingInfo must already hold the weapon, and the
    /// card must still be held.
    /// </summary>
    public void StartCraftShard(Action<DP_RESULT> callback, long idx, int itemID) {
        string api = "/craft/start?sid=" + DataManager.session.getSID();
        api += "&cardidx=" + idx;
        api += "&item_id=" + itemID;
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                daCraftingWeapon weapon = DataManager.craftingInfo.GetWeaponByItemID(itemID);
                weapon.req_fragment.card_idx = idx;
                CardInfo card = DataManager.user.player.GetCardInfoByIndex(idx);
                weapon.req_fragment.card_id = card.ID;
                weapon.req_fragment.status = 1;

                // Remaining time comes from the crafting character whose idx matches, taken from
                // gameinfo.crafting as updated by GAME_DATA in this dispatch.
                if(DataManager.gameinfo.crafting != null) {
                    foreach(CraftingCharacter character in DataManager.gameinfo.crafting.crafting_character) {
                        if(character.idx == idx) {
                            weapon.req_fragment.remaining_time = character.remaining_time;
                            if(dataDict.ContainsKey("result")) {
                                Dictionary<string, object> result1 = dataDict["result"] as Dictionary<string, object>;
                                if(result1.ContainsKey("craft_time")) {
                                    weapon.req_fragment.craft_time = Convert.ToInt32(result1["craft_time"]);
                                    // A returned craft_time also schedules a finished-crafting
                                    // notification keyed by the weapon's item ID, which
                                    // CancelShardCraft removes.
                                    FragmentCraftNotification notification = new FragmentCraftNotification();
                                    string item_name = DataManager.item.GetName(weapon.req_fragment.item_id);
                                    notification.message = Text.Get("Crafting_Finished_Notification").Replace("<item_name>", item_name);
                                    notification.weaponId = itemID;
                                    notification.time = weapon.req_fragment.craft_time;
                                    NotificationManager.Notifications.Add(notification);
                                }
                            }
                        }
                    }
                }
            }

            callback(result);
        }));
    }

    /// <summary>
    /// Cancels shard crafting. The local record returns to zero values and the scheduled
    /// notification for this item is removed.
    /// </summary>
    public void CancelShardCraft(Action<DP_RESULT> callback, int itemID) {
        string api = "/craft/cancel?sid=" + DataManager.session.getSID();
        api += "&item_id=" + itemID;
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                daCraftingWeapon weapon = DataManager.craftingInfo.GetWeaponByItemID(itemID);
                weapon.req_fragment.card_idx = 0;
                weapon.req_fragment.card_id = 0;
                weapon.req_fragment.status = 0;
                weapon.req_fragment.remaining_time = 0;

                NotificationManager.ClearCraftNotification(itemID);
            }

            callback(result);
        }));
    }

    /// <summary>
    /// Collects a crafted shard and resets the local record like a cancel, without touching
    /// notifications.
    /// </summary>
    public void CollectCraftedShard(Action<DP_RESULT> callback, int itemID) {
        string api = "/craft/collect?sid=" + DataManager.session.getSID();
        api += "&item_id=" + itemID;
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                daCraftingWeapon weapon = DataManager.craftingInfo.GetWeaponByItemID(itemID);
                weapon.req_fragment.card_idx = 0;
                weapon.req_fragment.card_id = 0;
                weapon.req_fragment.status = 0;
                weapon.req_fragment.remaining_time = 0;
            }

            callback(result);
        }));
    }

    public void CraftWeapon(Action<DP_RESULT> callback, int weaponID) {
        // Forges a weapon; on OK the reply is dispatched.
        string api = "/craft/forge?sid=" + DataManager.session.getSID();
        api += "&weapon_id=" + weaponID;
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
            }

            callback(result);
        }));
    }

    //xmppアカウントを貰う
    public void GetXMPPAccount(Action<DP_RESULT> callback) {
        // Requests an XMPP account; on OK the reply is dispatched.
        string api = "/user/xcreate?sid=" + DataManager.session.getSID();
        CheckInstance();

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
            }

            callback(result);
        }));
    }

    // Stone通貨取得
    public void checkStoneList(Action<DP_RESULT> resultCallBack, int deal = 0, int group = 0) {
        // Fetches the stone purchase list; deal and group default to 0. On OK with "purchase", the
        // whole reply is merged into DataManager.shop, which FinishPurchase and stonePurchase
        // search later.
        string api = "/shop/purchase?os=" + DataManager.user.os.ToLower();
        api += "&t=" + deal;
        api += "&g=" + group;
        CheckInstance();
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                if(dataDict.ContainsKey("purchase")) {
                    MiniJSON.Json.ToObject(DataManager.shop, dataDict);
                }
            }
            resultCallBack(result);
        }));
    }

    // Gold/Sub通貨ショップ取得
    public void checkShopItem(Action<DP_RESULT> resultCallBack) {
        // Returns ERR_API_NOT_MODIFIED without a request while the shop's validtime is ahead of
        // the server time. Otherwise it fetches the list with eb=0 and dispatches whatever the
        // result.
        CheckInstance();

        if(DataManager.shop.validtime > DataManager.getServerTime()) {
            resultCallBack(DP_RESULT.ERR_API_NOT_MODIFIED);
            return;
        }

        string api = "/shop/list?os=" + DataManager.user.os.ToLower();
        api += "&eb=0";

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            dispatchServerData(dataDict);
            if(dataDict.ContainsKey("list")) {
                MiniJSON.Json.ToObject(DataManager.shop, dataDict);
            }
            // A reply without "validtime" sets it to 0, so the next call always refetches.
            if(!dataDict.ContainsKey("validtime")) {
                DataManager.shop.validtime = 0;
            }

            resultCallBack(result);
        }, null, ErrorRetry.Normal));
    }

    // Bundle用のデータ更新
    public void checkBundleItem(Action<object> resultCallBack) {
        // Uses the same validtime as checkShopItem, so a fresh shop list also makes this return
        // not modified. The callback gets a DP_RESULT on a cache hit but the raw reply dictionary
        // otherwise, so callers must test which they received.
        CheckInstance();
        if(DataManager.shop.validtime > DataManager.getServerTime()) {
            resultCallBack(DP_RESULT.ERR_API_NOT_MODIFIED);
            return;
        }

        string api = "/shop/list?os=" + DataManager.user.os.ToLower();
        api += "&eb=1";

        // Nothing is dispatched or merged; the reply is passed through as is.
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> result = data as Dictionary<string, object>;
            resultCallBack(result);
        }, null, ErrorRetry.Normal));
    }

    // Gold/Sub通貨ショップでアイテム購入
    public void purchaseShopItem(Action<DP_RESULT> resultCallBack, int item, int num) {
        // Buys a shop item with a count; tracking runs only on OK, but the reply is dispatched
        // whatever the result.
        CheckInstance();
        string api = "/shop/buy?g=" + item + "&c=" + num;

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(result == DP_RESULT.OK) {
				EventTracker.TrackEvent("Bundles", "Limited Bundles", item.ToString(), null, 0);
				GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Purchases").SetEventAction("Limited Bundles").SetEventLabel("Bundle ID #" + item.ToString()).SetEventValue(1));
				EventTracker.TrackEventMetaps("Bundles " + item, "Limited Bundles", 1);
            }
            dispatchServerData(dataDict);
            resultCallBack(result);
        }));
    }

    //フレンド関連コマンド(申請/解除/おすすめ)
    public void friendCommand(Action<DP_RESULT> resultCallBack, FRIEND_OPERATION ope, int FriendID) {
        // Maps the operation to a path word by its integer value: 0 accept, 1 release, 2 offer.
        // For example (int)ope 2 with friend 7 gives "/friend/offer?fid=7", and any other value
        // throws IndexOutOfRangeException.
        CheckInstance();

        string[] ope_url = { "accept", "release", "offer" };
        string api = "/friend/" + ope_url[(int)ope] + "?fid=" + FriendID;
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);
            resultCallBack(result);
        }));
    }

    public void friendAcceptAll(Action<DP_RESULT> resultCallBack)
    {
        // Accepts all friend requests; on OK the reply is dispatched, and errors are logged.
        CheckInstance();
        string api = "/friend/accept_all?sid=" + DataManager.session.getSID();
        StartCoroutine(_provider.callAPI(api, delegate(object data)
        {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if (result == DP_RESULT.OK)
            {
                dispatchServerData(dataDict);
            }
            else
            {
                DebugUtils.LogError("Accept All friends Error Response: " + result);
            }
                resultCallBack(result);
        }));
    }

    public void friendSendAP(Action<DP_RESULT> resultCallBack, int FriendID) {
        // Sends AP to one friend. On OK, result.user_data is merged into the player and the
        // friend's send timer is set from "sent_time"; the first entry with that uid is updated.
        // The reply must contain "result".
        CheckInstance();
        string api = "/friend/send_ap?sid=" + DataManager.session.getSID() + "&fid=" + FriendID;
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if (result == DP_RESULT.OK)
            {
                dispatchServerData(dataDict);
                Dictionary<string, object> res = dataDict["result"] as Dictionary<string, object>;
                MiniJSON.Json.ToObject(DataManager.user.player, res["user_data"]);
                for (int i = 0; i < DataManager.user.friendList.Length; i++) {
                    if (DataManager.user.friendList[i].uid == FriendID) {
                        DataManager.user.friendList[i].send_ap_remaining_time = Convert.ToInt32(res["sent_time"]);
                        break;
                    }
                }
            }
            else
            {
                DebugUtils.LogError("Send AP Error Response: " + result);
            }

            resultCallBack(result);
        }));
    }

    public void friendSendAllAP(Action<DP_RESULT,daTransferAP[]> resultCallBack)
    {
        // Sends AP to all friends. The array stays null unless the reply was OK.
        CheckInstance();
        string api = "/friend/send_all_ap?sid=" + DataManager.session.getSID();
        daTransferAP[] friendarray = null;
        StartCoroutine(_provider.callAPI(api, delegate(object data)
        {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if (result == DP_RESULT.OK)
            {
                dispatchServerData(dataDict);
                Dictionary<string, object> res = dataDict["result"] as Dictionary<string, object>;
                MiniJSON.Json.ToObject(DataManager.user.player, res["user_data"]);
                friendarray = MiniJSON.Json.ToObjectArray<daTransferAP[]>(res["sent_friend_Ap"]);     
            }
            else
            {
                DebugUtils.LogError("Send All AP Error Response: " + result);
            }

            resultCallBack(result,friendarray);
        }));
    }

    public void friendReceiveAP(Action<DP_RESULT,daTransferAP> resultCallBack, int friendID)
    {
        // Receives AP from one friend. The transfer object exists before the request, so on
        // failure the callback gets one with default fields.
        CheckInstance();
        string api = "/friend/receive_ap?sid=" + DataManager.session.getSID() + "&fid=" + friendID;
        daTransferAP rap = new daTransferAP();
        StartCoroutine(_provider.callAPI(api, delegate(object data)
        {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if (result == DP_RESULT.OK)
            {
                dispatchServerData(dataDict);
                Dictionary<string, object> res = dataDict["result"] as Dictionary<string, object>;
                MiniJSON.Json.ToObject(DataManager.user.player, res["user_data"]);
                rap.friend_id = Convert.ToInt32(res["friend_id"]);
                rap.received = Convert.ToInt32(res["received"]);
                rap.received_time = Convert.ToInt32(res["received_time"]);
            }
            else
            {
                DebugUtils.LogError("Receive AP Error Response: " + result);
            }
            resultCallBack(result,rap);
        }));
    }

    public void friendReceiveAllAP(Action<DP_RESULT,daTransferAP[]> resultCallBack)
    {
        // Receives AP from all friends; the array is null unless the reply was OK.
        CheckInstance();
        string api = "/friend/receive_all_ap?sid=" + DataManager.session.getSID();
        daTransferAP[] response = null;
        StartCoroutine(_provider.callAPI(api, delegate(object data)
        {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if (result == DP_RESULT.OK)
            {
                dispatchServerData(dataDict);
                Dictionary<string, object> res = dataDict["result"] as Dictionary<string, object>;
                MiniJSON.Json.ToObject(DataManager.user.player, res["user_data"]);
                response = MiniJSON.Json.ToObjectArray<daTransferAP[]>(res["received_friend_Ap"]);
            }
            else
            {
                DebugUtils.LogError("Receive All AP Error Response: " + result);
            }
            resultCallBack(result, response);
        }));
    }

    // フレンドおすすめ取り消し
    public void friendRemoveOffer(Action<DP_RESULT> resultCallBack, int[] fidArray) {
        // Withdraws offers, adding each friend ID as a "fid" parameter; an empty array sends the
        // bare path.
        CheckInstance();

        string api = "/friend/remove_offer";
        for (int i = 0; i < fidArray.Length; ++i) {
            api += (i == 0 ? "?" : "&") + "fid=" + fidArray[i];
        }
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);
            resultCallBack(result);
        }));
    }

    public void getFriendList(Action<DP_RESULT> resultCallBack) {
        // Refetches the friend list only when none is held, its length differs from friendCnt, or
        // the server time has passed FriendListExpire; otherwise it returns ERR_API_NOT_MODIFIED
        // at once.
        CheckInstance();

        bool needUpdate = DataManager.user.friendList == null ||
                            DataManager.user.friendList.Length != DataManager.user.player.friendCnt ||
                            DataManager.getServerTime() > DataManager.user.FriendListExpire;

        if(!needUpdate) {
            resultCallBack(DP_RESULT.ERR_API_NOT_MODIFIED);
            return;
        }

        StartCoroutine(_provider.callAPI("/friend/list",
            delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            
            // A reply without a FRIEND_LIST node is reported as ERR_NOT_FOUND, replacing whatever
            // result the server gave.
            List<RES_TYPE> resTypeList = dispatchServerData(dataDict);
            if(resTypeList != null && resTypeList.Contains(RES_TYPE.FRIEND_LIST)) {
                
            } else {
                result = DP_RESULT.ERR_NOT_FOUND;
            }

            resultCallBack(result);
        }, null, ErrorRetry.Normal));
    }

    // 紹介者追加
    public void addReferee(Action<DP_RESULT, FriendInfo, string> resultCallback, string friendID, bool willValidate) {
        // Adds a referrer by friend ID. After dispatch, the REFEREE_ADD data in body[0] is read
        // again to build the callback arguments. The callback runs only when the body's first node
        // has "data"; otherwise it is not called.
        CheckInstance();
        string api = "/user/add_referee?referee_fid=" + friendID + "&validate=" + (willValidate ? "1" : "0");
        SequenceManager.ShowProgressIcon(true);
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            // Dispatch runs first so that status 2 below can reuse the referrer the REFEREE_ADD
            // node has just set.
            dispatchServerData(dataDict);
            SequenceManager.ShowProgressIcon(false);
            if (dataDict.ContainsKey("body")) {
                List<object> bodyData = dataDict["body"] as List<object>;
                Dictionary<string, object> data_body = bodyData[0] as Dictionary<string, object>;

                if (data_body != null && data_body.ContainsKey("data")) {
                    Dictionary<string, object> dataOfSearch = data_body["data"] as Dictionary<string, object>;
                    FriendInfo friend = null;
                    string mess = string.Empty;

                    // Status 1 builds a new FriendInfo from referee_info; status 2 returns the
                    // referrer held by ReferralSystemMgr, which must be set.
                    if (dataOfSearch.ContainsKey("add_referee_status")) {
                        int statRes = Convert.ToInt32(dataOfSearch["add_referee_status"]);
                        switch (statRes) {
                            case 1:
                                if (dataOfSearch.ContainsKey("referee_info")) {
                                    friend = new FriendInfo();
                                    MiniJSON.Json.ToObject(friend, dataOfSearch["referee_info"]);
                                    friend.card.update();
                                }
                                break;
                            case 2:
                                friend = ReferralSystemMgr.instance.referrer;
                                friend.card.update();
                                break;
                            default:
                                break;
                        }
                    }

                    if (dataOfSearch.ContainsKey("add_referee_message")) {
                        mess = dataOfSearch["add_referee_message"].ToString();
                    }

                    resultCallback(result, friend, mess);
                }
            }
        }, null, ErrorRetry.Normal));
    }

    // 紹介したユーザーの一覧
    public void getRefereeList(Action<DP_RESULT, ReferalData> resultCallback, int p_pageNum, string p_sort,int p_sortInactive) {
        // Fetches one page of referred users. With a body, the callback gets a page built from
        // body[0].data; without one, it gets null only when the result is neither OK nor
        // ERR_API_NOT_MODIFIED. In other cases it is not called, and the progress icon is hidden
        // at the end in every case.
        CheckInstance();
        string api = "/user/referrals?sid=" + DataManager.session.getSID() + "&page=" + p_pageNum.ToString() + "&sort=" + p_sort + "&is_inactive=" + p_sortInactive.ToString();
        SequenceManager.ShowProgressIcon(true);
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if (dataDict.ContainsKey("body")) {
                List<object> bodyData = dataDict["body"] as List<object>;
                Dictionary<string, object> data_body = bodyData[0] as Dictionary<string, object>;
                if (data_body != null && data_body.ContainsKey("data")) {
                    Dictionary<string, object> refData = data_body["data"] as Dictionary<string, object>;
                    FriendInfo[] friendsInfo = MiniJSON.Json.ToObjectArray<FriendInfo[]>(refData["referrals"]);
                    foreach (FriendInfo fInfo in friendsInfo) {
                        fInfo.card.update();
                    }
                    ReferalData newPage;
                    newPage = new ReferalData();
                    newPage.totalRow = Convert.ToInt32(refData["total_rows"].ToString());
                    newPage.currentpage = Convert.ToInt32(refData["current_page"].ToString());
                    newPage.perPage = Convert.ToInt32(refData["per_page"].ToString());
                    newPage.pageText = refData["page_text"].ToString();
                    newPage.friendInfo = friendsInfo;
                    resultCallback(result, newPage);
                }
            } else if (result != DP_RESULT.OK && result != DP_RESULT.ERR_API_NOT_MODIFIED) {
                resultCallback(result, null);
            }
            SequenceManager.ShowProgressIcon(false);
        }, null, ErrorRetry.Normal));
    }

    // フレンド検索(Facebookfriends)
    public void getFBList(Action<DP_RESULT, FriendInfo[], string[]> resultCallBack) {
        // Looks up game accounts for a range of Facebook IDs. IDs from prevOffset up to offset - 1
        // are comma-joined; for example offsets 0 to 3 give "a,b,c". Without a login a fixed ID is
        // sent. The callback runs only when the reply's body[0].data has a "list".
        CheckInstance();
        string api = "/friend/fb_list?fbids=";
        if(FacebookClass.IsLoggedIn()) {
            for(int i = FacebookClass.prevOffset; i < FacebookClass.offset; ++i) {
                api += FacebookClass.queryList[i];
                if(i + 1 < FacebookClass.offset) api += ',';
            }
        } else {
            api += "100000000000001";
        }
        SequenceManager.ShowProgressIcon(true);
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if(dataDict.ContainsKey("body")) {
                List<object> bodyData = dataDict["body"] as List<object>;
                Dictionary<string, object> data_body = bodyData[0] as Dictionary<string, object>;
                if(data_body != null && data_body.ContainsKey("data")) {
                    Dictionary<string, object> data_dataInfo = data_body["data"] as Dictionary<string, object>;
                    if(data_dataInfo.ContainsKey("list")) {
                        string[] friendIds = null;
                        FriendInfo[] friendsInfo = MiniJSON.Json.ToObjectArray<FriendInfo[]>(data_dataInfo["list"]);
                        List<string> ids = new List<string>();
                        foreach(FriendInfo fInfo in friendsInfo) {
                            fInfo.card.update();
                            ids.Add(fInfo.fb_id);
                        }
                        friendIds = ids.ToArray();
                        FacebookClass.UpdateFriendList(friendIds);
                        resultCallBack(result, friendsInfo, friendIds);
                    }
                }
            }
            SequenceManager.ShowProgressIcon(false);
        }, null, ErrorRetry.Normal));
    }

    // ギフトコード入力
    public void checkRedemptionCode(Action<DP_RESULT> resultCallBack, string redemptionCode) {
        CheckInstance();
        string api = "/redeem/code?sid=" + DataManager.session.getSID() + "&code=" + redemptionCode;

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            // Redeems a code. "errcode" must be a string and maps 10, 20, 30 and 40 to expired,
            // claimed, invalid and claimed-by-another. The callback runs only when the server
            // result was OK, so other results get no callback.
            if (result == DP_RESULT.OK) {
                if (dataDict.ContainsKey("errcode")) {
                    int errcode = int.Parse((string)dataDict["errcode"]);
                    if (errcode == 10) {
                        result = DP_RESULT.ERR_CODE_EXPIRED;
                    }
                    else if (errcode == 20) {
                        result = DP_RESULT.ERR_CODE_CLAIMED;
                    }
                    else if (errcode == 30) {
                        result = DP_RESULT.ERR_CODE_INVALID;
                    }else if (errcode == 40) {
                        result = DP_RESULT.ERR_CODE_CLAIMED_ANOTHER;
                    }
                }
                    
                dispatchServerData(dataDict);
                resultCallBack(result);
            }
        }, null, ErrorRetry.Normal));
    }

    // ログインボーナス受け取り
    public void checkLoginBonus(Action<bool> resultCallBack) {
        // Rechecks the login bonus and related daily data. The callback gets whether
        // "bonus.login_bonus" was present, whatever the result.
        CheckInstance();
        string api = "/user/recheck?sid=" + DataManager.session.getSID();
        SequenceManager.ShowProgressIcon(true);
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            bool isBonusNextDay = false;
            // The last-checked time is stamped before anything is read, so it advances even if the
            // reply carries no bonus.
            DataManager.dailylogin.SetLastCheckedTime(DataManager.getServerTime());

            if(dataDict.ContainsKey("rlb") && dataDict["rlb"] != null) {
                int batchTime = 0;
                Dictionary<string, object> reloginDict = dataDict["rlb"] as Dictionary<string, object>;
                if(reloginDict.ContainsKey("timeunit") && reloginDict["timeunit"] != null) {
                    batchTime = int.Parse((string)reloginDict["timeunit"]);
                }

                ReloginBonusNotification[] reloginInfos = MiniJSON.Json.ToObjectArray<ReloginBonusNotification[]>(reloginDict["settings"]);
                // Existing notifications of type 107 are removed before the new relogin entries
                // are added, so repeated checks do not stack them. Each entry gets the batch
                // timeunit.
                if(reloginInfos != null && NotificationManager.Notifications.Count > 0) {
                    NotificationManager.Notifications.RemoveAll(delegate(NotificationBase notification) {
                        return notification.type == 107;
                    });
                }
                for (int i = 0; i < reloginInfos.Length; i++) {
                    reloginInfos[i].timeunit = batchTime;
                    NotificationManager.Notifications.Add(reloginInfos[i]);
                }
            }

            if(dataDict.ContainsKey("bonus") && dataDict["bonus"] != null) {// Daily Login Bonus
                MiniJSON.Json.ToObject(DataManager.dailylogin, dataDict["bonus"]);
                Dictionary<string, object> dict = dataDict["bonus"] as Dictionary<string, object>;
                // login_bonus may be one object or a list, and both give isBonusNextDay true; the
                // pool is saved whenever "bonus" is present.
                if (dict.ContainsKey("login_bonus") && dict["login_bonus"] != null)
                {
                    isBonusNextDay = true;
                    if (dict["login_bonus"] is Dictionary<string, object>)
                    {
                        daDailyLoginItem singleLoginItem = new daDailyLoginItem();
                        MiniJSON.Json.ToObject(singleLoginItem, dict["login_bonus"]);
                        DataManager.dailylogin.SetReward(singleLoginItem);
                    }
                    else if (dict["login_bonus"] is List<object>)
                    {
                        daDailyLoginItem[] loginItems = MiniJSON.Json.ToObjectArray<daDailyLoginItem[]>(dict["login_bonus"]);
                        DataManager.dailylogin.SetReward(loginItems);
                    }
                }
                DataManager.dailylogin.SavePool();
            }

            if(dataDict.ContainsKey("promodeals") && dataDict["promodeals"] != null) {
                daSalePackage[] sales = MiniJSON.Json.ToObjectArray<daSalePackage[]>(dataDict["promodeals"]);
                DataManager.sale.packages = sales;
            }
            // The early-bird timer is set only when time_remaining is positive.
            if(dataDict.ContainsKey("earlybird")) {
                Dictionary<string, object> early_dict = dataDict["earlybird"] as Dictionary<string, object>;
                int time = Convert.ToInt32(early_dict["time_remaining"]);
                if(time > 0) {
                    EarlyBird.SetRemainingTimeLeft(time);
                }
            }

            if (dataDict.ContainsKey("fbinvitetiers") && dataDict["fbinvitetiers"] != null) {
                DataManager.fbInviteInfo = new FBInviteInfo();
                Dictionary<string, object> fbItems = dataDict["fbinvitetiers"] as Dictionary<string, object>;
                if (fbItems != null) {
                    // Invite tiers are read from keys "1" to "4" in order and stop at the first
                    // missing one. For example keys 1, 2 and 4 give two tiers.
                    int key = 1;
                    List<FBInviteReward> rewards = new List<FBInviteReward>();
                    while (key < 5) {
                        string keyString = key.ToString();
                        if (!fbItems.ContainsKey(keyString) || fbItems[keyString] == null) {
                            break;
                        }
                        FBInviteReward reward = new FBInviteReward();
                        MiniJSON.Json.ToObject(reward, fbItems[keyString]);
                        if(reward != null) {
                            rewards.Add(reward);
                        }
                        ++key;
                    }
                    DataManager.fbInviteInfo.rewardList = rewards.ToArray();
                }

                if (dataDict.ContainsKey("fbinvites_records") && dataDict["fbinvites_records"] != null) {
                    List<object> fbInviteRecords = dataDict["fbinvites_records"] as List<object>;
                    if (fbInviteRecords != null) {
                        Dictionary<string, object> fbRecordInfo = fbInviteRecords[0] as Dictionary<string, object>;
                        if (fbRecordInfo != null && fbRecordInfo.ContainsKey("fbIds_count") && fbRecordInfo["fbIds_count"] != null) {
                            DataManager.fbInviteInfo.invitedCount = Convert.ToInt32(fbRecordInfo["fbIds_count"]);
                        }

                        // Tiers are marked cleared in order until the first tier needing more than
                        // the invited count. For example counts 5, 10 and 20 with 12 invited clear
                        // the first two.
                        foreach (FBInviteReward rewards in DataManager.fbInviteInfo.rewardList) {
                            if (rewards.count > DataManager.fbInviteInfo.invitedCount) {
                                break;
                            }
                            rewards.isCleared = true;
                        }
                        
                    }
                }       
            }

            // Six condition slots are created once and reused on later calls; confirmLimitedDeal
            // and checkLimitedDeal iterate them.
            if(DataManager.limitedDealConditions == null) {
                DataManager.limitedDealConditions = new LimitedDealCondition[6];
                for(int i = 0; i < 6; ++i) {
                    DataManager.limitedDealConditions[i] = new LimitedDealCondition();
                }
            }
            // Each setting name fills a fixed slot: player_energy 0, premium_gacha 1, loose_battle
            // 2, enhancement 3, gold_count 4, finish_battle 5. Settings that are missing leave
            // their slot unchanged.
            if(dataDict.ContainsKey("limdeal_settings") && dataDict["limdeal_settings"] != null) {
                Dictionary<string, object> limitedDict = dataDict["limdeal_settings"] as Dictionary<string, object>;

                if(limitedDict.ContainsKey("player_energy") && limitedDict["player_energy"] != null) {
                    LimitedDealData dealData = new LimitedDealData();
                    MiniJSON.Json.ToObject(dealData, limitedDict["player_energy"]);
                    if(dealData != null) {
                        int key = 0;
                        DataManager.limitedDealConditions[key].Init(dealData);
                    }
                }
                if(limitedDict.ContainsKey("premium_gacha") && limitedDict["premium_gacha"] != null) {
                    LimitedDealData dealData = new LimitedDealData();
                    MiniJSON.Json.ToObject(dealData, limitedDict["premium_gacha"]);
                    if(dealData != null) {
                        int key = 1;
                        DataManager.limitedDealConditions[key].Init(dealData);
                    }
                }
                if(limitedDict.ContainsKey("enhancement") && limitedDict["enhancement"] != null) {
                    LimitedDealData dealData = new LimitedDealData();
                    MiniJSON.Json.ToObject(dealData, limitedDict["enhancement"]);
                    if(dealData != null) {
                        int key = 3;
                        DataManager.limitedDealConditions[key].Init(dealData);
                    }
                }
                if(limitedDict.ContainsKey("loose_battle") && limitedDict["loose_battle"] != null) {
                    LimitedDealData dealData = new LimitedDealData();
                    MiniJSON.Json.ToObject(dealData, limitedDict["loose_battle"]);
                    if(dealData != null) {
                        int key = 2;
                        DataManager.limitedDealConditions[key].Init(dealData);
                    }
                }
                if(limitedDict.ContainsKey("finish_battle") && limitedDict["finish_battle"] != null) {
                    LimitedDealData dealData = new LimitedDealData();
                    MiniJSON.Json.ToObject(dealData, limitedDict["finish_battle"]);
                    if(dealData != null) {
                        int key = 5;
                        DataManager.limitedDealConditions[key].Init(dealData);
                    }
                }
                if(limitedDict.ContainsKey("gold_count") && limitedDict["gold_count"] != null) {
                    LimitedDealData dealData = new LimitedDealData();
                    MiniJSON.Json.ToObject(dealData, limitedDict["gold_count"]);
                    if(dealData != null) {
                        int key = 4;
                        DataManager.limitedDealConditions[key].Init(dealData);
                    }
                }
            } else { // there is no record in server
                // Without any settings every slot is initialised from fixed local values instead.
                int key = 0;
                int key2 = 1;
                int key3 = 2;
                int key4 = 3;
                int key5 = 4;
                int key6 = 5;
                DataManager.limitedDealConditions[key].Init(false, 30, "PE01");
                DataManager.limitedDealConditions[key2].Init(false, 1, "PG01");
                DataManager.limitedDealConditions[key3].Init(false, 1, "EM01");
                DataManager.limitedDealConditions[key4].Init(false, 1, "LB01");
                DataManager.limitedDealConditions[key5].Init(false, 10000, "FB01");
                DataManager.limitedDealConditions[key6].Init(false, 1, "GC01");
            }
            // Boosters are created on first use and merged into, for the XP and gold entries
            // independently.
            if (dataDict.ContainsKey("booster") && dataDict["booster"] != null)
            {
                Dictionary<string, object> booster = dataDict["booster"] as Dictionary<string, object>;
                if (booster.ContainsKey("booster_xp") && booster["booster_xp"] != null) {
                    if (DataManager.user.player.exp_up == null)
                    {
                        DataManager.user.player.exp_up = new StatueExpUp();
                    }
                    MiniJSON.Json.ToObject(DataManager.user.player.exp_up, booster["booster_xp"]);
                }
                if (booster.ContainsKey("booster_gold") && booster["booster_gold"] != null) {
                    if (DataManager.user.player.gold_up == null)
                    {
                        DataManager.user.player.gold_up = new StatueExpUp();
                    }
                    MiniJSON.Json.ToObject(DataManager.user.player.gold_up, booster["booster_gold"]);
                }
            }
            SequenceManager.ShowProgressIcon(false);
            resultCallBack(isBonusNextDay);
        }, null, ErrorRetry.Normal));
    }

    //忘れられたおすすめをサーバーに知らせる
    public void friendOfferAfterBattle(Action<DP_RESULT> resultCallBack, int FriendID) {
        // Sends a friend offer after a battle through the error-ignoring call, and dispatches the
        // reply.
        CheckInstance();
        string api = "/friend/offer?fid=" + FriendID;
        StartCoroutine(_provider.callAPIErrorIgnore(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);
            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Fetches the offered-friend count and dispatches it; USER_PARAM sets offeredCount from it.
    /// </summary>
    public void friendOfferedCount(Action<DP_RESULT> resultCallBack) {
        CheckInstance();

        //おすすめフレンドの数を取得する
        StartCoroutine(_provider.callAPI("/friend/offered_cnt", delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            dispatchServerData(dataDict);

            resultCallBack(result);
        }, null, ErrorRetry.Normal));
    }

    public void getFriendOfferedList(Action<DP_RESULT> resultCallBack) {
        // Refetches offered friends when none are held, the list or the count has expired, no
        // count is held, or the count differs from the list length. For example a count of 3 with
        // a held list of 2 refetches. Otherwise ERR_API_NOT_MODIFIED is returned at once.
        CheckInstance();

        bool needUpdate = false;
        if(DataManager.user.offeredList == null) {
            needUpdate = true;
        } else {
            int currentTime = DataManager.getServerTime();
            needUpdate = currentTime > DataManager.user.OfferedListExpire ||
                            DataManager.user.offeredCount == null || currentTime > DataManager.user.offeredCount.validtime ||
                            (DataManager.user.offeredCount != null && DataManager.user.offeredCount.cnt != DataManager.user.offeredList.Length);
        }
        if(!needUpdate) {
            resultCallBack(DP_RESULT.ERR_API_NOT_MODIFIED);
            return;
        }

        //おすすめフレンドを取得する
        StartCoroutine(_provider.callAPI("/friend/offered",
            delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            // A reply without a FRIEND_OFFERED_LIST node becomes ERR_NOT_FOUND.
            List<RES_TYPE> resTypeList = dispatchServerData(dataDict);
            if(resTypeList != null && resTypeList.Contains(RES_TYPE.FRIEND_OFFERED_LIST)) {
            } else {
                result = DP_RESULT.ERR_NOT_FOUND;
            }

            resultCallBack(result);
        }, null, ErrorRetry.Normal));
    }

    public void updateFBIdList(Action<int, int> resultCallBack, string[] ids) {
        // Reports invited Facebook IDs, comma-joined; for example ["a","b"] gives "fbids=a,b". The
        // callback gets the new and previous counts, or -1 for any count missing from the reply.
        CheckInstance();

        string api = "/friend/invitefb?fbids=";
        for(int i = 0; i < ids.Length; ++i) {
            api += ids[i];
            if(i < ids.Length - 1) {
                api += ",";
            }
        }

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            int friendNum = -1;
            int prevNum = -1;
            if(dataDict.ContainsKey("fbIdsCount") && dataDict["fbIdsCount"] != null) {
                friendNum = int.Parse(dataDict["fbIdsCount"].ToString());
            }
            if (dataDict.ContainsKey("previousFbIdsCount") && dataDict["previousFbIdsCount"] != null) {
                prevNum = int.Parse(dataDict["previousFbIdsCount"].ToString());
            }

            resultCallBack(friendNum, prevNum);
        }, null, ErrorRetry.Normal));
    }

    // フレンド検索
    public void searchFriend(Action<DP_RESULT, FriendInfo> resultCallBack, string FriendID) {
        // Searches a friend by ID. A reply without "friend" is reported as
        // ERR_FRIEND_NON_EXIST_REQUEST_UID, overriding the server result.
        CheckInstance();
        string api = "/friend/search?oid=" + FriendID;

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            FriendInfo info = null;
            if(dataDict.ContainsKey("friend")) {
                info = new FriendInfo();
                MiniJSON.Json.ToObject(info, dataDict["friend"]);
                info.card.update();
            } else {
                result = DP_RESULT.ERR_FRIEND_NON_EXIST_REQUEST_UID;
            }

            resultCallBack(result, info);
        }, null, ErrorRetry.Normal));
    }

    public void getPresentList(Action<DP_RESULT> resultCallBack) {
        // Fetches the present list and dispatches it; PRESENT_LIST REPLACE resets presentCnt.
        CheckInstance();

        StartCoroutine(_provider.callAPI("/present/list", delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            resultCallBack(result);
        }, null, ErrorRetry.Normal));
    }

    public void receivePresent(Action<DP_RESULT> resultCallBack, long[] getList) {
        // Claims presents, adding each index as a "p" parameter.
        CheckInstance();

        //Param作って'&'でつないで送る
        bool firstParam = true;
        string api = "/present/recv";
        foreach(long idx in getList) {
            api += (firstParam ? "?" : "&") + "p=" + idx;
            firstParam = false;
        }

        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if (result == DP_RESULT.OK) {
                // For several presents, merge mode is turned on and one reward list is created
                // first, so every CARD_LIST APPEND in the reply adds to it. A single present lets
                // the APPEND create its own list.
                if (getList.Length > 1) {
                    _presentCardMergeMode = true;

                    SeqReward.CreateNewCardList();

                    List<RES_TYPE> resTypeList = dispatchServerData(dataDict);
                    // If the dispatch appended no cards, the reward list created above is cleared.
                    if (_addCardArray == null || _addCardArray.Length == 0) {
                        DebugUtils.Assert(resTypeList.Contains(RES_TYPE.CARD_LIST) == false, "Card is missing from Card List");
                        SeqReward.ClearNewCardList();
                    }
                } else {
                    dispatchServerData(dataDict);
                }
                // Merge mode is reset only after an OK reply; failed replies never set it.
                _presentCardMergeMode = false;
            }

            resultCallBack(result);
        }));
    }

    public void refreshTmpData(Action<DP_RESULT> resultCallBack) {
        // Refreshes temporary counters through the error-ignoring call; the TMP_DATA node applies
        // them.
        CheckInstance();

        StartCoroutine(_provider.callAPIErrorIgnore("/tmp", delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            resultCallBack(result);
        }));
    }

    public void updateCoverData(Action<DP_RESULT> resultCallBack) {
        // Fetches event data and dispatches it; EVENT_USER_DATA merges it into DataManager.cover.
        CheckInstance();

        StartCoroutine(_provider.callAPI("/event/data", delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);

            resultCallBack(result);
        }));
    }

    public void getCoverOpeninng(Action<DP_RESULT, daDrama> resultCallBack){
        // Fetches the event opening. A drama is returned only on OK with "drama"; otherwise null.
        CheckInstance();

        StartCoroutine(_provider.callAPI("/event/opening", delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            daDrama drama = null;

            dispatchServerData(dataDict);
            if(result == DP_RESULT.OK && dataDict.ContainsKey("drama")){
                drama = new daDrama();
                MiniJSON.Json.ToObject(drama, dataDict["drama"]);
            }

            resultCallBack(result,drama);
        }));
    }


    public void getCoverDrama(Action<DP_RESULT, daDrama> resultCallBack, int eventid, int mode){
        CheckInstance();

        // Mode 0 requests the opening drama and any other mode the ending; for example event 4
        // with mode 1 gives "/event/ending_drama?id=4".
        string api = "/event/" + ((mode == 0) ? "opening" : "ending") + "_drama?id=" + eventid;
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;
            DP_RESULT result = getAPIResult(dataDict);
            daDrama drama = null;

            dispatchServerData(dataDict);
            if(result == DP_RESULT.OK && dataDict.ContainsKey("drama")){
                drama = new daDrama();
                MiniJSON.Json.ToObject(drama, dataDict["drama"]);
            }

            resultCallBack(result, drama);
        }));
    }

    public void reportScenarioPlay(int qid, string dramaName, int skipped) {
        CheckInstance();

        // Reports whether a scenario was skipped, using the quest type looked up from the quest
        // ID. The reply is ignored.
        string api = "/quest/skip?type=" + ((int)DataManager.quest.getType(qid)) + "&qid=" + qid + "&c=" + dramaName + "&b=" + skipped;
        StartCoroutine(_provider.callAPIErrorIgnore(api, delegate(object data) {
        }));
    }

    /// <summary>
    /// Fetches a quest's dramas. Server chapters start at 1 and are stored from 0, so chapter 1
    /// becomes 0. Entries lacking "chapter" or "drama" are skipped, and each drama gets the quest
    /// ID.
    /// </summary>
    public void getDramaData(Action<DP_RESULT, List<daDrama>> resultCallBack, int qid) {
        CheckInstance();

        string api = "/quest/drama?type=" + ((int)DataManager.quest.getType(qid)) + "&qid=" + qid;
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            List<daDrama> dramas = new List<daDrama>();
            if (result == DP_RESULT.OK && dataDict.ContainsKey("drama_list")) {
                List<object> dataDramaItems = dataDict["drama_list"] as List<object>;
                foreach (object dramaItem in dataDramaItems) {
                    daDrama drama = new daDrama(); 
                    Dictionary<string, object> dramaParam = dramaItem as Dictionary<string, object>;
                    int chapter = -1;
                    if (dramaParam.ContainsKey("chapter") && dramaParam.ContainsKey("drama")) {
                        chapter = int.Parse(dramaParam["chapter"].ToString()) - 1;
                        MiniJSON.Json.ToObject(drama, dramaParam["drama"]);
                        if (drama != null) {
                            drama.chapter = chapter;
                            drama.dramaID = qid;
                            dramas.Add(drama);
                        }
                    }
                }
            }
            resultCallBack(result, dramas);
        }, null, ErrorRetry.Normal));
    }

    public void bindAccountToFacebook(Action<DP_RESULT> resultCallBack, bool bindFb = false) {
        // Binds the account to Facebook by posting the access token in a form field.
        string fb_access_token = FB.AccessToken;
        WWWForm param = new WWWForm();
        param.AddField("fb_access_token", fb_access_token);
        string api = "/bind/fb";

        CheckInstance();
        
        StartCoroutine(_provider.callAPI(api, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if (result == DP_RESULT.OK && dataDict.ContainsKey("result")) {
                Dictionary<string, object> res = dataDict["result"] as Dictionary<string, object>;
                if (res.ContainsKey("fbexist")) {
                    Dictionary<string, object> fbexist = res["fbexist"] as Dictionary<string, object>;
                    if (fbexist.ContainsKey("session")) {
                        string sessionid = (string)fbexist["session"];
                        // When the Facebook account already has a session different from ours, the
                        // current session ID is kept under "Old_SID", "SID" is deleted and the
                        // result becomes ERR_FBID_ALREADY_BINDED.
                        if (sessionid != DataManager.session.getSID()) {
                            //Only user facebook to login without registering new account
                            PlayerPrefs.SetString("Old_SID", DataManager.session.sid);
                            PlayerPrefs.DeleteKey("SID");
                            result = DP_RESULT.ERR_FBID_ALREADY_BINDED;
                        }
                    }
                }
            }
            resultCallBack(result);
        }, param, ErrorRetry.Normal));
    }

    /// <summary>
    /// Fetches play progress. On OK, the finished quests, event cover results and card progress
    /// sent beside the body are each passed to their stores after dispatch.
    /// </summary>
    public void getUserPlayedProgress(Action<DP_RESULT> resultCallBack) {
        CheckInstance();
        StartCoroutine(_provider.callAPI("/user/book", delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if (result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                if (dataDict.ContainsKey("finished_quest")) {
                    DataManager.quest.CheckQuestFinished(dataDict["finished_quest"]);
                }
                if (dataDict.ContainsKey("cover_list")) {
                    DataManager.cover.GetResult(dataDict["cover_list"]);
                }
                if (dataDict.ContainsKey("card_list")) {
                    DataManager.user.player.CheckCardProgress(dataDict["card_list"]);
                }
            }
            resultCallBack(result);
        }, null, ErrorRetry.Normal));
    }

    /// <summary>
    /// Sends a purchase receipt to the server. Before dispatching the reply itself, it builds and
    /// dispatches local nodes: the top-up amount as a node with type 15 and proc 2, and, for a
    /// bought product with bonus items, a present-count node with type 12 and proc 2. These go
    /// through processServerData like server nodes.
    /// </summary>
    public void stonePurchase(Action<DP_RESULT> resultCallBack, string transactionID, string receipt, string signature) {
        CheckInstance();
        StartCoroutine(_provider.stonePurchase(delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;
            DP_RESULT result = getAPIResult(dataDict);
            if(dataDict.ContainsKey("topup_amount"))
            {
                // The node is wrapped in a "body" key because dispatchServerData only reads from
                // "body".
                Dictionary<string, object> f = new Dictionary<string, object>();
                f["type"] = 15;
                f["proc"] = 2;
                f["data"] = int.Parse(dataDict["topup_amount"].ToString());
                Dictionary<string, object> d = new Dictionary<string, object>();
                d["body"] = f;
                dispatchServerData(d);
            }

            if (dataDict.ContainsKey("product_id"))
            {
                string productID = dataDict["product_id"].ToString();
                if(productID != null)
                {
                    // The product ID is kept in PurchaseDelegate so that FinishPurchase can track
                    // it and look up its price.
                    PurchaseDelegate._lastPurchasedID = productID;
                    if(DataManager.shop != null && DataManager.shop.purchase != null && DataManager.shop.purchase.list != null && DataManager.shop.purchase.list.Length > 0)
                    {
                        foreach(shopStoneInfo item in DataManager.shop.purchase.list)
                        {
                            // add_itemlist為購買後贈送的道具
                            if(item.add_itemlist != null &&productID == item.id&& item.add_itemlist.Length > 0)
                        {
                            // present_cnt is the number of bonus items, so an APPEND proc raises
                            // the present count by that many. Only the first matching shop item is
                            // used.
                            Dictionary<string, object> f = new Dictionary<string, object>();
                            f["present_cnt"] = item.add_itemlist.Length;
                            Dictionary<string, object> d = new Dictionary<string, object>();
                            d["type"] = 12;
                            d["proc"] = 2;
                            d["data"] = f;
                            Dictionary<string, object> e = new Dictionary<string, object>();
                            e["body"] = d;
                            dispatchServerData(e);
                                break;
                        }
                        }
                    }
                }
            }
            // The reply's own body is dispatched after the local nodes.
            dispatchServerData(dataDict);
            resultCallBack(result);	//→購入完了処理の場合、処理終了後にresultCallBack(result);を呼んでおく。
        }, transactionID, receipt, signature));
    }

	public void FinishPurchase(string transactionId)
	{
		// A repeat call for the transaction already in progress is logged and ignored.
		if (_nowTransactionID == transactionId)
		{
			DebugUtils.LogError(Text.Get("DataAccessor_v2_611") + transactionId);
			return;
		}

		_nowTransactionID = transactionId;

		// The request goes through DataManager.accessor rather than this instance directly.
		DataManager.accessor.stonePurchase(delegate(DP_RESULT res) {
			// On OK the transaction is finished with the store plugin, the status set to FINISHED
			// and the purchase tracked.
			if (res == DP_RESULT.OK) {
				PurchasePlugin.FinishTransaction(transactionId);	//→完了したらPurchasePlugin.FinishTransaction(transactionId);を呼んでおく。
				PurchaseDelegate.SetPurchaseStatus(PurchaseDelegate.ePurchaseStatus.FINISHED);

				GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Purchases").SetEventAction("Gem Purchases").SetEventLabel("Purchased for Bundles").SetEventValue(1));
				GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder().SetEventCategory("Purchases").SetEventAction("Gem Purchases").SetEventLabel("Player level #" + DataManager.user.player.lv.ToString()).SetEventValue(1));

				EventTracker.TrackEvent("Total", "Gem Purchases", "Bundles", null, 0);
				EventTracker.TrackEvent("Purchase", "Bundle", PurchaseDelegate._lastPurchasedID, null, 0);
				EventTracker.TrackEventMetaps("Purchase", "Bundle: " + PurchaseDelegate._lastPurchasedID, 1);

				// The price stays 0 when no shop item matches the last product ID;
				// shop.purchase.list must exist for the loop.
				int price = 0;
				foreach (shopStoneInfo item in DataManager.shop.purchase.list) {
					if (item.id.Equals(PurchaseDelegate._lastPurchasedID)) {
						price = item.price;
						break;
					}
				}

				EventTracker.TrackPurchase(PurchaseDelegate._lastPurchasedID, price, "USD", PurchasePlugin.GetReceipt(transactionId));
				PurchaseDelegate._lastPurchasedID = string.Empty;
			} else if (res == DP_RESULT.ERR_PURCHASE_ALREADY_INSERTED) {
				// A purchase the server already recorded is also finished with the plugin and
				// marked FINISHED, without tracking it again.
				PurchasePlugin.FinishTransaction(transactionId);

				PurchaseDelegate.SetPurchaseStatus(PurchaseDelegate.ePurchaseStatus.FINISHED);
			} else {
				// Any other result marks the purchase FAILED and does not call FinishTransaction.
				PurchaseDelegate.SetPurchaseStatus(PurchaseDelegate.ePurchaseStatus.FAILED);
			}

			// Cleared only when the reply arrives, so the same transaction cannot be re-sent while
			// one is in flight.
			_nowTransactionID = string.Empty;
		}, transactionId, PurchasePlugin.GetReceipt(transactionId), PurchasePlugin.GetSignature(transactionId));
	}
	
    //イベントのバナー情報を取得する
    public void getEventBanner(Action<DP_RESULT> resultCallBack) {
        // Fetches event banners through the error-ignoring call; "result" replaces
        // gameinfo.banner.
        CheckInstance();

        StartCoroutine(_provider.callAPIErrorIgnore("/data/banner", delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);
            if (dataDict.ContainsKey("result")) {
                DataManager.gameinfo.banner = MiniJSON.Json.ToObjectArray<BannerInfo[]>(dataDict["result"]);
            }
            resultCallBack(result);
        }));
    }

    public void getTransAccount(Action<DP_RESULT> resultCallBack) {
        // Fetches the transfer account. The whole reply is merged into a new UserAccount when
        // "account" is present.
        CheckInstance();

        StartCoroutine(_provider.callAPI("/user/get_account", delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if (result == DP_RESULT.OK) {
                dispatchServerData(dataDict);
                if (dataDict.ContainsKey("account")) {
                    DataManager.user.account = new UserAccount();
                    MiniJSON.Json.ToObject(DataManager.user.account, dataDict);
                }
            }
            resultCallBack(result);
        }, null, ErrorRetry.Normal));
    }

    public void setTransPassword(Action<DP_RESULT> resultCallBack, string passwd) {
        // Sets the transfer password. The validity time is written into user.account, which
        // getTransAccount must have created.
        CheckInstance();

        StartCoroutine(_provider.transPassword(delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            if (result == DP_RESULT.OK && dataDict.ContainsKey("pass_validtime")) {
                DataManager.user.account.pass_validtime = int.Parse(dataDict["pass_validtime"].ToString());
            }
            resultCallBack(result);
        }, passwd));
    }

    public void transAccount(Action<DP_RESULT> resultCallBack, string transferID, string passwd) {
        // Transfers the account with an ID and password; only the result is returned.
        CheckInstance();

        StartCoroutine(_provider.transAccount(delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            resultCallBack(result);
        }, transferID, passwd));
    }

    public void getIncentive(Action<DP_RESULT> resultCallBack, string title) {
        // Requests an incentive by title, which is appended to the path unescaped; only the result
        // is returned.
        CheckInstance();

        StartCoroutine(_provider.callAPI("/user/incentive?type=" + title, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Loads the "const" master data. On OK the reply is dispatched and mapped into
    /// DataManager.config on a new thread, which the callback receives, or null otherwise. Readers
    /// of config must wait for that thread, for example with Join, before using it.
    /// </summary>
    public void getConstConfig(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {

        System.Action<object> cb
            = delegate(object data) {

                Dictionary<string, object> result = data as Dictionary<string, object>;

                DP_RESULT res = getAPIResult(result);
                System.Threading.Thread thread = null;

                if (res == DP_RESULT.OK) {
                    dispatchServerData(result);
                    thread = new System.Threading.Thread(() => {
                        MiniJSON.Json.ToObject(DataManager.config, result);
                    });
                    thread.Start();
                    // Sleep(0) gives up the rest of this thread's time slice so the new thread can
                    // begin before the callback runs.
                    System.Threading.Thread.Sleep(0);
                }

                resultCallBack(res, thread);
            };

        StartCoroutine(_provider.masterDataGet(cb, "const"));
    }

    /// <summary>
    /// Fetches the bundle file list. On OK the bundle time is stamped even if "files" turns out to
    /// be missing, which is then reported as ERR_DATA_MISMATCH.
    /// </summary>
    public void getMasterFileList(Action<DP_RESULT> resultCallBack, ErrorRetry retryMode) {
        CheckInstance();

        StartCoroutine(_provider.getDeliverList(delegate(object data, string hash) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);

            if(result == DP_RESULT.OK) {
                // ダウンロード情報を更新する
                DataManager.gameinfo.version.bundleinfo = DataManager.getServerTime();

                if(!dataDict.ContainsKey("files")) {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_612"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                } else {
                    DataManager.file.updateDataFilePath();
                    DataManager.file.processServerBundleFileList(dataDict, hash);
                }
            }

            resultCallBack(result);
        }, retryMode));
    }

    public void getMasterFileList2(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        // Same as getMasterFileList, but processes the list on a thread returned to the caller and
        // retries indefinitely.
        StartCoroutine(_provider.getDeliverList(delegate(object data, string hash) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            System.Threading.Thread thread = null;
            if(result == DP_RESULT.OK) {
                // ダウンロード情報を更新する
                DataManager.gameinfo.version.bundleinfo = DataManager.getServerTime();

                if(!dataDict.ContainsKey("files")) {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_612"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                } else {
                    DataManager.file.updateDataFilePath();
                    thread = new System.Threading.Thread(() => {
                        DataManager.file.processServerBundleFileList(dataDict, hash);
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                }
            }

            resultCallBack(result, thread);
        }, ErrorRetry.Infinite));
    }

    public void getTutorialBundleFiles(Action<DP_RESULT, List<string>> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.getTutorialFiles(delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            List<string> bundleList = new List<string>();

            if(result == DP_RESULT.OK) {
                if(!dataDict.ContainsKey("files")) {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_612"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                } else {
                    // "files" maps folders to lists of bundle names, giving "folder/name" paths;
                    // for example {"t1":["a","b"]} gives "t1/a" and "t1/b".
                    Dictionary<string, object> tutorials = dataDict["files"] as Dictionary<string, object>;

                    foreach(KeyValuePair<string, object> pair in tutorials) {
                        List<object> bundles = pair.Value as List<object>;

                        foreach(object bundle in bundles) {
                            string bundlepath = pair.Key + "/" + bundle.ToString();
                            bundleList.Add(bundlepath);
                        }
                    }
                }
            }
            resultCallBack(result, bundleList);
        }));
    }

    public void getMasterCharaInfo(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        // Pattern shared by the master loaders: the provider fetches a named master with its
        // stored version. On OK the store is cleared on the calling thread and parsed on a new
        // thread handed to the caller. A missing key gives ERR_DATA_MISMATCH and a null thread.
        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("charainfo")) {
                    // The character store is empty from here until the thread finishes, so readers
                    // must wait for the thread before using it.
                    DataManager.chara.clear();
                    thread = new System.Threading.Thread(() => {
                        daCharacter_ d = new daCharacter_();
                        MiniJSON.Json.ToObject(d, data);
                        d.ToObject(DataManager.chara);
                        DataManager.chara.SortList();
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_613"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "charainfo", DataManager.gameinfo.version.charainfo));
    }

    public void getMasterMotionList(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("motionlist")) {
                    // The motion list is not cleared before parsing.
                    thread = new System.Threading.Thread(() => {
                        DataManager.motionlist.ToObject(data["motionlist"]);
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_613"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "motionlist", DataManager.gameinfo.version.motionlist));
    }

    public void getMasterWeaponList(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("weaponlist")) {
                    // The weapon store is cleared, then the whole reply is mapped into it on the
                    // thread and sorted.
                    DataManager.weapon.clear();
                    thread = new System.Threading.Thread(() => {
                        MiniJSON.Json.ToObject(DataManager.weapon, data);
                        DataManager.weapon.SortList();
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_614"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "weaponlist", DataManager.gameinfo.version.weaponlist));
    }

    /// <summary>
    /// Parses the skill master through daSkill_ on a thread, then sorts it.
    /// </summary>
    public void getMasterSkillList(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("skilllist")) {
                    DataManager.skill.clear();
                    thread = new System.Threading.Thread(() => {
                        daSkill_ d = new daSkill_();
                        MiniJSON.Json.ToObject(d, data);
                        d.ToObject(DataManager.skill);
                        DataManager.skill.SortList();
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_615"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "skilllist", DataManager.gameinfo.version.skilllist));
    }

    /// <summary>
    /// Rebuilds episode data on a thread from the whole reply.
    /// </summary>
    public void getMasterEpisodeData(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("episodeinfo")) {
                    DataManager.episode.clear();
                    thread = new System.Threading.Thread(() => {
                        DataManager.episode.createEpisodeList(data);
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_616"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "episodeinfo", DataManager.gameinfo.version.episodeinfo));
    }

    public void getMasterQuestData(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("questdigest")) {
                    DataManager.quest.clear();
                    thread = new System.Threading.Thread(() => {
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);

                    // The quest digest is processed on the calling thread: episode info is merged
                    // first and the digest built after it, so episode data should be loaded before
                    // this call.
                    List<object> list = data["questdigest"] as List<object>;
                    DataManager.episode.mergeQuestInfo(list);
                    DataManager.quest.createQuestDigest(list);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_617"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "questdigest", DataManager.gameinfo.version.questdigest));
    }

    public void getMasterPlaceInfo(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("area") && data.ContainsKey("place")) {
                    DataManager.map.clear();
                    thread = new System.Threading.Thread(() => {
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                    // The area info is built on the calling thread from the area and place data.
                    DataManager.map.createAreaInfo(data);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_618"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "worldinfo", DataManager.gameinfo.version.worldinfo));
    }

    /// <summary>
    /// Maps the item master into a cleared store on a thread; the item names used in tracking come
    /// from here.
    /// </summary>
    public void getMasterItemList(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("itemlist")) {
                    DataManager.item.clear();
                    thread = new System.Threading.Thread(() => {
                        MiniJSON.Json.ToObject(DataManager.item, data);
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_619"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "itemlist", DataManager.gameinfo.version.itemlist));
    }

    /// <summary>
    /// Maps the book master into a cleared store on a thread.
    /// </summary>
    public void getMasterBookData(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("booklist")) {
                    DataManager.booklist.clear();
                    thread = new System.Threading.Thread(() => {
                        MiniJSON.Json.ToObject(DataManager.booklist, data);
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_620"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "booklist", DataManager.gameinfo.version.booklist));
    }

    /// <summary>
    /// Rebuilds the mission master on a thread.
    /// </summary>
    public void getMasterMissionData(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("missionlist")) {
                    DataManager.missionlist.clear();
                    thread = new System.Threading.Thread(() => {
                        DataManager.missionlist.ToObject(data["missionlist"]);
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_621"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "missionlist", DataManager.gameinfo.version.missionlist));
    }

    /// <summary>
    /// Loads the battle backgrounds on a thread without clearing them first.
    /// </summary>
    public void getMasterBattleInfo(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("battle_bg")) {
                    thread = new System.Threading.Thread(() => {
                        DataManager.battleinfo.ToObject(data["battle_bg"]);
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_622"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "battleinfo", DataManager.gameinfo.version.battleinfo));
    }

    /// <summary>
    /// Parses boss parameters through daBattleBossParameter_ on a thread, then sorts them.
    /// </summary>
    public void getMasterBossInfo(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("bossinfo")) {
                    thread = new System.Threading.Thread(() => {
                        daBattleBossParameter_ d = new daBattleBossParameter_();
                        MiniJSON.Json.ToObject(d, data["bossinfo"]);
                        d.ToObject(DataManager.bossparameter);
                        DataManager.bossparameter.SortList();
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_623"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "bossinfo", DataManager.gameinfo.version.bossinfo));
    }

    /// <summary>
    /// Loads the quest event data on a thread.
    /// </summary>
    public void getMasterVarious(Action<DP_RESULT, System.Threading.Thread> resultCallBack) {
        CheckInstance();

        StartCoroutine(_provider.masterDataGet(delegate(object obj) {
            System.Threading.Thread thread = null;
            Dictionary<string, object> data = obj as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(data);

            if(result == DP_RESULT.OK) {
                if(data.ContainsKey("quest_event")) {
                    thread = new System.Threading.Thread(() => {
                        DataManager.various.ToObject(data["quest_event"]);
                    });
                    thread.Start();
                    System.Threading.Thread.Sleep(0);
                } else {
                    DebugUtils.LogError(Text.Get("DataAccessor_v2_624"));
                    result = DP_RESULT.ERR_DATA_MISMATCH;
                }
            }

            resultCallBack(result, thread);
        }, "various", DataManager.gameinfo.version.various));
    }

    // debug code
    public void debugPurchase(Action<DP_RESULT> resultCallBack, int stoneNum) {
        // Debug request that adds stones to the account and dispatches the reply.
        CheckInstance();

        StartCoroutine(_provider.callAPI("/dev/debug_user/add_stone?add_cnt=" + stoneNum, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);
            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Debug request that skips the tutorial to a step and dispatches the reply.
    /// </summary>
    public void debugTutorialSkip(Action<DP_RESULT> resultCallBack, int step) {
        CheckInstance();

        StartCoroutine(_provider.callAPI("/dev/debug_user/skip_tutorial?step=" + step, delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = getAPIResult(dataDict);
            dispatchServerData(dataDict);
            resultCallBack(result);
        }));
    }

    /// <summary>
    /// Debug loader for the quest master. It skips CheckInstance, sends no version, does not read
    /// the server result, and reports OK unless "questinfo" is missing.
    /// </summary>
    public void getDebugQuestMaster(Action<DP_RESULT, QuestMaster[]> resultCallBack) {
        StartCoroutine(_provider.masterDataGet(delegate(object data) {
            Dictionary<string, object> dataDict = data as Dictionary<string, object>;

            DP_RESULT result = DP_RESULT.OK;

            QuestMaster[] qmasters = null;
            if(dataDict.ContainsKey("questinfo")) {
                List<object> quest = dataDict["questinfo"] as List<object>;
                qmasters = new QuestMaster[quest.Count];

                for(int i = 0; i < quest.Count; ++i) {
                    Dictionary<string, object> param = quest[i] as Dictionary<string, object>;

                    qmasters[i] = new QuestMaster();
                    MiniJSON.Json.ToObject(qmasters[i], param);

                    if(qmasters[i].drama == null) {
                        continue;
                    }

                    // dramadata gets one slot per chapter name; each slot holds that chapter's
                    // strings from chapter_data_list.
                    int chapter_Num = qmasters[i].drama.chapter_list.Length;
                    qmasters[i].drama.dramadata = new string[chapter_Num][];               // daDrama daramadata[chapterNumber] =  bundle[]

                    int derma_C_Index = 0;
                    foreach(string chapter in qmasters[i].drama.chapter_list) {
                        if (!param.ContainsKey("drama")) {
                            continue;
                        }
                        Dictionary<string, object> dramaParam = param["drama"] as Dictionary<string, object>;
                        if (!dramaParam.ContainsKey("chapter_data_list")) {
                            continue;
                        }

                        Dictionary<string, object> chapterList = dramaParam["chapter_data_list"] as Dictionary<string, object>;
                        if(chapterList.ContainsKey(chapter)) {
                            List<object> chapterData = chapterList[chapter] as List<object>;

                            qmasters[i].drama.dramadata[derma_C_Index] = new string[chapterData.Count];
                            for(int j = 0; j < chapterData.Count; ++j) {
                                qmasters[i].drama.dramadata[derma_C_Index][j] = chapterData[j] as string;
                            }
                        }
                        // The index advances for every chapter name even when its data is missing,
                        // so a missing chapter leaves a null slot at its position. For example
                        // ["c1","c2"] with only c2 present leaves slot 0 null and fills slot 1.
                        ++derma_C_Index;
                    }
                }
            } else {
                DebugUtils.LogError(Text.Get("DataAccessor_v2_617"));
                result = DP_RESULT.ERR_DATA_MISMATCH;
            }
            resultCallBack(result, qmasters);
        }, "questinfo"));
    }
}
