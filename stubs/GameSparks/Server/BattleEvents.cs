/*
 * Part of the game-server stand-in: the event scripts for PvE battles and energy. It credits the
 * client's battle results (XP, coins, captured units under new unique ids, chip mastery), keeps
 * mission progress, resolves autoplay from the mission's autoplay odds (a won autoplay captures
 * what its enemies' loot lists roll and raises those odds), spends and refills energy
 * and pays the desperate buy, reporting "insufficient-energy" / "insufficient-funds" when the save
 * says so. See shared/server-protocol.md 1.5, 1.6 and 1.8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class BattleEvents
	{
		private static readonly Random random = new Random();

		/// <summary>
		/// How much a won autoplay raises the mission's autoplay odds.
		/// </summary>
		private const double AUTOPLAY_WIN_ODDS_STEP = 0.05;

		public static void Register(Dictionary<string, Func<PlayerSave, JObject, JObject>> events)
		{
			events["endBattleV2"] = EndBattle;
			events["playAutoBattle"] = PlayAutoBattle;
			events["spendEnergy"] = SpendEnergy;
			events["refillEnergy"] = RefillEnergy;
			events["desperateBuy"] = DesperateBuy;
		}

		/// <summary>
		/// "pve" is kept in the blob's plain energy fields, "pvp" in its PvP ones.
		/// </summary>
		private static string Kind(JObject request)
		{
			return (string)request["energyType"] == "pvp" ? "PvP" : string.Empty;
		}

		private static JObject EnergyReply(PlayerSave player, string kind)
		{
			return new JObject
			{
				["response"] = new JObject
				{
					["energy"] = player.Blob["lastServer" + kind + "EnergyValue"],
					["energyTimestamp"] = player.Blob["lastServer" + kind + "EnergyTimestamp"]
				}
			};
		}

		private static JObject SpendEnergy(PlayerSave player, JObject request)
		{
			string kind = Kind(request);
			float energy = player.Energy(kind);
			int amount = (int)request["energySpendAmount"];
			if (energy < amount)
			{
				throw new ScriptError("insufficient-energy");
			}
			player.SetEnergy(kind, energy - amount);
			return EnergyReply(player, kind);
		}

		private static JObject RefillEnergy(PlayerSave player, JObject request)
		{
			string kind = Kind(request);
			int cost = kind == "PvP" ? GameData.Setting("PvPSettings", "refill_cost", 10) : GameData.Setting("ProductBuy", "replenish_energy_cost", 10);
			player.Spend("premium", cost, "insufficient-funds");
			player.SetEnergy(kind, (float)player.Blob["max" + kind + "Energy"]);
			return EnergyReply(player, kind);
		}

		private static JObject DesperateBuy(PlayerSave player, JObject request)
		{
			player.Spend("premium", GameData.Setting("ProductBuy", "desperate_buy_cost", 0), "insufficient-funds");
			return new JObject { ["response"] = new JObject { ["result"] = "success" }.ToString(Formatting.None) };
		}

		private static JObject EndBattle(PlayerSave player, JObject request)
		{
			JObject results = JObject.Parse((string)request["battleResults"]);
			string missionId = (string)results["missionId"];
			JObject progression = Progression(player, (string)results["missionSetId"]);
			AddOnce((JArray)progression["AttemptedMissions"], missionId);
			AddOnce((JArray)progression["CompletedMissions"], missionId);
			progression["AllMissionsComplete"] = bool.Parse((string)results["missionSetComplete"]);

			int xp = int.Parse((string)results["xpEarned"]);
			int coins = int.Parse((string)results["softCurrencyEarned"]);
			player.Add("soft", coins);
			JArray captured = new JArray();
			foreach (JToken unit in results["unitsCaptured"])
			{
				int level = int.Parse((string)unit["unitLevel"]);
				captured.Add(new JObject { ["playerUnitId"] = player.AddUnit((string)unit["unitId"], level), ["unitId"] = unit["unitId"], ["unitLevel"] = level });
			}

			JObject result = player.AddXP(xp);
			result["wonBattle"] = true;
			result["xpEarned"] = xp;
			result["softCurrencyEarned"] = coins;
			result["unitsCaptured"] = captured;
			result["battleWinPercentageData"] = WinRecord(player, missionId, "normalWins");
			result["energyData"] = player.EnergyData();
			if (results["chipMasteryRewardData"] is JObject chipMastery)
			{
				result["chipMasteryRewardData"] = ChipMastery(player, progression, missionId, chipMastery);
			}

			JObject reply = new JObject { ["result"] = result };
			string allyId = (string)results["allyId"];
			if (!string.IsNullOrEmpty(allyId))
			{
				reply["ally"] = UseAlly(player, allyId, result);
			}
			return reply;
		}

		/// <summary>
		/// A friend pays more than another player; neither pays again within the cooldown.
		/// </summary>
		private static JObject UseAlly(PlayerSave player, string allyId, JObject result)
		{
			long now = Server.Now();
			JObject usage = player.Root["allyUsage"] as JObject;
			if (usage == null)
			{
				player.Root["allyUsage"] = usage = new JObject();
			}
			long cooldown = GameData.Setting("AlliedCommanderSettings", "utilization_cooldown_minutes", 3) * 60;
			bool onCooldown = usage[allyId] != null && now - (long)usage[allyId] < cooldown;
			bool friend = player.List("allies").Any(ally => (string)ally["pid"] == allyId);
			int award = onCooldown ? 0 : friend ? GameData.Setting("AlliedCommanderSettings", "friend_currency_reward", 20) : GameData.Setting("AlliedCommanderSettings", "non_friend_currency_reward", 5);
			usage[allyId] = now;
			player.Add("social", award);
			result["allyId"] = allyId;
			result["allyCurrencyAwarded"] = award;
			result["allyLastTsDelta"] = now;
			return new JObject { ["ts_available"] = now + cooldown };
		}

		/// <summary>
		/// Adds the battle's chips to the mission's count (up to what is required); the reward the
		/// client claims is granted when the count reaches it.
		/// </summary>
		private static JObject ChipMastery(PlayerSave player, JObject progression, string missionId, JObject claim)
		{
			int delta = (int)double.Parse((string)claim["chipDelta"]);
			int required = (int)double.Parse((string)claim["requiredChips"]);
			JArray entries = (JArray)progression["ChipMasteryData"];
			JObject entry = entries.OfType<JObject>().FirstOrDefault(e => (string)e["missionId"] == missionId);
			if (entry == null)
			{
				entries.Add(entry = new JObject { ["missionId"] = missionId, ["chips"] = 0 });
			}
			entry["chips"] = Math.Max(0, Math.Min((int)entry["chips"] + delta, required));
			bool granted = (int)entry["chips"] >= required;
			string rewardType = (string)claim["rewardType"];
			int quantity = (int)double.Parse((string)claim["rewardQuantity"]);
			int unitLevel = (int)double.Parse((string)claim["unitRewardLevel"]);
			JObject reply = new JObject
			{
				["rewardGranted"] = granted,
				["chipDelta"] = delta,
				["requiredChips"] = required,
				["rewardType"] = rewardType,
				["rewardQuantity"] = quantity,
				["rewardUnitId"] = claim["unitRewardId"],
				["rewardUnitLevel"] = unitLevel
			};
			if (!granted)
			{
				return reply;
			}
			switch (rewardType)
			{
				case "PremiumCurrency": player.Add("premium", quantity); break;
				case "SoftCurrency": player.Add("soft", quantity); break;
				case "SocialCurrency": player.Add("social", quantity); break;
				case "PvPCurrency": player.Add("pvp", quantity); break;
				case "PvEEnergy": player.SetEnergy(string.Empty, player.Energy(string.Empty) + quantity); break;
				case "PvPEnergy": player.SetEnergy("PvP", player.Energy("PvP") + quantity); break;
				case "InventoryCapacity": player.Blob["inventoryLimit"] = (int)player.Blob["inventoryLimit"] + quantity; break;
				case "Unit": reply["rewardUnitPlayerId"] = player.AddUnit((string)claim["unitRewardId"], unitLevel); break;
			}
			return reply;
		}

		/// <summary>
		/// Autoplay: pays the mission's autoplay energy, wins at the mission's least autoplay
		/// odds plus the player's gain on them (up to the most), and pays the mission's XP and
		/// coins for each enemy of its waves times the client's bonus multipliers. A win captures
		/// each enemy's loot roll and adds a step to the player's gain on the odds.
		/// </summary>
		private static JObject PlayAutoBattle(PlayerSave player, JObject request)
		{
			string missionId = (string)request["missionId"];
			JObject mission = GameData.Mission(missionId);
			if (mission == null)
			{
				throw new ScriptError(new JObject { ["errorCode"] = "404" });
			}
			int cost = (int)mission["AutoplayEnergyCost"];
			float energy = player.Energy(string.Empty);
			if (energy < cost)
			{
				throw new ScriptError(new JObject { ["errorCode"] = "900" });
			}
			player.SetEnergy(string.Empty, energy - cost);

			JObject record = WinRecord(player, missionId, null);
			double chance = Math.Min((double)mission["autoplayWinPercentageRange"]["Min"] + (double)record["autoplayWinPercentageDelta"], (double)mission["autoplayWinPercentageRange"]["Max"]);
			bool won = random.NextDouble() < chance;
			List<string> spawnLists = mission["WaveSets"].SelectMany(waveSet => GameData.Wave((string)waveSet.SelectToken("availableWaveDefs[0].BattlefieldWaveDefId"))?["spawnListIds"]?.Select(id => (string)id) ?? Enumerable.Empty<string>()).ToList();
			int enemies = spawnLists.Count;
			int xp = won ? (int)Math.Round((int)mission["XpPerEnemy"] * enemies * double.Parse((string)request["xpMultiplier"])) : 0;
			int coins = won ? (int)Math.Round((int)mission["CoinPerEnemy"] * enemies * double.Parse((string)request["coinMultiplier"])) : 0;
			player.Add("soft", coins);

			JObject result = player.AddXP(xp);
			result["wonBattle"] = won;
			result["xpEarned"] = xp;
			result["softCurrencyEarned"] = coins;
			result["unitsCaptured"] = won ? Capture(player, spawnLists) : new JArray();
			if (won)
			{
				record["autoplayWinPercentageDelta"] = (double)record["autoplayWinPercentageDelta"] + AUTOPLAY_WIN_ODDS_STEP;
			}
			result["battleWinPercentageData"] = WinRecord(player, missionId, won ? "autoWins" : "autoLosses");
			result["energyData"] = player.EnergyData();
			return new JObject { ["result"] = result };
		}

		/// <summary>
		/// What the enemies of the spawn lists drop, each by a weighted roll of its loot list
		/// ("none" drops nothing, "self" the enemy's own drop unit), added to the inventory at
		/// the entry's level override or level 1.
		/// </summary>
		private static JArray Capture(PlayerSave player, IEnumerable<string> spawnListIds)
		{
			JArray captured = new JArray();
			foreach (string spawnListId in spawnListIds)
			{
				JToken enemy = GameData.SpawnList(spawnListId)?.SelectToken("spawnListEntries[0]");
				JObject[] loot = GameData.LootList((string)enemy?["LootListID"])?["lootListEntries"]?.OfType<JObject>().ToArray() ?? new JObject[0];
				double roll = random.NextDouble() * loot.Sum(entry => (double)entry["Weight"]);
				JObject drop = loot.FirstOrDefault(entry => (roll -= (double)entry["Weight"]) < 0);
				string unitId = drop == null ? "none" : (string)drop["DropID"] == "self" ? (string)GameData.EnemyUnit((string)enemy["UnitID"])?["UnitDropId"] : (string)drop["DropID"];
				if (string.IsNullOrEmpty(unitId) || unitId == "none")
				{
					continue;
				}
				int level = Math.Max(1, (int)drop["LVL_OVR"]);
				captured.Add(new JObject { ["playerUnitId"] = player.AddUnit(unitId, level), ["unitId"] = unitId, ["unitLevel"] = level });
			}
			return captured;
		}

		/// <summary>
		/// The player's autoplay record for the mission, its counter (when named) raised by one.
		/// </summary>
		private static JObject WinRecord(PlayerSave player, string missionId, string counter)
		{
			JArray records = player.List("autobattleData");
			JObject record = records.OfType<JObject>().FirstOrDefault(r => (string)r["missionId"] == missionId);
			if (record == null)
			{
				records.Add(record = new JObject { ["missionId"] = missionId, ["normalWins"] = 0, ["autoWins"] = 0, ["autoLosses"] = 0, ["autoplayWinPercentageDelta"] = 0 });
			}
			if (counter != null)
			{
				record[counter] = (int)record[counter] + 1;
			}
			return record;
		}

		private static JObject Progression(PlayerSave player, string missionSetId)
		{
			JArray progressions = (JArray)player.Blob["missionSetProgressions"];
			JObject progression = progressions.OfType<JObject>().FirstOrDefault(p => (string)p["MissionSetId"] == missionSetId);
			if (progression == null)
			{
				progressions.Add(progression = new JObject
				{
					["MissionSetId"] = missionSetId,
					["AllMissionsComplete"] = false,
					["CompletedMissions"] = new JArray(),
					["AttemptedMissions"] = new JArray(),
					["ChipMasteryData"] = new JArray()
				});
			}
			return progression;
		}

		private static void AddOnce(JArray list, string value)
		{
			if (!list.Any(item => (string)item == value))
			{
				list.Add(value);
			}
		}
	}
}
