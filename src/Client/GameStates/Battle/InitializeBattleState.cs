/*
 * Builds a fresh battle model from the battleInfo and missionVO passed in state data. Once the
 * model reports it is initialized, it creates the battlefield and poker views. Boost history is
 * cleared and boosts stay disabled until card selection turns them on. Chips are zeroed when the
 * betting requirement is not met. The battle-start event and battle music fire during OnEnter,
 * while the views, controller initialization and completion wait for the model's InitializedEvent.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using GameSparks.Core;
using Poker.Client.Audio;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.Test;
using Poker.Client.UI;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;

namespace Poker.Client.GameStates.Battle
{
    public class InitializeBattleState : BaseBattleState
    {
        public InitializeBattleState (BattleController targetObject, Hashtable stateData) : base (targetObject, stateData)
        {
        }
        
        
        public override void OnEnter (string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine)
        {
            base.OnEnter (lastStateName, lastStateData, stateMachine);
            
            AssertStateData (new List<StateDataValidator> {
                                 new StateDataValidator ("battleInfo", typeof(BattleInfo)),
                                 new StateDataValidator ("missionVO", typeof(MissionVO)),
            });

            BoostManager.ClearBoostHistory ();
            TargetObject.BattleUI.BoostPanel.ResetBoostCostLabels ();
            TargetObject.BattleModel = new BattleModel ();
            // The handler is attached before Init so an event raised inside Init still reaches it.
            // The handler detaches itself so a later raise cannot build the views twice.
            TargetObject.BattleModel.InitializedEvent += OnModelInitialized;
            TargetObject.BattleModel.Init (stateData ["battleInfo"] as BattleInfo, stateData ["missionVO"] as MissionVO);

            if (!PlayerRequirementManager.CheckRequirement ("enable_betting", false))
            {
                TargetObject.BattleModel.PokerModel.ChipCount = 0;
            }

            BoostManager.BoostsEnabled = false;

            BattleEvents.Instance.Raise (BattleEvents.Events.BattleStarted, null);

            AudioManager.PlayMusic ("ID_BATTLE_MUSIC", AudioManager.MusicTransition.CROSSFADE);
        }


        private void OnModelInitialized ()
        {
            TargetObject.BattleModel.InitializedEvent -= OnModelInitialized;

            TargetObject.BattlefieldView = ObjectManager.Instantiate ("Battle/BattlefieldView").GetComponent<BattlefieldView> ();
            TargetObject.BattlefieldView.transform.parent = TargetObject.transform;
            TargetObject.BattlefieldView.Initialize (TargetObject);

            // The poker view can only be built after the model is ready, because it is initialized
            // with the model's poker and player company data. Its unit info events are routed to
            // the controller.
            TargetObject.PokerView = ObjectManager.Instantiate ("Battle/PokerView").GetComponent<PokerView> ();
            TargetObject.PokerView.transform.parent = TargetObject.transform;
            TargetObject.PokerView.Initialize (TargetObject.BattleModel.PokerModel, TargetObject.BattleModel.PlayerCompanyBattleModel);
            TargetObject.PokerView.ShowUnitInfoEvent += TargetObject.OnShowUnitInfo;
            TargetObject.PokerView.HideUnitInfoEvent += TargetObject.OnHideUnitInfo;

            TargetObject.Initialized ();

            Complete ();
        }

        public override void Complete()
        {
            base.Complete ();

            // Skills are notified of the BattleSetup trigger only after the base completion has
            // run.
            SkillManager.NotifyTriggerLocation (SkillDef.TriggerLocations.BattleSetup, new PropertyList ());
        }
    }
}
