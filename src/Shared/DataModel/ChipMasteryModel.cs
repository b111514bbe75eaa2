/*
 * Tracks chip mastery for one battle: a per-mission chip count stored on the player, plus the
 * chips won in this battle, is compared against a required total that earns a reward. Init loads
 * the mission's ChipMasteryDef and the stored count and parses the reward, and
 * CanPerformChipMastery gates the feature. After the battle, CalculateFinalAccumulatedChips adds
 * this battle's ChipCount, and ShouldGrantReward and the reward properties read the result. Init
 * must run first, and CalculateFinalAccumulatedChips must run before ShouldGrantReward or
 * FinalAccumulatedExtraChips, which otherwise stay 0.
 */
using Core;
using Poker.Client.FTUE;
using Poker.Shared.Managers;
using System;

namespace Poker.Shared.DataModel
{
	public class ChipMasteryModel
	{
		private BattleModel battleModel;
		private ChipMasteryDef chipMasteryDef;

		private int       initialAccumulatedExtraChips;
		private int       currentAccumulatedExtraChips;
		private int       finalAccumulatedExtraChips;
		private int       chipsRequiredForMastery;
		private string    chipsRequiredForMasteryString;
		private RewardTypes rewardType;
		private string    unitRewardId;
		private int       unitRewardLevel;
		private int       rewardQuantity;

		private bool      initialized;

		public enum RewardTypes
		{
			PremiumCurrency,
			SoftCurrency,
			SocialCurrency,
			PvPCurrency,
			PvEEnergy,
			PvPEnergy,
			Unit,
			InventoryCapacity,
			Invalid
		}


		#region public methods

		/// <summary>
		/// With no def for the mission, Init returns before anything is set, so initialized stays
		/// false and CanPerformChipMastery returns false.
		/// </summary>
		public void Init(BattleModel battleModel)
		{
			this.battleModel = battleModel;
			this.chipMasteryDef = MissionManager.GetChipMasteryDef(battleModel.MissionVO.MissionDef.Id);


			// Nill chip mastery def when no valid def exists
			if (this.chipMasteryDef == null)
			{
				return;
			}

			// The initial and current counts start equal, and nothing in this class changes
			// currentAccumulatedExtraChips afterwards.
			this.initialAccumulatedExtraChips = this.currentAccumulatedExtraChips = PlayerModel.Instance.GetChipMasterChipCount(battleModel.MissionVO.MissionDef.Id);
			this.chipsRequiredForMastery = this.chipMasteryDef.ChipsRequired;
			this.chipsRequiredForMasteryString = this.chipsRequiredForMastery.ToString();

			string rewardData = this.chipMasteryDef.RewardType;
			// A reward is either a bare enum name such as "SoftCurrency" or three colon-separated
			// parts: type, unit id and unit level, as in "Unit:someUnit:2". Unknown type names
			// become Invalid instead of throwing. The level goes through int.Parse, which throws
			// on non-numeric text.
			string[] rewardDataArray = rewardData.Split(':');
			if (rewardDataArray.Length == 3)
			{
				if (Enum.IsDefined(typeof(RewardTypes), rewardDataArray[0]))
				{
					this.rewardType = (RewardTypes) Enum.Parse(typeof(RewardTypes), rewardDataArray[0]);
				}
				else
				{
					this.rewardType = ChipMasteryModel.RewardTypes.Invalid;
				}

				this.unitRewardId = rewardDataArray[1];
				this.unitRewardLevel = int.Parse(rewardDataArray[2]);
			}
			else if (Enum.IsDefined(typeof(RewardTypes), rewardDataArray[0]))
			{
				this.rewardType = (RewardTypes) Enum.Parse(typeof(RewardTypes), rewardData);
			}
			else
			{
				this.rewardType = ChipMasteryModel.RewardTypes.Invalid;
			}
			
			this.rewardQuantity = this.chipMasteryDef.RewardQuantity;

			this.initialized = true;

		}

		/// <summary>
		/// Checks run in a fixed order, and the first failing one returns false. A mission whose
		/// stored count already reaches ChipsRequiredForMastery counts as mastered and also returns
		/// false.
		/// </summary>
		public bool CanPerformChipMastery()
		{
			if (!this.initialized)
			{
				return false;
			}

			if (this.chipMasteryDef == null)
			{
				return false;
			}

			// If chip mastery feature is off, go ahead and return false
			if (!RuntimeManager.IsFeatureEnabled("chipMastery"))
			{
				return false;
			}

			// Chip Mastery should not be done for the first battle tutorial mission
			// so see if the player has not yet completed the first battle tutorial mission
			if (FTUEManager.CheckEvent("FTUE_FIRST_BATTLE_COMPLETE", false))
			{
				return false;
			}


			// Check if the reward type is valid
			if (!Enum.IsDefined(typeof(RewardTypes), this.rewardType) || this.RewardType == RewardTypes.Invalid)
			{
				Logger.LogWarning("Invalid reward type for mission id: " + chipMasteryDef.MissionId + '.');
				return false;
			}

			// Unit rewards also need a unit def known to UnitManager for the id and a level of at
			// least 1.
			if (rewardType == ChipMasteryModel.RewardTypes.Unit)
			{
				if (UnitManager.GetPlayerUnitDef(this.unitRewardId) == null || double.IsNaN(this.unitRewardLevel) || this.unitRewardLevel < 1)
				{
					return false;
				}
			}

			// Check if the reward quantity is valid
			if (double.IsNaN(this.rewardQuantity) || this.rewardQuantity <= 0)
			{
				Logger.LogWarning("Invalid reward quantity '" + this.rewardQuantity + "' for mission id: " + chipMasteryDef.MissionId + '.');
				return false;
			}
			
			// If chips required is not considered sane, return false
			if (double.IsNaN(this.chipsRequiredForMastery) || this.chipsRequiredForMastery <= 0)
			{
				Logger.LogWarning("Invalid chips required '" + this.chipsRequiredForMastery + "' for mission id: " + chipMasteryDef.MissionId + '.');
				return false;
			}

			// If initial accumulated chips value is not sane, return false
			if (double.IsNaN(this.initialAccumulatedExtraChips) || this.initialAccumulatedExtraChips < 0)
			{
				Logger.LogWarning("Player's accumulated chips blob data is invalid. It shows '" + this.initialAccumulatedExtraChips + "' for mission id: " + chipMasteryDef.MissionId + '.');
				return false;
			}

			if (this.initialAccumulatedExtraChips >= this.chipsRequiredForMastery)
			{
				return false;
			}

			return true;

		}

		public void CalculateFinalAccumulatedChips()
		{
			// Caps the total at the required count. With 30 stored, 25 won and 50 required, the
			// result is 50, not 55, so ShouldGrantReward returns true. With 10 won it is 40, and
			// ShouldGrantReward returns false.
			this.finalAccumulatedExtraChips = Math.Min(initialAccumulatedExtraChips + this.battleModel.PokerModel.ChipCount, chipsRequiredForMastery);
		}

		/// <summary>
		/// Reads PokerModel live, so the result reflects the chip count at the moment of the call.
		/// </summary>
		public bool PlayerHasExtraChips()
		{
			return this.battleModel.PokerModel.ChipCount > 0;
		}

		public bool ShouldGrantReward()
		{
			return this.finalAccumulatedExtraChips >= this.chipsRequiredForMastery;
		}

		#endregion

		#region public properties

		public int InitialAccumulatedExtraChips
		{ 
			get { return this.initialAccumulatedExtraChips; } 
		}

		public int FinalAccumulatedExtraChips
		{ 
			get { return this.finalAccumulatedExtraChips; }
		}

		// Holds the amount to be displayed while user is playing the mission
		public int CurrentAccumulatedExtraChips
		{
			get { return this.currentAccumulatedExtraChips; }
		}
		
		// Holds the amount of extra chips required in a mission to receive a reward
		public int ChipsRequiredForMastery
		{
			get { return this.chipsRequiredForMastery; }
		}

		// Holds the amount of extra chips required in a mission to receive a reward as a string
		public string ChipsRequiredForMasteryString
		{
			get { return this.chipsRequiredForMasteryString; }
		}

		// Holds the amount of extra chips gained in a mission
		public int ExtraChipsCount
		{
			get 
			{
				return battleModel.PokerModel.ChipCount;
			}
		}
		
		public RewardTypes RewardType
		{ 
			get { return this.rewardType; } 
		}

		public string UnitRewardId
		{ 
			get { return this.unitRewardId; }
		}

		public int UnitRewardLevel
		{
			get { return this.unitRewardLevel; }
		}

		public int RewardQuantity
		{
			get { return this.rewardQuantity; }
		}

		/// <summary>
		/// Built fresh on each read from the live chip count. ChipDelta is this battle's chips
		/// capped at the required total, not the gap left to mastery: with 60 chips won and 50
		/// required it is 50, even if the player had 45 stored.
		/// </summary>
		public ChipMasteryRewardData ChipMasteryReward
		{
			get
			{
				return new ChipMasteryRewardData()
				{
					ChipDelta = Math.Min(battleModel.PokerModel.ChipCount, this.chipsRequiredForMastery),
					RequiredChips = this.chipsRequiredForMastery,
					RewardType = this.rewardType,
					RewardQuantity = this.rewardQuantity,
					UnitRewardId = this.unitRewardId,
					UnitRewardLevel = this.unitRewardLevel
				};
			}
		}

		#endregion

		#region model for bi/design log data

		/// <summary>
		/// Plain data snapshot with public fields and no behaviour.
		/// </summary>
		public class ChipMasteryRewardData
		{
			public int ChipDelta;
			public int RequiredChips;
			public RewardTypes RewardType;
			public int RewardQuantity;
			public string UnitRewardId;
			public int UnitRewardLevel;
		}

		#endregion

	}
}
