/*
 * Shows a VIP rank panel with a scrollable list of level buttons, the cumulative bonuses of a
 * selected level, and a progress bar toward the next level. Initialize(GameObject) reads the total
 * purchase from DataManager and passes it to Initialize(int). That overload builds one VIPButton
 * per level and compares the amount with the static previousPrysma. When the amount has changed,
 * Update animates the bar from the old amount through each level gained, and re-enables the exit
 * button only when it finishes. Closing plays _tweener backwards, and TweenEventReceiver then
 * notifies the receiver and destroys the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelVIP : MonoBehaviour
{

    [SerializeField] private NGUIGridClipping _buttonListRoot;
    [SerializeField] private UIDraggablePanel _textClippingPanel;
    [SerializeField] private UILabel _bonusDescLabel;
    [SerializeField] private UILabel _selectedVIPLvLabel;
    [SerializeField] private UILabel _currVIPLvLabel;
    [SerializeField] private UILabel _nextVIPLvLabel;
    [SerializeField] private UILabel _nextRankReqLabel;
    [SerializeField] private UILabel _prysmaReqForRankLabel;
    [SerializeField] private UISprite _textBG;
    [SerializeField] private UISprite _topBG;
    [SerializeField] private UISprite _rankBG;
    [SerializeField] private UITweener _tweener;
    [SerializeField] private UISlider _slider;
    [SerializeField] private UIButton _exitButton;
    [SerializeField] private GameObject _nextRankGroup;
    [SerializeField] private ParticleSystem _levelupEffect;
    [SerializeField] private UITweener _shineTween;
    [SerializeField] private UITexture _shineTex;
    [SerializeField] private GameObject _nextVIPGroup;
    /// <summary>
    /// Filled in level order by Initialize; Update indexes it as if position i held the button for
    /// level i + 1.
    /// </summary>
    private List<VIPButton> _buttonList;
    /// <summary>
    /// Bar fill between the current level's and the next level's requirement, from 0 to 1;
    /// targetRatio is where the current animation step stops.
    /// </summary>
    private float currentRatio;
    private float targetRatio;
    private int currentLevel;
    private int targetLevel;
    private bool isAnimating;
    private int newPrysmaAmount;
    /// <summary>
    /// Amount taken per second from currentDiff, so a fresh currentDiff would count down to zero in
    /// animTime seconds.
    /// </summary>
    private float requirementDecrementAmt;
    private GameObject _msgReceiver;
    /// <summary>
    /// Remaining requirement shown in _nextRankReqLabel while the bar animates.
    /// </summary>
    private float currentDiff;
    /// <summary>
    /// Seconds until the shine tween replays; see the end of Update.
    /// </summary>
    private float shineCounter;
    private GameObject _levelUpObject;

    private readonly Color _bgLockedColor = new Color(0.29803923f, 0.34117648f, 0.39607844f);
    private readonly Color _bgUnLockedColor = new Color(0.105882354f, 0.4509804f, 0.49803922f);
    private readonly Color _bgPrevUnlockedColor = new Color(0.08627451f, 0.2509804f, 0.30588236f);

    private readonly string _unlockedRankBar = "main_gui_ArcanaBar_02";
    private readonly string _lockedRankBar = "main_gui_ArcanaBar_03";

    /// <summary>
    /// Seconds for the bar to go from empty to full, since Update adds deltaTime / animTime to the
    /// ratio each frame.
    /// </summary>
    private readonly float animTime = 1.5f;

    /// <summary>
    /// Shared by every panel instance and stored when an animation ends. Initialize skips the
    /// animation when the new total equals it; the initial -1 means nothing has been stored yet.
    /// </summary>
    public static int previousPrysma = -1;

    /// <summary>
    /// One row of the bonus text per key of Constants.VIP_KEYS, with values summed over levels by
    /// SetText.
    /// </summary>
    class BonusGroup
    {
        public string key;
        public string msg;
        public float bonus;
        public float unobtainedBonus;
        public bool active;
    }

    void Start()
    {

    }

    void Update()
    {
        if (isAnimating)
        {
            // This step's target is reached, so either advance to the next level or finish the
            // animation.
            if (targetRatio <= currentRatio)
            {
                if (targetLevel > currentLevel)
                {
                    _levelupEffect.Play();

                    //deselect previous
                    if (currentLevel > 0)
                    {
                        // The level being left keeps the "previous level" colour instead of the
                        // current one.
                        _buttonList[currentLevel - 1].DeselectCurrentLevel();
                    }
                    // Index currentLevel holds the button one level above currentLevel, i.e. the
                    // level being reached before the increment below.
                    _buttonList[currentLevel].SetAsCurrentLevel();
                    currentLevel++;
                    // The bar restarts empty for the newly reached level.
                    currentRatio = 0;
                    if (targetLevel > currentLevel)
                    {
                        // More levels are still to be gained, so this step fills the bar
                        // completely. The requirement is read from the array entry at index
                        // currentLevel.
                        targetRatio = 1;
                        currentDiff = DataManager.vipInfo.vip_bonus[currentLevel].required_prysma;
                        requirementDecrementAmt = currentDiff / animTime;
                    }
                    else
                    {
                        if (currentLevel < DataManager.gameinfo.vipStatus.details.max_lv)
                        {
                            // prevValue is set on the current level's entry and used on the next
                            // one, so this needs vip_bonus in ascending level order. With
                            // requirements 100 and 300 and a new total of 250, targetRatio becomes
                            // 150 / 200 = 0.75.
                            float prevValue = 0;
                            foreach (var entry in DataManager.vipInfo.vip_bonus)
                            {
                                if (entry.level == currentLevel)
                                {
                                    prevValue = entry.required_prysma;
                                }
                                if (entry.level == currentLevel + 1)
                                {
                                    targetRatio = (newPrysmaAmount - prevValue) / (entry.required_prysma - prevValue);
                                    currentDiff = entry.required_prysma;
                                    requirementDecrementAmt = currentDiff / animTime;
                                }
                            }
                        }
                        else
                        {
                            // Maximum level reached: stop, remember the total, hide the next-rank
                            // group and show a full bar.
                            isAnimating = false;
                            previousPrysma = newPrysmaAmount;
                            _exitButton.isEnabled = true;
                            _nextVIPGroup.SetActive(false);
                            SetText(currentLevel);
                            _currVIPLvLabel.text = string.Format(Text.Get("VIP_Common_Rank"), currentLevel);
                            _slider.sliderValue = 1.0f;
                            return;
                        }
                    }
                    SetText(currentLevel);
                    _currVIPLvLabel.text = string.Format(Text.Get("VIP_Common_Rank"), currentLevel);
                    _nextVIPLvLabel.text = string.Format(Text.Get("VIP_Common_Rank"), currentLevel + 1);
                }
                else
                {
                    // The last partial target is reached, so the animation ends. previousPrysma is
                    // stored so reopening with the same total shows the final state directly.
                    isAnimating = false;
                    previousPrysma = newPrysmaAmount;
                    _exitButton.isEnabled = true;
                    _nextRankReqLabel.text = string.Format(Text.Get("VIP_NextRank_Purchase"), DataManager.gameinfo.vipStatus.details.next_level_purchase);
                    return;
                }
            }
            // Counts the displayed requirement down in step with the bar filling.
            currentDiff -= requirementDecrementAmt * Time.deltaTime;
            _nextRankReqLabel.text = string.Format(Text.Get("VIP_NextRank_Purchase"), (int)currentDiff);
            currentRatio += Time.deltaTime / animTime;
            _slider.sliderValue = currentRatio;
        }
        else
        {
            //android back action.
            if (SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag())
            {
                // The Android back action is only honoured while not animating, so the panel
                // cannot be closed mid-animation.
                OnClose();
            }

        }

        if (DataManager.gameinfo.vipStatus != null)
        {
            // Each frame subtracts the fixed timestep. When the counter reaches zero it is reset
            // to 3 and the shine tween replays; TweenShineEnd hides it again.
            shineCounter -= Time.fixedDeltaTime;
            if (shineCounter <= 0)
            {
                shineCounter = 3.0f;
                _shineTex.enabled = true;
                _shineTween.Play(true);
            }
        }
    }

    private void SetText(int level)
    {
        // Levels outside 1 to the number of entries are ignored and the text is left unchanged.
        if (level < 1 || level > DataManager.vipInfo.vip_bonus.Length) { return; }
        _textClippingPanel.ResetPosition();
        var BONUS_COUNT = 13;
        // Rebuilt on every call so totals never carry over between selections.
        BonusGroup[] _globalBonus = new BonusGroup[BONUS_COUNT];
        for (var i = 0; i < BONUS_COUNT; i++)
        {
            _globalBonus[i] = new BonusGroup();
            _globalBonus[i].bonus = 0;
            _globalBonus[i].unobtainedBonus = 0;
            _globalBonus[i].key = Constants.VIP_KEYS[i];
            _globalBonus[i].active = false;
            _globalBonus[i].msg = Text.Get("VIP_" + Constants.VIP_KEYS[i] + "_Desc");
        }

        var prysmaReqForNextLevel = 0;
        // Walks the entries at indices 0 to level - 1 and stops at the first entry above the
        // selected level, so bonuses are cumulative.
        for (var l = 0; l < level; l++)
        {
            daVIPLevelInfo vipLevel = DataManager.vipInfo.vip_bonus[l];
            if (vipLevel.level > level) { break; }
            
            foreach (daVIPBonus bonus in vipLevel.bonus)
            {
                foreach (BonusGroup grp in _globalBonus)
                {
                    if (bonus.bonus_code == grp.key)
                    {
                        // Overwritten by each later level carrying the key, so the last processed
                        // level decides whether the row is shown.
                        grp.active = bonus.isActive;
                        grp.bonus += bonus.value;
                        if (vipLevel.level > currentLevel)
                        {
                            grp.unobtainedBonus += bonus.value;
                        }
                    }
                }
            }
            // Ends as the requirement of the last processed entry, shown below when the selected
            // level is locked.
            prysmaReqForNextLevel = vipLevel.required_prysma;
        }

        bool isLockedLevel = (level > currentLevel);
        // Gold for the current level, grey for locked and earlier ones, as NGUI colour codes.
        string color = isLockedLevel || level < currentLevel ? "[c6cbce]" : "[f7ce65]";

        _bonusDescLabel.text = string.Empty;
        // Numbers only the rows actually shown; skipped keys use no number.
        int ctr = 1;
        foreach (BonusGroup grp in _globalBonus)
        {
            if (!grp.active) { continue; }
            string suffix = ctr + ")";
            var msg = grp.msg;
            if (grp.key == Constants.VIP_KEYS[1])
            {
                // Whole seconds; Convert.ToInt32 rounds the float to the nearest integer.
                var time = System.Convert.ToInt32(grp.bonus);
                msg = grp.msg + time + "s";
            }
            else if (grp.key == Constants.VIP_KEYS[2])
            {
                var time = System.Convert.ToInt32(grp.bonus);
                msg = grp.msg + time + "s";
            }
            else if (grp.key == Constants.VIP_KEYS[12])
            {
                // {0:P0} multiplies by 100 with no decimals, so a value of 0.25 shows as 25
                // percent.
                msg = grp.msg + "+" + string.Format("{0:P0}.", grp.bonus);
            }
            else if (grp.key == Constants.VIP_KEYS[3] || grp.key == Constants.VIP_KEYS[7])
            {
                // These values are stored as whole percents, so 15 is divided to 0.15 before
                // formatting as 15 percent.
                msg = grp.msg + string.Format("{0:P0}.", grp.bonus / 100);
            }
            else if (grp.key == Constants.VIP_KEYS[11])
            {
                msg = grp.msg + string.Format("{0:P0}.", grp.bonus);
            }
            else if (grp.key == Constants.VIP_KEYS[9])
            {
                // This key never produces a row and does not advance ctr.
                continue;
            }
            else if (grp.key == Constants.VIP_KEYS[10])
            {
                // Bonus is in seconds taken off a 24-hour refresh: 7200 gives 24 - 2 = 22,
                // inserted into the localized format string.
                int refresh_time = 24 - System.Convert.ToInt32(grp.bonus / 3600f);
                msg = string.Format(grp.msg, refresh_time);
            }
            else
            {
                msg = grp.msg + "+" + System.Convert.ToInt32(grp.bonus);
            }

            // Wraps the numbered row in the colour tag and NGUI's [-] closing tag.
            msg = color + suffix + msg + "[-]";
            _bonusDescLabel.text += msg + "\n\n";
            ctr++;
            
        }

        // Locked level: show the prysma needed to reach it.
        if (isLockedLevel)
        {
            _textBG.color = _bgLockedColor;
            _topBG.color = _bgLockedColor;

            _nextRankGroup.SetActive(true);
            string msg = string.Format(Text.Get("VIP_SelectedRank_PrysmaReq"), prysmaReqForNextLevel);
            _prysmaReqForRankLabel.text = color + msg + "[-]";
            _rankBG.spriteName = _lockedRankBar;

        }
        else if (level == currentLevel)
        {
            _textBG.color = _bgUnLockedColor;
            _topBG.color = _bgUnLockedColor;
            _rankBG.spriteName = _unlockedRankBar;
            _nextRankGroup.SetActive(false);
        }
        else if (level < currentLevel)
        {
            _textBG.color = _bgPrevUnlockedColor;
            _topBG.color = _bgPrevUnlockedColor;
            _rankBG.spriteName = _unlockedRankBar;
            _nextRankGroup.SetActive(false);
        }

        _selectedVIPLvLabel.text = string.Format(Text.Get("VIP_Common_Rank"), level);
    }

    public void OnClose()
    {
        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
        Dismiss();
    }

    public void BringIn()
    {
        _tweener.Play(true);
    }

    private void Dismiss()
    {
        _tweener.Play(false);
    }
    
    public void Initialize(GameObject messageReceiver = null)
    {
        _msgReceiver = messageReceiver;
        _tweener.eventReceiver = gameObject; _tweener.callWhenFinished = "TweenEventReceiver";	// as the prefab set it
        // The total purchase is the new amount that is compared with previousPrysma.
        var prysmaAmt = DataManager.gameinfo.vipStatus.details.total_purchase;
        Initialize(prysmaAmt);
    }

    public void Initialize(int newPrysmaCount)
    {
        if (DataManager.vipInfo == null)
        {
            return;
        }

        int nextPrysmaAmt = 0;
        int prevPrysmaAmt = 0;
        _buttonList = new List<VIPButton>();

        // Unchanged total: take the level straight from the server state and allow exiting at
        // once.
        if (newPrysmaCount == previousPrysma)
        {
            currentLevel = DataManager.gameinfo.vipStatus.details.level;
            _exitButton.isEnabled = true;
        }
        else
        {
            // Starts the animation from the last entry, in array order, whose requirement the old
            // total already met.
            foreach (var vipInfo in DataManager.vipInfo.vip_bonus)
            {
                if (vipInfo.required_prysma <= previousPrysma)
                {
                    currentLevel = vipInfo.level;
                }
            }
            // Exit stays disabled until Update finishes the animation.
            _exitButton.isEnabled = false;
        }

        currentDiff = 0;

        //button creation
        foreach (var vipInfo in DataManager.vipInfo.vip_bonus)
        {
            // Level 0 entries get no button.
            if (vipInfo.level < 1) continue;
            GameObject _vipButtonObj = NGUITools.AddChild(_buttonListRoot.gameObject, Resources.Load("2D/Prefab/VIP/VIPButton") as GameObject);
            // D2 pads the level to two digits, e.g. VIPButton_05.
            _vipButtonObj.name = string.Format("VIPButton_{0:D2}", vipInfo.level);
            VIPButton _vipButton = _vipButtonObj.GetComponent<VIPButton>();
            if (_vipButton == null) continue;
            // islock of 0 means the level is shown unlocked.
            _vipButton.Initialize(gameObject, vipInfo.level, vipInfo.islock == 0);

            if (vipInfo.level == currentLevel)
            {
                _vipButton.SetAsCurrentLevel();
                prevPrysmaAmt = vipInfo.required_prysma;
            }
            else if (vipInfo.level == currentLevel + 1)
            {
                nextPrysmaAmt = vipInfo.required_prysma;
                // Remaining requirement from the old total to the next level, counted down in
                // Update.
                currentDiff = vipInfo.required_prysma - previousPrysma;
            }

            // Ends as the last level whose requirement lies above the old total and at or below
            // the new one. If none matches, the previous value is kept.
            if (vipInfo.required_prysma <= newPrysmaCount && vipInfo.required_prysma > previousPrysma)
            {
                targetLevel = vipInfo.level;
            }
            if (vipInfo.level < currentLevel)
            {
                // Levels below the current one get the "previous level" colour.
                _vipButton.DeselectCurrentLevel();
            }


            _buttonList.Add(_vipButton);
        }

        // Lays out the grid now that all buttons are added.
        _buttonListRoot.repositionNow = true;
        _buttonListRoot.Reposition();

        if (currentLevel > 0)
        {
            // With no level yet, level 1's bonuses are shown.
            SetText(currentLevel);
        }
        else
        {
            SetText(1);
        }

        var curLevel = currentLevel;
        var nextLevel = curLevel + 1;
        _currVIPLvLabel.text = string.Format(Text.Get("VIP_Common_Rank"), curLevel);
        _nextVIPLvLabel.text = string.Format(Text.Get("VIP_Common_Rank"), nextLevel);

        if (previousPrysma != 0)
        {
            // Float conversion avoids integer division: old total 200 between requirements 100 and
            // 300 gives 0.5.
            currentRatio = (previousPrysma - prevPrysmaAmt) / System.Convert.ToSingle((nextPrysmaAmt - prevPrysmaAmt));
        }
        else
        {
            currentRatio = 0;
        }
        _slider.sliderValue = currentRatio;

        // Only a changed total starts the animation.
        if (newPrysmaCount != previousPrysma)
        {
            int levelDiff = targetLevel - currentLevel;
            if (levelDiff > 0)
            {
                targetRatio = 1;
            }
            else
            {
                // No level is gained, so the bar only moves within the current level. At the
                // maximum level the target is 0.
                if (targetLevel < DataManager.gameinfo.vipStatus.details.max_lv)
                {
                    //target level is the same. determine the ratio.
                    targetRatio = (newPrysmaCount - prevPrysmaAmt) / System.Convert.ToSingle(nextPrysmaAmt - prevPrysmaAmt);                    
                }
                else
                {
                    targetRatio = 0f;
                }
            }
            
            // Update takes over from here.
            isAnimating = true;

            _nextRankReqLabel.text = string.Format(Text.Get("VIP_NextRank_Purchase"), currentDiff);
            requirementDecrementAmt = currentDiff / animTime;
        }
        else
        {
            _nextRankReqLabel.text = string.Format(Text.Get("VIP_NextRank_Purchase"), DataManager.gameinfo.vipStatus.details.next_level_purchase);
        }

        // Kept for Update, which computes later targets and stores it into previousPrysma at the
        // end.
        newPrysmaAmount = newPrysmaCount;

        // At the maximum level there is no next rank, so the bar is shown full.
        if (currentLevel >= DataManager.gameinfo.vipStatus.details.max_lv)
        {
            _nextVIPGroup.SetActive(false);
            _slider.sliderValue = 1.0f;
        }
    }

    /// <summary>
    /// Called when _tweener finishes. Finishing backwards means the close has played, so the
    /// receiver is told and the panel destroyed; finishing forwards means it has opened.
    /// </summary>
    private void TweenEventReceiver()
    {
        if (_tweener.direction != AnimationOrTween.Direction.Forward)
        {
            if (_msgReceiver != null)
            {
                _msgReceiver.SendMessage("OnVIPClose");
            }
            Object.Destroy(gameObject);
        }
        else
        {
            SequenceManager.ShowProgressIcon(false);
        }
    }

    private void TweenShineEnd()
    {
        _shineTween.Reset();
        _shineTex.enabled = false;
        _shineTween.enabled = false;
    }

    /// <summary>
    /// First completion plays the shine back in reverse, and the second one disables it.
    /// </summary>
    private void HoloTweenEnd()
    {
        if (_shineTween.direction == AnimationOrTween.Direction.Forward)
        {
            _shineTween.Play(false);
        }
        else
        {
            _shineTween.enabled = false;
        }
    }

    /// <summary>
    /// Reached by SendMessage from VIPButton.OnClick, which has already selected the clicked
    /// button, so only the others are deselected here.
    /// </summary>
    private void OnButtonClicked(int level)
    {
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        SetText(level);
        foreach (VIPButton _vipButton in _buttonList)
        {
            if (_vipButton._id != level)
            {
                _vipButton.DeSelect();
            }
        }
    }

}
