/*
 * Tabbed arena window with leaderboard, battle history and reward pages. Init finds the map
 * texture manager and the drop-down, then calls CheckCurrentSelection. That method enables every
 * tab except the current one and shows its page; for the leaderboard or history it requests data
 * from the server and rebuilds the grid in the callback. Each list item is given this object.
 * ViewTeam opens a team display as a child, and Revenge, which takes party, name and id in an
 * object array, opens a revenge panel. Close shows the drop-down again and destroys the window.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelLeaderHistoryBoard : MonoBehaviour {

    public enum Selection
    {
        LEADER = 0,
        HISTORY,
        REWARD,
        /// <summary>
        /// TOTAL has no case in CheckCurrentSelection, so selecting it changes nothing there.
        /// </summary>
        TOTAL,
    }

    [SerializeField]
    UIButton  m_LeaderTab;
    [SerializeField]
    UIButton m_HistoryTab;
    [SerializeField]
    UIButton m_RewardTab;

    [SerializeField]
    GameObject m_LeaderBoard;
    [SerializeField]
    GameObject m_HistoryBoard;
    [SerializeField]
    GameObject m_RewardBoard;

    [SerializeField]
    UIGrid m_leaderGrid;
    [SerializeField]
    UIGrid m_historyGrid;

    /// <summary>
    /// The team display currently open, if any.
    /// </summary>
    GameObject m_viewTeam;

    Selection m_currentSelection;

    daArenaLeaderItem[] m_leaderBoardList;
    daArenaHistory[] m_historyBoardList;

    List<GameObject> m_leaderobjList;
    List<GameObject> m_historyobjList;
    MapTextureManager m_texManager;

    GameObject m_dropdown;

	// Use this for initialization
    public void Init(Selection current)
    {
        m_currentSelection = current;
        m_leaderobjList = new List<GameObject>();
        m_historyobjList = new List<GameObject>();

        GameObject manager = GameObject.Find("MapTextureManager");
        if (manager != null)
        {
            m_texManager = manager.GetComponent<MapTextureManager>();
        }
        m_dropdown = GameObject.Find("DropDown");
        CheckCurrentSelection();
    }

    void Update()
    {
        // Android back closes the window only while no team display is open over it.
        if(SequenceManager.IsAndroidBack() && m_viewTeam == null)
        {
            Close();
        }
    }

    void LoadLeaderBoardInfo()
    {
        SequenceManager.ShowProgressIcon(true);
        DataManager.accessor.ArenaLeaderBoard(delegate(object[] result)
        {
            SequenceManager.ShowProgressIcon(false);
            DP_RESULT dpResult = (DP_RESULT)((int)result[0]);
            // Only a success result rebuilds the board; other results just hide the progress icon.
            if(dpResult == DP_RESULT.NONE)
            {
                m_leaderBoardList = (daArenaLeaderItem[])result[1];
                CreateLeaderBoard();
                
            }
        });

        
    }

    void CreateLeaderBoard()
    {

        List<int> ids = new List<int>();

        if (m_leaderBoardList == null || m_leaderBoardList.Length == 0)
        {
            DebugUtils.LogError("Unable to create leaderboard");
            return;
        }

        // Old items are destroyed immediately, so the Reposition call later in the same frame lays
        // out only the new ones.
        foreach(GameObject o in m_leaderobjList)
        {
            Object.DestroyImmediate(o);
        }

        m_leaderobjList.Clear();

        for (int i = 0; i < m_leaderBoardList.Length; i++)
        {
            GameObject item = NGUITools.AddChild(m_leaderGrid.gameObject, Resources.Load("2D/Prefab/Arena/LeaderBoardListItem") as GameObject);
            item.name = m_leaderBoardList[i].rank.ToString();
            item.transform.localPosition = new Vector3(0, 0, -1);
            item.GetComponent<LeaderBoardListItem>().Init(m_leaderBoardList[i], m_texManager, this.gameObject);
            // Each entry registers only its first main member's card id, so every entry needs a
            // main[0].
            ids.Add(m_leaderBoardList[i].party.main[0].card_id);
            m_leaderobjList.Add(item);
        }

        m_leaderGrid.Reposition();
        if (m_texManager != null && ids.Count > 0)
        {
            m_texManager.AppendIconList(ids);
        }
    }

    void LoadHistoryBoardInfo()
    {
        SequenceManager.ShowProgressIcon(true);
        DataManager.accessor.ArenaHistoryBoard(delegate(object[] result)
        {
            SequenceManager.ShowProgressIcon(false);
            DP_RESULT dpResult = (DP_RESULT)((int)result[0]);
            if (dpResult == DP_RESULT.NONE)
            {
                m_historyBoardList = (daArenaHistory[])result[1];
                CreateHistoryBoard();
            }
            else
            {
                SystemWindow.SetErrorWindow(delegate(bool ret)
                {
                    
                }, Text.Get("Arena_Error_2"), Text.Get("U_Panel_Common_17"), null);
            }
        });
    }

    void CreateHistoryBoard()
    {
        // An empty history returns early and leaves any earlier items in place.
        if(m_historyGrid == null || m_historyBoardList.Length == 0)
        {
            return;
        }

        foreach (GameObject o in m_historyobjList)
        {
            Object.DestroyImmediate(o);
        }

        m_historyobjList.Clear();
        for (int i = 0; i < m_historyBoardList.Length; i++)
        {
            GameObject item = NGUITools.AddChild(m_historyGrid.gameObject, Resources.Load("2D/Prefab/Arena/HistoryBoardListItem") as GameObject);
            item.transform.localPosition = new Vector3(0, 0, -1);
            item.GetComponent<HistoryBoardListItem>().Init(m_historyBoardList[i],this.gameObject);
            m_historyobjList.Add(item);

        }

        m_historyGrid.Reposition();
    }

    void CheckCurrentSelection()
    {
        switch (m_currentSelection)
        {
            case Selection.LEADER:
                m_LeaderTab.isEnabled = false;
                m_HistoryTab.isEnabled = true;
                m_RewardTab.isEnabled = true;

                m_LeaderBoard.SetActive(true);
                m_HistoryBoard.SetActive(false);
                m_RewardBoard.SetActive(false);
                LoadLeaderBoardInfo();
                break;
            case Selection.HISTORY:
                m_LeaderTab.isEnabled = true;
                m_HistoryTab.isEnabled = false;
                m_RewardTab.isEnabled = true;

                m_LeaderBoard.SetActive(false);
                m_HistoryBoard.SetActive(true);
                m_RewardBoard.SetActive(false);
                LoadHistoryBoardInfo();
                break;
            case Selection.REWARD:
                m_LeaderTab.isEnabled = true;
                m_HistoryTab.isEnabled = true;
                m_RewardTab.isEnabled = false;

                m_LeaderBoard.SetActive(false);
                m_HistoryBoard.SetActive(false);
                m_RewardBoard.SetActive(true);
                break;
        }
    }

    void Close()
    {
        if (m_dropdown != null)
        {
            m_dropdown.SendMessage("ShowDropDown");
        }
        DestroyObject(base.gameObject);
    }

    /// <summary>
    /// Tabs are matched by GameObject name. An unknown name keeps the current page but still
    /// reloads it.
    /// </summary>
    void TabSelected(GameObject obj)
    {

        if (obj.name == "HistoryTab")
        {
            m_currentSelection = Selection.HISTORY;
        }
        else if (obj.name == "LeaderTab")
        {
            m_currentSelection = Selection.LEADER;
        }
        else if (obj.name == "RewardTab")
        {
            m_currentSelection = Selection.REWARD;
        }
        CheckCurrentSelection();
    }

    void ViewTeam(daParty party)
    {
        m_viewTeam = NGUITools.AddChild(base.gameObject, Resources.Load("2D/Prefab/Arena/Panel_ArenaTeamDisplay") as GameObject);
        // History entries pass false for the title choice; the other pages use the default.
        if (m_currentSelection == Selection.HISTORY)
        {
            m_viewTeam.GetComponent<PanelArenaTeamDisplay>().Init(party, m_texManager, false);
        }
        else
        {
            m_viewTeam.GetComponent<PanelArenaTeamDisplay>().Init(party, m_texManager);
        }


        m_viewTeam.transform.localPosition = new Vector3(0, 0, -200);
    }

    void Revenge(object[] obj)
    {
        // obj must hold the party, name and id in that order.
        daParty party = (daParty)obj[0];
        string name = (string)obj[1];

        int id = (int)obj[2];

        // The revenge panel is created at scene root rather than under this window. This window is
        // passed to it as the lobby that receives refresh messages.
        GameObject revenge = Instantiate(Resources.Load("2D/Prefab/Arena/Panel_ArenaRevenge")) as GameObject;

        PanelArenaRevenge r = revenge.GetComponentInChildren<PanelArenaRevenge>();
        r.gameObject.SetActive(true);
        r.Init(party, id, name, m_texManager, base.gameObject);
    }
}
