/*
 * Part of the game-server stand-in: the event scripts for PvP. A match is another player's
 * fortress or an NPC from the game data defending its fortress; the battle against it is sent as
 * a mission whose waves hold the defenders' PvP units. The attacker is paid the points of the
 * client's tally in PvP currency and scores them in the week's PvP event; a defending player hears
 * of the attack in the inbox. When a week ends, its ranking is shown completed once and its
 * reward, by rank, sent to the inbox. The operator may run no event (pvp-event.json in the
 * server's folder holding {"running": false}). See shared/server-protocol.md 1.10.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class PvPEvents
	{
		public const string NO_MATCH = "104";
		public const string CANNOT_AFFORD_SKIP = "105";
		public const int MAX_WAVE_WIDTH = 4;

		private static readonly Random random = new Random();

		public static void Register(Dictionary<string, Func<PlayerSave, JObject, JObject>> events)
		{
			events["getPvPMatch"] = GetMatch;
			events["StartPvPBattle"] = StartBattle;
			events["EndPvPBattle"] = EndBattle;
			events["getPvPEventV2"] = GetEvent;
			events["completePvPEvent"] = CompleteEvent;
		}

		/// <summary>
		/// A fortress of waves laid out like the first mission's (its wave sets' ground and wave
		/// types, in turn), each with MAX_WAVE_WIDTH - 1 slots (the most units a wave of that width
		/// lays out); the units given (unit id, level,
		/// inventory id) fill the first slot of the waves in turn.
		/// </summary>
		public static JObject Fortress(int waveCount, IList<Tuple<string, int, string>> units)
		{
			JObject mission = GameData.Mission("1") ?? new JObject { ["WaveSets"] = new JArray(new JObject()) };
			JArray waveSets = (JArray)mission["WaveSets"];
			JArray waves = new JArray();
			for (int i = 0; i < waveCount; i++)
			{
				JToken waveDef = waveSets[i % waveSets.Count].SelectToken("availableWaveDefs[0]");
				waves.Add(new JObject
				{
					["environmentchunkid"] = waveDef?["EnvironmentChunkId"] ?? string.Empty,
					["wavetypeid"] = GameData.Wave((string)waveDef?["BattlefieldWaveDefId"])?["TypeID"] ?? string.Empty,
					["enemyunits"] = new JArray(Enumerable.Range(0, MAX_WAVE_WIDTH - 1).Select(slot => new JObject { ["unitid"] = string.Empty, ["unitlevel"] = string.Empty, ["inventoryid"] = string.Empty }))
				});
			}
			for (int i = 0; i < units.Count; i++)
			{
				JToken slot = waves[i % waves.Count]["enemyunits"][i / waves.Count];
				slot["unitid"] = units[i].Item1;
				slot["unitlevel"] = units[i].Item2.ToString();
				slot["inventoryid"] = units[i].Item3;
			}
			return new JObject
			{
				["missionid"] = "pvp",
				["missionnameid"] = string.Empty,
				["environmentid"] = mission["EnvironmentId"] ?? string.Empty,
				["skybox"] = mission["SkyboxAsset"] ?? string.Empty,
				["isValidFortress"] = (units.Count > 0).ToString(),
				["waves"] = waves
			};
		}

		/// <summary>
		/// An empty fortress with a wave for each of the first mission's wave sets.
		/// </summary>
		public static JObject DefaultFortress()
		{
			return Fortress(GameData.Mission("1")?["WaveSets"]?.Count() ?? 1, new List<Tuple<string, int, string>>());
		}

		/// <summary>
		/// The opponents on offer: the other players with a fortress, and the data's NPCs, each
		/// defending the fortress the data gives it (else its unit in each wave).
		/// </summary>
		private static List<JObject> Opponents(PlayerSave player)
		{
			List<JObject> opponents = AccountEvents.OtherPlayers(player)
				.Where(other => other.Root["pvpFortress"] is JObject fortress && (string)fortress["isValidFortress"] == "True")
				.Select(other => new JObject { ["profile"] = other.Profile(), ["fortress"] = other.Root["pvpFortress"] })
				.ToList();
			foreach (JObject npc in GameData.Rows("data_npc", "NPC"))
			{
				JObject levelRow = GameData.Rows("data_playersettings", "Level Data Map").FirstOrDefault(row => GameData.Int(row, "level") == GameData.Int(npc, "level", 1));
				int unitLevel = GameData.Int(npc, "level", 1);
				int waveCount = GameData.Int(npc["pvpData"] as JObject, "waveCount", 1);
				opponents.Add(new JObject
				{
					["profile"] = new JObject
					{
						["id"] = "npc-" + npc["id"],
						["name"] = npc["name"],
						["xp"] = GameData.Int(levelRow, "minxp"),
						["leaderunitid"] = npc["unitid"],
						["leaderunitxp"] = GameData.Int(npc, "unitxp"),
						["tsLastPlayed"] = Server.Now()
					},
					["pvpData"] = npc["pvpData"],
					["fortress"] = GameData.Rows("data_npc", "PvP Fortresses").FirstOrDefault(row => (string)row["npcid"] == (string)npc["id"])?["fortress"]
						?? Fortress(waveCount, Enumerable.Repeat(Tuple.Create((string)npc["unitid"], unitLevel, string.Empty), waveCount).ToList())
				});
			}
			return opponents;
		}

		/// <summary>
		/// The enemy unit a player unit fights as in PvP.
		/// </summary>
		private static string PvPUnitId(string unitId)
		{
			string pvpUnitId = (string)GameData.PlayerUnit(unitId)?["PvPUnitId"];
			return string.IsNullOrEmpty(pvpUnitId) ? unitId : pvpUnitId;
		}

		private static JObject PvPData(JObject fortress)
		{
			List<JToken> units = fortress.SelectTokens("waves[*].enemyunits[*]").Where(u => !string.IsNullOrEmpty((string)u["unitid"])).ToList();
			List<JObject> defs = units.Select(u => GameData.EnemyUnit(PvPUnitId((string)u["unitid"]))).Where(d => d != null).ToList();
			Func<string, int> count = group => defs.Count(d => string.Equals((string)d["AffinityGroup"], group, StringComparison.OrdinalIgnoreCase));
			return new JObject
			{
				["fortressScore"] = units.Sum(u => GameData.Int((JObject)u, "unitlevel", 1)),
				["commanderUnitId"] = units.Count == 0 ? string.Empty : PvPUnitId((string)units[0]["unitid"]),
				["atk"] = defs.Sum(d => (int)(float)d["AttackRange"]["Min"]),
				["def"] = defs.Sum(d => (int)(float)d["DefenseRange"]["Min"]),
				["hp"] = defs.Sum(d => (int)(float)d["HPRange"]["Min"]),
				["waveCount"] = fortress["waves"].Count(),
				["affinityCounts"] = new JObject { ["rock"] = count("rock"), ["paper"] = count("paper"), ["scissors"] = count("scissors"), ["none"] = units.Count - count("rock") - count("paper") - count("scissors") },
				["energyAttackCost"] = 1
			};
		}

		/// <summary>
		/// Offers an opponent (a skip first pays the skip price) and remembers it for the battle.
		/// Errors come back in scriptData.error, where the client reads them.
		/// </summary>
		private static JObject GetMatch(PlayerSave player, JObject request)
		{
			JObject reply = new JObject();
			if ((int)request["skipCount"] > 0)
			{
				int cost = GameData.Setting("PvPSettings", "skip_opponent_coin_cost", 1000);
				if (player.Balance("soft") < cost)
				{
					return new JObject { ["error"] = CANNOT_AFFORD_SKIP };
				}
				player.Spend("soft", cost, CANNOT_AFFORD_SKIP);
				reply["delta"] = cost;
			}
			List<JObject> opponents = Opponents(player);
			if (opponents.Count == 0)
			{
				return new JObject { ["error"] = NO_MATCH };
			}
			JObject match = opponents[random.Next(opponents.Count)];
			JObject profile = (JObject)match["profile"];
			profile["pvpData"] = match["pvpData"] as JObject ?? PvPData((JObject)match["fortress"]);
			player.Root["pvpMatch"] = match;
			reply["result"] = new JObject { ["matchProfile"] = profile };
			return reply;
		}

		/// <summary>
		/// Pays the attack's PvP energy and sends the matched fortress as a mission whose waves hold
		/// the defenders' PvP units (no unit drops from them), paying per enemy as the first
		/// mission does.
		/// </summary>
		private static JObject StartBattle(PlayerSave player, JObject request)
		{
			JObject match = player.Root["pvpMatch"] as JObject;
			if (match == null)
			{
				throw new ScriptError(NO_MATCH);
			}
			float energy = player.Energy("PvP");
			int cost = (int)match["profile"]["pvpData"]["energyAttackCost"];
			if (energy < cost)
			{
				throw new ScriptError("insufficient-energy");
			}
			player.SetEnergy("PvP", energy - cost);

			JObject fortress = (JObject)match["fortress"];
			JObject mission = new JObject
			{
				["missionid"] = "pvp_" + match["profile"]["id"],
				["missionsetid"] = "pvp",
				["missionnameid"] = fortress["missionnameid"],
				["environmentid"] = fortress["environmentid"],
				["skybox"] = fortress["skybox"],
				["energycost"] = cost,
				["exp-per-ai"] = GameData.Mission("1")?["XpPerEnemy"] ?? 0,
				["coin-per-ai"] = GameData.Mission("1")?["CoinPerEnemy"] ?? 0,
				["waves"] = new JArray(fortress["waves"].Select(wave => new JObject
				{
					["environmentchunkid"] = wave["environmentchunkid"],
					["wavetypeid"] = wave["wavetypeid"],
					["enemyunits"] = new JArray(wave["enemyunits"].Where(u => !string.IsNullOrEmpty((string)u["unitid"])).Select(u => new JObject
					{
						["unitid"] = PvPUnitId((string)u["unitid"]),
						["unitlevel"] = u["unitlevel"],
						["dropunitid"] = string.Empty,
						["dropunitlevel"] = "1"
					}))
				}))
			};
			return new JObject { ["pvpEnergy"] = player.Blob["lastServerPvPEnergyValue"], ["data"] = mission };
		}

		/// <summary>
		/// Credits the client's XP and coins and the PvP points of its tally (waves, enemies, the
		/// win or taking part) as PvP currency, and answers the player's totals after it (the
		/// client shows and credits what they gained over its own).
		/// </summary>
		private static JObject EndBattle(PlayerSave player, JObject request)
		{
			JObject results = JObject.Parse((string)request["battleResults"]);
			bool won = bool.Parse((string)results["wonBattle"]);
			int xp = int.Parse((string)results["xpEarned"]);
			int coins = int.Parse((string)results["softCurrencyEarned"]);
			int points = GameData.Setting("PvPSettings", "pvp_attacker_wave_pts", 15) * int.Parse((string)results["wavesDefeated"])
				+ GameData.Setting("PvPSettings", "pvp_attacker_enemy_pts", 5) * int.Parse((string)results["enemiesDefeated"])
				+ GameData.Setting("PvPSettings", "pvp_attacker_participation_pts", 10)
				+ (won ? GameData.Setting("PvPSettings", "pvp_attacker_win_pts", 200) : 0);
			player.AddXP(xp);
			player.Add("soft", coins);
			player.Add("pvp", points);
			Score(player, points);

			JObject match = player.Root["pvpMatch"] as JObject;
			PlayerSave defender = match == null ? null : AccountEvents.OtherPlayers(player).FirstOrDefault(other => other.Id == (string)match["profile"]["id"]);
			if (defender != null)
			{
				JObject reward = new JObject { ["eventPoints"] = points, ["attackerProfile"] = player.Profile() };
				if (!won)
				{
					reward["amount"] = GameData.Setting("PvPSettings", "pvp_attacker_participation_pts", 10);
				}
				SocialEvents.Deliver(defender, "pvpDefenseReward", player.Id, player.Name, new JObject { ["reward"] = reward });
				defender.Save();
			}
			player.Root["pvpMatch"] = null;
			return new JObject
			{
				["validatedResults"] = new JObject
				{
					["totalXP"] = player.Blob["xp"],
					["totalSoftCurrency"] = player.Balance("soft"),
					["totalPvPCurrency"] = player.Balance("pvp"),
					["energyData"] = player.EnergyData()
				}
			};
		}
	
		/// <summary>
		/// The PvP event of this week (Monday to Monday, UTC): its id and when it ends.
		/// </summary>
		private static Tuple<string, long> ThisWeek()
		{
			DateTime today = DateTime.UtcNow.Date;
			DateTime monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
			return Tuple.Create("pvp_" + monday.ToString("yyyyMMdd"), new DateTimeOffset(monday.AddDays(7)).ToUnixTimeSeconds());
		}

		/// <summary>
		/// The player's entry in the week's event, a new one when the week has changed; the last
		/// week's entry is kept until its reward is sent.
		/// </summary>
		private static JObject Entry(PlayerSave player)
		{
			Tuple<string, long> week = ThisWeek();
			JObject entry = player.Root["pvpEvent"] as JObject;
			if (entry == null || (string)entry["id"] != week.Item1)
			{
				if (entry != null && (int)entry["score"] > 0)
				{
					player.Root["pvpEventEnded"] = entry;
				}
				player.Root["pvpEvent"] = entry = new JObject { ["id"] = week.Item1, ["expiration"] = week.Item2, ["score"] = 0 };
			}
			return entry;
		}

		/// <summary>
		/// Whether the operator runs the weekly event: yes unless pvp-event.json in the server's
		/// folder says {"running": false}.
		/// </summary>
		private static bool EventRunning(PlayerSave player)
		{
			string path = Path.Combine(player.Folder, "pvp-event.json");
			return !File.Exists(path) || (bool?)JObject.Parse(File.ReadAllText(path))["running"] != false;
		}

		private static void Score(PlayerSave player, int points)
		{
			if (!EventRunning(player))
			{
				return;
			}
			JObject entry = Entry(player);
			entry["score"] = (int)entry["score"] + points;
		}

		/// <summary>
		/// The event as PvPEvent reads it: the players who scored in it, ranked by score.
		/// </summary>
		private static JObject Ranking(PlayerSave player, JObject entry, bool completed)
		{
			string eventId = (string)entry["id"];
			List<Tuple<PlayerSave, int>> scores = new List<Tuple<PlayerSave, int>> { Tuple.Create(player, (int)entry["score"]) };
			foreach (PlayerSave other in AccountEvents.OtherPlayers(player))
			{
				JObject theirs = new[] { other.Root["pvpEvent"], other.Root["pvpEventEnded"] }.OfType<JObject>().FirstOrDefault(e => (string)e["id"] == eventId);
				if (theirs != null)
				{
					scores.Add(Tuple.Create(other, (int)theirs["score"]));
				}
			}
			scores = scores.OrderByDescending(score => score.Item2).ToList();
			return new JObject
			{
				["id"] = eventId,
				["expiration"] = entry["expiration"],
				["completed"] = completed,
				["users"] = new JArray(scores.Select((score, index) => new JObject { ["id"] = score.Item1.Id, ["name"] = score.Item1.Name, ["score"] = score.Item2, ["rank"] = index + 1 }))
			};
		}

		/// <summary>
		/// An ended event whose reward is not yet sent comes first, completed; otherwise this
		/// week's, and no data while the operator runs none.
		/// </summary>
		private static JObject GetEvent(PlayerSave player, JObject request)
		{
			JObject current = EventRunning(player) ? Entry(player) : null;
			JObject ended = player.Root["pvpEventEnded"] as JObject;
			if (ended == null && current == null)
			{
				return new JObject();
			}
			return new JObject { ["data"] = ended != null ? Ranking(player, ended, true) : Ranking(player, current, false) };
		}

		/// <summary>
		/// Sends the ended event's reward, if any, to the inbox: PvP currency by rank, the points
		/// of a win for the player and each player ranked below.
		/// </summary>
		private static JObject CompleteEvent(PlayerSave player, JObject request)
		{
			JObject ended = player.Root["pvpEventEnded"] as JObject;
			if (ended == null)
			{
				return null;
			}
			JObject ranking = Ranking(player, ended, true);
			int rank = (int)ranking["users"].First(user => (string)user["id"] == player.Id)["rank"];
			int amount = GameData.Setting("PvPSettings", "pvp_attacker_win_pts", 200) * (ranking["users"].Count() - rank + 1);
			SocialEvents.Deliver(player, "pvpEventReward", "-1", string.Empty, new JObject
			{
				["rewardAmount"] = amount,
				["reward"] = new JObject { ["rank"] = rank, ["items"] = new JArray(new JObject { ["type"] = "PVPC", ["count"] = amount }) }
			});
			player.Root["pvpEventEnded"] = null;
			return null;
		}
	}
}
