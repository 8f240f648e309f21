/*
 * Runs the game from boot through Host.Run, often on a fresh data directory from Host.NewData, and
 * checks both the returned text and the files written there. Title waits for the title scene, and
 * Login adds the first touch and agreeing to the terms. Tests that need an existing account first
 * run Login up to Intro, then start a second Host.Run on the same directory so that it sees the
 * saved player prefs. Some tests write prefs by hand before boot as tab-separated lines of a
 * letter, a key and a value.
 */
using System.IO;
using Xunit;

// The start: logo, title and login, through the program's own start (host).
public class StartTests
{
	const string Title = "until TitleTop; wait 3; ";
	const string Login = Title + "send SeqTitle OnTouchScreen; wait 2; send Panel_Agreement(Clone) OnClickAgree; ";

	[Fact]
	public void BootGoesFromTheLogoToTheTitle()
	{
		// With no data directory passed, this boot checks only the title screen: the version label
		// is shown and no debug buttons appear.
		string screen = Host.Run(Title + "dump");
		Assert.Contains("scene TitleTop", screen);
		Assert.Contains("_txtVersion  ver 2.0.20", screen);
		Assert.DoesNotContain("_nullDebugButtons", screen);
		Assert.DoesNotContain("Exception", screen);
	}

	[Fact]
	public void ANewPlayerGoesToTheIntroAndComesBackToTheMap()
	{
		string data = Host.NewData();
		string first = Host.Run(Login + "until BlankTransition; dump; until AtlasReplacer; dump; until Intro; dump", data);
		Assert.Contains("scene BlankTransition", first);
		Assert.Contains("scene AtlasReplacer", first);
		Assert.Contains("scene Intro", first);
		Assert.Contains("LoadingTransition", first);
		// The first run must leave the newplayer mark in playerprefs.txt and write localtext.txt
		// into the same directory.
		Assert.Contains("newplayer", File.ReadAllText(Path.Combine(data, "playerprefs.txt")));
		Assert.True(File.Exists(Path.Combine(data, "localtext.txt")));

		// The second run on the same data skips the intro and reaches the map with the account
		// created by the first run.
		string again = Host.Run(Title + "dump; send SeqTitle OnTouchScreen; until Map; wait 2; dump", data);
		Assert.Contains("_txtFriendID  ID: 100,000,001", again);
		Assert.Contains("scene Map", again);
		Assert.Contains("_playerName  Aldo", again);
		Assert.Contains("_playerLv  12", again);
	}

	[Fact]
	public void NewGameAsksFirstThenStartsOverWithANewDevice()
	{
		string data = Host.NewData();
		Host.Run(Login + "until Intro", data);
		// The prefs file is read whole after the first run, so any change to it made by starting a
		// new game makes the NotEqual below pass.
		string uuid = File.ReadAllText(Path.Combine(data, "playerprefs.txt"));
		string screen = Host.Run(Title + "send SeqTitle OnClickNewGame; wait 1; dump; send Panel_Common(Clone) OK; wait 1; dump; until Intro", data);
		Assert.Contains("Start a new game?", screen);
		Assert.Contains("_txtButtonCancel  Cancel", screen);
		Assert.Contains("_txtUUID  UUID: ", screen);
		Assert.NotEqual(uuid, File.ReadAllText(Path.Combine(data, "playerprefs.txt")));
	}

	[Fact]
	public void TransferRefusesAWrongPasswordAndTakesTheRightOne()
	{
		string panel = "Panel_TransAccount(Clone)";
		string screen = Host.Run(Title + "send SeqTitle OnClickAccount; wait 1; send Panel_ExistingUser(Clone) OnClickTransfer; wait 2; "
			+ "send Panel_Agreement(Clone) OnClickAgree; wait 2; type " + panel + "/_inputID ABCD1234; type " + panel + "/_inputPassword wrong99; "
			+ "send " + panel + " StartGame; wait 2; dump; send Panel_Common(Clone) OK; wait 2; type " + panel + "/_inputPassword secret1; "
			+ "send " + panel + " StartGame; wait 2; dump");
		// IndexOf returns -1 when the text is absent, so wrong > 0 requires the error, and the
		// success message must come after it in the output.
		int wrong = screen.IndexOf("The ID or password is wrong. (Error code: 112)");
		Assert.True(wrong > 0);
		Assert.True(screen.IndexOf("Your data has been transferred.") > wrong);
	}

	[Fact]
	public void FacebookRefusedLeavesThePlayerAtTheTitle()
	{
		string data = Host.NewData();
		string screen = Host.Run(Title + "send SeqTitle OnClickAccount; wait 1; send Panel_ExistingUser(Clone) OnClickFB; wait 2; "
			+ "send Panel_Agreement(Clone) OnClickAgree; wait 3; dump", data);
		Assert.Contains("scene TitleTop", screen);
		Assert.Contains("_btnAccount", screen);
		// Declining is recorded in the prefs file with the value 0, and the player stays on the
		// title screen with the account button.
		Assert.Contains("i\tAcceptFacebook\t0", File.ReadAllText(Path.Combine(data, "playerprefs.txt")));
	}

	[Fact]
	public void ContactPageIsRecordedAndBundleClearRemovesTheDownloads()
	{
		string data = Host.NewData();
		Host.Run(Login + "until Intro", data);
		Host.Run(Title + "send SeqTitle OnTouchScreen; until Map", data);
		// The .dat files exist once a run has reached the map; bundle clear on the next run must
		// delete all of them.
		Assert.NotEmpty(Directory.GetFiles(data, "*.dat"));
		string screen = Host.Run(Title + "send SeqTitle OnClickContactUs; wait 2; dump; send Panel_Web OnClickClose; wait 2; dump; send SeqTitle OnClickBundleClear; wait 1", data);
		// The web view log must carry the same player id that the map shows as ID 100,000,001.
		Assert.Contains("[webview] http://203.0.113.10/zendesk/index.php?game=cc&player_id=100000001", screen);
		Assert.Contains("_titleLabel  Contact us", screen);
		Assert.Empty(Directory.GetFiles(data, "*.dat"));
	}

	[Fact]
	public void BackKeyAsksToQuitAndAProfileLinkOpensTheProfile()
	{
		string data = Host.NewData();
		Host.Run(Login + "until Intro", data);
		// The Escape key must raise the quit alert on the title screen. Later, on the map,
		// _appInit receives OnShowProfile with a player id as its argument.
		string screen = Host.Run(Title + "key Escape; wait 1; send SeqTitle OnTouchScreen; until Map; wait 3; send _appInit OnShowProfile 100000003; wait 2; dump", data);
		Assert.Contains("[alert] Quit: Quit the game? [Yes] [No]", screen);
		Assert.Contains("Panel_DisplayProfile(Clone)", screen);
		Assert.Contains("_inputID  100000003", screen);
	}

	[Fact]
	public void SavedVolumesReachTheSoundPlayers()
	{
		string data = Host.NewData();
		// The volumes are written before the first boot, so the title music and the touch sound
		// must already play at 0.4 and 0.7.
		File.WriteAllText(Path.Combine(data, "playerprefs.txt"), "f\tBGMVol\t0.4\nf\tSEVol\t0.7\n");
		string screen = Host.Run(Title + "dump; send SeqTitle OnTouchScreen; wait 0.1; dump", data);
		Assert.Contains("BGMPlayer  playing BGM_TITLE vol=0.4", screen);
		Assert.Contains("SE_FIX  playing SE_FIX vol=0.7", screen);
	}

	[Fact]
	public void AServerErrorShowsTheErrorWindow()
	{
		string data = Host.NewData();
		// The UUID and ReadAgreement are preset, and no agreement step is sent, so the first touch
		// goes straight to the server call that yields the maintenance message.
		File.WriteAllText(Path.Combine(data, "playerprefs.txt"), "s\tUUID\tmaintenance1\ni\tReadAgreement\t1\n");
		string screen = Host.Run(Title + "send SeqTitle OnTouchScreen; wait 3; dump; send SystemWindow Execute; wait 2; dump", data);
		Assert.Contains("_message  The server is under maintenance. Please try again later.", screen);
		// After SystemWindow executes, the last dump must no longer hold it and must be back on
		// the title screen with the account button.
		string after = screen.Substring(screen.LastIndexOf("scene "));
		Assert.DoesNotContain("SystemWindow", after);
		Assert.Contains("_btnAccount", after);
	}
}
