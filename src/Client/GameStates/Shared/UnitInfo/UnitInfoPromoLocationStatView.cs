/*
 * Lists every drop location of the unit's promotion material in a scroll view. Init finds the
 * scroll content and hides both the template row and the "not currently dropped" message.
 * UpdateView fetches the drop defs for the unit's id, clones the template once per def, then
 * initialises and fills each clone. It shows the message only when there are no defs. Show replays
 * each row's lock or disable animation when the view appears, and Dispose destroys the clones.
 */
using UnityEngine;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;

namespace Poker.Client.GameStates.Shared.UnitInfo
{   
    public class UnitInfoPromoLocationStatView : BaseUnitInfoStatView
    {
        DALVEROScrollRect scrollRect;
        Transform scrollContent;
        UnitInfoPromoLocationItem templatePromoLocationItem;
        UnitInfoPromoLocationItem[] promoLocationItems;
        TextMeshProUGUI txtNotCurrentlyDropped;

        public override void Init()
        {
            base.Init();

            scrollRect = transform.GetComponent<DALVEROScrollRect>();
            scrollContent = scrollRect.transform.Find("Content");
            templatePromoLocationItem = transform.FindChildComponent<UnitInfoPromoLocationItem>("Content/PromotionMissionItem");
            // The template stays hidden and is used only as the source for clones, each of which
            // is activated when created.
            templatePromoLocationItem.gameObject.SetActive(false);
            txtNotCurrentlyDropped = transform.FindChildComponent<TextMeshProUGUI>("Content/MaterialNotCurrentlyDropped");
            txtNotCurrentlyDropped.gameObject.SetActive(false);
        }

        public override void Dispose()
        {
            base.Dispose();

            if (promoLocationItems != null)
            {
                for (int i = 0; i < promoLocationItems.Length; i++)
                {
                    // Detaching first takes the row out of the layout at once, because
                    // Object.Destroy only takes effect at the end of the frame.
                    promoLocationItems[i].transform.SetParent(null);
                    Object.Destroy(promoLocationItems[i].gameObject);
                }
            }
        }

        public override void UpdateView(PlayerUnitVO playerUnitVO, EnemyUnitVO pvpUnitVO)
        {
            base.UpdateView(playerUnitVO, pvpUnitVO);

            // Keyed on the unit def's id, so playerUnitVO must not be null.
            ItemDropDef[] itemDropDefArray = ItemDropManager.FindItemDropDefs_ByItemId(playerUnitVO.UnitDef.Id, ItemDropDef.ItemDropTypeEnum.None);
            promoLocationItems = new UnitInfoPromoLocationItem[itemDropDefArray.Length];

            for (int i = 0; i < itemDropDefArray.Length; i++)
            {
                ItemDropDef itemDropDef = itemDropDefArray[i];
                UnitInfoPromoLocationItem item = Object.Instantiate(templatePromoLocationItem.gameObject as GameObject).GetComponent<UnitInfoPromoLocationItem>();
                item.gameObject.SetActive(true);
                // With worldPositionStays false, the clone keeps its local layout values under the
                // scroll content.
                item.transform.SetParent(scrollContent.transform, false);
                // Init runs before UpdateView because UpdateView writes to the child references
                // that Init caches.
                item.Init();
                item.UpdateView(itemDropDef);

                promoLocationItems[i] = item;
            }

            // The message appears only when no drop defs were found.
            if (promoLocationItems.Length == 0)
            {
                txtNotCurrentlyDropped.gameObject.SetActive(true);
            }
            else
            {
                txtNotCurrentlyDropped.gameObject.SetActive(false);
            }
        }

        public override void Show(bool show)
        {
            base.Show(show);

            // Hiding needs only the base handling; the rows are refreshed only when the view is
            // shown.
            if (!show)
            {
                return;
            }

            if (promoLocationItems != null)
            {
                for (int i = 0; i < promoLocationItems.Length; i++)
                {
                    promoLocationItems[i].Show();
                }
            }
        }
    }
}
