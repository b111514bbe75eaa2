/*
 * Store row for a one-time sale bundle. It shows the sale price beside the regular bundle's price
 * and labels the offer as a sale, while clicks and cleanup come from the base row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.UI
{
	public class PremiumCurrencyStoreOneTimeOnlyItem : PremiumCurrencyStoreItem
	{
		/// <summary>
		/// This field is separate from the base class's cachedTransform, which this Init leaves
		/// unset.
		/// </summary>
		private Transform cachedTransform = null;

		/// <summary>
		/// Overloads rather than overrides the base Init, so a call to Init(bundle) would run the
		/// base layout instead. The quantity counts every item of type PremiumCurrency, not only
		/// base items, and nonSaleBundle must not be null because its price is read directly.
		/// </summary>
		public void Init(Bundle bundle, Bundle nonSaleBundle)
		{
			this.bundle = bundle;
			cachedTransform = transform;

			int totalBaseBundleQuantity = bundle.GetTotalQuantityByItemType("PremiumCurrency");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "ItemTextContainer/ItemCount").text = totalBaseBundleQuantity.ToString();
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "ItemTextContainer/ItemName").text = totalBaseBundleQuantity == 1 ? Localization.Get("hard_currency_singular") : Localization.Get("hard_currency_plural");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Button1/PriceTextContainer/PriceText").text = bundle.FormattedPrice;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Button1/StrikethroughText").text = nonSaleBundle.FormattedPrice;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform,	"Image/SaleText").text = Localization.Get("sale");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "BonusText").text = Localization.Get("one_time_only_sale");
			
            GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Image").sprite = ResourceManager<Sprite>.LoadAndGet(bundle.ImagePath);
		}

		/// <summary>
		/// Only calls the base, which frees the sprite loaded from the bundle's image path here.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}
	}
}
