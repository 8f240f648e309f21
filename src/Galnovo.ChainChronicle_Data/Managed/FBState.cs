namespace Galnovo.ChainChronicle
{
	// Facebook link state of the settings panels (same members as PanelSoundSetting.FBState).
	public enum FBState
	{
		Inactive,
		WaitForLogin,
		WaitForBind,
		WaitForLogout,
	};
}
