/*
 * Runs the party-setup panel shown before a gauntlet PVP battle. Initialize builds three sets of
 * BattleEntryButton icons in a fixed order: a ten-slot list of the player's PVP heroes, a six-slot
 * player party (four main, two sub) and the opponent's party, then plays the bring-in tween.
 * _currentLineup and _currentPartyCost are the shared state: OnClickIcon edits them, Update and
 * IsPartyReady check them, and StartBattle writes the lineup back to DataManager.pvpInfo before
 * switching to the battle sequence. OnHealClicked asks the server to heal the team and redraws the
 * health bars when it succeeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelGauntletBattleEntry : MonoBehaviour
{
    [SerializeField]
    private GameObject _nullCommonDialog;
    [SerializeField]
    private UIGrid _userMainTeamGrid;
    [SerializeField]
    private UIGrid _userSubTeamGrid;
    [SerializeField]
    private UIGrid _opponentMainTeamGrid;
    [SerializeField]
    private UIGrid _opponentSubTeamGrid;
    [SerializeField]
    private UIGrid _gauntletGrid;
    [SerializeField]
    private UILabel _costLabel;
    [SerializeField]
    private UILabel _heroName;
    [SerializeField]
    private UILabel _opponentName;
    [SerializeField]
    private UILabel _titleLabel;
    [SerializeField]
    private UIButton _healButton;
    [SerializeField]
    private UIButton _startButton;

    private GameObject _buttonObj;    // -- Instanced Button Prefab
    private GameObject _seqObj;       // -- Sequence(Parent) Object
    /// <summary>
    /// Six party slots: 0-3 come from the main form and 4-5 from the sub form, each holding a PVP
    /// hero idx, or -1 when the slot is empty or its hero is knocked out.
    /// </summary>
    private long[] _currentLineup;    // -- Lineup index
    private PanelCommonDialog _commonDialog;  // Dialog
    /// <summary>
    /// Played forward by BringIn and backward by Dismiss; TweenEventReceiver reads its direction
    /// when the tween finishes.
    /// </summary>
    public UITweener _tweener;

    private BattleEntryButton[] _entryList;   // -- User Icon
    private BattleEntryButton[] _gauntletList;   // --User Avatar
    private BattleEntryButton[] _enemyList;  // -- Opponent Icon

    /// <summary>
    /// Sum of charaParameter.cost over the heroes in the lineup, shown as "cost/costMax";
    /// OnClickIcon adds a hero only if the total stays at or below costMax.
    /// </summary>
    private long _currentPartyCost = 0;

    private void Awake()
    {
        // Caches the button prefab in _buttonObj.
        _buttonObj = Resources.Load("2D/Prefab/PVP/BattleEntryButton") as GameObject;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Checked every frame, so the start button follows every lineup and cost change made by
        // OnClickIcon.
        _startButton.isEnabled = IsPartyReady();
    }

    public void Initialize(GameObject seqObj)
    {
        _seqObj = seqObj;

        // The order matters: InitializeLineup allocates _entryList and _enemyList, which
        // InitializeParty and InitializeEnemyParty then fill.
        InitializeLineup();
        InitializeParty();
        InitializeEnemyParty();
        // Enabled only while isHealNeeded finds a hero that is damaged but not at zero health.
        _healButton.isEnabled = isHealNeeded();
        // For example, FinishedStep 2 gives the title text followed by " 3".
        _titleLabel.text = Text.Get("PVP_Battle_Title") + ' ' + (DataManager.pvpInfo.FinishedStep + 1);
        BringIn();
    }

    // PVPリストの初期化
    public void InitializeLineup()
    {

        int count = 0;
        // Room for ten icons; heroes fill it from the front in pvp_heroes order, so a button's
        // position matches its hero's position in pvp_heroes, which OnClickIcon and the heal
        // callback rely on.
        _gauntletList = new BattleEntryButton[10];

        foreach (daPVPHero hero in DataManager.pvpInfo.pvp_heroes)
        {
            CardInfo card = hero;
            GameObject loadObj = (GameObject)NGUITools.AddChild(_gauntletGrid.gameObject, Resources.Load("2D/Prefab/PVP/BattleEntryButton") as GameObject);
            // For example "GauntletList_03"; OnClickIcon checks for "Gauntlet" in the name and
            // parses the number after the last underscore.
            loadObj.name = string.Format("GauntletList_{0:D2}", count);
            BattleEntryButton button = loadObj.GetComponent<BattleEntryButton>();
            if (button == null) continue;
            if (card != null)
            {
                button.Initialize(card, gameObject, false);
                // Health bar as a fraction of max HP, e.g. 300 health on a 1200 HP card gives
                // 0.25.
                float ratio = (float)hero.health / card.HP ;
                button.SetHealth(ratio, true);
            }
            else
                button.Initialize();
            _gauntletList[count++] = button;
            // A hero is shown as selected if its idx appears in the saved main or sub form.
            if (DataManager.pvpInfo.mainForm != null)
            {
                foreach (long heroIndex in DataManager.pvpInfo.mainForm)
                {
                    if (heroIndex == hero.idx) button.SetSelected(true);
                }
            }
            if (DataManager.pvpInfo.subForm != null)
            {
                foreach (long heroIndex in DataManager.pvpInfo.subForm)
                {
                    if (heroIndex == hero.idx) button.SetSelected(true);
                }
            }
        }

        _entryList = new BattleEntryButton[6];
        _enemyList = new BattleEntryButton[6];

        // Pads the list up to ten with empty buttons; these get no GauntletList name.
        for (; count < 10; ++count)
        {
            GameObject loadObj = (GameObject)NGUITools.AddChild(_gauntletGrid.gameObject, Resources.Load("2D/Prefab/PVP/BattleEntryButton") as GameObject);
            BattleEntryButton button = loadObj.GetComponent<BattleEntryButton>();
            if (button == null) continue;
            button.Initialize();
            _gauntletList[count] = button;
        }
    }

    // PVPパーティの初期化
    private void InitializeParty()
    {
        PartyForm mineFrom = DataManager.pvpInfo.getPartyForm();
        _heroName.text = DataManager.user.player.name;
        long[] heroesMainTeam = mineFrom.mainForm;
        long[] heroesSubTeam = mineFrom.subForm;

        // For example, main form [11,12,13,14] and sub form [21,22] give the lineup
        // [11,12,13,14,21,22].
        _currentLineup = new long[6];
        _currentPartyCost = 0;

        heroesMainTeam.CopyTo(_currentLineup, 0);
        heroesSubTeam.CopyTo(_currentLineup, 4);

        int count = 0;
        
        foreach (long idx in heroesMainTeam)
        {
            CardInfo card = DataManager.pvpInfo.GetCardInfoByIndex(idx);

            GameObject loadObj = (GameObject)NGUITools.AddChild(_userMainTeamGrid.gameObject, Resources.Load("2D/Prefab/PVP/BattleEntryButton") as GameObject);
            BattleEntryButton button = loadObj.GetComponent<BattleEntryButton>();
            if (button == null) continue;
            bool isKo = false;
            // A hero counts as knocked out when its pvp_heroes entry has health 0 or below.
            foreach (daPVPHero hero in DataManager.pvpInfo.pvp_heroes)
            {
                if (hero.idx == idx)
                {
                    if(hero.health <= 0) isKo = true;
                }
            }
            // Only a living hero with card info adds its cost and gets a portrait and health bar;
            // a knocked-out hero leaves an empty button.
            if (card != null && !isKo)
            {
                charaParameter param = DataManager.chara.get(card.ID);
                _currentPartyCost += param.cost;
                int health = 0;
                foreach (daPVPHero hero in DataManager.pvpInfo.pvp_heroes)
                {
                    if (hero.idx == idx)
                    {
                        health = hero.health;
                        break;
                    }
                }
                button.Initialize(card, gameObject, false);
                // 体力値反映
                float ratio = (float)health / card.HP;
                button.SetHealth(ratio, true);
            }
            else
            {
                button.Initialize();
                // Clearing the slot makes IsPartyReady, OnClickDecide and StartBattle treat it as
                // empty.
                if (isKo) _currentLineup[count] = -1;
            }
            _entryList[count] = button;
            // The name carries the running count, which OnClickIcon parses back as the lineup slot
            // index.
            button.name = string.Format("Party_{0:D2}", count++);
        }
        // Same steps as the main team, with the count continuing, so the sub team's buttons follow
        // the main team's in _entryList and in their names.
        foreach (long idx in heroesSubTeam)
        {
            CardInfo card = DataManager.pvpInfo.GetCardInfoByIndex(idx);

            GameObject loadObj = (GameObject)NGUITools.AddChild(_userSubTeamGrid.gameObject, Resources.Load("2D/Prefab/PVP/BattleEntryButton") as GameObject);
            BattleEntryButton button = loadObj.GetComponent<BattleEntryButton>();
            if (button == null) continue;
            bool isKo = false;
            foreach (daPVPHero hero in DataManager.pvpInfo.pvp_heroes)
            {
                if (hero.idx == idx)
                {
                    if (hero.health <= 0) isKo = true;
                }
            }
            if (card != null && !isKo)
            {
                charaParameter param = DataManager.chara.get(card.ID);
                _currentPartyCost += param.cost;
                int health = 0;
                foreach (daPVPHero hero in DataManager.pvpInfo.pvp_heroes)
                {
                    if (hero.idx == idx)
                    {
                        health = hero.health;
                        break;
                    }
                }
                button.Initialize(card, gameObject, false);
                // 体力値反映
                float ratio = (float)health / card.HP;
                button.SetHealth(ratio, true);
            }
            else
            {
                button.Initialize();
                if (isKo) _currentLineup[count] = -1;
            }
            _entryList[count] = button;
            button.name = string.Format("Party_{0:D2}", count++);
        }

        // For example "18/30".
        _costLabel.text = _currentPartyCost + "/" + DataManager.user.player.costMax;
    }

    // PVPの相手情報を取得
    private void InitializeEnemyParty()
    {
        daPVPOpponent pvpOpponent = DataManager.pvpInfo.GetSelectedOpponent();
        _opponentName.text = pvpOpponent.name;

        // The selected path minus one is passed as the index of the opponent's party form;
        // StartBattle uses the same index.
        PartyForm pvpPartyForm = DataManager.pvpInfo.GetPVPOpponentPartyForm(DataManager.pvpInfo.SelectedGauntletPath - 1);
        long[] opponentMainTeam = pvpPartyForm.mainForm;
        long[] opponentSubTeam = pvpPartyForm.subForm;

        int count = 0;

        // Fills _enemyList with the main team first, then the sub team; the health bars use the
        // opponent card's curr_hp against its HP.
        foreach (long index in opponentMainTeam)
        {
            daPVPCard pvpCard = pvpOpponent.GetCardInfoByIndex(index) as daPVPCard;
            GameObject loadObj = (GameObject)NGUITools.AddChild(_opponentMainTeamGrid.gameObject, Resources.Load("2D/Prefab/PVP/BattleEntryButton") as GameObject);
            BattleEntryButton button = loadObj.GetComponent<BattleEntryButton>();
            if (button == null) continue;
            if (pvpCard != null)
            {
                button.Initialize(pvpCard, null, false);
                float ratio = (float)pvpCard.curr_hp / pvpCard.HP;
                button.SetHealth(ratio, false);
            }
            else
                button.Initialize();
            _enemyList[count++] = button;
        }

        foreach (long index in opponentSubTeam)
        {
            daPVPCard pvpCard = pvpOpponent.GetCardInfoByIndex(index) as daPVPCard;
            GameObject loadObj = (GameObject)NGUITools.AddChild(_opponentSubTeamGrid.gameObject, Resources.Load("2D/Prefab/PVP/BattleEntryButton") as GameObject);
            BattleEntryButton button = loadObj.GetComponent<BattleEntryButton>();
            if (button == null) continue;
            if (pvpCard != null)
            {
                button.Initialize(pvpCard, null, true);
                float ratio = (float)pvpCard.curr_hp / pvpCard.HP;
                button.SetHealth(ratio, false);
            }
            else
                button.Initialize();
            _enemyList[count++] = button;
        }
    }

    // PVPパーティアイコンが押されたとき
    private void OnClickIcon(BattleEntryButton button)
    {
        // 押したアイコンのインデックス(Index)を抽出
        string buttonName = button.name;
        // For example "Party_04" gives "04" and slot 4; if the suffix doesn't parse, TryParse
        // leaves index at 0.
        string strIndex = buttonName.Substring(buttonName.LastIndexOf('_') + 1);
        int index = 0;
        int.TryParse(strIndex, out index);

        if (button.name.Contains("Gauntlet"))
        {
            // パーティの数
            int combatantsNum = this._currentLineup.Length;
            // すでに設定済みのアイコンがタップされた場合はパーティから取り外す
            for (int i = 0; i < combatantsNum; i++)
            {
                // For a gauntlet button, index is its position, used as the position in
                // pvp_heroes.
                long pvpHeroIndex = DataManager.pvpInfo.pvp_heroes[index].idx;
                charaParameter param = DataManager.chara.get(button._charaID);
                // If this hero already sits in a party slot, the tap removes it: the slot is
                // emptied, the cost refunded, the icon deselected, and the method returns early
                // after updating the label.
                for (int j = 0; j < combatantsNum; j++)
                {
                    if (_currentLineup[j] == pvpHeroIndex)
                    {
                        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
                        _entryList[j].EmptyData();
                        _entryList[j]._charaID = -1;
                        button.SetSelected(false);
                        _currentPartyCost -= param.cost;
                        _currentLineup[j] = -1;
                        _costLabel.text = _currentPartyCost + "/" + DataManager.user.player.costMax;
                        return;
                    }
                }

                // 未設定イメージのすぐ下にアイコンを詰める
                if (_currentLineup[i] != -1) continue;
                SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
                // For example, cost 22 plus a hero of cost 8 against a max of 30 gives 30, which
                // fits; a hero of cost 9 opens the over-cost dialog instead.
                if (_currentPartyCost + param.cost <= DataManager.user.player.costMax)
                {
                    button.SetSelected(true);
                    // The party slot copies the gauntlet button's display, so the hero goes into
                    // the first empty slot.
                    _entryList[i].Copy(button);
                    _currentLineup[i] = pvpHeroIndex;
                    _currentPartyCost += param.cost;
                }
                else
                {
                    CreateCommonDialog();
                    _commonDialog.SetCommonDialog((result) =>
                    {
                        _commonDialog.Dismiss(true);
                    }, PanelCommonDialog.TitleType.None, string.Empty, Text.Get("CardSelectState_960"), true, false);
                    _commonDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
                }
                // Only the first empty slot is handled; if every slot is full, the loop ends and
                // nothing changes.
                break;
            }
        }
        else if (button.name.Contains("Party"))
        {
            // 現在パーティに編成されているアイコンがタップされた場合はパーティから取り外す
            if (index < _entryList.Length && _currentLineup[index] != -1)
            {
                // The cost is looked up from the tapped party button's _charaID before the slot is
                // emptied.
                charaParameter param = DataManager.chara.get(button._charaID);
                _currentPartyCost -= param.cost;
                _entryList[index].EmptyData();
                _entryList[index]._charaID = -1;
                // Deselects the matching gauntlet icon by finding the hero's position in
                // pvp_heroes, which relies on _gauntletList sharing that order.
                for (int i = DataManager.pvpInfo.pvp_heroes.Length, j = 0; j < i; ++j)
                {
                    if (DataManager.pvpInfo.pvp_heroes[j].idx == _currentLineup[index])
                    {
                        _gauntletList[j].SetSelected(false);
                    }
                }
                _currentLineup[index] = -1;
                SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
            }
        }
        // Removing a hero from the gauntlet side updates this label before it returns; every other
        // path updates it here.
        _costLabel.text = _currentPartyCost + "/" + DataManager.user.player.costMax;
    }

    private bool IsPartyReady()
    {
        // Ready when at least one slot holds a hero and the total cost doesn't exceed costMax;
        // e.g. one hero at 25/30 passes, while an empty lineup or 32/30 fails.
        int isSetNum = 0;
        for (int i = 0; i < this._currentLineup.Length; ++i)
        {
            isSetNum = (this._currentLineup[i] == -1) ? isSetNum : isSetNum + 1;
        }

        // コストは上限を超えていないか
        bool isPlayerLevelOver = (this._currentPartyCost > DataManager.user.player.costMax);
        return isSetNum > 0 && !isPlayerLevelOver;
    }

    // PVPパーティ確定ボタンが押された時
    private void OnClickDecide()
    {
        if (!IsPartyReady()) return;

        // Counts the filled slots again; a party with fewer than six asks for confirmation before
        // the battle starts.
        int isSetNum = 0;
        for (int i = 0; i < this._currentLineup.Length; ++i)
        {
            isSetNum = (this._currentLineup[i] == -1) ? isSetNum : isSetNum + 1;
        }
        if (isSetNum < 6)
        {
            SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
            CreateCommonDialog();
            // The dialog closes either way, but the battle starts only when OK is chosen.
            _commonDialog.SetCommonDialog((result) =>
            {
                _commonDialog.Dismiss(true);
                if (result)
                {
                    StartBattle();
                }
            }, PanelCommonDialog.TitleType.None, string.Empty, Text.Get("PVP_Party_Incomplete"), true, true);
            _commonDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
            _commonDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
        }
        else
        {
            SoundManager.GetSePlayer().PlaySE("SE_FIX");
            StartBattle();
        }
    }

    private void StartBattle()
    {
        // Writes the lineup back as four main and two sub entries; empty or knocked-out slots go
        // in as -1.
        DataManager.pvpInfo.mainForm = new long[4];
        for (int i = 0; i < 4; ++i)
        {
            DataManager.pvpInfo.mainForm[i] = this._currentLineup[i];
        }

        DataManager.pvpInfo.subForm = new long[2];
        for (int i = 0; i < 2; ++i)
        {
            DataManager.pvpInfo.subForm[i] = this._currentLineup[i + 4];
        }

        SoundManager.GetBgmPlayer().FadeOut(0.3f);

        SequenceManager.ChangeSequence("PVPTest");

        // マップ画面における移動パスを右端、固定に設定
        PlayerPrefs.SetInt("LastFrom" + SeqMap._currentSubAreaID.ToString(), -1);
        PlayerPrefs.SetInt("LastTo" + SeqMap._currentSubAreaID.ToString(), -1);

        // Advances the gauntlet progress to the opponent step of the selected path and builds a
        // new gauntlet battle from both party forms, the player's heroes and the opponent's cards.
        if (DataManager.pvpInfo != null)
        {
            DataManager.pvpInfo.currentStep++;
            DataManager.pvpInfo.currentSubStep = DataManager.pvpInfo.SelectedGauntletPath;
            DataManager.pvpInfo.currentSubSubStep = daPVP.GauntletStepType.GAUNTLET_OPPONENT;
            DataManager.pvpBattle = new daPVPBattle();
            DataManager.pvpBattle.Initialize(
                DataManager.pvpInfo.getPartyForm(),
                DataManager.pvpInfo.GetPVPOpponentPartyForm(DataManager.pvpInfo.SelectedGauntletPath - 1),
                DataManager.pvpInfo.pvp_heros,
                DataManager.pvpInfo.GetSelectedOpponent().cards,
                daPVPBattle.BattleType.Gauntlet,
                0);
        }
    }

    private bool isHealNeeded()
    {
        // True when any hero is hurt but not at zero: e.g. 400 of 1000 HP counts, while 0 or 1000
        // of 1000 doesn't.
        foreach (daPVPHero hero in DataManager.pvpInfo.pvp_heroes)
        {
            CardInfo card = hero;
            if (card.HP != hero.health && hero.health != 0)
                return true;
        }
        return false;
    }

    // create common popup dialog
    private void CreateCommonDialog()
    {
        DebugUtils.Assert((_commonDialog == null), "CommonDialog is Showing");
        // This uses Unity's null comparison, so a dialog whose object has been destroyed counts as
        // absent and a new one is created; otherwise the existing one is reused.
        if (_commonDialog == null)
        {
            // create common message dialog
            GameObject loadObj = (GameObject)NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
            loadObj.name = "Panel_Common";
            _commonDialog = loadObj.GetComponent<PanelCommonDialog>();
        }
    }

    // _/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/
    // _/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/
    //   End of Sequence
    // _/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/
    // _/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/_/

    // cancel set party
    private void OnClickCancel()
    {
        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");

        // Plays the tween in reverse; TweenEventReceiver then resumes opponent selection and
        // destroys the panel.
        Dismiss();
    }

    private void OnHealClicked()
    {
        if (!isHealNeeded())
            return;

        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        var str = Text.Get("PVP_Battle_Heal_Popup_VIP");
        // The localized text takes the heal cost and heal rate as its two format arguments.
        str = string.Format(str, DataManager.pvpInfo.heal_cost, DataManager.pvpInfo.heal_rate);
        CreateCommonDialog();
        _commonDialog.SetCommonDialog((result)=>{
            if (result)
            {
                // While the server request runs, the confirmation dialog stays up, because only
                // the cancel path dismisses it here.
                DataManager.accessor.healPVPTeam(new Action<object[]>((res) =>
                    {
                        // The response holds a result code as its first element and a parameter
                        // dictionary as its second.
                        var dp_result = (DP_RESULT)(int)res[0];
                        var responseParam = res[1] as Dictionary<string, object>;
                        if (dp_result == DP_RESULT.OK)
                        {
                            SoundManager.GetSePlayer().PlaySE("SE_MAGIC_CURE_01");

                            // index walks pvp_heroes in step with _gauntletList; a party slot
                            // holding the same hero gets the same new health ratio.
                            int index = 0;
                            foreach (daPVPHero hero in DataManager.pvpInfo.pvp_heroes)
                            {
                                CardInfo card = hero;
                                float ratio = (float)hero.health / card.HP;
                                _gauntletList[index].SetHealth(ratio, true);
                                for (int i = 0; i < this._currentLineup.Length; ++i)
                                {
                                    if (_currentLineup[i] == hero.idx)
                                    {
                                        _entryList[i].SetHealth(ratio, true);
                                        break;
                                    }
                                }
                                ++index;
                            }
                            // The same dialog is reused to show the heal confirmation.
                            _commonDialog.SetCommonDialog((result2) =>
                            {
                                _commonDialog.Dismiss(true);
                            }, PanelCommonDialog.TitleType.None, string.Empty, Text.Get("PVP_Battle_Heal_Confirm"), true, false);
                            _healButton.isEnabled = (isHealNeeded());
                        }
                        else if (dp_result == DP_RESULT.ERR_PURCHASE_LACK)
                        {
                            _commonDialog.SetCommonDialog((result2) =>
                            {
                                _commonDialog.Dismiss(true);
                            }, PanelCommonDialog.TitleType.None, string.Empty, Text.Get("PanelResultLose_359"), true, false);
                            _commonDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
                        }
                        else if (dp_result == DP_RESULT.ERR_CODE_GAUNTLET_MAINT)
                        {
                            // For the gauntlet maintenance code, the current dialog is closed and
                            // a new one is built from the server's msg and text strings, each left
                            // empty if its key is missing.
                            _commonDialog.Dismiss(true);

                            var msg = string.Empty;
                            var text = string.Empty;

                            if (responseParam.ContainsKey("msg"))
                            {
                                msg = (string)responseParam["msg"];
                            }
                            
                            if (responseParam.ContainsKey("text"))
                            {
                                text = (string)responseParam["text"];
                            }

                            var loadObj = (GameObject)NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
                            var _cmnDialog = loadObj.GetComponent<PanelCommonDialog>();
                            _cmnDialog.SetCommonDialog(callbackResult => 
                            {
                                // Only OK does anything: it closes the dialog, destroys this panel
                                // without the tween and leaves the map through SeqMap.OnTapExit.
                                if(callbackResult)
                                {
                                    _cmnDialog.Dismiss(true);
                                    DismissImmediate();
                                    var map = GameObject.FindObjectOfType<SeqMap>();
                                    map.OnTapExit();    
                                }
                            },
                            PanelCommonDialog.TitleType.CommonBase, msg, text, true, false);
                            _cmnDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
                        }
                    }));
            }
            else
            {
                _commonDialog.Dismiss(true);
            }
    }, PanelCommonDialog.TitleType.None, string.Empty, str, true, true);
        _commonDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
        _commonDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
    }

    // command from outside
    private void TweenEventReceiver()
    {
        // Finished on dismiss
        if (_tweener.direction != AnimationOrTween.Direction.Forward)
        {
            // A reverse finish means Dismiss has completed, so the sequence object is told to
            // resume opponent selection before the panel is destroyed; a forward finish from
            // BringIn needs nothing.
            _seqObj.SendMessage("ResumeOpponentSelect");
            Destroy(gameObject);
        }
        else
        {
            // do nothing
        }
    }

    private void Clear()
    {
        // Destroys each button object in the three lists and nulls its entry; entries that are
        // already null are skipped.
        for(int i = 0; i < _gauntletList.Length; ++i)
        {
            if(_gauntletList[i] != null)
            {
                Destroy(_gauntletList[i].gameObject);
                _gauntletList[i] = null;
            }
        }
        for (int i = 0; i < _entryList.Length; ++i)
        {
            if (_entryList[i] != null)
            {
                Destroy(_entryList[i].gameObject);
                _entryList[i] = null;
            }
        }
        for (int i = 0; i < _enemyList.Length; ++i)
        {
            if (_enemyList[i] != null)
            {
                Destroy(_enemyList[i].gameObject);
                _enemyList[i] = null;
            }
        }

    }
    // Execute
    public void BringIn()
    {
        _tweener.Play(true);
    }
    public void DismissImmediate()
    {
        // Unlike Dismiss, this skips the tween, so TweenEventReceiver never sends
        // ResumeOpponentSelect.
        Destroy(gameObject);
    }
    public void Dismiss()
    {
        _tweener.Play(false);
    }


}
