/*
 * The settings-menu game state. It reads optional start-up data, listens to the menu's entry
 * clicks and the back key, and routes each entry to help, a feedback e-mail popup, version info,
 * the language or credits sub-menus, external links or purchase recovery. inSubMenu is set while
 * the version popup or a sub-menu is open and is cleared by their exit callbacks; while it is set,
 * the back key does not leave the screen. OnExit removes the click and back-key handlers that
 * OnInitialize added.
 */
using System;
using System.Collections;
using Core;
using Poker.Client.Audio;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Managers;
using Poker.Client.UI;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using UnityEngine.Events;

namespace Poker.Client.GameStates.More {
    public class MoreState : GameState<MoreUI> {
        /// <summary>
        /// Optional question handed to the help view the next time it opens. It is cleared after
        /// use, so later opens start without it.
        /// </summary>
        private string helpQuestion = string.Empty;
        /// <summary>
        /// When this is set through state data, help opens automatically each time the state
        /// becomes visible.
        /// </summary>
        private bool autopopHelpShift;
        
        private bool inSubMenu;
        
        public MoreState(GameStateController targetObject, Hashtable stateData) : base(targetObject, stateData) {
        }
        
        public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine) {
            base.OnInitialize(lastStateName, lastStateData, stateMachine);

            // Each value is read only when ValidateStateDataEntry accepts the entry with the
            // expected type; otherwise the field keeps its default.
            if (ValidateStateDataEntry(new StateDataValidator("autopopHelpShift", typeof(bool)))) {
                autopopHelpShift = (bool)stateData["autopopHelpShift"];
            }
            
            if (ValidateStateDataEntry(new StateDataValidator("helpQuestion", typeof(string)))) {
                helpQuestion = (string)stateData["helpQuestion"];
            }
            
            OnInitializeComplete();

            ui.ClickedEvent += OnEntryClicked;

            TargetObject.Overlay.ShowNavigationAndHUD();
            
            ESCKeyHandler.AddListener(OnBackButtonClicked);
        }
        
        private void OnEntryClicked(MoreEntryItem.MoreEntryTypes entryType) {
            switch (entryType) {
            // Options falls through to Help, so both entries open the help view.
            case MoreEntryItem.MoreEntryTypes.Options:
            case MoreEntryItem.MoreEntryTypes.Help:
                ShowHelpShift();
               
                break;
            case MoreEntryItem.MoreEntryTypes.ManagePurchases:
                OverlayUI.Instance.ShowComingSoon();
                
                break;
            case MoreEntryItem.MoreEntryTypes.SendFeedback:
                // The feedback alert is cleared only once: the entry's own badge, the settings
                // button badge and the player flag. Later clicks skip this block.
                if (PlayerModel.Instance.ShouldShowSendFeedbackAlert()) {
                    AlertCountManager.RemoveAlertCount("settings_sendfeedback");
                    AlertCountManager.RemoveAlertCount(OverlayUI.GetAlertNotifKey(OverlayUI.ButtonStates.Settings));
                    PlayerModel.Instance.MarkFeedbackAlertAsShown();
                }
                OverlayUI.Instance.ShowSimpleNotif2BtnPopup(Localization.Get("send_feedback_email"), Localization.Get("close"), Localization.Get("send"),
                    close => {
                    },
                    send => {
                        // The subject carries the player id, environment and client bundle
                        // version, plus the build version when known, giving the form "In-Game
                        // Feedback (id: …, env: …, bundle: …, build: …)".
                        string subject = "In-Game Feedback (id: " + PlayerProfileManager.CurrentPlayer.Id;
                        subject += ", env: " + Core.Environment.Instance.CurrentEnvironment.ToString();
                        subject += ", bundle: " + Core.Environment.Instance.LatestClientVersion.ToString();
                        if (GameVersionManager.CurrentVersion != null) {
                            subject += ", build: " + GameVersionManager.CurrentVersion.BuildVersion;
                        }
                        subject += ")";

                        // Opens the Android mail composer with this subject, an empty body and
                        // plain text.
                        EtceteraAndroid.showEmailComposer("gamefeedback@studio.example", subject, string.Empty, /* HTML enabled */ false);
                    },
                    null,
                    backButtonCancel => {
                    });
                break;
            case MoreEntryItem.MoreEntryTypes.Version:
                // Set before the popup opens; OnPopupExited clears it.
                inSubMenu = true;
                
                string versionText = string.Empty;
                versionText += Localization.Get("environment") + " " + Core.Environment.Instance.CurrentEnvironment.ToString();
                versionText += "\n" + Localization.Get("bundle") + " " + Core.Environment.Instance.LatestClientVersion.ToString();
                if (GameVersionManager.CurrentVersion != null) {
                    versionText += "\n" + Localization.Get("build") + " " + GameVersionManager.CurrentVersion.BuildVersion;
                }
                TargetObject.Overlay.ShowSimpleNotif1BtnPopup(versionText, Localization.Get("ok"), OnPopupExited, null);
                break;
            case MoreEntryItem.MoreEntryTypes.Language:
                inSubMenu = true;
                
                // Sub-menus are created from their prefab paths and stretched over this UI. When
                // closed, they clear inSubMenu through OnSubMenuExited.
                LanguageSelectMenu langSelectMenu = ObjectManager.Instantiate(LanguageSelectMenu.Path).GetComponent<LanguageSelectMenu>();
                FitSubView(langSelectMenu.transform as RectTransform);
                langSelectMenu.Show(OnSubMenuExited);
                break;
            case MoreEntryItem.MoreEntryTypes.Credits:
                inSubMenu = true;
                
                CreditsMenu creditsMenu = ObjectManager.Instantiate(CreditsMenu.Path).GetComponent<CreditsMenu>();
                FitSubView(creditsMenu.transform as RectTransform);
                creditsMenu.Show(OnSubMenuExited);
                break;
            // Both links come from localized strings. Facebook passes an app link as well as a web
            // link.
            case MoreEntryItem.MoreEntryTypes.Forum:
                ExternalLinkUtil.OpenLinkInWebView(Localization.Get("link_forum"));
                break;
            case MoreEntryItem.MoreEntryTypes.Facebook:
                ExternalLinkUtil.OpenMobileAppLink(Localization.Get("app_link_facebook"), Localization.Get("link_facebook"), 1f);
                break;
            case MoreEntryItem.MoreEntryTypes.RecoverDurableGoods:
                PaymentsManager.TryRecoverDurableGoods();
                break;
            }
        }
        
        /// <summary>
        /// The back key returns home only when no popup or sub-menu opened from here is showing.
        /// </summary>
        private void OnBackButtonClicked() {
            if (!inSubMenu) {
                OverlayUI.Instance.OnClickHome();
            }
        }

        protected override void OnVisible() {
            base.OnVisible();

            if (autopopHelpShift) {
                ShowHelpShift();
            }
        }

        /// <summary>
        /// Opens help with any pending question, then subtracts the help badge count from the
        /// settings button total. With "settings_help" at 3 and the settings badge at 5, help goes
        /// to 0 and settings goes to 2.
        /// </summary>
        private void ShowHelpShift() {
            GameStateController.Instance.ShowHelpShift(helpQuestion);
            helpQuestion = string.Empty;

            int alertCount = AlertCountManager.GetAlertCount("settings_help");
            AlertCountManager.SetAlertCount("settings_help", 0);
            alertCount = AlertCountManager.GetAlertCount(OverlayUI.GetAlertNotifKey(OverlayUI.ButtonStates.Settings)) - alertCount;
            AlertCountManager.SetAlertCount(OverlayUI.GetAlertNotifKey(OverlayUI.ButtonStates.Settings), alertCount);
        }
        
        /// <summary>
        /// Stretches the sub-view over the menu's rect and resets its scale to one.
        /// </summary>
        private void FitSubView(RectTransform subViewTransform) {
            GameObjectUtils.ParentStretchRectTransform(ui.transform as RectTransform, subViewTransform);
            subViewTransform.localScale = Vector3.one;
        }
        
        private void OnSubMenuExited() {
            inSubMenu = false;
        }
        
        private void OnPopupExited(BasePopupState popupState) {
            inSubMenu = false;
        }

        /// <summary>
        /// Unsubscribes the handlers added in OnInitialize, so the UI and the back key no longer
        /// call into this state.
        /// </summary>
        public override void OnExit() {
            ui.ClickedEvent -= OnEntryClicked;
            
            base.OnExit();
            
            ESCKeyHandler.RemoveListener(OnBackButtonClicked);
        }
        
        public override string GetUIPath() {
            return "UI/MoreUI";
        }
        
        /// <summary>
        /// This state uses only the simple loader, loads no audio up front, skips the forced
        /// connection check and does not handle data refresh itself.
        /// </summary>
        public override bool ShowLoadingDoors {
            get { return false; }
        }
        
        public override bool ShowSimpleLoader {
            get { return true; }
        }
        
        public override AudioDef.LoadPreferences AudioLoadPreference {
            get { return AudioDef.LoadPreferences.None; }
        }
        
        public override bool ForceInternetConnectionCheck {
            get { return false; }
        }
        
        public override bool HandlesDataRefresh {
            get { return false; }
        }
    }
}
