/*
 * Starts a premium currency purchase for a Bundle and reports the outcome through three delegates:
 * success with the backend JSON, failure with a message, or cancellation. The implementation is
 * chosen lazily on first access and then kept. A local one is used only when running in the editor
 * in the Dev environment; GameSparks is used otherwise.
 */
using System;
using Poker.Shared.DataModel;

namespace Poker.Client.API
{
    public abstract class PurchasePremiumCurrencyAPI
    {
        public delegate void SuccessCallbackDelegate(JSONObject response);
        public delegate void FailureCallbackDelegate(String response);
        public delegate void CanceledCallbackDelegate();

        private static PurchasePremiumCurrencyAPI instance;
        public static PurchasePremiumCurrencyAPI Instance
        {
            get
            {
                if (instance == null)
                {
                    // Both conditions must hold, so an editor session in the Local environment, or
                    // a Dev build on a device, gets the GameSparks implementation.
                    if (Core.Environment.Instance.CurrentEnvironment == Core.Environment.Environments.Dev
                        && UnityEngine.Application.isEditor)
                    {
                        instance = new LocalPurchasePremiumCurrencyAPI();
                    }
                    else
                    {
                        instance = new GameSparksPurchasePremiumCurrencyAPI();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Held here so implementations can reach the caller's handlers once an asynchronous
        /// purchase finishes.
        /// </summary>
        protected SuccessCallbackDelegate successCallback;
        protected FailureCallbackDelegate failureCallback;
        protected CanceledCallbackDelegate canceledCallback;

        protected PurchasePremiumCurrencyAPI()
        {
        }

        public abstract void PurchasePremiumCurrency(Bundle bundle,
            SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback, CanceledCallbackDelegate canceledCallback);
    }
}
