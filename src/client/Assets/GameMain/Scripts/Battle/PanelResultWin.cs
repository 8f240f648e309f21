/*
 * Plays the post-victory result screen as a frame-driven state machine. SetResult stores the
 * battle earnings and starts the sequence, and from then on Update calls the Exec method for the
 * current state each frame while a finger tap calls the matching Skip method. Each Init method
 * builds its UI and switches state, so control passes through these phases in turn: win logo,
 * character experience and level-ups, friend request, result logo, user experience, bonus, gold,
 * user level-up, points, and treasure boxes with their gold. All phases share the earnings record,
 * one countdown field and the gold counters. Callers poll IsDone to learn when the sequence has
 * finished.
 */
using System;
using UnityEngine;

public class PanelResultWin : MonoBehaviour
{
    /// <summary>
    /// Indexed by the Text.Language value, so these plates and _LogoAnimation must be ordered to
    /// match that enum; English uses slot 0 and French uses slot 1.
    /// </summary>
    public GameObject[] _nullWinPlate;
    public GameObject   _nullHelperPlate;
    public GameObject   _nullResultPlate;
    /// <summary>
    /// Slot 0 is the experience and gold panel shown by InitExpUser; slot 1 is the treasure panel
    /// shown by InitOpenTreasure, except in colosseum mode.
    /// </summary>
    public GameObject[] _nullResultPanel;
    public GameObject   _nullExpToNext;
    public GameObject   _nullHelperItem;
    public GameObject   _nullHelperWindow;

    public UILabel _experience;
    public UILabel _expToNext;
    public UILabel _getGold;
    public UILabel _currentGold;
    public UILabel _treasureGold;

    public UIFilledSprite _gageSprite;

    public Animation[] _LogoAnimation;
    /// <summary>
    /// Slots 0, 1 and 2 of the four bonus arrays belong to the t, d and s flags of the earnings
    /// bonus, in that order.
    /// </summary>
    public GameObject[] _bonusObjectOn;		//ON状態
    public GameObject[] _bonusObjectOff;	//OFF状態
    public UISprite[]   _bonusTitle;		//ボーナスタイトル
    public UITweener[]  _bonusTweener;
    public UILabel      _bonusUpText;
    public GameObject   _bonusUpObject;
    public Transform    _helperRing;

    /// <summary>
    /// Update has no handler for LvUpMessage, PointMessage, Done or Max, so nothing runs per frame
    /// in those states. Max is the idle state set in Awake until SetResult starts the sequence, and
    /// LvUpMessage waits for a dialog callback.
    /// </summary>
    private enum ResultDispState
    {
        WinLogo,
        ExpChara,
        LvUpChara,
        ReqFriendPre,
        ReqFriend,
        ResultLogo,
        ExpUser,
        BonusUser,
        GoldUser,
        LvUpUser,
        LvUpMessage,
        PointUser,
        PointMessage,
        LoadTreasure,
        OpenTreasure,
        GoldTreasure,
        Done,
        Max
    }

    /// <summary>
    /// Set only by SetResult. Every phase reads it, which is why the state stays at Max until
    /// SetResult has stored it.
    /// </summary>
    private daBattleEarning _battleEarnings = null;
    private bool            _isTimeUp       = false;
    /// <summary>
    /// True when account experience, net gold or points went up. It decides whether the friend
    /// phase leads to the result logo or goes straight to the treasure boxes.
    /// </summary>
    private bool            _enableResultSeq = false;

    private ResultDispState _state;
    /// <summary>
    /// A single countdown in seconds, reused by every phase for its minimum display time. The Skip
    /// methods shorten a phase by zeroing it.
    /// </summary>
    private float _counter;
    /// <summary>
    /// Sub-step of the bonus phase, running from 0 to 6.
    /// </summary>
    private int   _step;

    /// <summary>
    /// The experience values hold level plus fractional progress, so 4.75 means level 4 at 75
    /// percent; the gauge shows only the fractional part.
    /// </summary>
    private float _curExpRate;
    private float _tgtExpRate;
    private float _expAddSpeed;

    /// <summary>
    /// _curGold is the counted total on display and _tgtGold is where the count stops. _addGold is
    /// the gained amount shown in the bonus phase.
    /// </summary>
    private int _curGold;
    private int _tgtGold;
    private int _addGold;
    /// <summary>
    /// Number of the three bonus checks that passed; it sets the percentage label in bonus step 3.
    /// </summary>
    private int _bonus_cnt = 0;
    private float _goldAddSpeed;

    /// <summary>
    /// While true, the friend phase waits in ReqFriendPre. SetStartReqFriend clears it.
    /// </summary>
    private bool _pauseReqFriend = false;

    private int _pointsGained = 0;

    private bool _colosseum = false;

    /// <summary>
    /// Index of the next entry in the earnings chara array that ExecLvUpChara will look at.
    /// </summary>
    private int _lvUpCharaCnt;
    private PanelLvUpChara      _lvUpChara;
    private PanelCommonDialog   _cmnDialog;
    private HelperInfoItem      _helperItem;
    private PanelLvUpUser       _lvUpUser;
    private PanelPointsGain     _pgained;

    private ItemTreasureBox[]   _treasure;

    private static System.Action<DP_RESULT> acl = null;

    /// <summary>
    /// _bgColor dims the ground. _charaColor is passed as the character tint while the helper is
    /// shown for the friend request, and white is passed to restore it.
    /// </summary>
    private Color _bgColor = new Color(0.2f, 0.2f, 0.2f, 1.0f);
    private Color _charaColor = new Color(0.4f, 0.4f, 0.4f, 1.0f);

    private void Awake()
    {
        if (this._nullWinPlate.Length == 0)	// the prefab's logo plates (en, fr), result panels and the three bonus marks
        {
            // Creates empty child objects so that the later indexing by language and by bonus slot
            // still finds objects when the inspector arrays are empty.
            GameObject g = gameObject;
            this._nullWinPlate = new GameObject[] { NGUITools.AddChild(g), NGUITools.AddChild(g) };
            this._nullResultPanel = new GameObject[] { NGUITools.AddChild(g), NGUITools.AddChild(g) };
            this._LogoAnimation = new Animation[] { NGUITools.AddChild<Animation>(g), NGUITools.AddChild<Animation>(g) };
            this._bonusObjectOn = new GameObject[] { NGUITools.AddChild(g), NGUITools.AddChild(g), NGUITools.AddChild(g) };
            this._bonusObjectOff = new GameObject[] { NGUITools.AddChild(g), NGUITools.AddChild(g), NGUITools.AddChild(g) };
            this._bonusTitle = new UISprite[] { NGUITools.AddChild<UISprite>(g), NGUITools.AddChild<UISprite>(g), NGUITools.AddChild<UISprite>(g) };
            this._bonusTweener = new UITweener[] { NGUITools.AddChild<TweenScale>(g), NGUITools.AddChild<TweenScale>(g), NGUITools.AddChild<TweenScale>(g) };
        }
        for (int i = 0; i < this._nullWinPlate.Length; i++)
        {
            this._nullWinPlate[i].SetActive(false);
        }
        this._nullHelperPlate.SetActive(false);
        this._nullResultPlate.SetActive(false);
        this._nullResultPanel[0].SetActive(false);
        this._nullResultPanel[1].SetActive(false);

        // Max keeps both Update and taps idle until SetResult runs.
        this._state     = ResultDispState.Max;
        this._counter   = 0.0f;
        this._bonus_cnt = 0;

        this._pauseReqFriend = false;
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means taps reach the Skip methods only
        // while this panel is active.
        FingerGestures.OnFingerTap += OnFingerTap;
    }

    private void OnDisable()
    {
        FingerGestures.OnFingerTap -= OnFingerTap;
    }

    private void OnDestroy()
    {
        this._battleEarnings = null;
    }

    private void Update()
    {
        // Init methods change _state in the middle of an Exec call, so a new phase's Exec first
        // runs on the next frame.
        switch (this._state)
        {
        case ResultDispState.WinLogo:       ExecWinLogo();      break;
        case ResultDispState.ExpChara:      ExecExpChara();     break;
        case ResultDispState.LvUpChara:     ExecLvUpChara();    break;
        case ResultDispState.ReqFriend:     ExecReqFriend();    break;
        case ResultDispState.ReqFriendPre:  ExecReqFriendPre(); break;
        case ResultDispState.ResultLogo:    ExecResultLogo();   break;
        case ResultDispState.ExpUser:       ExecExpUser();      break;
        case ResultDispState.BonusUser:     ExecBonusUser();    break;
        case ResultDispState.GoldUser:      ExecGoldUser();     break;
        case ResultDispState.LvUpUser:      ExecLvUpUser();     break;
        case ResultDispState.PointUser:     ExecPointUser();    break;
        case ResultDispState.LoadTreasure:  ExecLoadTreasure(); break;
        case ResultDispState.OpenTreasure:  ExecOpenTreasure(); break;
        case ResultDispState.GoldTreasure:  ExecGoldTreasure(); break;
        }
    }

    private void OnFingerTap(int fingerIndex, Vector2 fingerPos)
    {
        // Taps are ignored in the friend request, level-up panel, points, treasure loading and
        // message states; their own dialogs or panels decide when they end.
        switch (this._state)
        {
        case ResultDispState.WinLogo:       SkipWinLogo();      break;
        case ResultDispState.ExpChara:      SkipExpChara();     break;
        case ResultDispState.LvUpChara:     SkipLvUpChara();    break;
        case ResultDispState.ResultLogo:    SkipResultLogo();   break;
        case ResultDispState.ExpUser:       SkipExpUser();      break;
        case ResultDispState.BonusUser:     SkipBonusUser();    break;
        case ResultDispState.GoldUser:      SkipGoldUser();     break;
        case ResultDispState.OpenTreasure:  SkipOpenTreasure(); break;
        case ResultDispState.GoldTreasure:  SkipGoldTreasure(); break;
        }
    }

    private void UpdateHelperRing()
    {
        // Projects a point one unit above the helper's body into GUI space and zeroes z, so the
        // ring stays on the UI plane; it is called each frame during both friend phases.
        Vector3 pos = BattleManager.Get().FindHelper()._bodyTransform.position;
        pos.y += 1.0f;
        Vector3 guiPos = CameraManager.Get().GetPositionWorldToGui(pos);
        guiPos.z = 0.0f;
        this._helperRing.transform.position = guiPos;
    }

    // =================================================
    // バトル勝利ロゴ演出
    // =================================================
    private void InitWinLogo()
    {
        // Sets the ground back to normal colours with a white character tint before anything is
        // shown.
        GroundManager.Get().SetColorMode (GroundManager.eBgColorMode.Normal, _bgColor, Color.white, 0.0f, null);
        // On a time-up result there is no win logo, and the sequence goes straight to the friend
        // request check.
        if (this._isTimeUp)
        {
            InitReqFriendPre();
        }
        else
        {
            this._nullWinPlate[(int)Text.Language].SetActive(true);
            if ((int)Text.Language == (int)Language.ENGLISH)
            {
                this._LogoAnimation[0].Play("Result_LogoWin_In");
            }
            else if (Text.Language == Language.FRENCH)
            {
                this._LogoAnimation[1].Play("fr_Result_LogoWin_In");
            }
            this._state   = ResultDispState.WinLogo;
            // The logo phase lasts at least three seconds, and ExecWinLogo also waits for the logo
            // animation to stop.
            this._counter = 3.0f;
        }
        // Outside the tutorial, a win in which AchievementManager recorded no damage taken
        // completes achievement_14.
        if (TutorialManager.IsTutorial() == false && AchievementManager.DmgTaken == false)
        {
            AchievementManager.UpdateAchievementProgress(AchievementManager.AchievementTag.achievement_14, 100.0f);
        }
    }

    private bool isAnimationPlaying() {
        // Returns true if any non-null logo animation is playing, whatever the language.
        for (int i = 0; i < _LogoAnimation.Length; ++i) {
            if (_LogoAnimation[i] != null && _LogoAnimation[i].isPlaying) {
                return true;
            }
        }
        return false;
    }

    private void ExecWinLogo()
    {
        this._counter -= Time.deltaTime;
        // Both the timer and the animation must be finished. A tap meets both by zeroing the timer
        // and jumping the animation to its end.
        if (!isAnimationPlaying() && this._counter <= 0.0f)
        {
            // Characters that gained no experience skip the experience and level-up phases.
            if (this._battleEarnings.chara_exp > 0)
            {
                InitExpChara();
            }
            else
            {
                InitReqFriendPre();
            }
            // Optional recording stops only when the player's option flag is set, while the
            // ReplayKit recording is stopped every time.
            if (DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_KAMCORD))
                KamcordManager.mgr.StopRecording();
            ReplayKit.rkMgr.StopRecording();
        }
    }

    private void SkipWinLogo()
    {
        AnimationState anim = null;
        if (Text.Language == Language.ENGLISH)
        {
            anim = this._LogoAnimation[0]["Result_LogoWin_In"];
        }
        else if (Text.Language == Language.FRENCH)
        {
            anim = this._LogoAnimation[1]["fr_Result_LogoWin_In"];
        }
        // Setting the time to the clip length and calling Sample applies the final pose at once;
        // ExecWinLogo then runs with the counter at zero so the phase can move on.
        anim.time = anim.length;
        this._LogoAnimation[(int)Text.Language].Sample();
        this._counter = 0.0f;
        ExecWinLogo();
    }

    // =================================================
    // Charaフェイズ
    // =================================================
    private void InitExpChara()
    {
        // Hands the earnings to PlayerManager to apply character experience, then holds the phase
        // for two seconds with a growth sound.
        PlayerManager.Get().SetExperience(this._battleEarnings);
        this._state   = ResultDispState.ExpChara;
        this._counter = 2.0f;
        SoundManager.GetSePlayer().PlaySE("SE_GROWUP_01");
    }

    private void ExecExpChara()
    {
        this._counter -= Time.deltaTime;
        if (this._counter <= 0.0f)
        {
            if (this._cmnDialog != null)
            {
                this._cmnDialog.Dismiss();
            }
            InitLvUpChara();
        }
    }

    private void SkipExpChara()
    {
        this._counter = 0.0f;
        ExecExpChara();
    }

    // =================================================
    // Charaレベルアップ演出
    // =================================================
    private void InitLvUpChara()
    {
        // Plays the logo's exit clip. ExecLvUpChara does nothing until that clip has stopped.
        this._nullWinPlate[(int)Text.Language].SetActive(true);
        if ((int)Text.Language == (int)Language.ENGLISH)
        {
            this._LogoAnimation[0].Play("Result_LogoWin_Out");
        }
        else if (Text.Language == Language.FRENCH)
        {
            this._LogoAnimation[1].Play("fr_Result_LogoWin_Out");
        }
        this._state   = ResultDispState.LvUpChara;
        this._counter = 2.0f;
        // Restarts the walk over the chara array at its first entry.
        this._lvUpCharaCnt = 0;
    }

    private void ExecLvUpChara()
    {
        if (this.isAnimationPlaying()) {
            return;
        }

        // Deals with one character per frame and waits while a level-up panel is open. For
        // example, if only the second of three characters changed level, frame one moves past
        // index 0, frame two opens a panel and moves the index to 2, the panel is destroyed once
        // it reports done, and the next pass moves past index 2 before going to the friend request
        // check.
        if (this._lvUpChara == null)
        {
            if ( this._battleEarnings.chara != null && this._battleEarnings.chara.Length > this._lvUpCharaCnt )
            {
                CharaResultInfo charaPlayerInfo = this._battleEarnings.chara[this._lvUpCharaCnt];
                // A panel is shown when either the level or the level cap changed; other entries
                // only advance the index.
                if (charaPlayerInfo.prev.lv != charaPlayerInfo.now.lv
                 || charaPlayerInfo.prev.maxlv != charaPlayerInfo.now.maxlv)
                {
                    GameObject levelupChara = NGUITools.AddChild(
                        this.gameObject, Resources.Load("2D/Prefab/Common/Panel_LvUpChara") as GameObject);
                    this._lvUpChara = levelupChara.GetComponent<PanelLvUpChara>();
                    this._lvUpChara.SetLevelUpInfo( this._battleEarnings.chara[this._lvUpCharaCnt] );
                }
                this._lvUpCharaCnt++;
            }
            else
            {
                // Reached when the array is null or fully walked.
                InitReqFriendPre();
            }
        }
        else
        {
            if (this._lvUpChara.IsDone())
            {
                GameObject.Destroy(this._lvUpChara.gameObject);
                this._lvUpChara = null;
            }
        }
    }

    private void SkipLvUpChara()
    {
        // Only the exit clip of the logo is fast-forwarded; open level-up panels are not skipped
        // here.
        if (this.isAnimationPlaying())
        {
            AnimationState anim = null;
            if (Text.Language == Language.ENGLISH)
            {
                anim = this._LogoAnimation[0]["Result_LogoWin_Out"];
            }
            else if (Text.Language == Language.FRENCH)
            {
                anim = this._LogoAnimation[1]["fr_Result_LogoWin_Out"];
            }
            anim.time = anim.length;
            this._LogoAnimation[(int)Text.Language].Sample();
        }
    }

    // =================================================
    // フレンド申請演出(Pre)
    // =================================================
    private void InitReqFriendPre()
    {
        // Hides the win plate. Each branch below chooses the next phase, so every path out of the
        // character phases goes through here.
        this._nullWinPlate[(int)Text.Language].SetActive(false);
        // The friend offer is shown only when a helper was picked, is not a friend yet, the friend
        // list has room and the battle was not against NPCs.
        if (DataManager.battle.selectedHelper != null && DataManager.battle.selectedHelper.isFriend == false &&
            (DataManager.user.player.friendCnt < DataManager.user.player.friendMax) && (BattleManager.Get().isNPCBattle==false))
        {
            this._nullHelperPlate.SetActive(true);

            GameObject item = NGUITools.AddChild(
                this._nullHelperItem, Resources.Load("2D/Prefab/Map/HelperInfoItem") as GameObject);
            this._helperItem = item.GetComponent<HelperInfoItem>();
            // The final argument turns on the item's button.
            this._helperItem.InitHelperItem(this.gameObject,  DataManager.battle.selectedHelper, /* button */ true);

            // Tints the characters with _charaColor while the helper is being highlighted.
            GroundManager.Get().SetColorMode (GroundManager.eBgColorMode.Normal, _bgColor, _charaColor,
                                              0.0f, BattleManager.Get().FindHelper());

            // BattleManager decides whether the offer must wait; if so, SetStartReqFriend later
            // clears the pause.
            this._pauseReqFriend = BattleManager.Get().IsWaitReqFriend();
            this._state = ResultDispState.ReqFriendPre;
        }
        else
        {
            if (!this._enableResultSeq)
            {
                // The same branching as at the end of OnReqFriend: with nothing to tally, the
                // sequence goes straight to the treasure boxes.
                InitOpenTreasure();
            }
            else
            {
                InitResultLogo();
            }
        }
    }

    private void ExecReqFriendPre()
    {
        // Stays in this state until the pause is cleared, and keeps the helper ring in place
        // meanwhile.
        if (!this._pauseReqFriend)
        {
            InitReqFriend();
        }
        UpdateHelperRing();
    }

    // =================================================
    // フレンド申請演出
    // =================================================
    private void InitReqFriend()
    {
        // Builds the offer dialog under the helper window, 100 units below centre. It calls
        // OnReqFriend by name with the label of the button that was pressed.
        GameObject obj = NGUITools.AddChild(this._nullHelperWindow,
                                            Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
        obj.transform.localPosition = new Vector3(0.0f, -100.0f, 0.0f);
        this._cmnDialog = obj.GetComponent<PanelCommonDialog>();
        this._cmnDialog.SetCommonDialog(
            this.gameObject, "OnReqFriend", PanelCommonDialog.TitleType.TextOnly,
            Text.Get("PanelResultWin_362"), Text.Get("PanelResultWin_363"), true, true
        );
        this._cmnDialog.SetOKButtonTxt(Text.Get("PanelBattleGUI_345"));
        this._cmnDialog.SetCancelButtonTxt(Text.Get("PanelBattleGUI_346"));
        // No fade background, so the highlighted helper stays visible behind the dialog.
        this._cmnDialog.EnableFadeBG(false);

        this._state = ResultDispState.ReqFriend;
    }

    private void ExecReqFriend()
    {
        UpdateHelperRing();
    }

    private void OnReqFriend(string msg)
    {
        // The pressed button is identified by comparing its label with the localized OK text set
        // in InitReqFriend.
        if (msg == Text.Get("PanelBattleGUI_345"))
        {
            SequenceManager.ShowProgressIconNonBlock(true);
            SoundManager.GetSePlayer().PlaySE("SE_FIX");
            // The request is sent asynchronously and its callback only hides the progress icon, so
            // the sequence continues without waiting for the reply.
            DataManager.accessor.friendOfferAfterBattle(new System.Action<DP_RESULT>(
                    (DP_RESULT result) => {
                        SequenceManager.ShowProgressIconNonBlock(false);
                    }), DataManager.battle.selectedHelper.uid
                    );
        }
        else
        {
            SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
        }
        // Tears down the dialog and helper item and sets the character tint back to white before
        // choosing the next phase.
        this._cmnDialog.Dismiss();
        GameObject.Destroy(this._helperItem.gameObject);
        GroundManager.Get().SetColorMode (GroundManager.eBgColorMode.Normal, _bgColor, Color.white,
                                          0.0f, BattleManager.Get().FindHelper());
        if (!this._enableResultSeq)
        {
            InitOpenTreasure();
        }
        else
        {
            InitResultLogo();
        }
    }

    // =================================================
    // リザルトロゴ演出
    // =================================================
    private void InitResultLogo()
    {
        // Swaps the helper plate for the result plate; ExecResultLogo waits for the result plate's
        // animation to stop.
        this._nullHelperPlate.SetActive(false);
        this._nullResultPlate.SetActive(true);

        this._state = ResultDispState.ResultLogo;
    }

    private void ExecResultLogo()
    {
        if (!this._nullResultPlate.animation.isPlaying)
        {
            // When points were gained, the sequence goes straight to the points phase and skips
            // the experience, bonus and gold phases.
            if (this._pointsGained > 0)
            {
                InitPointUser();
            }
            else
            {
                InitExpUser();
            }
        }
    }

    private void SkipResultLogo()
    {
        // Jumps the result logo clip to its end and samples it, so the next check sees it as
        // finished.
        AnimationState anim = this._nullResultPlate.animation["Result_LogoResult00"];
        anim.time = anim.length;
        this._nullResultPlate.animation.Sample();
        this._counter = 0.0f;
        ExecResultLogo();
    }

    // =================================================
    // Userフェイズ
    // =================================================
    private void InitExpUser()
    {
        // Shows result panel 0 with the bonus-up banner and the experience-to-next label hidden;
        // the label appears once the gauge has filled.
        this._nullResultPanel[0].SetActive(true);
        this._bonusUpObject.SetActive(false);
        this._nullExpToNext.SetActive(false);
        this._state   = ResultDispState.ExpUser;
        this._counter = 0.5f;

        // For example, a previous level of 4 at rate 0.75 and a current level of 5 at rate 0.25
        // give 4.75 and 5.25. The speed is then 0.5 per second, so the fill takes one second.
        this._curExpRate = this._battleEarnings.prevExpRate + this._battleEarnings.prevLv;
        this._tgtExpRate = this._battleEarnings.nowExpRate  + this._battleEarnings.nowLv;
        this._expAddSpeed = (this._tgtExpRate - this._curExpRate) / 1.0f;
        this._experience.text = Text.Get("PanelResultWin_364") + this._battleEarnings.exp;
        // Shows only the fractional part, so the gauge wraps back to empty each time it crosses a
        // whole level.
        this._gageSprite.fillAmount = this._curExpRate - (int)this._curExpRate;
        if (this._curExpRate < this._tgtExpRate)
        {
            // A looping sound that plays while the gauge moves; it is stopped when the gauge
            // reaches its target.
            SoundManager.GetSePlayer().PlaySE("SE_EXP_UP", 1.0f, true);
        }

        // A negative experience-to-next value is shown as MAX.
        if(this._battleEarnings.expToNext < 0)
        {
            this._expToNext.text = "[FFFF00]MAX[-]";
        }
        else
        {
            // The {0,5} format pads the number on the left to five characters.
            this._expToNext.text = Text.Get("PanelResultWin_365") + string.Format("{0,5}",this._battleEarnings.expToNext);
        }

        this._curGold =  this._battleEarnings.prevMoney;
        this._tgtGold =  this._battleEarnings.nowMoney;
        // For example, previous money of 1,000, current money of 1,500, bonus gold of 200 and one
        // id-10 item entry with val 100 leave a target of 1,200, so the gained amount shown is
        // 200. The bonus is added back in bonus step 3.
        this._tgtGold -= this._battleEarnings.bonus_gold;	//ボーナス分以外で獲得した金額を表示
        // カギ箱の状態がTreasureKind.itemで、カギならば、加算している圧を
        // 控除しておく
        if (this._battleEarnings.treasure != null)
        {
            for (int i = 0; i < this._battleEarnings.treasure.Length; ++i)
            {
                if(this._battleEarnings.treasure[i].type == TreasureKind.item &&
                   this._battleEarnings.treasure[i].id == 10)
                {
                	this._tgtGold -= this._battleEarnings.treasure[i].val;
                }
            }
        }
        this._addGold  = this._tgtGold - this._curGold;
        this._getGold.text     = Text.Get("PanelResultWin_366") + this._addGold.ToString("#,0") + "G";
        this._currentGold.text = this._curGold.ToString("#,0")  + "G";
    }

    private void ExecExpUser()
    {
        if (this._curExpRate < this._tgtExpRate)
        {
            //経験値ゲージのレベルアップ中
            float deltatime = Time.deltaTime;
            // The increment grows with frame time, so the fill takes about one second whatever the
            // frame rate.
            float gage = this._expAddSpeed * deltatime;
            float lastRate = this._curExpRate;
            this._curExpRate += gage;

            // Snaps to the target once it is reached, or when a non-zero frame added nothing
            // measurable. This stops the gauge from stalling when the increment is too small to
            // change the float.
            if(this._curExpRate >= this._tgtExpRate || ((Mathf.Abs(deltatime) > float.Epsilon) && ((Mathf.Abs(gage) < float.Epsilon) || lastRate == this._curExpRate)))
            {
                this._curExpRate = this._tgtExpRate;
                this._counter    = 1.0f;
                SoundManager.GetSePlayer().Stop("SE_EXP_UP");
            }
            this._gageSprite.fillAmount = this._curExpRate - (int)this._curExpRate;
        }
        else
        {
            // After the gauge is full, the experience-to-next label appears and the one-second
            // counter set at the snap runs down before the bonus phase.
            this._nullExpToNext.SetActive(true);
            this._counter -= Time.deltaTime;
            if (this._counter <= 0.0f)
            {
                InitBonusUser();
            }
        }
    }

    private void SkipExpUser()
    {
        // The first tap completes the gauge; a second tap ends the one-second hold.
        if (this._curExpRate < this._tgtExpRate)
        {
            this._curExpRate = this._tgtExpRate;
            this._counter    = 1.0f;
            SoundManager.GetSePlayer().Stop("SE_EXP_UP");
            this._gageSprite.fillAmount = this._curExpRate - (int)this._curExpRate;
        }
        else
        {
            this._counter = 0.0f;
        }
    }

    // =================================================
    // Bonusフェイズ
    // =================================================
    private void InitBonusUser()
    {
        // A counter of zero lets step 0 run on the next frame.
        this._state   = ResultDispState.BonusUser;
        this._counter = 0.0f;
        this._step    = 0;
    }

    private void ExecBonusUser()
    {
        // The counter is the pause between bonus steps; a step runs only once it has reached zero.
        if(this._counter > 0.0f)
        {
            this._counter -= Time.deltaTime;
        }
        else
        {
            switch (this._step)
            {
            case 0: //T
                //オブジェクト切り替え
                if(this._battleEarnings.bonus.t){	//判定成功
                    // A passed check lights its mark, whitens its title, starts its tween and
                    // counts toward _bonus_cnt. A failed check shows the off mark with a grey
                    // title.
                    this._bonusObjectOn[0].SetActive(true);
                    this._bonusObjectOff[0].SetActive(false);
                    this._bonusTitle[0].color = Color.white;
                    this._bonusTweener[0].enabled = true;	//時間差でコール
                    SoundManager.GetSePlayer().PlaySE("SE_RESULT_BONUS");
                    _bonus_cnt++;
                }else{	//判定失敗
                    this._bonusObjectOn[0].SetActive(false);
                    this._bonusObjectOff[0].SetActive(true);
                    this._bonusTitle[0].color = Color.gray;
                }
                this._counter = 0.3f;	//ここのタイミングでボーナス獲得ゲージアップ
                this._step++;
                break;
            case 1: //D
                //オブジェクト切り替え
                if(this._battleEarnings.bonus.d){	//判定成功
                    this._bonusObjectOn[1].SetActive(true);
                    this._bonusObjectOff[1].SetActive(false);
                    this._bonusTitle[1].color = Color.white;
                    this._bonusTweener[1].enabled = true;	//時間差でコール
                    SoundManager.GetSePlayer().PlaySE("SE_RESULT_BONUS");
                    _bonus_cnt++;
                }else{	//判定失敗
                    this._bonusObjectOn[1].SetActive(false);
                    this._bonusObjectOff[1].SetActive(true);
                    this._bonusTitle[1].color = Color.gray;
                }
                this._counter = 0.3f;	//ここのタイミングでボーナス獲得ゲージアップ
                this._step++;
                break;
            case 2: //S
                //オブジェクト切り替え
                if(this._battleEarnings.bonus.s){	//判定成功
                    this._bonusObjectOn[2].SetActive(true);
                    this._bonusObjectOff[2].SetActive(false);
                    this._bonusTitle[2].color = Color.white;
                    this._bonusTweener[2].enabled = true;	//時間差でコール
                    SoundManager.GetSePlayer().PlaySE("SE_RESULT_BONUS");
                    _bonus_cnt++;
                }else{	//判定失敗
                    this._bonusObjectOn[2].SetActive(false);
                    this._bonusObjectOff[2].SetActive(true);
                    this._bonusTitle[2].color = Color.gray;
                }
                this._counter = 0.5f;	//ここのタイミングでボーナス獲得ゲージアップ
                this._step++;
                // Outside the tutorial, passing all three checks completes achievement_33.
                if(TutorialManager.IsTutorial() == false && this._battleEarnings.bonus.t && this._battleEarnings.bonus.d && this._battleEarnings.bonus.s)
                {
                    AchievementManager.UpdateAchievementProgress(AchievementManager.AchievementTag.achievement_33, 100.0f);
                }
                break;
            case 3: //G
                // Adds back the bonus gold that InitExpUser subtracted from the target, and sets
                // the count-up speed to the whole bonus per second.
                this._tgtGold += this._battleEarnings.bonus_gold;
                this._goldAddSpeed = this._battleEarnings.bonus_gold / 1.0f;
                // The percentage banner and count-up happen only when there is bonus gold and a
                // positive base gain; otherwise the sequence jumps to step 6 with the gained
                // figure unchanged.
                if(this._battleEarnings.bonus_gold > 0 && 0 < this._addGold)
                {
                    // Each passed check is worth 30 percent, and all three add 10 more: one pass
                    // gives 30, two give 60 and three give 100.
                    int percent = 30 * _bonus_cnt + (_bonus_cnt == 3 ? 10 : 0);
                    _bonusUpText.text = Text.Get("ResultWin_PercentUp").Replace("<percentage>", percent.ToString());
                    _bonusUpObject.SetActive(true);
                    SoundManager.GetSePlayer().PlaySE("SE_RESULT_BONUS_PERCENT");
                    this._counter = 0.5f;
                    this._step++;
                }
                else
                {
                    this._counter = 0.0f;
                    this._step = 6;
                }
                break;
            case 4:
                // Starts the looping coin sound one step before counting, after the banner's
                // half-second pause.
                SoundManager.GetSePlayer().PlaySE("SE_MONEY_COUNT", 1.0f, true);
                ++this._step;
                break;
            case 5:
                // Adds at least 1 per frame, so even a tiny speed finishes; the value is clamped
                // to the full gain. With a bonus of 200 at 60 frames per second this adds 3 per
                // frame, reaching the total in about 67 frames.
                this._addGold += Mathf.Max(1, (int)(this._goldAddSpeed * Time.deltaTime));
                if (this._addGold >= this._tgtGold - this._curGold)
                {
                    this._addGold = this._tgtGold - this._curGold;
                    SoundManager.GetSePlayer().Stop("SE_MONEY_COUNT");
                    this._counter = 1.0f;
                    ++this._step;
                }
                this._getGold.text = Text.Get("PanelResultWin_366") + this._addGold.ToString("#,0") + "G";
                break;
            case 6:
                // Sets the speed so that the current-gold count-up in InitGoldUser covers the
                // whole gain in about one second.
                this._goldAddSpeed = (this._tgtGold - this._curGold) / 1.0f;
                InitGoldUser();
                break;
            }
        }
    }

    private void SkipBonusUser()
    {
        // Zeroes the step pause and, while step 5 is counting, completes the gained figure at
        // once.
        this._counter = 0.0f;
        if(this._step == 5 && this._addGold < this._tgtGold - this._curGold)
        {
            this._addGold = this._tgtGold - this._curGold;
        }
    }

    // =================================================
    // Goldフェイズ
    // =================================================
    private void InitGoldUser()
    {
        // The gold phase counts _curGold up to _tgtGold, then holds for one second. The coin sound
        // plays only when there is something to count.
        this._state   = ResultDispState.GoldUser;
        this._counter = 1.0f;
        if (this._curGold < this._tgtGold) {
            SoundManager.GetSePlayer().PlaySE("SE_MONEY_COUNT", 1.0f, true);
        }
    }

    private void ExecGoldUser()
    {
        //ボーナス獲得情報取得を完了した場合、tgedGoldが増える
        if (this._curGold < this._tgtGold)
        {
            // At least 1 is added per frame, and the value is clamped to the target so it never
            // overshoots.
            this._curGold += Mathf.Max(1, (int)(this._goldAddSpeed * Time.deltaTime));
            if (this._curGold >= this._tgtGold)
            {
                this._curGold = this._tgtGold;
                this._counter = 1.0f;
                SoundManager.GetSePlayer().Stop("SE_MONEY_COUNT");
            }
            this._currentGold.text = this._curGold.ToString("#,0") + "G";
        }
        else
        {
            this._counter -= Time.deltaTime;
            if (this._counter <= 0.0f)
            {
                InitLvUpUser();
            }
        }
    }

    private void SkipGoldUser()
    {
        // The first tap completes the count; a second tap ends the one-second hold.
        if (this._curGold < this._tgtGold)
        {
            this._curGold = this._tgtGold;
            this._counter = 1.0f;
            SoundManager.GetSePlayer().Stop("SE_MONEY_COUNT");
            this._currentGold.text = this._curGold.ToString("#,0")  + "G";
        }
        else
        {
            this._counter = 0.0f;
        }
    }

    // =================================================
    // Userレベルアップ演出
    // =================================================
    private void InitLvUpUser()
    {
        // The level-up panel is shown only when the account level changed; otherwise the sequence
        // goes straight on to the points check.
        if (this._battleEarnings.prevLv != this._battleEarnings.nowLv)
        {
            this._nullResultPlate.SetActive(false);
            this._nullResultPanel[0].SetActive(false);
            this._state = ResultDispState.LvUpUser;

            GameObject levelupUser = NGUITools.AddChild(
                this.gameObject, Resources.Load("2D/Prefab/Common/Panel_LvUpUser") as GameObject);
            this._lvUpUser = levelupUser.GetComponent<PanelLvUpUser>();
            this._lvUpUser.SetLevelUpInfo(this._battleEarnings);

            // Reaching level 10 or more completes achievement_2, and level 20 or more completes
            // achievement_3.
            if (this._battleEarnings.nowLv > 9)
            {
                AchievementManager.UpdateAchievementProgress(AchievementManager.AchievementTag.achievement_2, 100.0f);
            }
            if (this._battleEarnings.nowLv > 19)
            {
                AchievementManager.UpdateAchievementProgress(AchievementManager.AchievementTag.achievement_3, 100.0f);
            }
        }
        else
        {
            InitPointUser();
        }
    }

    private void ExecLvUpUser()
    {
        // Waits for the level-up panel. A pending rank-up reward message then gets a dialog whose
        // callback cleans up and opens the treasure boxes directly; without a message, the
        // sequence goes on to the points phase.
        if (this._lvUpUser.IsDone())
        {
            if (DataManager.user.player.rankup_reward_message != null)
            {
                if (_cmnDialog != null)
                {
                    // Dismisses any dialog still held before a new one takes the shared field.
                    _cmnDialog.Dismiss(true);
                }
                this._nullHelperPlate.SetActive(true);
                this._state = ResultDispState.LvUpMessage;

                GameObject messageDlg = NGUITools.AddChild(
                    this._nullHelperWindow, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
                messageDlg.transform.localPosition = new Vector3(0.0f, -100.0f, 0.0f);
                _cmnDialog = messageDlg.GetComponent<PanelCommonDialog>();
                _cmnDialog.SetCommonDialog(
                    (bool result) => {
                        _cmnDialog.Dismiss();
                        GameObject.Destroy(this._lvUpUser.gameObject);
                        this._lvUpUser = null;
                        // Clears the player's message so it is shown only once.
                        DataManager.user.player.rankup_reward_message = null;
                        InitOpenTreasure();
                    }, PanelCommonDialog.TitleType.None, string.Empty, DataManager.user.player.rankup_reward_message,
                    true, false
                );
            }
            else
            {
                GameObject.Destroy(this._lvUpUser.gameObject);
                this._lvUpUser = null;
                InitPointUser();
            }
        }
    }

    // =================================================
    // Pointsフェイズ
    // =================================================
    private void InitPointUser()
    {
        // The points panel is shown only when prevPts and nowPts differ, with _pointsGained
        // formatted into the localized message.
        if (this._battleEarnings.prevPts != this._battleEarnings.nowPts)
        {
            this._nullResultPlate.SetActive(false);
            this._nullResultPanel[0].SetActive(false);
            this._nullResultPanel[1].SetActive(false);
            this._state = ResultDispState.PointUser;

            string message = string.Format(Text.Get("Arena_Label34"), this._pointsGained);
            GameObject pointsGained = NGUITools.AddChild(
                this.gameObject, Resources.Load("2D/Prefab/Arena/Panel_PointsGain") as GameObject);
            this._pgained = pointsGained.GetComponent<PanelPointsGain>();
            this._pgained.Init(message);
        }
        else
        {
            InitOpenTreasure();
        }
    }

    private void ExecPointUser()
    {
        // Any dialog still held is dismissed while the points panel runs.
        if (this._cmnDialog != null)
        {
            this._cmnDialog.Dismiss(true);
        }
        // Waits for the points panel to report done, then destroys it and moves to the treasure
        // boxes.
        if (this._pgained.isDone())
        {
            GameObject.Destroy(this._pgained.gameObject);
            this._pgained = null;
            InitOpenTreasure();
        }
    }

    // =================================================
    // ドロップ(宝箱)フェイズ
    // =================================================
    private void InitOpenTreasure()
    {
        // 宝箱演出があるならば
        if (this._battleEarnings.treasure != null && 0 < this._battleEarnings.treasure.Length )
        {
            // Treasure entries are shown as boxes. With none, the rating popup or Done follows
            // instead.
            this._state = ResultDispState.OpenTreasure;

            this._nullResultPlate.SetActive(false);
            this._nullHelperPlate.SetActive(false);
            this._nullResultPanel[0].SetActive(false);

            // In colosseum mode, the treasure gold panel stays hidden.
            if (!this._colosseum) {
                this._nullResultPanel[1].SetActive(true);
            } else {
                this._nullResultPanel[1].SetActive(false);
            }
            // Both counters start from the final money, and id-10 entries are then subtracted from
            // the starting value so the later count-up adds them back.
            this._curGold = this._battleEarnings.nowMoney;
            this._tgtGold = this._curGold;

            int length = this._battleEarnings.treasure.Length;
            // 当たり判定作るのが面倒なので、縮小にて対応
            if (Utility.CheckForIPAD()) {
                if (length >= 4) {
                    Vector3 newScale = transform.localScale;
                    transform.localScale = newScale * 0.87f;
                }
            }

            // Boxes are spaced evenly around x = 0. Three boxes, 280 apart, sit at -280, 0 and
            // 280. Five boxes, 250 apart and at 0.8 scale, sit at -500, -250, 0, 250 and 500.
            float distance = length < 4 ? 280 : 250;
            float centering = (length - 1) * 0.5f * distance;
            Vector3 scale = length < 4 ? new Vector3(1.0f, 1.0f, 1.0f) : new Vector3(0.8f, 0.8f, 0.8f);

            bool waitLoad = false;
            this._treasure = new ItemTreasureBox[length];
            for (int i = 0; i < length; ++i)
            {
                GameObject obj = NGUITools.AddChild(
                    this.gameObject, Resources.Load("2D/Prefab/Common/Panel_TreasureBox") as GameObject);
                Transform trans = obj.transform;
                trans.localPosition = new Vector3(distance * i - centering, 70.0f, -10.0f);
                trans.localScale = scale;
                this._treasure[i] = obj.GetComponent<ItemTreasureBox>();
                // Gold is not expected as a treasure type here.
                DebugUtils.Assert(
                    this._battleEarnings.treasure[i].type != TreasureKind.gold,
                    "_battleEarnings.treasure[i].type != TreasureKind.gold");

                this._treasure[i].Initialize(this._battleEarnings.treasure[i]);

                // アイコンプリロード
                if(this._battleEarnings.treasure[i].id == 10)
                {
                    // For example, a final money of 1,500 with one id-10 entry of val 100 starts
                    // the display at 1,400 and counts up to 1,500 in the gold phase.
                    this._curGold -= this._battleEarnings.treasure[i].val;
                }
                else if (this._battleEarnings.treasure[i].isFragment == true)
                {
                    // Fragment entries need a card icon texture, which is requested from the asset
                    // bundle; any such request switches to LoadTreasure, which waits for the
                    // texture before the boxes open.
                    string bundleName, textureName;
                    ItemTreasureBox.GetIconName(this._battleEarnings.treasure[i], out bundleName, out textureName);
                    AssetBundleManager.Get().LoadRequest(
                        typeof(Texture2D), "Bundle/Card_Icon", bundleName
                    );
                    waitLoad = true;
                }
            }

            if (!waitLoad)
            {
                for (int i = 0; i < length; ++i)
                {
                    // Staggers the box animations by 0.15 seconds each, so the fourth box starts
                    // at 0.45 seconds.
                    this._treasure[i].StartAnimation(0.15f * i);
                }
                this._treasureGold.text = this._curGold.ToString("#,0") + "G";
                this._goldAddSpeed = (this._tgtGold - this._curGold) / 1.0f;
                this._counter = 1.0f;
            }
            else
            {
                this._state = ResultDispState.LoadTreasure;
            }
        }
        else
        {
            // Shows a store rating popup, which calls OnPopupClose on this object by name. Time
            // scale is held at zero until that callback sets Done. If no popup is shown, the
            // sequence ends at once.
            if ( Review.ShowRatingPopup("https://play.google.com/store/apps/details?id=com.example.battlegame", gameObject.name, "OnPopupClose") ) {
                // リソース読み込み中の可能性があるので、非同期読み込みが絶対に完了する様、
                // タイムスケールを0にしておく
                Time.timeScale = 0.0f;
            } else {
                this._state = ResultDispState.Done;
            }
        }
    }

    private void ExecLoadTreasure()
    {
        // Polls each frame. Every fragment's icon is fetched from the asset bundle manager and set
        // on its box when present, and the boxes start only when every fragment texture has been
        // found.
        bool loaded = true;
        int length = this._battleEarnings.treasure.Length;
        for (int i = 0; i < length; ++i)
        {
            if ( this._battleEarnings.treasure[i].isFragment )
            {
                string bundleName, textureName;
                ItemTreasureBox.GetIconName( this._battleEarnings.treasure[i], out bundleName, out textureName );
                Texture2D texture = AssetBundleManager.Get().GetObject(
                    typeof(Texture2D), bundleName, null) as Texture2D;
                if ( texture != null )
                {
                    this._treasure[i].SetFragmentTexture( texture );
                }
                else
                {
                    loaded = false;
                }
            }
        }

        if (loaded)
        {
            for (int i = 0; i < length; ++i)
            {
                this._treasure[i].StartAnimation(0.15f * i);
            }
            // Starts the boxes and the gold display exactly as InitOpenTreasure does when nothing
            // has to load.
            this._treasureGold.text = this._curGold.ToString("#,0") + "G";
            this._goldAddSpeed = (this._tgtGold - this._curGold) / 1.0f;
            this._counter = 1.0f;
            this._state = ResultDispState.OpenTreasure;
        }
    }

    private void ExecOpenTreasure()
    {
        bool loaded = true;
        // The boxes are destroyed only after every box reports its animation ended and the
        // one-second counter has run down.
        for (int i = 0; i < this._treasure.Length; ++i)
        {
            if (!this._treasure[i].IsAnimationEnd())
            {
                loaded = false;
            }
        }

        if (loaded)
        {
            this._counter -= Time.deltaTime;
            if (this._counter <= 0.0f)
            {
                for (int i = 0; i < this._treasure.Length; ++i)
                {
                    GameObject.Destroy(this._treasure[i].gameObject);
                    this._treasure[i] = null;
                }
                InitGoldTreasure();
            }
        }
    }

    private void SkipOpenTreasure()
    {
        // Each box that is still animating is told to skip to its end; finished boxes are left
        // alone.
        for(int i=0; i<this._treasure.Length; i++)
        {
            if (!this._treasure[i].IsAnimationEnd())
            {
                this._treasure[i].SkipAnimation();
            }
        }
    }

    // =================================================
    // ドロップ(Gold)フェイズ
    // =================================================
    private void InitGoldTreasure()
    {
        // Holds for one second after counting. The coin sound plays only when the id-10 entries
        // left a gap to count.
        this._state   = ResultDispState.GoldTreasure;
        this._counter = 1.0f;
        // 変化したときだけ再生
        if (this._curGold < this._tgtGold) {
            SoundManager.GetSePlayer().PlaySE("SE_MONEY_COUNT", 1.0f, true);
        }
    }

    private void ExecGoldTreasure()
    {
        if (this._curGold < this._tgtGold)
        {
            // At least 1 is added per frame, clamped at the target, with the treasure gold label
            // updated each frame.
            this._curGold += Mathf.Max(1, (int)(this._goldAddSpeed * Time.deltaTime));
            if (this._curGold >= this._tgtGold)
            {
                this._curGold = this._tgtGold;
                this._counter = 1.0f;
                SoundManager.GetSePlayer().Stop("SE_MONEY_COUNT");
            }
            this._treasureGold.text = this._curGold.ToString("#,0")  + "G";
        }
        else
        {
            this._counter -= Time.deltaTime;
            if (this._counter <= 0.0f)
            {
                // Ends like the no-treasure path: a rating popup pauses time until OnPopupClose
                // runs, and without one the state becomes Done.
                if ( Review.ShowRatingPopup(string.Format("https://play.google.com/store/apps/details?id={0}", "com.example.battlegame"), gameObject.name, "OnPopupClose") ) {
                    // リソース読み込み中の可能性があるので、非同期読み込みが絶対に完了する様、
                    // タイムスケールを0にしておく
                    Time.timeScale = 0.0f;
                } else {
                    this._state = ResultDispState.Done;
                }
            }
        }
    }

    private void SkipGoldTreasure()
    {
        // The first tap completes the count; a second tap ends the one-second hold.
        if (this._curGold < this._tgtGold)
        {
            this._curGold = this._tgtGold;
            this._counter = 1.0f;
            SoundManager.GetSePlayer().Stop("SE_MONEY_COUNT");
            this._treasureGold.text = this._curGold.ToString("#,0")  + "G";
        }
        else
        {
            this._counter = 0.0f;
        }
    }

    // =================================================
    // Externals
    // =================================================
    public void SetResult(daBattleEarning earning, bool timeup, bool colosseum = false)
    {
        // Entry point that starts the sequence; it must be given a non-null earnings record. The
        // colosseum flag is optional and defaults to false.
        this._battleEarnings = earning;
        this._colosseum      = colosseum;
        this._isTimeUp       = timeup;
        this._pointsGained   = this._battleEarnings.nowPts - this._battleEarnings.prevPts;
        // Net gold leaves out id-10 treasure entries. For example, if the 100 gained came entirely
        // from one such entry with val 100, the net gain is 0, so with no experience and no points
        // the tally phases are skipped.
        int goldgained = this._battleEarnings.nowMoney
                         - this._battleEarnings.prevMoney;
        // 攻撃魔法カギを所有していれば、あらかじめ加算している差を
        // 控除しておく事。
        if (this._battleEarnings.treasure != null)
        {
            for (int i = 0; i < this._battleEarnings.treasure.Length; ++i)
            {
                if(this._battleEarnings.treasure[i].type == TreasureKind.item &&
                   this._battleEarnings.treasure[i].id == 10)
                {
                    goldgained -= this._battleEarnings.treasure[i].val;
                }
            }
        }
        // Only account experience, net gold or points count here; character experience does not.
        if(this._battleEarnings.exp > 0 || goldgained > 0 || this._pointsGained > 0)
        {
            this._enableResultSeq = true;
        }
        InitWinLogo();
    }

    public bool IsDone()
    {
        // Polled by the owner of this panel each frame to learn when the whole sequence, including
        // any rating popup, has finished.
        return this._state == ResultDispState.Done;
    }

    public void SetStartReqFriend()
    {
        // Lets a waiting ReqFriendPre state open the friend dialog on its next frame.
        this._pauseReqFriend = false;
    }

    public void OnPopupClose(string param) {
        // Called by name from the rating popup. It restores normal time, which was set to zero
        // when the popup opened, and ends the sequence; the parameter is not used.
        Time.timeScale = 1.0f;
        this._state = ResultDispState.Done;
    }
}
