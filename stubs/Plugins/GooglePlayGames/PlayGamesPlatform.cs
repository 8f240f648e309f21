// Stand-in for GooglePlayGames.PlayGamesPlatform (Google Play Games plugin): Activate does nothing, so the engine's
// Social stays the stand-in's own platform, which answers "not signed in".
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform s_Instance;

		public static PlayGamesPlatform Instance
		{
			get { if (s_Instance == null) s_Instance = new PlayGamesPlatform(); return s_Instance; }
		}

		public static PlayGamesPlatform Activate()
		{
			return Instance;
		}
	}
}

// Stand-in for the namespace GooglePlayGames.BasicApi (Google Play Games plugin): the game only imports it.
namespace GooglePlayGames.BasicApi
{
	internal static class NamespacePlaceholder
	{
	}
}
