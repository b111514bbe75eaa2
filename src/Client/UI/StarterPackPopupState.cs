/*
 * Offers the one-time starter pack bundle. The static TryShow shows the loading panel, starts the
 * payments session and, once the session reports completion, opens either this popup or an
 * unavailable notice. Inside the popup, a purchase passes the bundle to PurchasePremiumCurrencyAPI
 * with success, failure and cancel callbacks, and each of these hides the loading panel again.
 * Exiting by button or ESC is refused while that panel is shown, so the popup cannot close
 * mid-purchase.
 */
using UnityEngine;
using System.Collections;

using Core;

using Poker.Client.API;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.UI
{
	public class StarterPackPopupState : BasePopupState
	{
		private StarterPackPopup popup;
		
		private Bundle starterPackBundle;

		public StarterPackPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			
			starterPackBundle = ItemManager.FindBundle(PlayerModel.Instance.StarterPackId);
			
			popup = TargetObject.CreatePopup(StarterPackPopup.UniqueID) as StarterPackPopup;
			RegisterPopup(popup);
			popup.Initialize(starterPackBundle, OnPurchaseClicked, OnExitClicked);
			popup.Show();

            ESCKeyHandler.AddListener(OnExitClicked);
		}

        private void OnPurchaseClicked()
		{
			// Drops the ESC listener before the purchase starts, while the exit button still works
			// once the loading panel is hidden again.
			ESCKeyHandler.RemoveListener(OnExitClicked);
			
			OverlayUI.Instance.ShowSimpleLoadingPanel();
			
			PurchasePremiumCurrencyAPI.Instance.PurchasePremiumCurrency(starterPackBundle, OnHardCurrencyBuySuccess, OnHardCurrencyBuyFailure, OnHardCurrencyPurchaseCanceled);
		}
		
		private void OnHardCurrencyBuySuccess(JSONObject response)
		{
			OverlayUI.Instance.HideSimpleLoadingPanel();
			OverlayUI.Instance.ShowRewardPopup(Localization.Get("purchase_successful"), Localization.Get("gems_granted"), Localization.Get("check_inbox_for_bonus_items"), RewardPopup.RewardTypes.PremiumCurrency);
		}
		
		private void OnHardCurrencyBuyFailure(string response)
		{
			OverlayUI.Instance.HideSimpleLoadingPanel();
			string responseText = Localization.Get("purchase_failure");
			
			// Only the exact response timeout gets its own text; any other response keeps the
			// generic failure text.
			if (response == "timeout")
			{
				responseText = Localization.Get("purchase_failure_timeout");
			}
			
			TargetObject.PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(TargetObject, new Hashtable{{"text", responseText}, {"btnText", Localization.Get("ok")}}));
		}	
		
		private void OnHardCurrencyPurchaseCanceled()
		{
			OverlayUI.Instance.HideSimpleLoadingPanel();
		}
		
		private void OnExitClicked()
		{
			if (!popup.Active || OverlayUI.Instance.IsSimpleLoadingPanelShown())
				return;
			
			ESCKeyHandler.RemoveListener(OnExitClicked);
			
			Complete();
		}
		
		public static void TryShow()
		{
			OverlayUI.Instance.ShowSimpleLoadingPanel();
			
			PaymentsManager.StaticInit();
			// Subscribes before SessionInit is called, so a completion raised during that call is
			// still caught.
			PaymentsManager.SessionInitComplete += OnPaymentsInitialized;
			PaymentsManager.SessionInit();
		}
		
		private static void OnPaymentsInitialized()
		{
			// Unregister now that we've initialized
			PaymentsManager.SessionInitComplete -= OnPaymentsInitialized;

			ChangeState();
		}
		
		private static void ChangeState()
		{
			Bundle starterPackBundle = ItemManager.FindBundle(PlayerModel.Instance.StarterPackId);

			// Offers the pack only when its bundle exists and the activity log has no entry for
			// the bundle's Id, which makes it a one-time offer.
			if (starterPackBundle != null && !PlayerActivityLog.HasPerformedActivity(starterPackBundle.Id))
			{
				StarterPackPopupState starterState = new StarterPackPopupState(OverlayUI.Instance, null);
				
				// When the insufficient-funds popup is current, the starter pack replaces it
				// instead of stacking above it.
				if (OverlayUI.Instance.PopupStateMachine.CurrentState is InsufficientFundsPopupState)
				{
					OverlayUI.Instance.PopupStateMachine.ChangeState(starterState);
				}
				else
				{
					OverlayUI.Instance.PopupStateMachine.PushState(starterState);
				}
			}
			else
			{
				OverlayUI.Instance.PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(OverlayUI.Instance, new Hashtable{{"text", Localization.Get("purchase_unavailable")}, {"btnText", Localization.Get("ok")}}));
			}
			
			// The handler only removes itself again, so this subscription lasts for a single hide
			// of the loading panel.
			OverlayUI.Instance.LoadingPanelHidden += OnLoadingPanelHidden;
			OverlayUI.Instance.HideSimpleLoadingPanel();
		}
		
		private static void OnLoadingPanelHidden()
		{
			OverlayUI.Instance.LoadingPanelHidden -= OnLoadingPanelHidden;
		}
		
		protected override void OnPopupHidden(Popup popup)
		{
			ESCKeyHandler.RemoveListener(OnExitClicked);
			
			base.OnPopupHidden(popup);
		}
	}
}
