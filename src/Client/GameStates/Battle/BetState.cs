/*
 * Waits for the player to bet and press Deal. On entry it enables targeting, shows the bet panel
 * and, when chips are held, the chip stack, and starts interaction tracking. Deal stops tracking,
 * hides the chip stack if nothing was bet and completes the state. On exit it detaches Deal, hides
 * the bet panel and shows the boost buttons.
 */
using System.Collections;
using UnityEngine;

namespace Poker.Client.GameStates.Battle
{
    public class BetState : BaseBattleState
    {
        public BetState (BattleController targetObject, Hashtable stateData = null) : base(targetObject, stateData)
        {
        }

        public override void OnEnter (string lastStateName, Hashtable lastStateData, Core.StateMachine<BattleController> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

            TargetObject.BattlefieldView.TargetingActive = true;

            TargetObject.BattleUI.BetPanel.Deal += OnDeal;
            TargetObject.BattleUI.BetPanel.gameObject.SetActive(true);
            TargetObject.BattleUI.BetPanel.Show();

            // The chip stack is only shown when the player has chips to bet.
            if (TargetObject.BattleModel.PokerModel.ChipCount > 0)
                TargetObject.BattleUI.BetChipStack.Show(true);

            //Start tracking our quest progress for "interact" type quests.
            BattleController.Instance.TrackMissionInteractiveDuration = true;
        }

        private void OnDeal ()
        {
            //Stop tracking our quest progress for "interact" type quests.
            BattleController.Instance.TrackMissionInteractiveDuration = false;

            if (TargetObject.BattleModel.PokerModel.CurrentBet == 0)
                TargetObject.BattleUI.BetChipStack.Hide(true);

            Complete();
        }

        private void OnCurrentBetChanged(int currentBet)
        {
        }

        public override void OnExit ()
        {
            TargetObject.BattleUI.BetPanel.Deal -= OnDeal;

            TargetObject.BattleUI.BetPanel.Hide(true);
            TargetObject.BattleUI.BoostPanel.ShowBoostButtons();

            base.OnExit();
        }
    }
}
