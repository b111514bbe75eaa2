/*
 * Collects the leaderboard definitions loaded from the data at PATH into one array.
 */
using Core;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class LeaderboardManifest : BundleObject
	{
        public const string PATH = "Data/LeaderboardManifest";
		
		public LeaderboardDef[] LeaderboardDefs;
		
		// Constructors
		
		public LeaderboardManifest()
		{
		}
		
		// IBundleObject
		
		public override void Init(List<JSONObject> jsonObjects)
		{
			// Only the first JSON object is read, so the list must hold at least one; the array is
			// passed by ref so LoadItems can replace it.
			LoadItems(jsonObjects[0], "Leaderboards", ref LeaderboardDefs);
		}
	}
}
