/*
 * Builds a player's public profile from cloud JSON, with an optional nested PvP block parsed by
 * PvPProfile. Two JSON shapes are accepted: test NPC data reads the level directly and prefixes
 * the id, while normal cloud data derives the level from xp through PlayerSettingsManager. A
 * missing key falls back to an empty string or zero, so a partial object still yields a usable
 * profile. All fields except Name are readonly, so the profile is fixed once constructed.
 */
using System;
using Poker.Shared.Managers;
using Core;
using Core.JSON;

namespace Poker.Shared.DataModel
{
	/// <summary>
	/// Public profile information about a player.
	/// </summary>
	public class PlayerProfile
	{
		/// <summary>
		/// Unique id for this player.
		/// </summary>
		public readonly string Id;

		/// <summary>
		/// Displayed name for this player.
		/// </summary>
		public string Name;

		/// <summary>
		/// Experience total; always 0 for profiles built from test JSON.
		/// </summary>
		public readonly int Xp;

		/// <summary>
		/// Read from JSON for test profiles; otherwise computed from Xp.
		/// </summary>
		public readonly int Level;

		/// <summary>
		/// The unit that is this player's "commander".  This is their most representative unit and what others will see as the primary character representing this player.
		/// </summary>
		public readonly string LeaderUnitId;
		/// <summary>
		/// Read from unitxp in test JSON and from leaderunitxp in cloud JSON.
		/// </summary>
		public readonly int LeaderUnitXp;

        /// <summary>
        /// The timestamp of the player's last activity.
        /// </summary>
        public readonly long LastPlayedTimeStamp;

		/// <summary>
		/// Pvp specific data.
		/// </summary>
		public readonly PvPProfile PvPData;

		/// <summary>
		/// Pvp specific data.
		/// </summary>
		public class PvPProfile
		{
			public readonly int FortressScore;

			public readonly string CommanderUnitId;

			public readonly int Attack;
			public readonly int Defense;
			public readonly int HP;
			public readonly int WaveCount;

			/// Affinity counts
			public readonly int AffinityCountRock;
			public readonly int AffinityCountPaper;
			public readonly int AffinityCountScissors;
			public readonly int AffinityCountNone;

			public readonly int EnergyAttackCost;

			/// <summary>
			/// Each stat is read from the given JSON and defaults to 0, or to an empty string for
			/// the commander id, when its key is absent.
			/// </summary>
			public PvPProfile(JSONObject pvPProfileJson)
			{
				FortressScore = Core.JSONUtils.Integer (pvPProfileJson, "fortressScore", 0);

				CommanderUnitId = Core.JSONUtils.String(pvPProfileJson, "commanderUnitId", string.Empty);

				Attack = Core.JSONUtils.Integer (pvPProfileJson, "atk", 0);
				Defense = Core.JSONUtils.Integer (pvPProfileJson, "def", 0);
				HP = Core.JSONUtils.Integer (pvPProfileJson, "hp", 0);
				WaveCount = Core.JSONUtils.Integer (pvPProfileJson, "waveCount", 0);

				// All four affinity counts come from keys under the affinityCounts prefix and
				// default to 0 when absent.
				AffinityCountRock = Core.JSONUtils.Integer (pvPProfileJson, "affinityCounts/rock", 0);
				AffinityCountPaper = Core.JSONUtils.Integer (pvPProfileJson, "affinityCounts/paper", 0);
				AffinityCountScissors = Core.JSONUtils.Integer (pvPProfileJson, "affinityCounts/scissors", 0);
				AffinityCountNone = Core.JSONUtils.Integer (pvPProfileJson, "affinityCounts/none", 0);
				EnergyAttackCost = Core.JSONUtils.Integer (pvPProfileJson, "energyAttackCost", 0);
			}
		}

		/// <summary>
		/// Creates an empty player profile.  
		/// </summary>
		public PlayerProfile()
		{
		}

		/// <summary>
		/// Cloud data constructor.
		/// </summary>
		public PlayerProfile(JSONObject playerProfileJson, bool isTestJson = false)
		{
			// Test JSON uses different key names (unitid, unitxp, level) than cloud JSON
			// (leaderunitid, leaderunitxp, xp), and never fills PvPData.
			if (isTestJson) {
                // The prefix marks test profiles: an id of abc becomes --NPC--abc.
                Id = "--NPC--" + JSONUtils.String(playerProfileJson, "id", string.Empty);
                Name = JSONUtils.String(playerProfileJson, "name", string.Empty);

                Xp = 0; 
                Level = JSONUtils.Integer(playerProfileJson, "level", 0);

                LeaderUnitId = JSONUtils.String(playerProfileJson, "unitid", string.Empty);
                LeaderUnitXp = JSONUtils.Integer(playerProfileJson, "unitxp", 0);
                LastPlayedTimeStamp = JSONUtils.Long(playerProfileJson, "tsLastPlayed", 0);
            }
        		 else {
				Id = JSONUtils.String(playerProfileJson, "id", string.Empty);
				Name = JSONUtils.String(playerProfileJson, "name", string.Empty);

				Xp = JSONUtils.Integer(playerProfileJson, "xp", 0); 
                // For cloud profiles the level is always computed from Xp, so any level key in the
                // JSON is ignored.
                Level = PlayerSettingsManager.GetLevelFromXP(Xp);

				LeaderUnitId = JSONUtils.String(playerProfileJson, "leaderunitid", string.Empty);
				LeaderUnitXp = JSONUtils.Integer(playerProfileJson, "leaderunitxp", 0);
                LastPlayedTimeStamp = JSONUtils.Long(playerProfileJson, "tsLastPlayed", 0);
                
                // PvPData stays null when pvpData is absent, and always for test profiles, so
                // callers must check it before use.
                if (playerProfileJson["pvpData"] != null) {
						PvPData = new PvPProfile (playerProfileJson["pvpData"]);
				}
			}
		}

		/// <summary>
		/// Debug text only; PvPData is not included.
		/// </summary>
		public override string ToString()
		{
			string builder = "[PlayerProfile]";
			builder += "\nId: " + Id;
			builder += "\nName: " + Name;
			builder += "\nXP: " + Xp.ToString();
			builder += "\nLevel: " + Level.ToString();
			builder += "\nLeader Unit: " + LeaderUnitId;
			builder += "\nLeader XP: " + LeaderUnitXp.ToString();
			builder += "\nLastPlayed: " + LastPlayedTimeStamp.ToString();
			return builder;
		}
	}
}
