/*
 * One company slot read from JSON: the slot key, the unit placed there and that unit's level.
 */
using System;
using Core;
using UnityEngine;

namespace  Poker.Shared.DataModel
{
	[Serializable]
	public class PlayerCompanyEntryDef
	{
		public static string LOG_CATEGORY = "Test Company Entry";

		[SerializeField]
		public string Key;

		[SerializeField]
		public string UnitId;

		[SerializeField]
		public Int32 Level;

		public PlayerCompanyEntryDef(JSONObject json)
		{
			Key = JSONUtils.GetString(json, "slot", string.Empty);
			UnitId = JSONUtils.GetString(json, "unitid", string.Empty);
			// The level arrives as a string and is parsed, so "3" gives 3, while a missing or
			// non-numeric value gives 1 and is logged.
			if(!Int32.TryParse(JSONUtils.GetString(json, "level", string.Empty), out Level))
			{
				Level = 1;
				Core.Logger.Log(LOG_CATEGORY, "Failure to parse xp for: " + Key);
			}
		}

		public override string ToString()
		{
			string ret = "[PlayerCompanyEntryVO]";
			ret += "\n\tKey: " + Key;
			ret += "\n\tUnitId: " + UnitId;
			ret += "\n\tXP: " + Level;
			return string.Format(ret);
		}
	}
}
