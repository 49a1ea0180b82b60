// UnityEngine stand-in: Social and the UnityEngine.SocialPlatforms interfaces; with no platform service here, the local user never signs in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform activePlatform;

		public static ISocialPlatform Active
		{
			get
			{
				if (activePlatform == null) {
					activePlatform = new LocalPlatform();
				}
				return activePlatform;
			}
			set { activePlatform = value; }
		}

		public static ILocalUser localUser
		{
			get { return Active.localUser; }
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}

		public static void ShowLeaderboardUI()
		{
			Active.ShowLeaderboardUI();
		}

		public static IAchievement CreateAchievement()
		{
			return Active.CreateAchievement();
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			Active.LoadAchievements(callback);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Active.ReportProgress(achievementID, progress, callback);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Active.ReportScore(score, board, callback);
		}

		// The platform of a machine with no social service: sign-in and reports fail, on the frame loop.
		sealed class LocalPlatform : ISocialPlatform
		{
			readonly LocalUser user = new LocalUser();

			public ILocalUser localUser
			{
				get { return user; }
			}

			public void ShowAchievementsUI()
			{
			}

			public void ShowLeaderboardUI()
			{
			}

			public IAchievement CreateAchievement()
			{
				return new LocalAchievement();
			}

			public void LoadAchievements(Action<IAchievement[]> callback)
			{
				if (callback != null) {
					// This stub always hands back an empty array on a later frame, while Unity's
					// Local platform calls back at once with the achievements it holds.
					EngineHost.Post(() => callback(new IAchievement[0]));
				}
			}

			public void ReportProgress(string achievementID, double progress, Action<bool> callback)
			{
				if (callback != null) {
					EngineHost.Post(() => callback(false));
				}
			}

			public void ReportScore(long score, string board, Action<bool> callback)
			{
				if (callback != null) {
					EngineHost.Post(() => callback(false));
				}
			}

			/// <summary>
			/// Sign-in always fails here and is reported on a later frame, while Unity's Local
			/// platform marks the local user authenticated and calls back true at once.
			/// </summary>
			public void Authenticate(ILocalUser user, Action<bool> callback)
			{
				if (callback != null) {
					EngineHost.Post(() => callback(false));
				}
			}

			public void LoadFriends(ILocalUser user, Action<bool> callback)
			{
				if (callback != null) {
					EngineHost.Post(() => callback(false));
				}
			}
		}

		sealed class LocalUser : ILocalUser
		{
			public void Authenticate(Action<bool> callback)
			{
				Active.Authenticate(this, callback);
			}

			public void LoadFriends(Action<bool> callback)
			{
				Active.LoadFriends(this, callback);
			}

			public IUserProfile[] friends
			{
				get { return new IUserProfile[0]; }
			}

			public bool authenticated
			{
				// This is fixed at false, to match a sign-in that never succeeds here, while after
				// Unity's Local sign-in it is true.
				get { return false; }
			}

			public bool underage
			{
				get { return false; }
			}

			public string userName
			{
				get { return ""; }
			}

			public string id
			{
				get { return ""; }
			}

			public bool isFriend
			{
				get { return false; }
			}

			public UserState state
			{
				get { return UserState.Offline; }
			}

			public Texture2D image
			{
				get { return null; }
			}
		}

		sealed class LocalAchievement : IAchievement
		{
			public string id { get; set; } = "";

			public double percentCompleted { get; set; }

			public bool completed
			{
				get { return percentCompleted >= 100.0; }
			}

			public bool hidden
			{
				get { return false; }
			}

			public DateTime lastReportedDate
			{
				get { return DateTime.MinValue; }
			}

			public void ReportProgress(Action<bool> callback)
			{
				Social.ReportProgress(id, percentCompleted, callback);
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum UserState
	{
		Online = 0,
		OnlineAndAway = 1,
		OnlineAndBusy = 2,
		Offline = 3,
		Playing = 4
	}

	public interface IUserProfile
	{
		string userName { get; }

		string id { get; }

		bool isFriend { get; }

		UserState state { get; }

		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);

		void LoadFriends(Action<bool> callback);

		IUserProfile[] friends { get; }

		bool authenticated { get; }

		bool underage { get; }
	}

	public interface IAchievement
	{
		void ReportProgress(Action<bool> callback);

		string id { get; set; }

		double percentCompleted { get; set; }

		bool completed { get; }

		bool hidden { get; }

		DateTime lastReportedDate { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }

		void ReportProgress(string achievementID, double progress, Action<bool> callback);

		void LoadAchievements(Action<IAchievement[]> callback);

		IAchievement CreateAchievement();

		void ReportScore(long score, string board, Action<bool> callback);

		void ShowAchievementsUI();

		void ShowLeaderboardUI();

		void Authenticate(ILocalUser user, Action<bool> callback);

		void LoadFriends(ILocalUser user, Action<bool> callback);
	}
}
