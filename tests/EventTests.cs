using Xunit;

// Story events, dramas and the story archive.
public class EventTests
{
	const string Home = Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 3; send Panel_DailyLogin(Clone) OnClickDailyLoginExit; wait 3; ";
	const string ToOption = Home + "send SeqMap/_nullCommonDialog/Panel_Common OK; until Option; wait 5; send Panel_Common OK; wait 1; ";

	static string Run(string commands)
	{
		return Host.Run(commands, Host.ReturningPlayer());
	}

	[Fact]
	public void AQuestWithADramaPlaysItBeforeAndAfterItsBattle()
	{
		string screen = Run(Home + "send SeqMap/_nullCommonDialog/Panel_Common Cancel; wait 3; send AreaIcon_0001 Tap; wait 5; send TargetIcon_2_3_0 Tap; wait 5; "
			+ "send HelperInfoItem 00 OnClickPanel; wait 3; send Panel_PartyCheck(Clone) OnClickDecide; until Event; wait 0.5; dump; wait 3; dump; tap _eventPlayer; wait 3; dump; "
			+ "tap _eventPlayer; until Battle; until Event; wait 3; dump; tap _eventPlayer; until Option; wait 1; dump");
		Assert.Contains("_txtDramaTitle  Road to the Old Castle", screen);
		Assert.Contains("_txtDialog  The road to the Old Castle starts here.", screen);
		Assert.Contains("_txtDialog  Goblins block the way. Be careful, Aldo.", screen);
		Assert.Contains("_txtDialog  The road is clear. On to the castle!", screen);
		Assert.Contains("_txtLabel  Episode 3\\nRoad to the Old Castle", screen);
	}

	[Fact]
	public void TheArchiveListsChaptersAndReplaysADrama()
	{
		string screen = Run(ToOption + "tap Story_3; wait 3; send PanelScenarioTop(Clone) FirstMainStory; wait 3; send MainMenuItem_000 Select; wait 3; dump; "
			+ "send MainMenuItem_000 Select; wait 3; dump; tap EventPlayer; wait 2; dump");
		Assert.Contains("_txtEpisode  Chapter 1", screen);
		Assert.Contains("Episode 2\\nInto the Forest", screen);
		Assert.Contains("_txtDialog  We leave at dawn.", screen);
		Assert.Contains("_txtDialog  The volunteer army is ready.", screen);
	}

	[Fact]
	public void TheCharacterLibraryFiltersByPlaceAndGoesToAQuest()
	{
		string screen = Run(ToOption + "tap Arcana_4; wait 3; dump; send PanelCharacter(Clone) BringFilterPanel; wait 2; tap DrumRollItem_02; wait 1; tap DrumRollItem_02; wait 2; dump; "
			+ "send PanelCharacter(Clone) BringFilterPanel; wait 1; tap DrumRollItem_01; wait 1; tap DrumRollItem_01; wait 2; "
			+ "send CharaListItem_005 Select; wait 3; send UI_Root_CharaInfo(Clone) SelectGo; until Map; wait 3; dump");
		Assert.Contains("_txtCardNum  6/6", screen);
		Assert.Contains("_txtSortType  Harbor Town", screen);
		Assert.Contains("_txtCardNum  0/0", screen);
		Assert.Contains("_txtPlaceName  Misty Forest", screen);
	}
}
