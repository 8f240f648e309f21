/*
 * Drives the game through command scripts that Host.Run plays against a returning player's data,
 * then checks the text it returns for widget names and values. Menu, ToParty and ToCompose are
 * prefixes built on Host.ToMap, so each test starts from the map and appends its own steps. Cards
 * is the path prefix of the Compose card list. Several tests cut the returned text at the last
 * "scene " header, or split it on one, so that an assertion checks a single dump and not any
 * earlier screen.
 */
using Xunit;

// The Party and Compose scenes, reached from the Map's main menu, and the blacksmith's crafting on the map.
public class PartyComposeTests
{
	const string Menu = Host.ToMap + "send AreaIcon_0001 Tap; wait 5; ";
	/// <summary>
	/// ToParty and ToCompose both extend Menu, so a change to how the main menu opens reaches every
	/// test in this class.
	/// </summary>
	const string ToParty = Menu + "tap SeqMap/_mainMenu/_nullMenuItems/Btn_Party; until Party; wait 2; ";
	const string ToCompose = Menu + "tap SeqMap/_mainMenu/_nullMenuItems/Btn_Compose; until Compose; wait 3; ";
	const string Cards = "SeqCompose/_panelCardList/_listRoot/";

	/// <summary>
	/// Each test here uses Host.ReturningPlayer(), so the expected gold, levels, costs and names
	/// come from that player's data and not from a new game.
	/// </summary>
	static string Run(string commands)
	{
		return Host.Run(commands, Host.ReturningPlayer());
	}

	[Fact]
	public void ASwappedMemberIsSavedWithTheParty()
	{
		string screen = Run(ToParty + "tap SeqParty/_panelPartyList/_uiTable/NullPartyItem_0/CardListItem_Main_0; wait 2; tap SeqParty/_panelCardList/_listRoot/CardListItem_005; wait 2; dump; "
			+ "send SeqParty OnClickMap; until Map; wait 2; tap SeqMap/_mainMenu/_nullMenuItems/Btn_Party; until Party; wait 2; dump");
		// This cost comes from the first dump, taken right after CardListItem_005 replaces the
		// first main member.
		Assert.Contains("_txtCost  49/55", screen);
		Assert.DoesNotContain("could not be saved", screen);
		// Only the text after the last "scene Party" is searched, which is the party reopened from
		// the map, so this passes only if the swapped member survived leaving the scene.
		Assert.Contains("_txtName  Cecily", screen.Substring(screen.LastIndexOf("scene Party")));
	}

	[Fact]
	public void CardInfoShowsTheCardAndReplaysItsDrama()
	{
		const string Info = "SeqParty/_nullCharaInfo/UI_Root_CharaInfo";
		// The dump after PlayVoice follows a wait of only 0.1, and that dump is where the voice is
		// expected to show as playing. The drama is chosen through the cloned drama select panel.
		string screen = Run(ToParty + "send SeqParty/_panelPartyList/_uiTable/NullPartyItem_0/CardListItem_Main_0 OnClickInfo; wait 3; dump; "
			+ "send " + Info + " PlayVoice; wait 0.1; dump; tap " + Info + "/PlayDrama; wait 2; dump; tap " + Info + "/_nullDramaSelect/Panel_PlayDrama(Clone)/Btn_Drama_0; wait 3; dump");
		Assert.Contains("_cardTex  texture cha_2d_card_07015", screen);
		Assert.Contains("_txtWeaponName  Bronze Sword", screen);
		Assert.Contains("_questName  Into the Forest", screen);
		Assert.Contains("VOICE_07015_1  playing VOICE_07015_1", screen);
		Assert.Contains("Label  Yuri's Story\\nDeparture", screen);
		Assert.Contains("_txtDialog  We leave at dawn.", screen);
	}

	[Fact]
	public void ALockedDramaDoesNotPlay()
	{
		string screen = Run(ToParty + "send SeqParty/_panelPartyList/_uiTable/NullPartyItem_1/CardListItem_Main_1 OnClickInfo; wait 3; tap SeqParty/_nullCharaInfo/UI_Root_CharaInfo/PlayDrama; wait 2; "
			+ "tap Btn_Drama_1; wait 3; dump");
		// Btn_Drama_1 is tapped by its bare name. The test expects it to be disabled and expects
		// no _txtDialog anywhere in the output, so the tap must not start the drama.
		Assert.Contains("Btn_Drama_1  disabled", screen);
		Assert.Contains("Label  Garth's Story\\nGarth's Trial", screen);
		Assert.DoesNotContain("_txtDialog", screen);
	}

	[Fact]
	public void AClearedCharacterQuestsDramaIsReplayedToItsEnd()
	{
		const string Info = "SeqParty/_nullCharaInfo/UI_Root_CharaInfo";
		// EventPlayer is tapped three times, with dumps between the taps. The drama's opening line
		// and its later line must both appear.
		string screen = Run(ToParty + "send SeqParty/_panelPartyList/_uiTable/NullPartyItem_1/CardListItem_Main_1 OnClickInfo; wait 3; tap " + Info + "/PlayDrama; wait 2; "
			+ "tap " + Info + "/_nullDramaSelect/Panel_PlayDrama(Clone)/Btn_Drama_0; wait 3; dump; tap EventPlayer; wait 2; tap EventPlayer; wait 2; dump; tap EventPlayer; wait 3; dump");
		Assert.Contains("_txtDialog  I will guard the plains with my shield.", screen);
		Assert.Contains("_txtDialog  I give you my oath.", screen);
		// Only the last dump is searched, so after the final tap the screen must be back on the
		// drama select label.
		Assert.Contains("Label  Garth's Story\\nGarth's Oath", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void PartyAndComposeLeadToEachOtherAndBackToTheMap()
	{
		string screen = Run(ToParty + "send SeqParty OnClickCompose; until Compose; wait 2; send SeqCompose GoToParty; until Party; wait 2; send SeqParty OnClickMap; until Map; wait 2; dump");
		// Any "until:" in the output fails the test, so each of the three scene changes must have
		// happened.
		Assert.DoesNotContain("until:", screen);
		Assert.Contains("scene Map", screen);
	}

	[Fact]
	public void ComposingPaysGoldAndRaisesTheLevel()
	{
		// The script picks base card 000 and resource card 002, then decides; that first dump
		// shows the cost. It then executes, confirms the dialog, taps through the result for level
		// and gold, returns to Compose, and closes the deal panel.
		string screen = Run(ToCompose + "send SeqCompose SelectBase; wait 2; tap " + Cards + "CardListItem_000; wait 2; send SeqCompose SelectResource; wait 2; tap " + Cards + "CardListItem_002; wait 2; "
			+ "send SeqCompose DecideResources; wait 2; dump; send SeqCompose Execute; wait 2; send SeqCompose/_nullCommonDialog/Panel_Common OK; until ComposeResult; wait 2; screentap; wait 6; screentap; wait 5; dump; "
			+ "screentap; wait 3; screentap; until Compose; wait 3; dump; send Panel_OneTimeDeal(Clone) OnClickClose; wait 3; send SeqCompose SelectResource; wait 2; dump");
		// a tap while the experience gauge fills does not end the run: what its handler throws is logged and the result goes on
		Assert.Contains("_txtReqGoldVal  1,500G", screen);
		Assert.Contains("Panel_LvUpChara(Clone)", screen);
		Assert.Contains("_txtLv  Lv16/50", screen);
		// The numbers agree with a starting purse of 12,000 gold: 12,000 − 1,500 = 10,500.
		Assert.Contains("_txtCurGoldVal  10,500G", screen);
		// back in Compose the compose deal shows; once it closes, Compose takes a selection again
		string[] dumps = screen.Split("scene Compose\n");
		// Splitting on "scene Compose\n" makes the last two parts the last two Compose dumps. The
		// second-last must list the deal panel on its own indented line, and the last must show
		// the selection reset to 0/10.
		Assert.Matches(@"\n +Panel_OneTimeDeal\(Clone\)\n", dumps[dumps.Length - 2]);
		Assert.Contains("_txtSelectNum  0/10", dumps[dumps.Length - 1]);
	}

	[Fact]
	public void SellingACardGivesItsPrice()
	{
		string screen = Run(ToCompose + "send SeqCompose Switch; wait 2; tap " + Cards + "CardListItem_000; wait 1; dump; send SeqCompose Sell; wait 1; send SeqCompose/_nullCommonDialog/Panel_Common(Clone) OK; wait 3; dump");
		// A sale of 100 gold on the same 12,000 gives the 12,100 shown below.
		Assert.Contains("_txtSellGoldVal  +100G", screen);
		Assert.Contains("_txtCurGoldVal_Sell  12,100G", screen);
	}

	[Fact]
	public void WeaponMaterialsShowTheirRateAndAnEvolveCostsTooMuchGold()
	{
		// There are two dumps here. The first is taken after one weapon material is chosen and
		// shows its success rate. The second is taken after CardListItem_001 is added as a
		// resource.
		string screen = Run(ToCompose + "send SeqCompose SelectBase; wait 2; tap " + Cards + "CardListItem_000; wait 2; send SeqCompose SelectResource; wait 2; tap " + Cards + "CardListItem_000; wait 2; "
			+ "send SeqCompose DecideResources; wait 2; dump; send SeqCompose SelectResource; wait 2; tap " + Cards + "CardListItem_001; wait 2; send SeqCompose DecideResources; wait 2; dump");
		Assert.Contains("_txtWeaponUp  Weapon reinforcement success: 50%", screen);
		// The 15,300G cost is above the 12,000 gold the other tests imply, which is why the
		// execute button is expected to be disabled.
		Assert.Contains("_txtReqGoldVal  15,300G", screen);
		Assert.Contains("_btnExecCompose  disabled", screen);
	}

	[Fact]
	public void AWeaponReinforceCanFail()
	{
		// No tap follows reaching ComposeResult; the failure message must appear within the
		// 8-second wait on its own.
		string screen = Run(ToCompose + "send SeqCompose SelectBase; wait 2; tap " + Cards + "CardListItem_001; wait 2; send SeqCompose SelectResource; wait 2; tap " + Cards + "CardListItem_000; wait 2; "
			+ "send SeqCompose DecideResources; wait 2; send SeqCompose Execute; wait 2; send SeqCompose/_nullCommonDialog/Panel_Common OK; until ComposeResult; wait 8; dump");
		Assert.Contains("_txtMessage  The weapon reinforcement failed.", screen);
	}

	[Fact]
	public void TheBlacksmithCraftsAWeaponFromFragments()
	{
		// Landmark_4 opens the blacksmith. Picking a character for CraftListItem_00 gives the
		// first dump. Cancelling that craft needs the dialog confirmed. CraftListItem_01's
		// finished item is collected before a weapon is forged and the result is tapped through.
		string screen = Run(Menu + "send Landmark_4 Tap; wait 5; dump; send CraftListItem_00 OnCraftClick; wait 2; send CraftCharaItem_0 OnCharaSelect; wait 3; dump; "
			+ "send CraftListItem_00 OnCraftCancel; wait 2; send Panel_CraftDialog(Clone) OnConfirm; wait 3; send CraftListItem_01 OnCollectItem; wait 3; "
			+ "send Panel_Crafting OnCraftWeapon; wait 2; send Panel_CraftDialog(Clone) OnConfirm; wait 5; screentap; wait 1; screentap; wait 2; dump");
		Assert.Contains("_placeName  Blacksmith", screen);
		Assert.Contains("fragmentAmtTxt  3/3", screen);
		Assert.Contains("craftProgressTxt  0/2 h", screen);
		// The newline and the indentation require the progress group to be listed directly under
		// the info group in the dump.
		Assert.Contains("craftingInfoGroup\n          craftingProgressGroup", screen);
		Assert.Contains("The weapon has been forged!", screen);
	}
}
