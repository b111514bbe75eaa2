/*
 * The game's side of Google Play billing. StaticInit connects to the billing service once per run;
 * SessionInit (after the connection is up) asks the store for the products of the game's bundles
 * and raises SessionInitComplete. PurchaseBundle starts the store's purchase of a bundle's
 * product and returns whether it could start; the store's answer comes later as PurchaseComplete
 * (the purchase is consumed first unless the bundle is durable, so it can be bought again),
 * PurchaseCancelled or PurchaseFailed. TryRecoverDurableGoods grants again the durable bundles the
 * player owns at the store and reports how many; ConsumeAllPurchases clears owned purchases.
 */
using System;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client
{
	public static class GooglePaymentUtils
	{
		//--- Constants ---
		public const string LOG_CATEGORY = "Google Payment Utils";

		//--- Enums ---
		private enum States
		{
			NotConnected,
			Connecting,
			Connected,
			Unavailable
		}

		//--- Events ---
		public static event Action SessionInitComplete;
		public static event Action<Bundle> PurchaseComplete;
		public static event Action<string> PurchaseFailed;
		public static event Action<string> PurchaseCancelled;
		public static event Action<int> RecoverDurableGoodsComplete;
		public static event Action<string> RecoverDurableGoodsFailed;

		//--- Fields ---
		private static States state = States.NotConnected;
		private static bool sessionInitPending = false;

		/// <summary>
		/// The store's products by product id, as the last SessionInit found them.
		/// </summary>
		private static Dictionary<string, GoogleSkuInfo> products = new Dictionary<string, GoogleSkuInfo>();

		//--- Methods ---
		public static void StaticInit()
		{
			if (state == States.Connecting || state == States.Connected)
			{
				return;
			}

			state = States.Connecting;
			GooglePlayBilling.Connect(OnConnected);
		}

		private static void OnConnected(bool connected)
		{
			state = connected ? States.Connected : States.Unavailable;
			Logger.Log(LOG_CATEGORY, "Billing " + (connected ? "connected" : "unavailable"));

			if (sessionInitPending)
			{
				sessionInitPending = false;
				SessionInit();
			}
		}

		public static void SessionInit()
		{
			if (state == States.Connecting)
			{
				sessionInitPending = true;
				return;
			}

			if (state != States.Connected)
			{
				OnSessionInitComplete();
				return;
			}

			List<string> productIds = new List<string>();
			foreach (Bundle bundle in ItemManager.Bundles)
			{
				if (!string.IsNullOrEmpty(bundle.AndroidProductId) && !productIds.Contains(bundle.AndroidProductId))
				{
					productIds.Add(bundle.AndroidProductId);
				}
			}

			GooglePlayBilling.QueryProducts(productIds, (List<GoogleSkuInfo> skuInfos) =>
			{
				products.Clear();
				foreach (GoogleSkuInfo skuInfo in skuInfos)
				{
					products[skuInfo.productId] = skuInfo;
				}

				Logger.Log(LOG_CATEGORY, "Store products found: " + products.Count);
				OnSessionInitComplete();
			});
		}

		private static void OnSessionInitComplete()
		{
			if (SessionInitComplete != null)
			{
				SessionInitComplete();
			}
		}

		public static GoogleSkuInfo FindProduct(string productId)
		{
			GoogleSkuInfo product = null;
			products.TryGetValue(productId, out product);

			return product;
		}

		public static GoogleSkuInfo FindProductForBundle(Bundle bundle)
		{
			return string.IsNullOrEmpty(bundle.AndroidProductId) ? null : FindProduct(bundle.AndroidProductId);
		}

		/// <summary>
		/// False when billing is not connected or the store does not sell the bundle's product;
		/// then no purchase event follows.
		/// </summary>
		public static bool PurchaseBundle(Bundle bundle)
		{
			if (state != States.Connected || FindProductForBundle(bundle) == null)
			{
				Logger.LogWarning(LOG_CATEGORY, "Cannot purchase bundle " + bundle.Id);
				return false;
			}

			GooglePlayBilling.Purchase(bundle.AndroidProductId,
				(GooglePurchase purchase) =>
				{
					Logger.Log(LOG_CATEGORY, "Purchased " + purchase.productId + " order " + purchase.orderId);

					if (bundle.Durable)
					{
						RaisePurchaseComplete(bundle);
					}
					else
					{
						GooglePlayBilling.Consume(purchase, (bool consumed) => RaisePurchaseComplete(bundle));
					}
				},
				(string reason) =>
				{
					if (PurchaseCancelled != null)
					{
						PurchaseCancelled(reason);
					}
				},
				(string error) =>
				{
					if (PurchaseFailed != null)
					{
						PurchaseFailed(error);
					}
				});

			return true;
		}

		private static void RaisePurchaseComplete(Bundle bundle)
		{
			if (PurchaseComplete != null)
			{
				PurchaseComplete(bundle);
			}
		}

		/// <summary>
		/// Grants again every durable bundle the store says the player owns.
		/// </summary>
		public static void TryRecoverDurableGoods()
		{
			if (state != States.Connected)
			{
				if (RecoverDurableGoodsFailed != null)
				{
					RecoverDurableGoodsFailed("Billing unavailable");
				}
				return;
			}

			GooglePlayBilling.QueryPurchases((List<GooglePurchase> purchases) =>
			{
				int restored = 0;
				foreach (GooglePurchase purchase in purchases)
				{
					Bundle bundle = FindBundleForProduct(purchase.productId);
					if (bundle != null && bundle.Durable)
					{
						PlayerModel.Instance.GrantPurchasedBundle(bundle);
						restored++;
					}
				}

				if (RecoverDurableGoodsComplete != null)
				{
					RecoverDurableGoodsComplete(restored);
				}
			});
		}

		/// <summary>
		/// Consumes the owned purchases of consumable bundles, or of every bundle when
		/// includeNonConsumables is set.
		/// </summary>
		public static void ConsumeAllPurchases(bool includeNonConsumables)
		{
			if (state != States.Connected)
			{
				return;
			}

			GooglePlayBilling.QueryPurchases((List<GooglePurchase> purchases) =>
			{
				foreach (GooglePurchase purchase in purchases)
				{
					Bundle bundle = FindBundleForProduct(purchase.productId);
					if (includeNonConsumables || bundle == null || !bundle.Durable)
					{
						GooglePlayBilling.Consume(purchase, (bool consumed) => Logger.Log(LOG_CATEGORY, "Consumed " + purchase.productId + ": " + consumed));
					}
				}
			});
		}

		private static Bundle FindBundleForProduct(string productId)
		{
			return ItemManager.Bundles.Find(bundle => bundle.AndroidProductId == productId);
		}
	}
}
