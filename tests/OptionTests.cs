/*
 * Checks the Option scene's pages: settings, language, renaming, transfer password, downloads, web
 * pages, items and notifications. ToOption reaches the scene from the Map, and Settings opens the
 * settings panel from there. Run prefixes ToOption and takes a fresh returning-player copy. Two
 * tests call Host.Run themselves so they can keep the data folder for later checks.
 */
using System.Text.RegularExpressions;
using Xunit;

// The Option scene, reached from the Map's download notice.
public class OptionTests
{
	const string ToOption = Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 3; send Panel_DailyLogin(Clone) OnClickDailyLoginExit; wait 3; "
		+ "send SeqMap/_nullCommonDialog/Panel_Common OK; until Option; wait 5; send Panel_Common OK; wait 1; ";
	const string Settings = "tap OptionsList_1; wait 1; send Panel_OptionList(Clone) OnClickSettings; wait 1; ";

	static string Run(string commands)
	{
		return Host.Run(ToOption + commands, Host.ReturningPlayer());
	}

	[Fact]
	public void TheBookTurnsBetweenItsPagesAndGoesBackToTheMap()
	{
		string screen = Run("dump; tap Story_3; wait 3; dump; tap OptionsList_1; wait 1; dump; send SeqOption Map; until Map; wait 1; dump");
		Assert.Contains("Update_8  menu_icon_selected_09", screen);
		Assert.Contains("Story_3  menu_icon_selected_04", screen);
		Assert.Contains("PanelScenarioTop(Clone)", screen);
		Assert.Contains("OptionsList_1  menu_icon_selected_02", screen);
		// "scene " has 6 characters, so cutting at its last index plus 9 keeps three more
		// characters. EndsWith then requires the final dump's header to read exactly "scene Map".
		Assert.EndsWith("scene Map", screen.Substring(0, screen.LastIndexOf("scene ") + 9));
	}

	[Fact]
	public void SettingsChangeTheVolumesAndPushAndRefreshTheData()
	{
		// Slider values run from 0 to 1 and the labels show them times ten, so 0.5 gives 5 and 0.3
		// gives 3. Push info goes from OFF to ON, and after Refresh Data returns to TitleTop the
		// title music keeps volume 0.5.
		string screen = Run(Settings + "dump; send Panel_Setting(Clone) OnBGMSliderChange 0.5; send Panel_Setting(Clone) OnSESliderChange 0.3; "
			+ "send Panel_Setting(Clone) SelectPushInfo; wait 1; dump; send Panel_Setting(Clone) SelectRefreshData; wait 1; dump; send Panel_Common(Clone) OK; until TitleTop; wait 1; dump");
		Assert.Contains("_labelPushInfo  OFF", screen);
		Assert.Contains("BGMPlayer  playing BGM_MENU vol=0.5", screen);
		Assert.Contains("_volBGMLabel  5", screen);
		Assert.Contains("_volSELabel  3", screen);
		Assert.Contains("_labelPushInfo  ON", screen);
		Assert.Contains("_bannerLabel  Refresh Data", screen);
		Assert.Contains("BGMPlayer  playing BGM_TITLE vol=0.5", screen);
	}

	[Fact]
	public void FacebookLoginFromTheSettingsStaysLoggedOut()
	{
		string screen = Run(Settings + "tap FacebookBtn; wait 2; dump; send Panel_Facebook(Clone) OnClickAccept; wait 3; dump; "
			+ "send Panel_Setting(Clone) PromptFacebookLogout; wait 2; send Panel_Facebook(Clone) OnClickAccept; wait 3");
		Assert.Contains("_titleLabel  Facebook Login", screen);
		// Only the last dump is searched, so the button must still read Login after the accept.
		Assert.Contains("FacebookBtnLabel  Login", screen.Substring(screen.LastIndexOf("scene ")));
		Assert.Contains("[facebook] Logout", screen);
	}

	[Fact]
	public void ChangingTheLanguageRestartsAtTheTitleInFrench()
	{
		// The dump comes 0.1 seconds after the touch, so the French connecting message is
		// captured.
		string screen = Run(Settings + "send Panel_Setting(Clone) SelectLanguageSetting; wait 1; tap FRENCH_1; wait 1; dump; send Panel_Common(Clone) OK; until TitleTop; wait 3; send SeqTitle OnTouchScreen; wait 0.1; dump");
		Assert.Contains("FRENCH_1  main_gui_sel_box_04_Highlighted", screen);
		Assert.Contains("_waitMessage  Connexion", screen);
	}

	[Fact]
	public void RenameChecksTheNameAndSavesIt()
	{
		// Bob and Rex are accepted. Averyverylongname has 17 characters, over the 6 allowed, and
		// admin is refused as a blocked word.
		string screen = Run("tap OptionsList_1; wait 1; send Panel_OptionList(Clone) OnClickChangeName; wait 1; type _inputUserName; wait 1; dump; "
			+ "type _inputUserName Bob; type _inputHeroName Rex; send PanelMenu(Clone) ReqNameChange; wait 3; dump; send Panel_Common OK; wait 2; "
			+ "type _inputUserName Averyverylongname; send PanelMenu(Clone) ReqNameChange; wait 1; dump; send Panel_Common OK; wait 2; "
			+ "type _inputHeroName admin; send PanelMenu(Clone) ReqNameChange; wait 1; dump");
		Assert.Contains("_inputUserName  Aldo", screen);
		Assert.Contains("Player name: Bob.\\nHero name: Rex.", screen);
		Assert.Contains("Names must be 1 to 6 characters long.", screen);
		Assert.Contains("This name contains a word that cannot be used.", screen);
	}

	[Fact]
	public void ATransferPasswordMustBeSixToTwelveCharacters()
	{
		// abc has 3 characters and is refused; secret12 has 8, inside 6 to 12, and is typed into
		// both fields before Decide.
		string screen = Run("tap OptionsList_1; wait 1; send Panel_OptionList(Clone) OnClickTransfer; wait 3; dump; type _firstPass abc; wait 1; dump; "
			+ "send Panel_Common OK; wait 2; type _firstPass secret12; type _secondPass secret12; wait 1; send PanelIssueID(Clone) Decide; wait 3; dump");
		Assert.Contains("_txtID  ABCD1234", screen);
		Assert.Contains("The password must be [ff0000]6 to 12 letters or digits.", screen);
		Assert.Contains("The password has been set.", screen);
		// The expiry is matched by pattern, so any date and time in yyyy/MM/dd HH:mm form passes.
		Assert.Matches(new Regex("Valid until \\[000000\\]\\d{4}/\\d\\d/\\d\\d \\d\\d:\\d\\d"), screen);
	}

	[Fact]
	public void DownloadAllFetchesEveryDataFile()
	{
		string data = Host.ReturningPlayer();
		// The download gets 5.2 seconds to reach 100%. The kept data folder is then checked for at
		// least 32 files under Bundle/Weapon.
		string screen = Host.Run(ToOption + "dump; send PanelDownload(Clone) Download; wait 0.2; wait 5; dump", data);
		Assert.Contains("labelProgress  Download all data files in advance.", screen);
		Assert.Contains("labelProgress  100%", screen);
		Assert.Contains("All data files have been downloaded.", screen);
		Assert.True(System.IO.Directory.GetFiles(System.IO.Path.Combine(data, "Bundle", "Weapon")).Length >= 32);
	}

	[Fact]
	public void WebPagesAreRecordedAndARedemptionCodeIsChecked()
	{
		string screen = Run("tap WebList_6; wait 1; tap Information_0; wait 2; dump; send Panel_Web OnClickClose; wait 2; tap OfficialPage_8; wait 1; tap Redemption; wait 2; "
			+ "type redemptionCode WRONG1; send Panel_Redemption(Clone) OnClickRedeem; wait 3; dump; send Panel_Common OK; wait 2; "
			+ "type redemptionCode WELCOME; send Panel_Redemption(Clone) OnClickRedeem; wait 3; dump");
		Assert.Contains("WebViewObject  http://webapp.example/en/web/info", screen);
		Assert.Contains("Application.OpenURL http://official.example", screen);
		Assert.Contains("This code is not valid.", screen);
		Assert.Contains("Your reward has been sent to your gift box.", screen);
	}

	[Fact]
	public void ItemsOfAFullGaugeAreRefusedAndABoosterIsUsed()
	{
		// ItemListItem_01 is refused while AP shows 40/40. The booster is used after OK, and its
		// duration pattern accepts 01:00:00 or any second of 00:59, in case the timer ticks before
		// the dump.
		string screen = Run("tap ItemList_5; wait 2; dump; send ItemListItem_01 OnTapItem; wait 1; dump; send Panel_Common OK; wait 2; "
			+ "send ItemListItem_03 OnTapItem; wait 1; dump; send Panel_Common OK; wait 3; dump");
		Assert.Contains("AP Potion", screen);
		Assert.Contains("(AP : 40/40)", screen);
		Assert.Contains("Use an EXP Booster?", screen);
		Assert.Matches(@"_itemName  EXP Booster\n.*\n\s*_boosterDuration  \[ff0000\](01:00:00|00:59:\d\d)\[-\]", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void NotificationsAreScheduledOnPauseAndQuit()
	{
		string screen = Run(Settings + "send Panel_Setting(Clone) SelectPushInfo; wait 1; send _appInit OnApplicationPause true; wait 1; send _appInit OnApplicationPause false; wait 1; send _appInit OnApplicationQuit; wait 1");
		// The schedule line must appear exactly twice across the pause, the resume and the quit.
		Assert.Equal(2, Regex.Matches(screen, "localPushNotification\\(Chain Chronicle, Your daily login bonus is waiting!").Count);
		Assert.Contains("cancelLocalPushNotification(1070)", screen);
	}
}
