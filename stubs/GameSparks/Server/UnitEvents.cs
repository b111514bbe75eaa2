/*
 * Part of the game-server stand-in: the event scripts for managing units, decks, the fortress and
 * the inventory: it checks what the save says (units owned, not in a deck or the fortress, funds),
 * applies the client's previews (prices, XP, promotion cost) and answers with the codes of
 * UnitManagementAPI. See shared/server-protocol.md 1.7 and 1.8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class UnitEvents
	{
		public static void Register(Dictionary<string, Func<PlayerSave, JObject, JObject>> events)
		{
			events["updateUserDeck"] = UpdateUserDeck;
			events["sellUnits"] = SellUnits;
			events["upgradeUnit"] = UpgradeUnit;
			events["promoteUnit"] = PromoteUnit;
			events["markUnitsViewed"] = MarkUnitsViewed;
			events["editDeckName"] = EditDeckName;
			events["GetUserFortress_V2"] = GetUserFortress;
			events["UpdateUserFortress"] = UpdateUserFortress;
			events["expandInventory"] = ExpandInventory;
		}

		private static JObject Data(JObject request, string attribute)
		{
			return JObject.Parse((string)request[attribute]);
		}

		private static List<string> Ids(JToken list)
		{
			return list.Select(id => (string)id).ToList();
		}

		private static void CheckOwned(PlayerSave player, IEnumerable<string> uniqueIds, string inDeckCode, string inFortressCode)
		{
			foreach (string id in uniqueIds)
			{
				if (player.Unit(id) == null)
				{
					throw new ScriptError("140");
				}
				if (player.InDeck(id))
				{
					throw new ScriptError(inDeckCode);
				}
				if (player.InFortress(id))
				{
					throw new ScriptError(inFortressCode);
				}
			}
		}

		private static JObject UpdateUserDeck(PlayerSave player, JObject request)
		{
			JObject deck = Data(request, "deck");
			List<string> unitIds = Ids(deck["unitIds"]);
			if (unitIds.Any(id => player.Unit(id) == null))
			{
				throw new ScriptError("140");
			}
			if (unitIds.Count != PlayerSave.Slots.Length || unitIds[unitIds.Count - 1] == PlayerSave.EMPTY_UNIT_UNIQUE_ID)
			{
				throw new ScriptError("130");
			}
			int cost = unitIds.Distinct().Sum(id => GameData.Int(GameData.PlayerUnit((string)player.Unit(id)["unitId"]), "Cost"));
			if (cost > (int)player.Blob["deckCostLimit"])
			{
				throw new ScriptError("160");
			}
			player.Blob["companies"][(int)deck["index"]]["deck"]["unitIds"] = new JArray(unitIds);
			return null;
		}

		private static JObject SellUnits(PlayerSave player, JObject request)
		{
			JObject data = Data(request, "data");
			List<string> unitIds = Ids(data["unitIds"]);
			CheckOwned(player, unitIds, "200", "210");
			unitIds.ForEach(id => player.Units.Remove(id));
			player.Add("soft", (int)data["sellPrice"]);
			return new JObject { ["soldUnitIds"] = new JArray(unitIds), ["totalSellPrice"] = data["sellPrice"] };
		}

		private static JObject UpgradeUnit(PlayerSave player, JObject request)
		{
			JObject data = Data(request, "data");
			JObject unit = player.Unit((string)data["upgradeUnitId"]);
			List<string> scrapIds = Ids(data["scrapUnitIds"]);
			if (unit == null)
			{
				throw new ScriptError("140");
			}
			CheckOwned(player, scrapIds, "250", "260");
			player.Spend("soft", (int)data["upgradeCost"], "270");
			scrapIds.ForEach(id => player.Units.Remove(id));
			unit["xp"] = data["newUnitXP"];
			return new JObject { ["scrappedUnitIds"] = new JArray(scrapIds), ["upgradeCost"] = data["upgradeCost"], ["newUnitXP"] = data["newUnitXP"] };
		}

		/// <summary>
		/// The unit becomes its definition's promotion target, at the target's starting level. The
		/// materials are spent wherever they stood: a deck's slot or a fortress slot that held one
		/// is left empty (and a fortress with a wave left empty is no longer valid).
		/// </summary>
		private static JObject PromoteUnit(PlayerSave player, JObject request)
		{
			JObject data = Data(request, "data");
			JObject unit = player.Unit((string)data["promotionUnitId"]);
			List<string> materialIds = Ids(data["promotionMaterialUnitIds"]);
			if (unit == null)
			{
				throw new ScriptError("140");
			}
			if (materialIds.Any(id => player.Unit(id) == null))
			{
				throw new ScriptError("370");
			}
			JObject target = GameData.PlayerUnit((string)GameData.PlayerUnit((string)unit["unitId"])?["PromotionTargetUnitID"]);
			if (target == null)
			{
				throw new ScriptError("380");
			}
			player.Spend("soft", (int)data["promotionCost"], "310");
			materialIds.ForEach(id => player.Units.Remove(id));
			foreach (JArray deck in player.Blob["companies"].Select(company => company["deck"]["unitIds"]))
			{
				for (int i = 0; i < deck.Count; i++)
				{
					if (materialIds.Contains((string)deck[i]))
					{
						deck[i] = PlayerSave.EMPTY_UNIT_UNIQUE_ID;
					}
				}
			}
			if (player.Root["pvpFortress"] is JObject fortress)
			{
				List<JToken> slots = fortress.SelectTokens("waves[*].enemyunits[*]").Where(slot => materialIds.Contains((string)slot["inventoryid"])).ToList();
				foreach (JToken slot in slots)
				{
					slot["unitid"] = string.Empty;
					slot["unitlevel"] = string.Empty;
					slot["inventoryid"] = string.Empty;
				}
				if (slots.Count > 0)
				{
					fortress["isValidFortress"] = IsValidFortress(player, fortress).ToString();
				}
			}
			string newUnitId = (string)target["Id"];
			int newUnitLevel = (int)target["LevelRange"]["Min"];
			unit["unitId"] = newUnitId;
			unit["xp"] = GameData.UnitXP(newUnitId, newUnitLevel);
			JObject history = (JObject)player.Blob["inventory"]["UnitHistoryVO"]["UnitHistory"];
			if (history[newUnitId] == null)
			{
				history[newUnitId] = new JObject { ["UnitID"] = newUnitId, ["CollectedCount"] = 1, ["ViewedUnitInfo"] = false };
			}
			return new JObject
			{
				["promotionMaterialUnitIds"] = new JArray(materialIds),
				["promotionCost"] = data["promotionCost"],
				["newUnitId"] = newUnitId,
				["newUnitLevel"] = newUnitLevel
			};
		}

		private static JObject MarkUnitsViewed(PlayerSave player, JObject request)
		{
			JObject history = (JObject)player.Blob["inventory"]["UnitHistoryVO"]["UnitHistory"];
			foreach (string id in Ids(Data(request, "data")["viewedUnitIds"]))
			{
				JObject unit = player.Unit(id);
				JToken entry = history[unit == null ? id : (string)unit["unitId"]];
				if (entry != null)
				{
					entry["ViewedUnitInfo"] = true;
				}
			}
			return null;
		}

		private static JObject EditDeckName(PlayerSave player, JObject request)
		{
			player.Blob["companies"][(int)request["deckIndex"]]["name"] = request["deckName"];
			return null;
		}

		/// <summary>
		/// The player's fortress; a player who never set one gets the data's first PvP fortress.
		/// </summary>
		private static JObject GetUserFortress(PlayerSave player, JObject request)
		{
			if (player.Root["pvpFortress"].Type != JTokenType.Object)
			{
				player.Root["pvpFortress"] = PvPEvents.DefaultFortress();
			}
			return new JObject { ["userFortress"] = player.Root["pvpFortress"] };
		}

		/// <summary>
		/// The fortress as sent, judged here and not by the client's flag: it is valid when it has
		/// waves, none of them empty, and its units cost no more than the player's cost limit. A
		/// unit not owned, or placed twice, is refused.
		/// </summary>
		private static JObject UpdateUserFortress(PlayerSave player, JObject request)
		{
			JObject fortress = Data(request, "newFortress");
			List<string> unitIds = fortress.SelectTokens("waves[*].enemyunits[*].inventoryid").Select(id => (string)id).Where(id => !string.IsNullOrEmpty(id)).ToList();
			if (unitIds.Any(id => player.Unit(id) == null))
			{
				throw new ScriptError("140");
			}
			if (unitIds.Distinct().Count() != unitIds.Count)
			{
				throw new ScriptError("100");
			}
			fortress["isValidFortress"] = IsValidFortress(player, fortress).ToString();
			player.Root["pvpFortress"] = fortress;
			return new JObject { ["updatedFortress"] = fortress };
		}

		/// <summary>
		/// A fortress is valid when it has waves, none of them empty, and its units cost no more
		/// than the player's cost limit.
		/// </summary>
		private static bool IsValidFortress(PlayerSave player, JObject fortress)
		{
			JArray waves = (JArray)fortress["waves"];
			bool noEmptyWave = waves.Count > 0 && waves.All(wave => wave["enemyunits"].Any(unit => !string.IsNullOrEmpty((string)unit["inventoryid"])));
			int cost = fortress.SelectTokens("waves[*].enemyunits[*].inventoryid").Select(id => (string)id).Where(id => !string.IsNullOrEmpty(id)).Sum(id => GameData.Int(GameData.PlayerUnit((string)player.Unit(id)["unitId"]), "Cost"));
			return noEmptyWave && cost <= (int)player.Blob["deckCostLimit"];
		}

		private static JObject ExpandInventory(PlayerSave player, JObject request)
		{
			player.Spend("premium", GameData.Setting("ProductBuy", "expand_arsenal_cost", 0), "insufficient-funds");
			player.Blob["inventoryLimit"] = (int)player.Blob["inventoryLimit"] + GameData.Setting("ProductBuy", "expand_arsenal_amt", 0);
			return null;
		}
	}
}
