using System.IO;
using UnityEngine;
using Xunit;

[Xunit.Collection("Engine")]
public class TextTests
{
	[Fact]
	public void TextFallsBackToTheDiskCopyThenToTheResources()
	{
		string dir = Engine.Fresh();
		Text.Language = Language.ENGLISH;
		Text.LoadLocalizedTextFromServer(null);
		Assert.Equal("Terms of Use", Text.Get("PanelAgreement_Title"));
		File.WriteAllText(Path.Combine(dir, "localtext.txt"), "KEY^NOTE^ENGLISH^FRENCH\nPanelAgreement_Title^^From disk^Sur le disque\n");
		Text.LoadLocalizedTextFromServer(null);
		Assert.Equal("From disk", Text.Get("PanelAgreement_Title"));
		Text.Language = Language.FRENCH;
		Assert.Equal("Sur le disque", Text.Get("PanelAgreement_Title"));
		Assert.Equal("NoSuchKey", Text.Get("NoSuchKey"));
		Text.Language = Language.ENGLISH;
	}
}
