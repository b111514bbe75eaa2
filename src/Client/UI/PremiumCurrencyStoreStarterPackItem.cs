/*
 * Store row for a starter pack bundle. It lists the premium currency count, the unit count with a
 * card preview of the first unit, the coin count and the price.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.UI
{
	public class PremiumCurrencyStoreStarterPackItem : PremiumCurrencyStoreItem
	{
		private UICard card = null;
		
		public PremiumCurrencyStoreStarterPackItem()
		{
		}

		/// <summary>
		/// Replaces the base Init entirely, so no base-quantity text, bonus line or sprite is set
		/// here, and cachedTransform stays unset.
		/// </summary>
		public override void Init (Bundle bundle)
		{
			this.bundle = bundle;
			// One slot is reused as the argument for each localized string and is overwritten
			// before every call that takes it.
			StringList stringList = new StringList() { string.Empty };

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Item1/QtyText").text = bundle.GetTotalQuantityByItemType("PremiumCurrency").ToString();
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Item1/Name").text = Localization.Get("hard_currency_count_plural", null);

			stringList[0] = bundle.GetTotalQuantityByItemType("Unit").ToString();
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Item2/QtyText").text = Localization.Get("times_n", stringList);

			List<Bundle.BundleItem> bundleItems = bundle.GetAllItemsByItemType("Unit");
			// Only the first Unit item is shown on the card; with none, card stays null and
			// Dispose skips it.
			if (bundleItems.Count > 0)
			{
				card = GameObjectUtils.FindChildComponent<UICard>(transform, "Item2/UICard");
				card.Init(UnitManager.GetPlayerUnitDef(bundleItems[0].ItemId));
			}

			stringList[0] = bundle.GetTotalQuantityByItemType("SoftCurrency").ToString();
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Item4/Name").text = Localization.Get("n_coins", stringList);

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Button1/PriceTextContainer/PriceText").text = bundle.FormattedPrice;
			stringList[0] = bundle.DisplayNameId;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Button1/PercentageSavings").text = Localization.Get("percent_savings", stringList);
		}

		public override void Dispose()
		{
			// The base clears click subscribers first, then the card preview is disposed.
			base.Dispose();

			if (card != null)
			{
				card.Dispose();
				card = null;
			}
		}
	}
}
