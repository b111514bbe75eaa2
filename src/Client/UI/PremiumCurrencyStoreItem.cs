/*
 * Fills one store row from a bundle and reports clicks on it. Init writes the base-item quantity,
 * a singular or plural currency name, the formatted price and a sprite loaded through
 * ResourceManager by the bundle's image path. OnClicked raises ClickedEvent with that same bundle.
 * Dispose clears the subscribers and frees the sprite by the same path.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.UI
{
	public class PremiumCurrencyStoreItem : MonoBehaviour
    {
		public delegate void ClickedDelegate(Bundle bundle);

		public event ClickedDelegate ClickedEvent;

		protected Bundle bundle = null;
		protected Transform cachedTransform = null;
        
        public PremiumCurrencyStoreItem()
		{
		}

		public virtual void Init(Bundle bundle)
		{
			this.bundle = bundle;
			cachedTransform = transform;

			int totalBaseBundleQuantity = bundle.GetTotalQuantityByBundleItemType(Bundle.BundleItem.BundleItemTypes.Base);
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "ItemTextContainer/ItemCount").text = totalBaseBundleQuantity.ToString();
			// A total of exactly 1 takes the singular key; 0, 2 or more take the plural one.
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "ItemTextContainer/ItemName").text = totalBaseBundleQuantity == 1 ? Localization.Get("hard_currency_singular") : Localization.Get("hard_currency_plural");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Button1/Text").text = bundle.FormattedPrice;
			GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Image").sprite = ResourceManager<Sprite>.LoadAndGet(bundle.ImagePath);

			int totalBonusBundleQuantity = bundle.GetTotalQuantityByBundleItemType(Bundle.BundleItem.BundleItemTypes.Bonus);
			// With a bonus total of 10, the localized bonus line gets "10" and the plural name as
			// its two arguments; at zero the text is emptied.
			if(totalBonusBundleQuantity > 0)
			{
				StringList stringList = new StringList() { totalBonusBundleQuantity.ToString(), totalBonusBundleQuantity == 1 ? Localization.Get("hard_currency_singular") : Localization.Get("hard_currency_plural") };
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "BonusText").text = Localization.Get("plus_bonus_currency", stringList);
			}
			else
			{
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "BonusText").text = string.Empty;
			}
		}

		public virtual void Dispose()
		{
			// Clearing ClickedEvent drops every subscriber, including any the owner did not remove
			// itself.
			ClickedEvent = null;

			// Skipped for a row that was never given a bundle, since there is then no image path
			// to free.
			if (bundle != null)
			{
				ResourceManager<Sprite>.FreeResource(bundle.ImagePath);
			}
		}

		public virtual void OnClicked()
		{
			if(ClickedEvent != null)
			{
				ClickedEvent(bundle);
			}
		}
	}
}
