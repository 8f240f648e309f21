/*
 * Keeps the gauntlet HUD up to date and handles its buttons. FixedUpdate refreshes the PVP reset
 * timer every physics step, shows the time left as hh:mm:ss, enables the reset button while resets
 * remain and shows the trophy item count. The button handlers send ResetPVP to the sequence object
 * given to Initialize, open the PVP web page, or switch to the lottery in gauntlet mode.
 */
using UnityEngine;
using System;

public class PanelGauntletHud : MonoBehaviour {

    private const int SECONDS_IN_ONE_MINUTE = 60;

    [SerializeField]
    private UILabel _gauntletPoint = null;
    [SerializeField]
    private UILabel _gauntletResetCounter = null;
    [SerializeField]
    private UILabel _gauntletCountdown = null;
    [SerializeField]
    private UIButton _gauntletResetButton = null;

    private GameObject _rootObject;

    private void Start()
    {
    }

    private void FixedUpdate()
    {
        if (DataManager.pvpInfo != null)
        {
            DataManager.pvpInfo.pvp_reset.refreshPVPReset();
            if (DataManager.pvpInfo.pvp_reset.reset_remaining_time > 0)
            {
                // For example, 3725 seconds gives 5 seconds, 62 % 60 = 2 minutes and 1 hour, shown
                // as "01:02:05"; hours don't wrap, so 100 or more hours show more digits.
                var seconds = DataManager.pvpInfo.pvp_reset.reset_remaining_time % SECONDS_IN_ONE_MINUTE;
                var minutes = (DataManager.pvpInfo.pvp_reset.reset_remaining_time / SECONDS_IN_ONE_MINUTE) % SECONDS_IN_ONE_MINUTE;
                var hours = ((DataManager.pvpInfo.pvp_reset.reset_remaining_time / SECONDS_IN_ONE_MINUTE) / SECONDS_IN_ONE_MINUTE);
                _gauntletCountdown.text = Text.Get("Map_Next_AP_Regen") + string.Format(" {0:D2}:", hours) + string.Format("{0:D2}:", minutes) + string.Format("{0:D2}", seconds);
            }
            else
            {
                _gauntletCountdown.text = Text.Get("Map_Next_AP_Regen") + " 00:00:00";
            }
            // The reset button is usable only while the reset count is above zero.
            _gauntletResetButton.isEnabled = (DataManager.pvpInfo.pvp_reset.reset_cnt > 0);
            UpdateResetCounter();
            string items_num = "0";
            if (DataManager.user.player.item.ContainsKey(17))	//17=pvp_trophy  ITEM.THEMEPVP
            {
                // "#,0" adds thousands separators, e.g. 12345 becomes "12,345".
                items_num = DataManager.user.player.item[17].ToString("#,0");
                _gauntletPoint.text = items_num;
            }
            else
            {
                _gauntletPoint.text = "0";
            }
        }
    }

    // エントリーポイント
    public void Initialize(GameObject seqObject)
    {
        _rootObject = seqObject;
        UpdateResetCounter();
    }

    // 武道会Hudを描画
    private void Show(bool show)
    {
    }

    // 武道会リセットボタン
    private void OnGauntletReset()
    {
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        // The HUD doesn't reset anything itself; it asks the sequence object given to Initialize
        // to do it.
        _rootObject.SendMessage("ResetPVP", false);
    }

    // 武道会詳細ボタン
    private void OnGauntletInfo()
    {
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        var loadObj = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("2D/Prefab/Common/Panel_Web")) as GameObject;
        loadObj.name = "Panel_Web";
        PanelWebDialog webDialog = loadObj.GetComponent<PanelWebDialog>();
        webDialog.SetWebViewDialog(sel =>
        {
            // Unity's null check catches the case where this HUD was destroyed before the web
            // dialog's callback runs.
            DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
            if (this == null)
            {
                return;
            }
            webDialog.Dismiss(true);
        }, Text.Get(string.Empty), DataManager.accessor.getWebURL("web/pvp"));
    }

    // 武道会シャードボタン
    private void OnGauntletShop()
    {
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        // The gauntlet mode has to be set before the sequence changes to Lottery.
        SeqLottery.SetGauntletMode();
        SequenceManager.ChangeSequence("Lottery");
    }

    // 本日のリセット残数テキスト更新
    private void UpdateResetCounter()
    {
        if (DataManager.pvpInfo.pvp_reset != null)
        {
            // For example, the localized label followed by " 2/3".
            _gauntletResetCounter.text = Text.Get("PVP_Gauntlet_Reset") + ' ' + DataManager.pvpInfo.pvp_reset.reset_cnt + '/' + DataManager.pvpInfo.pvp_reset.reset_max;
        }
        else
        {
            _gauntletResetCounter.text = Text.Get("PVP_Gauntlet_Reset") + "1/1";
        }
    }
}
