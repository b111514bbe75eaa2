/*
 * Runs the premium-currency store popup. It first tries to recover earlier failed purchases, then
 * lets the player buy bundles through PurchasePremiumCurrencyAPI and reports the outcome with a
 * reward popup or a one-button notice. A loading panel stays up while a recovery or purchase is
 * pending, and the ESC exit listener is held off for that time. The static TryShow chain opens the
 * store lazily: it shows the loader, starts the payments session, then pushes the state, or swaps
 * it in for an InsufficientFundsPopupState, only if store bundles exist.
 */
using System.Collections;
using Core;
using Poker.Shared.Managers;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Client.GameStates.Overlay;
using Poker.Client.API;
using UnityEngine.Events;

namespace Poker.Client.UI
{
	public class PremiumCurrencyStorePopupState : BasePopupState
	{
		// Data
		private PremiumCurrencyStorePopup popup;
		/// <summary>
		/// Kept across the asynchronous purchase so that the success handler can choose which
		/// reward text to show.
		/// </summary>
		private Bundle selectedBundle;

		// Constructor \ Public
		public PremiumCurrencyStorePopupState( OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		// Methods
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			
			popup = (PremiumCurrencyStorePopup)TargetObject.CreatePopup( PremiumCurrencyStorePopup.UniqueID);
			RegisterPopup( popup);
			popup.Initialize( OnPurchasePremiumCurrency, OnExitClick);
			popup.Show();

			// While a recovery is under way the loader stays up and ESC is not yet listened for;
			// one of the two handlers below ends that wait.
			if (PaymentsManager.TryRecoverFailedPurchases())
			{
				PaymentsManager.PurchaseComplete += OnFailedPurchaseRecovered;
				PaymentsManager.PurchaseFailed += OnFailedPurchaseRecoveryFailed;
			}
			else
			{
				OverlayUI.Instance.HideSimpleLoadingPanel();
				ESCKeyHandler.AddListener(OnExitClick);
			}
		}

		void OnFailedPurchaseRecovered(Bundle bundle)
		{
			// Both handlers are detached on either outcome, so a later purchase event does not
			// fire them again.
			PaymentsManager.PurchaseComplete -= OnFailedPurchaseRecovered;
			PaymentsManager.PurchaseFailed -= OnFailedPurchaseRecoveryFailed;
			selectedBundle = bundle;

			PlayerModel.Instance.GrantPurchasedBundle(bundle);
			AchievementManager.MarkAchievementComplete("purchase_gems");
			HandleHardCurrencyBuySuccess(null, true);
		}

		void OnFailedPurchaseRecoveryFailed(string error)
		{
			ESCKeyHandler.AddListener(OnExitClick);
			PaymentsManager.PurchaseComplete -= OnFailedPurchaseRecovered;
			PaymentsManager.PurchaseFailed -= OnFailedPurchaseRecoveryFailed;

			OverlayUI.Instance.HideSimpleLoadingPanel();
		}

		void OnPurchasePremiumCurrency( Bundle bundle)
		{
			// ESC cannot close the store while a purchase is pending; the failure and cancel
			// handlers add the listener back.
			ESCKeyHandler.RemoveListener(OnExitClick);
			selectedBundle = bundle;

			OverlayUI.Instance.ShowSimpleLoadingPanel(); // new simple loader
			API.PurchasePremiumCurrencyAPI.Instance.PurchasePremiumCurrency( bundle, OnHardCurrencyBuySuccess, OnHardCurrencyBuyFailure, OnHardCurrencyPurchaseCanceled);
		}

		void OnHardCurrencyBuySuccess(JSONObject response)
		{
			HandleHardCurrencyBuySuccess(response, false);
		}

		void HandleHardCurrencyBuySuccess(JSONObject response, bool recoveryFlow)
		{
			OverlayUI.Instance.HideSimpleLoadingPanel();
			RewardPopup.RewardTypes type = RewardPopup.RewardTypes.PremiumCurrency;
			string title = Localization.Get("purchase_successful");
			string text = string.Empty;
			string subText = string.Empty;

			// Example: a "starter" bundle bought normally shows "gems_granted" with the inbox
			// sub-text. The chip king sale bundle switches the reward type to ChipKing. Any other
			// bundle shows "gems_granted" with no sub-text.
			if (selectedBundle.Type == "starter"){
				text = recoveryFlow ? Localization.Get("purchase_recovered") : Localization.Get("gems_granted");
				subText = Localization.Get("check_inbox_for_bonus_items");
			}else{
				switch (selectedBundle.Id){
				case "store_bundle_chip_king_sale":
					type = RewardPopup.RewardTypes.ChipKing;
					text = recoveryFlow ? Localization.Get("chip_king_boost_recovered") : Localization.Get("chip_king_activated");
					subText = Localization.Get("chip_king_success_extra");
					break;
				default:
					type = RewardPopup.RewardTypes.PremiumCurrency;
					text = recoveryFlow ? Localization.Get("purchase_recovered") : Localization.Get("gems_granted");
					break;
				}
			}

			TargetObject.ShowRewardPopup(title, text, subText, type);
		}

		void OnHardCurrencyBuyFailure( string response)
		{
			OverlayUI.Instance.HideSimpleLoadingPanel();

			// Only the exact response "timeout" gets the timeout message; every other failure gets
			// the generic one.
			string str = response == "timeout" ?  Localization.Get("purchase_failure_timeout") : Localization.Get("purchase_failure");
			
			TargetObject.PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(TargetObject, new Hashtable
			                                                                       { {"text", str}, {"btnText", Localization.Get("ok")} }));
			ESCKeyHandler.AddListener(OnExitClick);
		}

		void OnHardCurrencyPurchaseCanceled()
		{
			OverlayUI.Instance.HideSimpleLoadingPanel();
			ESCKeyHandler.AddListener(OnExitClick);
		}

		void OnExitClick()
		{
			// Ignores exit requests while the popup is not active.
			if (!popup.Active) { return; }
			ESCKeyHandler.RemoveListener(OnExitClick);
			Complete();
		}

		//
		// Lazy initialization
		//

		public static void TryShow()
		{
			// Wait for Overlay to show loading panel
			OverlayUI.Instance.LoadingPanelShown += OnLoaderShown;
			OverlayUI.Instance.ShowSimpleLoadingPanel();
		}

		static void OnLoaderShown()
		{
			OverlayUI.Instance.LoadingPanelShown -= OnLoaderShown;
			PaymentsManager.StaticInit();
			// Subscribed before SessionInit starts, so a completion raised during that call is
			// still caught.
			PaymentsManager.SessionInitComplete += OnPaymentsInitialized;
			PaymentsManager.SessionInit();
		}

		static void OnPaymentsInitialized()
		{
			PaymentsManager.SessionInitComplete -= OnPaymentsInitialized;
			if (ItemManager.StoreBundles.Count > 0){
				
				// Built with no state data. Its OnEnter reads none and hides the loader that
				// TryShow showed, unless a recovery begins.
				PremiumCurrencyStorePopupState pcsp = new PremiumCurrencyStorePopupState(OverlayUI.Instance, null);
				// An insufficient-funds prompt is replaced by the store rather than left stacked
				// beneath it.
				if (OverlayUI.Instance.PopupStateMachine.CurrentState is InsufficientFundsPopupState){
					OverlayUI.Instance.PopupStateMachine.ChangeState(pcsp);
				}else{
					OverlayUI.Instance.PopupStateMachine.PushState(pcsp);
				}
			}else{
				OverlayUI.Instance.PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(OverlayUI.Instance, new Hashtable
				                                                                             { { "text", Localization.Get("purchase_unavailable")}, { "btnText", Localization.Get("ok") } }));
				OverlayUI.Instance.HideSimpleLoadingPanel();
			}
		}
	}
}
