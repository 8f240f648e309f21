/*
 * Fills one leaderboard row: rank, name, points and the first main card of the player's party,
 * plus a medal colored for the top three ranks. Init keeps the entry and a parent GameObject so
 * that ViewTeam can send the player's party to the parent.
 */
using UnityEngine;

public class LeaderBoardListItem : ArenaListItem
{
	private Color gold = new Color(1f, 0.6235f, 0.0274f);
	private Color silver = new Color(0.416f, 0.583f, 0.706f);
	private Color bronze = new Color(0.66f, 0.439f, 0.451f);
	
	[SerializeField] private UISprite m_medal;
	
	private int m_diff;
	
	private int m_rank;
	
	private daArenaLeaderItem m_player;
	
	private GameObject m_parentBoard;
	
	private void ShowRank()
	{
		// The medal is enabled first so a reused row can show it again. Ranks 1, 2 and 3 get gold,
		// silver and bronze, and any other rank hides the medal.
		m_medal.enabled = true;
		switch(m_rank)
		{
		case 1:
			m_medal.color = gold;
			break;
		case 2:
			m_medal.color = silver;
			break;
		case 3:
			m_medal.color = bronze;
			break;
		default :
			m_medal.enabled = false;
			break;
		}
	}

	public void Init(daArenaLeaderItem player, MapTextureManager texManager, GameObject parent)
	{
		if(_Rank != null)
		{
			_Rank.text = player.rank.ToString();
		}
		
		if(_Name != null)
		{
			_Name.text = player.name.ToString();
		}
		
		if(_Points != null)
		{
			_Points.text = player.points.ToString();
		}
		
		// Stored, but the icon below still loads from the asset bundle.
		m_texManager = texManager;
		
		daArenaCard arenaCardData = player.party.main[0];
		
		if(_charRank != null)
		{
			_charRank.text = arenaCardData.lv.ToString();
		}
		
		charaParameter charaParam = DataManager.chara.get(arenaCardData.card_id);
		
		_plate.spriteName = Constants.JOB_PLATE_TABLE[(int)charaParam.jobtype];
		_jobIcon.spriteName = Constants.JOB_ICON_TABLE[(int)charaParam.jobtype];
		
		string TextureName = string.Format("cha_2d_icon_{0:D5}", arenaCardData.card_id);
		
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", TextureName);	
		
		StartCoroutine(DownloadTexture(TextureName));
		
		m_parentBoard = parent;
		
		m_rank = player.rank;
		
		m_player = player;
		
		ShowRank();
	}

	private void ViewTeam()
	{
		m_parentBoard.SendMessage("ViewTeam", m_player.party);
	}
}
