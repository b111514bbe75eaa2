/*
 * Builds and shows a popup listing the day's news entries. Initialize stores the callbacks, puts
 * the popup behind the loading panel and shows that panel. After half a second it preloads each
 * distinct layout prefab. When loading finishes, or at once if there is nothing to load, each
 * entry is instantiated, set up and put in the scroll content. Visible entries are then marked
 * seen, the list is aligned to the bottom and the popup is shown. CleanUp undoes this, then
 * unloads unused resources and runs garbage collection over later frames.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.GameStates.MOTD;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AssetLoadProxy = Core.AssetManager.AssetLoadProxy;
using UnityCanvasGroup = UnityEngine.CanvasGroup;
using Logger = Core.Logger;
using UnityObject = UnityEngine.Object;

#endregion

namespace Poker.Client.UI
{
    /// <summary>
    ///     Shows a list of Message of the Day items, along with their title, description, layout update based off the anchor
    ///     tags provided on each item.
    /// </summary>
    public class MOTDPopup : AnimatedPopup
    {
        #region constants

        public static readonly string UniqueID = "UI/MOTD/MOTDPopup";
        public const string LOG_CATEGORY = "MOTD Popup";

        #endregion

        #region fields

        /// <summary>
        /// Assigned only when at least one prefab was preloaded; with an empty list it stays null
        /// and CleanUp unloads nothing.
        /// </summary>
        private AssetLoadProxy assetLoadProxy;

        private Action onExitBtnClick;

        private BaseMOTDScrollItem.CTAClickedDelegate onCTAClicked;

        private List<MOTDEntryDef> sortedMOTDList;

        private RectTransform scrollView, scrollContent;

        private TextMeshProUGUI txtFldTitle;

        /// <summary>
        /// Handed to MOTDScrollRect.Init once the items exist; defaults to true unless Initialize
        /// is told otherwise.
        /// </summary>
        private bool shouldCountViews = true;
        private bool shouldIgnoreCooldown;

        #endregion

        #region methods

        public MOTDPopup Initialize(Action onExitBtnClick, BaseMOTDScrollItem.CTAClickedDelegate onCTAClicked,
            bool shouldCountViews = true, bool shouldIgnoreCooldown = false)
        {
            base.Initialize();

            gameObject.SetActive(true);

            this.onExitBtnClick = onExitBtnClick;
            this.onCTAClicked = onCTAClicked;
            this.shouldCountViews = shouldCountViews;
            this.shouldIgnoreCooldown = shouldIgnoreCooldown;

            // Puts the popup just before the loading panel in the parent's child order, so the
            // panel, a later sibling, draws over it. For example, a panel at index 4 moves the
            // popup to index 3, and a panel at index 0 moves it to 0.
            Transform loadingPanelTransform = cachedTransform.parent.FindChild("LoadingPanel");
            if (loadingPanelTransform != null)
            {
                int currentSibilingIndex = loadingPanelTransform.GetSiblingIndex();
                if (currentSibilingIndex > 0)
                {
                    cachedTransform.SetSiblingIndex(currentSibilingIndex - 1);
                }
                else
                {
                    cachedTransform.SetSiblingIndex(0);
                }
            }

            OverlayUI.Instance.ShowSimpleLoadingPanel();

            scrollView = GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/Content/ScrollView");
            scrollContent = GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/Content/ScrollView/Content");

            txtFldTitle = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/TitleBar/Title");
            if (txtFldTitle != null)
            {
                txtFldTitle.text = Localization.Get("motd_title");
            }

            // The popup stays hidden behind the loading panel until OnInitialize calls Show after
            // loading.
            DelayedCallController.DelayCall(0.5f, OnPreloadAssets);

            return this;
        }

        private void OnPreloadAssets()
        {
            //sort the MOTD list by date/priority
            sortedMOTDList = MOTDManager.GetSortedMOTDList(shouldIgnoreCooldown);
            //get a list of the MOTD prefabs
            StringList MOTDAssetIDList = new StringList();
            // Removes repeated prefab IDs. Entries A, B, A that share A's prefab give a list of
            // two IDs, so each prefab is loaded once.
            foreach (MOTDEntryDef MOTDItem in sortedMOTDList)
            {
                if (!MOTDAssetIDList.Contains(MOTDItem.PrefabAssetID))
                {
                    MOTDAssetIDList.Add(MOTDItem.PrefabAssetID);
                }
            }
            //preload MOTD prefabs
            if (MOTDAssetIDList.Count > 0)
            {
                assetLoadProxy = AssetManager.PreloadAssets(MOTDAssetIDList, OnAssetManagerPreloadComplete, true);
            }
            else
            {
                // With no prefabs to load, AssetManager is skipped and the items are built at
                // once.
                OnPreloadAssetsComplete();
            }
        }

        /// <summary>
        /// The proxy passed in is not used, because the field was already set from PreloadAssets'
        /// return value.
        /// </summary>
        private void OnAssetManagerPreloadComplete(AssetLoadProxy assetLoadProxy)
        {
            OnPreloadAssetsComplete();
        }

        private void OnPreloadAssetsComplete()
        {
            OnInitialize();
            // The escape listener is added only after the items are built, so escape does nothing
            // here while loading.
            ESCKeyHandler.AddListener(OnExitButtonClicked);
        }

        private void OnInitialize()
        {
            foreach (MOTDEntryDef MOTDEntryDef in sortedMOTDList)
            {
                //instantiate prefab
                GameObject MOTDScrollItem = AssetManager.Instantiate<GameObject>(MOTDEntryDef.PrefabAssetID);
                if (MOTDScrollItem != null)
                {
                    BaseMOTDScrollItem MOTDScrollItemClass = MOTDScrollItem.GetComponent<BaseMOTDScrollItem>();
                    if (MOTDScrollItemClass != null)
                    {
                        // Init returning false rejects the entry and destroys its instance.
                        // Entries that fail are skipped while the others still appear.
                        if (MOTDScrollItemClass.Init(MOTDEntryDef, onCTAClicked))
                        {
                            AddScrollItem(MOTDScrollItemClass);
                        }
                        else
                        {
                            Destroy(MOTDScrollItemClass.gameObject);
                        }
                    }
                    else
                    {
                        Logger.LogError(LOG_CATEGORY,
                            "MOTD Prefab did not have an instance of BaseMOTDScrollItem or a derived class.");
                    }
                }
                else
                {
                    Logger.Log(LOG_CATEGORY, "Couldn't instantiate MOTD prefab!");
                }
            }

            // Needs a MOTDScrollRect on the scroll view. It runs after every item is parented so
            // it sees the full content.
            scrollView.GetComponent<MOTDScrollRect>().Init(shouldCountViews);

            MarkVisibleMOTDItemsAsSeen();

            OverlayUI.Instance.HideSimpleLoadingPanel();

            scrollView.GetComponent<DALVEROScrollRect>().Align(DALVEROScrollRectNew.Alignment.Bottom);
            Show();
        }

        public void AddScrollItem(BaseMOTDScrollItem motdScrollItem)
        {
            // SetParent keeps world scale by default and so can change local scale. Resetting it
            // to one makes the item take the content's scale.
            motdScrollItem.transform.SetParent(scrollContent.transform);
            motdScrollItem.transform.localScale = Vector3.one;
        }

        public void MarkVisibleMOTDItemsAsSeen()
        {
            scrollView.GetComponent<MOTDScrollRect>().MarkVisibleMOTDItemsAsSeen();
        }

        /// <summary>
        /// Called by both the exit button and the escape key. It doesn't close the popup itself;
        /// the callback decides what happens.
        /// </summary>
        public void OnExitButtonClicked()
        {
            if (onExitBtnClick != null)
            {
                onExitBtnClick.Invoke();
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();


            ESCKeyHandler.RemoveListener(OnExitButtonClicked);

            if (assetLoadProxy != null)
            {
                AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);
            }

            // Each item is detached before Destroy, which is deferred to the end of the frame, so
            // it leaves the content at once.
            foreach (BaseMOTDScrollItem item in scrollContent.GetComponentsInChildren<BaseMOTDScrollItem>())
            {
                item.Dispose();
                item.transform.SetParent(null);
                Destroy(item.gameObject);
            }
            // Runs on MonoBehaviourProxy.Instance instead of this popup, so the coroutine isn't
            // tied to this popup's lifetime.
            MonoBehaviourProxy.Instance.StartCoroutine(DelayCleanup());
        }

        public IEnumerator DelayCleanup()
        {
            // Waits a frame so objects destroyed above are gone before unused assets are unloaded
            // and memory is collected.
            yield return new WaitForEndOfFrame();
            Resources.UnloadUnusedAssets();
            yield return new WaitForEndOfFrame();
            GC.Collect();
        }

        public override string GetUniqueID()
        {
            return UniqueID;
        }

        #endregion
    }
}
