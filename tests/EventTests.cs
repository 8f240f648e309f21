/*
 * Drives the game host through story screens with text commands and checks the dumped screen text
 * for dramas, the story archive, the character library and quest jumps. Each test builds one
 * command string from the Home or ToOption prefix plus its own steps. Run then hands that string
 * to Host.Run with a fresh copy of the returning player's data, so cleared quests never carry over
 * between tests. Assertions search the whole output, which holds every dump in order, unless they
 * cut it at the last "scene " header to check only the final dump.
 */
using Xunit;

// Story events, dramas and the story archive.
public class EventTests
{
	/// <summary>
	/// Extends Host.ToMap by closing the web notice and then the daily login panel, so each test's
	/// own steps start on the Map home.
	/// </summary>
	const string Home = Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 3; send Panel_DailyLogin(Clone) OnClickDailyLoginExit; wait 3; ";
	/// <summary>
	/// OK on the Map's common dialog leads to the Option scene; the second OK, after the wait,
	/// closes the Panel_Common shown there.
	/// </summary>
	const string ToOption = Home + "send SeqMap/_nullCommonDialog/Panel_Common OK; until Option; wait 5; send Panel_Common OK; wait 1; ";

	static string Run(string commands)
	{
		// Every call starts a new host process on a new data copy. Host.Run splits the string at
		// each "; ", so a typed value containing a semicolon and a space would become two
		// commands.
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
		// The \\n in the C# literal matches a backslash and an n written into the dump, so a
		// label's line break appears escaped on one dump line.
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
		// The first dump shows 6/6 before any filter, and the second, after DrumRollItem_02 is
		// tapped twice, shows the Harbor Town filter with 0/0. A different filter is then chosen
		// before CharaListItem_005 is selected, and its Go button must end on the Misty Forest
		// map.
		Assert.Contains("_txtCardNum  6/6", screen);
		Assert.Contains("_txtSortType  Harbor Town", screen);
		Assert.Contains("_txtCardNum  0/0", screen);
		Assert.Contains("_txtPlaceName  Misty Forest", screen);
	}

	[Fact]
	public void ACharacterQuestClearFillsItsJewelAmongTheCharactersQuests()
	{
		string screen = Run(Home + "send SeqMap/_nullCommonDialog/Panel_Common Cancel; wait 3; send AreaIcon_0001 Tap; wait 5; send Landmark_2 Tap; wait 5; send QuestListItem_02 Execute; wait 5; "
			+ "send HelperInfoItem 00 OnClickPanel; wait 3; send Panel_PartyCheck(Clone) OnClickDecide; until Event; wait 5; tap _eventPlayer; wait 5; tap _eventPlayer; until Battle; until Event; wait 5; "
			+ "tap _eventPlayer; wait 2; dump; until Map; wait 1; dump");
		Assert.Contains("_questTitle  Garth's Story", screen);
		Assert.Contains("_charaTex  texture cha_2d_whole_01001", screen);
		// These checks match the dump's exact line breaks and indentation. Slots 0 and 1 show the
		// filled jewel sprite, slot 1 also carries _nullEffect, and slot 2's _fillIcon has no
		// sprite, so any change to the dump layout fails them.
		Assert.Contains("_nullClearIcon3_0\n        ClearJem(Clone)\n          _fillIcon  main_gui_clear_jem_01\n          _iconBase\n", screen);
		Assert.Contains("_nullClearIcon3_1\n        ClearJem(Clone)\n          _fillIcon  main_gui_clear_jem_01\n          _iconBase\n          _nullEffect\n", screen);
		Assert.Contains("_nullClearIcon3_2\n        ClearJem(Clone)\n          _fillIcon\n", screen);
		// LastIndexOf finds the final dump's header; if no dump was written it returns -1 and
		// Substring throws, so the test fails rather than passing.
		Assert.StartsWith("scene Map", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void ASideQuestClearMarksItsEpisodeInTheSideStory()
	{
		string screen = Run(Home + "send SeqMap/_nullCommonDialog/Panel_Common Cancel; wait 3; send AreaIcon_0001 Tap; wait 5; send Landmark_2 Tap; wait 5; send QuestListItem_03 Execute; wait 5; "
			+ "send HelperInfoItem 00 OnClickPanel; wait 3; send Panel_PartyCheck(Clone) OnClickDecide; until Event; wait 5; dump; tap _eventPlayer; wait 5; tap _eventPlayer; until Battle; until Event; wait 5; "
			+ "dump; tap _eventPlayer; until Option; wait 4.25; dump");
		Assert.Contains("_txtDialog  The caravan never reached the forest.", screen);
		Assert.Contains("_txtDialog  The caravan is safe at last.", screen);
		Assert.Contains("MainMenuItem_001\n              _btnSprite  main_gui_sel_box_01a\n              _txtLabel  Episode 2\\nThe Lost Caravan", screen);
		Assert.Contains("Scenario_Comp(Clone)", screen);
	}

	[Fact]
	public void TheSideStoryListsItsEpisodeAndReplaysAClearedQuest()
	{
		string screen = Run(ToOption + "tap Story_3; wait 3; send PanelScenarioTop(Clone) SideStory; wait 3; dump; send MainMenuItem_000 Select; wait 3; dump; "
			+ "send MainMenuItem_000 Select; wait 1; send MainMenuItem_000 Select; wait 5; dump");
		Assert.Contains("_txtLabel  The Caravan", screen);
		Assert.Contains("_txtLabel  Episode 1\\nA Merchant's Request", screen);
		Assert.Contains("_btnSprite  main_gui_sel_box_01c\n              _txtLabel  Episode 2\\nThe Lost Caravan", screen);
		Assert.Contains("_txtDialog  A merchant asks for guards on the road.", screen);
	}

	[Fact]
	public void TheChronicleShowsAStoryEventsResultAndReplaysItsOpening()
	{
		string screen = Run(ToOption + "tap Story_3; wait 3; send PanelScenarioTop(Clone) Chronicle; wait 3; dump; send EventMenuItem_000 Select; wait 3; dump; send EventMenuItem_000 Select; wait 5; dump; "
			+ "tap EventPlayer; wait 2; tap EventPlayer; wait 3; send EventMenuItem_003 Select; wait 5; dump; tap EventPlayer; wait 2; dump; tap EventPlayer; wait 3; dump");
		Assert.Contains("_txtLabel  The Merchant Road", screen);
		Assert.Contains("_txtLabel  Rescued", screen);
		Assert.Contains("_txtRankNum  3", screen);
		Assert.Contains("_txtEventDigest  Aldo brought the caravan home.", screen);
		Assert.Contains("_txtDialog  The merchants wait at the gate.", screen);
		Assert.Contains("_txtDialog  The caravan is home, and the road is quiet again.", screen);
		Assert.Contains("_txtDialog  Until the next journey.", screen);
		// Only the final dump is searched, so EventMenuItem_003 must still be listed after its
		// replay has been tapped through.
		Assert.Contains("EventMenuItem_003", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void TheEventPageReplaysAQuestAndTheFreePageGoesToOne()
	{
		// Two SeqOption Back steps return from the event quest replay before the FreeQuest page is
		// opened; its Go button must land on the Map, and only the last dump is checked for the
		// quest title.
		string screen = Run(ToOption + "tap Story_3; wait 3; send PanelScenarioTop(Clone) EventQuest; wait 3; dump; send MainMenuItem_021 Select; wait 3; send MainMenuItem_3301 Select; wait 5; dump; "
			+ "tap EventPlayer; wait 2; tap EventPlayer; wait 3; send SeqOption Back; wait 2; send SeqOption Back; wait 2; send PanelScenarioTop(Clone) FreeQuest; wait 3; dump; "
			+ "send MainMenuItem_011 Select; wait 3; send MainMenuItem_000 Select; wait 2; send PanelFreeQuest(Clone) OnClickGo; until Map; wait 3; dump");
		Assert.Contains("_txtLabel  Lantern Festival", screen);
		Assert.Contains("_txtDialog  Lanterns for the festival!", screen);
		Assert.Contains("_txtLabel  Yggdra Plains", screen);
		Assert.Contains("_titleTxt  Goblin Hunt", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void TheCampaignPageGoesToItsCurrentQuest()
	{
		string screen = Run(ToOption + "tap Story_3; wait 3; send PanelScenarioTop(Clone) Campaign; wait 3; dump; send CampainMenuItem_000 Select; wait 3; send CampainMenuItem_000 Select; wait 1; dump; "
			+ "send PanelCampaign(Clone) OnClickGo; until Map; wait 3; dump");
		Assert.Contains("_txtLabel  Harvest Festival", screen);
		Assert.Contains("_txtLabel  The Festival Night", screen);
		Assert.Contains("_txtQuestPlace  Misty Forest", screen);
		Assert.Contains("_txtPlaceName  Misty Forest", screen.Substring(screen.LastIndexOf("scene ")));
	}
}
