/*
 * Navigator popup shown when the inventory holds more units than its limit. After the base setup,
 * it fills in the unit count against the limit and a message saying how far over the limit the
 * player is.
 */
using Core;
using Poker.Client.Managers;
using Poker.Shared.DataModel;
using System;
using TMPro;
using UnityEngine;

namespace Poker.Client.UI
{
    public class OverCapacityNavigatorPopup : NavigatorPopup {
        public override void Initialize(Action<DeepLinkManager.Categories> clickCallback)
        {
            base.Initialize(clickCallback);

            int inventoryItemCount = PlayerModel.Instance.Inventory.UnitCount;
            int currentInventoryCapacity = PlayerModel.Instance.InventoryLimit;
            // Worked example: 105 units with a limit of 100 gives 5, so the text uses
            // over_cap_by_n with "5". Exactly 1 over uses the separate over_cap_by_1 key.
            int amountOverCapacity = inventoryItemCount - currentInventoryCapacity;
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Content/Capacity/Value").text = Localization.Get(
                "percentage",
                new StringList {
                    inventoryItemCount.ToString(),
                    currentInventoryCapacity.ToString() });

            if (amountOverCapacity == 1)
            {
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Content/Text").text =
                    Localization.Get("over_cap_by_1");
            }
            else
            {
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Content/Text").text = Localization.Get(
                    "over_cap_by_n",
                    new StringList { amountOverCapacity.ToString() });
            }
        }
    }
}
