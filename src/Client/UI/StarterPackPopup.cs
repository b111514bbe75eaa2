/*
 * Starter pack offer that hands the bundle to its child store item and turns that item's click
 * into the purchase callback, while the exit button goes to the exit callback. Dispose removes the
 * subscription and disposes the item.
 */
using UnityEngine;
using System;
using Poker.Shared.DataModel;
using Core;

namespace Poker.Client.UI
{
	public class StarterPackPopup : AnimatedPopup
	{
		#region Variables (private)

		private Action purchaseClickedCallback;
		private Action exitClickedCallback;


		private PremiumCurrencyStoreStarterPackItem item;
		#endregion

		#region static stuff

		public const string AUTO_POP_ACTION_KEY = "starter_pack_autopopped";
		public static readonly string UniqueID = "UI/Popup/StarterPackPopup/StarterPackPopup";

		#endregion

		#region Methods (public)
		public StarterPackPopup Initialize(Bundle bundle, Action purchaseClickedCallback, Action exitClickedCallback)
		{
			Initialize();
			gameObject.SetActive(true);
			this.purchaseClickedCallback = purchaseClickedCallback;
			this.exitClickedCallback = exitClickedCallback;
			
			item = Core.GameObjectUtils.FindChildComponent<PremiumCurrencyStoreStarterPackItem>(cachedTransform, "Content/StarterPackItem");
			item.Init(bundle);
			// Each Initialize adds one more subscription, so Dispose must run before the popup is
			// initialized again.
			item.ClickedEvent += OnPurchaseClicked;

			return this;
		}

		public override void Dispose()
		{
			base.Dispose();
			this.purchaseClickedCallback = null;
			this.exitClickedCallback = null;
			
			if(item != null)
			{
				item.ClickedEvent -= OnPurchaseClicked;
				item.Dispose();
			}
		}

		public void OnPurchaseClicked(Bundle bundle)
		{
			// The clicked bundle is not passed on, because the callback takes no arguments.
			if (purchaseClickedCallback != null)
				purchaseClickedCallback.Invoke();
		}

		public void OnExitClicked()
		{
			if (exitClickedCallback != null)
				exitClickedCallback.Invoke();
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}
		#endregion
	}
}
