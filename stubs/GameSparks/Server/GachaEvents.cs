/*
 * Part of the game-server stand-in: the event scripts for recruiting. A roll charges the gacha
 * definition's price in its currency and draws units from the definition's weight table; a prize
 * box hands out its items one by one until reset. See shared/server-protocol.md 1.9.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class GachaEvents
	{
		private static readonly Random random = new Random();

		public static void Register(Dictionary<string, Func<PlayerSave, JObject, JObject>> events)
		{
			events["GachaRoll"] = Roll;
			events["getGachaBox"] = GetGachaBox;
			events["gachaBoxRoll"] = RollGachaBox;
			events["gachaBoxReset"] = ResetGachaBox;
		}

		/// <summary>
		/// The currency as the save's playerCurrency names it, from a CurrencyTypes name.
		/// </summary>
		private static string Wallet(string currencyType)
		{
			switch (currencyType)
			{
				case "Soft": return "soft";
				case "Social": return "social";
				case "PvP": return "pvp";
				default: return "premium";
			}
		}

		private static JObject Definition(string gachaId)
		{
			return GameData.Rows("data_gachadefinitions", "Definitions").FirstOrDefault(definition => (string)definition["id"] == gachaId);
		}

		/// <summary>
		/// The units a definition draws from, each with its weight and level range
		/// ({playerunitid, weight, minlevel, maxlevel}): the rows of its weight table, or, with no
		/// table in the data, every player unit alike at level 1.
		/// </summary>
		private static List<JObject> WeightTable(JObject definition)
		{
			JArray table = GameData.DataSet("data_gachadefinitions")?["Weight Tables"]?[(string)definition["weighttablename"] ?? string.Empty] as JArray;
			if (table != null)
			{
				return table.OfType<JObject>().Where(row => GameData.Int(row, "weight") > 0).ToList();
			}
			string emptyUnitId = GameData.PlayerSetting("empty_unit_id");
			return GameData.PlayerUnits()
				.Where(unit => (string)unit["Id"] != emptyUnitId)
				.Select(unit => new JObject { ["playerunitid"] = unit["Id"], ["weight"] = 1 })
				.ToList();
		}

		private static JObject Draw(List<JObject> table)
		{
			int roll = random.Next(table.Sum(row => GameData.Int(row, "weight")));
			foreach (JObject row in table)
			{
				roll -= GameData.Int(row, "weight");
				if (roll < 0)
				{
					return row;
				}
			}
			return table[table.Count - 1];
		}

		private static int Level(JObject row)
		{
			int min = GameData.Int(row, "minlevel", 1);
			return random.Next(min, Math.Max(min, GameData.Int(row, "maxlevel", min)) + 1);
		}

		/// <summary>
		/// Errors come back in scriptData.error, where the client reads them.
		/// </summary>
		private static JObject Roll(PlayerSave player, JObject request)
		{
			JObject data = JObject.Parse((string)request["gachaRollRequestData"]);
			string gachaId = (string)data["gachaId"];
			int rollCount = (int)data["rollCount"];
			JObject definition = Definition(gachaId);
			// A prize box is drawn through gachaBoxRoll only.
			if (definition == null || (string)definition["gachatype"] == "Box")
			{
				return new JObject { ["error"] = "error_definition_not_found" };
			}
			List<JObject> table = WeightTable(definition);
			if (table.Count == 0)
			{
				return new JObject { ["error"] = "error_loot_table_not_found" };
			}
			int cost = rollCount == 1 ? GameData.Int(definition, "costforone") : GameData.Int(definition, "costforten");
			string wallet = Wallet((string)definition["currencytype"]);
			if (player.Balance(wallet) < cost)
			{
				return new JObject { ["error"] = "error_insufficient_currency" };
			}
			player.Spend(wallet, cost, "error_insufficient_currency");

			JArray unitIds = new JArray();
			JArray unitLevels = new JArray();
			for (int i = 0; i < rollCount; i++)
			{
				JObject row = Draw(table);
				int level = Level(row);
				player.AddUnit((string)row["playerunitid"], level);
				unitIds.Add(row["playerunitid"]);
				unitLevels.Add(level);
			}
			return new JObject { ["playerCurrency"] = player.Root["playerCurrency"], ["unitIds"] = unitIds, ["unitLevels"] = unitLevels };
		}

		/// <summary>
		/// The player's box for that gacha (its weight table's units with their quantities, the
		/// definition's reset price), with the counts claimed so far, in the form GachaBox reads.
		/// </summary>
		private static JObject Box(PlayerSave player, string gachaBoxId)
		{
			JObject definition = Definition(gachaBoxId);
			if (definition == null || (string)definition["gachatype"] != "Box")
			{
				return null;
			}
			JObject boxes = player.Root["gachaBoxes"] as JObject;
			if (boxes == null)
			{
				player.Root["gachaBoxes"] = boxes = new JObject();
			}
			JObject claimed = boxes[gachaBoxId] as JObject;
			if (claimed == null)
			{
				boxes[gachaBoxId] = claimed = new JObject();
			}
			return new JObject
			{
				["ret"] = 0,
				["id"] = gachaBoxId,
				["titleId"] = definition["displaynameid"],
				["narrativeId"] = definition["displaydescriptionid"],
				["imageAssetKey"] = definition["storebackgroundassetkey"],
				["canReset"] = true,
				["resetCost"] = definition["resetcost"] ?? 0,
				["resetCurrency"] = definition["resetcurrencytype"] ?? definition["currencytype"],
				["items"] = new JArray(WeightTable(definition).Select(item => new JObject
				{
					["itemId"] = item["playerunitid"],
					["quantity"] = item["quantity"] ?? 1,
					["claimedCount"] = claimed[(string)item["playerunitid"]] ?? 0,
					["minLevel"] = item["minlevel"],
					["maxLevel"] = item["maxlevel"]
				}))
			};
		}

		private static JObject GetGachaBox(PlayerSave player, JObject request)
		{
			return new JObject { ["response"] = Box(player, (string)request["gachaBoxId"]) ?? new JObject { ["ret"] = 1 } };
		}

		/// <summary>
		/// Charges the box's price for the next claim (its cost matrix entry, or the price of one)
		/// and hands out one of the items left, drawn by how many of each are left. ret is 0 when
		/// a unit was drawn, 1 for a box unknown or empty, 2 when the player cannot pay.
		/// </summary>
		private static JObject RollGachaBox(PlayerSave player, JObject request)
		{
			string gachaBoxId = (string)request["gachaBoxId"];
			JObject box = Box(player, gachaBoxId);
			List<JObject> left = box == null ? new List<JObject>() : box["items"].OfType<JObject>().Where(item => (int)item["claimedCount"] < (int)item["quantity"]).ToList();
			if (left.Count == 0)
			{
				return new JObject { ["response"] = new JObject { ["ret"] = 1 } };
			}
			JObject definition = Definition(gachaBoxId);
			string[] prices = ((string)definition["costmatrix"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);
			int claimedCount = box["items"].Sum(item => (int)item["claimedCount"]);
			int cost = prices.Length == 0 ? GameData.Int(definition, "costforone") : int.Parse(prices[Math.Min(claimedCount, prices.Length - 1)].Trim());
			string currencyType = (string)definition["currencytype"];
			if (player.Balance(Wallet(currencyType)) < cost)
			{
				return new JObject { ["response"] = new JObject { ["ret"] = 2 } };
			}
			player.Spend(Wallet(currencyType), cost, "2");

			JObject drawn = Draw(left.Select(item => new JObject
			{
				["playerunitid"] = item["itemId"],
				["weight"] = (int)item["quantity"] - (int)item["claimedCount"],
				["minlevel"] = item["minLevel"],
				["maxlevel"] = item["maxLevel"]
			}).ToList());
			string unitId = (string)drawn["playerunitid"];
			int level = Level(drawn);
			JObject claimed = (JObject)player.Root["gachaBoxes"][gachaBoxId];
			claimed[unitId] = (int)(claimed[unitId] ?? 0) + 1;
			player.AddUnit(unitId, level);
			return new JObject { ["response"] = new JObject { ["ret"] = 0, ["unitId"] = unitId, ["unitLevel"] = level, ["currencyType"] = currencyType, ["cost"] = cost } };
		}

		/// <summary>
		/// Empties the claimed counts for the box's reset price; the reply (a JSON text) gives
		/// the balance after it, ret "0" when done.
		/// </summary>
		private static JObject ResetGachaBox(PlayerSave player, JObject request)
		{
			string gachaBoxId = (string)request["gachaBoxId"];
			JObject box = Box(player, gachaBoxId);
			JObject response = new JObject { ["ret"] = "1" };
			if (box != null)
			{
				string wallet = Wallet((string)box["resetCurrency"]);
				if (player.Balance(wallet) >= (int)box["resetCost"])
				{
					player.Spend(wallet, (int)box["resetCost"], "1");
					player.Root["gachaBoxes"][gachaBoxId] = new JObject();
					response = new JObject { ["ret"] = "0", ["newBalance"] = player.Balance(wallet) };
				}
			}
			return new JObject { ["response"] = response.ToString(Formatting.None) };
		}
	}
}
