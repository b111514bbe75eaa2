/*
 * Lets the player spend a charge boost to push one card's progressive skill forward by one step.
 * OnEnter requires a ChargeBoost under "boost" in the state data, opens a popup showing the
 * boost's cancel text, and routes single-card selection here while normal tapping and selection
 * are off. A valid pick raises the card's count, confirms the boost and completes the state, and
 * cancelling completes it without using the boost. OnExit re-enables selection, tapping and
 * boosts.
 */
using System.Collections;
using System.Collections.Generic;

using Core;

using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Client.Audio;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
    public class ChargeBoostState : BaseBattleState
    {
        private Boost boost;
        private BoostPopupState boostPopupState;

        public ChargeBoostState(BattleController targetObject, Hashtable stateData) : base(targetObject, stateData)
        {
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

            AssertStateData(new List<StateDataValidator>() 
            { 
                new StateDataValidator("boost", typeof(ChargeBoost))
            } );

            this.boost = stateData["boost"] as ChargeBoost;

            Hashtable childStateData = new Hashtable();
            childStateData.Add("text", Localization.Get(this.boost.BoostDef.CancelDialogStringId));
            childStateData.Add("onBtnClick", new BasePopupState.PopupStateCallbackDelegate(OnCancelButtonClick));

            this.boostPopupState = new BoostPopupState(OverlayUI.Instance, childStateData);
            OverlayUI.Instance.PopupStateMachine.PushState(this.boostPopupState);

            TargetObject.PokerView.EnableCardTap(false, false, false);
            TargetObject.PokerView.EnableCardSelection(false);
            TargetObject.PokerView.SetSingleCardSelectCallback(OnSelectSingleCard);
        }

        private void OnSelectSingleCard(CardView cardView, bool cardInHand)
        {
            // A card outside the hand is only accepted while it is more than one step from max,
            // and a hand card only if not already maxed. Rejected picks keep the callback, so the
            // player can choose again.
            if (cardInHand == false && cardView.CardModel.IsProgressiveSkillMoreThanOneAwayFromMaxed == false)
                return;

            if ( cardInHand == true && cardView.CardModel.IsProgressiveSkillMaxed == true )
                return;


            // The callback is cleared before the increment, so a second tap cannot charge again.
            TargetObject.PokerView.SetSingleCardSelectCallback(null);

            cardView.CardModel.IncProgressiveCount();

            AudioManager.PlayAudio("ID_POWERUP_3");
			
			// 'Use' the boost
			BoostManager.ConfirmUseCancelableBoost( this.boost );

            this.boostPopupState.Complete();
            OverlayUI.EnableGraphicRaycasters(true);


            Complete();
        }

        public void OnCancelButtonClick(BasePopupState popupState)
        {
            TargetObject.PokerView.SetSingleCardSelectCallback(null);

            // Cancelling clears the callback and completes the state after a 0.1 s delay.
            DelayedCallController.DelayCall(0.1f, Complete);
        }

        public override void OnExit()
        {
            TargetObject.PokerView.EnableCardSelection(true);

            // Boosts are enabled globally again whichever way the state ended.
            Poker.Shared.Managers.BoostManager.BoostsEnabled = true;

            TargetObject.PokerView.EnableCardTap(true, true, false);

            base.OnExit();
        }

    }
}
