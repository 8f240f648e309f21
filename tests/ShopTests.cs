/*
 * Each test starts from Home, which closes the web panel and the daily login panel on the map, so
 * the test's own commands begin on an unobstructed map. Purchases for money are expected to be
 * logged as "not paid" and refused, while purchases paid in stones go through and lower the stone
 * count.
 */
using Xunit;

// The shop, VIP and the early-bird bundles: billing answers unpaid.
public class ShopTests
{
	const string Home = Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 3; send Panel_DailyLogin(Clone) OnClickDailyLoginExit; wait 3; ";

	static string Run(string commands)
	{
		// Run prepends Home to every script, so the commands passed in here must not repeat those
		// dismissals.
		return Host.Run(Home + commands, Host.ReturningPlayer());
	}

	[Fact]
	public void TheShopRefusesAnUnpaidPurchaseAndSellsAnItemForStones()
	{
		// The first Item_00, on the opening tab, is a money item and is refused as unpaid. On the
		// item tab, Item_00 is bought for stones, taking the count from 25 to 24. Exiting must
		// leave the last dump on the map.
		string screen = Run("send 002_TopBannerItem SelectEvent; until Shop; wait 3; dump; tap Item_00; wait 2; dump; send Panel_Common OK; wait 2; send SeqShop OnClickTabItem; wait 1; "
			+ "tap Item_00; wait 1; send Panel_Common OK; wait 3; dump; send Panel_Common OK; wait 2; dump; send SeqShop OnClickExit; until Map; dump");
		Assert.Contains("_txtStone  25", screen);
		Assert.Contains("Item_00  10 Stones  $0.99", screen);
		Assert.Contains("[billing] Buy(stone_010): not paid", screen);
		Assert.Contains("_txtMessage  The purchase was not made.", screen);
		Assert.Contains("_txtMessage  Your purchase is complete.", screen);
		Assert.Contains("_txtStone  24", screen);
		Assert.StartsWith("scene Map", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void AnItemAndThePremiumDrawDearerThanTheStonesHeldAreRefused()
	{
		// One Item_01 bought from the item tab leaves 5 stones, and a second attempt is refused.
		// The premium draw, priced at 10, is refused too, since 5 < 10.
		string screen = Run("send 002_TopBannerItem SelectEvent; until Shop; wait 3; send SeqShop OnClickTabItem; wait 1; tap Item_01; wait 1; send Panel_Common OK; wait 3; send Panel_Common OK; wait 2; "
			+ "tap Item_01; wait 1; dump; send Panel_Common OK; wait 2; send SeqShop OnClickExit; until Map; wait 3; send 001_TopBannerItem SelectEvent; until Lottery; wait 3; tap btnBarIcon_0; wait 3; "
			+ "screentap; wait 1; screentap; wait 1; screentap; wait 1; screentap; wait 1; send SeqLottery OnClickDrawPremium; wait 2; dump");
		Assert.Contains("_txtStone  5", screen);
		Assert.Contains("_txtMessage  Not enough Stones.", screen);
		Assert.Contains("_txtPremiumPrice  10", screen);
		Assert.Contains("_txtMessage  You do not have enough Soul Stones for this summon.", screen);
	}

	[Fact]
	public void TheVIPLevelsShowTheirBonuses()
	{
		// VIP is reached through SeqMap's early-bird purchase handler. Tapping VIPButton_03
		// selects level 3 and shows its bonuses.
		string screen = Run("send SeqMap OnEarlyBirdPurchase; wait 3; dump; tap VIPButton_03; wait 1; dump");
		Assert.Contains("_currVIPLvLabel  VIP 0", screen);
		Assert.Contains("Buy 100 more Prysma to reach the next rank.", screen);
		Assert.Contains("_selectedVIPLvLabel  VIP 3", screen);
		Assert.Contains("Soul recovers faster: -120s", screen);
	}

	[Fact]
	public void EarlyBirdBundlesAreOfferedAndAnUnpaidPurchaseLeavesThemOpen()
	{
		// The first dump is taken before the promo exists. After the unpaid purchase and leaving
		// the promo, the last dump must still hold the early-bird button on the map.
		string screen = Run("dump; send SeqMap CreateEarlyBirdPromo; wait 3; dump; send BundlePackage(Clone) PurchasePackage; wait 2; send BundleTab_2 OnSelected; wait 3; dump; "
			+ "send Panel_EarlyBirdPromo OnClickEarlyBirdExit; wait 3; dump");
		Assert.Contains("_saleLabel  3", screen);
		Assert.Contains("packagePriceLabel  Buy for $4.99", screen);
		Assert.Contains("[billing] Buy(eb_starter): not paid", screen);
		Assert.Contains("label  Weekend Bundle", screen);
		Assert.Contains("_earlyBirdButton", screen.Substring(screen.LastIndexOf("scene ")));
	}
}
