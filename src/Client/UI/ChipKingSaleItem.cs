/*
 * Gem store row for the Chip King sale bundle: its name, description, image and price. A tap raises
 * ClickedEvent with the bundle, like the other store rows.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.UI
{
	public class ChipKingSaleItem : PremiumCurrencyStoreItem
	{
		public override void Init(Bundle bundle)
		{
			this.bundle = bundle;
			cachedTransform = transform;

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "ItemTextContainer/ItemName").text = Localization.Get(bundle.DisplayNameId);
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "ItemTextContainer/ItemDescription").text = Localization.Get(bundle.DisplayDescriptionId);
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Button1/Text").text = bundle.FormattedPrice;
			GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Image").sprite = ResourceManager<Sprite>.LoadAndGet(bundle.ImagePath);
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Button1").onClick.AddListener(OnClicked);
		}
	}
}
