/*
 * Fills one arena history row from a daArenaHistory: the opponent's name, their first main card,
 * the points change, the revenge state and the win streak. Init keeps the record and a parent
 * GameObject so that ViewTeam and Revenge can forward the opponent's data to the parent through
 * SendMessage.
 */
using UnityEngine;

public class HistoryBoardListItem : ArenaListItem
{
	[SerializeField] private UILabel m_pointsDiff;
	[SerializeField] private UILabel m_resultLabel;
	[SerializeField] private UILabel m_winstreak;
	[SerializeField] private UIButton m_viewTeamBtn;
	[SerializeField] private UIButton m_RevengeBtn;
	[SerializeField] private GameObject m_revenge;

	private int m_diff;
	private daArenaHistory m_player;
	
	private GameObject m_parentBoard;
	
	private void ShowPtsDiff()
	{
		// Only a positive change shows the "+n" label, in green with Arena_Label17; zero or a
		// negative change hides it and shows Arena_Label16 in red. Points going from 1200 to 1215
		// give "+15", while 1200 to 1190 gives -10 and the red branch.
		if(m_diff > 0)
		{
			m_pointsDiff.enabled = true;
			if(m_pointsDiff != null)
			{
				m_pointsDiff.color = Color.green;
				m_pointsDiff.text = "+" + m_diff.ToString();
				if(m_resultLabel != null)
				{
					m_resultLabel.color = Color.green;
					m_resultLabel.text = Text.Get("Arena_Label17");
				}
			}
		}
		else
		{
			m_pointsDiff.enabled = false;
			if(m_resultLabel != null)
			{
				m_resultLabel.color = Color.red;
				m_resultLabel.text = Text.Get("Arena_Label16");
			}
		}
	}
	
	public void Init(daArenaHistory history, GameObject parent)
	{
		// The assert reports a null record, and the return then leaves the row untouched.
		DebugUtils.Assert(history != null, "History is null");
		
		if(history == null)
			return;
		
		if(_Name != null)
		{
			_Name.text = history.opponent_name;
		}
		
		m_player = history;
		
		m_parentBoard = parent;
		
		daArenaCard arenaCardData = history.opp_team.main[0];
		
		if(_charRank != null)
		{
			_charRank.text = arenaCardData.lv.ToString();
		}
		
		charaParameter charaParam = DataManager.chara.get(arenaCardData.card_id);
		
		_plate.spriteName = Constants.JOB_PLATE_TABLE[(int)charaParam.jobtype];
		_jobIcon.spriteName = Constants.JOB_ICON_TABLE[(int)charaParam.jobtype];
		
		
		string TextureName = string.Format("cha_2d_icon_{0:D5}", arenaCardData.card_id);
		
		// No texture manager is used here: the icon always comes from the asset bundle through the
		// inherited DownloadTexture.
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", TextureName);	
		StartCoroutine(DownloadTexture(TextureName));
		
		m_diff = history.points_aft - history.points_bef;
		
		ShowPtsDiff();
		
		// A revenge value of 1 shows the revenge button, 2 shows the team button and the m_revenge
		// marker, and any other value shows only the team button.
		if(history.revenge == 1)
		{//意趣返し出来る状態
			if(m_RevengeBtn != null)
			{
				m_RevengeBtn.gameObject.SetActive(true);
			}
			
			if(m_viewTeamBtn != null)
			{
				m_viewTeamBtn.gameObject.SetActive(false);
			}
			
			m_revenge.SetActive(false);
		}
		else if(history.revenge == 2)
		{//意趣返し済み
			if(m_RevengeBtn != null)
			{
				m_RevengeBtn.gameObject.SetActive(false);
			}
			
			if(m_viewTeamBtn != null)
			{
				m_viewTeamBtn.gameObject.SetActive(true);
			}
			
			m_revenge.SetActive(true);
		}
		else
		{//意趣返し出来ない状態
			m_revenge.SetActive(false);
			if(m_RevengeBtn != null)
			{
				m_RevengeBtn.gameObject.SetActive(false);
			}
			
			if(m_viewTeamBtn != null)
			{
				m_viewTeamBtn.gameObject.SetActive(true);
			}
		}

		if(m_winstreak != null)
		{
			m_winstreak.text = history.win_streak.ToString();
		}
	}

	private void ViewTeam()
	{
		m_parentBoard.SendMessage("ViewTeam", m_player.opp_team);
	}
	
	private void Revenge()
	{
		// SendMessage passes one argument, so the three values travel as an array, and the
		// receiver must read them in this order: team, name, id.
		object[] objs = new object[3];	
		objs[0] = m_player.opp_team;
		objs[1] = m_player.opponent_name;
		objs[2] = m_player.opponent_id;
		
		m_parentBoard.SendMessage("Revenge", objs);
	}
}
