/*
 * Slides a drop-down menu in and out with its TweenPosition, hiding the listed labels while it
 * moves. DropDown flips the direction and starts the tween, and ShowLabels turns the labels back
 * on afterwards.
 */
using UnityEngine;

public class PanelDropDown : MonoBehaviour {
    [SerializeField]
    private GameObject  m_dropDownMenu; // タップ時にドロップダウンするインフォメーション
    [SerializeField]
    private UILabel[]   m_label;
    private TweenPosition   m_tweener;  // 位置移動補間処理コンポーネント
    private bool    m_flagDrop;         // ドロップダウンフラグ

    /// <summary>
    /// 初期化処理
    /// </summary>
    void Start()
    {
        // 位置移動補間コンポーネント取得
        m_tweener = m_dropDownMenu.GetComponent<TweenPosition>();
        if (!m_tweener)
        {
            DebugUtils.LogError("TweenPosition Component cannot be found.");
        }

        m_flagDrop = false;
    }

    private void ToShowLabels(bool show)
    {
        foreach (UILabel label in m_label)    {
            // ラベルの表示・非表示を切り替え
            label.enabled = show;
        }
    }

    /// <summary>
    /// ドロップダウンメニューのスライド開始
    /// ※ボタンから呼ばれる
    /// </summary>
    private void DropDown()
    {
        // The flag flips on each call, so true plays the tween forward to open the menu and false
        // plays it in reverse to close it.
        m_flagDrop = !m_flagDrop;

        // ドロップダウン時にラベルの表示を切る
        // 動かした跡を残さない為
        ToShowLabels(false);

        // 位置移動補間のスタート
        m_tweener.Play(m_flagDrop);
    }

    /// <summary>
    /// ドロップダウン中は表示が更新されなかっため
    /// 終了後にラベルを再度表示する
    /// ※Tween→Tween ACtion→EventDelegate で呼ばれる
    /// </summary>
    private void ShowLabels()
    {
        ToShowLabels(true);
    }
}
