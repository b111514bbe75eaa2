/*
 * Builds and drives the standard recruit screen for GachaStandardState. Init instantiates the
 * definition's content prefab under the scroll view, binds labels, the unit teaser and the cycle
 * arrows, and subscribes to the balance event for the definition's currency. UpdateView then fills
 * costs, icons, the countdown and the tutorial tip. The buy buttons report one or ten through
 * SelectedGachaEvent, and the countdown's end goes out through GachaEventEnded; the state decides
 * what follows. Dispose undoes each subscription and destroys the instantiated prefab, so it must
 * mirror Init.
 */
using Core;
using Poker.Client.Analytics;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Gacha;
using Poker.Client.UI;
using Poker.Client.UI.FTUE;
using Poker.Shared.DataModel;
using DataModel = Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Poker.Client.GameStates
{
    public class GachaStandardUI : BaseGameStateUI<GachaStandardState>
    {
        public const string LOG_CATEGORY = "GachaStandardUI";

        public delegate void SelectedDelegate (int count);
        public event SelectedDelegate SelectedGachaEvent;

        public event System.Action GachaEventEnded;

        /// <summary>
        /// Copied from the state once in Init and not reassigned here, so the unsubscribe in
        /// Dispose switches on the same currency type as the subscribe.
        /// </summary>
        DataModel.GachaDef gachaDef;

        Transform cachedTransform;

        GameObject uiContentGO;
        Transform uiContentGOTransform;
        TextMeshProUGUI titleLabel;
        TextMeshProUGUI subTitleLabel;
        TextMeshProUGUI timerLabel;
        TextMeshProUGUI buySingleCostLabel;
        TextMeshProUGUI buyTenCostLabel;

        TextMeshProUGUI currencyTypeLabel;
        TextMeshProUGUI currencyCountLabel;

        Transform timerContainer;

        GachaSelectorItemUnitTeaser unitTeaser;

        Button cyclePreviousUnitPreviewButton;
        Button cycleNextUnitPreviewButton;

        void Awake()
        {
            InitCamera();
        }

        public override void Init()
        {
            base.Init();

            gachaDef = state.GachaDef;

            cachedTransform = this.transform;

            // Cost labels and the balance display live in this screen's own hierarchy. Title,
            // timer, teaser and arrows are looked up inside the instantiated prefab below.
            buySingleCostLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Button1/Layout/Cost");
            buyTenCostLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Button2/Layout/Cost");

            currencyTypeLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/CurrencyLabel");
            currencyCountLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/CurrencyContainer/Value");

            // Instantiate UI prefab
            uiContentGO = AssetManager.Instantiate<GameObject>(gachaDef.UIPrefabAssetKey);
            // Instantiated objects get a (Clone) suffix, which is cut from its index onward;
            // RecruitContent(Clone) becomes RecruitContent.
            int index = uiContentGO.name.IndexOf("(Clone)");
            if (index >= 0)
            {
                uiContentGO.name = uiContentGO.name.Remove(index);
            }
            Radical.SetParent(uiContentGO, cachedTransform.FindChild("Content/ScrollView/Content").gameObject);
            // Scale is reset to one after reparenting so the prefab keeps its authored size inside
            // the scroll content.
            uiContentGO.transform.localScale = Vector3.one;

            uiContentGOTransform = uiContentGO.transform;
            titleLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(uiContentGOTransform, "Content/TitleContainer/Title");
            // Subtitle and timer are optional in a prefab: UpdateView checks subTitleLabel and
            // TryInitTimer checks both timer references. Title, teaser and arrows are used without
            // a null check.
            subTitleLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(uiContentGOTransform, "Content/TitleContainer/Subtitle");
            timerContainer = uiContentGOTransform.FindChild("Content/Timer");
            timerLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(uiContentGOTransform, "Content/Timer/Text");
            unitTeaser = GameObjectUtils.FindChildComponent<GachaSelectorItemUnitTeaser>(uiContentGOTransform, "Content/CharacterPreview");
            unitTeaser.Init(gachaDef.GachaType);
            // The arrows appear once every teaser unit has loaded, and become clickable again each
            // time the current unit has been shown.
            unitTeaser.OnAllUnitsLoaded += OnAllTeaserUnitsLoaded;
            unitTeaser.OnCurrentUnitShown += OnEnableUnitPreviewCycling;

            BundledImage imageContainer = GameObjectUtils.FindChildComponent<BundledImage>(uiContentGOTransform, "Content/ImageMask/Image");
            if (imageContainer != null)
            {
                imageContainer.LoadImage(gachaDef.StandardGachaBackgroundAssetKey, true);
            }

            // Attach click events
            cyclePreviousUnitPreviewButton = GameObjectUtils.FindChildComponent<Button>(uiContentGOTransform, "Content/LeftButton");
            cycleNextUnitPreviewButton = GameObjectUtils.FindChildComponent<Button>(uiContentGOTransform, "Content/RightButton");

            cyclePreviousUnitPreviewButton.onClick.AddListener(() => { OnClickCycleUnitPreview(false); });
            cycleNextUnitPreviewButton.onClick.AddListener(() => { OnClickCycleUnitPreview(true); });

            // We'll set the visibility of these buttons once the unit teaser has loaded all character animations.
            cyclePreviousUnitPreviewButton.gameObject.SetActive(false);
            cycleNextUnitPreviewButton.gameObject.SetActive(false);

            // While the premium-recruit tutorial is pending, ESC is not wired to back, so the
            // player cannot leave mid-tutorial; TryShowFTUE also disables the on-screen back
            // button.
            if (!FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT"))
            {
                ESCKeyHandler.AddListener(this.OnClickBack);
            }

            // UpdateView fills the balance once; after that only the subscribed currency event
            // updates it.
            SetCurrencyUpdateListener();
            UpdateView();
        }

        void UpdateView()
        {
            titleLabel.text = Localization.Get(gachaDef.DisplayNameId);
            if (subTitleLabel != null)
            {
                subTitleLabel.text = Localization.Get(gachaDef.DisplayDescriptionId);
            }
            buySingleCostLabel.text = gachaDef.CostForOne.ToString();
            buyTenCostLabel.text = gachaDef.CostForTen.ToString();

            SetupCurrencyLabelsAndIcons();

            TryInitTimer();

            // Run as a coroutine because the tip needs laid-out button positions and has to wait
            // for the frame to end.
            StartCoroutine(TryShowFTUE());
        }

        void SetCurrencyUpdateListener()
        {
            // Only the event for the definition's currency is subscribed; a type with no case
            // leaves the balance label as first filled.
            switch (gachaDef.CurrencyType)
            {
                case DataModel.PlayerModel.CurrencyTypes.Premium:
                    PlayerModel.Instance.HardCurrencyChangedEvent += this.UpdateCurrencyCount;
                    break;
                case DataModel.PlayerModel.CurrencyTypes.Social:
                    PlayerModel.Instance.SocialCurrencyChangedEvent += this.UpdateCurrencyCount;
                    break;
                case DataModel.PlayerModel.CurrencyTypes.PvP:
                    PlayerModel.Instance.PvPCurrencyChangedEvent += this.UpdateCurrencyCount;
                    break;
                case DataModel.PlayerModel.CurrencyTypes.Soft:
                    PlayerModel.Instance.SoftCurrencyChangedEvent += this.UpdateCurrencyCount;
                    break;
            }
        }

        void UnSetCurrencyUpdateListener()
        {
            // Same switch as SetCurrencyUpdateListener, so each handler added there is removed
            // here.
            switch (gachaDef.CurrencyType)
            {
                case DataModel.PlayerModel.CurrencyTypes.Premium:
                    PlayerModel.Instance.HardCurrencyChangedEvent -= this.UpdateCurrencyCount;
                    break;
                case DataModel.PlayerModel.CurrencyTypes.Social:
                    PlayerModel.Instance.SocialCurrencyChangedEvent -= this.UpdateCurrencyCount;
                    break;
                case DataModel.PlayerModel.CurrencyTypes.PvP:
                    PlayerModel.Instance.PvPCurrencyChangedEvent -= this.UpdateCurrencyCount;
                    break;
                case DataModel.PlayerModel.CurrencyTypes.Soft:
                    PlayerModel.Instance.SoftCurrencyChangedEvent -= this.UpdateCurrencyCount;
                    break;
            }
        }

        void SetupCurrencyLabelsAndIcons()
        {
            // Icon children are named after the currency enum values, so ToString picks the child
            // to show, e.g. Premium.
            string currency = gachaDef.CurrencyType.ToString();
            SetCurrencyIcon("Content/Button1/Layout/Icons", currency);
            SetCurrencyIcon("Content/Button2/Layout/Icons", currency);
            SetCurrencyIcon("Content/CurrencyContainer/Icons", currency);

            switch (gachaDef.CurrencyType)
            {
                case DataModel.PlayerModel.CurrencyTypes.Premium:
                    currencyTypeLabel.text = Localization.Get("current_gems");
                    currencyCountLabel.text = DataModel.PlayerModel.Instance.HardCurrency.ToString();
                    break;
                case DataModel.PlayerModel.CurrencyTypes.Social:
                    currencyTypeLabel.text = Localization.Get("current_social_currency_label");
                    currencyCountLabel.text = DataModel.PlayerModel.Instance.SocialCurrency.ToString();
                    break;
                case DataModel.PlayerModel.CurrencyTypes.PvP:
                    currencyTypeLabel.text = Localization.Get("current_pvp_currency_label");
                    currencyCountLabel.text = DataModel.PlayerModel.Instance.PvPCurrency.ToString();
                    break;
                case DataModel.PlayerModel.CurrencyTypes.Soft:
                    currencyTypeLabel.text = Localization.Get("current_soft_currency_label");
                    currencyCountLabel.text = DataModel.PlayerModel.Instance.SoftCurrency.ToString();
                    break;
            }
        }

        public void SetCurrencyIcon(string parentPath, string currencyType)
        {
            // A missing parent path is skipped. Every child is toggled, so only the one named like
            // currencyType stays active, or none if no name matches.
            Transform parentTransform = cachedTransform.FindChild(parentPath);
            if (parentTransform == null)
            {
                return;
            }

            foreach (Transform currencyItem in parentTransform)
            {
                currencyItem.gameObject.SetActive(currencyItem.name == currencyType);
            }
        }

        void UpdateCurrencyCount(int newValue)
        {
            // Takes the new amount straight from the currency event instead of rereading the
            // player model.
            currencyCountLabel.text = newValue.ToString();
        }

        public IEnumerator TryShowFTUE()
        {
            // Waiting for the end of the frame and then forcing a canvas update makes Button1's
            // position current before it is converted to a screen point for the tip.
            yield return new WaitForEndOfFrame();

            bool isPremiumFTUEActive = FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT");
            // Only premium definitions show the tip, even while the tutorial event is pending.
            if (isPremiumFTUEActive && gachaDef.GachaType == DataModel.GachaDef.GachaTypes.Premium)
            {
                Canvas.ForceUpdateCanvases();

                DataModel.FTUEEvent ftueEvent = FTUEManager.FindEvent("FTUE_SELECT_PREMIUM_RECRUIT");
                RectTransform button1RT = GameObjectUtils.FindChildComponent<RectTransform>(
                    cachedTransform, 
                    "Content/Button1");

                // Action data can tune the tip. Size defaults to 250, the side falls back to Top,
                // and the tapping hand is off unless show_hand_tap is set.
                int tipSize = ftueEvent.GetActionDataInt("tip_size", 250);
                FTUETip.Sides side = EnumUtils.StringToEnum<FTUETip.Sides>(
                    ftueEvent.GetActionDataString("tip_side", string.Empty), 
                    FTUETip.Sides.Top);

                FTUETip.Show(
                    UIContainer.Instance.UICamera.WorldToScreenPoint(button1RT.position),
                    tipSize,
                    side, 
                    ftueEvent.BodyStringId,
                    ftueEvent.GetActionDataBool("show_hand_tap", false));

                // During the tutorial only the single draw stays usable: the ten-draw and back
                // buttons are made non-interactable.
                Button button2 = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/Button2");                
                button2.interactable = false;

                Button backButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Navigation/TitleBar/BackButton");
                backButton.interactable = false;
            }
        }

        void TryInitTimer()
        {
            if(timerContainer == null || timerLabel == null)
            {
                return;
            }

            // With no active calendar event for this definition the timer is hidden. If the
            // event's end time resolves, the timer is shown and a countdown keyed by this object
            // drives it.
            DataModel.CalendarEventDef calendarEventDef = CalendarEventManager.GetActiveGachaEvent(gachaDef.Id);
            if (calendarEventDef == null)
            {
                if(timerContainer.gameObject.activeSelf)
                {
                    timerContainer.gameObject.SetActive(false);
                }
                return;
            }

            DateTime endDate;
            if(CalendarEntryManager.TryGetEndDateTime(calendarEventDef.CalendarEntryId, out endDate))
            {
                if (!timerContainer.gameObject.activeSelf)
                {
                    timerContainer.gameObject.SetActive(true);
                }
                // Text stays empty until the first countdown tick, and OnGachaEventEnded relays
                // the end to the state. If no end time is found, the container keeps its current
                // visibility.
                timerLabel.text = string.Empty;
                CountdownController.CreateCountdown(this, endDate, OnUpdateTextWithCountdown, OnGachaEventEnded);
            }
        }

        void OnUpdateTextWithCountdown(object key, TimeSpan timeRemaining)
        {            
            // The remaining TimeSpan is the argument for the localized ends_in_countdown_timer
            // string.
            timerLabel.text = Localization.Get("ends_in_countdown_timer", null, timeRemaining);
        }

        public void OnGachaEventEnded(object key)
        {
            // The countdown key is ignored; the event fires only if someone has subscribed.
            if (GachaEventEnded != null)
            {
                GachaEventEnded();
            }
        }

        public void OnSelectBuyOne()
        {
            if (SelectedGachaEvent != null)
            {
                // The count sent here is what the state prices with GetCost and sends as the roll
                // count.
                SelectedGachaEvent(1);
            }
        }

        public void OnSelectBuyTen()
        {
            if (SelectedGachaEvent != null)
            {
                SelectedGachaEvent(10);
            }
        }

        public override void OnClickBack()
        {
            // When exiting is not allowed, the click is ignored and the ESC listener stays
            // registered.
            if (!ESCKeyHandler.CanExitState)
            {
                return;
            }

            // The ESC listener is removed before leaving so another ESC press cannot trigger back
            // again during the exit.
            ESCKeyHandler.RemoveListener(this.OnClickBack);

            base.OnClickBack();
        }

        void OnClickCycleUnitPreview(bool cycleNext)
        {
            // Disable preview cycling until the current animation is loaded/ready.
            cyclePreviousUnitPreviewButton.interactable = false;
            cycleNextUnitPreviewButton.interactable = false;

            if (cycleNext)
            {
                unitTeaser.TryShowNextUnit();
            }
            else
            {
                unitTeaser.TryShowPreviousUnit();
            }
        }

        void OnEnableUnitPreviewCycling()
        {
            cyclePreviousUnitPreviewButton.interactable = true;
            cycleNextUnitPreviewButton.interactable = true;
        }

        void OnAllTeaserUnitsLoaded()
        {
            cyclePreviousUnitPreviewButton.gameObject.SetActive(true);
            cycleNextUnitPreviewButton.gameObject.SetActive(true);
        }

        public override void Dispose()
        {
            // Teardown reverses Init: the ESC listener, the countdown keyed by this, the currency
            // event, the instantiated prefab, then the teaser handlers.
            ESCKeyHandler.RemoveListener(this.OnClickBack);

            CountdownController.DestroyCountdown(this);

            this.UnSetCurrencyUpdateListener();

            if (uiContentGO != null)
            {
                // Unparented first because Destroy takes effect at the end of the frame; detaching
                // takes the content out of the scroll view at once.
                uiContentGO.transform.SetParent(null);
                GameObject.Destroy(uiContentGO.gameObject);
                uiContentGO = null;
            }

            if(unitTeaser != null)
            {
                // Handlers are removed before Dispose so the teaser cannot call back into this UI
                // after it is torn down.
                unitTeaser.OnAllUnitsLoaded -= OnAllTeaserUnitsLoaded;
                unitTeaser.OnCurrentUnitShown -= OnEnableUnitPreviewCycling;
                unitTeaser.Dispose();
                unitTeaser = null;
            }

            base.Dispose();
        }
    }
}
