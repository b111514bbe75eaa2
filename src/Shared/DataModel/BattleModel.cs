/*
 * Runs the rules of one battle. Init builds the battlefield, the player's company, the poker model
 * and the chip mastery model in that order, then creates the result record. It flags enemies that
 * are tough relative to the player and finally fires InitializedEvent. Each turn, the player's
 * cards become attack actions that record HP changes on their targets, and enemies whose attack
 * counter has run down strike back. Dead enemies are turned into responses, and their drops are
 * added to the result. The static fields are global switches that scale damage or force crits and
 * invincibility for every battle.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;
using Poker.Client.API;
using Poker.Shared.Managers;
using Random = UnityEngine.Random;

namespace Poker.Shared.DataModel
{
    public class BattleModel
    {
        public const string LOG_CATEGORY = "Battle Model";

        private PokerModel pokerModel;
        private BattlefieldModel battlefieldModel;
        private PlayerCompanyBattleModel playerCompanyModel;
        private ChipMasteryModel chipMasteryModel;
        public MissionVO MissionVO;
        private BattleResultVO battleResultVO;
        public static int BattleMultiplier = 1;
        public static int EnemyBattleMultiplier = 1;
        public static bool PermaCriticalHit = false;
        public static bool Invincible = false;

        public event System.Action InitializedEvent;

        public BattleModel()
        {
        }

        public void Init(BattleInfo battleInfo, MissionVO missionVO)
        {
            this.MissionVO = missionVO;

            this.battlefieldModel = new BattlefieldModel(missionVO);
            this.battlefieldModel.Init();

            // The company model is built from the player's active company and must exist before
            // the poker model, which is initialised from it.
            this.playerCompanyModel = new PlayerCompanyBattleModel(PlayerModel.Instance.ActiveCompanyVO);
            this.playerCompanyModel.Init(battleInfo);

            this.pokerModel = new PokerModel();
            this.pokerModel.Init(this.playerCompanyModel);

            this.chipMasteryModel = new ChipMasteryModel();
            // ChipMasteryModel.Init receives this model, so it runs after the battlefield, company
            // and poker models are in place.
            this.chipMasteryModel.Init(this);

            MissionSetDef missionSetDef = MissionManager.FindMissionSetDef(missionVO.MissionDef.MissionSetId);
            this.battleResultVO = new BattleResultVO();
            this.battleResultVO.Init(missionSetDef, missionVO.MissionDef, battleInfo.IsPvP);
            this.battleResultVO.BattleInfo = battleInfo;
            // The battle can run without an ally, and an ally used within its cooldown adds an
            // award of zero.
            if (battleInfo.AlliedCommander != null)
            {
                this.battleResultVO.AddSocialCurrency(battleInfo.AlliedCommander.CurrencyAward);
            }

            float enemyAtkTostatusHpThreshold = GameSettings.GetFloat("Battle", "EnemyAtkToPlayerHpThreshold", 0.9f);
            float enemyDefToPlayerAtkThreshold = GameSettings.GetFloat("Battle", "EnemyDefToPlayerAtkThreshold", 0.9f);
            float playerHp = playerCompanyModel.MaxHP;
            float playerAverageAtk = playerCompanyModel.BattleStats.GetValue("AVG_ATK", 0f);
            foreach (EnemyUnitModel unit in this.battlefieldModel.AllEnemyUnits)
            {
                float unitAtk = unit.ATK;
                float unitDef = unit.DEF;
                // With the defaults, an enemy is tough when its ATK exceeds 90% of the player's
                // max HP or its DEF exceeds 90% of the player's average ATK. Example: player HP
                // 1000 and enemy ATK 950 gives 0.95 > 0.9. An average ATK of 0 makes the division
                // infinite, so any positive DEF marks the enemy tough.
                if ((unitAtk > 0 && unitAtk / playerHp > enemyAtkTostatusHpThreshold) ||
                    (unitDef > 0 && unitDef / playerAverageAtk > enemyDefToPlayerAtkThreshold))
                {
                    unit.Tough = true;
                }
            }

            InitializationComplete();
        }

        private void InitializationComplete()
        {
            // Handlers are cleared after firing, so subscribers run once per Init, and a later
            // Init fires only newly added handlers.
            if (InitializedEvent != null)
            {
                InitializedEvent();
                InitializedEvent = null;
            }
        }

        public List<BattlefieldAction> ConstructPlayerBattlefieldActions(CardModel.List cardModels)
        {
            var battlefieldActions = new List<BattlefieldAction>();

            // Cards with no unit or no target produce no action and are left out of the list.
            foreach (var cardModel in cardModels)
            {
                BattlefieldAction battlefieldAction = ConstructPlayerBattlefieldAction(cardModel);
                if (battlefieldAction != null)
                {
                    battlefieldActions.Add(battlefieldAction);
                }
            }

            foreach (var battlefieldAction in battlefieldActions)
            {
                if (!(battlefieldAction is PlayerAttackAction))
                {
                    continue;
                }
                var playerAttackAction = battlefieldAction as PlayerAttackAction;
                foreach (var enemyUnitModel in playerAttackAction.EnemyUnitModels)
                {
                    enemyUnitModel.HP.RecordDelta(this, playerAttackAction.GetFinalHPDelta(enemyUnitModel));
                }
            }

            return battlefieldActions;
        }

        private BattlefieldAction ConstructPlayerBattlefieldAction(CardModel cardModel)
        {
            //if card is empty, there's no unit to act
            if (cardModel.PlayerUnitBattleModel.PlayerUnitVO.IsEmpty)
            {
                return null;
            }

            string unitActionType = cardModel.PlayerUnitBattleModel.CurrentUnitActionType;
            // GetTarget is called once per card; a null target is logged and yields no action.
            EnemyUnitModel enemyUnitModel = battlefieldModel.GetTarget();

            if (enemyUnitModel == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "No unit to attack for single attack");
                return null;
            }

            var playerAttackAction = new PlayerAttackAction(cardModel, new List<EnemyUnitModel>() { enemyUnitModel }, BattleMultiplier, unitActionType);

            foreach (var enemyUnitModel2 in playerAttackAction.EnemyUnitModels)
            {
                // Damage is recorded on each target as a negative HP delta, with this model passed
                // as the source.
                enemyUnitModel2.HP.RecordDelta(this, -playerAttackAction.GetFinalHPDelta(enemyUnitModel2));
            }

            return playerAttackAction;
        }

        public List<BattlefieldAction> GetEnemyActions()
        {
            var enemyActions = new List<BattlefieldAction>();

            foreach (var enemyUnitModel in battlefieldModel.EnemyUnits)
            {
                // Only enemies whose attack counter has reached 0 attack this turn. Their rounded
                // ATK becomes the base damage, which EnemyAttackAction reduces by the company's
                // defence and damage modifiers.
                if (enemyUnitModel.VO.CurrentAttackCounter != 0)
                {
                    continue;
                }
                int adjustedDelta = Mathf.RoundToInt(enemyUnitModel.ATK);

                enemyActions.Add(new EnemyAttackAction(enemyUnitModel, adjustedDelta, playerCompanyModel.Defense, Invincible, EnemyBattleMultiplier, playerCompanyModel.DamageMods));
            }

            return enemyActions;
        }

        public List<EnemyKilledResponse> GetKilledEnemyActions()
        {
            var killedEnemyModels = new List<EnemyUnitModel>();
            // Dead enemies are gathered first so ProcessDeadUnit runs after the loop over
            // EnemyUnits has finished, not during it.
            foreach (var enemyUnitModel in battlefieldModel.EnemyUnits)
            {
                if (enemyUnitModel.IsDead)
                {
                    killedEnemyModels.Add(enemyUnitModel);
                }
            }

            var killedEnemyActions = new List<EnemyKilledResponse>();
            foreach (var killedEnemyModel in killedEnemyModels)
            {
                if (killedEnemyModel.VO.DropUnitVO != null)
                {
                    this.battleResultVO.AddDroppedUnit(killedEnemyModel.VO.DropUnitVO);
                }
                killedEnemyActions.Add(new EnemyKilledResponse(killedEnemyModel));
                this.battlefieldModel.ProcessDeadUnit(killedEnemyModel);
            }
            // Chips drop only once per wave: after ChipsDroppedThisWave is set, later kills in the
            // wave drop none. Random.Range with int bounds excludes the upper bound, so the index
            // always falls within the list.
            if (!battlefieldModel.ChipsDroppedThisWave && killedEnemyModels.Count > 0)
            {
                //if no chips have dropped, one of the defeated enemies will drop them
                killedEnemyModels[Random.Range(0, killedEnemyModels.Count)].VO.ChipDrop =
                    GameSettings.GetInt("Battlefield", "chip_drop_quantity", 50);
                battlefieldModel.ChipsDroppedThisWave = true;
            }

            return killedEnemyActions;
        }

        #region Properties
        public PokerModel PokerModel
        {
            get { return this.pokerModel; }
        }

        public BattlefieldModel BattlefieldModel
        {
            get { return this.battlefieldModel; }
        }

        public PlayerCompanyBattleModel PlayerCompanyBattleModel
        {
            get { return this.playerCompanyModel; }
        }

        public ChipMasteryModel ChipMasteryModel
        {
            get { return this.chipMasteryModel; }
        }

        public BattleResultVO BattleResultVO
        {
            get { return this.battleResultVO; }
        }
        #endregion
    }
}
