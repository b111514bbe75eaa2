/*
 * Builds the battle-time state of one player company. The constructor only stores the company VO,
 * and Init must run before any stat property is read, because those properties look up keys that
 * Init adds to battleStats. Init fills deck slots 0–12 from the company's units and slot 13 from
 * the allied commander when there is one. It adds the commander's defense, HP and recovery to the
 * company's values, averages attack over all slots, and sets up bounded HP along with coin and XP
 * bonus percentages. CurrentHP writes back into the same container, clamped to its bounds.
 */
using UnityEngine;
using System.Collections.Generic;
using Poker.Shared.DataModel;

namespace Poker.Shared.DataModel
{
    public class PlayerCompanyBattleModel
    {
        public delegate void ValueChangedDelegate(int value);

        private PlayerCompanyVO playerCompanyVO;
        private BattleStatContainer battleStats = new BattleStatContainer();
        /// <summary>
        /// Starts at 1 and is changed only through the DesperateBuyCounter property.
        /// </summary>
        private int desperateBuyCounter = 1;
        private List<DamageMod> damageMods = new List<DamageMod>();

        // Data structure for all the PlayerBattleUnitModels needed for combat.
        // This includes the leader card.
        private PlayerBattleUnitModel[] battleDeck = new PlayerBattleUnitModel[14];

        // Constructors:
        public PlayerCompanyBattleModel(PlayerCompanyVO playerCompanyVO)
        {
            this.playerCompanyVO = playerCompanyVO;
        }

        // Methods:
        public void Init(BattleInfo battleInfo)
        {
            // Initialize the BattleDeck.
            for (int i = 0; i < 13; i++)
            {
                // Slots whose GetUnit result is null stay null, and later loops skip them.
                PlayerUnitVO unitVO = playerCompanyVO.GetUnit(i);

                if (unitVO == null)
                {
                    continue;
                }

                PlayerBattleUnitModel playerBattleUnitModel = new PlayerBattleUnitModel(unitVO);
                this.battleDeck[i] = playerBattleUnitModel;
            }

            // Check to see if we have the mercenary commander and get its bonus stats.
            int mercDefBonus = 0;
            int mercHPBonus = 0;
            int mercRecoveryBonus = 0;
            // Reused below as the sum of attack over every deck unit, commander included, and not
            // just as a commander bonus.
            int mercAvgAttackBonus = 0;

            if (battleInfo.AlliedCommander != null)
            {
                // The commander's VO is cloned and given its own battle stat container before it
                // is wrapped in slot 13.
                PlayerUnitVO playerUnitVO = battleInfo.AlliedCommander.PlayerUnitVO.Clone();
                playerUnitVO.CreateBattleStatContainer();

                PlayerBattleUnitModel playerBattleUnitModel = new PlayerBattleUnitModel(playerUnitVO);
                this.battleDeck[13] = playerBattleUnitModel;

                // These bonuses stay 0 when there is no allied commander.
                mercDefBonus = playerUnitVO.DefenseInt;
                mercHPBonus = playerUnitVO.HPInt;
                mercRecoveryBonus = playerUnitVO.RecoveryInt;
            }

            // All other Values
            this.battleStats.AddBattleStat("DEF", (float)(playerCompanyVO.Defense + mercDefBonus), 0f);
            this.battleStats.AddBattleStat("RCV", (float)(playerCompanyVO.Recovery + mercRecoveryBonus), 0f);

            foreach(PlayerBattleUnitModel battleUnitModel in this.battleDeck)
            {
                if (battleUnitModel == null)
                {
                    continue;
                }

                mercAvgAttackBonus += battleUnitModel.PlayerUnitVO.AttackInt;
            }

            // Integer division always divides by all 14 slots, empty ones included, e.g. 7 units
            // with 20 attack each give 140 / 14 = 10.
            this.battleStats.AddBattleStat("AVG_ATK", (mercAvgAttackBonus / this.battleDeck.Length), 0f);

            int maxHP = playerCompanyVO.HP + mercHPBonus;
            // HP starts full, with bounds of 0 to maxHP, which CurrentHP uses for clamping.
            BattleStat hpStat = this.battleStats.AddBattleStat("HP", maxHP, 0f);
            hpStat.MaxValue = maxHP;
            hpStat.MinValue = 0f;

            // Add coin stats.
            this.battleStats.AddBattleStat("COIN_ADD", 0f, 0f);

            this.battleStats.AddBattleStat("COIN_ADD_PERCENTAGE", 0f, 0f);

            // A multiplier of 0 or less adds nothing; otherwise 1.5 records a delta of 0.5, and
            // anything up to 1.0 records 0.
            if (battleInfo.CoinBonusMultiplier > 0f)
            {
                this.battleStats["COIN_ADD_PERCENTAGE"].RecordDelta(this, Mathf.Max((battleInfo.CoinBonusMultiplier - 1.0f), 0f));
            }

            // Add XP stat.
            this.battleStats.AddBattleStat("XP_ADD_PERCENTAGE", 0f, 0f);

            // Works like the coin bonus: a multiplier of 1.25 records a delta of 0.25.
            if (battleInfo.XPYieldBonusMultiplier > 0.0f)
            {
                this.battleStats["XP_ADD_PERCENTAGE"].RecordDelta(this, Mathf.Max((battleInfo.XPYieldBonusMultiplier - 1.0f), 0f));
            }
        }

        // Properties:

        public int Defense
        {
            get
            {
                return (int)battleStats["DEF"].Value;
            }
        }

        public int Recovery
        {
            get
            {
                return (int)battleStats["RCV"].Value;
            }
        }

        public int CurrentHP
        {
            get
            {
                return (int)battleStats["HP"].Value;
            }

            set
            {
                // The value is clamped to 0..MaxHP before it is recorded, e.g. 150 with a max of
                // 120 stores 120, and -5 stores 0.
                battleStats["HP"].RecordValue(this, Mathf.Clamp(value, 0, this.MaxHP));
            }
        }

        public int MaxHP
        {
            get
            {
                // Rounds the float maximum up, so 120.2 reports as 121.
                return Mathf.CeilToInt(battleStats["HP"].MaxValue);
            }
        }

        public PlayerBattleUnitModel GetPlayerBattleUnitModel(FaceValues faceValue)
        {
            // The enum's numeric value is used directly as the slot index; it must fall within
            // 0–13, and empty slots return null.
            return battleDeck[(int)faceValue];
        }

        public PlayerCompanyVO PlayerCompanyVO
        {
            get
            {
                return playerCompanyVO;
            }
        }

        public BattleStatContainer BattleStats
        {
            get
            {
                return battleStats;
            }
        }

        public int DesperateBuyCounter
        {
            get
            {
                return desperateBuyCounter;
            }

            set
            {
                desperateBuyCounter = value;
            }
        }

        public List<DamageMod> DamageMods
        {
            get
            {
                return damageMods;
            }
        }
    }
}
