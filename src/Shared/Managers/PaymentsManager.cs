/*
 * Wraps the phone store's billing helper (GooglePaymentUtils) in one static facade for the rest of
 * the game: it initializes billing once per app run and again per session, starts bundle
 * purchases, looks up localized prices, and re-raises the store's purchase results as its own
 * events. StaticInit must run before SessionInit, and SessionInit wires the store's purchase
 * callbacks to private handlers that log, record analytics and forward to subscribers. The
 * restore-purchases flow chains these steps with one-shot handlers: it shows a loading panel,
 * initializes, asks the store to recover durable goods, then hides the panel and shows a success,
 * not-found or failure popup.
 */
using UnityEngine;
using System;
using Core;
using Poker.Client;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Shared.Utilities;
using Poker.Client.Analytics;
using Poker.Client.GameStates.Overlay;

namespace Poker.Shared.Managers
{
    public static class PaymentsManager
    {
        public enum States
        {
            NotInitialized,
            Initializing,
            Initialized
        }
        
        public delegate void StaticInitCompleteHandler();
        public static event StaticInitCompleteHandler StaticInitComplete;

        public delegate void SessionInitCompleteHandler();
        public static event SessionInitCompleteHandler SessionInitComplete;

        public delegate void PurchaseCompleteHandler(Bundle bundle);
        public static event PurchaseCompleteHandler PurchaseComplete;

        public delegate void PurchaseFailedHandler(string error);
        public static event PurchaseFailedHandler PurchaseFailed;

        public delegate void PurchaseCancelledHandler(string reason);
        public static event PurchaseCancelledHandler PurchaseCancelled;

        public enum GSPurchaseErrorCode
        {
            UnknownError = 0,
            VirtualGoodNotFound = 1,
            CouldNotVerifyReceipt = 2,
            CouldNotConnectToPaymentService = 3,
            GoogleSignatureSignedDataMismatch = 4,
            VirtualGoodAlreadyProcessed = 5,
        }

        public static States State = States.NotInitialized;
        private const string LOG_CATEGORY = "Payments Manager";

        /// <summary>
        /// Guards StaticInit so the store's static setup and the StaticInitComplete event happen
        /// only once per run.
        /// </summary>
        private static bool staticInitComplete = false;

        public static void StaticInit() 
        {
            // Later calls return before touching the store, so subscribers added after the first
            // call never receive StaticInitComplete.
            if (staticInitComplete)
                return;

            GooglePaymentUtils.StaticInit();
            if (StaticInitComplete != null)
                StaticInitComplete ();
            // The flag is set only after subscribers have been notified.
            staticInitComplete = true;
        }

        public static void SessionInit()
        {
            // Removing each handler before adding it keeps exactly one subscription, so calling
            // SessionInit repeatedly never makes one store result fire our events twice.
            GooglePaymentUtils.PurchaseComplete -= OnPurchaseComplete;
            GooglePaymentUtils.PurchaseFailed -= OnPurchaseFailed;
            GooglePaymentUtils.PurchaseCancelled -= OnPurchaseCancelled;
            GooglePaymentUtils.PurchaseComplete += OnPurchaseComplete;
            GooglePaymentUtils.PurchaseFailed += OnPurchaseFailed;
            GooglePaymentUtils.PurchaseCancelled += OnPurchaseCancelled;

            // This handler is not removed first; OnSessionInitComplete removes itself when it
            // runs, so each subscription lasts for one session init.
            GooglePaymentUtils.SessionInitComplete += OnSessionInitComplete;
            GooglePaymentUtils.SessionInit();
        }

        /// <summary>
        /// Runs once per SessionInit call, because it unsubscribes itself first, then tells this
        /// class's own SessionInitComplete subscribers that billing is ready.
        /// </summary>
        public static void OnSessionInitComplete()
        {
            GooglePaymentUtils.SessionInitComplete -= OnSessionInitComplete;
            
            Logger.Log(LOG_CATEGORY, "Session init complete.");

            if (SessionInitComplete != null)
                SessionInitComplete ();
        }

        public static bool TryRecoverFailedPurchases()
        {
            return false;
        }

        public static bool PurchaseBundle(Bundle bundle)
        {
            Logger.Log(LOG_CATEGORY, "Purchase bundle called: " + bundle.Id);

            // The bool comes straight from the store helper; the outcome arrives later through
            // PurchaseComplete, PurchaseFailed or PurchaseCancelled.
            return GooglePaymentUtils.PurchaseBundle(bundle);
        }

        /// <summary>
        /// Returns the store's price string for the bundle's product, or an empty string when the
        /// store has no product for it, so callers can hide the price instead of handling null.
        /// </summary>
        public static string FindFormattedPrice(Bundle storeBundle)
        {
            GoogleSkuInfo product = GooglePaymentUtils.FindProductForBundle(storeBundle);

            if (product != null)
                return product.price;
            else
                return string.Empty;
        }

        private static void OnPurchaseComplete(Bundle bundle)
        {
            Logger.Log(LOG_CATEGORY, "Purchase complete: " + bundle.Id);

            // just bought the starter pack
            if (bundle.Type == "starter")
            {
                GameEventTracker.RecordGameEventImmediate("economy.starterpack.purchased", "BundleId", bundle.Id);
            }

            if (PurchaseComplete != null)
                PurchaseComplete(bundle);
        }

        private static void OnPurchaseFailed(string error)
        {
            Logger.Log(LOG_CATEGORY, "Purchase failed: " + error);

            if (PurchaseFailed != null)
                PurchaseFailed(error);
        }

        private static void OnPurchaseCancelled(string reason)
        {
            Logger.Log(LOG_CATEGORY, "Purchase canceled: " + reason);

            if (PurchaseCancelled != null)
                PurchaseCancelled(reason);
        }

        // confirms that a bundle has an associated store product id
        public static bool IsStoreBundle(Bundle storeBundle)
        {
            // The empty-id check comes first and short-circuits, so the store is only searched
            // when the bundle has an Android product id.
            return !string.IsNullOrEmpty(storeBundle.AndroidProductId) && GooglePaymentUtils.FindProduct(storeBundle.AndroidProductId) != null;
        }
        #region Manual change google play accounts

        public static void TryRecoverDurableGoods()
        {
            // The panel stays up until one of the two recovery callbacks hides it.
            OverlayUI.Instance.ShowSimpleLoadingPanel();

            StaticInit();
            // Subscribing before SessionInit means the handler is already attached even if session
            // init completes during the SessionInit call.
            SessionInitComplete += OnSessionInitForRecoverDurableGoods;
            SessionInit();
        }

        public static void OnSessionInitForRecoverDurableGoods()
        {
            // Removing itself first keeps later session inits from starting another recovery.
            SessionInitComplete -= OnSessionInitForRecoverDurableGoods;
            
            // Both outcome handlers are attached before the request so whichever result comes back
            // is caught, and each handler detaches both.
            GooglePaymentUtils.RecoverDurableGoodsComplete += OnRecoverDurableGoodsComplete;
            GooglePaymentUtils.RecoverDurableGoodsFailed += OnRecoverDurableGoodsFailed;
            GooglePaymentUtils.TryRecoverDurableGoods();
        }

        public static void OnRecoverDurableGoodsComplete(int restoredAmt)
        {
            GooglePaymentUtils.RecoverDurableGoodsComplete -= OnRecoverDurableGoodsComplete;
            GooglePaymentUtils.RecoverDurableGoodsFailed -= OnRecoverDurableGoodsFailed;

            OverlayUI.Instance.HideSimpleLoadingPanel();

            // A count of zero still counts as success from the store, but shows the "not found"
            // popup; for example 2 restored bundles shows the success text, 0 shows not found.
            if (restoredAmt > 0)
            {
                OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("recover_durable_goods_success"), Localization.Get("ok"));
            }
            else
            {
                OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("recover_durable_goods_not_found"), Localization.Get("ok"));
            }

            Logger.Log(LOG_CATEGORY, "OnRecoverDurableGoodsComplete with : " + restoredAmt + " bundles.");
        }

        public static void OnRecoverDurableGoodsFailed(string error)
        {
            // Detaching both handlers here makes the pair one-shot, so a later recovery attempt
            // does not trigger this popup twice.
            GooglePaymentUtils.RecoverDurableGoodsComplete -= OnRecoverDurableGoodsComplete;
            GooglePaymentUtils.RecoverDurableGoodsFailed -= OnRecoverDurableGoodsFailed;

            OverlayUI.Instance.HideSimpleLoadingPanel();

            OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("recover_durable_goods_failure"), Localization.Get("ok"));

            Logger.Log(LOG_CATEGORY, "OnRecoverDurableGoodsFailed: " + error);
        }

        public static void ConsumeAllPurchases(bool includeNonConsumables = false)
        {
            GooglePaymentUtils.ConsumeAllPurchases(includeNonConsumables);
        }
        #endregion
    }
}
