/*
 * Lets the player spend a hold boost by tapping one card. On entry it pushes a cancel popup onto
 * the overlay popup stack and routes single-card selection to this state. Tapping a card holds it,
 * confirms the boost and closes the popup. The popup button only completes the state. Either way,
 * OnExit restores card selection and card tap and turns boosts back on.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client;
using Poker.Client.Audio;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
    ///////////////////////////////////////////////////////////////////////
    //
    // HoldBoostState 
    //
    ///////////////////////////////////////////////////////////////////////
	public class HoldBoostState : BaseBattleState 
	{
        private Boost boost;
        private BoostPopupState boostPopupState;

		public HoldBoostState(BattleController targetObject, Hashtable stateData) : base(targetObject, stateData)
		{ }
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, Core.StateMachine<BattleController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

            AssertStateData(new List<Core.State<BattleController>.StateDataValidator> {
                new Core.State<BattleController>.StateDataValidator("boost", typeof(HoldBoost))
            });

            // Stored as the base Boost type because it is only read for its cancel text and handed
            // back to BoostManager.
            boost = stateData["boost"] as HoldBoost;

            Hashtable popStateData = new Hashtable {
                {"text", Localization.Get(boost.BoostDef.CancelDialogStringId)},
                {"onBtnClick", new BasePopupState.PopupStateCallbackDelegate(OnCancelButtonClick)}
            };

            boostPopupState = new BoostPopupState(OverlayUI.Instance, popStateData);
            OverlayUI.Instance.PopupStateMachine.PushState(boostPopupState);
            
            // Card tap and selection are switched off so the only way to act on a card is the
            // single-select callback set below.
            TargetObject.PokerView.EnableCardTap(false, true, false);

            // Disable Card selection
            TargetObject.PokerView.EnableCardSelection(false);

            // temporarily re-enable single card select callback
            TargetObject.PokerView.SetSingleCardSelectCallback(OnSelectSingleCard);
		}

        void OnSelectSingleCard(CardView cardView, bool cardInHand)
        {
            // Cleared first so that a second tap cannot hold a second card with the same boost.
            TargetObject.PokerView.SetSingleCardSelectCallback(null);

            TargetObject.BattleModel.PokerModel.HoldCard(cardView.CardModel);
            cardView.EnableHold(true);
            TargetObject.PokerView.DisableCardDragDrop(cardView);
            AudioManager.PlayAudio("ID_CARDDROP_08");

            // The boost is confirmed through BoostManager only on this path, not when the cancel
            // button is used.
            BoostManager.ConfirmUseCancelableBoost(boost);
            boostPopupState.Complete();
            OverlayUI.EnableGraphicRaycasters(true);

            Complete();
        }
		
		public void OnCancelButtonClick(BasePopupState popupState)
		{
			TargetObject.PokerView.SetSingleCardSelectCallback(null);
            // The callback is cleared at once, so no card can be held during the 0.1 s wait before
            // the state completes.
            DelayedCallController.DelayCall(0.1f, Complete);
		}
		
		public override void OnExit () 
		{
            TargetObject.PokerView.EnableCardSelection(true);

            BoostManager.BoostsEnabled = true;
            TargetObject.PokerView.EnableCardTap(true, true, false);
            base.OnExit();
		}
	}
}
