using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// A quest battle from the Map's quest start to its result.
public class BattleTests
{
	const string Gui = "BattleManager/_panelBattleGUI";
	const string Win = Gui + "/_parentResult/_panelResultWin(Clone)";
	const string Lose = Gui + "/_parentResult/_panelResultLose(Clone)";
	/// <summary>
	/// On a loss the one-time deal panel opens (the first dump of
	/// ALostBattleOffersAContinueForAStone shows it). It is closed before anything is sent to the
	/// continue panel.
	/// </summary>
	const string CloseDeal = "send Panel_OneTimeDeal(Clone) OnClickClose; wait 3; ";

	/// <summary>
	/// "before" runs on the Map ahead of the area tap. The string ends at "until Battle", so the
	/// callers' waits count from the battle scene's start.
	/// </summary>
	static string ToBattle(string place, string helper, string quest = "QuestListItem_00", string before = "")
	{
		return Host.ToMap + "wait 1; send Panel_Web OnClickClose; wait 2; " + before + "send AreaIcon_0001 Tap; wait 3; send " + place + " Tap; wait 3; send " + quest + " Execute; wait 3; "
			+ "send HelperInfoItem " + helper + " OnClickPanel; wait 3; send Panel_PartyCheck(Clone) OnClickDecide; until Battle; ";
	}

	[Fact]
	public void AutoPlayWinsTheQuestAndTheResultGoesBackToTheMap()
	{
		string screen = Host.Run(ToBattle("Landmark_1", "00") + "wait 5; dump; wait 2; dump; wait 1; dump; wait 2; send " + Gui + " OnAutoButton; wait 4; dump; wait 12; dump; wait 35; dump; screentap; wait 15; dump; screentap; wait 2; dump; "
			+ "send " + Win + "/_nullHelperWindow/Panel_Common(Clone) OK; wait 3; dump; until Map; dump", Host.ReturningPlayer());
		// The wave bonus slot spins, its drums stop, and each drum that stopped on a colour gives that mana.
		string[] dumps = screen.Split("scene Battle");
		// Parts 1 to 3 are the dumps at 5, 7 and 8 s into the battle: spinning, stopped, mana
		// given.
		Assert.Contains("Panel_WaveBonus(Clone)", dumps[1]);
		Assert.Contains("SE_SLOT_SPIN  playing", dumps[1]);
		Assert.Contains("SE_SLOT_HIT  playing", dumps[2]);
		// Only drums stopped on a colour show a _03 jewel sprite at this indent; their count must
		// match the jewels one second later.
		int colours = Regex.Matches(dumps[2], @"\n        Sprite  btl_gui_jem_(blue|green|purple|red|yellow)_03").Count;
		Assert.InRange(colours, 1, 3);
		Assert.Equal(colours, Regex.Matches(dumps[3], @"\n      jem_b_1\(Clone\)").Count);
		Assert.Contains("_txtWaveInfo  Wave 1/2", screen);
		Assert.Contains("_txtWaveInfo  Wave 2/2", screen);
		Assert.Contains("_damageTxt", screen);
		Assert.Contains("_experience  EXP +120", screen);
		Assert.Contains("_getGold  Gold +500G", screen);
		Assert.Contains("_txtLvNow  13", screen);
		Assert.Contains("[replaykit] start", screen);
		Assert.StartsWith("scene Map", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void AtTopSpeedAWinShowsTheLevelUpsOfThePartysCharactersSooner()
	{
		// At normal speed the level-ups show 37 s after the auto button; at x2.7 they show after 28 s.
		string screen = Host.Run(ToBattle("Landmark_1", "00") + "wait 12; send " + Gui + " OnAutoButton; send " + Gui + " OnFastPlayButton; send " + Gui + " OnFastPlayButton; wait 32; dump", Host.ReturningPlayer());
		// 12 s plus 32 s after auto lies between the 28 s at x2.7 and the 37 s at normal speed. So
		// the panel shows only if both fast-play presses took effect.
		Assert.Contains("Panel_LvUpChara(Clone)", screen);
		Assert.Contains("_txtLvPrev  15", screen);
		Assert.Contains("_txtLvNow  16", screen);
		Assert.Contains("_txtAtk  300 > 330", screen);
		Assert.Contains("_txtHp  900 > 960", screen);
	}

	[Fact]
	public void PauseMenuOptionsAndGivingUp()
	{
		string screen = Host.Run(ToBattle("Landmark_1", "00") + "wait 12; send " + Gui + " OnAutoButton; send " + Gui + " OnFastPlayButton; wait 1; dump; "
			+ "send " + Gui + " OnPauseButton; wait 2; dump; wait 10; dump; send Panel_BattleMenu(Clone) Option; wait 2; send Panel_BattleOptions(Clone) SelectPerformance; wait 1; dump; "
			+ "send Panel_BattleOptions(Clone) Close; wait 2; send Panel_BattleMenu(Clone) Decline; wait 2; send " + Gui + "/_battleGuiRoot/Panel_Common(Clone) OK; wait 3; dump; "
			+ "send " + Gui + "/_parentResult/Panel_Common(Clone) OK; until Map; dump", Host.ReturningPlayer());
		// 10 s in the pause menu move no one and hit no one: the battle field looks the same.
		string[] dumps = screen.Split("scene Battle");
		// Part 2 is the dump 2 s into the pause and part 3 the one 10 s later.
		Assert.Contains("Panel_BattleMenu(Clone)", dumps[2]);
		// Comparing from "\nBattleManager" on leaves out what the dump prints above it, so only
		// the battle objects must match.
		Assert.Equal(dumps[2].Substring(dumps[2].IndexOf("\nBattleManager")), dumps[3].Substring(dumps[3].IndexOf("\nBattleManager")));
		Assert.Contains("_autoSpriteBase  main_gui_button_base_10a", screen);
		Assert.Contains("_labelOnEffects  ON", screen);
		Assert.Contains("You gave up the quest.", screen);
		Assert.StartsWith("scene Map", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void TheMistLordsQuestShowsItsFightersPartsAndItsDroppedCard()
	{
		// Power Slash (twice Yuri's 30) is thrown 13.7 s into the battle, after Yuri's first hit on the goblin that reached him; it strikes a second later,
		// harder than the hits before and around it. Then auto play wins and the dropped card leads to the Reward scene and on to the Map.
		string screen = Host.Run(ToBattle("Landmark_2", "02", "QuestListItem_05") + Dumps(13, "1") + "wait 0.7; send BattleManager OnClickSpSkill; " + Dumps(8, "0.5")
			+ "send " + Gui + " OnAutoButton; " + Dumps(70, "1") + "until Reward; wait 3; dump; screentap; wait 3; until Map; dump", Host.ReturningPlayer());
		string[] dumps = screen.Split("scene Battle");
		// Part 0 is the text before the first dump, so Take(14) is it plus the 13 one-second
		// dumps. The next 8 are the half-second dumps after the skill at 13.7 s.
		int[] before = dumps.Take(14).SelectMany(Damages).ToArray(), skill = dumps.Skip(14).Take(8).SelectMany(Damages).ToArray();
		Assert.Contains(60, skill);
		Assert.All(before.Concat(skill.Where(d => d != 60)), d => Assert.True(d < 60));
		// A heal shows either as a "+N" damage text or as the heal effect.
		Assert.Matches(@"_damageTxt  \+[1-9]|BtEffect_NM_Heal", screen);
		Assert.Contains("\nGroup_Bullet\n  bullet", screen);
		Assert.Contains("\nGroup_Other\n  Trap", screen);
		Assert.Contains("\n  Summon", screen);
		Assert.Contains("scene Reward", screen);
		Assert.Contains("_charaCard  texture cha_2d_card_01004", screen.Substring(screen.IndexOf("scene Reward")));
		Assert.StartsWith("scene Map", screen.Substring(screen.LastIndexOf("scene ")));
	}

	/// <summary>
	/// "wait" stays a string because it is pasted into the command text as given, e.g. "0.5".
	/// </summary>
	static string Dumps(int count, string wait)
	{
		return string.Concat(Enumerable.Repeat("wait " + wait + "; dump; ", count));
	}

	/// <summary>
	/// Only unsigned numbers match, so "+N" heals never count as damage.
	/// </summary>
	static IEnumerable<int> Damages(string dump)
	{
		return Regex.Matches(dump, @"_damageTxt  (\d+)").Select(m => int.Parse(m.Groups[1].Value));
	}

	[Fact]
	public void ALostBattleOffersAContinueForAStone()
	{
		// The first loss is continued for a stone. The second is cancelled and quit, which leads
		// back to the Map.
		string screen = Host.Run(ToBattle("Landmark_2", "00") + "wait 60; dump; " + CloseDeal + "send " + Lose + "/_nullContinuePanel/Panel_Common(Clone) OK; wait 3; dump; wait 60; "
			+ CloseDeal + "send " + Lose + "/_nullContinuePanel/Panel_Common(Clone) Cancel; wait 3; send " + Lose + " QuitGame Yes; wait 3; dump; "
			+ "send " + Gui + "/_parentResult/Panel_Common(Clone) OK; until Map; dump", Host.ReturningPlayer());
		Assert.Contains("Panel_OneTimeDeal(Clone)\n            _nullPanel\n            _txtName  10 Stones", screen);
		Assert.Contains("_titleLabel  Party Defeated", screen);
		Assert.Contains("_txtButtonOK  Continue", screen);
		Assert.Contains("Give up this quest?", screen);
		Assert.StartsWith("scene Map", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void WithTooFewStonesALostBattleLeadsToTheCoinShop()
	{
		// A shop purchase leaves 5 stones; a continue takes 10.
		const string Purchase = "wait 3; send Panel_DailyLogin(Clone) OnClickDailyLoginExit; wait 3; send 002_TopBannerItem SelectEvent; until Shop; wait 3; send SeqShop OnClickTabItem; wait 1; "
			+ "tap Item_01; wait 1; send Panel_Common OK; wait 3; send Panel_Common OK; wait 2; send SeqShop OnClickExit; until Map; wait 3; ";
		string screen = Host.Run(ToBattle("Landmark_2", "00", "QuestListItem_00", Purchase) + "wait 60; " + CloseDeal + "dump; send " + Lose + "/_nullContinuePanel/Panel_Common(Clone) OK; wait 3; "
			+ "send " + Lose + " CoinShop Yes; wait 3; dump", Host.ReturningPlayer());
		// The purchase leaves 5 stones, fewer than the 10 a continue takes, so Yes on CoinShop is
		// the way on.
		Assert.Contains("(Owned: 5)", screen);
		Assert.Contains("Null_CoinShop(Clone)", screen.Substring(screen.LastIndexOf("scene ")));
		Assert.Contains("Item_0  10 Stones  99", screen);
	}

	[Fact]
	public void ADragSelectsACharacterAndMovesItToAnotherSquareAndAFlickSelectsTheNext()
	{
		// Robin stands at screen (780, 349); the drag drops him on the square at (660, 405), where he stands at (660, 434) four seconds later.
		// A flick to the right on the character info (its FlickCollider under the finger) selects the member after the leader.
		string screen = Host.Run(ToBattle("Landmark_1", "00") + "wait 9; drag 780 349 660 405; dump; wait 4; drag 540 349 540 349; dump; "
			+ "tap FlickCollider; drag 300 300 450 300; wait 1; dump; drag 660 434 660 434; dump", Host.ReturningPlayer());
		Assert.Contains("SE_CHARA_SELECT  playing", screen);
		Assert.Contains("SE_CHARA_MOVE_OK  playing", screen);
		Assert.Contains("_charaIcon  texture cha_2d_face_07015", screen);
		Assert.Contains("_charaIcon  texture cha_2d_face_01001", screen);
		// Only the last dump is searched, the one after touching (660, 434), where Robin was moved
		// to.
		Assert.Contains("_charaIcon  texture cha_2d_face_01003", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void AFriendsManaAbilityLetsTheLeaderUseHisSpecialSkillWithItsCutIn()
	{
		string screen = Host.Run(ToBattle("Landmark_1", "02") + "wait 12; send " + Gui + " OnPauseButton; wait 2; send Panel_BattleMenu(Clone) Option; wait 2; "
			+ "send Panel_BattleOptions(Clone) SelectPerformance; wait 1; send Panel_BattleOptions(Clone) Close; wait 2; send Panel_BattleMenu(Clone) Accept; wait 2; dump; "
			+ "send BattleManager OnClickSpSkill; dump; wait 2.5; dump; wait 1; dump", Host.ReturningPlayer());
		// Parts 1 to 4 are the dumps after the options close, right after the skill tap, 2.5 s
		// later and 3.5 s later.
		Assert.Contains("_skillBtnEffect", screen);
		Assert.Contains("jem_eff_1(Clone)", screen);
		Assert.Contains("_charaSprites  texture cha_2d_whole_07015", screen);
		Assert.Contains("VOICE_07015_2", screen);
		Assert.Contains("SE_HISSATSU_HIT_01", screen);
		// 2.5 s after the tap the skill is still running; later, mana its hits drop (of random colours) may light the button again.
		Assert.Contains("_nullSkillButton  disabled", screen.Split("scene Battle")[3]);
	}
}
