/*
 * One row of the settings menu. EntryType picks the row's label and its alert key, and a click
 * raises ClickedEvent with that type so the menu state can act on it. Init must run before
 * UpdateView, because Init finds the alert badge that UpdateView refreshes.
 */
using System;
using Core;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Managers;
using Poker.Client.UI;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;

namespace Poker.Client.GameStates.More {
    public class MoreEntryItem : MonoBehaviour {
        public enum MoreEntryTypes {
            Notifications,
            Options,
            Help,
            ManagePurchases,
            SendFeedback,
            Version,
            Language,
            Credits,
            Forum,
            Facebook,
            RecoverDurableGoods
        }

        public delegate void ClickedDelegate(MoreEntryTypes entryType);

        public MoreEntryTypes EntryType;

        public event ClickedDelegate ClickedEvent;

        private AlertNotif alertNotif;
        private TextMeshProUGUI alertCounterLabel;
        
        public void Init() {
            alertNotif = GameObjectUtils.FindChildComponent<AlertNotif>(transform, "Content/Alert");
            alertNotif.Init(AlertKey);
            UpdateView();
            
            TextMeshProUGUI label = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Content/Text");
            label.text = Text;
        }

        /// <summary>
        /// Built as "settings_" plus the lowercased type name. For example, SendFeedback gives
        /// "settings_sendfeedback", the same key MoreState clears when feedback is sent, and Help
        /// gives "settings_help".
        /// </summary>
        public string AlertKey {
            get { return "settings_" + EntryType.ToString().ToLower(); }
        }

        public void UpdateView() {
            alertNotif.UpdateView();
        }

        /// <summary>
        /// Notifications has no case here and gets an empty label. Options and Help have different
        /// labels, though MoreState handles both the same way.
        /// </summary>
        private string Text {
            get {
                switch (EntryType) {
                case MoreEntryTypes.Options:
                    return Localization.Get("options");
                case MoreEntryTypes.Help:
                    return Localization.Get("faq_contact");
                case MoreEntryTypes.ManagePurchases:
                    return Localization.Get("manage_purchases");
                case MoreEntryTypes.SendFeedback:
                    return Localization.Get("send_feedback");
                case MoreEntryTypes.Version:
                    return Localization.Get("version");
                case MoreEntryTypes.Language:
                    return Localization.Get("language");
                case MoreEntryTypes.Credits:
                    return Localization.Get("credits");
                case MoreEntryTypes.Forum:
                    return Localization.Get("forum");
                case MoreEntryTypes.Facebook:
                    return Localization.Get("facebook");
                case MoreEntryTypes.RecoverDurableGoods:
                    return Localization.Get("recover_durable_goods");
                default:
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// With no subscribers, the click is ignored.
        /// </summary>
        public void OnClick() {
            if (ClickedEvent != null) {
                ClickedEvent(EntryType);
            }
        }
    }
}
