/*
 * Loads leaderboard definitions, either parsed from a JSON text asset or taken as a ready-made
 * manifest, into a static map keyed by leaderboard ID, and reports scores to the social platform.
 * Init must run before GetLeaderboardDef or SetLeaderboardScore can find anything, since both only
 * read the map that Init fills. Init also starts the social platform manager after the map is
 * built, so a score report goes through it only after Init.
 */
using System.Collections.Generic;
using Poker.Client.API;
using Poker.Shared.DataModel;
using UnityEngine;

namespace Poker.Shared.Managers
{
	public class LeaderboardManager
	{
		public const string LOG_CATEGORY = "Leaderboard Manager";
		public const string LEADERBOARD_ID_PVP_WINS = "leaderboard_pvp_wins";
		/// <summary>
		/// Keeps the manifest from the last Init; Dispose clears only the map, so this reference
		/// stays until the next Init replaces it.
		/// </summary>
		private static LeaderboardManifest leaderboardManifest = null;
		private static Dictionary<string, LeaderboardDef> leaderboardMap = new Dictionary<string, LeaderboardDef>();

		public static void Init (Object data)
		{
			// Clearing first lets Init be called again without the duplicate-key check rejecting
			// the ids from the previous load.
			Dispose ();

			Core.TimerUtils.Mark ("Loading Leaderboards");

			// A text asset is parsed as a single JSON object into a freshly created manifest; any
			// other object is used as the manifest itself.
			TextAsset textAsset = data as TextAsset;
			if (textAsset != null) {
				var leaderboardJsonObject = new JSONObject (textAsset.text);
				leaderboardManifest = ScriptableObject.CreateInstance<LeaderboardManifest>();
				leaderboardManifest.Init (new List<JSONObject> { leaderboardJsonObject });
			} else {
				leaderboardManifest = data as LeaderboardManifest;
			}

			foreach (LeaderboardDef def in leaderboardManifest.LeaderboardDefs) {
				// When two definitions share an ID, the first one loaded stays and each later one
				// is logged as an error and dropped.
				if (leaderboardMap.ContainsKey (def.Id)) {
					Core.Logger.LogError (LOG_CATEGORY, "Key already exists in leaderboard map: " + def.Id);
					continue;
				}
				Core.Logger.Log (LOG_CATEGORY, "Loaded leaderboard: " + def.ToString ());
				leaderboardMap.Add (def.Id, def);
			}

			Core.TimerUtils.Record (string.Empty);

			Core.SocialPlatformManager.Init();
		}

		public static LeaderboardDef GetLeaderboardDef (string leaderboardId)
		{
			LeaderboardDef leaderboardDef;
			// An unknown ID gives null, and SetLeaderboardScore treats that as "do nothing".
			if (leaderboardMap.TryGetValue (leaderboardId, out leaderboardDef)) {
				return leaderboardDef;
			}
			return null;
		}

		public static void SetLeaderboardScore (string leaderboardId, long score)
		{
			LeaderboardDef leaderboardDef = GetLeaderboardDef (leaderboardId);
			if (leaderboardDef == null) {
				return;
			}

			string instanceName = null;
			Core.Logger.Log (LOG_CATEGORY, "Setting Android leaderboard score for: " + leaderboardId + " with score " + score);
			// The Android ID is always the one reported, whatever the platform.
			instanceName = leaderboardDef.AndroidId;

			Core.SocialPlatformManager.ReportLeaderboardScore(instanceName, score);
		}

		public static void Dispose ()
		{
			leaderboardMap.Clear ();
		}
	}
}
