/*
 * Fills a prize-box store tile with localized title, description and sale text from its
 * definition. It also sets the tile's alert badge to the number of draws the given currency amount
 * can pay for, counted from the stored claimed count.
 */
using Poker.Shared.DataModel;
using Core;
using Poker.Shared.Managers;
using UnityEngine;

namespace Poker.Client.GameStates
{
	public class GachaBoxStoreItem : GachaStoreItem
	{
        public GachaBoxStoreItem()
        {

        }

        public override void Init(GachaDef gachaDef)
        {
            base.Init(gachaDef);

            string titleStr = Localization.Get(gachaDef.StoreTitleId);
            string descriptionStr = Localization.Get(gachaDef.StoreDescriptionId);
            string boxSaleStr = Localization.Get(gachaDef.StoreSaleId);
	
            GameObjectUtils.FindChildComponent<TMPro.TextMeshProUGUI>(transform, "Title").text = titleStr;
			GameObjectUtils.FindChildComponent<TMPro.TextMeshProUGUI>(transform,"TextLayout/DescriptionText").text = descriptionStr;
			GameObjectUtils.FindChildComponent<TMPro.TextMeshProUGUI>(transform, "TextLayout/SaleText").text = boxSaleStr;
		}

        public override void UpdateAlert(int currencyAmount)
        {
            // The badge is hidden when no definition is set, or when the box costs PvP currency
            // and PvP is still locked. && binds tighter than ||, so the PvP unlock test applies
            // only to PvP boxes.
            if (gachaDef == null || 
                gachaDef.CurrencyType == PlayerModel.CurrencyTypes.PvP && !PlayerModel.Instance.IsPvPUnlocked)
            {
                alertNotif.gameObject.SetActive(false);
                return;
            }

            // GachaBoxState updates this stored count after each draw and sets it to 0 after a
            // reset, so the affordable count starts from the next unclaimed draw's price.
            var currentCount = GachaDefinitionManager.GetGachaBoxClaimedCount(gachaDef);
            var nextCount = GachaDefinitionManager.GetAvailableGachaBoxCount(gachaDef, currencyAmount, currentCount);
            AlertCountManager.SetAlertCount(alertNotifId, nextCount);
            alertNotif.UpdateView();
        }
    }
}
