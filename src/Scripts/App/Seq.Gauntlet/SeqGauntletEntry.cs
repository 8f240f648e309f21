/*
 * Screen where the player picks up to 10 cards for a gauntlet run and registers them with the
 * server. Start builds the card list and slides it in. Update keeps the selection counter and
 * decide button current except in Confirm mode. displayMode goes from Gauntlet to Select on the
 * list's tween callback, to Confirm when the confirm panel opens, and back to Select on cancel.
 * ConfirmSetParty copies the chosen cards into DataManager.pvpInfo and calls registerForPVP. On
 * success it fetches opponents if none are stored, then changes to the Map sequence, picking the
 * gauntlet area only when opponents were obtained.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ガントレットのエントリーシーケンス
/// </summary>
public class SeqGauntletEntry : MonoBehaviour
{
    /// <summary>
    /// Gauntlet is the state before the list tween finishes, Select is used while choosing, and
    /// Confirm while the confirm panel is up.
    /// </summary>
    private enum DisplayMode
    {
        Gauntlet,
        Select,
        Confirm,
    }

    private PartyManager _partyManager;
    private CharaInfo _charaInfo;
    [SerializeField]
    private PanelCardList _panelCardList;
    [SerializeField]
    private GameObject _nullCharaInfo;
    [SerializeField]
    private Camera _camera;
    [SerializeField]
    private UITexture[] _gauntletIconList;
    [SerializeField]
    private GameObject mainUIGroup;
    [SerializeField]
    private GameObject _nullCommonDialog;
    [SerializeField]
    private GameObject _nullSelNumInfo;
    [SerializeField]
    private CardResourceManager _texManager;
    [SerializeField]
    private UILabel _selectedNum;
    [SerializeField]
    private UIButton _decideButton;
    [SerializeField]
    private UIButton _mapButton;
    private PanelGauntletConfirm _panelGauntletConfirm;
    /// <summary>
    /// These are card ids for the icon slots; SetTexture skips negative entries.
    /// </summary>
    private int[] _idList;

    private PanelDisplayProfile _panelProfile;
    private DisplayMode displayMode;

    /// <summary>
    /// 初期化
    /// </summary>
    public void Start()
    {
        // The same PartyManager instance goes to the card list and is later queried by GetPVPCards
        // in Confirm and ConfirmSetParty.
        _partyManager = new PartyManager();

        _panelCardList.InitCardList(gameObject, _partyManager, PartyManager.ListType.Gauntlet_Select);
        // The card list calls DoneTweenCharaList on this object when its tween finishes, which is
        // what advances displayMode.
        _panelCardList.SetTweenEventReceiver(gameObject, "DoneTweenCharaList");
        _panelCardList.Dismiss();
        displayMode = DisplayMode.Gauntlet;

        _idList = new int[10];

        // キャラ一覧の表示
        BringInCharaList();
    }

    /// <summary>
    /// フレーム更新
    /// </summary>
    private void Update()
    {
        if (displayMode != DisplayMode.Confirm)
        {
            int selectedNum = _panelCardList.GetSelectedCardNum();
            // Exactly 10 selected turns the counter green, while the button is enabled for any
            // count from 1 to 10.
            if (selectedNum == 10)
            {
                _selectedNum.color = Color.green;
            }
            else
            {
                _selectedNum.color = Color.white;
            }
            _selectedNum.text = selectedNum + "/10";
            _decideButton.isEnabled = selectedNum > 0 && selectedNum <= 10;
        }
    }

    /// <summary>
    /// キャラ一覧の表示
    /// </summary>
    private void BringInCharaList()
    {
        _panelCardList.CreateCardList(PartyManager.ListType.Gauntlet_Select, _partyManager.MainPartyIdx);
        _panelCardList.BringIn();
    }

    /// <summary>
    /// カードリストの表示関係
    /// </summary>
    private void DoneTweenCharaList()
    {
        // Each finished tween toggles between Gauntlet and Select.
        if (displayMode == DisplayMode.Gauntlet)
        {
            displayMode = DisplayMode.Select;
        }
        else
        {
            displayMode = DisplayMode.Gauntlet;
        }
    }

    /// <summary>
    /// マップへのボタン
    /// </summary>
    private void OnClickMap()
    {
        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
        SequenceManager.ChangeSequence("Map");
    }

    /// <summary>
    /// パーティー確定ボタンコールバック
    /// </summary>
    private void Confirm()
    {
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        var cards = _partyManager.GetPVPCards();
        // With no PVP cards the method does nothing; otherwise the assert expects 1 to 10 cards.
        if (cards == null)
        {
            return;
        }
        DebugUtils.Assert(cards.Length > 0 && cards.Length <= 10, "Invalid gauntlet party count: " + cards.Length);
        // The confirm panel is created on first use and reused afterwards.
        if (_panelGauntletConfirm == null)
        {
            var obj = NGUITools.AddChild(_nullCommonDialog.gameObject, Resources.Load("2D/Prefab/PVP/Panel_GauntletConfirm") as GameObject);
            _panelGauntletConfirm = obj.GetComponent<PanelGauntletConfirm>();
        }
        _panelGauntletConfirm.Initialize(gameObject, cards);
        // The button stays disabled because Update skips Confirm mode, until SetPartyCancel
        // restores Select.
        _decideButton.isEnabled = false;
        displayMode = DisplayMode.Confirm;
    }

    /// <summary>
    /// ガントレットの開始をサーバに通知する。
    /// </summary>
    private void ConfirmSetParty()
    {
        // 登録処理
        var pvpMember = _partyManager.GetPVPCards();

        // pvp_heroes is rebuilt with one entry per card, and each entry copies the card info and
        // sets idx and health from the card's current HP.
        DataManager.pvpInfo.pvp_heroes = new daPVPHero[pvpMember.Length];
        int i = 0;
        foreach (var card in _partyManager.GetPVPCards())
        {
            DataManager.pvpInfo.pvp_heroes[i] = new daPVPHero();
            DataManager.pvpInfo.pvp_heroes[i].Copy(card._cardInfo);
            DataManager.pvpInfo.pvp_heroes[i].idx = card._cardInfo.idx;
            DataManager.pvpInfo.pvp_heroes[i++].health = card._cardInfo.HP;
        }

        SequenceManager.ShowProgressIcon(true);
        // result[0] holds the DP_RESULT code and result[1] a detail dictionary. A code other than
        // success or gauntlet maintenance leaves the screen as it is once the progress icon hides.
        DataManager.accessor.registerForPVP(delegate(object[] result)
        {
            SequenceManager.ShowProgressIcon(false);
            DP_RESULT dp_result = (DP_RESULT)(int)result[0];
            Dictionary<string, object> detail = result[1] as Dictionary<string, object>;
            if (dp_result == DP_RESULT.SUCCESS)
            {
                EventTracker.TrackEvent("Gauntlet", "Register", 1);
                GoogleAnalyticsHelper.Instance.LogEvent(new EventHitBuilder()
                    .SetEventCategory("Gauntlet")
                    .SetEventAction("Gauntlet Runs Attempted")
                    .SetEventLabel("Player level #" + DataManager.user.player.lv)
                    .SetEventValue(1));

                // Both outcomes return to Map, but only a successful opponent fetch sets the
                // gauntlet area map type first.
                CheckForOpponentsSeqGauntletEntry(delegate(bool resultOpp)
                    {
                        if (resultOpp)
                        {
                            SeqMap._currentMapType = SeqMap.MapType.GauntletArea;
                            SequenceManager.ChangeSequence("Map");
                        }
                        else
                        {
                            SequenceManager.ChangeSequence("Map");
                        }
                    });
            }
            else if (dp_result == DP_RESULT.ERR_CODE_GAUNTLET_MAINT)
            {
                string title = string.Empty;
                string body = string.Empty;
                // The maintenance title and body come from the server detail, and stay empty when
                // a key is missing.
                if (detail.ContainsKey("msg"))
                {
                    title = (string)detail["msg"];
                }
                if (detail.ContainsKey("text"))
                {
                    body = (string)detail["text"];
                }

                var obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
                obj.transform.localPosition = new Vector3(0.0f, 0.0f, -20.0f);
                PanelCommonDialog _cmnDialog = obj.GetComponent<PanelCommonDialog>();
                _cmnDialog.SetCommonDialog(
                    delegate (bool resultDialog)
                    {
                        // Only a positive dialog answer leaves for Map and closes the dialog.
                        if (resultDialog)
                        {
                            SequenceManager.ChangeSequence("Map");
                            _cmnDialog.Dismiss(true);
                        }
                    },
                    PanelCommonDialog.TitleType.CommonBase,
                    title, body,
                    true, false);
                _cmnDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
            }
        });
    }

    /// <summary>
    /// PVPパーティー登録キャンセル
    /// </summary>
    private void SetPartyCancel()
    {
        _decideButton.isEnabled = true;
        displayMode = DisplayMode.Select;
    }

    /// <summary>
    /// 対戦相手の取得を確認する
    /// </summary>
    private void CheckForOpponentsSeqGauntletEntry(Action<bool> callback)
    {
        // The server is asked only when no opponents are stored and the opponent step is not
        // finished; otherwise callback(true) runs at once.
        if ((DataManager.pvpInfo.opponents == null || DataManager.pvpInfo.opponents.Length == 0)
            && DataManager.pvpInfo.FinishedSubSubStep != daPVP.GauntletStepType.GAUNTLET_OPPONENT)
        {
            SequenceManager.ShowProgressIcon(true);
            DataManager.accessor.getPVPOpponents(delegate(object[] res)
            {
                SequenceManager.ShowProgressIcon(false);
                bool showError = false;
                string title = string.Empty;
                string body = string.Empty;
                DP_RESULT dp_result = (DP_RESULT)(int)res[0];
                Dictionary<string, object> detail = res[1] as Dictionary<string, object>;
                if (dp_result == DP_RESULT.SUCCESS)
                {
                    // A successful call that still leaves opponents null is handled as an error.
                    if (DataManager.pvpInfo.opponents == null)
                    {
                        showError = true;
                        title = Text.Get("GAUNTLET_ERR_OPP_HEADER");
                        body = Text.Get("GAUNTLET_ERR_OPP_BODY");
                    }
                    else
                    {
                        callback(true);
                    }
                }
                else
                {
                    showError = true;
                    if (dp_result == DP_RESULT.ERR_CODE_GAUNTLET_MAINT)
                    {
                        if (detail.ContainsKey("msg"))
                        {
                            title = (string)detail["msg"];
                        }
                        if (detail.ContainsKey("text"))
                        {
                            body = (string)detail["text"];
                        }
                    }
                    else
                    {
                        title = Text.Get("GAUNTLET_ERR_OPP_HEADER");
                        body = Text.Get("GAUNTLET_ERR_OPP_BODY");
                    }
                }

                // Error paths report false only after the dialog returns a positive answer.
                if (showError)
                {
                    var obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
                    obj.transform.localPosition = new Vector3(0.0f, 0.0f, -15.0f);
                    PanelCommonDialog _cmnDialog = obj.GetComponent<PanelCommonDialog>();
                    _cmnDialog.SetCommonDialog(
                        delegate (bool resultDialog)
                        {
                            if (resultDialog)
                            {
                                _cmnDialog.Dismiss(true);
                                callback(false);
                            }
                        },
                        PanelCommonDialog.TitleType.CommonBase,
                        title, body,
                        true, false);
                    _cmnDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
                }
            }, ErrorRetry.Normal);
            return;
        }
        callback(true);
    }

    /// <summary>
    /// キャラ情報の表示
    /// </summary>
    /// <param name="card"></param>
    public void ShowCardInfo(CardInfo card)
    {
        // The character info view is instantiated once. If the prefab holds no CharaInfo, the
        // method returns before hiding the list.
        if (_charaInfo == null)
        {
            GameObject instObj = NGUITools.AddChild(_nullCharaInfo, Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject);
            instObj.name = "UI_Root_CharaInfo";
            CharaInfo[] charaInfo = instObj.GetComponentsInChildren<CharaInfo>(true);
            if (charaInfo != null && charaInfo.Length > 0)
            {
                _charaInfo = charaInfo[0];
                _charaInfo.Initialize(_camera, gameObject, CharaInfo.SideMenuType.Helper);
            }
            else
            {
                _charaInfo = null;
                return;
            }
        }

        // The list and both buttons stay hidden while info is shown, until OnClickExit rebuilds
        // the list and shows the buttons again.
        _panelCardList.Hide(true);
        _charaInfo.Show(card);
        _decideButton.gameObject.SetActive(false);
        _mapButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// キャラ情報を閉じる
    /// </summary>
    private void OnClickExit()
    {
        // The list is recreated through CreateCardList with the main party index rather than
        // simply shown again.
        BringInCharaList();
        _decideButton.gameObject.SetActive(true);
        _mapButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// テクスチャの貼りつけ
    /// </summary>
    private IEnumerator SetTexture()
    {
        Texture2D tex = null;

        // Loads one icon per slot, polling once per frame until the texture manager returns it;
        // e.g. id 42 is requested as cha_2d_icon_00042.
        for (int i = 0; i < _idList.Length; i++)
        {
            if (_idList[i] < 0)
            {
                continue;
            }
            tex = null;
            while (tex == null)
            {
                string name = string.Format("cha_2d_icon_{0:D5}", _idList[i]);
                tex = _texManager.GetTexture(name);
                yield return null;
            }

            _gauntletIconList[i].enabled = false;
            _gauntletIconList[i].mainTexture = tex;
            _gauntletIconList[i].enabled = true;
            // MakePixelPerfect sizes the widget to the newly assigned texture.
            _gauntletIconList[i].MakePixelPerfect();
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// プロフィール表示
    /// </summary>
    private void DisplayUserProfile(string id)
    {
        // The profile panel is created once and reused, then re-initialised with the given id
        // before it slides in.
        if (_panelProfile == null)
        {
            var obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Friend/Panel_DisplayProfile") as GameObject);
            _panelProfile = obj.GetComponent<PanelDisplayProfile>();
        }
        _panelProfile.Initialize(id);
        _panelProfile.BringIn();
    }
}
