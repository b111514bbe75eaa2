/*
 * Part of the game-server stand-in: one player's save, a JSON file in the save folder, as the
 * backend's player store keeps it: the player blob (userData, shared/server-protocol.md 2.3), the
 * currencies (playerCurrency), the profile, FTUE data, fortress, inbox, allies and the rest the
 * events keep. A new player starts from the game data's player defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class PlayerSave
	{
		public const string EMPTY_UNIT_UNIQUE_ID = "uEmpty";
		public static readonly string[] Slots = { "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Jack", "Queen", "King", "Ace" };

		public readonly JObject Root;
		public readonly bool IsNew;
		private readonly string path;

		private PlayerSave(string path, JObject root, bool isNew)
		{
			this.path = path;
			Root = root;
			IsNew = isNew;
		}

		public static PlayerSave Load(string folder, string deviceId)
		{
			string safeId = string.Concat(deviceId.Select(c => char.IsLetterOrDigit(c) ? c : '_'));
			string path = Path.Combine(folder, "player-" + safeId + ".json");
			if (File.Exists(path))
			{
				return new PlayerSave(path, JObject.Parse(File.ReadAllText(path)), false);
			}
			return new PlayerSave(path, NewPlayer("p" + safeId), true);
		}

		/// <summary>
		/// Every player kept in the folder (the other players this one meets).
		/// </summary>
		public static IEnumerable<PlayerSave> All(string folder)
		{
			if (!Directory.Exists(folder))
			{
				return Enumerable.Empty<PlayerSave>();
			}
			return Directory.GetFiles(folder, "player-*.json").Select(file => new PlayerSave(file, JObject.Parse(File.ReadAllText(file)), false)).ToList();
		}

		public string Folder
		{
			get { return Path.GetDirectoryName(path); }
		}

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, Root.ToString(Formatting.Indented));
		}

		/// <summary>
		/// Starts the player over (deleteUserData), keeping who they are.
		/// </summary>
		public void Reset()
		{
			JObject fresh = NewPlayer(Id);
			fresh["name"] = Name;
			Root.RemoveAll();
			Root.Merge(fresh);
		}

		public string Id
		{
			get { return (string)Root["id"]; }
		}

		public string Name
		{
			get { return (string)Root["name"]; }
			set { Root["name"] = value; }
		}

		public JObject Blob
		{
			get { return (JObject)Root["userData"]; }
			set { Root["userData"] = value; }
		}

		public JObject Units
		{
			get { return (JObject)Blob["inventory"]["Units"]; }
		}

		/// <summary>
		/// A list the save keeps (messages, allies, autobattleData ...).
		/// </summary>
		public JArray List(string field)
		{
			return (JArray)Root[field];
		}

		/// <summary>
		/// The cloud profile others see (shared/server-protocol.md 1.16); the leader is the active
		/// deck's ace.
		/// </summary>
		public JObject Profile()
		{
			JToken deck = Blob["companies"][(int)Blob["activeCompanyIndex"]]["deck"]["unitIds"];
			JObject leader = Unit((string)deck[deck.Count() - 1]);
			long lastPlayed;
			long.TryParse((string)Root["lastPlayedTimestamp"], out lastPlayed);
			return new JObject
			{
				["id"] = Id,
				["name"] = Name,
				["xp"] = Blob["xp"],
				["leaderunitid"] = leader == null ? Blob["activeLeaderUnitId"] : leader["unitId"],
				["leaderunitxp"] = leader == null ? 0 : leader["xp"],
				["tsLastPlayed"] = lastPlayed
			};
		}

		// --- Currency: "soft", "premium", "social" or "pvp", as the playerCurrency keys name them.

		public int Balance(string currency)
		{
			return (int)Root["playerCurrency"][currency + "Currency"];
		}

		/// <summary>
		/// Takes the amount, or reports errorCode when the balance is short.
		/// </summary>
		public void Spend(string currency, int amount, string errorCode)
		{
			if (Balance(currency) < amount)
			{
				throw new ScriptError(errorCode);
			}
			JObject wallet = (JObject)Root["playerCurrency"];
			wallet[currency + "Currency"] = Balance(currency) - amount;
			wallet[currency + "CurrencySpent"] = (int)wallet[currency + "CurrencySpent"] + amount;
		}

		public void Add(string currency, int amount)
		{
			JObject wallet = (JObject)Root["playerCurrency"];
			wallet[currency + "Currency"] = Balance(currency) + amount;
			wallet[currency + "CurrencyTotal"] = (int)wallet[currency + "CurrencyTotal"] + amount;
		}

		// --- Units: unique ids "u" + the inventory's counter, as the client mints them.

		public string AddUnit(string unitId, int level)
		{
			JObject inventory = (JObject)Blob["inventory"];
			int next = (int)inventory["nextUnitId"];
			string uniqueId = "u" + next;
			inventory["nextUnitId"] = next + 1;
			Units[uniqueId] = new JObject { ["Id"] = uniqueId, ["unitId"] = unitId, ["xp"] = GameData.UnitXP(unitId, level) };
			JObject history = (JObject)inventory["UnitHistoryVO"]["UnitHistory"];
			JObject entry = history[unitId] as JObject;
			if (entry == null)
			{
				history[unitId] = entry = new JObject { ["UnitID"] = unitId, ["CollectedCount"] = 0, ["ViewedUnitInfo"] = false };
			}
			entry["CollectedCount"] = (int)entry["CollectedCount"] + 1;
			return uniqueId;
		}

		public JObject Unit(string uniqueId)
		{
			return Units[uniqueId] as JObject;
		}

		public bool InDeck(string uniqueId)
		{
			return Blob["companies"].Any(company => company["deck"]["unitIds"].Any(id => (string)id == uniqueId));
		}

		public bool InFortress(string uniqueId)
		{
			JToken fortress = Root["pvpFortress"];
			return fortress != null && fortress.Type == JTokenType.Object
				&& fortress.SelectTokens("waves[*].enemyunits[*].inventoryid").Any(id => (string)id == uniqueId);
		}

		// --- Energy: "" for PvE, "PvP" for PvP, as the blob's energy fields name them.

		/// <summary>
		/// The energy now: the last stored value plus what has come back since, up to the cap.
		/// </summary>
		public float Energy(string kind)
		{
			float regenSeconds = kind == "PvP" ? GameData.Setting("PvPSettings", "energy_regen_seconds", 300) : GameData.Setting("EnergySystem", "energy_regen_seconds", 300);
			long since;
			long.TryParse((string)Blob["lastServer" + kind + "EnergyTimestamp"], out since);
			float regen = Math.Max(0, (Server.Now() - since) / regenSeconds);
			return Math.Min((float)Blob["lastServer" + kind + "EnergyValue"] + regen, (float)Blob["max" + kind + "Energy"]);
		}

		public void SetEnergy(string kind, float value)
		{
			Blob["lastServer" + kind + "EnergyValue"] = value;
			Blob["lastServer" + kind + "EnergyTimestamp"] = Server.Now().ToString();
		}

		public JObject EnergyData()
		{
			return new JObject
			{
				["lastServerEnergyValue"] = Blob["lastServerEnergyValue"],
				["lastServerEnergyTimestamp"] = Blob["lastServerEnergyTimestamp"],
				["lastServerPvPEnergyValue"] = Blob["lastServerPvPEnergyValue"],
				["lastServerPvPEnergyTimestamp"] = Blob["lastServerPvPEnergyTimestamp"]
			};
		}

		/// <summary>
		/// Adds XP and raises the level-based caps to the level table's row for it.
		/// </summary>
		public JObject AddXP(int amount)
		{
			Blob["xp"] = (int)Blob["xp"] + amount;
			JObject row = GameData.LevelRow((int)Blob["xp"]);
			if (row != null)
			{
				Blob["maxEnergy"] = GameData.Int(row, "maxenergy", (int)(float)Blob["maxEnergy"]);
				Blob["maxPvPEnergy"] = GameData.Int(row, "maxpvpenergy", (int)(float)Blob["maxPvPEnergy"]);
				Blob["deckCostLimit"] = GameData.Int(row, "deckcostlimit", (int)Blob["deckCostLimit"]);
				Blob["allyLimit"] = GameData.Int(row, "allylimit", (int)Blob["allyLimit"]);
				Blob["decksUnlocked"] = GameData.Int(row, "decksunlocked", (int)Blob["decksUnlocked"]);
			}
			return new JObject
			{
				["xp"] = Blob["xp"],
				["level"] = GameData.Int(row, "level", 1),
				["deckCostLimit"] = Blob["deckCostLimit"],
				["maxEnergy"] = Blob["maxEnergy"],
				["maxPvPEnergy"] = Blob["maxPvPEnergy"],
				["allyLimit"] = Blob["allyLimit"],
				["decksUnlocked"] = Blob["decksUnlocked"]
			};
		}

		/// <summary>
		/// A new player as the player defaults describe: the first starting company as the first
		/// deck, the other decks holding its ace and the empty unit, the starting currencies, XP
		/// and inventory limit, full energy.
		/// </summary>
		private static JObject NewPlayer(string id)
		{
			JToken defaults = GameData.DataSet("Data/PlayerDefaults") ?? GameData.DataSet("data_playerdefaults");
			JObject start = defaults == null ? new JObject() : (JObject)defaults["Defaults"][0];
			JProperty company = defaults == null ? null : ((JObject)defaults).Properties().FirstOrDefault(p => p.Name != "Defaults");
			int soft = GameData.Int(start, "softcurrency"), premium = GameData.Int(start, "hardcurrency"), social = GameData.Int(start, "socialcurrency");
			long now = Server.Now();

			PlayerSave save = new PlayerSave(null, new JObject
			{
				["id"] = id,
				["name"] = string.Empty,
				["userStatus"] = "none",
				["lastPlayedTimestamp"] = now.ToString(),
				["activityLog"] = new JObject(),
				["autobattleData"] = new JArray(),
				["ftueData"] = new JObject { ["completedEvents"] = new JArray() },
				["pushRegistrations"] = new JArray(),
				["pvpFortress"] = null,
				["messages"] = new JArray(),
				["allies"] = new JArray(),
				["playerCurrency"] = new JObject
				{
					["softCurrency"] = soft, ["softCurrencyTotal"] = soft, ["softCurrencySpent"] = 0,
					["premiumCurrency"] = premium, ["premiumCurrencyTotalIapReceived"] = 0, ["premiumCurrencyTotal"] = premium, ["premiumCurrencySpent"] = 0,
					["socialCurrency"] = social, ["socialCurrencyTotal"] = social, ["socialCurrencySpent"] = 0,
					["pvpCurrency"] = 0, ["pvpCurrencyTotal"] = 0, ["pvpCurrencySpent"] = 0,
					["extraCurrency1"] = 0, ["extraCurrency2"] = 0
				},
				["userData"] = new JObject
				{
					["activeCompanyIndex"] = 0,
					["companies"] = new JArray(),
					["activeLeaderUnitId"] = string.Empty,
					["inventory"] = new JObject { ["Units"] = new JObject(), ["UnitHistoryVO"] = new JObject { ["UnitHistory"] = new JObject() }, ["nextUnitId"] = 0 },
					["xp"] = 0,
					["missionSetProgressions"] = new JArray(),
					["inventoryLimit"] = GameData.Int(start, "inventorylimit", 40),
					["currentVersion"] = "0.0.8",
					["musicOn"] = true,
					["soundOn"] = true,
					["lastPlayedTimestamp"] = now.ToString(),
					["battleAnimationSpeedIndex"] = 0,
					["lastServerEnergyValue"] = 0f, ["lastServerPvPEnergyValue"] = 0f,
					["lastServerEnergyTimestamp"] = now.ToString(), ["lastServerPvPEnergyTimestamp"] = now.ToString(),
					["maxEnergy"] = 0f, ["maxPvPEnergy"] = 0f,
					["deckCostLimit"] = 0, ["allyLimit"] = 0, ["decksUnlocked"] = 1,
					["actionTracker"] = new JObject { ["actionMap"] = new JObject() },
					["currencyTracker"] = new JObject { ["items"] = new JObject() }
				}
			}, true);

			save.AddXP(GameData.Int(start, "xp"));
			save.SetEnergy("", (float)save.Blob["maxEnergy"]);
			save.SetEnergy("PvP", (float)save.Blob["maxPvPEnergy"]);
			save.Units[EMPTY_UNIT_UNIQUE_ID] = new JObject { ["Id"] = EMPTY_UNIT_UNIQUE_ID, ["unitId"] = GameData.PlayerSetting("empty_unit_id"), ["xp"] = 0 };

			JArray firstDeck = new JArray();
			string aceId = EMPTY_UNIT_UNIQUE_ID;
			foreach (string slot in Slots)
			{
				JToken entry = company == null ? null : company.Value.FirstOrDefault(e => (string)e["slot"] == slot);
				string uniqueId = entry == null ? EMPTY_UNIT_UNIQUE_ID : save.AddUnit((string)entry["unitid"], GameData.Int((JObject)entry, "level", 1));
				firstDeck.Add(uniqueId);
				if (slot == "Ace")
				{
					aceId = uniqueId;
					save.Blob["activeLeaderUnitId"] = entry == null ? string.Empty : entry["unitid"];
				}
			}
			JArray companies = (JArray)save.Blob["companies"];
			companies.Add(new JObject { ["deck"] = new JObject { ["unitIds"] = firstDeck } });
			for (int i = 1; i < GameData.Int(start, "playerdeckcount", 5); i++)
			{
				JArray deck = new JArray(Slots.Select(slot => slot == "Ace" ? aceId : EMPTY_UNIT_UNIQUE_ID));
				companies.Add(new JObject { ["deck"] = new JObject { ["unitIds"] = deck } });
			}
			return save.Root;
		}
	}
}
