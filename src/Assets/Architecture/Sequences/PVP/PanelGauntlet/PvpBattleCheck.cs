/*
 * Holds icon and name slots for both players' main and sub formations; Init stores the player's
 * main and sub formation arrays from DataManager.user.player in its fields.
 */
using UnityEngine;

public class PvpBattleCheck : MonoBehaviour
{
    [SerializeField] UITexture[] m_playerMFIcon = null;
    [SerializeField] UITexture[] m_playerSFIcon = null;
    [SerializeField] UITexture[] m_oppMFIcon = null;
    [SerializeField] UITexture[] m_oppSFIcon = null;

    [SerializeField] UILabel m_playerName = null;
    [SerializeField] UILabel m_oppName = null;

    private long[] m_playerMF = null;
    private long[] m_playerSF = null;
    private long[] m_oppMF = null;
    private long[] m_oppSF = null;
    
    void Start () {
	
	}

    public void Init()
    {
        m_playerMF = DataManager.user.player.mainForm;
        m_playerSF = DataManager.user.player.subForm;
    }

    private void Display()
    {

    }
}
