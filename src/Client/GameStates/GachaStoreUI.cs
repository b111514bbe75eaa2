/*
 * Scrolling list of store entries. Init creates one GachaStoreItem under the scroll content for
 * each active definition of the owning state, then checks for the tutorial tip one frame later.
 * Clicks on an item are passed outward as GachaSelected. An item whose event has ended is removed.
 * The back key returns home only when no tutorial tip is showing. Dispose tears down every item
 * and must run before the UI is destroyed.
 */
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Core;

namespace Poker.Client.GameStates
{
    public class GachaStoreUI : BaseGameStateUI<GachaStoreState>
    {
        #region Variables

        public const string LOG_CATEGORY = "GachaStoreUI";

        /// <summary>
        /// Assigned by GachaStoreState after a short delay; until then it is null and clicks are
        /// ignored.
        /// </summary>
        public Action<GachaDef> GachaSelected;

        private Transform cachedTransform;

        private List<GachaStoreItem> items = new List<GachaStoreItem>();
        private DALVEROScrollRect scrollRect;
        private Transform scrollContent;

        #endregion

        #region IUI

        public override void Init()
        {
            cachedTransform = transform;
            // Needs a scroll view at Content/ScrollView with a Content child, which becomes the
            // parent of every item.
            scrollRect = GameObjectUtils.FindChildComponent<DALVEROScrollRect>(cachedTransform, "Content/ScrollView");
            scrollContent = scrollRect.transform.FindChild("Content");

            // Entries appear in the order of ActiveGachaDefs; a definition whose prefab or
            // component is missing is logged and skipped.
            foreach (GachaDef gachaDef in state.ActiveGachaDefs)
            {
                AddStoreItem(gachaDef);
            }
            StartCoroutine(TryShowFTUE());

            base.Init();
        }

        public override void Dispose()
        {
            foreach (var item in items)
            {
                item.Click -= OnClickGacha;
                item.EventFinished -= OnEventFinished;
                item.Dispose();
                Destroy(item.gameObject);
            }

            items = null;
            ESCKeyHandler.RemoveListener(OnBackButtonClicked);

            base.Dispose();
        }

        #endregion

        #region Private Methods

        private GachaStoreItem AddStoreItem(GachaDef gachaDef)
        {
            GameObject itemGO = AssetManager.Instantiate<GameObject>(gachaDef.StoreFrontPrefabAssetKey);
            
            if(itemGO == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Unable to instantiate GameObject for gacha type " + gachaDef.GachaType);
                return null;
            }
            
            GachaStoreItem item = itemGO.GetComponent<GachaStoreItem>();
            
            if(item == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Missing GachaStoreItem component for gacha type " + gachaDef.GachaType);
                return null;
            }
            // Unity names instances with a "(Clone)" suffix, and everything from that suffix on is
            // cut: "PremiumEntry(Clone)" becomes "PremiumEntry".
            int cloneIndex = item.gameObject.name.IndexOf("(Clone)");
            if (cloneIndex >= 0)
            {
                item.gameObject.name = item.gameObject.name.Remove(cloneIndex);
            }
            // Passing false keeps the prefab's local layout values instead of its world position.
            item.transform.SetParent(scrollContent, false);
            // Handlers are attached and the item is listed before Init, so any callback fired from
            // Init already finds both in place.
            item.Click += OnClickGacha;
            item.EventFinished += OnEventFinished;
            items.Add(item);
            item.Init(gachaDef);
          
            return item;
        }

        /// <summary>
        /// Unhooks the entry, optionally removes it from items, hides and disposes it, then
        /// destroys its GachaStoreItem component.
        /// </summary>
        private void DisposeItem(GachaStoreItem storeItem, bool removeFromList = true)
        {
            storeItem.Click -= OnClickGacha;
            storeItem.EventFinished -= OnEventFinished;

            if (removeFromList && items.Contains(storeItem))
            {
                items.Remove(storeItem);
            }
            
            storeItem.gameObject.SetActive(false);
            storeItem.Dispose();
            Destroy(storeItem);
        }

        public IEnumerator TryShowFTUE()
        {
            // Waiting until the end of the frame lets the new items take their layout before a tip
            // is placed on one of them.
            yield return new WaitForEndOfFrame();
            var showFTUE = false;
            // Every item is asked, not only until the first true, so every non-premium entry gets
            // dimmed.
            foreach (GachaStoreItem item in items)
            {
                if (item.TryShowFTUE())
                {
                    showFTUE = true;
                }
            }
            // While a tip is showing, the list cannot scroll and no back-key listener is
            // registered.
            if (showFTUE)
            {
                scrollRect.IsScrollable = false;
            }
            else
            {
                ESCKeyHandler.AddListener(OnBackButtonClicked);
            }
        }

        #endregion

        #region Event Handlers
        
        private void OnClickGacha(GachaStoreItem gachaStoreItem)
        {
            if (GachaSelected != null)
            {
                GachaSelected( gachaStoreItem.GachaDef );
            }
        }

        private void OnBackButtonClicked()
        {
            if (!ESCKeyHandler.CanExitState)
            {
                return;
            }
            ESCKeyHandler.RemoveListener(OnClickBack);
            OverlayUI.Instance.OnClickHome();
        }

        /// <summary>
        /// Reached when an item's countdown ends; the item leaves the list and is disposed.
        /// </summary>
        private void OnEventFinished(GachaStoreItem gachaStoreItem)
        {
            gachaStoreItem.EventFinished -= OnEventFinished;
            DisposeItem(gachaStoreItem, true);
        }
        #endregion
    }
}
