/*
 * Scripts the present box, the reward reveal after a card is received, the lottery, and the
 * treasure boxes found on the map and after a battle. Each test goes through Host.Run with a
 * returning player's data. ToPresent and ToBar are shared prefixes. ToBar opens the lottery, taps
 * the first bar icon and taps the screen four times before any draw command. Assertions read the
 * returned text, often cut at the last "scene " header, or split on one, to pin a check to a
 * single dump.
 */
using Xunit;

// The present box, the reward reveal and the lottery.
public class PresentLotteryTests
{
	const string ToPresent = Host.ToMap + "wait 1; send Panel_Home SelectPresent; until Present; wait 3; ";

	static string Run(string commands)
	{
		return Host.Run(commands, Host.ReturningPlayer());
	}

	[Fact]
	public void PresentsAreReceivedOneByOneAndAllButCards()
	{
		// The box starts at 3 presents. Receiving the 1000-gold present brings gold from 12,000 to
		// 13,000. Receiving everything except cards then leaves 1 present, the card.
		string screen = Run(ToPresent + "dump; send PresentItem_0002 OnClickReceive; wait 2; dump; send Panel_Common OK; wait 2; send SeqPresent OnClickReceiveExceptCards; wait 2; dump; send Panel_Common OK; wait 2; dump");
		Assert.Contains("_numPresent  3 / 200", screen);
		Assert.Contains("_txtMessage  You received 1000 Gold!", screen);
		Assert.Contains("_numGold  13,000", screen);
		Assert.Contains("_txtMessage  The presents other than cards have been received.", screen);
		Assert.Contains("_numPresent  1 / 200", screen);
	}

	[Fact]
	public void SelectedPresentsAreReceivedTogether()
	{
		string screen = Run(ToPresent + "send PresentItem_0001 SetCheckBoxState; send PresentItem_0002 SetCheckBoxState; wait 1; dump; send SeqPresent OnClickReceiveSelected; wait 2; dump");
		// Two checked presents show as 2/10, and while a selection exists the receive-all button
		// is disabled.
		Assert.Contains("_numSelected  2/10", screen);
		Assert.Contains("_btnGetAll  disabled", screen);
		Assert.Contains("_txtMessage  The presents have been received.", screen);
	}

	[Fact]
	public void AReceivedCardIsRevealedWithItsNewcomerTalkAndCardInfo()
	{
		// PresentItem_0000 is the card present, so receiving it leads to Reward. Three screen taps
		// step through the reveal, the newcomer talk and the card info before Compose is opened
		// from the reward.
		string screen = Run(ToPresent + "send PresentItem_0000 OnClickReceive; until Reward; wait 2; dump; screentap; wait 1; dump; screentap; wait 3; dump; screentap; wait 3; dump; "
			+ "send SeqReward OnTapCompose; until Compose; wait 2; dump");
		Assert.Contains("_charaCard  texture cha_2d_card_01002", screen);
		Assert.Contains("Panel_NewCommer(Clone)", screen);
		Assert.Contains("_txtDialog  I am Elaine.", screen);
		Assert.Contains("_txtProfile  Elaine of the volunteer army.", screen);
		Assert.Contains("scene Compose", screen);
	}

	[Fact]
	public void ReceivingAllAddsEachPresentsStonesGoldAndCard()
	{
		string screen = Run(ToPresent + "send SeqPresent OnClickReceiveAll; until Reward; wait 2; screentap; wait 1; screentap; wait 3; screentap; wait 3; "
			+ "send SeqReward OnTapCompose; until Compose; wait 3; send SeqCompose OnClickMap; until Map; wait 3; tap _openPlayerData; wait 2; dump");
		// These totals are read from the player data panel on the map, after the reward sequence
		// has been tapped through.
		Assert.Contains("_itemNum_Stone  30", screen);
		Assert.Contains("_itemNum_Gold  13,000", screen);
		Assert.Contains("_ownCardNum  9/100", screen);
	}

	/// <summary>
	/// The four screen taps at the end step through the talk that follows choosing the bar, so that
	/// commands appended after ToBar reach the lottery itself.
	/// </summary>
	const string ToBar = Host.ToMap + "wait 1; send 001_TopBannerItem SelectEvent; until Lottery; wait 3; dump; tap btnBarIcon_0; wait 3; dump; "
		+ "screentap; wait 1; screentap; wait 1; screentap; wait 1; screentap; wait 1; ";

	[Fact]
	public void TheLotteryTalksAndDrawsCards()
	{
		string screen = Run(ToBar + "send SeqLottery OnClickDraw; until Reward; wait 2; dump; wait 4; dump; "
			+ "screentap; wait 2; screentap; wait 2; screentap; wait 2; screentap; wait 2; dump");
		Assert.Contains("Label  Yggdra", screen);
		Assert.Contains("_dialogTxt  Welcome to the Harbor Town tavern, Aldo.", screen);
		// the summon effect plays by itself to the drawn card, with no tap
		string[] dumps = screen.Split("scene Reward");
		Assert.Contains("PanelGachaEffect(Clone)", dumps[1]);
		Assert.DoesNotContain("PanelGachaEffect(Clone)", dumps[2]);
		Assert.Contains("_charaCard  texture cha_2d_card_01005", dumps[2]);
		Assert.Contains("_txtName  Merlin", screen);
	}

	[Fact]
	public void APremiumDrawShowsTheCardAndTheStonesLeft()
	{
		string screen = Run(ToBar + "send SeqLottery OnClickDrawPremium; until Reward; wait 2; screentap; wait 2; dump; screentap; wait 2; dump");
		Assert.Contains("_charaCard  texture cha_2d_card_01003", screen);
		// The premium price is 10 stones (see ShopTests), and 25 − 10 = 15 stones left. Only the
		// last Lottery dump is searched, so the count must be the one shown after returning from
		// Reward.
		Assert.Contains("_txtStone  15", screen.Substring(screen.LastIndexOf("scene Lottery")));
	}

	[Fact]
	public void ATreasureBoxOfTheDailyLoginOpens()
	{
		// The web panel is closed first. The two boxes are tapped with a 4-second wait between
		// them before the final dump.
		string screen = Run(Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 3; dump; tap DailyLoginBox_00; wait 4; tap DailyLoginBox_01; wait 2; dump");
		Assert.Contains("defaultSprite  btl_gui_tresure_info_02", screen);
		Assert.Contains("_itemSprite  main_gui_icon_stone_01", screen.Substring(screen.LastIndexOf("scene ")));
		Assert.DoesNotContain("Exception", screen);
	}

	[Fact]
	public void AWonBattlesTreasureBoxOpensOnTheResult()
	{
		const string Gui = "BattleManager/_panelBattleGUI";
		// The battle runs on auto with long fixed waits. The dump comes 1.5 seconds after the
		// helper dialog is confirmed, which is when the treasure box panel is expected on the
		// result.
		string screen = Run(Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 2; send AreaIcon_0001 Tap; wait 3; send Landmark_1 Tap; wait 3; send QuestListItem_00 Execute; wait 3; "
			+ "send HelperInfoItem 00 OnClickPanel; wait 3; send Panel_PartyCheck(Clone) OnClickDecide; until Battle; wait 12; send " + Gui + " OnAutoButton; wait 85; screentap; wait 15; screentap; wait 2; "
			+ "send " + Gui + "/_parentResult/_panelResultWin(Clone)/_nullHelperWindow/Panel_Common(Clone) OK; wait 1.5; dump");
		Assert.Contains("Panel_TreasureBox(Clone)", screen);
		Assert.Contains("_getNum  [FFFF00]Gold\\nx300[-]", screen);
		Assert.Contains("_treasureGold  12,500G", screen);
	}

	[Fact]
	public void ARoutesTreasureBoxOpensOnTheAreaMap()
	{
		// The 4 seconds after tapping the route icon are split into 1.75 and 2.25 so that two
		// dumps capture the box part-way and after it opens.
		string screen = Run(Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 5; send AreaIcon_0001 Tap; wait 4; dump; send TargetIcon_1_2_0 Tap; wait 1.75; dump; wait 2.25; dump; send Panel_GetItem Tap; wait 2; dump");
		Assert.Contains("_baseIcon  main_gui_MapButtonBase_02", screen);
		Assert.Contains("_itemNum  x 2", screen);
		Assert.Contains("Label  2 x AP Potion", screen);
		Assert.Contains("Panel_GetItem_Info(Clone)  Item obtained!", screen);
		// After Panel_GetItem is tapped, the last dump must no longer contain it.
		Assert.DoesNotContain("Panel_GetItem", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void TheGauntletsShopIsTheLotteryWithoutItsPlaceBar()
	{
		// The panels a returning player meets on the map are dismissed first. Three cards are then
		// picked for the gauntlet entry and confirmed, and the shop is opened from the gauntlet
		// HUD on the map.
		string screen = Run(Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 3; send Panel_DailyLogin(Clone) OnClickDailyLoginExit; wait 3; send SeqMap/_nullCommonDialog/Panel_Common Cancel; wait 2; "
			+ "send AreaIcon_0001 Tap; wait 3; send Landmark_6 Tap; wait 3; until GauntletEntry; wait 3; tap CardListItem_001; wait 1; tap CardListItem_002; wait 1; tap CardListItem_003; wait 1; "
			+ "send SeqGauntletEntry Confirm; wait 2; send Panel_GauntletConfirm(Clone) OnClickDecide; wait 3; until Map; wait 3; send SeqMap/_gauntletHud OnGauntletShop; until Lottery; wait 3; dump; "
			+ "screentap; wait 1; screentap; wait 1; screentap; wait 1; screentap; wait 1; send SeqLottery OnClickDraw; until Reward; wait 2; dump");
		// This welcome line has no place name, unlike the one in the bar lottery.
		Assert.Contains("_dialogTxt  Welcome to the tavern, Aldo.", screen);
		Assert.DoesNotContain("Panel_SelectBar", screen);
		Assert.Contains("PanelGachaEffect(Clone)", screen);
	}
}
