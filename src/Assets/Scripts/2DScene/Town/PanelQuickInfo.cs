/*
 * Runs a tabbed quick-info overlay with a player info tab and normal and event mission tabs. It is
 * opened from two buttons and closed by the close button, a background tap, the same buttons or
 * Android back. BringIn shows the fade background, picks a tab and plays the tween in. If the
 * event mission is not open, it falls back to normal missions. Dismiss resets the current mission
 * list and plays the tween out. TweenEventReceiver moves _state to Stay when the in tween ends and
 * to Max when the out tween ends, while the static onShow flag records whether the overlay counts
 * as open.
 */
using UnityEngine;
using System;

public class PanelQuickInfo : MonoBehaviour
{
    public UITweener _tweenPanel;
    public GameObject _fadeBG;
    public GameObject _touchBlock;

    //ゲーム情報
    public PanelGameInfo _gameInfo;
    //ミッション
    public PanelMissionBase[] _panelMission;
    //ルミアパネル
    public PanelPlayerInfo _playerInfo;
    //イベントミッションタブ
    public UIButton _tabEventMission;

    public GameObject _openPlayerData;
    public GameObject _openMissionData;

    //=========================================================================

    public static bool onShow = false;

    /// <summary>
    /// Max means no tab has been shown yet, and SwitchTab then has nothing to dismiss.
    /// </summary>
    private InfoType _curInfoType;
    private PanelTweenState _state;
    /// <summary>
    /// The mission to reveal once the panel is fully in. A value of -1 means none.
    /// </summary>
    private int _focusMissionId;


    public bool _updateMissionIcon { get; set; }

    // Use this for initialization
    private void Start()
    {
        _curInfoType = InfoType.Max;
        onShow = false;
        _fadeBG.SetActive(false);
        _tweenPanel.gameObject.SetActive(false);
        _touchBlock.SetActive(false);
        _focusMissionId = -1;
        _updateMissionIcon = false;
        // the tabs the scene held
        if (_panelMission.Length == 0)
        {
            // Order matters: index 0 is the normal panel and index 1 the event panel, matching
            // InfoType.
            _panelMission = new PanelMissionBase[] {
                NGUITools.AddChild(_tweenPanel.gameObject, Resources.Load("2D/Prefab/Map/PanelMissionNormal") as GameObject).GetComponent<PanelMissionNormal>(),
                NGUITools.AddChild(_tweenPanel.gameObject, Resources.Load("2D/Prefab/Map/PanelMissionEvent") as GameObject).GetComponent<PanelMissionEvent>()
            };
        }
        // the prefab's tabs send OnTapTab, which tells them apart by name; the event tab is _tabEventMission
        foreach (string tabName in new string[] { "Tab_PlayerInfo", "Tab_MissionNormal", "Tab_MissionEvent" })
        {
            // The event tab reuses the scene button so that Update and BringIn can lock it. The
            // other tabs are empty children named so that OnTapTab can tell them apart.
            GameObject tab = (tabName == "Tab_MissionEvent") ? _tabEventMission.gameObject : NGUITools.AddChild(_tweenPanel.gameObject);
            tab.name = tabName;
            UIButtonMessage msg = tab.AddComponent<UIButtonMessage>();
            msg.target = gameObject;
            msg.functionName = "OnTapTab";
        }
        
        UpdateMission();

        _state = PanelTweenState.Max;
    }

    void OnEnable()
    {
        // Handlers are added here and removed in OnDisable, so re-enabling the object does not add
        // them twice.
        UIEventListener.Get(_openPlayerData).onClick += OnClick_PlayerInfo;
        UIEventListener.Get(_openMissionData).onClick += OnClick_MissionInfo;
    }

    void OnDisable()
    {
        UIEventListener.Get(_openPlayerData).onClick -= OnClick_PlayerInfo;
        UIEventListener.Get(_openMissionData).onClick -= OnClick_MissionInfo;
    }

    // Update is called once per frame
    private void Update()
    {
        // Android back closes the overlay while it is shown, unless SequenceManager reports input
        // as blocked.
        if (PanelQuickInfo.onShow && SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag())
        {
            //ミッション一覧とプレイヤー情報だけ、簡易詳細画面から戻れるようにする
            Dismiss();
        }

        //常時更新
        if (PanelQuickInfo.onShow && _curInfoType != InfoType.EventMission)
        {
            // While the overlay is shown on another tab, the event tab's enabled state follows
            // whether the event mission is open, and it is updated only when it differs.
            bool isOpen = _panelMission[(int)InfoType.EventMission].IsMissionOpen();
            if (_tabEventMission.isEnabled != isOpen)
            {
                //開いていなければボタンのロック
                _tabEventMission.isEnabled = isOpen;
            }
        }
    }

    /// <summary>
    /// ミッション情報の更新
    /// </summary>
    public void UpdateMission()
    {
        DataManager.missionlist.UpdateMission();
        _gameInfo.UpdateMissionStatus();
        _updateMissionIcon = true;
    }

    public void BringIn()
    {
        // Reopens the last tab. If no tab was ever shown, type is Max and SwitchTab brings in
        // nothing.
        BringIn(_curInfoType);
    }

    public void BringIn( InfoType type ){
        BringIn(type, -1);
	}

    /// <summary>
    /// パネルイン
    /// </summary>
    /// <param name="type">タブの種類</param>
    public void BringIn(InfoType type, int focus)
    {
        onShow = true;
        _focusMissionId = focus;
        _fadeBG.SetActive(true);
        _tweenPanel.gameObject.SetActive(true);

        // The event tab lock is worked out again on every open.
        bool isOpen = _panelMission[(int)InfoType.EventMission].IsMissionOpen();
        _tabEventMission.isEnabled = isOpen;
        if (type == InfoType.EventMission && isOpen == false)
        {
            //開いていなければ通常ミッションに移動
            type = InfoType.NormalMission;
        }
        //各パネルのイン
        SwitchTab(type);

        //パネルのイン
        _tweenPanel.Play(true);
        // _state stays In until TweenEventReceiver sees the forward tween finish.
        _state = PanelTweenState.In;
    }

    /// <summary>
    /// パネルアウト
    /// </summary>
    public void Dismiss()
    {
        onShow = false;
        _fadeBG.SetActive(false);

        //各パネルのアウト
        if ( _curInfoType != InfoType.PlayerData )
        {
            // Player data has no mission list to reset. Otherwise the current InfoType indexes the
            // mission panel.
            _panelMission[(int)_curInfoType].ResetList();
        }
        //パネルのアウト
        _tweenPanel.Play(false);
        _state = PanelTweenState.Out;
    }

    /// <summary>
    /// 他のパネルが表示されるため某か用
    /// </summary>
    public void SetPanelOut()
    {
        // Unlike Dismiss, this leaves onShow true and keeps the list, so after the out tween the
        // panel object stays active.
        _fadeBG.SetActive(false);

        //パネルのアウト
        _tweenPanel.Play(false);
        _state = PanelTweenState.Out;
    }

    /// <summary>
    /// 表示しきったかどうか
    /// </summary>
    /// <returns></returns>
    public bool IsPanelIn()
    {
        // True only after the in tween has finished and before the next out tween ends.
        return _state == PanelTweenState.Stay;
    }

    /// <summary>
    /// タッチブロックの有効無効
    /// </summary>
    public void SetTouchBlock(bool enable)
    {
        _touchBlock.SetActive(enable);
    }
    /// <summary>
    /// タブの切り替え
    /// </summary>
    private void SwitchTab(InfoType type)
    {
        // The previous tab is dismissed only if one was shown and it differs from the new one.
        // Choosing the same tab brings it in again without a dismiss.
        if (_curInfoType != InfoType.Max && _curInfoType != type)
        {
            if (_curInfoType == InfoType.PlayerData)
            {
                _playerInfo.Dismiss();
            }
            else
            {
                _panelMission[(int)_curInfoType].Dismiss();
            }
        }

        _curInfoType = type;

        if (type != InfoType.Max)
        {

            if (type == InfoType.PlayerData)
            {
                _playerInfo.BringIn();
            }
            else
            {
                _panelMission[(int)type].BringIn();
            }
        }
    }

    /// <summary>
    /// タブのタップイベント
    /// </summary>
    /// <param name="obj">タブのオブジェクト</param>
    private void OnTapTab(GameObject obj)
    {
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        String tapObjName = obj.name;

        if (tapObjName == "Tab_PlayerInfo")
        {
            SwitchTab(InfoType.PlayerData);
        }
        else if(tapObjName == "Tab_MissionNormal")
        {
            SwitchTab(InfoType.NormalMission);
        }
        else if(tapObjName == "Tab_MissionEvent")
        {
            SwitchTab(InfoType.EventMission);
        }
    }

    /// <summary>
    /// 閉じるボタンイベント
    /// </summary>
    private void OnTapClose()
    {
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        Dismiss();
    }

    /// <summary>
    /// Tweenイベント
    /// </summary>
    //  アニメーション終了時に呼び出されるイベント
    private void TweenEventReceiver()
    {
        if (_tweenPanel.direction == AnimationOrTween.Direction.Forward)
        {
            if (_focusMissionId >= 0)
            {
                // The focused mission is revealed only after the panel is fully in, on the current
                // tab.
                _panelMission[(int)_curInfoType].ShowMissionItem(_focusMissionId);
            }
            _state = PanelTweenState.Stay;
        }
        else
        {
            // After SetPanelOut, onShow is still true, so the object stays active; only after
            // Dismiss is it turned off.
            if (onShow == false)
            {
                //閉じたのでゲームオブジェクト無効
                _tweenPanel.gameObject.SetActive(false);
            }
            _state = PanelTweenState.Max;
        }
    }

    /// <summary>
    /// 黒い背景タップ
    /// </summary>
    private void OnTapBG()
    {
        // Background taps are ignored while a tween is running.
        if (_state != PanelTweenState.Stay)
        {
            return;
        }

		Dismiss();
    }

    /// <summary>
    /// プレイヤー情報ボタン
    /// </summary>
    private void OnClick_PlayerInfo(GameObject go)
    {
        if ( SequenceManager.IsTutorial() )
        {
            return;
        }

        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        
        // Each button toggles the overlay, so tapping it while the overlay is open closes it.
        if ( onShow ){
            Dismiss();
        }else{
		    BringIn(InfoType.PlayerData);
        }
    }

    /// <summary>
    /// ミッション情報ボタン
    /// </summary>
    private void OnClick_MissionInfo(GameObject go)
    {
        if ( SequenceManager.IsTutorial() )
        {
            return;
        }

        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

        if ( onShow ){
            Dismiss();
        }else{

            // The event tab opens if the event mission is open and either it has a cleared mission
            // or the normal tab has none. For example, with the event open, no event clears and a
            // normal clear, the normal tab opens.
            InfoType openType = InfoType.NormalMission;
            bool isOpen = _panelMission[(int)InfoType.EventMission].IsMissionOpen();
            if (isOpen == true)
            {
                bool isClear = _panelMission[(int)InfoType.EventMission].IsExistClearedMission();
                if (isClear == true)
                {
                    //イベントミッションにクリアを表示
                    openType = InfoType.EventMission;
                }
                else
                {
                    bool isClear2 = _panelMission[(int)InfoType.NormalMission].IsExistClearedMission();
                    if (isClear2 == false)
                    {
                        //普通ミッションにクリアを表示がなければ、イベントミッションを表示
                        openType = InfoType.EventMission;
                    }
                }
            }

            BringIn(openType);
		}
    }

    /// <summary>
    /// NormalMission and EventMission index _panelMission. PlayerData and Max do not refer to
    /// mission panels.
    /// </summary>
    public enum InfoType
	{
		NormalMission = 0,
		EventMission,
		PlayerData,

		Max,
	}

    private enum PanelTweenState
    {
        In = 0,
        Stay,
        Out,

        Max,
    }
}
