/*
 * Drives a world-selection book panel. It slides a book on and off screen with spring tweens and
 * shows one world at a time with a banner, name, description and minimap. The user steps through
 * worlds with arrow buttons or vertical flicks. Initialize resets all state and BringIn starts the
 * book's entry spring; FinishSpringBook, the spring's finish callback, then fills the Main page
 * and moves the book to Stay, the only state in which touch handlers act. Switching worlds runs a
 * small state machine that Update advances one step per frame. Banners and minimaps load from an
 * asset bundle in coroutines and are cached by texture name. Picking an open world dismisses the
 * book and plays a swipe animation; once it finishes, Update hands the world or area to PanelHome.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelWorldList : MonoBehaviour
{
    public PanelHome _panelHome;
    public SpringPosition _tweenTab;
    public GameObject _nullTabNext;
    public GameObject _nullTabTxt;
    public UIImageButton _btnGo;
    public UITexture[] _miniMapTex;
    public UITexture[] _bannerTex;
    public UILabel[] _homeName;
    public UILabel[] _homeNameShadow;
    public UILabel[] _homeDetail;
    public GameObject[] _nextWorldIcon;
    public UILabel _homeNo;
    public TweenAlpha[] _tweenMiniMap;
    public TweenScale[] _tweenDetail;
    public GameObject _nullArrows;
    public GameObject _backFade;
    public SpringPosition _springBook;
    public TweenScale _tweenItems;
    public TweenAlpha _tweenItemsAlpha;
    public Animation _swipeAnim;
    public ParticleSystem _cloudParticle;

    /// <summary>
    /// Off-screen rest position of the book; ResetTweens snaps to it and Dismiss springs back to
    /// it, while BringIn springs to the same x and z with y at 0.
    /// </summary>
    private readonly Vector3 _outPos = new Vector3(-150.0f, 600.0f, -3.0f);
    private readonly Vector3 _swipeLeftPos = new Vector3(-1300.0f, 0.0f, 0.0f);
    private readonly Vector3 _swipeRightPos = new Vector3(1300.0f, 0.0f, 0.0f);
    /// <summary>
    /// Zero y scale, used so an incoming page starts fully closed before its TweenScale opens it
    /// during a switch.
    /// </summary>
    private readonly Vector3 _detailClose = new Vector3(1.0f, 0.0f, 1.0f);
    private readonly Color _clearColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    /// <summary>
    /// Index 0 is the swipe-in clip and index 1 the swipe-out clip, as Swipe plays them.
    /// </summary>
    private readonly string[] _swipeAnimName = new string[] { "FadeEffect01", "FadeEffect02" };

    /// <summary>
    /// Swipe sets this state; Update polls the animation while In or Out, and FinishSpringSwipe
    /// moves In to Stay and Out to Out_Right. Initialize leaves it at Out_Left, the hidden start.
    /// </summary>
    public enum SwipeState : int
    {
        Out_Left = 0,
        In,
        Stay,
        Out,
        Out_Right,
        Max
    }
    private SwipeState _swipeState = SwipeState.Out_Left;

    /// <summary>
    /// World id shown in the book, starting at 1; SwitchWorldList wraps it within 1 to
    /// _maxWorldNum.
    /// </summary>
    private int _selectedWorld = 0;
    /// <summary>
    /// World shown before the latest switch, so the page that folds away can still display it; -1
    /// right after Initialize or BringIn.
    /// </summary>
    private int _lastSelectedWorld = 0;
    private bool _isWorldOpen = false;
    /// <summary>
    /// Which of the two minimap slots is current; SwitchWorldList fades out the old slot and flips
    /// to the other, so consecutive maps cross-fade.
    /// </summary>
    private int _curMapTexIdx = 0;
    /// <summary>
    /// Set when the swipe-in finishes and consumed once by Update while in Stay to notify
    /// PanelHome.
    /// </summary>
    private bool _changeWorld = false;

    /// <summary>
    /// Indexes every page array: Top and Btm are the pages brought in when moving back and forward,
    /// Main is the resting page.
    /// </summary>
    private enum DetailType : int
    {
        Top = 0,
        Main,
        Btm,
        Max
    }
    /// <summary>
    /// One flag per page: true means the page tweens forward (opens) during a switch. Main is
    /// always true, and so is whichever side page matches the direction.
    /// </summary>
    private bool[] _tweenListFlg = null;

    /// <summary>
    /// Max means idle and is the only state that allows a new switch, a flick or a selection. Wait,
    /// SetData and Switch each last one frame in Update, and SwitchWait holds until a page tween
    /// handler sets Max again. Open is set when the Main page opens on entry.
    /// </summary>
    private enum ListSwitchState : int
    {
        Open = 0,
        Wait,
        SetData,
        Switch,
        SwitchWait,
        Max
    }
    /// <summary>
    /// Starts idle.
    /// </summary>
    private ListSwitchState _switchState = ListSwitchState.Max;

    /// <summary>
    /// In while the book springs on screen, Stay while usable, Out while it springs away, Max while
    /// hidden.
    /// </summary>
    private enum BookState : int
    {
        In = 0,
        Stay,
        Out,
        Max
    }
    private BookState _bookState = BookState.Max;

    /// <summary>
    /// True only while a drag that began on HomeListBase can still trigger a switch.
    /// </summary>
    private bool _enableFlick = false;
    /// <summary>
    /// Drag movement summed since the flick began.
    /// </summary>
    private Vector2 _flickDelta = Vector2.zero;

    /// <summary>
    /// Blank placeholder banner, loaded from Resources on first need and reused while real banners
    /// load.
    /// </summary>
    private Texture2D _dummyBanner = null;
    /// <summary>
    /// Loaded minimaps, searched by texture name so a world's map is fetched from the bundle only
    /// once.
    /// </summary>
    private List<Texture2D> _miniMapTexList = null;
    /// <summary>
    /// Loaded banners, searched by texture name in the same way.
    /// </summary>
    private List<Texture2D> _bannerTexList = null;

    private int _maxWorldNum = 0;
    /// <summary>
    /// World that gets the "next" marker; 0 or below means none.
    /// </summary>
    private int _nextWorldId = 0;

    /// <summary>
    /// Pressed sprite captured in Initialize, so SetGoButtnState can restore it after greying the
    /// button out.
    /// </summary>
    private string _goBtnSpritePressed = null;

    private void Awake()
    {
        _dummyBanner = null;
        _curMapTexIdx = 0;
        _enableFlick = false;
        _flickDelta = Vector2.zero;

        _miniMapTexList = new List<Texture2D>();
        _bannerTexList = new List<Texture2D>();
        // When the inspector left the page arrays empty, the pages are built in code instead.
        if(_tweenDetail.Length == 0) MakeBookPages();
        // Routes the spring's finish to FinishSpringBook unless a receiver is already set; the
        // book's In and Out flow relies on that callback.
        if(_springBook.eventReceiver == null) { _springBook.eventReceiver = gameObject; _springBook.callWhenFinished = "FinishSpringBook"; }

        // Tab starts showing its text, with the next marker hidden.
        _nullTabTxt.SetActive(true);
        _nullTabNext.SetActive(false);

        for(int i=0;i<_nextWorldIcon.Length;i++)
        {
            _nextWorldIcon[i].SetActive(false);
        }
    }

    // The prefab's book: three pages (Top, Main, Btm) and two mini maps
    private void MakeBookPages()
    {
        // Builds the page arrays in DetailType order; each page gets its own TweenScale plus
        // banner, name, shadow, description and next-icon children.
        _tweenDetail = new TweenScale[3]; _bannerTex = new UITexture[3]; _homeName = new UILabel[3]; _homeNameShadow = new UILabel[3]; _homeDetail = new UILabel[3]; _nextWorldIcon = new GameObject[3];
        for(int i = 0;i < 3;i++)
        {
            // Page objects are named from the enum, for example "_pageTop".
            GameObject page = NGUITools.AddChild(_springBook.gameObject); page.name = "_page" + (DetailType)i;
            _tweenDetail[i] = page.AddComponent<TweenScale>(); _bannerTex[i] = NGUITools.AddChild<UITexture>(page);
            _homeName[i] = NGUITools.AddChild<UILabel>(page); _homeNameShadow[i] = NGUITools.AddChild<UILabel>(page); _homeDetail[i] = NGUITools.AddChild<UILabel>(page);
            _homeName[i].name = "_homeName";
            _homeNameShadow[i].name = "_homeNameShadow";
            _homeDetail[i].name = "_homeDetail";
            _bannerTex[i].name = "_bannerTex";
            _nextWorldIcon[i] = NGUITools.AddChild(page);
            _nextWorldIcon[i].name = "_nextWorldIcon";
        }
        // Two minimap textures on the book allow a cross-fade between worlds, each with its own
        // alpha tween.
        _miniMapTex = new UITexture[] { NGUITools.AddChild<UITexture>(_springBook.gameObject), NGUITools.AddChild<UITexture>(_springBook.gameObject) };
        _miniMapTex[0].name = _miniMapTex[1].name = "_miniMapTex";
        _tweenMiniMap = new TweenAlpha[] { _miniMapTex[0].gameObject.AddComponent<TweenAlpha>(), _miniMapTex[1].gameObject.AddComponent<TweenAlpha>() };
    }

    private void OnEnable()
    {
        // Gesture handlers are attached only while the component is enabled; OnDisable detaches
        // the same four.
        FingerGestures.OnFingerDown += WorldList_OnFingerDown;
        FingerGestures.OnFingerDragBegin += WorldList_OnFingerDragBegin;
        FingerGestures.OnFingerDragMove += WorldList_OnFingerDragMove;
        FingerGestures.OnFingerDragEnd += WorldList_OnFingerDragEnd;
    }

    private void OnDisable()
    {
        FingerGestures.OnFingerDown -= WorldList_OnFingerDown;
        FingerGestures.OnFingerDragBegin -= WorldList_OnFingerDragBegin;
        FingerGestures.OnFingerDragMove -= WorldList_OnFingerDragMove;
        FingerGestures.OnFingerDragEnd -= WorldList_OnFingerDragEnd;
    }

    private void OnDestroy()
    {
        // Cancels pending texture loaders, which are started by name.
        StopCoroutines();
    }

    /// <summary>
    /// Resets the panel to its hidden resting state for the given current world and records which
    /// world gets the next marker. The book is hidden, the switch machine is idle and the swipe is
    /// set to Out_Left.
    /// </summary>
    public void Initialize(int curWorldId, int nextMainWorldId)
    {
        _nextWorldId = nextMainWorldId;

        ResetTweens();

        // The world count drives page wrap-around and the page number; no data counts as zero
        // worlds.
        daWorldInfo[] worlds = DataManager.map.getWorlds();
        if(worlds != null)
        {
            _maxWorldNum = worlds.Length;
        }
        else
        {
            _maxWorldNum = 0;
        }

        _springBook.gameObject.SetActive(false);
        _bookState = BookState.Max;
        _backFade.SetActive(false);

        _homeNo.text = string.Empty;

        _selectedWorld = curWorldId;
        // -1 marks that no previous world exists yet.
        _lastSelectedWorld = -1;
        _isWorldOpen = IsWorldActive(_selectedWorld);
        // Captured before SetGoButtnState can overwrite pressedSprite with the normal sprite.
        _goBtnSpritePressed = _btnGo.pressedSprite;

        _curMapTexIdx = 0;
        _changeWorld = false;

        // One flag per DetailType page.
        _tweenListFlg = new bool[3];
        for(int i = 0;i < _tweenListFlg.Length;i++)
        {
            _tweenListFlg[i] = false;
        }
        _switchState = ListSwitchState.Max;

        _enableFlick = false;
        _flickDelta = Vector2.zero;

        // Tab back at its origin with its spring stopped.
        _tweenTab.transform.localPosition = Vector3.zero;
        _tweenTab.enabled = false;

        // Only the Main page is visible at rest, and every next marker is hidden.
        for(int i = 0;i < _tweenDetail.Length;i++)
        {
            if(i == (int)DetailType.Main)
            {
                _tweenDetail[i].gameObject.SetActive(true);
            }
            else
            {
                _tweenDetail[i].gameObject.SetActive(false);
            }
            _nextWorldIcon[i].SetActive(false);
        }

        SetNextIconOnTab(_selectedWorld);
        Swipe(SwipeState.Out_Left);
    }

    private void Update()
    {
        // The swipe animation is polled each frame; when In or Out stops playing,
        // FinishSpringSwipe advances the state.
        switch(_swipeState)
        {
            case SwipeState.In:
            case SwipeState.Out:
                if(_swipeAnim.isPlaying == false)
                {
                    FinishSpringSwipe();
                }
                break;
            case SwipeState.Stay:
                // Handled once per selection. A world with a positive areaId goes to PanelHome as
                // that area, any other as the world itself; ids of 0 or below are skipped.
                if(_changeWorld == true)
                {
                    if(_selectedWorld > 0)
                    {
                        daWorldInfo worldInfo = DataManager.map.getWorldInfo(_selectedWorld);
                        if(0 < worldInfo.areaId)
                        {
                            _panelHome.SelectArea(worldInfo.areaId);
                        }
                        else
                        {
                            _panelHome.SelectWorld(_selectedWorld);
                        }
                    }
                    _changeWorld = false;
                }
                break;
            default:
                break;
        }

        // Wait spends one frame, SetData fills the Top and Btm pages, and Switch starts their
        // tweens.
        switch(_switchState)
        {
            case ListSwitchState.Wait:
                _switchState = ListSwitchState.SetData;
                break;
            case ListSwitchState.SetData:
                SetSwitchListData();
                _switchState = ListSwitchState.Switch;
                break;
            case ListSwitchState.Switch:
                // Main, still showing the old world, is hidden. The flagged side page plays
                // forward and opens on the new world, while the other plays in reverse and closes
                // on the old world, so the swap reads as one fold.
                for(int i = 0;i < _tweenListFlg.Length;i++)
                {
                    if(i == (int)DetailType.Main)
                    {
                        _tweenDetail[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        _tweenDetail[i].enabled = true;
                        _tweenDetail[i].ResetForward(_tweenListFlg[i]);
                        _tweenDetail[i].Play(_tweenListFlg[i]);
                    }
                }
                // Stays here until TweenListTop or TweenListBtm sees its page finish forward and
                // resets to Max.
                _switchState = ListSwitchState.SwitchWait;
                break;
        }
    }

    /// <summary>
    /// Starts the book's entry. It stops loaders, recomputes the selection, springs the tab and
    /// book in, plays the item bar tweens, and sets In so FinishSpringBook fills the Main page when
    /// the spring arrives.
    /// </summary>
    public void BringIn(int curWorldId)
    {
        StopCoroutines();

        _selectedWorld = curWorldId;
        _lastSelectedWorld = -1;
        _isWorldOpen = IsWorldActive(_selectedWorld);

        // The tab stays untouchable while the book is out; FinishSpringBook re-enables it after
        // the book leaves.
        _tweenTab.collider.enabled = false;
        _tweenTab.target = new Vector3(-0.0f, 120.0f, 0.0f);
        _tweenTab.enabled = true;

        _backFade.SetActive(true);
        // Arrows stay hidden until the Main page has finished opening (TweenListItem).
        _nullArrows.SetActive(false);

        for(int i = 0;i < _tweenDetail.Length;i++)
        {
            if(i == (int)DetailType.Main)
            {
                _tweenDetail[i].gameObject.SetActive(true);
            }
            else
            {
                _tweenDetail[i].gameObject.SetActive(false);
            }
        }

        _springBook.gameObject.SetActive(true);
        _springBook.target = new Vector3(-150.0f, 0.0f, -3.0f);
        _springBook.enabled = true;

        _tweenItems.gameObject.SetActive(true);
        _tweenItems.enabled = true;
        _tweenItems.Play(true);

        _tweenItemsAlpha.enabled = true;
        _tweenItemsAlpha.Play(true);

        SetGoButtnState();

        _homeNo.text = string.Empty;

        // Entry always uses minimap slot 0, the slot ResetTweens left faded.
        _curMapTexIdx = 0;
        SetMiniMapTex();

        // FinishSpringBook reads this state when the spring finishes.
        _bookState = BookState.In;
    }

    /// <summary>
    /// Acts only in Stay, so calls during entry or repeated calls are ignored. It springs the tab
    /// and book away and leaves the final cleanup to FinishSpringBook.
    /// </summary>
    public void Dismiss()
    {
        if(_bookState != BookState.Stay)
        {
            return;
        }

        _bookState = BookState.Out;

        _backFade.SetActive(false);
        _nullArrows.SetActive(false);

        _tweenTab.target = Vector3.zero;
        _tweenTab.enabled = true;

        _springBook.target = _outPos;
        _springBook.enabled = true;

        // アイテムバーは見せっぱなしのためTween等はここでは不要
    }

    /// <summary>
    /// For a locked world the button is greyed and its hover and pressed sprites reuse the normal
    /// one, so it gives no press feedback; an open world gets the saved pressed sprite back.
    /// </summary>
    private void SetGoButtnState()
    {
        if(_isWorldOpen == false)
        {
            _btnGo.target.color = Color.gray;

            string normalSprite = _btnGo.normalSprite;
            _btnGo.hoverSprite = normalSprite;
            _btnGo.pressedSprite = normalSprite;
        }
        else
        {
            _btnGo.target.color = Color.white;

            _btnGo.hoverSprite = _goBtnSpritePressed;
            _btnGo.pressedSprite = _goBtnSpritePressed;
        }
    }

    private void ResetTweens()
    {
        // Tween後と同じ状態に戻しているだけ

        _springBook.transform.localPosition = _outPos;
        // Spring disabled so the snapped position holds.
        _springBook.enabled = false;

        _tweenItems.ResetForward();
        _tweenItems.enabled = false;

        _tweenItemsAlpha.ResetForward();
        _tweenItemsAlpha.enabled = false;

        _tweenDetail[(int)DetailType.Main].ResetForward();
        _tweenDetail[(int)DetailType.Main].enabled = false;

        // Both minimap slots are hidden and their fades reset.
        for(int i = 0;i < 2;i++)
        {
            _miniMapTex[i].enabled = false;

            _tweenMiniMap[i].ResetForward();
            _tweenMiniMap[i].enabled = false;
        }
    }

    /// <summary>
    /// The tab shows the next marker only when a next world exists and is not the current one. For
    /// example, next 3 with current 2 shows the marker; current 3 shows the text.
    /// </summary>
    private void SetNextIconOnTab(int curWorldId)
    {
        if(0 < _nextWorldId && curWorldId != _nextWorldId)
        {
            _nullTabNext.SetActive(true);
            _nullTabTxt.SetActive(false);
        }
        else
        {
            _nullTabNext.SetActive(false);
            _nullTabTxt.SetActive(true);
        }
    }

    /// <summary>
    /// Marker appears on the given page only when that page shows the next world.
    /// </summary>
    private void SetNextIconOnList(DetailType type, int worldId)
    {
        if(worldId == _nextWorldId)
        {
            _nextWorldIcon[(int)type].SetActive(true);
        }
        else
        {
            _nextWorldIcon[(int)type].SetActive(false);
        }
    }

    /// <summary>
    /// Fills one page with a world's banner, tint, name and description. With init true it also
    /// opens the Main page after a 0.2 s delay and sets the switch state to Open.
    /// </summary>
    private void SetBookContents(int worldId, DetailType type, bool init)
    {
        // Id padded to two digits, for example world 5 gives "Home_BannerPic_05"; the same name is
        // the cache key.
        string texName = string.Format("Home_BannerPic_{0:D2}", worldId);
        int idx = GetBannerTexIdx(texName);
        int tgt = (int)type;
        // Cache miss: the placeholder is shown now, a bundle load is requested, and LoadBanner
        // swaps in the real texture once it arrives.
        if(idx < 0)
        {
            if(_dummyBanner == null)
            {
                _dummyBanner = Resources.Load("2D/Texture/Common/banner_Blank") as Texture2D;
            }
            _bannerTex[tgt].mainTexture = _dummyBanner;
            _bannerTex[tgt].MarkAsChangedLite();

            AssetBundleManager.Get().LoadRequest(
                typeof(Texture2D),
                "Bundle/HomeSelect",
                texName);
            BannerTexData texData;
            texData.texName = texName;
            texData.type = type;
            // Started by name so StopCoroutines can cancel it.
            StartCoroutine("LoadBanner", texData);
        }
        else
        {
            _bannerTex[tgt].mainTexture = _bannerTexList[idx];
            _bannerTex[tgt].MarkAsChangedLite();
        }

        // Locked worlds get a gray banner.
        bool isWorldOpen = IsWorldActive(worldId);
        if(isWorldOpen == true)
        {
            _bannerTex[tgt].color = Color.white;
        }
        else
        {
            _bannerTex[tgt].color = Color.gray;
        }

        if(init == true)
        {
            int tweenType = (int)DetailType.Main;
            _tweenDetail[tweenType].enabled = true;
            _tweenDetail[tweenType].ResetForward();
            _tweenDetail[tweenType].delay = 0.2f;
            _tweenDetail[tweenType].Play(true);
            _switchState = ListSwitchState.Open;
        }

        // Real name and text appear only for an open world with data; otherwise "???" and a
        // localized text are shown.
        daWorldInfo worldInfo = DataManager.map.getWorldInfo(worldId);
        if(worldInfo != null && isWorldOpen == true)
        {
            _homeName[tgt].text = worldInfo.name;
            _homeNameShadow[tgt].text = worldInfo.name;
            _homeDetail[tgt].text = worldInfo.text;
        }
        else
        {
            _homeName[tgt].text = "???";
            _homeNameShadow[tgt].text = "???";
            _homeDetail[tgt].text = Text.Get("PanelWorldList_v2_503");
        }

        SetNextIconOnList(type, worldId);
    }

    /// <summary>
    /// Shows the position in the list, for example "3/10" for world 3 of 10.
    /// </summary>
    private void SetPageNo()
    {
        int maxWorld = _maxWorldNum;
        _homeNo.text = _selectedWorld.ToString() + "/" + maxWorld.ToString();
    }

    /// <summary>
    /// Puts the selected world's minimap into the current slot and fades it in from the cache; on a
    /// miss, LoadMiniMap does the same once the texture arrives.
    /// </summary>
    private void SetMiniMapTex()
    {
        string texName = string.Format("Home_Minimap_{0:D2}", _selectedWorld);
        int idx = GetMiniMapTexIdx(texName);
        if(idx < 0)
        {
            AssetBundleManager.Get().LoadRequest(
                typeof(Texture2D),
                "Bundle/HomeSelect",
                texName);
            StartCoroutine("LoadMiniMap", texName);
        }
        else
        {
            _miniMapTex[_curMapTexIdx].mainTexture = _miniMapTexList[idx];
            _miniMapTex[_curMapTexIdx].MarkAsChangedLite();

            PlayMiniMap();
        }
    }

    /// <summary>
    /// A world counts as active if any of its areas counts as enabled. A capped, enabled area also
    /// needs an open time that is set and already reached by server time, and a rank no higher than
    /// the player's level; for example, rank 10 at level 8 does not count. No area data means
    /// false.
    /// </summary>
    private bool IsWorldActive(int worldId)
    {
        daAreaInfo[] areaInfo = DataManager.map.getAreas();
        if(areaInfo == null)
        {
            return false;
        }

        bool enabled = false;
        bool isCapped = false;
        for(int i = 0;i < areaInfo.Length;i++)
        {
            if(areaInfo[i].worldId != worldId)
            {
                continue;
            }
            enabled = areaInfo[i].enable;
            isCapped = areaInfo[i].isCapped;

            if(areaInfo[i].enable && isCapped)
            {
                // A negative open time is treated as not yet open.
                if(areaInfo[i].open < 0 || areaInfo[i].open > DataManager.getServerTime())
                {
                    enabled = false;
                }
                if(areaInfo[i].rank > DataManager.user.player.lv)
                {
                    enabled = false;
                }
            }

            if(enabled == true)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Fades the current slot's alpha from 0 to 1, gray when the selected world is locked.
    /// </summary>
    private void PlayMiniMap()
    {
        _miniMapTex[_curMapTexIdx].enabled = true;
        if(_isWorldOpen == true)
        {
            _miniMapTex[_curMapTexIdx].color = Color.white;
        }
        else
        {
            _miniMapTex[_curMapTexIdx].color = Color.gray;
        }
        _tweenMiniMap[_curMapTexIdx].enabled = true;
        _tweenMiniMap[_curMapTexIdx].from = 0.0f;
        _tweenMiniMap[_curMapTexIdx].to = 1.0f;
        _tweenMiniMap[_curMapTexIdx].Play(true);
    }

    /// <summary>
    /// Linear search by texture name; -1 means not cached.
    /// </summary>
    private int GetMiniMapTexIdx(string name)
    {
        for(int i = 0;i < _miniMapTexList.Count;i++)
        {
            if(_miniMapTexList[i].name == name)
            {
                return i;
            }
        }

        return -1;
    }
    private int GetBannerTexIdx(string name)
    {
        for(int i = 0;i < _bannerTexList.Count;i++)
        {
            if(_bannerTexList[i].name == name)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// A positive direction moves to the next world and brings in the Btm page; any other value
    /// moves back with the Top page. Ignored unless the switch machine is idle.
    /// </summary>
    private void SwitchWorldList(int direction)
    {
        if(_switchState != ListSwitchState.Max)
        {
            return;
        }

        StopCoroutines();

        _lastSelectedWorld = _selectedWorld;
        // Works in a zero-based index so modulo can wrap. With 5 worlds, forward from 5 gives
        // (4+1)%5=0, which is world 1; back from 1 gives (5+(0-1))%5=4, which is world 5.
        int idxOffset = _selectedWorld - 1;
        DetailType ofsType;
        if (0 < direction)
        {
            idxOffset++;
            idxOffset %= _maxWorldNum;
            ofsType = DetailType.Btm;
        }
        else
        {
            idxOffset = (_maxWorldNum + (idxOffset - 1)) % _maxWorldNum;
            ofsType = DetailType.Top;
        }

        _selectedWorld = idxOffset + 1;
        _isWorldOpen = IsWorldActive(_selectedWorld);
        SetGoButtnState();

        // Main is kept visible at full scale with its tween stopped; only the side page matching
        // the direction is flagged to open.
        for (int i = 0;i < _tweenDetail.Length;i++)
        {
            if(i == (int)DetailType.Main)
            {
                _tweenDetail[i].gameObject.SetActive(true);
                _tweenDetail[i].enabled = false;
                _tweenDetail[i].transform.localScale = Vector3.one;
                _tweenListFlg[i] = true;
                continue;
            }

            if(i == (int)ofsType)
            {
                _tweenListFlg[i] = true;
            }
            else
            {
                _tweenListFlg[i] = false;
            }
        }
        // Main keeps the old world, so nothing visibly changes until Update swaps the pages.
        SetBookContents(_lastSelectedWorld, DetailType.Main, false);

        // Update takes the switch from here, starting next frame.
        _switchState = ListSwitchState.Wait;
        SetPageNo();

        // The old minimap fades out by playing its alpha tween in reverse, then the other slot
        // receives the new world's map.
        _miniMapTex[_curMapTexIdx].enabled = true;
        _tweenMiniMap[_curMapTexIdx].Play(false);
        _curMapTexIdx++;
        _curMapTexIdx %= 2;
        SetMiniMapTex();
    }

    /// <summary>
    /// The flagged page starts closed and shows the new world; the other side page starts at full
    /// scale and shows the old world.
    /// </summary>
    private void SetSwitchListData()
    {
        for(int i = 0;i < _tweenListFlg.Length;i++)
        {
            if(i == (int)DetailType.Main)
            {
                continue;
            }
            _tweenDetail[i].gameObject.SetActive(true);
            if(_tweenListFlg[i] == true)
            {
                _tweenDetail[i].transform.localScale = _detailClose;
                SetBookContents(_selectedWorld, (DetailType)i, false);
            }
            else
            {
                _tweenDetail[i].transform.localScale = Vector3.one;
                SetBookContents(_lastSelectedWorld, (DetailType)i, false);
            }
        }
    }

    /// <summary>
    /// The button named "ButtonUp" moves back one world; any other sender moves forward.
    /// </summary>
    private void SwitchHome(GameObject obj)
    {
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

        int direction = 1;
        if (obj.name == "ButtonUp")
        {
            direction = -1;
        }
        SwitchWorldList(direction);
    }

    /// <summary>
    /// Skipped while the book is leaving. Once the Main tween runs forward, the switch ends, the
    /// arrows appear, the tween stops and the page number shows.
    /// </summary>
    private void TweenListItem()
    {
        if(_bookState == BookState.Out)
        {
            return;
        }
        if(_tweenDetail[(int)DetailType.Main].direction == AnimationOrTween.Direction.Forward)
        {
            _switchState = ListSwitchState.Max;

            _nullArrows.SetActive(true);
            _tweenDetail[(int)DetailType.Main].enabled = false;

            SetPageNo();
        }
    }

    /// <summary>
    /// Once the Top page has run forward, the switch ends and the unused Btm page is hidden.
    /// </summary>
    private void TweenListTop()
    {
        if(_tweenDetail[(int)DetailType.Top].direction == AnimationOrTween.Direction.Forward)
        {
            _switchState = ListSwitchState.Max;

            _tweenDetail[(int)DetailType.Btm].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Mirror of TweenListTop for the Btm page.
    /// </summary>
    private void TweenListBtm()
    {
        if(_tweenDetail[(int)DetailType.Btm].direction == AnimationOrTween.Direction.Forward)
        {
            _switchState = ListSwitchState.Max;

            _tweenDetail[(int)DetailType.Top].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ignored for a locked world, a leaving book, a running switch, or a tap on HomeListBase that
    /// is part of a flick. Otherwise the book is dismissed, and a different world starts the
    /// swipe-in that Update later hands to PanelHome.
    /// </summary>
    private void SelectWorld(GameObject obj)
    {
        if(_isWorldOpen == false)
        {
            return;
        }
        if(_bookState == BookState.Out)
        {
            return;
        }
        if(_switchState != ListSwitchState.Max ||
            (obj.name == "HomeListBase" && _enableFlick == true))
        {
            return;
        }

        SoundManager.GetSePlayer().PlaySE("SE_FIX");

        Dismiss();

        int curWorldId = SeqMap._currentWorldID;
        // Picking the world already current only closes the book.
        if(curWorldId == _selectedWorld)
        {
            return;
        }

        daWorldInfo worldInfo = DataManager.map.getWorldInfo(_selectedWorld);
        if(worldInfo == null)
        {
            // 存在しないWorldといえる
            return;
        }

        // A world without an area becomes current here and updates the tab; area worlds are left
        // to PanelHome.SelectArea.
        if(worldInfo.areaId <= 0)
        {
            SeqMap._currentWorldID = _selectedWorld;
            SetNextIconOnTab(_selectedWorld);
        }

        Swipe(SwipeState.In);
    }

    /// <summary>
    /// Out_Left poses the swipe at the start of clip 0 and hides it; In fades the music and plays
    /// clip 0 with clouds; Stay snaps to clip 0's end; Out plays clip 1. The new state is stored
    /// last.
    /// </summary>
    public void Swipe(SwipeState nextState)
    {
        switch(nextState)
        {
            case SwipeState.Out_Left:
                _swipeAnim.gameObject.SampleAnimation(_swipeAnim.GetClip(_swipeAnimName[0]), 0.0f);
                _swipeAnim.gameObject.SetActive(false);
                break;
            case SwipeState.In:
                SoundManager.GetBgmPlayer().FadeOut(0.1f, 0.5f);
                SoundManager.GetSePlayer().PlaySE("SE_TOP_CHANGE");
                _swipeAnim.gameObject.SetActive(true);
                _swipeAnim.Play(_swipeAnimName[0]);
                _cloudParticle.Play();
                break;
            case SwipeState.Stay:
                // アニメ途中で中断した場合はここに来る可能性がある
                if(_swipeAnim.gameObject.activeSelf == false)
                {
                    _swipeAnim.gameObject.SetActive(true);
                    _cloudParticle.Play();
                }
                _swipeAnim.Stop();
                AnimationClip swipeAnim = _swipeAnim.GetClip(_swipeAnimName[0]);
                // Sampling at the clip's length leaves the objects in the final pose of the
                // swipe-in.
                _swipeAnim.gameObject.SampleAnimation(swipeAnim, swipeAnim.length);
                break;
            case SwipeState.Out:
                // Out is accepted only from Stay; otherwise the state is left unchanged.
                if(_swipeState != SwipeState.Stay)
                {
                    return;
                }
                _cloudParticle.Stop();
                _swipeAnim.Stop();
                _swipeAnim.Play(_swipeAnimName[1]);
                break;
        }
        _swipeState = nextState;
    }

    private void SelectExit()
    {
        Dismiss();
    }

    /// <summary>
    /// Spring finish callback. In fills and opens the Main page and moves to Stay; Out resets the
    /// tweens, re-enables the tab, hides the book and moves to Max.
    /// </summary>
    private void FinishSpringBook()
    {
        if(_bookState == BookState.In)
        {
            SetBookContents(_selectedWorld, DetailType.Main, true);
            _springBook.enabled = false;
            _bookState = BookState.Stay;
        }
        else if(_bookState == BookState.Out)
        {
            ResetTweens();
            _tweenTab.collider.enabled = true;
            _springBook.gameObject.SetActive(false);
            _bookState = BookState.Max;
        }
    }

    /// <summary>
    /// In becomes Stay and raises _changeWorld so Update notifies PanelHome on the next frame; Out
    /// restores the music, hides the swipe and ends at Out_Right.
    /// </summary>
    private void FinishSpringSwipe()
    {
        switch(_swipeState)
        {
            case SwipeState.In:
                _swipeState = SwipeState.Stay;
                _changeWorld = true;
                break;
            case SwipeState.Out:
                SoundManager.GetBgmPlayer().FadeIn(0.2f);
                _swipeAnim.Stop();
                _swipeAnim.gameObject.SetActive(false);
                _swipeState = SwipeState.Out_Right;
                break;
        }
    }

    /// <summary>
    /// In Stay, a touch whose last UI hit is the info panel or the mission button closes the book.
    /// </summary>
    private void WorldList_OnFingerDown(int fingerIndex, Vector2 fingerPos)
    {
        if(_bookState != BookState.Stay)
        {
            return;
        }

        RaycastHit hit = UICamera.lastHit;
        if(hit.collider != null)
        {
            if (hit.collider.name == "Null_InfoPanel" ||
                hit.collider.name == "BtnMission")
            {
                Dismiss();
            }
        }
    }

    /// <summary>
    /// A flick is allowed only in Stay, with the switch machine idle, the arrows shown, and the
    /// drag starting on HomeListBase.
    /// </summary>
    private void WorldList_OnFingerDragBegin(int fingerIndex, Vector2 fingerPos, Vector2 startPos)
    {
        if(_bookState != BookState.Stay)
        {
            return;
        }

        if(_switchState != ListSwitchState.Max || _nullArrows.activeSelf == false)
        {
            _enableFlick = false;
            return;
        }

        RaycastHit hit = UICamera.lastHit;
        if(hit.collider != null && hit.collider.name == "HomeListBase")
        {
            _enableFlick = true;
            _flickDelta = Vector2.zero;
        }
        else
        {
            _enableFlick = false;
        }
    }

    /// <summary>
    /// Sums drag movement and switches once the vertical distance exceeds 20 and outweighs the
    /// horizontal. For example, (5, -25) gives direction -1, the previous world. Disabling the
    /// flick afterwards limits each drag to one switch.
    /// </summary>
    private void WorldList_OnFingerDragMove(int fingerIndex, Vector2 fingerPos, Vector2 delta)
    {
        if(_enableFlick == false)
        {
            return;
        }

        _flickDelta += delta;
        float flickDeltaYAbs = Mathf.Abs(_flickDelta.y);
        float flickDeltaXAbs = Mathf.Abs(_flickDelta.x);
        if(flickDeltaYAbs > 20.0f && flickDeltaYAbs > flickDeltaXAbs)
        {
            int direction = 1;
            if (_flickDelta.y < 0.0f)
            {
                direction = -1;
            }
            SwitchWorldList(direction);
            _enableFlick = false;
            _flickDelta += delta;
        }
    }

    /// <summary>
    /// Clears the flick so the next drag starts fresh.
    /// </summary>
    private void WorldList_OnFingerDragEnd(int fingerIndex, Vector2 fingerPos)
    {
        if(_enableFlick == false)
        {
            return;
        }
        _enableFlick = false;
        _flickDelta = Vector2.zero;
    }

    /// <summary>
    /// String-based stops match the string-based StartCoroutine calls.
    /// </summary>
    private void StopCoroutines()
    {
        StopCoroutine("LoadMiniMap");
        StopCoroutine("LoadBanner");
    }

    /// <summary>
    /// Pairs a banner texture name with the page that should receive it.
    /// </summary>
    struct BannerTexData
    {
        public DetailType type;
        public string texName;
    }

    /// <summary>
    /// Polls the bundle once per frame until the texture is returned, then shows it in the slot
    /// current at that moment and fades it in.
    /// </summary>
    IEnumerator LoadMiniMap(string texName)
    {
        AssetBundleManager bundleManager = AssetBundleManager.Get();

        Texture2D tex = null;
        while(tex == null)
        {
            tex = bundleManager.GetObject(
                typeof(Texture2D), 
                texName, 
                null) as Texture2D;

            yield return null;
        }

        _miniMapTex[_curMapTexIdx].mainTexture = tex;
        _miniMapTex[_curMapTexIdx].MarkAsChangedLite();

        PlayMiniMap();

        yield return null;

        // Cached a frame later so later visits skip the bundle load.
        _miniMapTexList.Add(tex);

        yield return null;
    }
    /// <summary>
    /// Same polling as LoadMiniMap, but fills the banner of the page recorded in data.
    /// </summary>
    IEnumerator LoadBanner(BannerTexData data)
    {
        AssetBundleManager bundleManager = AssetBundleManager.Get();

        Texture2D tex = null;
        while(tex == null)
        {
            tex = bundleManager.GetObject(
                typeof(Texture2D), 
                data.texName, 
                null) as Texture2D;

            yield return null;
        }

        int tgt = (int)data.type;
        _bannerTex[tgt].mainTexture = tex;
        _bannerTex[tgt].MarkAsChangedLite();

        yield return null;

        // Cached so SetBookContents finds it next time.
        _bannerTexList.Add(tex);

        yield return null;
    }
}
