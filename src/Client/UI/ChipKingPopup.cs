/*
 * Offers the Chip King sale bundle on its own: its name, description and price, a purchase
 * button and an exit button. The buttons only report the click; the state runs the purchase.
 */
using System;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.UI
{
	public class ChipKingPopup : AnimatedPopup
	{
		public static readonly string UniqueID = "UI/Popup/ChipKingPopup/ChipKingPopup";

		private Action onPurchaseClick;
		private Action onExitClick;

		public ChipKingPopup Initialize(Bundle bundle, Action onPurchaseClick, Action onExitClick)
		{
			Initialize();
			gameObject.SetActive(true);

			this.onPurchaseClick = onPurchaseClick;
			this.onExitClick = onExitClick;

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/TitleBar/Title/TitleText").text = Localization.Get(bundle.DisplayNameId);
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Text").text = Localization.Get(bundle.DisplayDescriptionId);
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/PurchaseButton/Text").text = bundle.FormattedPrice;
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/PurchaseButton").onClick.AddListener(OnPurchaseClicked);
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ExitButton").onClick.AddListener(OnExitClicked);

			return this;
		}

		public void OnPurchaseClicked()
		{
			if (onPurchaseClick != null)
			{
				onPurchaseClick();
			}
		}

		public void OnExitClicked()
		{
			if (onExitClick != null)
			{
				onExitClick();
			}
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}
	}
}
