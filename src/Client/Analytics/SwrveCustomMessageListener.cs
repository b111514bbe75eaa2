/*
 * Connects Swrve in-app messages to the game UI. SwrveCustomMessageListener shows the overlay veil
 * and turns off every graphic raycaster while a message is up, then removes the veil on dismiss
 * and turns raycasting back on half a second later. SwrveDeepLinker reads a custom button's action
 * string as "type=value" entries separated by "|", sorts them by type and runs each one. An action
 * entry follows a DeepLinkManager link, a swrveEvent entry is recorded and flushed at once, and a
 * url entry is opened through Application.OpenURL.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Swrve;
using Swrve.Messaging;

using Poker.Client.GameStates;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Managers;

namespace Poker.Client.Analytics
{
    public class SwrveCustomMessageListener : ISwrveMessageListener
    {
        public void OnShow(SwrveMessageFormat format)
        {
            OverlayUI.Instance.ShowVeil(true);
            OverlayUI.EnableAllGraphicRaycasters(false);
        }

        /// <summary>
        /// Left empty; all UI changes happen in OnShow and OnDismiss.
        /// </summary>
        public void OnShowing(SwrveMessageFormat format) { }

        public void OnDismiss(SwrveMessageFormat format)
        {
            OverlayUI.Instance.ShowVeil(false);

            // The veil goes at once, but raycasters return only after 0.5 seconds, so for that
            // half second taps on game UI do nothing.
            Core.DelayedCallController.DelayCall(0.5f, () =>
                {
                    OverlayUI.EnableAllGraphicRaycasters(true);
                });
        }
    }

    public class SwrveDeepLinker : ISwrveCustomButtonListener
    {
        #region ISwrveCustomButtonListner Members
        /// <summary>
        /// For example, "swrveEvent=promo.[client_version]|action=Foo:bar" records the event first
        /// and then follows category Foo with data "bar", provided Foo is a
        /// DeepLinkManager.Categories name.
        /// </summary>
        public void OnAction(string customAction)
        {
            if (String.IsNullOrEmpty(customAction))
            {
                return;
            }

            List<CustomAction> actions = DeserializeCustomActions(customAction);
            if (actions == null || actions.Count == 0)
            {
                return;
            }

            for (int index = 0; index < actions.Count; ++index)
            {
                CustomAction ca = actions[index];
                switch (ca.ActionType)
                {
                    case CustomAction.ActionTypes.action:
                        // Deserialize has already turned away action entries with unknown
                        // categories, so this parse matches the one done there.
                        DeepLinkManager.Categories category = Core.EnumUtils.StringToEnum <DeepLinkManager.Categories>(ca.ActionValue, DeepLinkManager.Categories.Unknown);
                        if (category != DeepLinkManager.Categories.Unknown)
                        {
                             DeepLinkManager.FollowLink(category, ca.Data);
                        }
                        break;

                    case CustomAction.ActionTypes.swrveEvent:
                        // Flushes GameEventTracker's whole queue, so events queued elsewhere go
                        // out with this one.
                        GameEventTracker.RecordGameEventImmediate(ca.ActionValue);
                        break;

                    case CustomAction.ActionTypes.url:
                        Application.OpenURL(ca.ActionValue);
                        break;
                }
            }
        }

        #region Utility Methods
        /// <summary>
        /// Splitting with RemoveEmptyEntries drops blanks from "||" or a trailing "|". Returns null
        /// only when no segments remain; malformed entries are dropped one by one, which can leave
        /// an empty list.
        /// </summary>
        private List<CustomAction> DeserializeCustomActions(String input)
        {
            string[] inputs = input.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            int count = inputs.Length;
            if (count == 0)
            {
                return null;
            }

            List<CustomAction> actions = new List<CustomAction>(count);
            for(int i = 0; i < count; ++i)
            {
                CustomAction action = CustomAction.Deserialize(inputs[i]);
                if (action != null)
                {
                    actions.Add(action);
                }
            }
            // Orders by enum value: swrveEvent, then action, then url, whatever the order in the
            // string. List.Sort is not stable, so entries of the same type may not keep their
            // original order.
            actions.Sort(CustomAction.Sort);
            return actions;
        }
        #endregion

        private class CustomAction
        {
            public enum ActionTypes
            {
                swrveEvent,
                action,
                url,
                unknown
            }

            public ActionTypes ActionType;
            public String ActionValue;
            public string Data;

            public static CustomAction Deserialize(String input)
            {
                // Empty parts are removed, so "=x" or "action=" leaves one part and is rejected.
                string[] inputs = input.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (inputs.Length < 2)
                {
                    return null;
                }

                // A type name that is not in ActionTypes maps to unknown and is rejected here, so
                // OnAction never sees an unknown entry.
                ActionTypes type = Core.EnumUtils.StringToEnum<ActionTypes>(inputs[0], ActionTypes.unknown);
                if (type == ActionTypes.unknown)
                {
                    return null;
                }

                string strValue = inputs[1]; // value

                String data = null;
                if (type == ActionTypes.action)
                {
                    // if one of my actions check for additional data being passed in.
                    int index = strValue.IndexOf(":");
                    // Splits at the first colon only: "Foo:bar:baz" gives value "Foo" and data
                    // "bar:baz". Without a colon, data stays null.
                    if (index != -1)
                    {
                        data = strValue.Substring(index + 1); // store data
                        strValue = strValue.Substring(0, index); // trim
                    }

                    // category
                    DeepLinkManager.Categories category = Core.EnumUtils.StringToEnum<DeepLinkManager.Categories>(strValue, DeepLinkManager.Categories.Unknown);
                    if (category == DeepLinkManager.Categories.Unknown)
                    {
                        return null;
                    }
                }
                else if (type == ActionTypes.swrveEvent)
                {
                    // replace [client_version] with the latest client version
                    strValue = SubstituteEventStrings(strValue);
                }

                return new CustomAction { ActionType = type, ActionValue = strValue, Data = data };
            }

            private static String SubstituteEventStrings(String input)
            {
                // Replaces every "[client_version]" with LatestClientVersion as text, so
                // "promo.[client_version]" becomes "promo." followed by the version.
                input = input.Replace("[client_version]", Core.Environment.Instance.LatestClientVersion.ToString());
                return input;
            }

            /// <summary>
            /// Comparison delegate for List.Sort: returns -1, 0 or 1 according to the ActionTypes
            /// order of the two actions.
            /// </summary>
            public static int Sort(CustomAction a, CustomAction b)
            {
                if (a.ActionType < b.ActionType)
                {
                    return -1;
                }
                return (a.ActionType == b.ActionType) ? 0 : 1;
            }
        }
        #endregion
    }
}
