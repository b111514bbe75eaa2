/*
 * Offers the "store_bundle_chip_king_sale" bundle for purchase. The entry point is TryShow: it
 * shows the loading panel, starts a PaymentsManager session, and waits for SessionInitComplete.
 * ChangeState then shows this state if the bundle exists and the player has not yet performed that
 * activity; otherwise it pushes an "unavailable" notice. Inside the state, a purchase goes through
 * PurchasePremiumCurrencyAPI behind the loading panel. Success shows a reward popup, failure
 * pushes a notice, and cancel only hides the panel. The exit button and ESC complete the state,
 * but only when the popup is active and no loading panel is up.
 */
using System.Collections;
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.Managers;
using Poker.Shared.DataModel;
using Poker.Client.API;

namespace Poker.Client.UI
{
public class ChipKingPopupState : BasePopupState
{
    private ChipKingPopup popup;
    private Bundle chipKingBundle;

	public ChipKingPopupState (OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
	{
	}


	public override void OnEnter (string lastStateName, Hashtable lastStateData, Core.StateMachine<OverlayUI> stateMachine)
	{
		base.OnEnter (lastStateName, lastStateData, stateMachine);

		// Looked up again on entry; ChangeState has already checked that it is not null before
		// creating this state.
		chipKingBundle = ItemManager.FindBundle("store_bundle_chip_king_sale");

                popup = (ChipKingPopup)TargetObject.CreatePopup(ChipKingPopup.UniqueID);
                RegisterPopup(popup);
                popup.Initialize(chipKingBundle, OnPurchaseClicked, OnExitClicked);
                popup.Show();
           
		// ESC is bound to the same exit handler as the exit button, and is removed on purchase, on
		// exit, and when the popup is hidden.
		Core.ESCKeyHandler.AddListener(OnExitClicked);
	}


	private void OnPurchaseClicked ()
	{
		// Unbound at purchase start, so ESC cannot close the popup while the purchase is running.
		Core.ESCKeyHandler.RemoveListener(OnExitClicked);

		OverlayUI.Instance.ShowSimpleLoadingPanel();
		PurchasePremiumCurrencyAPI.Instance.PurchasePremiumCurrency(this.chipKingBundle, OnHardCurrencyBuySuccess, OnHardCurrencyBuyFailure, OnHardCurrencyPurchaseCanceled);
	}


	private void OnHardCurrencyBuySuccess (JSONObject response)
	{
		    OverlayUI.Instance.HideSimpleLoadingPanel();
            // A successful purchase shows the reward popup but does not complete this state.
            OverlayUI.Instance.ShowRewardPopup(Localization.Get("purchase_successful"), Localization.Get("chip_king_activated"), Localization.Get("chip_king_success_extra"), RewardPopup.RewardTypes.ChipKing);
	}


	private void OnHardCurrencyBuyFailure (string response)
	{
		OverlayUI.Instance.HideSimpleLoadingPanel();

        // Only the exact response "timeout" gets its own message; any other failure string gets
        // the generic one.
        string statusMessage = response == "timeout" ? Localization.Get("purchase_failure_timeout") : Localization.Get("purchase_failure");
        
        TargetObject.PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(TargetObject, new System.Collections.Hashtable(){
			{ "text", statusMessage },
			{ "btnText", Localization.Get("ok") }
		}));
	}


	private void OnHardCurrencyPurchaseCanceled ()
	{
        OverlayUI.Instance.HideSimpleLoadingPanel();
	}


	private void OnExitClicked ()
	{
		// An exit is ignored while the popup is inactive or the loading panel is showing, which
		// covers a purchase that is still in progress.
		if (!popup.Active || OverlayUI.Instance.IsSimpleLoadingPanelShown())
		{
			return;
		}

		Core.ESCKeyHandler.RemoveListener(OnExitClicked);

		Complete();
	}


	public static void TryShow()
	{
		OverlayUI.Instance.ShowSimpleLoadingPanel();

		PaymentsManager.StaticInit();
		// Subscribed before SessionInit starts, so the completion is caught even if it fires
		// during that call.
		PaymentsManager.SessionInitComplete += OnPaymentsInitialized;
		PaymentsManager.SessionInit();

	}


	private static void OnPaymentsInitialized()
	{
		// Unsubscribes itself, so each TryShow leads to exactly one ChangeState.
		PaymentsManager.SessionInitComplete -= OnPaymentsInitialized;

		ChangeState();
	}


	private static void ChangeState ()
	{
		Bundle chipKingBundle = ItemManager.FindBundle("store_bundle_chip_king_sale");

		if (chipKingBundle != null && !PlayerActivityLog.HasPerformedActivity("store_bundle_chip_king_sale"))
		{
			// No stateData is passed, because this state reads none.
			ChipKingPopupState state = new ChipKingPopupState(OverlayUI.Instance, null);

			// When an insufficient-funds popup is on top, this state replaces it instead of
			// stacking over it.
			if (OverlayUI.Instance.PopupStateMachine.CurrentState is InsufficientFundsPopupState)
			{
				OverlayUI.Instance.PopupStateMachine.ChangeState(state);
			}
			else
			{
				OverlayUI.Instance.PopupStateMachine.PushState(state);
			}
		}
		else
		{
			OverlayUI.Instance.PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(OverlayUI.Instance, new System.Collections.Hashtable(){
				{ "text", Localization.Get("purchase_unavailable") },
				{ "btnText", Localization.Get("ok") }
			}));
		}

		// The handler does nothing but unsubscribe itself once the panel has hidden.
		OverlayUI.Instance.LoadingPanelHidden += OnLoadingPanelHidden;
		OverlayUI.Instance.HideSimpleLoadingPanel();
	}


	private static void OnLoadingPanelHidden()
	{
		OverlayUI.Instance.LoadingPanelHidden -= OnLoadingPanelHidden;
	}


	protected override void OnPopupHidden(Popup popup)
	{
		// Unbinding here as well keeps ESC from outliving the popup when the state ends by a route
		// other than the two handlers.
		Core.ESCKeyHandler.RemoveListener(OnExitClicked);
		base.OnPopupHidden(popup);
	}
}
}
