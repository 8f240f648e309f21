using Xunit;

public class StartTests
{
	[Fact]
	public void BootGoesFromTheLogoToTheTitle()
	{
		string screen = Host.Run("until TitleTop; wait 3; dump");
		Assert.Contains("scene TitleTop", screen);
		Assert.Contains("_txtVersion  ver 2.0.20", screen);
		Assert.DoesNotContain("Exception", screen);
	}
}
