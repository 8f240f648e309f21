/*
 * Shows a confirmation panel for choosing a battle party before a quest or raid begins. Initialize
 * fills the quest header and builds one PartySelItem for each formation that has at least one
 * filled main slot. BringIn then shows the panel and focuses the last used party, and a horizontal
 * drag steps the focus one item left or right. _listIdx maps a formation index to its position in
 * the visible list, while _curPartyIdx holds the formation index itself. Initialize must run
 * before BringIn, because SetupPartySelect reads _listIdx and cellSizeX. Decide and cancel are
 * reported to the parent object through SendMessage.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelPartyCheck : MonoBehaviour
{
    public SpringPanel _springPanel;
    public UIGrid _gridPartyItems;
    public UITweener _tweener;
    public UILabel _startLabel;
    public UIButton _startButton;
    public UIButton _backButton;
    public GameObject _nullQuestInfo;
    public UITexture _questIcon;
    [SerializeField] private UISprite _questSprite;
    public UILabel _txtQuestName;
    public UILabel _txtQuestLv;
    public GameObject _arrowLeft;
    public GameObject _arrowRight;
    /// <summary>
    /// Holds only the items that are shown, in formation order, so list position n is the nth
    /// non-empty formation.
    /// </summary>
    private List<PartySelItem> _partySelItems;
    private GameObject _parent;
    private float cellSizeX;
    /// <summary>
    /// Sized in Awake from PartyManager._maxPartySetNum, and Initialize writes one entry per
    /// formation, so the formation count must fit in it. An entry of -1 marks a formation that has
    /// no item.
    /// </summary>
    private int[] _listIdx;
    private int _curPartyIdx;
    /// <summary>
    /// True only between an accepted drag begin and the first move past 10 px, so one drag moves
    /// the focus by at most one item.
    /// </summary>
    private bool _enableFlick;
    private Vector2 _flickStartPos;
    void Awake()
    {
        // Starts hidden so that nothing shows until BringIn activates the object.
        this.gameObject.SetActive(false);
        _parent = null;
        _partySelItems = new List<PartySelItem>();
        _curPartyIdx = 0;
        _enableFlick = false;
        _flickStartPos = Vector2.zero;
        _listIdx = new int[PartyManager._maxPartySetNum];
    }

    /// <summary>
    /// The gesture events are static, so handlers are added here and removed in OnDisable; an
    /// inactive or destroyed panel then no longer receives drags.
    /// </summary>
    void OnEnable()
    {
        //スワイプ操作
        FingerGestures.OnFingerDragBegin += PartyCheck_OnFingerDragBegin;
        FingerGestures.OnFingerDragMove += PartyCheck_OnFingerDragMove;
    }

    void OnDisable()
    {
        //スワイプ操作
        FingerGestures.OnFingerDragBegin -= PartyCheck_OnFingerDragBegin;
        FingerGestures.OnFingerDragMove -= PartyCheck_OnFingerDragMove;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialize(MapTextureManager texManager, GameObject parent, QuestDigest selectedQuest, BossParam selectedRaid)
    {
        _parent = parent;
        // The sprite is off by default, and only the non-solo branch below turns it on.
        _questSprite.enabled = false;
        // The header shows when either a quest or a raid is given. When both are set, the raid
        // supplies the name and level.
        if (selectedQuest != null || selectedRaid != null)
        {
            _nullQuestInfo.SetActive(true);

            //クエストのアイコンを取得
            Texture2D txDetailIcon = texManager.GetSelectedQuestIcon();
            if (txDetailIcon != null && txDetailIcon.name != "cha_2d_icon_Blank")
            {
                // Non-solo quest icons whose name lacks "QI" are drawn as an atlas sprite named
                // after the texture; every other icon is drawn from the texture itself.
                if (selectedQuest != null && selectedQuest.type != QuestType.Solo && !txDetailIcon.name.Contains("QI"))
                {
                    _questIcon.enabled = false;
                    _questSprite.enabled = true;
                    _questSprite.spriteName = txDetailIcon.name;
                }
                else
                {
                    _questIcon.enabled = true;
                    _questIcon.mainTexture = txDetailIcon;
                    _questIcon.MarkAsChangedLite();
                }
            }
            else
            {
                _questIcon.enabled = false;
            }

            if (selectedRaid != null)
            {
                _txtQuestName.text = selectedRaid.name;
                _txtQuestLv.text = selectedRaid.lv.ToString(); ;
            }
            else if (selectedQuest != null)
            {
                // Route quests show a fixed localized title instead of the quest's own name.
                if (selectedQuest.kind == QuestKind.Route)
                {
                    _txtQuestName.text = Text.Get("PanelPartyCheck_712");
                }
                else
                {
                    _txtQuestName.text = selectedQuest.name;
                }
                _txtQuestLv.text = selectedQuest.difficulty.ToString();
            }
        }
        else
        {
            _nullQuestInfo.SetActive(false);
        }

        //編成情報からアイテムを作成
        //編成情報が空の編成はアイテムを作成しない

        int count = DataManager.user.player.forms.Length;
        // partyCount counts the filled main slots, and negative entries mean empty slots. For
        // example, mainForm {3,-1,7,-1,-1} gives 2.
        int[] partyCount = new int[count];
        PartyForm party = null;
        for (int i = 0; i < count; i++)
        {
            party = DataManager.user.player.GetPartyForm(i);
            partyCount[i] = 0;
            for (int j = 0; j < party.mainForm.Length; j++)
            {
                if (party.mainForm[j] < 0) continue;
                partyCount[i]++;
            }
        }

        GameObject item = null;
        PartySelItem tmpItem = null;
        int listIdx = 0;
        for (int i = 0; i < count; i++)
        {
            // Empty formations get no item, so list positions stay compact. For example, if
            // formations 0 and 2 are filled and 1 is empty, _listIdx becomes {0,-1,1}.
            if (partyCount[i] == 0)
            {
                _listIdx[i] = -1;
                continue;
            }

            //編成情報のアイテムを生成
            item = NGUITools.AddChild(_gridPartyItems.gameObject, Resources.Load("2D/Prefab/Map/PartySelItem") as GameObject);
            item.name = "PartySelItem_" + i;
            tmpItem = item.GetComponent<PartySelItem>();
            // A quest with a fixed helper uses that helper in place of the helper the player
            // selected.
            if (selectedQuest != null && selectedQuest.isExistFixedHelper)
            {
                tmpItem.Initialize(texManager, i, selectedQuest.getFixedHelperData());
            }
            else
            {
                tmpItem.Initialize(texManager, i, DataManager.battle.selectedHelper);
            }
            _partySelItems.Add(tmpItem);
            _listIdx[i] = listIdx;
            listIdx++;
        }

        _gridPartyItems.Reposition();
        // The width is read after Reposition, and SetFocus and FlickPartyList multiply it by a
        // list position to get the scroll offset.
        cellSizeX = _gridPartyItems.cellWidth;
        // SetFocus changes the arrows only when there is more than one item, so with a single item
        // they stay hidden.
        if (_partySelItems.Count == 1)
        {
            _arrowLeft.SetActive(false);
            _arrowRight.SetActive(false);
        }

        _startLabel.text = Text.Get("PanelPartyCheck_713");
        _curPartyIdx = 0;
        _enableFlick = false;
        _flickStartPos = Vector2.zero;
    }

    /// <summary>
    /// パネルイン
    /// </summary>
    public void BringIn()
    {
        gameObject.SetActive(true);
        SetupPartySelect();
        _tweener.Play(true);
        _startButton.isEnabled = true;
        _backButton.isEnabled = true;
    }

    /// <summary>
    /// パネルアウト
    /// </summary>
    public void Dismiss()
    {
        // The out tween starts only while the panel is tweened in. This keeps repeated calls from
        // replaying it, and disabling the buttons blocks taps and flicks during the exit.
        if (_tweener.direction != AnimationOrTween.Direction.Forward)
        {
            return;
        }
        _startButton.isEnabled = false;
        _backButton.isEnabled = false;
        _tweener.Play(false);
    }

    /// <summary>
    /// 戻るボタンが有効かどうか
    /// </summary>
    public bool IsExitBtnActive()
    {
        // Back counts as available only while the panel is active and its back button has not been
        // disabled by a decide, cancel or dismiss.
        return gameObject.activeSelf && _backButton.isEnabled;
    }

    /// <summary>
    /// 編成選択アイテムの作成
    /// </summary>
    private void SetupPartySelect()
    {
        //前回使用していた編成を確認して取得
        if (!SequenceManager.IsTutorial())
        {
            // Restores the saved formation. If that formation is disabled, the first enabled one
            // is used instead; if none is enabled, the saved value stays. In a tutorial,
            // _curPartyIdx stays at the 0 set by Initialize.
            _curPartyIdx = PlayerPrefs.GetInt("BattlePartyIdx");
            PartyForm party = DataManager.user.player.GetPartyForm(_curPartyIdx);
            if (!party.isEnable)
            {
                for (int i = 0; i < DataManager.user.player.PartyFormMax; i++)
                {
                    if (DataManager.user.player.GetPartyForm(i).isEnable)
                    {
                        _curPartyIdx = i;
                        break;
                    }
                }
            }
        }

        //フォーカスの設定
        int listIdx = _listIdx[_curPartyIdx];
        // When the chosen formation has no item, the current formation from player data is used
        // instead, and it is also written back as the saved choice.
        if (listIdx < 0)
        {
            //読み込んだ結果編成が存在しなければ現在使用している編成のindexを使用
            int nowFormIdx = DataManager.user.player.nowFormIdx;
            PlayerPrefs.SetInt("BattlePartyIdx", nowFormIdx);
            _curPartyIdx = nowFormIdx;
            listIdx = _listIdx[nowFormIdx];
        }
        SetFocus(listIdx);

        //編成選択アイテムのキャラアイコンを設定
        for (int i = 0; i < _partySelItems.Count; i++)
        {
            _partySelItems[i].SetCharaIcon();
        }
    }

    /// <summary>
    /// 表示の更新とフォーカスの移動
    /// </summary>
    private void SetFocus(int listIdx)
    {
        //現在の位置にフォーカスの移動
        Vector3 focus = _springPanel.target;
        // A negative x scrolls the grid left. For example, list position 2 with a cell width of
        // 300 gives x = -600.
        focus.x = -1 * listIdx * cellSizeX;
        _springPanel.target = focus;
        _springPanel.enabled = true;

        if (_partySelItems.Count > 1)
        {
            // The left arrow hides on the first item and the right arrow hides on the last. Middle
            // items show both arrows.
            if (listIdx == 0)
            {
                _arrowLeft.SetActive(false);
                _arrowRight.SetActive(true);
            }
            else if (listIdx == _partySelItems.Count - 1)
            {
                _arrowLeft.SetActive(true);
                _arrowRight.SetActive(false);
            }
            else
            {
                _arrowLeft.SetActive(true);
                _arrowRight.SetActive(true);
            }
        }
    }


    /// <summary>
    /// パネルのイン・アウトトゥイーンイベント
    /// </summary>
    private void TweenEventReceiver()
    {
        // Runs when a tween ends. After the reverse tween the panel is destroyed, so each panel is
        // used once and a new one needs Initialize again.
        if (_tweener.direction != AnimationOrTween.Direction.Forward)
        {
            this.gameObject.SetActive(false);
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// 決定ボタンタップ
    /// </summary>
    private void OnClickDecide()
    {
        // Both buttons are disabled before the parent is notified, so a second tap cannot send
        // twice, and the drag begin check then refuses flicks.
        _startButton.isEnabled = false;
        _backButton.isEnabled = false;

        //編成情報を保存しておく
        PlayerPrefs.SetInt("BattlePartyIdx",_curPartyIdx);

        // The parent receives the formation index, not the list position.
        _parent.SendMessage("OnClickPartyDecide", _curPartyIdx);
    }

    /// <summary>
    /// キャンセルボタンタップ
    /// </summary>
    private void OnClickCancel()
    {
        _startButton.isEnabled = false;
        _backButton.isEnabled = false;
        _parent.SendMessage("OnClickPartyCancel");
    }

    /// <summary>
    /// フリックの受付開始
    /// </summary>
    private void PartyCheck_OnFingerDragBegin(int fingerIndex, Vector2 fingerPos, Vector2 startPos)
    {
        // A flick needs more than one item and both buttons still enabled, which means no decide
        // or cancel has happened yet.
        if (_partySelItems.Count <= 1 || !_startButton.isEnabled || !_backButton.isEnabled)
        {
            _enableFlick = false;
            return;
        }

        //上塗りの影響受けないようにrayをとばす(マジックナンバー)
        RaycastHit hit = UICamera.lastHit;
        // The drag must start on the collider named InfoPanel, taken from UICamera.lastHit, so
        // drags that begin on other widgets do not flick.
        if (hit.collider == null || hit.collider.name != "InfoPanel")
        {
            _enableFlick = false;
            return;
        }

        _enableFlick = true;
        _flickStartPos = fingerPos;
    }

    /// <summary>
    /// ドラッグ受付
    /// </summary>
    private void PartyCheck_OnFingerDragMove(int fingerIndex, Vector2 fingerPos, Vector2 delta)
    {
        if (!_enableFlick)
        {
            return;
        }

        //10pxスワイプすれば動かす
        float moveX = fingerPos.x - _flickStartPos.x;
        // The x distance is measured from where the drag began. For example, starting at x 100 and
        // moving to x 88 gives moveX -12, which selects the next item to the right.
        if (Mathf.Abs(moveX) > 10f)
        {
            // Only the sign of the value matters to FlickPartyList, so dropping the fraction is
            // harmless.
            FlickPartyList((int)moveX);
            _enableFlick = false;
        }
    }

    /// <summary>
    /// パーティ編成のフリック移動
    /// </summary>
    /// <param name="direction"></param>
    private void FlickPartyList(int direction)
    {
        int moveListIdx = 0;
        int curListIdx = _listIdx[_curPartyIdx];

        //右か左か
        if (direction > 0)
        {
            // A rightward drag moves to the previous list item, and a leftward drag moves to the
            // next one.
            moveListIdx = curListIdx - 1;
        }
        else
        {
            moveListIdx = curListIdx + 1;
        }

        //表示する要素がなければ終了
        if (moveListIdx < 0 || moveListIdx >= _partySelItems.Count)
        {
            // At either end of the list the focus and the current party stay unchanged.
            return;
        }

        //パーティindexを更新
        _curPartyIdx = _partySelItems[moveListIdx].GetPartyIdx();

        //現在の位置にフォーカスの移動
        Vector3 focus = _springPanel.target;
        focus.x = -1 * moveListIdx * cellSizeX;
        _springPanel.target = focus;
        _springPanel.enabled = true;

        // The offset and arrow rules here match SetFocus, so a change to one should be made to
        // both.
        if (_partySelItems.Count > 1)
        {
            if (moveListIdx == 0)
            {
                _arrowLeft.SetActive(false);
                _arrowRight.SetActive(true);
            }
            else if (moveListIdx == _partySelItems.Count - 1)
            {
                _arrowLeft.SetActive(true);
                _arrowRight.SetActive(false);
            }
            else
            {
                _arrowLeft.SetActive(true);
                _arrowRight.SetActive(true);
            }
        }
    }
}
