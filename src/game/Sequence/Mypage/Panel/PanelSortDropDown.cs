/*
 * Opens and closes a dropdown menu by playing its `TweenPosition` forward or in reverse. The
 * labels are hidden when the tween starts and turned back on through `ShowLabels`.
 */
using UnityEngine;

public class PanelSortDropDown : MonoBehaviour
{
    [SerializeField]
    private GameObject m_dropDownMenu;
    [SerializeField]
    private UILabel[] m_label;
    [SerializeField]
    private UILabel m_activated;

    private TweenPosition m_tweener;
    private bool m_flagDrop;

    // Use this for initialization
    void Start()
    {
        m_tweener = m_dropDownMenu.GetComponent<TweenPosition>();
        // Only logs if the component is missing. `m_tweener` then stays null.
        if (!m_tweener)
        {
            DebugUtils.LogError("TweenPosition Component cannot be found.");
        }
        m_flagDrop = false;
    }

    void ToShowLabels(bool show)
    {
        foreach (UILabel label in m_label)
        {
            label.enabled = show;
        }
    }

    public void DropDown()
    {
        // True plays forward to open the menu, and false plays in reverse to close it.
        m_flagDrop = !m_flagDrop;
        ToShowLabels(false);
        m_tweener.Play(m_flagDrop);
    }

    void ShowLabels()
    {
        ToShowLabels(true);
    }

    public void SetActivatedText(string p_str)
    {
        m_activated.text = p_str;
    }
}
