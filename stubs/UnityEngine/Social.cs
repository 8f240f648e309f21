// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (Unity engine): no platform; the user is not signed in.
using System;

namespace UnityEngine.SocialPlatforms {
	public interface IUserProfile {
		string userName { get; }
		string id { get; }
		bool isFriend { get; }
		UserState state { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile {
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
		IUserProfile[] friends { get; }
		bool authenticated { get; }
		bool underage { get; }
	}

	public interface IAchievement {
		void ReportProgress(Action<bool> callback);
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
		bool hidden { get; }
		DateTime lastReportedDate { get; }
	}

	public interface IScore {
		void ReportScore(Action<bool> callback);
		string leaderboardID { get; set; }
		long value { get; set; }
	}

	public interface ISocialPlatform {
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ReportScore(long score, string board, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	public enum UserState { Online = 0, OnlineAndAway = 1, OnlineAndBusy = 2, Offline = 3, Playing = 4 }

	// A local user who cannot sign in.
	internal sealed class NoLocalUser : ILocalUser {
		public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
		public void LoadFriends(Action<bool> callback) { callback?.Invoke(false); }
		public IUserProfile[] friends { get { return new IUserProfile[0]; } }
		public bool authenticated { get { return false; } }
		public bool underage { get { return false; } }
		public string userName { get { return ""; } }
		public string id { get { return "0"; } }
		public bool isFriend { get { return false; } }
		public UserState state { get { return UserState.Offline; } }
		public Texture2D image { get { return null; } }
	}

	internal sealed class NoPlatform : ISocialPlatform {
		readonly ILocalUser m_User = new NoLocalUser();
		public ILocalUser localUser { get { return m_User; } }
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
		public void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
		public void ShowAchievementsUI() { }
		public void ShowLeaderboardUI() { }
	}
}

namespace UnityEngine {
	using UnityEngine.SocialPlatforms;

	public static class Social {
		/// <summary>
		/// Starts as a platform where sign-in and every report fail at once, calling back with
		/// false, while Unity picks the platform of the build target, such as Game Center on iOS.
		/// </summary>
		static ISocialPlatform s_Active = new NoPlatform();
		public static ISocialPlatform Active { get { return s_Active; } set { s_Active = value ?? new NoPlatform(); } }
		public static ILocalUser localUser { get { return s_Active.localUser; } }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { s_Active.ReportProgress(achievementID, progress, callback); }
		public static void ReportScore(long score, string board, Action<bool> callback) { s_Active.ReportScore(score, board, callback); }
		public static void ShowAchievementsUI() { s_Active.ShowAchievementsUI(); }
		public static void ShowLeaderboardUI() { s_Active.ShowLeaderboardUI(); }
	}
}
