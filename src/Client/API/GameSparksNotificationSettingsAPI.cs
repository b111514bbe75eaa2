/*
 * Registers the device for push notifications through a GCM plugin and then registers the
 * resulting token with GameSparks, reporting a NotificationStates value through a callback.
 * ValidateRemoteNotificationPermissions stops early when there is no network, otherwise it stores
 * the caller's callback and calls RegisterForRemoteNotifications. That method subscribes handlers
 * to the plugin manager's success and failure events and starts registration with the
 * environment's sender id. Whichever event fires removes both handlers. The success path also
 * saves the token in PlayerPrefs and sends a PushRegistrationRequest. Every outcome goes through
 * CallRegisterForRemoteNotificationsCallback, which clears the stored callback before invoking it.
 */
namespace Poker.Client.API
{
    using System;

    using UnityEngine;

    using Core;
    using Core.Android;
    using global::GameSparks.Api.Requests;
    using global::GameSparks.Api.Responses;
    using Poker.Client.GameSparks;
    using Poker.Shared.DataModel;

    /// <summary>
    /// A concrete GameSparks implementation of the NotificationSettingsAPI.
    /// </summary>
    public class GameSparksNotificationSettingsAPI : NotificationSettingsAPI
    {
        // API
        public const string LOG_CATEGORY = "Game Sparks Notification Settings API";

        /// <summary>
        /// PlayerPrefs key for the push token. SetNotificationToken and the registration success
        /// handler write it, and GetNotificationToken reads it. GameSparksStorageAPI also writes it
        /// when loaded user data contains a push registration.
        /// </summary>
        public const string PLAYER_PREFS_NOTIF_TOKEN = "player.notif_token";

        // callbacks
        private Action<NotificationStates> requestRemoteNotificationPermissionsCallback;

        private LocalPlayerNotifPermissionState permissionState;

        /// <summary>
        /// Initializes a new instance of the <see cref="Poker.Client.API.GameSparksNotificationSettingsAPI"/> class.
        /// </summary>
        public GameSparksNotificationSettingsAPI()
            : base()
        {
        }

        public static string GetNotificationToken()
        {
            // When the key has never been set, PlayerPrefs.GetString returns Unity's default value
            // rather than failing.
            string token = PlayerPrefs.GetString(PLAYER_PREFS_NOTIF_TOKEN);

            return token;
        }

        public static void SetNotificationToken(string notificationToken)
        {
            PlayerPrefs.SetString(PLAYER_PREFS_NOTIF_TOKEN, notificationToken);
        }

        #region NotificationSettingsAPI
        public override void ValidateRemoteNotificationPermissions(Action<NotificationSettingsAPI.NotificationStates> callback)
        {
            // When offline, the callback runs immediately with NotConnected. Nothing is stored and
            // the plugin is never touched, so no event handlers are left subscribed.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                callback(NotificationSettingsAPI.NotificationStates.NotConnected);
                return;
            }

            // Kept in a field because the answer comes later from plugin events. A second call
            // before the first finishes overwrites it, so only the latest caller is answered.
            this.requestRemoteNotificationPermissionsCallback = callback;

            RegisterForRemoteNotifications();
        }

        private void RegisterForRemoteNotifications()
        {
            Core.Logger.Log(LOG_CATEGORY, "RegisterForRemoteNotifications");

            // Handlers are subscribed on every call and removed by whichever handler runs, so
            // repeated validations do not stack duplicate subscriptions.
            DALVEROGcmPluginManager.onRegistrationSuccess += OnRegistrationSucceededEvent;    // calls OnRegistrationSucceededEvent()
            DALVEROGcmPluginManager.onRegistrationFailure += OnRegistrationFailedEvent;       // calls OnRegistrationFailedEvent()

            // register
            DALVEROGcmPlugin.Register(Core.Environment.Instance.GCMSenderId);
        }

        #endregion

        private void OnRegistrationSucceededEvent(string msg)
        {
            // Both subscriptions are removed so that only the first plugin outcome is handled for
            // this registration attempt.
            DALVEROGcmPluginManager.onRegistrationSuccess -= OnRegistrationSucceededEvent;
            DALVEROGcmPluginManager.onRegistrationFailure -= OnRegistrationFailedEvent;

            Core.Logger.Log(LOG_CATEGORY, "OnRegistrationSucceededEvent: " + msg);

            GameSparksManager.Verify((bool response) =>
            {
                if (!response)
                {
                    CallRegisterForRemoteNotificationsCallback(NotificationSettingsAPI.NotificationStates.Accepted);
                    return;
                }

                // save the notification token in player preferences also
                PlayerPrefs.SetString(PLAYER_PREFS_NOTIF_TOKEN, msg);

                // request remote notification
                new PushRegistrationRequest()
                    .SetPushId(msg)
                    .Send((PushRegistrationResponse success) =>
                {
                    Core.Logger.Log(LOG_CATEGORY, "Successfully registered device for remote notifs with GameSparks: " + success.JSONString);
                    CallRegisterForRemoteNotificationsCallback(NotificationSettingsAPI.NotificationStates.Accepted);

                },
                    (PushRegistrationResponse failure) =>
                {
                    Core.Logger.Log(LOG_CATEGORY, "Failed to register device for remote notifs with GameSparks: " + failure.JSONString);
                    CallRegisterForRemoteNotificationsCallback(NotificationSettingsAPI.NotificationStates.Accepted);
                });
            });
        }

        private void OnRegistrationFailedEvent(string msg)
        {
            DALVEROGcmPluginManager.onRegistrationSuccess -= OnRegistrationSucceededEvent;
            DALVEROGcmPluginManager.onRegistrationFailure -= OnRegistrationFailedEvent;

            Core.Logger.Log(LOG_CATEGORY, "OnRegistrationFailedEvent: " + msg);
            CallRegisterForRemoteNotificationsCallback(NotificationSettingsAPI.NotificationStates.Accepted);
        }

        /// <summary>
        /// The stored callback is copied and nulled before it is invoked. A later event or a
        /// re-entrant call then finds null and returns, so each stored callback runs at most once.
        /// </summary>
        private void CallRegisterForRemoteNotificationsCallback(NotificationStates response)
        {
            if (this.requestRemoteNotificationPermissionsCallback == null)
            {
                return;
            }

            var tempCallback = requestRemoteNotificationPermissionsCallback;
            this.requestRemoteNotificationPermissionsCallback = null;
            tempCallback(response);
        }
    }
}
