/*
 * Stand-in for the Unity engine: UnityEngine.Social, the front of the active social platform.
 * Until the game installs its own, a local platform answers: sign-in fails, nothing loads.
 */
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform active;

		public static ISocialPlatform Active
		{
			get
			{
				if (active == null)
				{
					// Unity's own default platform signs a local user in and keeps reported
					// achievements and scores, but this one fails every sign-in and report and
					// loads empty lists.
					active = new OfflinePlatform();
				}
				return active;
			}
			set { active = value; }
		}

		public static ILocalUser localUser
		{
			get { return Active.localUser; }
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Active.ReportProgress(achievementID, progress, callback);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Active.ReportScore(score, board, callback);
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}

		public static void ShowLeaderboardUI()
		{
			Active.ShowLeaderboardUI();
		}

		sealed class OfflineUser : ILocalUser
		{
			public string userName { get { return string.Empty; } }
			public string id { get { return string.Empty; } }
			public bool isFriend { get { return false; } }
			public UserState state { get { return UserState.Offline; } }
			public Texture2D image { get { return null; } }
			public IUserProfile[] friends { get { return new IUserProfile[0]; } }
			public bool authenticated { get { return false; } }
			public bool underage { get { return false; } }

			public void Authenticate(Action<bool> callback)
			{
				if (callback != null)
				{
					callback(false);
				}
			}

			public void LoadFriends(Action<bool> callback)
			{
				if (callback != null)
				{
					callback(false);
				}
			}
		}

		sealed class OfflinePlatform : ISocialPlatform
		{
			readonly OfflineUser user = new OfflineUser();

			public ILocalUser localUser { get { return user; } }

			static void Fail(Action<bool> callback)
			{
				if (callback != null)
				{
					callback(false);
				}
			}

			public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { if (callback != null) { callback(new IUserProfile[0]); } }
			public void ReportProgress(string achievementID, double progress, Action<bool> callback) { Fail(callback); }
			public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { if (callback != null) { callback(new IAchievementDescription[0]); } }
			public void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) { callback(new IAchievement[0]); } }
			/// <summary>
			/// This gives null, as CreateLeaderboard does below, where Unity's local platform
			/// returns a new object.
			/// </summary>
			public IAchievement CreateAchievement() { return null; }
			public void ReportScore(long score, string board, Action<bool> callback) { Fail(callback); }
			public void LoadScores(string leaderboardID, Action<IScore[]> callback) { if (callback != null) { callback(new IScore[0]); } }
			public ILeaderboard CreateLeaderboard() { return null; }
			public void ShowAchievementsUI() { }
			public void ShowLeaderboardUI() { }
			public void Authenticate(ILocalUser user, Action<bool> callback) { Fail(callback); }
			public void LoadFriends(ILocalUser user, Action<bool> callback) { Fail(callback); }
			public void LoadScores(ILeaderboard board, Action<bool> callback) { Fail(callback); }
			public bool GetLoading(ILeaderboard board) { return false; }
		}
	}
}
