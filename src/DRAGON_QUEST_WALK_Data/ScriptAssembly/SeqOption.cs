/*
 * Runs the options screen, drawn as a book that shows either the option menu or a scenario panel.
 * Update is a state machine: each `_effectState` waits for a `PanelBook` animation to finish, then
 * builds or shows the next panel. Other screens set the static `_clearedScenario` or
 * `_skipScenario` through `SetQuestClearEffect` or `ShowSelectedQuest` before this scene loads,
 * and Start reads them to pick the opening path. Each is reset to Max once used. Finger gestures
 * add tap-to-finish-opening and a left-edge swipe that acts as Back. The Map button or Android
 * back leaves for the Map sequence, sometimes only after a cancel prompt.
 */
using System;
using UnityEngine;

public class SeqOption : MonoBehaviour
{
    /// <summary>
    /// Awake sets `_type` and `_effectState` to Max, and Update's switch has no Max case, so
    /// nothing moves until Start chooses a path.
    /// </summary>
    private void Awake()
    {
        this._panelOption = null;
        this._panelScenario = null;
        this._type = SeqOption.ContentsType.Max;
        this._effectState = SeqOption.EffectState.Max;
        this._flickBorderX = 0f;
        this._flickDelta = Vector2.zero;
        this._enableFlick = false;
        this._uiRoot.name = "UI_Root";	// the scene's UI root, as the scene named it
    }

    private void Start()
    {
        // The menu BGM is started only when no quest-clear effect is pending.
        if (SeqOption._clearedScenario == PanelScenario.ScenarioType.Max)
        {
            SoundManager.GetBgmPlayer().Play("BGM_MENU");
        }
        this.SetSideCover(false);
        this._nullBookContents.SetActive(false);
        this._selectedScenario = PanelScenario.ScenarioType.Max;
        // A pending clear effect opens on dark pages with both Back and Map hidden. Update's
        // Android-back check needs `_btnMap` active, so back is ignored during the effect, and
        // `_flickBorderX` stays 0 from Awake on this path.
        if (SeqOption._clearedScenario != PanelScenario.ScenarioType.Max)
        {
            this._panelBook.SetPageType(PanelBook.BookPageType.Dark);
            this.HideSequenceButtons(true);
            this._type = SeqOption.ContentsType.Scenario;
        }
        else
        {
            this._panelBook.SetPageType(PanelBook.BookPageType.White);
            this.HideSequenceButtons(false);
            this.HideBackButton(true);
            // The border is -80 in the root's local units turned into world x; with a root
            // `localScale.x` of 0.5 it is -40, and only drags starting left of that can flick.
            this._flickBorderX = -80f * this._uiRoot.localScale.x;
            if (SeqOption._skipScenario != PanelScenario.ScenarioType.Max)
            {
                this._type = SeqOption.ContentsType.Scenario;
            }
            else
            {
                this._type = SeqOption.ContentsType.Option;
            }
        }
        // Update then waits in CoverOpen until the book reports OpenLeftSide.
        this._panelBook.OpenBookCover();
        this._effectState = SeqOption.EffectState.CoverOpen;
    }

    private void OnEnable()
    {
        FingerGestures.OnFingerTap += new FingerGestures.FingerTapEventHandler(this.SeqOption_OnFingerTap);
        FingerGestures.OnFingerDragBegin += new FingerGestures.FingerDragBeginEventHandler(this.SeqOption_OnFingerDragBegin);
        FingerGestures.OnFingerDragMove += new FingerGestures.FingerDragMoveEventHandler(this.SeqOption_OnFingerDragMove);
    }

    private void OnDisable()
    {
        FingerGestures.OnFingerTap -= new FingerGestures.FingerTapEventHandler(this.SeqOption_OnFingerTap);
        FingerGestures.OnFingerDragBegin -= new FingerGestures.FingerDragBeginEventHandler(this.SeqOption_OnFingerDragBegin);
        FingerGestures.OnFingerDragMove -= new FingerGestures.FingerDragMoveEventHandler(this.SeqOption_OnFingerDragMove);
    }

    private void Update()
    {
        // Android back is honoured only when input isn't blocked, no loading transition is
        // running, no Panel_Web or Panel_Common object exists, and the Map button is visible.
        if (SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag() && SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max && GameObject.Find("Panel_Web") == null  && GameObject.Find("Panel_Common") == null && _btnMap.gameObject.activeSelf == true)
        {
            // Only an idle screen (Done, or Max before Start) with no scenario effect playing
            // leaves. `Map` gets null so it doesn't play the SE a second time.
            if (this._effectState == SeqOption.EffectState.Done || this._effectState == SeqOption.EffectState.Max)
            {
                bool flag = false;
                if (this._panelScenario != null && this._panelScenario.IsEffectPlaying())
                {
                    flag = true;
                }
                if (!flag)
                {
                    SoundManager.GetSePlayer().PlaySE("SE_FIX");
                    this.Map(null);
                    return;
                }
            }
        }
        // Option path: CoverOpen, then `SetOptionPanel`, BookOpen, PageFadeOut and Done. Scenario
        // path: CoverOpen, then FlipPage, where `SetScenarioPanel` picks the next state.
        // PageFadeIn has no case, so it parks Update until a callback moves the state on.
        switch (this._effectState)
        {
            case SeqOption.EffectState.CoverOpen:
                if (this._panelBook.GetBookState() == PanelBook.BookAnimState.OpenLeftSide)
                {
                    if (this._type == SeqOption.ContentsType.Option)
                    {
                        this.SetOptionPanel();
                        this._effectState = SeqOption.EffectState.BookOpen;
                    }
                    else
                    {
                        this._effectState = SeqOption.EffectState.FlipPage;
                    }
                }
                break;
            case SeqOption.EffectState.BookOpen:
                if (this._panelBook.GetBookState() == PanelBook.BookAnimState.BookOpen)
                {
                    if (this._type == SeqOption.ContentsType.Option)
                    {
                        this._panelOption.HideLeftPages(false);
                    }
                    else if (this._selectedScenario != PanelScenario.ScenarioType.Max)
                    {
                        this._panelScenario.HideLeftPages(false);
                    }
                    else
                    {
                        this._panelScenario.StartClearEffect();
                    }
                    this._panelBook.StartPageFadeOut(0.3f, 0f, -1f);
                    this._effectState = SeqOption.EffectState.PageFadeOut;
                }
                break;
            case SeqOption.EffectState.FlipPage:
            {
                PanelPageEffect.PageSide currentPageFlipSide = this._panelBook.GetCurrentPageFlipSide();
                // FlipPage calls the panel setters every frame until they change `_effectState`
                // themselves.
                if (this._panelBook.IsFadeDone(currentPageFlipSide) && this._panelBook.IsFlipDone())
                {
                    if (this._type == SeqOption.ContentsType.Option)
                    {
                        this.SetOptionPanel();
                    }
                    else
                    {
                        this.SetScenarioPanel();
                    }
                }
                break;
            }
            case SeqOption.EffectState.PageFadeOut:
                // Done needs both page sides to finish fading, not just one.
                if (this._panelBook.IsFadeDone(PanelPageEffect.PageSide.LeftSide) && this._panelBook.IsFadeDone(PanelPageEffect.PageSide.RightSide))
                {
                    this._effectState = SeqOption.EffectState.Done;
                }
                break;
        }
    }

    /// <summary>
    /// Back's active state also gates flick start, and Map's gates Android back.
    /// </summary>
    public void HideSequenceButtons(bool hide)
    {
        this._btnBack.gameObject.SetActive(!hide);
        this._btnMap.SetActive(!hide);
    }

    public void HideBackButton(bool hide)
    {
        this._btnBack.gameObject.SetActive(!hide);
    }

    /// <summary>
    /// Enabled-ness gates flick moves, while `HideBackButton` gates flick start.
    /// </summary>
    public void EnableBackButton(bool enable)
    {
        this._btnBack.isEnabled = enable;
    }

    public void SetSideCover(bool set)
    {
        for (int i = 0; i < this._sideCover.Length; i++)
        {
            this._sideCover[i].SetActive(set);
        }
    }

    /// <summary>
    /// Called before the Option scene loads; records the quest id on the matching panel and marks
    /// which scenario plays its clear effect. Types without a case change nothing.
    /// </summary>
    public static void SetQuestClearEffect(QuestType type, int targetQuestID)
    {
        switch (type)
        {
            case QuestType.Main:
                PanelMainStory._targetQuestID = targetQuestID;
                SeqOption._clearedScenario = PanelScenario.ScenarioType.MainStory;
                break;
            case QuestType.Side:
                PanelSideStory._targetQuestID = targetQuestID;
                SeqOption._clearedScenario = PanelScenario.ScenarioType.SideStory;
                break;
            case QuestType.Campaign:
                PanelCampaign._targetQuestID = targetQuestID;
                SeqOption._clearedScenario = PanelScenario.ScenarioType.Campaign;
                break;
        }
    }

    /// <summary>
    /// Inside the Option scene, the `SkipScenario` message reaches the live instance, found by the
    /// object name "SeqOption". Elsewhere, the scene change lets Start read `_skipScenario`. Event
    /// quests map to the chronicle and set an event id instead.
    /// </summary>
    public static void ShowSelectedQuest(QuestType type, int targetQuestID)
    {
        switch (type)
        {
            case QuestType.Main:
                PanelMainStory._targetQuestID = targetQuestID;
                SeqOption._skipScenario = PanelScenario.ScenarioType.MainStory;
                break;
            case QuestType.Side:
                PanelSideStory._targetQuestID = targetQuestID;
                SeqOption._skipScenario = PanelScenario.ScenarioType.SideStory;
                break;
            case QuestType.Campaign:
                PanelCampaign._targetQuestID = targetQuestID;
                SeqOption._skipScenario = PanelScenario.ScenarioType.Campaign;
                break;
            case QuestType.Event:
                PanelChronicle._targetEventID = targetQuestID;
                SeqOption._skipScenario = PanelScenario.ScenarioType.Chronicle;
                break;
        }
        if (Application.loadedLevelName == "Option")
        {
            GameObject gameObject = GameObject.Find("SeqOption");
            gameObject.SendMessage("SkipScenario");
        }
        else
        {
            SequenceManager.ChangeSequence("Option");
        }
    }

    /// <summary>
    /// The scenario panel is created if missing. If the option panel already has scenario data
    /// ready, the page flips at once; otherwise the user's progress is fetched first and the panel
    /// is marked ready, so later calls skip the fetch.
    /// </summary>
    private void SkipScenario()
    {
        if (this._panelScenario == null)
        {
            this._nullBookContents.SetActive(true);
            GameObject gameObject = NGUITools.AddChild(this._nullBookContents, Resources.Load("2D/Prefab/Scenario/PanelScenario") as GameObject);
            this._panelScenario = gameObject.GetComponent<PanelScenario>();
        }
        if (this._panelOption != null && this._panelOption.IsScenarioReady())
        {
            this.SetSkipScenarioPage();
        }
        else
        {
            SequenceManager.ShowProgressIcon(true);
            DataManager.accessor.getUserPlayedProgress(delegate (DP_RESULT res)
            {
                SequenceManager.ShowProgressIcon(false);
                // Unity's overloaded == makes a destroyed component equal null, so a callback that
                // arrives after the scene is gone returns early.
                DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                if (this == null)
                {
                    return;
                }
                this.SetSkipScenarioPage();
                if (this._panelOption != null)
                {
                    this._panelOption.SetScenarioReady();
                }

            });

        }
    }

    private void SetSkipScenarioPage()
    {
        // A chronicle target with no cover results falls back to an event id of -1.
        if (SeqOption._skipScenario == PanelScenario.ScenarioType.Chronicle && (DataManager.cover.result == null || DataManager.cover.result.Length == 0))
        {
            PanelChronicle._targetEventID = -1;
        }
        if (this._panelOption != null)
        {
            this._panelOption.gameObject.SetActive(false);
        }
        // `_skipScenario` is cleared at the end, so Update's FlipPage then calls
        // `SetScenarioPanel`, which takes its plain branch and builds `_selectedScenario`.
        this._selectedScenario = SeqOption._skipScenario;
        this._panelBook.SetPageType(PanelBook.BookPageType.White);
        this._panelBook.StartPageFadeIn(0.2f, 0.3f, 0f);
        this._panelBook.FlipPage(PanelPageEffect.PageSide.RightSide, PanelBook.BookPageType.White, 0.2f);
        this._effectState = SeqOption.EffectState.FlipPage;
        this._type = SeqOption.ContentsType.Scenario;
        SeqOption._skipScenario = PanelScenario.ScenarioType.Max;
    }

    /// <summary>
    /// The menu prefab is loaded once under `_nullBookContents` and reused; Initialize runs on
    /// every call.
    /// </summary>
    private void SetOptionPanel()
    {
        if (this._panelOption == null)
        {
            this._nullBookContents.SetActive(true);
            GameObject gameObject = NGUITools.AddChild(this._nullBookContents, Resources.Load("2D/Prefab/Option/PanelMenu") as GameObject);
            this._panelOption = gameObject.GetComponent<PanelMenu>();
        }
        this._panelOption.Initialize(base.gameObject);
        this.HideBackButton(true);
        if (this._panelScenario != null)
        {
            this._panelScenario.gameObject.SetActive(false);
        }
        // On first opening (CoverOpen) the left pages stay hidden until the BookOpen step reveals
        // them. Coming back from a scenario via FlipPage, the page fade-out starts here instead.
        if (this._effectState == SeqOption.EffectState.CoverOpen)
        {
            this._panelOption.HideLeftPages(true);
        }
        else
        {
            this._panelBook.StartPageFadeOut(0.3f, 0f, 0f);
            this._effectState = SeqOption.EffectState.PageFadeOut;
        }
    }

    /// <summary>
    /// There are three cases. A pending clear effect is handed to the panel and Update goes to
    /// BookOpen, which starts it. A skip from Start parks in PageFadeIn until progress loads.
    /// Otherwise the chosen scenario is built and Back is shown and enabled.
    /// </summary>
    private void SetScenarioPanel()
    {
        if (this._panelScenario == null)
        {
            this._nullBookContents.SetActive(true);
            GameObject gameObject = NGUITools.AddChild(this._nullBookContents, Resources.Load("2D/Prefab/Scenario/PanelScenario") as GameObject);
            this._panelScenario = gameObject.GetComponent<PanelScenario>();
        }
        if (this._panelOption != null)
        {
            this._panelOption.gameObject.SetActive(false);
        }
        if (SeqOption._clearedScenario != PanelScenario.ScenarioType.Max)
        {
            this._panelScenario.SetQuestClearEffect(SeqOption._clearedScenario, this, this._panelBook);
            // The static is cleared right after handing it over, so returning to this scene later
            // won't replay the effect.
            SeqOption._clearedScenario = PanelScenario.ScenarioType.Max;
            this._effectState = SeqOption.EffectState.BookOpen;
        }
        else if (SeqOption._skipScenario != PanelScenario.ScenarioType.Max)
        {
            this._selectedScenario = SeqOption._skipScenario;
            this._effectState = SeqOption.EffectState.PageFadeIn;
            SequenceManager.ShowProgressIcon(true);
            DataManager.accessor.getUserPlayedProgress(delegate (DP_RESULT res)
            {
                SequenceManager.ShowProgressIcon(false);
                DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                if (this == null)
                {
                    return;
                }
                this._panelScenario.InitScenario(this._uiCam, this, this._panelBook, this._selectedScenario);
                this._panelScenario.HideLeftPages(true);
                // `_skipScenario` is still set here and is cleared only on the next line.
                if (SeqOption._skipScenario == PanelScenario.ScenarioType.Chronicle && (DataManager.cover.result == null || DataManager.cover.result.Length == 0))
                {
                    PanelChronicle._targetEventID = -1;
                }
                SeqOption._skipScenario = PanelScenario.ScenarioType.Max;
                this._effectState = SeqOption.EffectState.BookOpen;

            });

        }
        else
        {
            this._panelScenario.InitScenario(this._uiCam, this, this._panelBook, this._selectedScenario);
            this.HideBackButton(false);
            this._btnBack.isEnabled = true;
            this._panelBook.StartPageFadeOut(0.3f, 0f, 0f);
            this._effectState = SeqOption.EffectState.PageFadeOut;
        }
    }

    /// <summary>
    /// The right page flips and Update's FlipPage step then builds the scenario panel.
    /// `ResetPanels` clears the content of any previously shown scenario.
    /// </summary>
    private void SelectScenario(PanelScenario.ScenarioType type)
    {
        this._selectedScenario = type;
        this._panelBook.SetPageType(PanelBook.BookPageType.White);
        this._panelBook.StartPageFadeIn(0.2f, 0.3f, 0f);
        this._panelBook.FlipPage(PanelPageEffect.PageSide.RightSide, PanelBook.BookPageType.White, 0.2f);
        this._effectState = SeqOption.EffectState.FlipPage;
        if (this._panelScenario != null)
        {
            this._panelScenario.ResetPanels();
        }
        this._type = SeqOption.ContentsType.Scenario;
    }

    /// <summary>
    /// Taps count only in BookOpen, where `ForceOpenBook` skips the rest of the opening animation
    /// so Update can move on.
    /// </summary>
    private void SeqOption_OnFingerTap(int fingerIndex, Vector2 fingerPos)
    {
        if (this._effectState != SeqOption.EffectState.BookOpen)
        {
            return;
        }
        this._panelBook.ForceOpenBook();
    }

    /// <summary>
    /// A flick is armed only if Back is visible and the drag starts left of `_flickBorderX` in
    /// UI-camera world space; the sum starts from zero.
    /// </summary>
    private void SeqOption_OnFingerDragBegin(int fingerIndex, Vector2 fingerPos, Vector2 startPos)
    {
        if (!this._btnBack.gameObject.activeSelf)
        {
            this._enableFlick = false;
            return;
        }
        if (this._uiCam.ScreenToWorldPoint(fingerPos).x < this._flickBorderX)
        {
            this._enableFlick = true;
            this._flickDelta = Vector2.zero;
        }
        else
        {
            this._enableFlick = false;
        }
    }

    private void SeqOption_OnFingerDragMove(int fingerIndex, Vector2 fingerPos, Vector2 delta)
    {
        if (!this._enableFlick || !this._btnBack.isEnabled)
        {
            return;
        }
        this._flickDelta += delta;
        // Example: move deltas of (12,2) then (20,3) add up to (32,5), with x over 30 and over y,
        // so Back fires. The flag then drops, so one drag triggers Back only once.
        if (this._flickDelta.x > 30f && this._flickDelta.x > this._flickDelta.y)
        {
            this.Back();
            this._enableFlick = false;
            this._flickDelta += delta;
        }
    }

    /// <summary>
    /// Back is disabled first so no second flick or press fires while the panels animate.
    /// </summary>
    private void Back()
    {
        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
        if (this._type == SeqOption.ContentsType.Scenario && this._panelScenario != null)
        {
            this.EnableBackButton(false);
            // From the episode list, the book flips left and `_type` switches to Option, so
            // Update's FlipPage step calls `SetOptionPanel`, which then fades pages out. The
            // scenario panel still gets its own Back afterwards.
            if (this._panelScenario.GetMenuType() == PanelScenarioBase.MenuType.SelectEpisode)
            {
                this._panelBook.FlipPage(PanelPageEffect.PageSide.LeftSide, PanelBook.BookPageType.White, 0.2f);
                this._panelBook.StartPageFadeIn(0.2f, 0f, 0.3f);
                this.HideBackButton(true);
                this._effectState = SeqOption.EffectState.FlipPage;
                this._type = SeqOption.ContentsType.Option;
            }
            this._panelScenario.Back();
        }
        else if (this._type == SeqOption.ContentsType.Option && this._panelOption != null)
        {
            this.EnableBackButton(false);
            this.HideBackButton(true);
            this._panelOption.OnBackButton();
        }
    }

    /// <summary>
    /// Scenario panels are reset before the sequence change to Map.
    /// </summary>
    private void OnLeaveOption(bool playSE)
    {
        if (playSE)
        {
            SoundManager.GetSePlayer().PlaySE("SE_FIX");
        }
        if (this._panelScenario != null)
        {
            this._panelScenario.ResetPanels();
        }
        SequenceManager.ChangeSequence("Map");
    }

    /// <summary>
    /// A non-null `obj` means a button press, which plays the SE here; the Android-back path has
    /// already played it.
    /// </summary>
    private void Map(GameObject obj)
    {
        bool flag = obj != null;
        if (flag)
        {
            SoundManager.GetSePlayer().PlaySE("SE_FIX");
        }
        if (this._panelOption != null)
        {
            if (this._panelOption.IsOnDownload())
            {
                // During a download, the screen is left only when the callback reports false.
                this._panelOption.CheckDownloadCancel(delegate (bool res)
                {
                    DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                    if (this == null)
                    {
                        return;
                    }
                    if (!res)
                    {
                        this.OnLeaveOption(false);
                    }

                });
            }
            else if (this._panelOption.IsSettingPassword())
            {
                // While a password is being set, the screen is left only when the callback reports
                // true.
                this._panelOption.CheckIssueIDCancel(delegate (bool res)
                {
                    DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                    if (this == null)
                    {
                        return;
                    }
                    if (res)
                    {
                        this.OnLeaveOption(false);
                    }

                });
            }
            else
            {
                this.OnLeaveOption(false);
            }
        }
        else
        {
            this.OnLeaveOption(false);
        }
    }

    /// <summary>
    /// Sets both pending-scenario flags back to Max and the listed target ids to -1.
    /// </summary>
    public static void ClearStaticValues()
    {
        SeqOption._skipScenario = PanelScenario.ScenarioType.Max;
        SeqOption._clearedScenario = PanelScenario.ScenarioType.Max;
        PanelCampaign._targetQuestID = -1;
        PanelChronicle._targetEventID = -1;
        PanelMainStory._targetQuestID = -1;
    }

    /// <summary>
    /// The profile panel is created once under `_nullBookContents` and then re-initialised with
    /// each id.
    /// </summary>
    private void DisplayUserProfile(string id)
    {
        if (this._panelProfile == null)
        {
            GameObject gameObject = NGUITools.AddChild(this._nullBookContents, Resources.Load("2D/Prefab/Friend/Panel_DisplayProfile") as GameObject);
            this._panelProfile = gameObject.GetComponent<PanelDisplayProfile>();
        }
        this._panelProfile.Initialize(id);
        this._panelProfile.BringIn();
    }

    /// <summary>
    /// Used both to map flick positions to world space and to initialise the scenario panel.
    /// </summary>
    public Camera _uiCam;

    /// <summary>
    /// Its x scale turns the flick border into world units.
    /// </summary>
    public Transform _uiRoot;

    /// <summary>
    /// Parent of the lazily created menu, scenario and profile panels; it stays inactive until one
    /// of them is made.
    /// </summary>
    public GameObject _nullBookContents;

    public PanelBook _panelBook;

    public UIButton _btnBack;

    public GameObject _btnMap;

    public GameObject[] _sideCover;

    private PanelMenu _panelOption;

    private PanelScenario _panelScenario;

    private SeqOption.ContentsType _type;

    private SeqOption.EffectState _effectState;

    /// <summary>
    /// Set on drag begin and cleared once a flick has fired.
    /// </summary>
    private bool _enableFlick;

    /// <summary>
    /// Move deltas summed since the flick was armed.
    /// </summary>
    private Vector2 _flickDelta;

    private float _flickBorderX;

    /// <summary>
    /// Static, so it survives scene loads; Max means no skip is pending.
    /// </summary>
    private static PanelScenario.ScenarioType _skipScenario = PanelScenario.ScenarioType.Max;

    /// <summary>
    /// Static as well; Max means no clear effect is pending.
    /// </summary>
    private static PanelScenario.ScenarioType _clearedScenario = PanelScenario.ScenarioType.Max;

    /// <summary>
    /// Max means nothing chosen, which BookOpen reads as the clear-effect path.
    /// </summary>
    private PanelScenario.ScenarioType _selectedScenario;

    private PanelDisplayProfile _panelProfile;

    public enum ContentsType
    {
        Option,
        Scenario,
        Max
    }

    /// <summary>
    /// Max is the idle value set in Awake; PageFadeIn only waits for the progress callback in
    /// `SetScenarioPanel`.
    /// </summary>
    private enum EffectState
    {
        CoverOpen,
        BookOpen,
        PageFadeIn,
        FlipPage,
        PageFadeOut,
        Done,
        Max
    }
}
