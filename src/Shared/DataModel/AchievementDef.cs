/*
 * One achievement as loaded from the achievements data: its id, the id Google Play knows it by,
 * its type and the type's data (for MissionComplete, the mission set whose completion earns it).
 */
using System;
using UnityEngine;
using Core;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class AchievementDef : IJSONInitializable
	{
		/// <summary>
		/// Generic achievements are marked complete by id where they happen; MissionComplete ones
		/// are checked against the player's completed mission sets.
		/// </summary>
		public enum AchievementTypes
		{
			Generic,
			MissionComplete
		}

		[SerializeField]
		public string Id;

		[SerializeField]
		public string AndroidId;

		[SerializeField]
		public AchievementTypes AchievementType;

		[SerializeField]
		public string AchievementData;

		public AchievementDef()
		{
		}

		// IJSONInitializable

		public void InitFromJSON(JSONObject srcJson)
		{
			Id = JSONUtils.String(srcJson, "id", string.Empty);
			AndroidId = JSONUtils.String(srcJson, "androidid", string.Empty);
			AchievementType = EnumUtils.StringToEnum<AchievementTypes>(JSONUtils.String(srcJson, "achievementtype", string.Empty), AchievementTypes.Generic);
			AchievementData = JSONUtils.String(srcJson, "achievementdata", string.Empty);
		}

		public override string ToString()
		{
			return "[AchievementDef] " + Id + " (" + AchievementType + " " + AchievementData + ", android " + AndroidId + ")";
		}
	}
}
