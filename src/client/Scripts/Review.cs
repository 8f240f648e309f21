/*
 * Wraps a Java helper object that shows a rate-this-app popup. The helper is created once and
 * cached in a static field, either in Start or on the first popup. During the tutorial,
 * ShowRatingPopup does nothing and returns false.
 */
using UnityEngine;

public class Review : MonoBehaviour {

    private static AndroidJavaObject utilClass = null;
    private static bool _askForReview(string p_gameobject, string p_callback, string p_Url, string p_Title, string p_Body , string p_Btn1, string p_Btn2)
    {
        if (utilClass == null) {
            utilClass = new AndroidJavaObject("sg.galnovo.chainchronicleglobal.AskForReview");
        }
        // The GameObject and callback names are passed through alongside the URL and localized
        // texts.
        utilClass.Call("showRateThisAppPopup", p_Url, p_Title, p_Body,p_Btn1,p_Btn2,p_gameobject,p_callback);
        // The result is the helper's own willPrompt answer, read after the show request.
        return utilClass.Call<bool>("willPrompt");
    }
    // Use this for initialization
    void Start () 
    {
        if (utilClass == null) {
            utilClass = utilClass = new AndroidJavaObject("sg.galnovo.chainchronicleglobal.AskForReview");
        }
    }
    
    // Update is called once per frame
    void Update () {

    }

    public static bool ShowRatingPopup(string p_url,string p_gameObject,string p_callback )
    {
        bool willprompt = false;
        if ( TutorialManager.IsTutorial() == false)
        {
            // The title, body and both button labels come from the text table.
            willprompt = _askForReview(p_gameObject,p_callback,p_url, Text.Get("Rating_Popup_Title"), Text.Get("Rating_Popup_Body") , Text.Get("Rating_Popup_Yes"), Text.Get("Rating_Popup_Later"));
        }
        return willprompt;
    }
}
