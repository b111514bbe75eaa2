/*
 * Collects everything a battle earns and tallies: XP, coins, the various currencies, dropped and
 * captured units, and counters such as waves and enemies defeated. BattleModel adds to it as the
 * battle runs. Once the server has validated the result, OverrideValidData replaces the
 * client-side XP, coins and social currency with the server's figures, then adds the captured
 * units and any valid chip mastery reward. Captured units are written into the player's inventory
 * as they are recorded, and setting NumStraights can complete an achievement.
 */
using System;
using System.Collections.Generic;
using Core;
using Poker.Client;
using Poker.Client.API;
using BattleResult = Poker.Client.API.BattleAPI.BattleResult;
using Poker.Shared.Managers;
using UnityEngine;

namespace Poker.Shared.DataModel
{
    public class BattleResultVO
    {
        public MissionSetDef MissionSetDef;
        public MissionDef MissionDef;
        public BattleInfo BattleInfo;
        public bool WonBattle;
        public bool QuitBattle;
        private int xpEarned;
        private int coinsEarned;
        private int pveEnergyEarned;
        private int pvpEnergyEarned;
        private List<DropUnitVO> droppedUnitVOs;
        /// <summary>
        /// Created with the object rather than in Init, so captured units survive a second Init
        /// call.
        /// </summary>
        private CapturedUnitVOList capturedUnitVOList = new CapturedUnitVOList();
        private int premiumCurrencyEarned;
        private int socialCurrencyEarned;
        private int pvpCurrencyEarned;
        private int pvpEventPointsEarned;
        private int inventoryCapacityIncreaseEarned;
        private int wavesDefeated;
        private int enemiesDefeated;
        private int numStraights;
        private int numFaceCardsPlayed;
        public bool Autoplayed;
        public int PreviousAutoplayWinPercentage;
        public int NewAutoplayWinPercentage;
        public bool MissionSetFirstComplete;
        /// <summary>
        /// IsChipMasteryChipDataValid sets this to true when chip data passes, and no method of
        /// this class sets it back to false.
        /// </summary>
        public bool ChipMasteryChipDataValid = false;
        public ChipMasteryModel.ChipMasteryRewardData ChipMasteryReward = null;

        public BattleResultVO()
        {
        }

        /// <summary>
        /// Init must run before AddDroppedUnit, since the dropped-unit list is only created here.
        /// </summary>
        public void Init(MissionSetDef missionSetDef, MissionDef missionDef, bool isPvP = false)
        {
            this.MissionSetDef = missionSetDef;
            this.MissionDef = missionDef;
            this.WonBattle = false;
            this.coinsEarned = 0;
            this.pveEnergyEarned = 0;
            this.pvpEnergyEarned = 0;
            this.droppedUnitVOs = new List<DropUnitVO>();
            this.premiumCurrencyEarned = 0;
            this.socialCurrencyEarned = 0;
            this.pvpCurrencyEarned = 0;
            this.inventoryCapacityIncreaseEarned = 0;
            this.wavesDefeated = 0;
            this.enemiesDefeated = 0;
        }

        public void OverrideValidData(BattleResult validatedBattleResult)
        {
            //Overrides the relevant data with server-side data after a battle result has been sent
            xpEarned = validatedBattleResult.XPEarned;
            coinsEarned = validatedBattleResult.CoinsEarned;
            socialCurrencyEarned = validatedBattleResult.SocialCurrencyEarned;
            // Each captured unit from the server is added to the inventory and to the captured
            // list through AddCapturedUnit.
            for (int i = 0; i < validatedBattleResult.CapturedUnits.Count; i++)
            {
                var capturedUnit = validatedBattleResult.CapturedUnits[i];
                AddCapturedUnit(capturedUnit);    
            }
            // A reward counts only when its data passes validation and the server marks it as
            // granted; its quantity then goes to the counter for its type. Example: a SoftCurrency
            // reward of 200 on top of server coins of 1500 leaves CoinsEarned at 1700.
            if (IsChipMasteryRewardDataValid(validatedBattleResult.ChipMasteryReward) && validatedBattleResult.ChipMasteryReward.RewardGranted)
            {
                switch (validatedBattleResult.ChipMasteryReward.RewardType)
                {
                    case ChipMasteryModel.RewardTypes.PremiumCurrency:
                        premiumCurrencyEarned += validatedBattleResult.ChipMasteryReward.RewardQuantity;
                        break;
                    case ChipMasteryModel.RewardTypes.SoftCurrency:
                        this.coinsEarned += validatedBattleResult.ChipMasteryReward.RewardQuantity;
                        break;
                    case ChipMasteryModel.RewardTypes.SocialCurrency:
                        socialCurrencyEarned += validatedBattleResult.ChipMasteryReward.RewardQuantity;
                        break;
                    case ChipMasteryModel.RewardTypes.PvPCurrency:
                        pvpCurrencyEarned += validatedBattleResult.ChipMasteryReward.RewardQuantity;
                        break;
                    case ChipMasteryModel.RewardTypes.PvEEnergy:
                        pveEnergyEarned += validatedBattleResult.ChipMasteryReward.RewardQuantity;
                        break;
                    case ChipMasteryModel.RewardTypes.PvPEnergy:
                        pvpEnergyEarned += validatedBattleResult.ChipMasteryReward.RewardQuantity;
                        break;
                    case ChipMasteryModel.RewardTypes.InventoryCapacity:
                        inventoryCapacityIncreaseEarned += validatedBattleResult.ChipMasteryReward.RewardQuantity;
                        break;
                    case ChipMasteryModel.RewardTypes.Unit:
                        // A Unit reward becomes a captured unit and takes the same inventory path
                        // as units captured in battle.
                        var capturedUnit = new BattleResult.BattleResultCapturedUnit(validatedBattleResult.ChipMasteryReward.UnitRewardPlayerId, validatedBattleResult.ChipMasteryReward.UnitRewardId, validatedBattleResult.ChipMasteryReward.UnitRewardLevel, true);
                        AddCapturedUnit(capturedUnit);

                        break;
                    default:
                        // Validation rejects undefined types, so only a defined reward type
                        // without a case above can reach here.
                        Core.Logger.LogWarning("Invalid Chip Mastery reward type: " + validatedBattleResult.ChipMasteryReward.RewardType.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Rejects the data when it is null, or when chip delta, required chips or quantity are NaN
        /// or not positive. It also rejects a type that is not a defined RewardTypes value. A Unit
        /// reward additionally needs a known unit definition, a non-empty player unit id and a
        /// level of at least 1.
        /// </summary>
        private bool IsChipMasteryRewardDataValid(BattleResult.ChipMasteryRewardData chipMasteryRewardData)
        {
            if (chipMasteryRewardData == null)
            {
                return false;
            }
            if (double.IsNaN(chipMasteryRewardData.ChipDelta) || chipMasteryRewardData.ChipDelta <= 0)
            {
                return false;
            }
            if (double.IsNaN(chipMasteryRewardData.RequiredChips) || chipMasteryRewardData.RequiredChips <= 0)
            {
                return false;
            }
            if (!Enum.IsDefined(typeof(ChipMasteryModel.RewardTypes), chipMasteryRewardData.RewardType))
            {
                return false;
            }
            if (double.IsNaN(chipMasteryRewardData.RewardQuantity) || chipMasteryRewardData.RewardQuantity <= 0)
            {
                return false;
            }
            if (chipMasteryRewardData.RewardType == ChipMasteryModel.RewardTypes.Unit)
            {
                if (UnitManager.GetPlayerUnitDef(chipMasteryRewardData.UnitRewardId) == null 
                    || string.IsNullOrEmpty(chipMasteryRewardData.UnitRewardPlayerId) 
                    || double.IsNaN(chipMasteryRewardData.UnitRewardLevel) 
                    || chipMasteryRewardData.UnitRewardLevel < 1)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Checks only null, ChipDelta and RequiredChips, so it can pass for data that
        /// IsChipMasteryRewardDataValid rejects on its reward fields. On success it also sets
        /// ChipMasteryChipDataValid.
        /// </summary>
        public bool IsChipMasteryChipDataValid(BattleResult.ChipMasteryRewardData chipMasteryRewardData)
        {
            if (chipMasteryRewardData == null)
            {
                return false;
            }
            if (double.IsNaN(chipMasteryRewardData.ChipDelta) || chipMasteryRewardData.ChipDelta <= 0)
            {
                return false;
            }
            if (double.IsNaN(chipMasteryRewardData.RequiredChips) || chipMasteryRewardData.RequiredChips <= 0)
            {
                return false;
            }
            ChipMasteryChipDataValid = true;
            return true;
        }

        private void AddCapturedUnit(BattleResult.BattleResultCapturedUnit capturedUnit)
        {
            // Newness is read before AddUnit puts the unit in the inventory, so the flag reflects
            // the collection as it was before this capture.
            var isNew = !PlayerModel.Instance.Inventory.UnitHistoryVO.UnitHasBeenCollected(capturedUnit.UnitId);
            PlayerModel.Instance.Inventory.AddUnit(capturedUnit.UnitId, capturedUnit.PlayerUnitId);
            var unit = PlayerModel.Instance.Inventory.GetUnit(capturedUnit.PlayerUnitId);
            // The unit is fetched back by its player unit id so the captured level is applied to
            // the stored instance.
            unit.SetLevel(capturedUnit.Level);
            CapturedUnits.Add(new CapturedUnitVOList.CapturedUnitVO(capturedUnit.PlayerUnitId, isNew, capturedUnit.ChipMasteryReward));
        }

        public bool IsNewUnit(PlayerUnitVO playerUnitVO)
        {
            // Returns the first-capture flag of the first captured entry with a matching id, and
            // false for a unit not captured in this battle.
            foreach (var unitVO in capturedUnitVOList.Units)
            {
                if (unitVO.PlayerUnitId == playerUnitVO.Id)
                {
                    return unitVO.FirstCapture;
                }
            }
            return false;
        }

        public void AddXP(int xpDelta)
        {
            this.xpEarned += xpDelta * 10;
        }

        public void AddCoinsEarned(int coinDelta)
        {
            this.coinsEarned += coinDelta * 10;
        }

        public void AddDroppedUnit(DropUnitVO dropUnitVO)
        {
            this.droppedUnitVOs.Add(dropUnitVO);
        }

        public void AddSocialCurrency(int socialCurrencyDelta)
        {
            socialCurrencyEarned += socialCurrencyDelta * 50;
        }

        public void AddPvPCurrency(int pvpCurrencyDelta)
        {
            pvpCurrencyEarned += pvpCurrencyDelta * 50;
        }

        public void AddWavesDefeated(int waves)
        {
            wavesDefeated += waves;
        }

        public void AddEnemiesDefeated(int enemies)
        {
            enemiesDefeated += enemies;
        }

        public int PvpEventPointsEarned
        {
            get { return this.pvpEventPointsEarned; }
            set { this.pvpEventPointsEarned = value; }
        }

        public int XpEarned
        {
            get { return this.xpEarned; }
        }

        public int CoinsEarned
        {
            get { return this.coinsEarned; }
        }

        public List<DropUnitVO> DroppedUnitVOs
        {
            get { return this.droppedUnitVOs; }
        }

        public int PremiumCurrencyEarned
        {
            get { return this.premiumCurrencyEarned; }
        }

        public int SocialCurrencyEarned
        {
            get { return this.socialCurrencyEarned; }
        }

        public int PvPCurrencyEarned
        {
            get { return this.pvpCurrencyEarned; }
        }

        public int InventoryCapacityIncreaseEarned
        {
            get { return this.inventoryCapacityIncreaseEarned; }
        }

        public int WavesDefeated
        {
            get { return this.wavesDefeated; }
        }

        public int EnemiesDefeated
        {
            get { return this.enemiesDefeated; }
        }

        public List<CapturedUnitVOList.CapturedUnitVO> CapturedUnits
        {
            get { return capturedUnitVOList.Units; }
        }

        /// <summary>
        /// Replaces XP, coins and PvP currency outright instead of adding to them.
        /// </summary>
        public void PvPOverride(int xpEarned, int coinsEarned, int pvpCurrencyEarned)
        {
            this.xpEarned = xpEarned;
            this.coinsEarned = coinsEarned;
            this.pvpCurrencyEarned = pvpCurrencyEarned;
        }

        public int NumStraights
        {
            get { return this.numStraights; }
            // Every assignment of 5 or more marks the achievement again; the count is taken as
            // given, not incremented here.
            set
            {
                this.numStraights = value;
                if (this.numStraights >= 5)
                {
                    AchievementManager.MarkAchievementComplete("five_straights_one_mission");
                }
            }
        }

        public int NumFaceCardsPlayed
        {
            get { return this.numFaceCardsPlayed; }
            set
            {
                this.numFaceCardsPlayed = value;
            }
        }
    }
}
