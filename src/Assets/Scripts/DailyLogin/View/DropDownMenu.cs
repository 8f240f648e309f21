/*
 * Toggles a dropdown. ShowDropDown flips the shown state, plays the tween forward or back and
 * hides every label and line. ShowLabels then makes them visible only while the menu is shown, so
 * labels appear only if ShowLabels runs after ShowDropDown has opened the menu.
 */
using UnityEngine;

public class DropDownMenu : MonoBehaviour 
{
    public GameObject[] m_label;
    public GameObject[] m_lines;
    public UITweener m_tweenIn;
    bool is_Showing;

    // Use this for initialization
    void Start () 
    {
        is_Showing = false;
        foreach (GameObject item in m_label)
        {
            if (item != null)
            {
                item.SetActive(false);
            }
        }

        foreach (GameObject item in m_lines)
        {
            if (item != null)
            {
                item.SetActive(false);
            }
        }
    }

    void ShowDropDown()
    {
        // Labels are hidden on both opening and closing, so they never show while the tween is
        // moving.
        is_Showing = !is_Showing;
        if (m_tweenIn != null)
        {
            m_tweenIn.Play(is_Showing);
        }
        foreach (GameObject item in m_label)
        {
            if (item != null)
            {
                item.SetActive(false);
            }
        }
        foreach (GameObject item in m_lines)
        {
            if (item != null)
            {
                item.SetActive(false);
            }
        }
    }

    void ShowLabels()
    {
        // Keeps labels hidden when a call arrives after the menu was closed.
        if (!is_Showing)
        {
            return;
        }

        foreach (GameObject item in m_label)
        {
            if (item != null)
            {
                item.SetActive(true);
            }
        }
        foreach(GameObject item in m_lines)
        {
            if (item != null)
            {
                item.SetActive(true);
            }
        }
    }
    
}
