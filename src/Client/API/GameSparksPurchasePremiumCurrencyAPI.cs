/*
 * Connects PaymentsManager's purchase events to the caller's success, failure and cancel
 * callbacks. PurchasePremiumCurrency stores the callbacks and starts the purchase. It subscribes
 * to the three PaymentsManager events only when PurchaseBundle returns true, and otherwise goes
 * straight to the failure path with an empty error. Each event handler unsubscribes first.
 * Completion grants the bundle to PlayerModel, returns a {"result":"success"} JSONObject and marks
 * the "purchase_gems" achievement.
 */
namespace Poker.Client.API
{
    using Core;
    using Poker.Shared.DataModel;
    using Poker.Shared.Managers;

    public class GameSparksPurchasePremiumCurrencyAPI : PurchasePremiumCurrencyAPI
    {
        public GameSparksPurchasePremiumCurrencyAPI() : base()
        {}

        #region PurchasePremiumCurrencyAPI
        public override void PurchasePremiumCurrency(Bundle bundle, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback, CanceledCallbackDelegate canceledCallback)
        {
            // The callbacks are stored in inherited fields, so starting another purchase replaces
            // any callbacks still pending.
            this.successCallback = successCallback;
            this.failureCallback = failureCallback;
            this.canceledCallback = canceledCallback;
            
            // initiate payments manager to complete the purchase
            var result = PaymentsManager.PurchaseBundle(bundle);
            if (result)
            {
                // Listeners are attached only after PurchaseBundle reports that a purchase
                // actually started.
                this.AddListeners();
            }
            else
            {
                OnPurchaseFailed(string.Empty);
            }
        }

        private void OnPurchaseComplete(Bundle bundle)
        {
            // Unsubscribing first means a given purchase is handled by only one of the three event
            // handlers.
            this.RemoveListeners();

            // purchase successful, update the player model
            PlayerModel.Instance.GrantPurchasedBundle(bundle);

            if (successCallback != null)
            {
                // return success
                JSONObject result = new JSONObject((new StringStringMap() {{ "result", "success" }}));
                successCallback(result);
            }

            // The achievement is marked whether or not a success callback was supplied.
            AchievementManager.MarkAchievementComplete("purchase_gems");
        }

        private void OnPurchaseFailed(string error)
        {
            this.RemoveListeners();

            if (this.failureCallback != null)
            {
                this.failureCallback(error);
            }

            // Cleanup removes the listeners again, which has no effect on already removed C# event
            // handlers, and nulls all three callbacks.
            Cleanup();
        }

        private void OnPurchaseCancelled(string reason)
        {
            this.RemoveListeners();

            if (this.canceledCallback != null)
            {
                this.canceledCallback();
            }

            Cleanup();
        }
        #endregion

        private void Cleanup()
        {
            this.RemoveListeners();

            this.successCallback = null;
            this.failureCallback = null;
            this.canceledCallback = null;
        }

        private void AddListeners()
        {
            PaymentsManager.PurchaseComplete += OnPurchaseComplete;
            PaymentsManager.PurchaseFailed += OnPurchaseFailed;
            PaymentsManager.PurchaseCancelled += OnPurchaseCancelled;
        }

        private void RemoveListeners()
        {
            PaymentsManager.PurchaseComplete -= OnPurchaseComplete;
            PaymentsManager.PurchaseFailed -= OnPurchaseFailed;
            PaymentsManager.PurchaseCancelled -= OnPurchaseCancelled;
        }
    }
}
