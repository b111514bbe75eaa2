/*
 * Declares the battle service and parses the backend's end-of-battle JSON into a read-only
 * BattleResult. The constructor reads the top-level reward fields and builds one
 * BattleResultCapturedUnit per entry in the "unitsCaptured" array. It also builds a
 * ChipMasteryRewardData when that object is present. The static Instance is the GameSparks
 * implementation, and EndBattle's success callback receives a BattleResult.
 */
using System;
using System.Collections.Generic;
using Core;
using GameSparks.Api.Requests;
using Poker.Client.API.Impl;
using Poker.Client.GameSparks;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.API
{
	public abstract class BattleAPI : BaseAPI
	{
		public class BattleResult
		{
			public readonly bool WonBattle;
			public readonly string AlliedCommanderId;
			public readonly long AllyUsageTimestamp;
			public readonly int SocialCurrencyEarned;
			public readonly int XPEarned;
			public readonly int CoinsEarned;
			/// <summary>
			/// Initialized here, so the list is empty rather than null when the JSON has no
			/// "unitsCaptured" array.
			/// </summary>
			public readonly List<BattleResultCapturedUnit> CapturedUnits = new List<BattleResultCapturedUnit>();
			/// <summary>
			/// Stays null when the response has no "chipMasteryRewardData" field, so readers must
			/// check it before use.
			/// </summary>
			public readonly ChipMasteryRewardData ChipMasteryReward;

            private readonly int XP;
            private readonly int Level;
            private readonly int DeckCostLimit;
            private readonly int MaxEnergy;
            private readonly int MaxPvPEnergy;
            private readonly int AllyLimit;
            private readonly int DecksUnlocked;

            public class BattleResultCapturedUnit
			{
				public string PlayerUnitId;
				public string UnitId;
				public int Level;
				public bool ChipMasteryReward;

				/// <summary>
				/// This constructor never sets ChipMasteryReward, which leaves it false. A missing
				/// "unitLevel" defaults to 1.
				/// </summary>
				public BattleResultCapturedUnit(JSONObject unitJson)
				{
					PlayerUnitId = JSONUtils.String(unitJson, "playerUnitId");
					UnitId = JSONUtils.String(unitJson, "unitId");
					Level = JSONUtils.Integer(unitJson, "unitLevel", 1);
				}

				/// <summary>
				/// Only this constructor can mark a unit as a chip-mastery reward.
				/// </summary>
				public BattleResultCapturedUnit(string playerUnitId, string unitId, int level, bool chipMasteryReward = false)
				{
					PlayerUnitId = playerUnitId;
					UnitId = unitId;
					Level = level;
					ChipMasteryReward = chipMasteryReward;
				}
			}

			public class ChipMasteryRewardData
			{
				public bool RewardGranted;
				public int ChipDelta;
				public int RequiredChips;
				public ChipMasteryModel.RewardTypes RewardType;
				public int RewardQuantity;
				public string UnitRewardId;
				public string UnitRewardPlayerId;
				public int UnitRewardLevel;

				public ChipMasteryRewardData(JSONObject unitJson)
				{
					RewardGranted = JSONUtils.Boolean(unitJson, "rewardGranted");
					ChipDelta = JSONUtils.Integer(unitJson, "chipDelta");
					RequiredChips = JSONUtils.Integer(unitJson, "requiredChips");
					// Enum.IsDefined is checked first, so a name that is not an exact,
					// case-matching member yields Invalid instead of making Enum.Parse throw. For
					// example, "Foo" becomes Invalid.
					if (Enum.IsDefined(typeof(ChipMasteryModel.RewardTypes), JSONUtils.String(unitJson, "rewardType")))
					{
						RewardType = (ChipMasteryModel.RewardTypes)Enum.Parse(typeof(ChipMasteryModel.RewardTypes), JSONUtils.String(unitJson, "rewardType"));
					}
					else
					{
						RewardType = ChipMasteryModel.RewardTypes.Invalid;
					}
					// Quantity and unit level default to 1, not 0, when their keys are absent.
					RewardQuantity = JSONUtils.Integer(unitJson, "rewardQuantity", 1);
					UnitRewardId = JSONUtils.String(unitJson, "rewardUnitId");
					UnitRewardPlayerId = JSONUtils.String(unitJson, "rewardUnitPlayerId");
					UnitRewardLevel = JSONUtils.Integer(unitJson, "rewardUnitLevel", 1);
				}
			}

			public BattleResult(JSONObject battleResultJson)
			{
				// A missing "wonBattle" counts as a win, because the default here is true.
				WonBattle = JSONUtils.Boolean(battleResultJson, "wonBattle", true);
				AllyUsageTimestamp = JSONUtils.Long(battleResultJson, "allyLastTsDelta");
				AlliedCommanderId = JSONUtils.String(battleResultJson, "allyId");
				SocialCurrencyEarned = JSONUtils.Integer(battleResultJson, "allyCurrencyAwarded");
                XPEarned = JSONUtils.Integer(battleResultJson, "xpEarned");
				CoinsEarned = JSONUtils.Integer(battleResultJson, "softCurrencyEarned");

				if (battleResultJson.HasField("unitsCaptured"))
				{
					// A "unitsCaptured" field that is not an array is ignored, which leaves
					// CapturedUnits empty.
					if (battleResultJson["unitsCaptured"].IsArray)
					{
						foreach (JSONObject capturedUnitJson in battleResultJson["unitsCaptured"].list)
						{
							CapturedUnits.Add(new BattleResultCapturedUnit(capturedUnitJson));
						}
					}
				}

				if (battleResultJson.HasField("chipMasteryRewardData"))
				{
					ChipMasteryReward = new ChipMasteryRewardData(battleResultJson["chipMasteryRewardData"]);
				}

                // Missing keys leave these progression values at 0.
                XP = JSONUtils.Integer(battleResultJson, "xp", 0);
                Level = JSONUtils.Integer(battleResultJson, "level", 0);
                DeckCostLimit = JSONUtils.Integer(battleResultJson, "deckCostLimit", 0);
                MaxEnergy = JSONUtils.Integer(battleResultJson, "maxEnergy", 0);
                MaxPvPEnergy = JSONUtils.Integer(battleResultJson, "maxPvPEnergy", 0);
                AllyLimit = JSONUtils.Integer(battleResultJson, "allyLimit", 0);
                DecksUnlocked = JSONUtils.Integer(battleResultJson, "decksUnlocked", 0);
			}
		}

		public static BattleAPI Instance = new GameSparksBattleAPI();

		public abstract void StartBattle(string battlefieldId, Action<JSONObject> successCallback, Action<string> failureCallback);
		public abstract void EndBattle(BattleResultVO battleResultVO, string allyId, Action<BattleResult> successCallback, Action<string> failureCallback);

		/// <summary>
		/// battleInfo is the player's specifications for this upcoming AB battle.
		/// </summary>
		public abstract void PlayAutobattle(BattleInfo battleInfo, Action<BattleResultVO> successCallback, Action<string> failureCallback);
	}
}
