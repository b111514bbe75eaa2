/*
 * Fills a standard recruit store tile. After the base GachaStoreItem setup, it localizes the
 * definition's title, description and sale ids and writes them into the three text objects under
 * TextLayout.
 */
using Core;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using DataModel = Poker.Shared.DataModel;
using TMPro;

namespace Poker.Client.GameStates
{
    public class GachaStandardStoreItem : GachaStoreItem
    {
        public GachaStandardStoreItem() { }

        public override void Init(DataModel.GachaDef gachaDef)
        {
            base.Init(gachaDef);

            // A null or empty id skips the lookup and leaves that label blank.
            string titleId             = string.IsNullOrEmpty(gachaDef.StoreTitleId)       ? string.Empty : Localization.Get(gachaDef.StoreTitleId);
            string descriptionId       = string.IsNullOrEmpty(gachaDef.StoreDescriptionId) ? string.Empty : Localization.Get(gachaDef.StoreDescriptionId);
            string saleId              = string.IsNullOrEmpty(gachaDef.StoreSaleId)        ? string.Empty : Localization.Get(gachaDef.StoreSaleId);

            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "TextLayout/Title").text            = titleId;
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "TextLayout/DescriptionText").text = descriptionId;
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "TextLayout/SaleText").text        = saleId;
        }
    }
}
