/*
 * Part of the game-server stand-in: the event scripts for recruiting. A roll charges the gacha
 * definition's price in its currency and draws units from the definition's weight table; a prize
 * box hands out its items one by one until reset. See shared/server-protocol.md 1.9.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class GachaEvents
	{
		public const string FTUE_GACHA_ID = "ftue_default";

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
			return GameData.Row("data_gachadefinitions", "Definitions", "id", gachaId);
		}

		/// <summary>
		/// The units a definition draws from, each with its weight and level range: the rows of
		/// its weight table, or, with no table in the data, every player unit alike at level 1.
		/// </summary>
		private static List<JObject> WeightTable(JObject definition)
		{
			string table = (string)definition?["weighttablename"];
			List<JObject> rows = string.IsNullOrEmpty(table) ? new List<JObject>() : GameData.Rows(table).Where(row => GameData.Int(row, "weight") > 0).ToList();
			if (rows.Count == 0)
			{
				string emptyUnitId = GameData.PlayerSetting("empty_unit_id");
				rows = GameData.Rows("Player Units")
					.Where(unit => (string)unit["unituniqueid"] != emptyUnitId)
					.Select(unit => new JObject { ["unitid"] = unit["unituniqueid"], ["weight"] = 1 })
					.ToList();
			}
			return rows;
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

		private static string UnitId(JObject row)
		{
			return (string)(row["unitid"] ?? row["unitId"] ?? row["itemid"]);
		}

		private static int Level(JObject row)
		{
			int min = GameData.Int(row, "minlevel", GameData.Int(row, "level", 1));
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
			if (definition == null && gachaId != FTUE_GACHA_ID)
			{
				return new JObject { ["error"] = "error_definition_not_found" };
			}
			List<JObject> table = WeightTable(definition);
			if (table.Count == 0)
			{
				return new JObject { ["error"] = "error_loot_table_not_found" };
			}
			if (definition != null)
			{
				int cost = rollCount == 1 ? GameData.Int(definition, "costforone") : GameData.Int(definition, "costforten");
				string wallet = Wallet((string)definition["currencytype"]);
				if (player.Balance(wallet) < cost)
				{
					return new JObject { ["error"] = "error_insufficient_currency" };
				}
				player.Spend(wallet, cost, "error_insufficient_currency");
			}

			JArray unitIds = new JArray();
			JArray unitLevels = new JArray();
			for (int i = 0; i < rollCount; i++)
			{
				JObject row = Draw(table);
				int level = Level(row);
				player.AddUnit(UnitId(row), level);
				unitIds.Add(UnitId(row));
				unitLevels.Add(level);
			}
			return new JObject { ["playerCurrency"] = player.Root["playerCurrency"], ["unitIds"] = unitIds, ["unitLevels"] = unitLevels };
		}

		/// <summary>
		/// The player's box for that gacha: its weight table's rows as items with the counts
		/// claimed so far, and the price of a reset.
		/// </summary>
		private static JObject Box(PlayerSave player, string gachaBoxId)
		{
			JObject definition = Definition(gachaBoxId);
			if (definition == null)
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
			JArray items = new JArray(WeightTable(definition).Select(row => new JObject
			{
				["itemId"] = UnitId(row),
				["quantity"] = GameData.Int(row, "quantity", 1),
				["claimedCount"] = claimed[UnitId(row)] ?? 0,
				["minLevel"] = GameData.Int(row, "minlevel", GameData.Int(row, "level", 1)),
				["maxLevel"] = GameData.Int(row, "maxlevel", GameData.Int(row, "minlevel", GameData.Int(row, "level", 1)))
			}));
			return new JObject
			{
				["ret"] = 0,
				["id"] = gachaBoxId,
				["titleId"] = definition["displaynameid"],
				["imageAssetKey"] = definition["uiprefabassetkey"],
				["resetCurrency"] = definition["resetcurrencytype"] ?? definition["currencytype"],
				["resetCost"] = GameData.Int(definition, "resetcost"),
				["claimedCount"] = claimed.Properties().Sum(p => (int)p.Value),
				["items"] = items
			};
		}

		private static JObject GetGachaBox(PlayerSave player, JObject request)
		{
			return new JObject { ["response"] = Box(player, (string)request["gachaBoxId"]) ?? new JObject { ["ret"] = 1 } };
		}

		/// <summary>
		/// Charges the box's price for the next claim (its cost matrix entry) and hands out one
		/// of the unclaimed items, drawn by what is left of each.
		/// </summary>
		private static JObject RollGachaBox(PlayerSave player, JObject request)
		{
			string gachaBoxId = (string)request["gachaBoxId"];
			JObject box = Box(player, gachaBoxId);
			JObject response = new JObject { ["returnCode"] = 0, ["wasRollSuccessful"] = false };
			List<JObject> left = box == null ? new List<JObject>() : box["items"].OfType<JObject>().Where(item => (int)item["claimedCount"] < (int)item["quantity"]).ToList();
			if (left.Count == 0)
			{
				response["returnCode"] = 1;
				return new JObject { ["response"] = response };
			}
			JObject definition = Definition(gachaBoxId);
			string[] prices = ((string)definition["costmatrix"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);
			int claimedCount = (int)box["claimedCount"];
			int cost = prices.Length == 0 ? 0 : int.Parse(prices[Math.Min(claimedCount, prices.Length - 1)].Trim());
			string currencyType = (string)definition["currencytype"] ?? "Premium";
			if (player.Balance(Wallet(currencyType)) < cost)
			{
				response["returnCode"] = 2;
				return new JObject { ["response"] = response };
			}
			player.Spend(Wallet(currencyType), cost, "2");

			JObject item = Draw(left.Select(i => new JObject { ["unitid"] = i["itemId"], ["weight"] = (int)i["quantity"] - (int)i["claimedCount"], ["minlevel"] = i["minLevel"], ["maxlevel"] = i["maxLevel"] }).ToList());
			string unitId = UnitId(item);
			int level = Level(item);
			JObject claimed = (JObject)player.Root["gachaBoxes"][gachaBoxId];
			claimed[unitId] = (int)(claimed[unitId] ?? 0) + 1;
			player.AddUnit(unitId, level);

			response["wasRollSuccessful"] = true;
			response["currencyTypeConsumed"] = currencyType;
			response["gachaBoxCost"] = cost;
			response["addedUnitId"] = unitId;
			response["addedUnitLevel"] = level;
			return new JObject { ["response"] = response };
		}

		/// <summary>
		/// Empties the claimed counts for the box's reset price; the reply (a JSON text) gives
		/// the balance after it.
		/// </summary>
		private static JObject ResetGachaBox(PlayerSave player, JObject request)
		{
			string gachaBoxId = (string)request["gachaBoxId"];
			JObject box = Box(player, gachaBoxId);
			JObject response = new JObject { ["retCode"] = "1" };
			if (box != null)
			{
				string wallet = Wallet((string)box["resetCurrency"]);
				if (player.Balance(wallet) >= (int)box["resetCost"])
				{
					player.Spend(wallet, (int)box["resetCost"], "1");
					player.Root["gachaBoxes"][gachaBoxId] = new JObject();
					response = new JObject { ["retCode"] = "0", ["newBalance"] = player.Balance(wallet) };
				}
			}
			return new JObject { ["response"] = response.ToString() };
		}
	}
}
