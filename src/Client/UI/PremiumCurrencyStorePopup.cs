/*
 * Builds the premium currency store list and routes its button presses to caller callbacks.
 * Initialize empties the scroll content, then appends rows in a fixed order. First comes a chip
 * king sale row and then a starter pack row, each only when the player qualifies and the feature
 * is on. Last comes one row per store bundle, with sale bundles using the one-time layout. Every
 * row's click is wired to OnBundleClicked, which forwards the bundle, and CleanupScroller unhooks,
 * disposes and destroys the rows both at start and on Dispose.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.UI
{
    public class PremiumCurrencyStorePopup : AnimatedPopup
    {
		public static readonly string UniqueID = "UI/Popup/PremiumCurrencyStore/PremiumCurrencyStorePopup";

		private Action onExitClicked = null;
		private PremiumCurrencyStoreItem.ClickedDelegate premiumCurrencySelectedCallback = null;
		private RectTransform scrollerContent = null;


		public PremiumCurrencyStorePopup Initialize(PremiumCurrencyStoreItem.ClickedDelegate onPremiumCurrencySelected, Action onExitClick)
		{
			base.Initialize();

			gameObject.SetActive(true);

			premiumCurrencySelectedCallback = onPremiumCurrencySelected;
			onExitClicked = onExitClick;

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/TitleBar/Title/TitleText").text = Localization.Get("gem_store_title");
			scrollerContent = GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/ScrollView/Content");

			// Clears any rows already under the content, so a repeated Initialize does not stack
			// duplicate rows.
			CleanupScroller();
			
			if(PlayerModel.Instance.ChipKingSaleAvailable && Core.RuntimeManager.IsFeatureEnabled("chipKingSale"))
			{
				ChipKingSaleItem chipKingSaleItem = ObjectManager.Instantiate("UI/Popup/PremiumCurrencyStore/ChipKingSaleItem").GetComponent<ChipKingSaleItem>();
				chipKingSaleItem.Init(ItemManager.FindBundle("store_bundle_chip_king_sale"));
				chipKingSaleItem.ClickedEvent += OnBundleClicked;
				chipKingSaleItem.transform.SetParent(scrollerContent, false);
			}
			if(PlayerModel.Instance.StarterPackAvailable && Core.RuntimeManager.IsFeatureEnabled("starterPacks"))
			{
				Bundle starterPackBundle = ItemManager.FindBundle(PlayerModel.Instance.StarterPackId);
				// The starter pack row is skipped when the player's pack id matches no bundle.
				if (starterPackBundle != null)
				{
					PremiumCurrencyStoreStarterPackItem premiumCurrencyStoreStarterPackItem = ObjectManager.Instantiate("UI/Popup/PremiumCurrencyStore/StarterPackItem").GetComponent<PremiumCurrencyStoreStarterPackItem>();
					premiumCurrencyStoreStarterPackItem.Init(starterPackBundle);
					premiumCurrencyStoreStarterPackItem.ClickedEvent += OnBundleClicked;
					premiumCurrencyStoreStarterPackItem.transform.SetParent(scrollerContent, false);
				}
			}

			List<Bundle> storeBundles = ItemManager.StoreBundles;
			if (storeBundles.Count > 0)
			{
				foreach (Bundle bundle in storeBundles)
				{
					// OneTimeOnly bundles look up their regular-price counterpart to supply the
					// struck-through price.
					if (bundle.OneTimeOnly)
					{
						Bundle nonSaleBundle = ItemManager.FindBundle(bundle.NonSaleBundleId);
						PremiumCurrencyStoreOneTimeOnlyItem premiumCurrencyStoreOneTimeOnlyItem = ObjectManager.Instantiate("UI/Popup/PremiumCurrencyStore/PremiumCurrencyStoreOneTimeOnlyItem").GetComponent<PremiumCurrencyStoreOneTimeOnlyItem>();
						premiumCurrencyStoreOneTimeOnlyItem.Init(bundle, nonSaleBundle);
						premiumCurrencyStoreOneTimeOnlyItem.ClickedEvent += OnBundleClicked;
						premiumCurrencyStoreOneTimeOnlyItem.transform.SetParent(scrollerContent, false);
					}
					else
					{
						PremiumCurrencyStoreItem premiumCurrencyStoreItem = ObjectManager.Instantiate("UI/Popup/PremiumCurrencyStore/PremiumCurrencyStoreItem").GetComponent<PremiumCurrencyStoreItem>();
						premiumCurrencyStoreItem.Init(bundle);
						premiumCurrencyStoreItem.ClickedEvent += OnBundleClicked;
						premiumCurrencyStoreItem.transform.SetParent(scrollerContent, false);
					}
				}
			}

			return this;
		}

		public override void Dispose()
		{
			// Object.Destroy in the base takes effect only at the end of the frame, so
			// scrollerContent is still usable by CleanupScroller afterwards.
			base.Dispose();

			CleanupScroller();
			onExitClicked = null;
		}

		private void CleanupScroller()
		{
			// Each row is detached before Destroy because destruction is deferred; without
			// SetParent(null), childCount would not drop and this loop would never end.
			while (scrollerContent.childCount > 0)
			{
				Transform child = scrollerContent.GetChild(0);
				PremiumCurrencyStoreItem cellItem = child.GetComponent<PremiumCurrencyStoreItem>();
				// Children without a PremiumCurrencyStoreItem component are only detached and
				// destroyed.
				if(cellItem != null)
				{
					cellItem.ClickedEvent -= OnBundleClicked;
					cellItem.Dispose();
				}

				child.SetParent(null);
				Destroy(child.gameObject);
			}
		}

		public void OnBundleClicked(Bundle bundle)
		{
			// Forwards only when a selection callback was given; with a null callback, clicks do
			// nothing.
			if (premiumCurrencySelectedCallback != null)
			{
				premiumCurrencySelectedCallback(bundle);
			}
		}

		public void OnExitBtnClicked()
		{
			if (onExitClicked != null)
			{
				onExitClicked();
			}
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}
    }
}
