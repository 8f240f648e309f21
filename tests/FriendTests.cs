/*
 * Exercises the Friend scene's panels, from the friend list and requests through ID search,
 * Facebook, referral and chat, by sending handler names to objects found by path. Run prefixes
 * ToFriend and uses a fresh returning-player data copy. Two tests call Host.Run themselves because
 * they open a profile from the Map or the Party scene instead.
 */
using Xunit;

// The Friend scene: no route of the game's files loads it, so the host loads it after a returning player's login.
public class FriendTests
{
	/// <summary>
	/// Closes the web notice, then loads the Friend scene by name; the daily login panel is not
	/// dismissed on this route.
	/// </summary>
	const string ToFriend = Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 5; load Friend; wait 3; ";
	/// <summary>
	/// Path prefixes into the list grids: item names such as FriendListItem_000 are appended
	/// directly, which is why each constant ends with a slash.
	/// </summary>
	const string List = "SeqFriend/_panelManage/_friendList/_listGrid/";
	const string Notice = "SeqFriend/_panelNotice/_friendList/_listGrid/";
	const string Search = "SeqFriend/_panelSearch";

	static string Run(string commands)
	{
		return Host.Run(ToFriend + commands, Host.ReturningPlayer());
	}

	[Fact]
	public void TheFriendListSortsAndSendsAndReceivesAP()
	{
		// Sends AP to entry 000, receives from 001 and rejects 002, confirming each step in the
		// common dialog. The asserted 45/40 shows received AP displayed above the 40 maximum.
		string screen = Run("send SeqFriend OnClickFriendManage; wait 2; send SeqFriend OnClickSort; wait 1; dump; "
			+ "send " + List + "FriendListItem_000 OnClickSend; wait 2; send Panel_Common(Clone) OK; wait 1; send " + List + "FriendListItem_001 OnClickGet; wait 2; dump; "
			+ "send Panel_Common(Clone) OK; wait 1; send " + List + "FriendListItem_002 OnClickReject; wait 1; send Panel_Common(Clone) OK; wait 2; dump");
		Assert.Contains("_statusLabel  ATK", screen);
		Assert.Contains("_sortBtnSprite  main_gui_sort_01", screen);
		Assert.Contains("Label  24hrs", screen);
		Assert.Contains("_apLabel  45/40", screen);
		Assert.Contains("Friends 2/5", screen);
	}

	[Fact]
	public void RequestsAreAcceptedAndRejectedUntilTheListIsFull()
	{
		// The request counter reads 2 in the first dump and 1 after one accept. The final Accept
		// All, sent after a first one has been confirmed, is expected to answer with the full-list
		// message.
		string screen = Run("dump; send " + Notice + "FriendListItem_000 OnClickAccept; wait 1; send Panel_Common(Clone) OK; wait 2; dump; "
			+ "send SeqFriend/_panelNotice OnClickAcceptAll; wait 1; send Panel_Common(Clone) OK; wait 2; send SeqFriend/_panelNotice OnClickAcceptAll; wait 1; dump");
		Assert.Contains("_friendReqNum  2", screen);
		Assert.Contains("_friendReqNum  1", screen);
		Assert.Contains("Friends 4/5", screen);
		Assert.Contains("_txtMessage  Your friend list is full.", screen);
	}

	[Fact]
	public void SearchFindsAPlayerByIdAndRefusesAnUnknownOne()
	{
		// The player's own ID is shown with digit grouping, while the clipboard line holds the
		// bare digits. 123456789 matches no player, and 200000002 finds Bors, whose accept button
		// sends the request.
		string screen = Run("send SeqFriend OnClickFriendSearch; wait 2; dump; send " + Search + " OnClickCopyID; wait 1; "
			+ "type " + Search + "/_inputID 123456789; send " + Search + " OnClickSearchButton; wait 2; dump; send Panel_Common(Clone) OK; wait 2; "
			+ "type " + Search + "/_inputID 200000002; send " + Search + " OnClickSearchButton; wait 2; dump; "
			+ "send " + Search + "/_friendList/FriendlListItem(Clone) OnClickAccept; wait 1; send Panel_Common(Clone) OK; wait 2; dump");
		Assert.Contains("_myIDText  100,000,001", screen);
		Assert.Contains("[clipboard] Friend ID:100000001", screen);
		Assert.Contains("_txtMessage  No player has this ID.", screen);
		Assert.Contains("_friendName  Bors", screen);
		Assert.Contains("_txtMessage  Your friend request has been sent.", screen);
	}

	[Fact]
	public void FacebookInvitesShowTheirRewardsWithoutALogin()
	{
		// No Facebook login is made, so the invite is logged as not logged in while the reward
		// icons still show.
		string screen = Run("send SeqFriend OnClickFacebook; wait 2; dump; send SeqFriend/_panelFacebookManage OnClickInvite; wait 2; dump");
		Assert.Contains("quantity  x 3", screen);
		Assert.Contains("iconSprite  main_gui_icon_stone_01", screen);
		Assert.Contains("iconTexture  texture cha_2d_icon_01003", screen);
		Assert.Contains("[facebook] AppRequest(Invite your friends!): not logged in", screen);
	}

	[Fact]
	public void AReferralCodeIsCheckedThenTheReferrerIsShown()
	{
		const string Refer = "SeqFriend/_panelReferral/_panelReferAFriend";
		// The first code, 999, is rejected. The second, 200000001, must also be confirmed in
		// _promptConfirmAFriend before Lia is shown.
		string screen = Run("send SeqFriend OnClickReferral; wait 2; dump; send SeqFriend/_panelReferral OnEnterCodeClick; wait 2; "
			+ "type " + Refer + "/_referAFriendInput/_inputField 999; send " + Refer + "/_referAFriendInput OnOK; wait 3; dump; send " + Refer + "/Panel_Common(Clone) OK; wait 2; "
			+ "send SeqFriend/_panelReferral OnEnterCodeClick; wait 2; type " + Refer + "/_referAFriendInput/_inputField 200000001; send " + Refer + "/_referAFriendInput OnOK; wait 3; "
			+ "send " + Refer + "/_promptConfirmAFriend OnOK; wait 3; dump");
		Assert.Contains("_lblExpiresNum  7", screen);
		Assert.Contains("_txtMessage  Referral code not found.", screen);
		Assert.Contains("_lblReferralName  Lia", screen);
	}

	[Fact]
	public void AProfileLinkOnTheMapOffersAFriendRequest()
	{
		string screen = Host.Run(Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 5; send _appInit OnShowProfile 200000002; wait 2; "
			+ "send SeqMap/_nullCommonDialog/Panel_DisplayProfile(Clone) OnClickSearchButton; wait 2; dump; "
			+ "send SeqMap/_nullCommonDialog/Panel_DisplayProfile(Clone)/_friendList/DisplayProfileItem(Clone) OnClickAccept; wait 1; dump", Host.ReturningPlayer());
		Assert.Contains("_inputID  200000002", screen);
		Assert.Contains("_friendName  Bors", screen);
		Assert.Contains("Bors\\nSend this player a friend request?", screen);
	}

	[Fact]
	public void ChatReachesTheCommunityApp()
	{
		string screen = Run("send SeqFriend OnClickChat; wait 2; dump");
		// The expected text stops after the second argument and its comma, so any third argument
		// is accepted.
		Assert.Contains("MainActivity.instance.setProfileInfo(Aldo, 100001, ", screen);
		Assert.Contains("MainActivity.instance.StartCommunityApp()", screen);
	}

	[Fact]
	public void AFriendsCardInfoOpensFromAProfileInTheParty()
	{
		// the profile deep link shown in the Party scene; its card info finds the scene's camera by name
		const string Profile = "SeqParty/_nullCharaInfo/Panel_DisplayProfile(Clone)";
		// Opens the Party scene from the Map, then a profile there; OnClickIcon opens the friend's
		// card info, whose card texture and weapon are checked.
		string screen = Host.Run(Host.ToMap + "send AreaIcon_0001 Tap; wait 5; tap SeqMap/_mainMenu/_nullMenuItems/Btn_Party; until Party; wait 2; send _appInit OnShowProfile 200000002; wait 2; "
			+ "send " + Profile + " OnClickSearchButton; wait 2; send " + Profile + "/_friendList/DisplayProfileItem(Clone) OnClickIcon; wait 3; dump", Host.ReturningPlayer());
		Assert.Contains("UI_Root_CharaInfo", screen);
		Assert.Contains("_cardTex  texture cha_2d_card_01003", screen);
		Assert.Contains("_txtWeaponName  Bronze Sword", screen);
	}
}
