/*
 * Holds a player's company as a map from slot key to entry, built either from JSON or from an
 * entry array. IsValid checks the map against the required keys from GetEntryKeys, one per
 * FaceValues name except Joker. GetEntry looks up a single slot.
 */
using System;
using System.Collections.Generic;
using Core;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class PlayerCompanyDef
	{
		public static string LOG_CATEGORY = "Player Company VO";
		public readonly string Key;
		protected Dictionary<string, PlayerCompanyEntryDef> unitMap = new Dictionary<string, PlayerCompanyEntryDef>();

		public PlayerCompanyDef()
		{
		}

		public PlayerCompanyDef(string key, JSONObject json)
		{
			Key = key;
			// Duplicate slot keys are logged and skipped, so the first entry for a key wins.
			foreach(JSONObject entry in json.list)
			{
				PlayerCompanyEntryDef data = new PlayerCompanyEntryDef(entry);

				if(unitMap.ContainsKey(data.Key))
				{
					Logger.Log(LOG_CATEGORY, "Map already contains an entry with the key: " + data.Key);
					continue;
				}

				unitMap.Add(data.Key, data);
			}
		}

		/// <summary>
		/// Reads indices 0 to 12 of the array, so it needs at least 13 entries; it stops at the
		/// first null entry, empty unit ID or repeated key, leaving whatever was added so far.
		/// </summary>
		public PlayerCompanyDef(PlayerCompanyEntryDef[] company)
		{
			foreach(PlayerCompanyEntryDef entryDef in company)
			{
				for(Int32 i = 0; i < 13; ++i)
				{
					if(company[i] == null || String.IsNullOrEmpty(company[i].UnitId))
					{
						Logger.Log("Missing unit id @index: " + i);
						return;
					}
					
					if(unitMap.ContainsKey(company[i].Key))
					{
						Logger.Log(LOG_CATEGORY, "Map already contains an entry with the key: " + entryDef.Key);
						return;
					}

					unitMap.Add(company[i].Key, company[i]);
				}
			}
		}

		/// <summary>
		/// Extra keys in the map do not matter; only a missing required key makes this false.
		/// </summary>
		public bool IsValid()
		{
			foreach(string key in GetEntryKeys())
			{
				if(!unitMap.ContainsKey(key))
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Virtual, so a subclass can change which slot keys are required.
		/// </summary>
		public virtual StringList GetEntryKeys()
		{
			StringList ret = new StringList();
			foreach(FaceValues faceValue in EnumUtils.GetValues<FaceValues>())
			{
				if(faceValue == FaceValues.Joker)
				{
					continue;
				}
				ret.Add(faceValue.ToString());
			}

			return ret;
		}

		/// <summary>
		/// Returns null for an unknown key.
		/// </summary>
		public PlayerCompanyEntryDef GetEntry(string key)
		{
			if(unitMap.ContainsKey(key))
			{
				return unitMap[key];
			}
			return null;
		}

		public override string ToString()
		{
			string ret = "[TestCompany]";
			
			foreach(PlayerCompanyEntryDef entryDef in unitMap.Values)
			{
				ret += "\n" + entryDef.ToString();
			}
			
			return string.Format(ret);
		}
	}
}
