using Xunit;

// The tutorial of a new player, from a fresh data folder.
public class TutorialTests
{
	/// <summary>
	/// The path steps into _nullPanel and back up with "..", naming the Panel_Common(Clone) that
	/// holds that child.
	/// </summary>
	const string Dialog = "Panel_Common(Clone)/_nullPanel/..";
	/// <summary>
	/// Each name attempt is refused in turn: first for a banned word, then for being too long.
	/// Alexandra has 9 characters against the limit of 6. A random name is then taken, and every
	/// refusal dialog is closed with OK before the next try.
	/// </summary>
	const string Intro = "until TitleTop; wait 3; send SeqTitle OnTouchScreen; wait 2; send Panel_Agreement(Clone) OnClickAgree; until Intro; wait 5; dump; "
		+ "tap _tutorialDialog; wait 2; tap _tutorialDialog; wait 2; tap _tutorialDialog; wait 2; dump; send " + Dialog + " OK; wait 2; dump; "
		+ "type _inputName admin1; send SeqIntro DecideInput; wait 1; dump; send " + Dialog + " OK; wait 2; type _inputName Alexandra; type _inputName; send SeqIntro DecideInput; wait 1; dump; "
		+ "send " + Dialog + " OK; wait 2; send SeqIntro SelectRandom; send SeqIntro DecideInput; wait 1; dump; send " + Dialog + " OK; wait 3; dump; ";

	/// <summary>
	/// Builds count tap-and-wait pairs, and a count of 0 gives an empty string. For example,
	/// Taps("x", 2, 2) gives "tap x; wait 2; tap x; wait 2; ". The wait is formatted with the
	/// current culture, and every call passes whole numbers.
	/// </summary>
	static string Taps(string target, int count, float wait)
	{
		string s = "";
		for (int i = 0; i < count; i++)
			s += "tap " + target + "; wait " + wait + "; ";
		return s;
	}

	[Fact]
	public void TheIntroChecksTheNameAndTakesARandomOne()
	{
		string data = Host.NewData();
		string screen = Host.Run(Intro, data);
		// The intro alone has already downloaded the weapon bundles into the data folder.
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(data, "Bundle", "Weapon", "wpn_0001.unity3d")));
		Assert.Contains("_txtName  Pirika", screen);
		Assert.Contains("_titleLabel  Your name", screen);
		Assert.Contains("This name contains a word that cannot be used.", screen);
		Assert.Contains("Names must be 1 to 6 characters long.", screen);
		Assert.Contains("_inputName  Alexandra", screen);
		// The dump writes line breaks inside labels as a literal backslash-n, hence the "\\n".
		Assert.Contains("Your name will be:\\nPia\\nIs that all right?", screen);
		Assert.Contains("_txtDialog  Pia! What a fine name for a leader.", screen);
	}

	[Fact]
	public void TheTutorialLeadsThroughItsBattlesTheMapTheTavernThePartyAndComposeToItsEnd()
	{
		string battleTaps = "";
		// Twelve taps five seconds apart step through the first battle's tutorial panels, and the
		// long wait lets that battle finish.
		for (int i = 0; i < 12; i++)
			battleTaps += "wait 5; tap Panel_Tutorial(Clone); ";
		// Cancel on the skip question keeps the tutorial; the skip test answers OK instead.
		string screen = Host.Run(Intro + Taps("_tutorialDialog", 4, 2) + "dump; send " + Dialog + " Cancel; wait 3; until Battle; wait 3; dump; "
			+ battleTaps + "wait 300; until Map; wait 10; dump; " + Taps("Panel_Tutorial(Clone)", 3, 2) + "dump; "
			+ "send TargetIcon_1_2_0 Tap; wait 3; until Battle; wait 200; until Map; wait 10; " + Taps("Panel_Tutorial(Clone)", 3, 2) + "dump; "
			+ "send Landmark_2 Tap; wait 5; " + Taps("Panel_Tutorial(Clone)", 5, 2) + "send QuestListItem_00 Execute; wait 3; until Battle; wait 200; until Map; wait 10; "
			+ Taps("Panel_Tutorial(Clone)", 4, 2) + "send QuestListItem_01 Execute; wait 3; until Battle; wait 200; until Map; wait 10; " + Taps("Panel_Tutorial(Clone)", 2, 2) + "dump; "
			+ "send Panel_Town OnClickBar; until Lottery; wait 5; dump; " + "screentap; wait 2; screentap; wait 2; screentap; wait 2; screentap; wait 2; screentap; wait 2; screentap; wait 2; dump; "
			+ "send SeqLottery OnClickDraw; wait 3; until Reward; wait 10; screentap; wait 5; screentap; wait 5; until Map; wait 10; dump; "
			+ "tap Panel_Tutorial(Clone); wait 2; send QuestListItem_02 Execute; wait 3; until Battle; wait 200; until Map; wait 10; dump; "
			+ Taps("Panel_Tutorial(Clone)", 2, 2) + "tap Btn_Party; until Party; wait 5; " + Taps("Panel_Tutorial(Clone)", 2, 2) + "tap SeqParty/_panelPartyList/_uiTable/NullPartyItem_4/EmptyBox; wait 3; dump; "
			+ "tap Panel_Tutorial(Clone); wait 2; tap SeqParty/_panelCardList/_listRoot/CardListItem_004; wait 3; dump; " + Taps("Panel_Tutorial(Clone)", 2, 3) + "until Map; wait 10; dump; "
			+ "tap Panel_Tutorial(Clone); wait 2; send QuestListItem_03 Execute; wait 3; until Battle; wait 200; until Map; wait 10; " + Taps("Panel_Tutorial(Clone)", 2, 2) + "dump; "
			+ Taps("Panel_Tutorial(Clone)", 3, 2) + "tap Btn_Compose; until Compose; wait 5; " + "tap Panel_Tutorial(Clone); wait 2; send SeqCompose SelectBase; wait 2; "
			+ "tap SeqCompose/_panelCardList/_listRoot/CardListItem_000; wait 4; " + Taps("Panel_Tutorial(Clone)", 2, 2) + "send SeqCompose SelectResource; wait 3; tap Panel_Tutorial(Clone); wait 2; "
			+ "tap SeqCompose/_panelCardList/_listRoot/CardListItem_004; wait 2; dump; send SeqCompose DecideResources; wait 3; tap Panel_Tutorial(Clone); wait 2; send SeqCompose Execute; wait 2; "
			+ "send SeqCompose/_nullCommonDialog/Panel_Common OK; until ComposeResult; wait 8; screentap; wait 5; dump; screentap; wait 3; screentap; until Compose; wait 5; dump; "
			+ Taps("Panel_Tutorial(Clone)", 2, 2) + "until Map; wait 10; " + Taps("Panel_Tutorial(Clone)", 2, 2) + "send SeqMap OnTapExit; wait 5; send SeqMap OnTapExit; wait 5; "
			+ Taps("Panel_Tutorial(Clone)", 2, 2) + "dump; send Panel_Common(Clone)/_nullPanel/.. OK; wait 2; " + Taps("Panel_Tutorial(Clone)", 2, 2)
			+ "send Panel_Home SelectPresent; until Present; wait 3; send SeqPresent Back; until Map; wait 10; dump; send Panel_EndTutorialLogin(Clone) OnClose; wait 3; dump");
		Assert.Contains("_txtMessage  Do you want to skip the tutorial?", screen);
		Assert.Contains("_txtDialog  Monsters ahead! Your units fight on their own when enemies come near.", screen);
		Assert.Contains("_playerName  Pia", screen);
		Assert.Contains("_txtDialog  Monsters block this road. Tap the mark to fight them.", screen);
		Assert.Contains("_sprPointer  tutorial_finger", screen);
		Assert.Contains("Tap the tavern.", screen);
		Assert.Contains("_dialogTxt  Welcome to the Misty Forest tavern, Pia!", screen);
		Assert.Contains("_dialogTxt  Fortune tellers and fighters alike drink here. Want to meet them?", screen);
		// after the tutorial draw the tutorial goes on at the map (step MainQuest_2_1)
		Assert.Contains("_txtDialog  Your new ally joins the party. Let us try the next quest.", screen);
		// the main quest after the tavern: the party guidance, the compose guidance and the tutorial's end
		Assert.Contains("_txtDialog  You can choose who fights in your party.", screen);
		Assert.Contains("_txtDialog  Choose your new ally from the tavern.", screen);
		// Matches across lines, so it depends on the dump's ten-space indent at this nesting
		// depth.
		Assert.Contains("CardListItem_Sub_0\n          _texCard  texture cha_2d_icon_01003\n          _txtName  Robin\n          _txtLv  Lv1\n", screen);
		Assert.Contains("_txtDialog  With the new party, take on the next quest!", screen);
		Assert.Contains("_txtDialog  Units grow stronger when you compose them with others.", screen);
		Assert.Contains("_txtLvNow  16", screen);
		Assert.Contains("_txtDialog  Your unit grew stronger! Compose often to raise your units.", screen);
		Assert.Contains("_txtDialog  Tap the present box to receive it.", screen);
		Assert.Contains("_txtMessage  A reward for finishing the tutorial has been sent to your present box.", screen);
		Assert.Contains("_descLabel  Tutorial complete!\\nLog in with Facebook to keep your progress safe.", screen);
		// Only the last map is checked: neither tutorial panel may remain once the tutorial ends.
		string end = screen.Substring(screen.LastIndexOf("scene Map"));
		Assert.DoesNotContain("Panel_Tutorial(Clone)", end);
		Assert.DoesNotContain("Panel_EndTutorialLogin(Clone)", end);
	}

	[Fact]
	public void SkippingTheTutorialLeadsToTheWorldMap()
	{
		// Two OKs: one to skip, then one to confirm starting without the tutorial.
		string screen = Host.Run(Intro + Taps("_tutorialDialog", 4, 2) + "send " + Dialog + " OK; wait 3; dump; send " + Dialog + " OK; wait 3; until Map; wait 10; dump");
		Assert.Contains("_txtMessage  You will start the game without the tutorial.\\nAre you sure?", screen);
		// the re-login's session answers the account with the tutorial done
		Assert.Contains("_playerName  Aldo", screen);
		Assert.Contains("_labelName  Yggdra Plains", screen);
		Assert.DoesNotContain("Panel_Tutorial(Clone)", screen.Substring(screen.LastIndexOf("scene Map")));
	}

	[Fact]
	public void FirstTimeExplanationsShowOnlyTheFirstTime()
	{
		// The story page is opened twice. The first visit shows its explanation, and the second,
		// after moving off and back, must show none.
		string screen = Host.Run(Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 3; send Panel_DailyLogin(Clone) OnClickDailyLoginExit; wait 3; send SeqMap/_nullCommonDialog/Panel_Common OK; until Option; wait 5; dump; "
			+ "send Panel_Common OK; wait 1; tap Story_3; wait 3; dump; send Panel_Common OK; wait 1; tap OptionsList_1; wait 1; tap Story_3; wait 3; dump", Host.ReturningPlayer());
		Assert.Contains("_titleLabel  Data download", screen);
		Assert.Contains("_txtMessage  Download the motion and voice data here in advance\\nto make loading faster. A Wi-Fi connection is recommended.", screen);
		Assert.Contains("_txtMessage  [ff0000]Replay the story you have seen[-]\\nhere at any time.\\nNew chapters are added as you clear main quests.", screen);
		// the story page opened again: the explanation was read
		Assert.DoesNotContain("Panel_Common", screen.Substring(screen.LastIndexOf("scene Option")));
	}
}
