// Google Play Games stand-in: the platform can be activated, but no one is ever signed in (UnityEngine.Social authentication fails).
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance { get; private set; }

		public static PlayGamesPlatform Activate()
		{
			if (Instance == null) {
				Instance = new PlayGamesPlatform();
			}
			return Instance;
		}

		public void SignOut()
		{
		}
	}
}
