/*
 * Loads store items, bundle contents and bundles from one JSON asset and serves them to store
 * screens with prices filled in. Init runs three passes in order: items, then bundle entries
 * grouped by bundle id, then bundles, each of which receives its group of entries. Lookups share
 * the cached Bundle objects and write FormattedPrice onto them, so a price set by one call is
 * visible to every holder of that bundle. In the editor on the Dev environment, prices show the
 * localized free label instead of store prices.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Poker.Shared.DataModel;
using Core;

namespace Poker.Shared.Managers
{
	public static class ItemManager
	{
		private const string LOG_CATEGORY = "Item Manager";

		public	const string	STARTER_PACK_BUNDLE_ID = "store_bundle_starter_pack";
		public	const string	STARTER_PACK_2_BUNDLE_ID = "store_bundle_starter_pack_2";
		public	const string	CHIP_KING_BUNDLE_ID = "store_bundle_chip_king_sale";

		private static List<Item> items = new List<Item>();
		private static Dictionary<string, Item> itemMap = new Dictionary<string, Item>();

		private static List<Bundle> bundles = new List<Bundle>();
		private static Dictionary<string, Bundle> bundleMap = new Dictionary<string, Bundle>();

		public static void Init(UnityEngine.Object data)
		{
			Dispose();
			TextAsset jsonText = data as TextAsset;
			if (jsonText == null)
			{
				Core.Logger.LogError(LOG_CATEGORY, "Unable to locate JSON");
				return;
			}

			JSONObject json = new JSONObject(jsonText.text);
			if (json == null)
			{
				Core.Logger.LogError(LOG_CATEGORY, "JSON data is null");
				return;
			}

			// Create Item definitions
			foreach (JSONObject itemJson in json["Items"].list)
			{
				Item item = Item.Deserialize(itemJson);
				if (item == null)
				{
					Core.Logger.LogError(LOG_CATEGORY, "Item could not be deserialized: " + itemJson.ToString());
					continue;
				}

				items.Add(item);
				// A repeated item id makes Dictionary.Add throw, which ends Init before the
				// bundles load.
				itemMap.Add(item.Id, item);
				Core.Logger.Log(LOG_CATEGORY, "Loaded item: " + item.ToString());
			}

			// Create Bundle Item definitions
			Dictionary<string, List<Bundle.BundleItem>> bundleIdMap = new Dictionary<string, List<Bundle.BundleItem>>();
			// Must run before the bundle pass, which looks up each bundle's entries in this
			// grouping.
			foreach (JSONObject bundleItemJson in json["Bundle Items"].list)
			{
				Bundle.BundleItem bundleItem = Bundle.BundleItem.Deserialize(bundleItemJson);
				if (bundleItem == null)
				{
					Core.Logger.LogError(LOG_CATEGORY, "Bundle item could not be deserialized: " + bundleItemJson.ToString());
					continue;
				}

				List<Bundle.BundleItem> bundleItemList;
				if (!bundleIdMap.TryGetValue(bundleItem.BundleId, out bundleItemList))
				{
					bundleItemList = new List<Bundle.BundleItem>();
					bundleIdMap.Add(bundleItem.BundleId, bundleItemList);
				}
				bundleItemList.Add(bundleItem);
			}

			// Create Bundle Definitions
			foreach (JSONObject bundleJson in json["Bundles"].list)
			{
				Bundle bundle = Bundle.Deserialize(bundleJson);
				if (bundle == null)
				{
					Core.Logger.LogError(LOG_CATEGORY, "Bundle could not be deserialized: " + bundleJson.ToString());
					continue;
				}

				List<Bundle.BundleItem> bundleItemList;
				// Bundles with no entries are not registered at all, so FindBundle and the store
				// never see them.
				if (!bundleIdMap.TryGetValue(bundle.Id, out bundleItemList))
				{
					Core.Logger.LogWarning(LOG_CATEGORY, "There are no bundle items for bundle with id: " + bundle.Id);
					continue;
				}
				bundle.AddItems(bundleItemList);
				bundles.Add(bundle);
				bundleMap.Add(bundle.Id, bundle);
				Core.Logger.Log(LOG_CATEGORY, "Loaded bundle: " + bundle.ToString());
			}
		}

		private static void Dispose()
		{
			items.Clear();
			itemMap.Clear();
			bundles.Clear();
			bundleMap.Clear();
		}
		
		public static Item FindItem(string itemId)
		{
			Item item = null;
			itemMap.TryGetValue(itemId, out item);

			return item;
		}

		public static Bundle FindBundle(string bundleId)
		{
			Bundle retVal = null;
			// An unknown id returns null. Non-store bundles come back with their price unchanged,
			// and a store bundle with no price found also returns null.
			if (bundleMap.TryGetValue(bundleId, out retVal))
			{
				bool isEditorBypass = Core.Environment.Instance.CurrentEnvironment == Core.Environment.Environments.Dev && Application.isEditor;
				if (isEditorBypass)
				{
					retVal.FormattedPrice = Localization.Get("free");
				}
				else if (PaymentsManager.IsStoreBundle(retVal))
				{
					retVal.FormattedPrice = PaymentsManager.FindFormattedPrice(retVal);
					if (string.IsNullOrEmpty(retVal.FormattedPrice))
					{
						Core.Logger.Log(LOG_CATEGORY, "Cannot find formatted price for bundle: " + retVal.Id);
						return null;
					}
				}
			}
			return retVal;
		}

		public static List<Bundle> FindBundles(string bundleType)
		{
			List<Bundle> retVal = new List<Bundle>();
			foreach (Bundle bundle in bundles)
			{
				// The type match ignores case, and results keep load order.
				if (bundle.Type.ToLower() == bundleType.ToLower())
				{
					retVal.Add(bundle);
				}
			}
			return retVal;
		}

		public static List<Bundle> Bundles
		{
			get
			{
				// A shallow copy: callers can reorder the list, but they share the Bundle objects.
				return new List<Bundle>(bundles);
			}
		}

		public static List<Bundle> StoreBundles
		{
			get
			{
				List<Bundle> retVal = new List<Bundle>();

				bool isEditorBypass = Core.Environment.Instance.CurrentEnvironment == Core.Environment.Environments.Dev && Application.isEditor;
				bool hasSucceededAtLeastOneRealMoneyPurchase = false;

				// A purchase of any starter bundle, as recorded in the activity log, unlocks
				// one-time-only bundles further down.
				List<Bundle> starterBundles = FindBundles("starter");
				for (int i = 0; i < starterBundles.Count; ++i)
				{
					if (PlayerActivityLog.HasPerformedActivity(starterBundles[i].Id))
					{
						hasSucceededAtLeastOneRealMoneyPurchase = true;
						break;
					}
				}

				// Add relevant bundles to the main store.
				foreach (Bundle bundle in bundles)
				{
					// Determine if this bundle is active.
					if (!bundle.Active || !bundle.ShowInStore)
					{
						continue;
					}

					if (bundle.Type == "starter" && !Core.RuntimeManager.IsFeatureEnabled("starterPacks"))
					{
						// Hide starter packs ot of the store
						continue;
					}

					if (bundle.Type == "one-time" && !Core.RuntimeManager.IsFeatureEnabled("oneTimeSales"))
					{
						// Hide one-time bundles out of the store
						continue;
					}

					// Determine if this bundle is one-time only and hasn't already been purchased
					if (bundle.OneTimeOnly && (!hasSucceededAtLeastOneRealMoneyPurchase || PlayerActivityLog.HasPerformedActivity(bundle.Id)))
					{
						// A one-time-only bundle is shown only after a starter purchase, and it
						// disappears once it has been bought itself.
						continue;
					}

					// Get the price.
					if (isEditorBypass)
					{
						bundle.FormattedPrice = Localization.Get("free");
						retVal.Add(bundle);
					}
					else if (PaymentsManager.IsStoreBundle(bundle))
					{
						// Outside the editor bypass, only store bundles with a found price reach
						// retVal. Other bundles have no branch and are left out.
						bundle.FormattedPrice = PaymentsManager.FindFormattedPrice(bundle);
						if (string.IsNullOrEmpty(bundle.FormattedPrice))
						{
							Core.Logger.Log(LOG_CATEGORY, "Cannot find formatted price for bundle: " + bundle.Id);
							continue;
						}
						retVal.Add(bundle);
					}
				}

				retVal.Sort(Bundle.PrioritySort);
				return retVal;
			}
		}
	}
}
