/*
 * Checks mission claims, daily login boxes, an achievement and leaderboards, starting from the
 * Map. Notices closes the start-up panels. Drawer also cancels the Map's common dialog and opens
 * the mission drawer, whose item paths begin with List.
 */
using System.IO;
using Xunit;

// Missions, achievements and the daily login bonus.
public class MissionTests
{
	const string Notices = "wait 1; send Panel_Web OnClickClose; wait 3; send Panel_DailyLogin(Clone) OnClickDailyLoginExit; wait 3; ";
	const string Drawer = Notices + "send SeqMap/_nullCommonDialog/Panel_Common Cancel; wait 2; tap _quickInfo/_openMissionData; wait 3; ";
	const string List = "_quickInfo/_tweenPanel/PanelMissionNormal(Clone)/_uiTable/";

	static string Run(string commands)
	{
		return Host.Run(Host.ToMap + commands, Host.ReturningPlayer());
	}

	[Fact]
	public void AMissionRewardIsClaimedOnceAndEventMissionsFollow()
	{
		// After the dialog is confirmed, the drawer button is tapped twice, and the dump after the
		// second tap is where the event mission is expected.
		string screen = Run(Drawer + "dump; send " + List + "00_MissionItem_000003 OnSelectItem; wait 3; dump; send Panel_GetItem Tap; wait 3; "
			+ "send " + List + "00_MissionItem_000004 OnSelectItem; wait 3; dump; send PanelMissionNormal(Clone)/_nullCommonDialog/Panel_Common OK; wait 3; "
			+ "tap _quickInfo/_openMissionData; wait 2; tap _quickInfo/_openMissionData; wait 3; dump");
		Assert.Contains("_successNum  1/4", screen);
		Assert.Contains("_title  Clear 3 quests", screen);
		Assert.Contains("Label  5 x Magic Gem", screen);
		Assert.Contains("_successNum  2/4", screen);
		Assert.Contains("_txtMessage  This reward has already been received.", screen);
		Assert.Contains("_title  Event: defeat 10 goblins", screen);
	}

	[Fact]
	public void AMissionExplainsItselfAndLeadsToItsQuest()
	{
		string screen = Run(Drawer + "send " + List + "01_MissionItem_000002 OnTapInfo; wait 2; dump; send " + List + "01_MissionItem_000002 OnClickGo; until Map; wait 3; dump");
		Assert.Contains("_txtDialog  Clear the quest Departure in Harbor Town.", screen);
		Assert.Contains("_txtPlaceName  Harbor Town", screen);
	}

	[Fact]
	public void TheDailyLoginBoxesOpenThenTheNextNoticeFollows()
	{
		string screen = Run("wait 1; send Panel_Web OnClickClose; wait 3; dump; tap DailyLoginBox_02; wait 3; dump; send Panel_DailyLogin(Clone) OnClickDailyLoginExit; wait 3; dump");
		Assert.Contains("defaultSprite  btl_gui_tresure_info_02", screen);
		Assert.Contains("_rewardCountLabel  0/1", screen);
		// Only the last dump must show the Download title, which is the notice that follows the
		// login bonus.
		Assert.Contains("_titleLabel  Download", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void ARankAchievementIsKeptWhileGameCenterIsSignedOut()
	{
		// The data folder is kept in a local so that playerprefs.txt can be read after the host
		// exits.
		string data = Host.ReturningPlayer();
		// This battle gets no auto command, only the long wait before one screentap. The dump then
		// checks a level of 13, one above the 12 the HUD shows at start.
		string screen = Host.Run(Host.ToMap + "send AreaIcon_0001 Tap; wait 4; send Landmark_1 Tap; wait 4; send QuestListItem_00 Execute; wait 4; send HelperInfoItem 00 OnClickPanel; wait 3; "
			+ "send Panel_PartyCheck(Clone) OnClickDecide; wait 1.3; until Battle; wait 150; screentap; wait 20; dump", data);
		Assert.Contains("_txtLvNow  13", screen);
		// The \t escapes in the literal stand for real tabs, so the prefs line must be tab
		// separated.
		Assert.Contains("s\tACH+100000001\t2", File.ReadAllText(Path.Combine(data, "playerprefs.txt")));
	}

	[Fact]
	public void LeaderboardsFromTheOptionMenuNeedASignIn()
	{
		string screen = Run(Notices + "send SeqMap/_nullCommonDialog/Panel_Common OK; until Option; wait 5; send Panel_Common OK; wait 1; tap Leaderboard_7; wait 2; dump");
		Assert.Contains("Leaderboard_7  menu_icon_selected_08", screen);
		Assert.Contains("_txtMessage  Could not sign in to Google Play Games.", screen);
	}
}
