/*
 * Shows the player's present box and lets them claim presents from the server. Start fetches the
 * list through Initialize, and CreatePresentList builds one row per present, newest first. Update
 * polls a small state machine: it leaves when the box is empty or Android back is pressed, and it
 * slides rows up after a single claim. Each claim handler fills the static list of sent IDs and
 * counters, calls receivePresent, then opens the Reward sequence or shows a result dialog. Because
 * the counters are static they outlive this component, so Initialize can report a claim made
 * before visiting the Reward sequence.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SeqPresent : MonoBehaviour
{

        /// <summary>
        /// Screen states. Update acts only on Selecting and Adjust, and every claim handler returns
        /// early unless the state is Selecting, so any other state blocks input. ReturnToMap sets
        /// Max, which no case handles.
        /// </summary>
        public enum PresentMenuState
        {
            ReceiveMsg = 0,
            UpdateList,                             // リスト更新
            Selecting,                              // キャラ選択中
            Receive,                                // 通信中
            Adjust,                                 // リスト再構成
            WaitExit,
            Max,
        };
        /// <summary>
        /// Current screen state, written by Initialize, the claim handlers and the dialog
        /// callbacks.
        /// </summary>
        private PresentMenuState _state;
        /// <summary>
        /// Rows on screen, in the order of the newest-first list, so index i matches the i-th
        /// sorted present. It stays null until Start creates it, which is after Start calls
        /// ClearCheckBox.
        /// </summary>
        private List<PresentInfoItem> _presentItems = null;
        public NGUIGridClipping _parentList = null;
        public UILabel _numPresent = null;
        public UILabel _numCard = null;
        public UILabel _numStone = null;
        public UILabel _numGold = null;
        public UILabel _numArcana = null;
        public UILabel _numSelected = null;
        public UIButton _btnGetAll = null;
        public UIButton _btnGetExceptCard = null;
        public UIButton _btnGetSelected = null;
        /// <summary>
        /// Tween shown with the claim-selected button. OnClickCheckBox activates and plays it when
        /// the first box is checked, and ClearCheckBox hides it.
        /// </summary>
        public UITweener _nullBtnGetSelected = null;
        public UITweener _tweener = null;
        public GameObject _nullCommonDialog = null;

    /// <summary>
    /// Distance still to slide the rows during Adjust. It starts at one cell height and shrinks
    /// each frame until it reaches zero.
    /// </summary>
    private float _adjustLen = 0.0f;
    /// <summary>
    /// Index of the first row that slides during Adjust. It is where the removed row used to be, so
    /// after the removal it holds the row that was below it.
    /// </summary>
    private int _adjustIdx = 0;
    /// <summary>
    /// Number of rows currently checked. Only OnClickCheckBox changes it, except that ClearCheckBox
    /// resets it to zero. A nonzero value blocks single-item claims.
    /// </summary>
    private int _checkedItemNum = 0;

    /// <summary>
    /// Counters from the last bulk claim. They are static so they survive a trip to the Reward
    /// sequence and back. -1 means cleared, and Initialize checks for values above zero.
    /// </summary>
    private static int _lastPresentItemCount;
    private static int _lastPresentCardCount;
    private static int _lastPresentCount;
    private static int _lastPresentRecv;

    private CardResourceManager _texManager = null;
    private Texture2D _dummyIcon = null;
    private PanelCommonDialog _commonDialog = null;
    private PanelDisplayProfile _panelProfile = null;

    /// <summary>
    /// IDs sent with the last bulk claim, capped at DataManager.config.present_recv entries.
    /// GetReceivedPresentCount compares them with the refreshed present list.
    /// </summary>
    private static List<long> _lastReceivedList = new List<long>();

    /// <summary>
    /// Resets all last-claim counters to the -1 sentinel and empties the ID list. After this,
    /// Initialize and the result message treat the last claim as absent.
    /// </summary>
    public static void ClearPresentCounts ()
    {
        _lastPresentItemCount = -1;
        _lastPresentCardCount = -1;
        _lastPresentCount = -1;
        _lastPresentRecv = -1;
        if (_lastReceivedList != null)
        {
            _lastReceivedList.Clear ();
        }
    }

    //--------------------------------------------------------------
    // ゲーム・フレームワーク
    //--------------------------------------------------------------
    // 初期化
    void Start ()
    {
        // Setup order matters: ClearCheckBox runs while _presentItems is still null, which is why
        // that method checks for null. Initialize then needs the new empty list before it can
        // destroy old rows and fill new ones.
        SoundManager.GetBgmPlayer ().Play ("BGM_MENU");
        _texManager = gameObject.GetComponent<CardResourceManager> ();

        _dummyIcon = Resources.Load ("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;

        _tweener.enabled = false;

        this.ClearCheckBox ();

        _commonDialog = null;

        _presentItems = new List<PresentInfoItem>();

        Initialize();

        UpdateInfo();
    }

    // 終了
    void OnDestroy()
    {
        // Frees textures and prefabs loaded for the rows once the screen is torn down.
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    //--------------------------------------------------------------
    // 内部メソッド
    //--------------------------------------------------------------
    private void Update ()
    {
        // Only Selecting and Adjust need per-frame work. The other states wait for a server
        // callback or a dialog button.
        switch (_state)
        {

            case PresentMenuState.Selecting:
                {
                    // Once every present has been claimed, the state moves to WaitExit so this
                    // dialog is created only once, and its OK button returns to the map.
                    if (_presentItems.Count == 0)
                    {
                        _state = PresentMenuState.WaitExit;
                        CreateCommonDialog();

                        _commonDialog.SetCommonDialog(
                            delegate (bool ret)
                            {
                                // nullキャラチェック
                                DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                                // Unity makes a destroyed MonoBehaviour compare equal to null. If
                                // the screen was torn down before the callback ran, the callback
                                // does nothing.
                                if (this == null)
                                {
                                    return;
                                }

                                SoundManager.GetSePlayer().PlaySE("SE_FIX");
                                _commonDialog.Dismiss(true);
                                _commonDialog = null;

                                ReturnToMap();
                            },
                            PanelCommonDialog.TitleType.None,
                            string.Empty,
                            Text.Get("SeqPresent_1051"),
                            true,
                            false
                            );

                        _commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
                    }
                    else if (SequenceManager.IsAndroidBack() && SequenceManager.GetBlockFlag() == false && SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max && GameObject.Find("Panel_Common") == null)
                    {
                        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
                        ReturnToMap();
                    }
                    break;
                }

            case PresentMenuState.Adjust:
                {
                    // Slides one cell height in 0.2 seconds, capped at the distance left. For
                    // example, with cellHeight 100 and deltaTime 0.02, moveY is 0.02*100/0.2 = 10,
                    // so the gap closes in ten frames.
                    float moveY = Mathf.Min(Time.deltaTime * _parentList.cellHeight / 0.2f, _adjustLen);
                    _adjustLen -= moveY;
                    // Only rows from _adjustIdx down move, which closes the gap left by the
                    // removed row. Rows above it keep their place.
                    for (int listMax = _presentItems.Count, i = _adjustIdx; i < listMax; ++i)
                    {
                        Vector3 pos = _presentItems[i].transform.localPosition;
                        pos.y += moveY;
                        _presentItems[i].transform.localPosition = pos;
                    }
                    // Input opens again only after the full distance has been moved.
                    if (_adjustLen <= 0)
                    {
                        _state = PresentMenuState.Selecting;
                    }
                    break;
                }
        }
    }

    private void UpdateInfo()
    {
        // {0,3} right-aligns each number in three characters. For example, 45 cards of 100 gives "
        // 45/100 ". The "#,0" formats insert group separators, such as 12345 to "12,345".
        _numCard.text = string.Format("{0,3}/{1,3} ", DataManager.user.player.card.Length, DataManager.user.player.cardMax);
        _numStone.text = DataManager.user.player.soulStone.ToString("#,0") + " ";
        _numArcana.text = DataManager.user.player.gachaPt.ToString("#,0") + " ";
        _numGold.text = DataManager.user.player.money.ToString("#,0") + " ";
    }

    public void Initialize ()
    {
        // UpdateList blocks every claim handler until the fetch callback sets Selecting.
        _state = PresentMenuState.UpdateList;

        SequenceManager.ShowProgressIcon (true);
        // Old rows are destroyed before the fetch, so the list is always rebuilt from scratch
        // after Initialize.
        DestroyItems ();

        DataManager.accessor.getPresentList (
            delegate (DP_RESULT result) {
                SequenceManager.ShowProgressIcon (false);
                DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                if (this == null)
                {
                    return;
                }

                // A not-modified answer is handled like OK, and the rows are built from whatever
                // DataManager.user.player.presentList holds.
                if (result == DP_RESULT.OK || result == DP_RESULT.ERR_API_NOT_MODIFIED)
                {
                    // 一覧取得アニメーション			
                    _tweener.Play (true);

                    if (DataManager.user.player.presentList != null && DataManager.user.player.presentList.Length > 0)
                    {
                        CreatePresentList ();
                    }
                    else
                    {
                        // The same "count / 200" text that CreatePresentList writes, shown here
                        // for an empty box because CreatePresentList is skipped.
                        _numPresent.text = "0 / 200";
                    }

                    _state = PresentMenuState.Selecting;

                    // Both counters above zero mean a bulk claim happened before this fetch and
                    // ClearPresentCounts has not run since.
                    if (_lastPresentRecv > 0 && _lastPresentCount > 0)
                    {
                        int newCount = DataManager.user.player.presentList != null ? DataManager.user.player.presentList.Length : 0;
                        if (_lastPresentCount != newCount)
                        {
                            // The message is shown only when the screen was entered from the
                            // Reward sequence and the present count changed. Otherwise the old
                            // counters are dropped so they cannot trigger a message later.
                            if (SequenceManager.GetLastSequenceName () == "Reward")
                            {
                                //報酬画面からの遷移なら、受け取り成功メッセージを表示
                                ShowPresentRecvNumMessage (false);
                            }
                            else
                            {
                                ClearPresentCounts ();
                            }
                        }
                    }
                }
                else
                {
                    CreateCommonDialog ();

                    _commonDialog.SetCommonDialog (
                        delegate (bool ret)
                        {
                            DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                            if (this == null)
                            {
                                return;
                            }

                            SoundManager.GetSePlayer().PlaySE("SE_FIX");
                            _commonDialog.Dismiss(true);
                            _commonDialog = null;

                            ReturnToMap();
                        },
                        PanelCommonDialog.TitleType.None,
                        string.Empty,
                        Text.Get("SeqPresent_1053"),
                        true,
                        false
                    );

                    _commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
                }
            }
        );
    }

    void ShowPresentRecvNumMessage (bool exceptCards)
    {
        // The state in effect now is saved, and the OK callback restores it after rebuilding the
        // list.
        PresentMenuState prevState = _state;
        _state = PresentMenuState.ReceiveMsg;

        // The opening text depends on whether the claim skipped cards. Both variants get the same
        // second sentence.
        string message = (exceptCards) ? Text.Get ("SeqPresent_1054") : Text.Get ("SeqPresent_1055");
        message += Text.Get ("SeqPresent_1056");

        int numReceived = GetReceivedPresentCount ();

        // Presents expected to remain after the claim. The card-excluded claim compares against
        // the summed non-card values instead of the total count.
        int itemMore = _lastPresentCount - numReceived;
        if (exceptCards)
            itemMore = _lastPresentItemCount - numReceived;

        // This runs when the claim hit the per-request cap and presents remain. For example, with
        // 30 presents, a cap of 20 and 20 received, itemMore is 10, so the extra text is added
        // with {1} replaced by the cap.
        if (itemMore > 0 && numReceived == DataManager.config.present_recv)
        {
            //受け取り上限に達したので、アイテム残りあり。その件をメッセージに追加
            //メッセージ：ほかのプレゼントも受け取れます。
            message += "\n" + Text.Get ("SeqPresent_Multiple_Gift_Received");
            message = message.Replace ("{1}", DataManager.config.present_recv.ToString ());
        }
        else if (numReceived < _lastPresentRecv)
        {
            //カードが所持数上限までなので、一部だけプレゼントを受け取れた。
            //カードの件をメッセージに追加
            if (!exceptCards)
            {
                //カード系プレゼント
                bool nearCardMax = (DataManager.user.player.card.Length + _lastPresentCardCount) >= DataManager.user.player.cardMax;

                // This runs when fewer presents arrived than were sent. The message is replaced,
                // not appended. The choice uses owned cards plus the summed card values of the
                // claim: at or over cardMax picks the near-limit text.
                message = (nearCardMax) ? Text.Get ("SeqPresent_1059") : Text.Get ("SeqPresent_1060");

                // No present received at all gets a different closing sentence from a partial
                // claim.
                if (numReceived == 0)
                {
                    //メッセージ：カードプレゼントは、いずれの方法でも受け取ることはできません。
                    message += Text.Get ("SeqPresent_1061");
                }
                else
                {
                    //メッセージ：お手数ですが、他のカードを削除してから再度プレゼントを受け取ってください。
                    message += Text.Get ("SeqPresent_1062");
                }
            }
            else
            {
                //カード以外のプレゼント
                //メッセージ：カードの所持数上限に達しているため、いくつかのプレゼントのみしか受け取れませんでした。
                message = Text.Get ("SeqPresent_1060");

                //メッセージ：受け取れなかったプレゼントの中にカードがあります。
                //カードは所持数に余裕があるときのみ受け取ることができます。

                if (numReceived == 0)
                {
                    //メッセージ：一度にプレゼントを受け取っていただく数の上限は{2}件です。
                    //お手数ですが、プレゼントを数回に分けてお受け取りください。
                    message += Text.Get ("SeqPresent_1061");
                }
                else
                {
                    //メッセージ：お手数ですが、他のカードを削除してから再度プレゼントを受け取ってください。
                    message += Text.Get ("SeqPresent_1062");
                }
            }
        }

        // Any open dialog must already be dismissed, because CreateCommonDialog asserts that none
        // is open.
        CreateCommonDialog ();
        this._commonDialog.SetCommonDialog (
            delegate (bool ret) {
                // nullキャラチェック
                DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                if (this == null)
                {
                    return;
                }

                SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
                _commonDialog.Dismiss (true);
                _commonDialog = null;

                // After the message, the counters are cleared so it cannot show twice. The rows
                // are rebuilt from the refreshed list, the grid is re-laid out and the checkboxes
                // are reset before input returns.
                ClearPresentCounts ();
                CreatePresentList ();
                _parentList.Initialize (false);
                ClearCheckBox ();
                _state = prevState;
            },
            PanelCommonDialog.TitleType.None,
            string.Empty,
            message,
            true,
            false
        );

        _commonDialog.SetOKButtonTxt (Text.Get ("U_Panel_Common_17"));
    }

    int GetReceivedPresentCount ()
    {
        // The count starts at the number of IDs sent and drops by one for each sent ID still in
        // the refreshed list. For example, if 5 IDs were sent and 2 are still present, the result
        // is 3.
        int numReceived = _lastPresentRecv;
        PresentInfo[] newPresentList = DataManager.user.player.presentList;
        for (int i = 0; i < _lastReceivedList.Count; ++i)
        {
            //最後に受け取ろうとしたプレゼントIDリストに含まれるプレゼントが
            //受信後プレゼントリストになければ、受け取り成功後減少数に計上
            for (int j = 0; j < newPresentList.Length; ++j)
            {
                // IDs are compared one by one. Both lists are at most a few hundred entries, so
                // the nested loop is a direct cross-check.
                if (_lastReceivedList[i] == newPresentList[j].idx)
                {
                    numReceived = numReceived - 1;
                }
            }
        }
        return numReceived;
    }

    void ShowPresentRecvError (DP_RESULT result)
    {
        PresentMenuState prevState = this._state;

        this._state = PresentMenuState.ReceiveMsg;
        // The message ends with the numeric result code. For example, an error code of 12 appends
        // "12)" to the text.
        string message = Text.Get ("SeqPresent_1063") + (int)result + ")";

        // A present that no longer exists, or a full card box, replaces the coded error with a
        // single fixed message.
        if (result == DP_RESULT.ERR_PRESENT_NON_EXIST
            || DataManager.user.player.card.Length >= DataManager.user.player.cardMax)
        {
            //プレゼントがすでに受け取られているならメッセージを差し替え
            message = Text.Get ("SeqPresent_1064");
        }

        CreateCommonDialog ();
        this._commonDialog.SetCommonDialog (
            delegate (bool ret) {
                // nullキャラチェック
                DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                if (this == null)
                {
                    return;
                }

                SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
                _commonDialog.Dismiss (true);
                _commonDialog = null;

                // Same recovery as the success message: the counters are cleared and the rows are
                // rebuilt so the display matches the server list after a failed claim.
                ClearPresentCounts ();
                CreatePresentList ();
                _parentList.Initialize (false);
                ClearCheckBox ();
                _state = prevState;
            },
            PanelCommonDialog.TitleType.None,
            string.Empty,
            message,
            true,
            false
        );

        _commonDialog.SetOKButtonTxt (Text.Get ("U_Panel_Common_17"));
    }

    private void CreatePresentList ()
    {
        // 新しい順(IDの大きいモノ順)にソートする
        List<PresentInfo> list = new List<PresentInfo> (DataManager.user.player.presentList);
        // Sorts by descending idx. For example, with a.idx 7 and b.idx 3, b-a is -4, the comparer
        // returns -1, and a is placed first. The comparer never returns 0.
        list.Sort (
            delegate (PresentInfo a, PresentInfo b) {
                return (b.idx - a.idx) < 0L ? -1 : 1;
            }
        );

        for (int i = 0; i < list.Count; ++i)
        {
            PresentInfoItem item;
            // Existing rows are reused by position and only filled with new data. Prefab instances
            // are created only when the list grew.
            if (i < _presentItems.Count)
            {
                item = _presentItems [i];
            }
            else
            {
                GameObject objRoot = NGUITools.AddChild (_parentList.gameObject, Resources.Load ("2D/Prefab/Present/PresentItem") as GameObject);
                // Row objects are named by position with four digits, for example
                // PresentItem_0007.
                objRoot.name = "PresentItem_" + string.Format ("{0:D4}", i);
                item = objRoot.GetComponent<PresentInfoItem> ();

                _presentItems.Add (item);
            }

            item.Initialize (this.gameObject, _texManager, _dummyIcon);
            item.SetPresentItem (list [i]);
        }
        // プレゼントが減った分だけ、不要なものは消す
        for (int i = _presentItems.Count - 1; i >= list.Count; --i)
        {
            // Surplus rows are removed from the end backward, so the indices of the rows still to
            // check do not shift.
            PresentInfoItem item = _presentItems [i];
            _presentItems.Remove (item);
            item.DestroyItem ();
        }
        // Re-lays out the grid after rows were added or removed.
        this._parentList.Initialize (true);
        // The denominator is the fixed text 200, not a value read from the config.
        this._numPresent.text = list.Count.ToString () + " / 200";
    }

    // 全獲得
    public void OnClickReceiveAll ()
    {
        // Ignores the tap unless the list is idle, which keeps a second request from starting
        // while one is in flight.
        if (_state != PresentMenuState.Selecting)
            return;

        SoundManager.GetSePlayer().PlaySE("SE_FIX");

        _state = PresentMenuState.Receive;
        SequenceManager.ShowProgressIcon (true);

        // IDs are taken from the top of the list, newest first, and stop at the per-request cap
        // DataManager.config.present_recv.
        _lastReceivedList.Clear ();
        foreach (PresentInfoItem item in _presentItems)
        {
            PresentInfo info = item.GetPresentInfo ();
            _lastReceivedList.Add (info.idx);

            if (_lastReceivedList.Count >= DataManager.config.present_recv)
            {
                break;
            }
        }

        // The new-card list is cleared before sending. Its size is read in the callback to decide
        // whether to open the Reward sequence.
        SeqReward.ClearNewCardList ();
        DataManager.accessor.receivePresent (
            delegate (DP_RESULT result) {
                SequenceManager.ShowProgressIcon (false);
                DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                if (this == null)
                {
                    return;
                }

                if (result != DP_RESULT.OK)
                {
                    //失敗を知らせる
                    _state = PresentMenuState.Selecting;
                    this.ShowPresentRecvError (result);
                }
                else
                {
                    //成功を知らせる
                    bool gotCards = false;
                    UpdateInfo ();

                    // Records what was attempted for ShowPresentRecvNumMessage and Initialize.
                    // Recv is the number of IDs sent, and Count is the number of rows before the
                    // refresh.
                    _lastPresentRecv = _lastReceivedList.Count;
                    _lastPresentCount = _presentItems.Count;
                    _lastPresentItemCount = 0;
                    _lastPresentCardCount = 0;

                    // Sums data.val over every row, not just the IDs sent, split into card and
                    // non-card totals. For example, rows with card values 1 and 2 and an item
                    // value 500 give 3 and 500.
                    foreach (PresentInfoItem item in _presentItems)
                    {
                        PresentInfo info = item.GetPresentInfo ();
                        if (info.data.isCardType)
                        {
                            if (SeqReward.GetCardListNum () > 0)
                            {
                                gotCards = true;
                            }
                            _lastPresentCardCount += info.data.val;
                        }
                        else
                        {
                            _lastPresentItemCount += info.data.val;
                        }
                    }

                    // When cards were claimed and new ones were recorded, the BGM fades and the
                    // Reward sequence opens. Initialize shows the count message on the way back.
                    if (gotCards)
                    {
                        // 新しいカードがあれば報酬画面へ
                        SoundManager.GetBgmPlayer().FadeOut(0.5f);
                        SequenceManager.ChangeSequence("Reward");
                    }
                    else
                    {
                        _state = PresentMenuState.Selecting;
                        //成功を知らせる
                        this.ShowPresentRecvNumMessage (false);
                    }
                }

                // Runs after either branch, so the state is Selecting once the callback returns,
                // even when a message was just shown.
                _state = PresentMenuState.Selecting;
            },
            _lastReceivedList.ToArray ()
        );
    }

    //全て受け取る（カード以外)
    public void OnClickReceiveExceptCards ()
    {
        if (_state != PresentMenuState.Selecting)
            return;

        SoundManager.GetSePlayer().PlaySE("SE_FIX");

        _state = PresentMenuState.Receive;
        _lastReceivedList.Clear ();
        // Counters are set before the request, because the early return below needs them cleared
        // of old values.
        _lastPresentCount = _presentItems.Count;
        _lastPresentItemCount = 0;
        _lastPresentCardCount = 0;

        foreach (PresentInfoItem item in _presentItems)
        {
            PresentInfo info = item.GetPresentInfo ();
            if (info.data.isCardType == false)
            {
                // IDs stop being collected at the cap, but data.val keeps being added for every
                // non-card row, so the item total covers the whole box.
                if (_lastReceivedList.Count < DataManager.config.present_recv)
                {
                    _lastReceivedList.Add (info.idx);
                }

                _lastPresentItemCount += info.data.val;
            }
        }

        // Only IDs actually sent count as attempted, which is what GetReceivedPresentCount
        // subtracts from.
        _lastPresentRecv = _lastReceivedList.Count;

        // With no non-card present there is nothing to send. A dialog explains this and the server
        // is never called.
        if (_lastReceivedList.Count == 0)
        {
            //該当プレゼントなし
            _state = PresentMenuState.ReceiveMsg;

            CreateCommonDialog ();

            _commonDialog.SetCommonDialog (
                delegate (bool ret) {
                    // nullキャラチェック
                    DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                    if (this == null)
                    {
                        return;
                    }

                    SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
                    _commonDialog.Dismiss (true);
                    _commonDialog = null;
                    // The counters set above are dropped, so a later Initialize will not report
                    // this claim.
                    ClearPresentCounts ();

			        _state = PresentMenuState.Selecting;
                },
                PanelCommonDialog.TitleType.None,
                string.Empty,
                Text.Get ("SeqPresent_1065"),
                true,
                false
            );

            _commonDialog.SetOKButtonTxt (Text.Get ("U_Panel_Common_17"));

            return;
        }

        SequenceManager.ShowProgressIcon (true);

        DataManager.accessor.receivePresent (
            delegate (DP_RESULT result) {
                SequenceManager.ShowProgressIcon (false);
                DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                if (this == null)
                {
                    return;
                }

                if (result != DP_RESULT.OK)
                {
                    //失敗を知らせる
                    _state = PresentMenuState.Selecting;
                    this.ShowPresentRecvError (result);
                }
                else
                {
                    //成功を知らせる
                    UpdateInfo ();

                    _state = PresentMenuState.Selecting;
                    this.ShowPresentRecvNumMessage (true);
                }

                _state = PresentMenuState.Selecting;
            },
            _lastReceivedList.ToArray ()
        );

    }

    // アイテム受取
    public void OnClickReceive (PresentInfoItem item)
    {
        if (_state != PresentMenuState.Selecting)
            return;

        // Single claims are blocked while any box is checked, so a row tap cannot mix with a
        // multi-select.
        if (_checkedItemNum > 0)
            return;

        SoundManager.GetSePlayer().PlaySE("SE_FIX");

        _state = PresentMenuState.Receive;
        SequenceManager.ShowProgressIcon (true);

        SeqReward.ClearNewCardList ();

        // A one-element array, because receivePresent takes a batch of IDs.
        long[] recvIDs = new long[1];
        PresentInfo info = item.GetPresentInfo ();
        recvIDs [0] = info.idx;

        DataManager.accessor.receivePresent (
            delegate (DP_RESULT result) {
                SequenceManager.ShowProgressIcon (false);

                // nullキャラチェック
                DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                if (this == null)
                {
                    return;
                }

                if (result != DP_RESULT.OK)
                {
                    //失敗を知らせる
                    _state = PresentMenuState.Selecting;
                    this.ShowPresentRecvError (result);
                }
                else
                {
                    //成功を知らせる
                    UpdateInfo ();

                    //カードであればカードINFO取得
                    if (info.data.isCardType)
                    {
                        // A card claim goes to the Reward sequence only when new cards were
                        // recorded. Otherwise a dialog names the present and rebuilds the list on
                        // close.
                        if (SeqReward.GetCardListNum () > 0)
                        {
                            // 新しいカードがあれば報酬画面へ
                            SoundManager.GetBgmPlayer().FadeOut(0.5f);
                            SequenceManager.ChangeSequence("Reward");
                        }
                        else
                        {
                            CreateCommonDialog();

                            _commonDialog.SetCommonDialog(
                                delegate (bool ret)
                                {
                                    DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                                    if (this == null)
                                    {
                                        return;
                                    }

                                    SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
                                    _commonDialog.Dismiss(true);
                                    _commonDialog = null;
                                    _state = PresentMenuState.Selecting;
                                    // Rebuilding from the refreshed present list removes the
                                    // claimed row.
                                    CreatePresentList();
                                },
                                PanelCommonDialog.TitleType.None,
                                string.Empty,
                                Text.Get("SeqPresent_1066") + Text.Get("SeqPresent_1067") + info.name,
                                true,
                                false
                            );
                        }
                    }
                    else
                    {
                        CreateCommonDialog();

                        // The text is joined from a localized prefix, the amount, a space, the
                        // name and "!". For example, a val of 500 gives "...500 Gold!".
                        string resultTxt = Text.Get("SeqPresent_1068") + info.data.val + ' ' + info.name + "!";
                        _commonDialog.SetCommonDialog(
                            delegate (bool ret)
                            {
                                DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                                if (this == null)
                                {
                                    return;
                                }

                                SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
                                _commonDialog.Dismiss(true);
                                _commonDialog = null;

                                // Finds where the claimed row sits so only the rows below it slide
                                // up.
                                int itemidx = _presentItems.IndexOf(item);
                                if (itemidx >= _presentItems.Count)
                                {
                                    // 最後のアイテムだった
                                    _state = PresentMenuState.Selecting;
                                    CreatePresentList();
                                }
                                else
                                {
                                    // リスト再構成開始
                                    _state = PresentMenuState.Adjust;
                                    // The row is removed and destroyed first. _adjustIdx then
                                    // points at the row that was below it, and Adjust slides that
                                    // row and everything after it up by one cell height.
                                    _presentItems.Remove(item);
                                    item.DestroyItem();
                                    _adjustIdx = itemidx;
                                    _adjustLen = _parentList.cellHeight;
                                    _parentList.Initialize(false);
                                    _numPresent.text = _presentItems.Count.ToString() + " / 200";
                                }
                            },
                            PanelCommonDialog.TitleType.None,
                            string.Empty,
                            resultTxt,
                            true,
                            false
                        );

                        _commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
                    }
                }
            },
            recvIDs
        );
    }

    // 選択したキャラを授かる
    void OnClickReceiveSelected ()
    {
        if (_state != PresentMenuState.Selecting)
            return;

        SoundManager.GetSePlayer().PlaySE("SE_FIX");

        _state = PresentMenuState.Receive;
        SequenceManager.ShowProgressIcon (true);

        // Collects the IDs of checked rows in list order, up to the per-request cap.
        // OnClickCheckBox already keeps more boxes than the cap from being checked.
        _lastReceivedList.Clear ();
        bool gotCards = false;

        foreach (PresentInfoItem item in _presentItems)
        {
            if (item.IsChecked ())
            {
                PresentInfo info = item.GetPresentInfo ();
                _lastReceivedList.Add (info.idx);
                if (info.data.isCardType)
                {
                    gotCards = true;
                }

                if (_lastReceivedList.Count >= DataManager.config.present_recv)
                {
                    break;
                }

            }
        }
        // The new-card list is cleared only when a card is among the selected rows, so the
        // callback's GetCardListNum check reflects this claim.
        if (gotCards)
        {
            SeqReward.ClearNewCardList ();
        }
        DataManager.accessor.receivePresent (
            delegate (DP_RESULT result) {
                SequenceManager.ShowProgressIcon (false);
                DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                if (this == null)
                {
                    return;
                }

                if (result != DP_RESULT.OK)
                {
                    //失敗を知らせる
                    _state = PresentMenuState.Selecting;
                    this.ShowPresentRecvError (result);
                }
                else
                {
                    //成功を知らせる
                    bool newGotCards = false;
                    UpdateInfo ();

                    _lastPresentRecv = _lastReceivedList.Count;
                    _lastPresentCount = _presentItems.Count;
                    _lastPresentItemCount = 0;
                    _lastPresentCardCount = 0;

                    // Totals are taken from rows still checked. The list has not been rebuilt yet,
                    // so these are the rows that were sent.
                    foreach (PresentInfoItem item in _presentItems)
                    {
                        if (item.IsChecked ())
                        {
                            PresentInfo info = item.GetPresentInfo ();
                            if (info.data.isCardType)
                            {
                                if (SeqReward.GetCardListNum () > 0)
                                {
                                    newGotCards = true;
                                }
                                _lastPresentCardCount += info.data.val;
                            }
                            else
                            {
                                _lastPresentItemCount += info.data.val;
                            }

                        }
                    }

                    if (newGotCards)
                    {
                        // 新しいカードがあれば報酬画面へ
                        SoundManager.GetBgmPlayer().FadeOut(0.5f);
                        SequenceManager.ChangeSequence("Reward");
                    }
                    else
                    {
                        _state = PresentMenuState.Selecting;
                        //成功を知らせる
                        this.ShowPresentRecvNumMessage (false);
                    }
                }

                _state = PresentMenuState.Selecting;
            },
            _lastReceivedList.ToArray ()
        );
    }

    private void DestroyItems ()
    {
        // Destroys every row's object before clearing the list, so no orphaned rows remain under
        // the grid.
        foreach (PresentInfoItem item in _presentItems)
        {
            item.DestroyItem ();
        }

        _presentItems.Clear ();
    }

    private void Back ()
    {
        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
        ReturnToMap ();
    }

    void ReturnToMap ()
    {
        // Max leaves Update with nothing to do, so input stops while the sequence changes.
        _state = PresentMenuState.Max;
        ClearPresentCounts ();
        // The rows left on screen become the player's present count.
        DataManager.user.player.presentCnt = _presentItems.Count; //ここで未読の件数を更新
        SequenceManager.ChangeSequence ("Map");
    }

    private void CreateCommonDialog ()
    {
        // Only one dialog may exist at a time. Every caller sets _commonDialog back to null in its
        // OK callback.
        DebugUtils.Assert (_commonDialog == null, "CommonDialog is already showing");
        if (_commonDialog == null)
        {
            GameObject obj = NGUITools.AddChild (_nullCommonDialog, Resources.Load ("2D/Prefab/Common/Panel_Common") as GameObject);
            // The fixed name Panel_Common is what Update's Android back check looks for.
            obj.name = "Panel_Common";
            _commonDialog = obj.GetComponent<PanelCommonDialog> ();
        }
    }

    /// <summary>
    /// Keeps _checkedItemNum in step with checkbox toggles. An uncheck never takes it below zero.
    /// </summary>
    private void OnClickCheckBox (bool isChecked)
    {
        if (isChecked)
        {
            SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
            ++_checkedItemNum;
        }
        else if (_checkedItemNum > 0)
        {
            SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
            --_checkedItemNum;
        }
        _numSelected.text = _checkedItemNum.ToString () + "/" + DataManager.config.present_recv.ToString ();

        // The counter turns red once the cap is reached.
        if (_checkedItemNum >= DataManager.config.present_recv)
        {
            _numSelected.color = Color.red;
        }
        else
        {
            _numSelected.color = Color.black;
        }

        // At the cap, every unchecked box is disabled so no more can be picked. Below it they are
        // enabled again. Checked boxes stay enabled so they can be unchecked.
        if (_checkedItemNum >= DataManager.config.present_recv)
        {
            for (int i = 0; i < _presentItems.Count; ++i)
            {
                if (_presentItems [i].IsChecked () == false)
                {
                    _presentItems [i].EnableCheckBox (false);
                }
            }
        }
        else
        {
            for (int i = 0; i < _presentItems.Count; ++i)
            {
                if (_presentItems [i].IsChecked () == false)
                {
                    _presentItems [i].EnableCheckBox (true);
                }
            }
        }

        // Any selection switches to claim-selected mode: the bulk buttons are disabled and the
        // selected button appears. The activeSelf check plays the tween only on the first check.
        if (_checkedItemNum > 0)
        {
            _btnGetSelected.isEnabled = true;
            _btnGetExceptCard.isEnabled = false;
            _btnGetAll.isEnabled = false;

            if (_nullBtnGetSelected.gameObject.activeSelf == false)
            {
                _nullBtnGetSelected.gameObject.SetActive (true);
                _nullBtnGetSelected.Play (true);
            }
        }
        else
        {
            _btnGetSelected.isEnabled = false;
            _btnGetExceptCard.isEnabled = true;
            _btnGetAll.isEnabled = true;

            if (_nullBtnGetSelected.gameObject.activeSelf == true)
            {
                _nullBtnGetSelected.Reset ();
                _nullBtnGetSelected.gameObject.SetActive (false);
            }
        }
    }

    private void ClearCheckBox ()
    {
        _checkedItemNum = 0;

        // This runs from Start before _presentItems exists, so the null check is needed.
        if (_presentItems != null)
        {
            for (int i = 0; i < _presentItems.Count; ++i)
            {
                _presentItems [i].SetChecked (false);
                _presentItems [i].EnableCheckBox (true);
            }
        }

        _numSelected.text = _checkedItemNum.ToString () + "/" + DataManager.config.present_recv.ToString ();
        this._btnGetSelected.isEnabled = false;
        this._btnGetSelected.UpdateColor (false, true);
        _btnGetAll.isEnabled = true;
        _btnGetAll.UpdateColor (true, true);
        _btnGetExceptCard.isEnabled = true;
        _btnGetExceptCard.UpdateColor (true, true);

        // The tween is reset before it is hidden, so the next selection plays it from the start.
        _nullBtnGetSelected.Reset ();
        _nullBtnGetSelected.gameObject.SetActive (false);
    }

    // プロフィール表示
    private void DisplayUserProfile (string id)
    {
        // The profile panel is created on first use and reused afterwards.
        if (_panelProfile == null)
        {
            GameObject obj = NGUITools.AddChild (_nullCommonDialog, Resources.Load ("2D/Prefab/Friend/Panel_DisplayProfile") as GameObject);
            _panelProfile = obj.GetComponent<PanelDisplayProfile> ();
        }

        _panelProfile.Initialize (id);
        _panelProfile.BringIn ();
    }
}
