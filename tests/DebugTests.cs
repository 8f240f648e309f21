using UnityEngine;
using Xunit;

// The debug scenes and tools, which no route of the game reaches.
public class DebugTests
{
	/// <summary>
	/// Script prefix shared with BattleTests; each load below runs from wherever this prefix leaves
	/// the game.
	/// </summary>
	const string LoggedIn = Host.ToMap;

	/// <summary>
	/// Forwards to Host.ReturningPlayer. Every host run here gets its value as the second argument,
	/// except the first run of the first test, which passes null.
	/// </summary>
	static string ReturningPlayer()
	{
		return Host.ReturningPlayer();
	}

	[Fact]
	public void DebugSequenceSwitchesTheBattleBackgroundAndGoesBackToTheMap()
	{
		// Unlike the other runs, this one has no LoggedIn prefix, passes null as the player and
		// names DebugSequence as a third argument. SwitchBG is sent once before the first dump and
		// once more before the second.
		string screen = Host.Run("wait 1; send DebugSequence SwitchBG; dump; send DebugSequence SwitchBG; send DebugSequence SwitchGUI; send DebugSequence FakeBoss; dump", null, "DebugSequence");
		Assert.Contains("_bgFront  texture bg_battle_test02_front", screen);
		Assert.Contains("_bgCloud  color RGBA(0.984, 0.690, 0.690, 1.000)", screen);
		Assert.Contains("  _fakeBoss", screen);
		// A separate run reaches DebugSequence through a load and leaves it with ReturnToMap. The
		// whole text must hold no Exception.
		string back = Host.Run(LoggedIn + "load DebugSequence; wait 3; send DebugSequence ReturnToMap; until Map; dump", ReturningPlayer());
		Assert.Contains("scene Map", back);
		Assert.DoesNotContain("Exception", back);
	}

	[Fact]
	public void SampleGUIViewerPagesThroughItsScreens()
	{
		string screen = Host.Run(LoggedIn + "load SampleGUIViewer; wait 1; dump; send SampleGUIViewer Next; dump; send SampleGUIViewer Rotate; send SampleGUIViewer Next; dump; send SampleGUIViewer Back; until Map; dump", ReturningPlayer());
		// Order is checked, not just presence: page 01 first, then page 02 after it.
		int first = screen.IndexOf("SampleGUIViewer  texture sample_gui_01");
		int second = screen.IndexOf("SampleGUIViewer  texture sample_gui_02");
		Assert.True(first >= 0 && second > first);
		// After Rotate and a second Next, page 01 must show again later than page 02.
		Assert.True(screen.LastIndexOf("SampleGUIViewer  texture sample_gui_01") > second);
		Assert.StartsWith("scene Map", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void WebDebugViewerOnlyRecordsItsTestPages()
	{
		// OnClickLot and OnClickReload share one dump. OnClickBack ends at TitleTop, not at Map.
		string screen = Host.Run(LoggedIn + "load WebDebugViewer; wait 1; dump; send WebDebugViewer OnClickLot; send WebDebugViewer OnClickReload; dump; send WebDebugViewer OnClickFull; wait 1; dump; send WebDebugViewer OnClickBack; until TitleTop; dump", ReturningPlayer());
		Assert.Contains("_inputLotWeb  http://192.168.0.1/web_test/test/gacha.html", screen);
		Assert.Contains("[webview] reload http://192.168.0.1/web_test/test/gacha.html", screen);
		Assert.Contains("WebViewObject  http://192.168.0.1/web_test/test/full.html", screen);
		Assert.StartsWith("scene TitleTop", screen.Substring(screen.LastIndexOf("scene ")));
	}

	[Fact]
	public void WeaponCheckerLooksUpWeaponsByNameAndGoesBackToOption()
	{
		// SelectInput passes the typed name Iron. The dump must then show ID 2 with that weapon's
		// name, special skill and first parameter value, and SelectBack must lead to Option.
		string screen = Host.Run(LoggedIn + "load WeaponChecker; wait 3; dump; send WeaponChecker SelectInput Iron; wait 2; dump; send WeaponChecker SelectBack; until Option; dump", ReturningPlayer());
		Assert.Contains("_inputID  2", screen);
		Assert.Contains("_weaponName  Iron Sword", screen);
		Assert.Contains("_spSkill  Power Slash", screen);
		Assert.Contains("_paraVal0  150", screen);
		Assert.Contains("scene Option", screen);
	}
}

/// <summary>
/// Shares the "Engine" collection with EngineUtilityTests and GameUtilityTests, so none of them
/// runs beside this class.
/// </summary>
[Collection("Engine")]
public class DebugToolTests
{
	[Fact]
	public void DebugGoogleTagManagerShowsTheTagManagerValues()
	{
		Engine.Fresh();
		var go = (GameObject)Object.Instantiate(Resources.Load("DebugGoogleTagManager"));
		go.GetComponent<DebugGoogleTagManager>();
		Player.Frame();
		// The expected text holds a backslash followed by n, not a line break, because the C#
		// literal escapes the backslash.
		Assert.Contains("Maintenance Status: False\\nLatest Version: 0", Player.Dump());
	}

	[Fact]
	public void ExceptionHandlerShowsTheLastLogAndStack()
	{
		Engine.Fresh();
		var panel = new GameObject("Panel");
		var label = new GameObject("ExceptionLabel").AddComponent<UILabel>();
		var stack = new GameObject("ExceptionStack").AddComponent<UILabel>();
		// Both labels get their names and their shared parent before the handler exists. After one
		// frame, AppInit's static logMsg and stackMsg must appear in them.
		label.transform.parent = panel.transform;
		stack.transform.parent = panel.transform;
		AppInit.logMsg = "card 12 missing";
		AppInit.stackMsg = "at SeqMap.Start";
		new GameObject("handler").AddComponent<ExceptionHandler>();
		Player.Frame();
		Assert.Equal("card 12 missing", label.text);
		Assert.Equal("at SeqMap.Start", stack.text);
	}

	[Fact]
	public void LevelInfoParameterFindsTheLevelOfAnExperience()
	{
		// Thresholds 0, 100, 200 and 300 give these results: experience 0 is level 1, 150 is level
		// 2, and 600, past the last entry, is level 4. The rate for 150 must be 0.25.
		var levels = new LevelInfoParameter { exp = new[] { 0, 100, 200, 300 } };
		Assert.Equal(new[] { 1, 2, 4 }, new[] { levels.GetCurrentLevel(0), levels.GetCurrentLevel(150), levels.GetCurrentLevel(600) });
		Assert.Equal(0.25f, levels.GetExpRate(150));
	}
}
