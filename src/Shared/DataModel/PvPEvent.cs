/*
 * The PvP event as the server reports it: its id, when it expires, whether it has completed (its
 * reward can be collected), and the ranked users with their scores, the current player among
 * them. The JSON it was read from is kept, so a completed event can be cached and read back later;
 * an event read back from the cache is PreviouslyCompleted and no longer Completed, since its
 * reward has been collected.
 *
 * JSON: {"id": "...", "expiration": <timestamp>, "completed": false,
 *        "users": [{"id": "...", "name": "...", "score": 120, "rank": 1}, ...]}
 */
using System;
using System.Collections.Generic;
using Core;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	public class PvPEvent
	{
		/// <summary>
		/// One ranked user of the event.
		/// </summary>
		public class PvPEventUser
		{
			public readonly string Id;
			public readonly string Name;
			public readonly int Score;
			public readonly int Rank;

			public PvPEventUser(JSONObject json)
			{
				Id = JSONUtils.String(json, "id", string.Empty);
				Name = JSONUtils.String(json, "name", string.Empty);
				Score = JSONUtils.Integer(json, "score", 0);
				Rank = JSONUtils.Integer(json, "rank", 0);
			}

			public string RankText
			{
				get { return Rank.ToString(); }
			}

			/// <summary>
			/// True for the current player's own entry.
			/// </summary>
			public bool IsUser
			{
				get
				{
					PlayerProfile currentPlayer = PlayerProfileManager.CurrentPlayer;
					return currentPlayer != null && !string.IsNullOrEmpty(Id) && currentPlayer.Id == Id;
				}
			}
		}

		public readonly string Id;
		public readonly long ExpirationTimestamp;
		public readonly bool Completed;
		public readonly bool PreviouslyCompleted;
		public readonly List<PvPEventUser> EventUsers = new List<PvPEventUser>();
		public readonly DateTime LastRefreshed;
		public readonly string SourceJsonString;

		public PvPEvent(JSONObject json, bool previouslyCompleted)
		{
			Id = JSONUtils.String(json, "id", string.Empty);
			ExpirationTimestamp = JSONUtils.Long(json, "expiration", 0);
			PreviouslyCompleted = previouslyCompleted;
			Completed = !previouslyCompleted && JSONUtils.Boolean(json, "completed", false);

			JSONObject usersJson = json["users"];
			if (usersJson != null && usersJson.list != null)
			{
				foreach (JSONObject userJson in usersJson.list)
				{
					EventUsers.Add(new PvPEventUser(userJson));
				}
			}
			// Best rank first, as the leaderboard lists them.
			EventUsers.Sort((a, b) => a.Rank.CompareTo(b.Rank));

			LastRefreshed = DateTime.Now;
			SourceJsonString = json.ToString();
		}

		/// <summary>
		/// The current player's entry, or null when the player is not ranked in the event.
		/// </summary>
		public PvPEventUser FindUser()
		{
			return EventUsers.Find(user => user.IsUser);
		}
	}
}
