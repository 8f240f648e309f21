/*
 * Fills the map screen's status panel from DataManager: the stamina text and gauge, the time until
 * the next stamina point, a mission icon chosen by mission progress, and the player's name, level
 * and experience gauge. Each Update method reads DataManager directly and can be called on its own
 * whenever that data changes. SetActive and ShowInfoPanelOnly only switch visibility and input.
 */
using UnityEngine;

public class PanelGameInfo : MonoBehaviour {

    /// <summary>
    /// 通常時に表示するオブジェクト
    /// </summary>
    public GameObject _nullItems;

    /// <summary>
    /// ミッションボタン
    /// </summary>
    public GameObject _btnMission;

    /// <summary>
    /// ミッションステータスアイコン
    /// </summary>
    public UISprite _missionIcon;

    /// <summary>
    /// ミッションアイコン エフェクト
    /// </summary>
    public GameObject _missionIconEffect;

    /// <summary>
    ///プレイヤー名
    /// </summary>
    public UILabel _playerName;

    /// <summary>
    /// プレイヤーLv
    /// </summary>
    public UILabel _playerLv;

    /// <summary>
    /// 経験値ゲージ
    /// </summary>
    public UIFilledSprite _lvGage;

    /// <summary>
    /// AP回復時間
    /// </summary>
    public GameObject _nullApTime;

    /// <summary>
    /// AP回復時間
    /// </summary>
    public UILabel _apTime;

    /// <summary>
    /// AP値
    /// </summary>
    public UILabel _apVal;

    /// <summary>
    /// AP値
    /// </summary>
    public UILabel _apValShadow;

    /// <summary>
    /// AP値
    /// </summary>
    public UIFilledSprite _apGage;

    /// <summary>
    /// Sprite names for the mission icon, chosen in UpdateMissionStatus: the flag when nothing is
    /// cleared, the clown when some missions are cleared, and the star when all of them are.
    /// </summary>
    private readonly string _iconFlag   = "mission_status_icon01a";
    private readonly string _iconClown  = "mission_status_icon02a";
    private readonly string _iconStar   = "mission_status_icon03";

    // Use this for initialization
    void Start () {
    }
    
    // Update is called once per frame
    void Update () {
    }

    /// <summary>
    /// 有効・無効設定
    /// </summary>
    public void SetActive(bool active) {
        _nullItems.SetActive(active);
    }

    /// <summary>
    /// ボタン類は非表示の情報表示のみ
    /// </summary>
    public void ShowInfoPanelOnly() {
        _nullItems.SetActive(true);
        // Turning the colliders off keeps the panel visible while taps no longer reach it or the
        // mission button.
        _nullItems.collider.enabled = false;
        _btnMission.collider.enabled = false;
        _missionIconEffect.SetActive(false);
    }

    /// <summary>
    /// マップ画面のステータス更新を行う
    /// </summary>
    public void UpdateMapDispStatus(int stamina)
    {
        // A stamina of zero or less means no override, so the stored current stamina is shown
        // instead.
        int nowStamina = (stamina > 0 ? stamina : DataManager.user.player.staminaNow);
        int maxStamina = DataManager.user.player.staminaMax;
        // Ratio for the gauge: for example, 30 of 60 gives 0.5.
        float staminaGage = (float)nowStamina / maxStamina;

        // 現在のAP値
        _apVal.text = nowStamina + "/" + maxStamina;
        _apValShadow.text = nowStamina + "/" + maxStamina;

        // AP値ゲージ
        _apGage.fillAmount = staminaGage;

        if (nowStamina >= maxStamina) {
            // AP が満タンの属性値の更新は行わない
            _nullApTime.SetActive(false);
        } else {
            _nullApTime.SetActive(true);

            // 次のAP回復するまでの時間
            int second    = DataManager.user.player.staminaFillTime;
            // The seconds left until the next point are the remainder of the fill time over the
            // recovery interval. With 700 and 300 that is 100, shown as " 1:40" because the
            // minutes are padded to a width of two.
            int recoverSec= second % DataManager.config.stamina_recover;
            // An exact multiple leaves 0, which is shown as a full interval instead: for example,
            // 600 and 300 give " 5:00".
            recoverSec    = (recoverSec == 0 ? DataManager.config.stamina_recover : recoverSec);
            int min       = (int)(recoverSec / 60);
            int sec       = (recoverSec % 60);
            _apTime.text  = string.Format("{0,2}:{1:D2}", min, sec);
        }
    }

    /// <summary>
    /// ミッションステータスアイコンの更新を行う
    /// </summary>
    public void UpdateMissionStatus() {

        // ミッションクリア エフェクト
        _missionIconEffect.SetActive(false);

        // The checks run from most to least complete. The effect turned off above comes back on
        // only when some missions are cleared but not all.
        bool isAllClear = DataManager.missionlist.CompleteAllMission();

        if (isAllClear) {
            _missionIcon.spriteName = _iconStar;
        }
        else {
            bool isExistClear = DataManager.missionlist.IsExistClearedMission();
            if (isExistClear) {
                _missionIcon.spriteName = _iconClown;
                _missionIconEffect.SetActive(true);
            }
            else {
                _missionIcon.spriteName = _iconFlag;
            }
        }
        // Resizes the sprite to match the size of the newly chosen sprite.
        _missionIcon.MakePixelPerfect();
    }

    /// <summary>
    /// 最新のプレイヤー情報を画面に反映
    /// </summary>
    public void UpdatePlayerInfo()
    {
        // Does nothing until both the user data and the player data exist.
        if (DataManager.user != null && DataManager.user.player != null)
        {
            // プレイヤー名
            string name = DataManager.user.player.name;
            _playerName.text = name;


            // プレイヤーレベル
            int lv = DataManager.user.player.lv;
            _playerLv.text = lv.ToString();

            // プレイヤーを取得した経験値
            float levelGage = (float)DataManager.user.player.disp_exp / DataManager.user.player.next_exp;
            _lvGage.fillAmount = levelGage;
        }
    }
}
