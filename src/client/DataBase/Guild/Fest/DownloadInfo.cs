/*
 * Holds one download's index, file info and WebClient, and turns the client's progress into padded
 * percent text.
 */
using UnityEngine;


public class DownloadInfo
{
    public int index;
    public DeliverFileInfo info;
    public WebClient www;

    /// <summary>
    /// ダウンロードの進行状況
    /// </summary>
    /// <value>The get progress text.</value>
    public string getProgressText
    {
        get
        {
            if (www == null)
            {
                return string.Empty;
            }
            // Truncates rather than rounds: a progress of 0.456 gives 45, formatted as " 45%".
            return string.Format("{0, 3}%", (int)(www.progress * 100));
        }
    }
}
