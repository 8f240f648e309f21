/*
 * Drives the game end to end by running command scripts through Host.Run, then checks the returned
 * dump text for the arena lobby, arena challenges, the attack-team editor, the gauntlet and raid
 * bosses. Most tests go through Run, which prepends Area so the script starts in the first area
 * with the start-up popups closed. The defence-team test builds its own prefix over edited player
 * data. Where a test dumps several times, it splits the output on "scene Map" or "scene Battle",
 * treats each piece after the first as one dump in order, and indexes them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The arena, the gauntlet, PVP battles and raids, from the area map.
public class ArenaTests
{
	/// <summary>
	/// This is the common start for Run: from Host.ToMap it closes the web panel and the daily
	/// login, cancels the map's common dialog, then opens area icon 0001.
	/// </summary>
	const string Area = Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 3; send Panel_DailyLogin(Clone) OnClickDailyLoginExit; wait 3; "
		+ "send SeqMap/_nullCommonDialog/Panel_Common Cancel; wait 2; send AreaIcon_0001 Tap; wait 3; ";

	static string Run(string commands)
	{
		return Host.Run(Area + commands, Host.ReturningPlayer());
	}

	[Fact]
	public void TheLobbyShowsOpponentsAndRefreshesThemForGold()
	{
		// One run dumps five times: the lobby, the refresh prompt, after paying, the leaderboard
		// and the history board. The asserts search the whole output, so they don't pin down which
		// dump holds which string.
		string screen = Run("send Landmark_5 Tap; wait 3; dump; send Panel_ArenaLobby Refresh; wait 1; dump; send Panel_ArenaLobby/Panel_Common(Clone) OK; wait 3; dump; "
			+ "send Panel_ArenaLobby ClickedLeaderBoard; wait 2; dump; send Panel_ArenaLobby ClickedHistoryBoard; wait 2; dump");
		Assert.Contains("m_battleCount  4/5", screen);
		Assert.Contains("_oppName  Bors", screen);
		Assert.Contains("Refresh the opponents for 500G?", screen);
		Assert.Contains("_oppName  Galen", screen);
		// After the refresh is confirmed, the gold readout shows 11500G.
		Assert.Contains("11500G", screen);
		Assert.Contains("Leonhart", screen);
		Assert.Contains("m_resultLabel  Lose", screen);
	}

	// A player new to the arena has no defence team yet: its session's arena info has none.
	[Fact]
	public void ALobbyWithoutADefenceTeamStillShowsTheRewardIcons()
	{
		string data = Host.ReturningPlayer();
		string prefs = Path.Combine(data, "playerprefs.txt");
		// Swapping the id in the player prefs makes this run use another account, the one whose
		// arena info has no defence team.
		File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("newplayer00000000000000000000001", "arenanew000000000000000000000001"));
		// This repeats Area's steps except the common-dialog cancel, then opens the lobby.
		string screen = Host.Run(Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 3; send Panel_DailyLogin(Clone) OnClickDailyLoginExit; wait 3; "
			+ "send AreaIcon_0001 Tap; wait 3; send Landmark_5 Tap; wait 3; dump", data);
		Assert.Contains("m_rewardTex  texture cha_2d_icon_00010", screen);
	}

	[Fact]
	public void AChallengeIsFoughtAsAPVPBattleAndGivesPoints()
	{
		// The wait of 400 after switching to auto covers the PVP battle before the result is
		// dumped.
		string screen = Run("send Landmark_5 Tap; wait 3; tap m_grid/2; wait 2; send Panel_ArenaBattleEntry(Clone) EnterBattle; wait 3; until PVPTest; wait 8; "
			+ "send _panelBattleGUI OnAutoButton; wait 400; dump");
		Assert.Contains("_pvpOpponentLabel  Mira", screen);
		Assert.Contains("You gained 10 points!", screen);
	}

	[Fact]
	public void AnOpponentInBattleIsRefusedWithTheServersMessage()
	{
		// The third grid entry is expected to be refused, with the server's message in _message.
		string screen = Run("send Landmark_5 Tap; wait 3; tap m_grid/3; wait 2; send Panel_ArenaBattleEntry(Clone) EnterBattle; wait 3; dump");
		Assert.Contains("_message  This opponent is already in a battle.", screen);
	}

	[Fact]
	public void TheAttackTeamIsEditedAndSaved()
	{
		string screen = Run("send Landmark_5 Tap; wait 3; tap m_grid/1; wait 2; send Panel_ArenaBattleEntry(Clone) EditAttackTeam; until Arena; wait 3; dump; "
			+ "tap Sub_1; wait 2; tap CardListItem_005; wait 2; dump; send SeqArena OnClickSave; wait 2; until Map; dump");
		Assert.Contains("_txtTitle  Attack Team", screen);
		Assert.Contains("Cecily", screen);
		// The equipment name must not appear anywhere in the editor's dumps.
		Assert.DoesNotContain("Whetstone", screen);
		// LastIndexOf("scene ") isolates the final dump, so this checks that saving ends back on
		// the map.
		Assert.StartsWith("scene Map", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void TheGauntletRegistersHeroesAndOpensItsRoad()
	{
		string screen = Run("send Landmark_6 Tap; wait 3; until GauntletEntry; wait 3; tap CardListItem_001; wait 1; tap CardListItem_002; wait 1; tap CardListItem_003; wait 1; dump; "
			+ "send SeqGauntletEntry Confirm; wait 2; send Panel_GauntletConfirm(Clone) OnClickDecide; wait 3; until Map; wait 3; dump; "
			+ "send GauntletOpp_102 Tap; wait 3; send GauntletList_00 OnClickIcon; wait 1; send GauntletList_01 OnClickIcon; wait 1; send Panel_GauntletBattleEntry(Clone) OnClickDecide; wait 2; "
			+ "send Panel_GauntletBattleEntry(Clone)/_nullCommonDialog/Panel_Common OK; until PVPTest; wait 8; send _panelBattleGUI OnAutoButton; wait 400; screentap; wait 5; screentap; until Map; wait 5; "
			+ "send GauntletTreasureIcon_104 Tap; wait 5; dump");
		// Three heroes tapped gives 3 selected out of 10.
		Assert.Contains("_selectedNum  3/10", screen);
		Assert.DoesNotContain("Whetstone", screen);
		Assert.DoesNotContain("Iron Sword Plans", screen);
		Assert.Contains("_areaName  Gauntlet Road", screen);
		Assert.Contains("GauntletOpp_102", screen);
		Assert.Contains("_gauntletResetCounter  Resets 3/3", screen);
		Assert.Contains("Panel_GetItem_Info(Clone)  Quest reward obtained!", screen);
		// No dump may contain the text "Exception" at any step of the long script.
		Assert.DoesNotContain("Exception", screen);
	}

	[Fact]
	public void AHurtGauntletHeroIsHealedBeforeTheNextBattle()
	{
		string screen = Run("send Landmark_6 Tap; wait 3; until GauntletEntry; wait 3; tap CardListItem_001; wait 1; tap CardListItem_002; wait 1; tap CardListItem_003; wait 1; "
			+ "send SeqGauntletEntry Confirm; wait 2; send Panel_GauntletConfirm(Clone) OnClickDecide; wait 3; until Map; wait 3; send GauntletOpp_102 Tap; wait 5; "
			+ "send GauntletList_00 OnClickIcon; wait 1; send GauntletList_01 OnClickIcon; wait 1; send GauntletList_02 OnClickIcon; wait 1; "
			+ "send Panel_GauntletBattleEntry(Clone) OnClickDecide; wait 2; send Panel_Common OK; until PVPTest; wait 8; send _panelBattleGUI OnAutoButton; wait 400; until Map; wait 5; "
			+ "send GauntletTreasureIcon_104 Tap; wait 8; send SeqMap OnTapExit; wait 4; send Landmark_6 Tap; wait 5; send GauntletOpp_105 Tap; wait 5; dump; "
			+ "send Panel_GauntletBattleEntry(Clone) OnHealClicked; wait 2; dump; send Panel_GauntletBattleEntry(Clone)/_nullCommonDialog/Panel_Common OK; wait 3; dump");
		// dumps[0] is the text before the first Map dump. After it come the battle-entry panel,
		// the heal prompt, and the state after confirming.
		string[] dumps = screen.Split("scene Map");
		Assert.Contains("_titleLabel  Gauntlet Battle 2", dumps[1]);
		// The name followed straight by a newline means the heal button line carries no "disabled"
		// state yet, unlike in dumps[3].
		Assert.Contains("_healButton\n", dumps[1]);
		Assert.Contains("_txtMessage  Heal your team by 50% for 5 Prysma?", dumps[2]);
		Assert.Contains("_txtMessage  Your team has been healed.", dumps[3]);
		Assert.Contains("_healButton  disabled", dumps[3]);
	}

	[Fact]
	public void ALostGauntletBattleKeepsTheRoadOpen()
	{
		// A single hero, CardListItem_005, is sent against opponent 103, and the fight is expected
		// to end in defeat.
		string screen = Run("send Landmark_6 Tap; wait 3; until GauntletEntry; wait 3; tap CardListItem_005; wait 1; send SeqGauntletEntry Confirm; wait 2; "
			+ "send Panel_GauntletConfirm(Clone) OnClickDecide; wait 3; until Map; wait 3; send GauntletOpp_103 Tap; wait 5; send GauntletList_00 OnClickIcon; wait 1; "
			+ "send Panel_GauntletBattleEntry(Clone) OnClickDecide; wait 2; send Panel_Common OK; until PVPTest; wait 8; send _panelBattleGUI OnAutoButton; wait 400; dump; "
			+ "send _parentResult/Panel_Common(Clone) OK; wait 5; until Map; wait 5; dump");
		Assert.Contains("_titleLabel  Party Defeated", screen);
		// In the last Map dump, opponent 103 must still be listed, with its icon on the next line.
		Assert.Contains("GauntletOpp_103\n            _opponentIcon  texture cha_2d_icon_01004", screen.Substring(screen.LastIndexOf("scene Map")));
	}

	[Fact]
	public void ARaidBossShowsItsAttackersAndInItsBossWavePilicaTellsSheIsComingAndBringsMana()
	{
		string screen = Run("dump; send Button_BossIcon Select; wait 3; send RaidListItem_00 Execute; wait 3; dump; send Panel_RaidBossWindow(Clone) Cancel; wait 3; "
			+ "send HelperInfoItem 00 OnClickPanel; wait 3; send Panel_PartyCheck(Clone) OnClickDecide; wait 3; until Battle; wait 8; send BattleManager/_panelBattleGUI OnAutoButton; "
			+ "wait 30; " + string.Concat(Enumerable.Repeat("wait 0.25; dump; ", 200)));
		Assert.Contains("_txtBossCount  1", screen);
		Assert.Contains("_txtPlaceName  Raid Bosses", screen);
		Assert.Contains("Found by: Bors", screen);
		Assert.Contains("9000 damage", screen);
		// In the boss wave Pilica's message comes, then she flies in with a mana of hers, which joins the jewels as she leaves
		// (when depends on the battle's clock seed).
		string[] dumps = screen.Split("scene Battle");
		// The search starts at 1 to skip the text before the first dump. A missing match gives -1,
		// which the assert below rejects through message > 0.
		int message = Array.FindIndex(dumps, 1, d => d.Contains("Panel_PilicaMessage(Clone)  Pilica is coming with mana! Use it for a Skill!"));
		// The mana sprite must show directly under _rootObj in a dump after the message.
		int mana = Array.FindIndex(dumps, message + 1, d => Regex.IsMatch(d, @"_rootObj\n +_spriteMana  btl_gui_jem_"));
		int gone = Array.FindIndex(dumps, mana + 1, d => !d.Contains("_rootObj"));
		Assert.True(message > 0 && mana > message && gone > mana);
		// The dump where _rootObj is gone must hold exactly one more jem_b_1 clone than the dump
		// that first showed the mana; for example, 3 clones then must become 4.
		Assert.Equal(Regex.Matches(dumps[mana], @"\n      jem_b_1\(Clone\)").Count + 1, Regex.Matches(dumps[gone], @"\n      jem_b_1\(Clone\)").Count);
	}

	[Fact]
	public void AQuestThatFindsARaidBossPlaysItsAppearanceAndTheBossIsFoughtWithASuperSoul()
	{
		// The quest win plays the boss's appearance. The raid list then has a second entry, the
		// Super Soul is chosen, and the fight is started.
		string screen = Run("send Landmark_1 Tap; wait 3; send QuestListItem_02 Execute; wait 3; send HelperInfoItem 00 OnClickPanel; wait 3; send Panel_PartyCheck(Clone) OnClickDecide; until Battle; wait 12; "
			+ "send BattleManager/_panelBattleGUI OnAutoButton; wait 96; screentap; wait 15; screentap; wait 2; until Map; wait 5; dump; send Panel_RaidBoss_start(Clone) FinishEffect; wait 3; dump; "
			+ "send _nullEventEffect/Panel_Common OK; wait 3; dump; send Button_BossIcon Select; wait 3; send RaidListItem_01 Execute; wait 3; dump; send PanelSelectSuperGuts OnSelect; wait 3; "
			+ "send Panel_Town/Panel_Common OK; wait 3; dump; send Panel_Common/_nullPanel/.. OK; wait 3; send HelperInfoItem 00 OnClickPanel; wait 3; send Panel_PartyCheck(Clone) OnClickDecide; until Battle; dump");
		Assert.Contains("_bossInfo  Goblin Chief\\nLv: 25", screen);
		Assert.Contains("_titleLabel  Raid bosses", screen);
		Assert.Contains("_txtBossCount  2", screen);
		Assert.Contains("_discoverer  Found by: Aldo", screen);
		Assert.Contains("_scrollText_L  Attackers\\nNo attackers yet", screen);
		Assert.Contains("_txtMessage  Super Soul can be used.", screen);
		// The final dump must be in the Battle scene, so the raid fight really began.
		Assert.StartsWith("scene Battle", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void TheRaidWindowSaysWhenThereIsNoSuperSoulAndCloses()
	{
		string screen = Run("send Button_BossIcon Select; wait 3; send RaidListItem_00 Execute; wait 3; send PanelSelectSuperGuts OnSelect; wait 3; dump; send Panel_Town/Panel_Common OK; wait 3; dump; "
			+ "send Panel_Common/_nullPanel/.. OK; wait 3; send Panel_RaidBossWindow(Clone) Close; wait 3; dump");
		Assert.Contains("_txtTitle  Use the Super Soul (ATK x1)", screen);
		Assert.Contains("_titleLabel  Super Soul", screen);
		Assert.Contains("_txtMessage  [00ff00]You have no Super Soul.[-]", screen);
		// After Close, the final dump must no longer list the raid window.
		Assert.DoesNotContain("Panel_RaidBossWindow", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void AFullSoulRaidSpendsTheSoulsAndAPotionThenAStoneRecoverThem()
	{
		// One raid run: pick a helper, confirm the party, fight on auto, tap through the results
		// and return to the map.
		const string Raid = "send HelperInfoItem 00 OnClickPanel; wait 3; send Panel_PartyCheck(Clone) OnClickDecide; until Battle; wait 12; send BattleManager/_panelBattleGUI OnAutoButton; wait 96; "
			+ "screentap; wait 15; screentap; wait 2; until Map; wait 5; ";
		// This cancels the raid window, dumps the recovery prompt, accepts it with OK, then leaves
		// helper selection.
		const string OneSoul = "send Panel_RaidBossWindow(Clone) Cancel; wait 3; dump; send Panel_Common OK; wait 3; send Panel_HelperSelect OnClickHelperSelectExit; wait 4; ";
		string[] dumps = Run("send Button_BossIcon Select; wait 3; send RaidListItem_00 Execute; wait 3; send Panel_RaidBossWindow(Clone) OK; wait 3; " + Raid + "dump; " + OneSoul + "dump; "
			+ "send Panel_RaidBossWindow(Clone) OK; wait 3; " + Raid + OneSoul + "tap _openPlayerData; wait 2; dump").Split("scene Map");
		// Five dumps plus the leading text give 6 pieces.
		Assert.Equal(6, dumps.Length);
		// Right after the first raid the soul icon is gone and a recovery timer shows.
		Assert.DoesNotContain("_soulIcon", dumps[1]);
		Assert.Contains("_nullTimer", dumps[1]);
		// With BP spent, the first prompt offers the single BP potion owned.
		Assert.Contains("_txtMessage  [ff0000]Not enough BP.[-]\\nUse a BP Potion to recover BP?\\n(Owned: 1)", dumps[2]);
		Assert.Contains("_soulIcon", dumps[3]);
		Assert.DoesNotContain("_nullTimer", dumps[3]);
		// With no potion left, the second prompt asks for 10 of the 25 stones.
		Assert.Contains("_txtMessage  [ff0000]Not enough BP.[-]\\nUse [00ff00]10[-] Stones to recover BP?\\n(Owned: 25)", dumps[4]);
		Assert.Contains("_soulIcon", dumps[5]);
		// 25 stones minus the 10 spent leaves 15.
		Assert.Contains("_itemNum_Stone  15", dumps[5]);
	}
}
