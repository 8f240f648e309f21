/*
 * Checks which source Text.Get reads from, and that every literal key passed to Text.Get in the
 * source tree exists in the bundled text. That bundled text must also match the server's copy byte
 * for byte.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in one xUnit collection do not run in parallel with each other, which matters here because
/// Text.Language is static.
/// </summary>
[Xunit.Collection("Engine")]
public class TextTests
{
	[Fact]
	public void TextFallsBackToTheDiskCopyThenToTheResources()
	{
		string dir = Engine.Fresh();
		Text.Language = Language.ENGLISH;
		// With no disk copy written yet, the lookup comes from the resources. After localtext.txt
		// is written in the caret-separated KEY^NOTE^ENGLISH^FRENCH form, the same call reads that
		// disk copy instead.
		Text.LoadLocalizedTextFromServer(null);
		Assert.Equal("Terms of Use", Text.Get("PanelAgreement_Title"));
		File.WriteAllText(Path.Combine(dir, "localtext.txt"), "KEY^NOTE^ENGLISH^FRENCH\nPanelAgreement_Title^^From disk^Sur le disque\n");
		Text.LoadLocalizedTextFromServer(null);
		Assert.Equal("From disk", Text.Get("PanelAgreement_Title"));
		Text.Language = Language.FRENCH;
		Assert.Equal("Sur le disque", Text.Get("PanelAgreement_Title"));
		Assert.Equal("NoSuchKey", Text.Get("NoSuchKey"));
		// The language is set back to English so later tests in the collection do not inherit
		// French.
		Text.Language = Language.ENGLISH;
	}

	// Text.Get answers a missing key with the key itself, so a screen that asks for one shows the key.
	[Fact]
	public void EveryKeyTheCodeAsksForHasItsLineInBothCopiesOfTheText()
	{
		string root = AppContext.BaseDirectory;
		// Starting from the test output folder, the loop walks up one parent at a time until it
		// finds the folder holding Game.sln.
		while (!File.Exists(Path.Combine(root, "Game.sln")))
			root = Path.GetDirectoryName(root);
		byte[] text = File.ReadAllBytes(Path.Combine(root, "src/Assets/Resources/localtext.txt"));
		Assert.Equal(text, File.ReadAllBytes(Path.Combine(root, "stubs/Server/data/files/V2/dlc/localtextV2.csv")));
		// A key is the text before the first caret on each line, so the header's KEY is included
		// in the set too.
		var keys = System.Text.Encoding.UTF8.GetString(text).Split('\n').Select(line => line.Split('^')[0]).ToHashSet();
		// The regex only matches a string literal passed directly to Text.Get. Keys built at run
		// time or held in variables are not checked.
		var missing = Directory.GetFiles(Path.Combine(root, "src"), "*.cs", SearchOption.AllDirectories)
			.SelectMany(file => Regex.Matches(File.ReadAllText(file), @"Text\.Get\s*\(\s*""([^""]*)""\s*\)").Select(m => m.Groups[1].Value))
			.Where(key => !keys.Contains(key)).Distinct().OrderBy(key => key, StringComparer.Ordinal).ToList();
		Assert.Empty(missing);
	}
}
