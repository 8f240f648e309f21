/*
 * Each of two handlers plays the touch sound effect, then asks the Game Center manager singleton
 * to show either the achievements overlay or the leaderboard view.
 */
using UnityEngine;

public class PanelSocialList : MonoBehaviour {
	
	private GameObject rootObject;
	
	public void Initialize(GameObject menuObject)
	{
		rootObject = menuObject;
	}
	
	void OnClickAchievements()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		GameCenterManager.Instance.ShowAchievementsOverlay();
	}
	
	void OnClickLeaderboards()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		GameCenterManager.Instance.ShowLeaderboardUI();
	}
	
} // End of PanelSocialList
