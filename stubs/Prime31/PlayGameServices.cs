/*
 * Stand-in for Prime31's Play Game Services plugin: no player is signed in on this machine, so
 * sign-in fails at once (through GPGManager's failure event), and achievement and score reports,
 * recorded to the log, fail the same way; there is no achievement metadata, and the plugin's
 * screens are recorded to the log.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class PlayGameServices
	{
		private const string NOT_SIGNED_IN = "not signed in";

		public static bool isSignedIn()
		{
			return false;
		}

		public static void authenticate()
		{
			Debug.Log("[Play Game Services] sign-in: no player on this machine");
			GPGManager.OnAuthenticationFailed(NOT_SIGNED_IN);
		}

		public static void attemptSilentAuthentication()
		{
			Debug.Log("[Play Game Services] silent sign-in: no player on this machine");
			GPGManager.OnAuthenticationFailed(NOT_SIGNED_IN);
		}

		/// <summary>
		/// The signed-in player, of whom there is none: every field is empty.
		/// </summary>
		public static GPGPlayerInfo getLocalPlayerInfo()
		{
			return new GPGPlayerInfo();
		}

		public static List<GPGAchievementMetadata> getAllAchievementMetadata()
		{
			return new List<GPGAchievementMetadata>();
		}

		public static void revealAchievement(string achievementId)
		{
			Debug.Log("[Play Game Services] reveal achievement " + achievementId);
			GPGManager.OnRevealAchievementFailed(achievementId, NOT_SIGNED_IN);
		}

		public static void incrementAchievement(string achievementId, int numSteps)
		{
			Debug.Log("[Play Game Services] increment achievement " + achievementId + " by " + numSteps);
			GPGManager.OnIncrementAchievementFailed(achievementId, NOT_SIGNED_IN);
		}

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
			Debug.Log("[Play Game Services] unlock achievement " + achievementId);
			GPGManager.OnUnlockAchievementFailed(achievementId, NOT_SIGNED_IN);
		}

		public static void submitScore(string leaderboardId, long score, string scoreTag)
		{
			Debug.Log("[Play Game Services] score " + score + " on " + leaderboardId);
			GPGManager.OnSubmitScoreFailed(leaderboardId, NOT_SIGNED_IN);
		}

		public static void showAchievements()
		{
			Debug.Log("[Play Game Services] achievements screen");
		}

		public static void showLeaderboards()
		{
			Debug.Log("[Play Game Services] leaderboards screen");
		}

		public static void showLeaderboard(string leaderboardId)
		{
			Debug.Log("[Play Game Services] leaderboard screen " + leaderboardId);
		}
	}
}
