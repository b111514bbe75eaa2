/*
 * Collects the achievement definitions loaded from the achievements data into one array.
 */
using System;
using System.Collections.Generic;
using Core;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class AchievementManifest : BundleObject
	{
		public AchievementDef[] AchievementDefs = new AchievementDef[0];

		public AchievementManifest()
		{
		}

		// IBundleObject

		public override void Init(List<JSONObject> jsonObjects)
		{
			LoadItems(jsonObjects[0], "Achievements", ref AchievementDefs);
		}
	}
}
