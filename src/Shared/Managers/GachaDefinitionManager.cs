/*
 * Loads GachaDef entries from JSON into a map by id and into per-type lists sorted by priority,
 * then answers which gachas are currently offered and how many a wallet can afford. A def counts
 * as active only when its own flag is set, any required calendar event is running and its player
 * requirement passes; the other queries build on that check. Init clears and rebuilds both maps,
 * so queries see only the last loaded data. Per-def claimed counts are kept outside the maps, in
 * one text file per def id under the persistent data path.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Poker.Shared.DataModel;
using Core;

namespace Poker.Shared.Managers
{
	public static class GachaDefinitionManager
	{
		private const string LOG_CATEGORY = "Gacha Definition Manager";

		private static Dictionary<string, GachaDef> gachaDefMap = new Dictionary<string, GachaDef>();
		private static Dictionary<GachaDef.GachaTypes, List<GachaDef>> gachaTypeMap = new Dictionary<GachaDef.GachaTypes, List<GachaDef>>();

		public static void Init(UnityEngine.Object data)
		{
			Dispose();
			TextAsset jsonText = data as TextAsset;
			if (jsonText == null)
			{
				Core.Logger.LogError(LOG_CATEGORY, "Unable to locate JSON");
				return;
			}

			JSONObject json = new JSONObject(jsonText.text);
			if (json == null)
			{
				Core.Logger.LogError(LOG_CATEGORY, "JSON data is null");
				return;
			}

			// Defs that fail to deserialize are skipped without a log. A repeated id keeps the
			// first def and logs a warning.
			foreach (JSONObject defJson in json["Definitions"].list)
			{
				GachaDef def = GachaDef.Deserialize(defJson);
				if (def == null)
				{
					continue;
				}

				if (gachaDefMap.ContainsKey(def.Id))
				{
					Core.Logger.LogWarning(LOG_CATEGORY, "Entry exists more than once: " + def.Id);
					continue;
				}
				gachaDefMap.Add(def.Id, def);
				Core.Logger.Log(LOG_CATEGORY, "Deserialized Gacha Def: " + def.ToString());

				List<GachaDef> defList;
				if (!gachaTypeMap.TryGetValue(def.GachaType, out defList))
				{
					defList = new List<GachaDef>();
					gachaTypeMap.Add(def.GachaType, defList);
				}
				defList.Add(def);
			}

			// Sorting happens once, after every def is placed. Each type list is then in priority
			// order, which lets GetActiveGachaDefByType return the first active entry.
			foreach (List<GachaDef> defList in gachaTypeMap.Values)
			{
				defList.Sort(GachaDef.SortOnPriority);
			}
		}

		private static void Dispose()
		{
			gachaDefMap.Clear();
			gachaTypeMap.Clear();
		}

		public static List<GachaDef> GetActiveGachas()
		{
			List<GachaDef> defList = new List<GachaDef>();
			foreach (GachaDef def in gachaDefMap.Values)
			{
				if (def.GachaType != GachaDef.GachaTypes.CoreGacha)
				{
					// Don't display promo gachas or raction gachas in on the recruit screen
					continue;
				}
				if (IsGachaActive(def))
				{
					defList.Add(def);
				}
			}
			// Every active core gacha is listed, but each other type adds at most one def: its
			// highest-priority active one. Because && binds tighter than ||, PvP is skipped only
			// while it is still locked.
			foreach (GachaDef.GachaTypes type in EnumUtils.GetValues<GachaDef.GachaTypes>(null))
			{
				if (type == GachaDef.GachaTypes.CoreGacha ||
				    type == GachaDef.GachaTypes.PvP && !PlayerModel.Instance.IsPvPUnlocked)
				{
					continue;
				}

				GachaDef activeDef = GetActiveGachaDefByType(type);
				if (activeDef != null)
				{
					defList.Add(activeDef);
				}
			}

			defList.Sort((GachaDef a, GachaDef b) => a.SortOrder.CompareTo(b.SortOrder));

			// According to design, if the button to highlight is showing, move it to the front
			if (Poker.Client.FTUE.FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT_STORE_ENTRY", false))
			{
				// Runs after the SortOrder sort, so the first Premium def moves to index 0 while
				// the rest keep their sorted order.
				for (int i = 0; i < defList.Count; i++)
				{
					if (defList[i].GachaType == GachaDef.GachaTypes.Premium)
					{
						GachaDef highlightedDef = defList[i];
						defList.RemoveAt(i);
						defList.Insert(0, highlightedDef);
						break;
					}
				}
			}

			return defList;
		}

		public static List<GachaDef> GetAllGachas()
		{
			List<GachaDef> defList = new List<GachaDef>();
			foreach (string key in gachaDefMap.Keys)
			{
				defList.Add(gachaDefMap[key]);
			}
			return defList;
		}

		public static GachaDef GetActiveGachaDefByType(GachaDef.GachaTypes gachaType)
		{
			List<GachaDef> defList;
			if (!gachaTypeMap.TryGetValue(gachaType, out defList))
			{
				return null;
			}

			foreach (GachaDef def in defList)
			{
				if (IsGachaActive(def))
				{
					return def;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null when the type has no defs at all, but an empty list when defs exist and
		/// none is active, so callers must handle both.
		/// </summary>
		public static List<GachaDef> GetActiveGachaDefsByType(GachaDef.GachaTypes gachaType)
		{
			List<GachaDef> defList;
			List<GachaDef> activeGachas = new List<GachaDef>();
			if (!gachaTypeMap.TryGetValue(gachaType, out defList))
			{
				return null;
			}

			foreach (GachaDef def in defList)
			{
				if (IsGachaActive(def))
				{
					activeGachas.Add(def);
				}
			}
			return activeGachas;
		}

		/// <summary>
		/// Works like GetActiveGachaDefsByType, except that only defs tied to a running calendar
		/// event qualify.
		/// </summary>
		public static List<GachaDef> GetActiveTimeSensitiveGachas(GachaDef.GachaTypes gachaType)
		{
			List<GachaDef> defList;
			List<GachaDef> activeGachas = new List<GachaDef>();
			if (!gachaTypeMap.TryGetValue(gachaType, out defList))
			{
				return null;
			}

			foreach (GachaDef def in defList)
			{
				if (IsGachaActiveAndTimeSensitive(def))
				{
					activeGachas.Add(def);
				}
			}
			return activeGachas;
		}

		public static bool IsGachaActive(GachaDef gachaDef)
		{
			return gachaDef.Active && (!gachaDef.RequiresEvent || CalendarEventManager.IsGachaActive(gachaDef.Id)) && AreGachaRequirementsMet(gachaDef);
		}

		public static bool IsGachaActiveAndTimeSensitive(GachaDef gachaDef)
		{
			return gachaDef.Active && gachaDef.RequiresEvent && CalendarEventManager.IsGachaActive(gachaDef.Id) && AreGachaRequirementsMet(gachaDef);
		}

		/// <summary>
		/// An empty requirement id always passes. Otherwise the id is tried first as a single
		/// requirement and then as a requirement group, and passing either one is enough.
		/// </summary>
		public static bool AreGachaRequirementsMet(GachaDef gachaDef)
		{
			return string.IsNullOrEmpty(gachaDef.PlayerRequirementId) ||
				PlayerRequirementManager.CheckRequirement(gachaDef.PlayerRequirementId, false) ||
				PlayerRequirementManager.CheckRequirementGroup(gachaDef.PlayerRequirementId, false);
		}

		public static GachaDef GetGachaDef(string id)
		{
			GachaDef def;
			if (gachaDefMap.TryGetValue(id, out def))
			{
				return def;
			}
			return null;
		}

		/// <summary>
		/// Uses the lowest single-draw cost among all defs of that currency, active or not; for
		/// example, a wallet of 450 with a cheapest cost of 100 gives 4. With no def of that
		/// currency, the cost stays int.MaxValue and the division yields 0.
		/// </summary>
		public static int GetAvailableGachaCount(PlayerModel.CurrencyTypes currency, int walletSize)
		{
			if (walletSize <= 0)
			{
				return 0;
			}

			int cost =  GetCheapestGachaCostByCurrency(currency);
			if (cost <= 0)
			{
				return 0;
			}
			return walletSize / cost;
		}

		public static int GetAvailableGachaCountById(string gachaId, int walletSize)
		{
			GachaDef gacha = GetGachaDef(gachaId);
			if (walletSize <= 0 || gacha == null)
			{
				return 0;
			}

			// Buys as many ten-packs as possible first, then single draws from what is left. For
			// example, a wallet of 2500 with a ten-pack at 900 and a single at 100 buys two
			// ten-packs (20 draws) and leaves 700, which adds 7, so the result is 27.
			int boughtCount = walletSize;
			int count = 0;
			if (gacha.CostForTen > 0)
			{
				while (boughtCount >= gacha.CostForTen)
				{
					count += 10;
					boughtCount -= gacha.CostForTen;
				}
			}

			if (gacha.CostForOne > 0)
			{
				count += boughtCount / gacha.CostForOne;
			}

			return count;
		}


		public static int GetAvailableGachaBoxCount(GachaDef gachaDef, int walletSize, int gachaItemsClaimed)
		{
			if (walletSize <= 0 || gachaDef == null)
			{
				return 0;
			}

			// The divisor is the price at the index after the already claimed items, so the result
			// assumes every further draw costs that same amount.
			int cost =  gachaDef.GetCostByIndex(gachaItemsClaimed);
			return walletSize / cost;
		}			
	
		private static int GetCheapestGachaCostByCurrency(PlayerModel.CurrencyTypes currency)
		{
			int cost = int.MaxValue;
			foreach (GachaDef gacha in gachaDefMap.Values)
			{
				if (gacha.CurrencyType == currency)
				{
					cost = Mathf.Min(gacha.CostForOne, cost);
				}
			}
			return cost;
		}

		private static int GetCheapestGachaCostByGachaId(string gachaId)
		{
			int cost = int.MaxValue;
			foreach (GachaDef gacha in gachaDefMap.Values)
			{
				if (gacha.Id == gachaId)
				{
					cost = Mathf.Min(gacha.CostForOne, cost);
				}
			}
			return cost;
		}

		public static void StoreGachaBoxClaimedCount(GachaDef gachaDef, int claimedCount)
		{
			if (gachaDef == null)
			{
				Core.Logger.LogWarning("Attempting to write null gacha box data to local storage");
				return;
			}

			// This path pattern must match the one built in GetGachaBoxClaimedCount.
			string filepath = Application.persistentDataPath + "/dalvero.player.gachabox.claimedcount." + gachaDef.Id;
			System.IO.File.WriteAllText(filepath, claimedCount.ToString());
		}

		public static int GetGachaBoxClaimedCount(GachaDef gachaDef)
		{
			if (gachaDef == null)
			{
				return 0;
			}

			string filepath = Application.persistentDataPath + "/dalvero.player.gachabox.claimedcount." + gachaDef.Id;
			// A missing file means nothing has been claimed yet, and a stored negative value is
			// clamped to 0.
			if (!System.IO.File.Exists(filepath))
			{
				return 0;
			}
			return Math.Max(0, int.Parse(System.IO.File.ReadAllText(filepath)));
		}
	}
}
