/*
 * Base popup that reports a navigation choice to its caller as a DeepLinkManager category.
 * Initialize stores the callback. Nav buttons pass a category name, and the continue button
 * reports Unknown. CallCallback clears the stored callback before invoking it, so the first choice
 * is the one delivered.
 */
using System;
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Managers;
using Poker.Shared.DataModel;
using UnityEngine.Events;

namespace Poker.Client.UI
{
    public class NavigatorPopup : AnimatedPopup
    {
        #region Public Types
        public enum NavigatorTypes
        {
            NotEnoughCoins,
            OverDeckCost,
            OverCapacity,
            PostGame
        }
        #endregion

        #region Public Vars
        public NavigatorTypes NavigatorType = NavigatorTypes.NotEnoughCoins;
        #endregion

        #region Private Vars
        private Action<DeepLinkManager.Categories> clickCallback;
        #endregion

        #region Public Functions
        public virtual void Initialize(Action<DeepLinkManager.Categories> clickCallback)
        {
            base.Initialize();
            this.clickCallback = clickCallback;
        }
        #endregion

        #region Callbacks
        public void OnNavButtonClicked(string deepLinkCategory)
        {
            // Names that match no category fall back to Unknown, the same value the continue
            // button sends.
            DeepLinkManager.Categories category = EnumUtils.StringToEnum(deepLinkCategory, DeepLinkManager.Categories.Unknown);
            CallCallback(category);
        }

        public void OnContinueButtonClicked()
        {
            // Taps that arrive while the popup is not Active are dropped.
            if(!Active)
            {
                return;
            }

            CallCallback(DeepLinkManager.Categories.Unknown);
        }

        private void CallCallback(DeepLinkManager.Categories category)
        {
            Action<DeepLinkManager.Categories> tmpClickCallback = clickCallback;
            clickCallback = null;
            if (tmpClickCallback != null) tmpClickCallback(category);
        }
        #endregion

        #region Overrides
        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
