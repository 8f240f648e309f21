/*
 * Checks the Map scene's home, banners, HUD, area maps, quest start, AP recovery and one-time deal
 * by driving the host and searching its dumps. Run prefixes Home and gives each call a fresh
 * returning-player data copy, so a test that calls Run twice starts two independent processes.
 * WinDeparture is a shared prefix that wins the Departure quest on auto and leaves the town. The
 * steps appended to it therefore start with the AP and stones that win leaves.
 */
using Xunit;

// The Map scene: home, areas, towns and starting a quest.
public class MapTests
{
	/// <summary>
	/// The daily login panel is not dismissed here; the stone shop test closes it as its own first
	/// step.
	/// </summary>
	const string Home = Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 5; ";

	static string Run(string commands)
	{
		return Host.Run(Home + commands, Host.ReturningPlayer());
	}

	[Fact]
	public void HomeShowsThePlayerTheWorldAndItsBanners()
	{
		string screen = Run("dump; send Panel_Home SelectPullTab; wait 3; dump; send AreaIcon_0002 Tap; wait 2; dump");
		Assert.Contains("_playerName  Aldo", screen);
		Assert.Contains("_labelName  Yggdra Plains", screen);
		Assert.Contains("_labelName  Ember Coast", screen);
		Assert.Contains("_presentNum  2", screen);
		Assert.Contains("_bannerTex  texture banner_gacha_01", screen);
		Assert.Contains("_questTitle  1-1. Festival Lanterns", screen);
		Assert.Contains("_questTitle  1-2. The Lost Caravan", screen);
		Assert.Contains("_homeDetail  The continent where the story begins.", screen);
		Assert.Contains("Reach player rank [00ff00]20[-] to open the next area.", screen);
	}

	[Fact]
	public void HomeBannersAndThePresentButtonLeadToTheirScenes()
	{
		// These are two separate processes on separate data, so the Present check does not start
		// from the Lottery scene.
		Assert.Contains("scene Lottery", Run("send 001_TopBannerItem SelectEvent; until Lottery; dump"));
		Assert.Contains("scene Present", Run("send Panel_Home SelectPresent; until Present; dump"));
	}

	[Fact]
	public void HomeBannersLeadToComposeAndToAnInformationPage()
	{
		Assert.Contains("scene Compose", Run("send 003_TopBannerItem SelectEvent; until Compose; dump"));
		string screen = Run("send 004_TopBannerItem SelectEvent; wait 2; dump");
		// The 【】 brackets are full-width characters and must match the dump exactly.
		Assert.Contains("_titleLabel  【Information】", screen);
		Assert.Contains("WebViewObject  http://webapp.example/en/web/info/campaign", screen);
	}

	[Fact]
	public void TheEventBannerPlaysTheEventsOpeningDramaAndLeadsToItsArea()
	{
		// Three screentaps advance the opening drama, and until Map waits for the event's area;
		// only the last dump is checked for it.
		string screen = Run("dump; send 008_TopBannerItem SelectEvent; until Event; wait 2; dump; screentap; wait 2; screentap; wait 2; screentap; until Map; wait 5; dump");
		Assert.Contains("_bannerTex  texture banner_travel_event_01", screen);
		Assert.Contains("_txtDialog  Lanterns light the square tonight, Aldo.", screen);
		string last = screen.Substring(screen.LastIndexOf("scene "));
		Assert.StartsWith("scene Map", last);
		Assert.Contains("_labelName  Lantern Square", last);
		Assert.Contains("_txtCoverName  Lantern Festival", last);
	}

	[Fact]
	public void TheHudAndTheQuickInfoDrawerShowThePlayer()
	{
		string screen = Run("tap _openPlayerData; wait 2; dump; tap Tab_MissionNormal; wait 2; dump");
		Assert.Contains("_playerLv  12", screen);
		Assert.Contains("_apVal  40/40", screen);
		Assert.Contains("_itemNum_Stone  25", screen);
		Assert.Contains("_itemNum_Gold  12,000", screen);
		Assert.Contains("_ownCardNum  8/100", screen);
		Assert.Contains("_restExpVal  800", screen);
		Assert.Contains("_title  Clear 3 quests", screen);
	}

	[Fact]
	public void TheCardBoxIsExpandedForAStone()
	{
		// The first dump holds the confirmation and the second holds the result after OK. Starting
		// from 25 stones, paying 10 leaves the 15 that the reopened drawer shows, and storage
		// grows from 100 to 105.
		string screen = Run("send SeqMap ExpandCardMaxNum; wait 1; dump; send Panel_Common OK; wait 3; dump; send Panel_Common OK; wait 1; tap _openPlayerData; wait 2; dump");
		Assert.Contains("_txtMessage  Use 10 Stones to expand the unit storage?", screen);
		Assert.Contains("100[-] -> [DC143C]105[-] Stones25", screen);
		Assert.Contains("_txtMessage  Unit storage expanded to 105.", screen);
		Assert.Contains("_itemNum_Stone  15", screen);
	}

	[Fact]
	public void ALimitedDealFollowsAQuestThatLeftLittleAPAndIsNotPaid()
	{
		const string Win = "BattleManager/_panelBattleGUI/_parentResult/_panelResultWin(Clone)";
		// Wins Departure on auto, confirms the helper window on the win panel and returns to the
		// Map, where the one-time deal appears. Buying is logged as not paid. After a trip to the
		// Party scene and back, the last dump must not contain the deal panel.
		string screen = Run("send AreaIcon_0001 Tap; wait 3; send Landmark_1 Tap; wait 3; send QuestListItem_00 Execute; wait 3; send HelperInfoItem 00 OnClickPanel; wait 3; "
			+ "send Panel_PartyCheck(Clone) OnClickDecide; until Battle; wait 12; send BattleManager/_panelBattleGUI OnAutoButton; wait 96; screentap; wait 15; screentap; wait 2; "
			+ "send " + Win + "/_nullHelperWindow/Panel_Common(Clone) OK; wait 3; until Map; wait 5; dump; send Panel_OneTimeDeal(Clone) OnClickBuy; wait 3; dump; "
			+ "send Panel_OneTimeDeal(Clone)/Panel_Common(Clone) OK; wait 1; send Panel_OneTimeDeal(Clone) OnClickClose; wait 3; "
			+ "tap SeqMap/_mainMenu/_nullMenuItems/Btn_Party; until Party; wait 2; send SeqParty OnClickMap; until Map; wait 5; dump");
		Assert.Contains("_txtName  10 Stones", screen);
		Assert.Contains("_txtPrice  99", screen);
		Assert.Contains("[billing] Buy(stone_010): not paid", screen);
		Assert.Contains("_txtMessage  The purchase was not made.", screen);
		Assert.DoesNotContain("Panel_OneTimeDeal", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void TheAreaMapShowsPlacesRoutesAndTheirQuests()
	{
		string screen = Run("send AreaIcon_0001 Tap; wait 4; dump; send Landmark_3 Tap; wait 3; dump; send Panel_QuestDigest Close; wait 1; send TargetIcon_2_3_0 Tap; wait 6; dump");
		Assert.Contains("_areaName  Yggdra Plains", screen);
		Assert.Contains("_labelName  Misty Forest", screen);
		Assert.Contains("TargetIcon_2_3_0", screen);
		Assert.Contains("_placeName  Old Castle", screen);
		Assert.Contains("_chapterLabel  1-4", screen);
		Assert.Contains("_helperName  Lia", screen);
	}

	[Fact]
	public void AQuestNeedsItsAPAndStartsTheBattle()
	{
		// QuestListItem_01 is refused for lack of AP. QuestListItem_00 then goes through the
		// helper and the party check, and 1.3 seconds after deciding the HUD reads 35/40, against
		// the 40/40 shown at start.
		string screen = Run("send AreaIcon_0001 Tap; wait 4; send Landmark_1 Tap; wait 4; dump; send QuestListItem_01 Execute; wait 2; dump; send Panel_Common OK; wait 2; "
			+ "send QuestListItem_00 Execute; wait 4; send HelperInfoItem 00 OnClickPanel; wait 3; dump; send Panel_PartyCheck(Clone) OnClickDecide; wait 1.3; dump; until Battle; dump");
		Assert.Contains("_txtPlaceName  Harbor Town", screen);
		Assert.Contains("_titleTxt  Dragon's Den", screen);
		Assert.Contains("_txtMessage  Not enough AP.", screen);
		Assert.Contains("_txtQuestName  Departure", screen);
		Assert.Contains("_apVal  35/40", screen);
		Assert.Contains("scene Battle", screen);
	}

	/// <summary>
	/// The route ends with OnTapExit out of the town, so tests that append to it begin their own
	/// steps by tapping Landmark_2.
	/// </summary>
	const string WinDeparture = "send AreaIcon_0001 Tap; wait 3; send Landmark_1 Tap; wait 3; send QuestListItem_00 Execute; wait 3; send HelperInfoItem 00 OnClickPanel; wait 3; "
		+ "send Panel_PartyCheck(Clone) OnClickDecide; until Battle; wait 12; send BattleManager/_panelBattleGUI OnAutoButton; wait 96; screentap; wait 15; screentap; wait 2; "
		+ "send BattleManager/_panelBattleGUI/_parentResult/_panelResultWin(Clone)/_nullHelperWindow/Panel_Common(Clone) OK; wait 3; until Map; wait 5; send SeqMap OnTapExit; wait 4; ";

	[Fact]
	public void AClearedTownQuestOpensItsRewardBoxAndItsTicketRecoversAP()
	{
		// Clearing QuestListItem_04 fills the progress bar and grants a Masterpiece Ticket. After
		// the reward box is tapped, QuestListItem_05 asks for more AP than is left and offers that
		// ticket, and OK restores AP to 40/40 with the helper list open.
		string screen = Run("send AreaIcon_0001 Tap; wait 3; send Landmark_2 Tap; wait 3; send QuestListItem_04 Execute; wait 3; send HelperInfoItem 00 OnClickPanel; wait 3; "
			+ "send Panel_PartyCheck(Clone) OnClickDecide; until Battle; wait 12; send BattleManager/_panelBattleGUI OnAutoButton; wait 96; screentap; wait 15; screentap; wait 2; "
			+ "send BattleManager/_panelBattleGUI/_parentResult/_panelResultWin(Clone)/_nullHelperWindow/Panel_Common(Clone) OK; wait 3; until Map; wait 6; dump; "
			+ "send Panel_GetItem Tap; wait 2; send QuestListItem_05 Execute; wait 2; dump; send Panel_Common OK; wait 4; dump");
		Assert.Contains("Sprite  main_gui_Progress_Fill_01", screen);
		Assert.Contains("Label  1 x Masterpiece Ticket", screen);
		Assert.Contains("Panel_GetItem_Info(Clone)  Quest reward obtained!", screen);
		Assert.Contains("_txtMessage  [ff0000]Not enough AP.[-]\\nUse a Masterpiece ticket to recover AP?\\n(Owned: 1)", screen);
		string last = screen.Substring(screen.LastIndexOf("scene "));
		Assert.Contains("_apVal  40/40", last);
		Assert.Contains("HelperInfoItem 00", last);
	}

	[Fact]
	public void AQuestAboveTheAPLeftIsPaidWithAStone()
	{
		// After Departure the HUD reads 37/42. With no ticket in this data the dialog offers 10 of
		// the 25 stones instead, and OK fills AP to 42/42.
		string screen = Run(WinDeparture + "send Landmark_2 Tap; wait 4; send QuestListItem_05 Execute; wait 2; dump; send Panel_Common OK; wait 4; dump");
		Assert.Contains("_apVal  37/42", screen);
		Assert.Contains("_txtMessage  [ff0000]Not enough AP.[-]\\nUse [00ff00]10[-] Stones to recover AP?\\n(Owned: 25)", screen);
		string last = screen.Substring(screen.LastIndexOf("scene "));
		Assert.Contains("_apVal  42/42", last);
		Assert.Contains("HelperInfoItem 00", last);
	}

	[Fact]
	public void WithTooFewStonesTheAPCheckLeadsToTheStoneShop()
	{
		// The shop purchase at the start spends stones, so the shop later shows 5, fewer than the
		// 10 the recovery asks. The same AP check therefore offers the Shop button, and tapping
		// Item_0 is logged as an unpaid purchase of 10 stones.
		string screen = Run("send Panel_DailyLogin(Clone) OnClickDailyLoginExit; wait 3; send 002_TopBannerItem SelectEvent; until Shop; wait 3; send SeqShop OnClickTabItem; wait 1; "
			+ "tap Item_01; wait 1; send Panel_Common OK; wait 3; send Panel_Common OK; wait 2; send SeqShop OnClickExit; until Map; wait 3; "
			+ WinDeparture + "send Landmark_2 Tap; wait 4; send QuestListItem_05 Execute; wait 2; dump; send Panel_Common OK; wait 4; dump; tap Item_0; wait 2; dump");
		Assert.Contains("_txtMessage  [ff0000]Not enough AP.[-]\\nYou have no item to recover AP.", screen);
		Assert.Contains("_txtButtonOK  Shop", screen);
		Assert.Contains("Item_0  10 Stones  99", screen);
		Assert.Contains("_txtStone  5", screen);
		Assert.Contains("[billing] Buy(stone_010): not paid", screen);
		Assert.Contains("_txtMessage  The purchase was not made.", screen);
	}

	[Fact]
	public void ExitLeadsFromTheTownBackToTheHome()
	{
		string screen = Run("send AreaIcon_0001 Tap; wait 4; send Landmark_1 Tap; wait 4; send SeqMap OnTapExit; wait 4; dump; send SeqMap OnTapExit; wait 4; dump");
		// Requiring area > 0 fails the test when the exit sprite is absent. Searching from that
		// index checks that the home name appears after it, so the second exit led home.
		int area = screen.IndexOf("_exitBtnSprite  main_gui_logo_Tophe_01");
		Assert.True(area > 0);
		Assert.Contains("_homeName  Yggdra", screen.Substring(area));
	}
}
