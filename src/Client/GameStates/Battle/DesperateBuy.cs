/*
 * Popup offered after a lost battle that asks the player to spend hard currency to continue or to
 * quit. Initialize runs the base setup, shows the popup, stores the two callbacks, and fills the
 * title, caption and button texts from the configured cost and the player's current balance. The
 * purchase and quit buttons invoke the stored callbacks. CleanUp clears them, so a reused popup
 * never fires a stale one.
 */
using System;
using TMPro;
using Core;
using UnityEngine;
using UnityEngine.UI;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
    public class DesperateBuy : AnimatedPopup
    {
        /// <summary>
        /// The unique IIDentifier for this popup
        /// </summary>
        public static readonly string UniqueID = "UI/Battle/Results/DesperateBuy";

        /// <summary>
        /// Set by Initialize and invoked by OnClickedPurchase; after CleanUp it is null and a click
        /// does nothing.
        /// </summary>
        private Action purchasedCallback;

        private Action quitCallback;

        public void Initialize(Action purchasedCallback, Action quitCallback)
        {
            // Base setup runs before the object is activated and before the child lookups below.
            Initialize();

            gameObject.SetActive(true);

            this.purchasedCallback = purchasedCallback;
            this.quitCallback = quitCallback;

            var content = cachedTransform.FindChild("Content");

            int cost = GameSettings.GetInt("ProductBuy", "desperate_buy_cost", 0);
            int owned = PlayerModel.Instance.HardCurrency;
            // A cost of 1 or 0 picks the singular currency word; a cost of 5 picks the plural.
            string currencyString = (cost > 1) ? Localization.Get("hard_currency_plural") : Localization.Get("hard_currency_singular");

            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "TitleBar/Title/TitleText").text = Localization.Get("desperate_buy_title");
            // The caption gets three arguments in this order: cost, currency word, owned balance,
            // for example "5", the plural word, "12".
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "Text").text = Localization.Get("desperate_buy_caption", new StringList() { cost.ToString(), currencyString, owned.ToString() });
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "ButtonsWidget/Button1/Text").text = Localization.Get("desperate_buy_quit");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "ButtonsWidget/Button2/Text").text = Localization.Get("desperate_buy_continue");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "ButtonsWidget/Button2/Currency/Value").text = GameSettings.GetInt("ProductBuy", "desperate_buy_cost", 1).ToString();
        }

        public override void CleanUp()
        {
            base.CleanUp();

            purchasedCallback = null;
            quitCallback = null;
        }

        public override void Dispose()
        {
            base.Dispose();           
        }

        public void OnClickedPurchase()
        {
            // Does nothing when no callback was given or CleanUp has already run.
            if (purchasedCallback != null)
            {
                purchasedCallback();
            }
        }

        public void OnClickedQuit()
        {
            if (quitCallback != null)
            {
                quitCallback();
            }
        }
    }
}
