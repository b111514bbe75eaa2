/*
 * Builds the recruit screen's list of offers and relays its items' events to the owning state.
 * Init finds one GachaSelectorItem child per GachaDef.GachaTypes value and subscribes to each
 * item's selection and event-ended signals. It re-raises them as GachaSelectedEvent and
 * GachaEventEnded. UpdateView and TryShowFTUE fan out to every item, and Dispose undoes the
 * subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.Audio;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Poker.Client.GameStates.Overlay;

namespace Poker.Client.GameStates.Gacha
{
	public class GachaSelectorUI : BaseGameStateUI<GachaSelectorState>
	{
        public event GachaSelectorItem.SelectedDelegate GachaSelectedEvent;
        public event Action GachaEventEnded;

        const float SCROLL_CONTAINER_OFFSET = 1f;

        private RectTransform scrollContentRectTransform;
        private DALVEROScrollRect scrollRect;
        private Transform myTransform;
        List<GachaSelectorItem> gachaItems = new List<GachaSelectorItem>();

        void Awake ()
        {
            InitCamera();
        }

        public void Init(string gachaTypeString = null)
        {
            myTransform = this.transform;
            myTransform.SetParent(UIContainer.Instance.transform, false);
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(myTransform, "Navigation/TitleBar/Title/TitleText").text = Localization.Get("recruit");
            scrollContentRectTransform = GameObjectUtils.FindChildComponent<RectTransform>(myTransform, "Content/ScrollView/Content");
            scrollRect = GameObjectUtils.FindChildComponent<DALVEROScrollRect>(myTransform, "Content/ScrollView");

            List<GachaDef.GachaTypes> gachaTypes = EnumUtils.GetValues<GachaDef.GachaTypes>();
            for (int i = 0; i < gachaTypes.Count; ++i)
            {
                // Children are looked up by position: the enum's first value maps to
                // GachaSelectorItem1, the second to GachaSelectorItem2, and so on. An index
                // without a matching child is skipped.
                GachaSelectorItem gachaSelectorItem = GameObjectUtils.FindChildComponent<GachaSelectorItem>(myTransform, "Content/ScrollView/Content/GachaSelectorItem" + (i + 1).ToString());
                if (gachaSelectorItem != null)
                {
                    gachaItems.Add(gachaSelectorItem);
                    gachaSelectorItem.GachaEventEnded += OnGachaEventEnded;
                    gachaSelectorItem.SelectedGachaEvent += OnGachaSelected;
                    gachaSelectorItem.Init(gachaTypes[i]);
                }
            }

            // The string must name a GachaTypes value; anything else, or null, leaves the
            // selection untouched.
            if (gachaTypeString != null && EnumUtils.IsValidEnumValue<GachaDef.GachaTypes>(gachaTypeString))
            {
                SelectGachaItem(EnumUtils.StringToEnum<GachaDef.GachaTypes>(gachaTypeString));
            }

            UpdateView();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Items are unhooked before being disposed, so none can call back into this UI during
            // teardown.
            for(int i = 0; i < gachaItems.Count; ++i)
            {
                gachaItems[i].GachaEventEnded -= OnGachaEventEnded;
                gachaItems[i].SelectedGachaEvent -= OnGachaSelected;
                gachaItems[i].Dispose();
            }
            // Setting the events to null drops every outside subscriber, including the state's
            // handlers.
            GachaSelectedEvent = null;
            GachaEventEnded = null;
            ESCKeyHandler.RemoveListener(OnBackButtonClicked);
        }

        public void UpdateView()
        {	
            for(int i = 0; i < gachaItems.Count; ++i)
            {
                // i is the item's position in gachaItems, not its enum index. The two differ when
                // a child was skipped in Init: with GachaSelectorItem2 missing, the third type's
                // item gets 1.
                gachaItems[i].UpdateView(i);
            }
        }

        public void TryShowFTUE()
        {
            bool ftueShown = false;
            // Every item is asked, not only until the first success, so each one can show its own
            // tip.
            for (int i = 0; i < gachaItems.Count; ++i)
            {
                if (gachaItems[i].TryShowFTUE())
                {
                    ftueShown = true;
                }
            }

            // While a tip is shown, scrolling is locked and the ESC listener is not added, which
            // keeps the player on the tutorial step.
            if (ftueShown)
            {
                scrollRect.IsScrollable = false;
            }
            else
            {
                ESCKeyHandler.AddListener(OnBackButtonClicked);
            }
        }

        public void OnGachaEventEnded()
        {
            if(GachaEventEnded != null)
            {
                GachaEventEnded();
            }
        }

        public void OnGachaSelected(GachaDef.GachaTypes gachaType, int count)
        {
            if(GachaSelectedEvent != null)
            {
                GachaSelectedEvent(gachaType, count);
            }
        }

        private void OnBackButtonClicked()
        {
            // ESC only goes home when no popup is open, so it never leaves the screen from under a
            // popup.
            if (OverlayUI.Instance.PopupStateMachine.PeekState() == null)
            {
                OverlayUI.Instance.OnClickHome();
            }
        }

        public void SelectGachaItem(GachaDef.GachaTypes gachaType, bool animate = false)
        {
        }
        private void TweenContent(Vector3 start, Vector3 target)
        {
            iTween.Stop(gameObject);
            Hashtable ht = new Hashtable();
            ht.Add("from", start);
            ht.Add("to", target);
            ht.Add("time", 0.15f);
            ht.Add("easeType", iTween.EaseType.linear);
            ht.Add("onupdate", "SetContentPosition");
            iTween.ValueTo(gameObject, ht);
        }
        private void SetContentPosition(Vector3 position)
        {
            scrollContentRectTransform.position = position;
            scrollRect.ClearVelocity();
            scrollRect.UpdateVelocity = false;
        }
    }
}
