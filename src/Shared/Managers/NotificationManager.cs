/*
 * Loads notification definitions from a data file and, on a device, rebuilds the player's
 * scheduled local reminders through Prime31 Etcetera's Android calls. Init parses and sorts the
 * defs into one shared static list. UpdateActiveNotifications cancels every reminder and, once the
 * tutorial event has been passed, asks NotificationSettingsAPI to validate permissions. Its
 * callback checks the player's local-notification setting and hands each local def to
 * TryScheduleLocalNotif, which works out a delay in seconds for each type id and schedules the
 * reminder under the def's request code. Init must run first, or nothing is cancelled by request
 * code or scheduled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;
using Poker.Client.FTUE;
using Poker.Client.API;
using Poker.Client.Managers;

namespace Poker.Shared.Managers
{
    public static class NotificationManager
    {
        private const string LOG_CATEGORY = "Notification Manager";
		#region Members
        /// <summary>
        /// Sorted list of every loaded def, active or not; only Init and Dispose change it, and the
        /// rest of the class only reads it.
        /// </summary>
        private static List<NotificationDef> notifications = new List<NotificationDef>();
		#endregion

		#region Methods
		public static void Init( UnityEngine.Object data )
		{
            // Clears earlier defs so a repeated Init does not double the list.
            Dispose();

			TextAsset notificationsJsonData = data as TextAsset;
			if (notificationsJsonData == null)
			{
				Logger.LogError(LOG_CATEGORY, "Unable to locate Data JSON");
				return;
			}

			JSONObject jsonData = new JSONObject(notificationsJsonData.text);
			
			if (jsonData == null)
			{
				Logger.LogError(LOG_CATEGORY, "Data JSON data is null");
				return;
			}

            JSONObject notificationsJson = jsonData["Notifications"];
            foreach (JSONObject notificationDefJson in notificationsJson.list)
            {
                // A def that fails to deserialize is skipped with a warning instead of stopping
                // the load.
                NotificationDef def = NotificationDef.Deserialize(notificationDefJson);
                if (def == null)
                {
                    Logger.LogWarning(LOG_CATEGORY,"Problem with notification def data: " + notificationDefJson);
                }
                else
                {
                    Logger.Log(LOG_CATEGORY,"Deserialized def: " + def);
                    notifications.Add(def);
                }
            }

            notifications.Sort(NotificationDef.Sort);
		}

        public static void UpdateActiveNotifications()
		{
			// In the editor nothing is cancelled or scheduled.
			if (Application.isEditor)
			{
				return;
			}

			//cancel our known notifications just to clear out anything lingering for fresh calculations.
            EtceteraAndroid.cancelAllNotifications();
            // Cancelling happens before the tutorial and permission checks, so a player who fails
            // either is left with no reminders at all.
            foreach (NotificationDef def in notifications)
            {
                EtceteraAndroid.cancelNotification(def.AndroidRequestCode);
            }

			//Do not show any local notifications for user if they are in FTUE, or no notification permissions.
			if (!FTUEManager.FTUEEventComplete("FTUE_ENTER_MISSION_SELECT_FROM_MANAGE"))
			{
				return;
			}

			//go through the local/push notification settings and determine what notification data needs to be refreshed
			NotificationSettingsAPI.Instance.ValidateRemoteNotificationPermissions(OnNotificationValidationComplete);
			return;
        }

        /// <summary>
        /// Builds a new list of the currently active defs on every read, keeping the sorted order.
        /// </summary>
        public static List<NotificationDef> Notifications
        {
            get
            {
                //quick and dirty to build the non-expired list (should be high perf for the lifetime of the game
                List<NotificationDef> activeNotifications = new List<NotificationDef>();
                foreach (NotificationDef def in notifications)
                {
                    if (def.Active)
                    {
                        activeNotifications.Add(def);
                    }
                }
                return activeNotifications;
            }
        }

        private static void OnNotificationValidationComplete(NotificationSettingsAPI.NotificationStates index)
		{
			//check if we are still authorized to send notifications, did the user turn them off since last time we checked

			//get the current in-game notification settings
			if (index == NotificationSettingsAPI.NotificationStates.Accepted)//the index indicates what type of push notification we can send
			{
				// Any state other than Accepted schedules nothing and leaves the
				// earlier cancel in force; the player's own local-notification switch is checked
				// next.
				if ( !PlayerNotificationSettings.Instance.LocalNotifsActive)
				{
					Logger.Log(LOG_CATEGORY,"Local notifs are not active.");
					return;
				}
				
				Logger.Log(LOG_CATEGORY,"Local notifs are active.");

				foreach(NotificationDef def in notifications)
                {
                    // Only defs of the Local type are scheduled here; all other types are ignored.
                    if (def.NotifType == NotificationDef.NotifTypes.Local)
                    {
                        TryScheduleLocalNotif(def);
                    }
                }
			}
		}

        private static void TryScheduleLocalNotif(NotificationDef notificationDef)
        {
            if (!notificationDef.Active)
            {
                Logger.Log(LOG_CATEGORY, "Not scheduling notif: " + notificationDef.TypeId + " because it is not active.");
                return;
            }

            // Type ids that match no case fall through the switch and schedule nothing.
            long scheduleSeconds = 0;
            switch (notificationDef.TypeId)
            {
                case "EnergyReplenished":
                    if (PlayerModel.Instance.HasMaxEnergy())
                    {
                        Logger.Log(LOG_CATEGORY, "Not scheduling energy notif because energy is full.");
                        return;
                    }

                    // The cast truncates TotalSeconds, e.g. 1 hour and 30.7 seconds left gives
                    // 3630.
                    scheduleSeconds = (long)(PlayerModel.Instance.TimeTillEnergyFilled).TotalSeconds;
                    EtceteraAndroid.scheduleNotification(scheduleSeconds, Localization.Get(notificationDef.AndroidTitleStringId), Localization.Get(notificationDef.AndroidBodyStringId), Localization.Get(notificationDef.AndroidTickerStringId), notificationDef.AndroidExtraData, notificationDef.AndroidRequestCode);
                    Logger.Log(LOG_CATEGORY, "Schedule Android Notif " + notificationDef.TypeId + " in: " + scheduleSeconds + " seconds with requestCode: " + notificationDef.AndroidRequestCode);

                    Logger.Log(LOG_CATEGORY, "Scheduled energy Notif.");

                    break;
                case "PvPEnergyReplenished":
                    if (PlayerModel.Instance.HasMaxPvPEnergy())
                    {
                        Logger.Log(LOG_CATEGORY, "Not scheduling energy notif because energy is full.");
                        return;
                    }

                    scheduleSeconds = (long)(PlayerModel.Instance.TimeTillPvPEnergyFilled).TotalSeconds;
                    EtceteraAndroid.scheduleNotification(scheduleSeconds, Localization.Get(notificationDef.AndroidTitleStringId), Localization.Get(notificationDef.AndroidBodyStringId), Localization.Get(notificationDef.AndroidTickerStringId), notificationDef.AndroidExtraData, notificationDef.AndroidRequestCode);
                    Logger.Log(LOG_CATEGORY, "Schedule Android Notif " + notificationDef.TypeId + " in: " + scheduleSeconds + " seconds with requestCode: " + notificationDef.AndroidRequestCode);

                    Logger.Log(LOG_CATEGORY, "Scheduled pvp energy Notif.");

                    break;
                case "PvPEventCompleted":
                    if (PvPEventManager.PvPEvent == null)
                    {
                        Logger.Log(LOG_CATEGORY, "Not scheduling PvPEventComplete because there is no active event.");
                        return;
                    }
                    // The event's end is compared against server time, and the delay is then
                    // measured from the device clock to the expiration, e.g. an end two hours
                    // after DateTime.Now gives 7200 seconds.
                    if (ServerTimestampManager.NowTimestamp > PvPEventManager.PvPEvent.ExpirationTimestamp)
                    {
                        Logger.Log(LOG_CATEGORY, "Not scheduling PvPEventComplete because the event already concluded.");
                        return;
                    }
                    DateTime expirationTime = DateUtils.FromTimestamp(PvPEventManager.PvPEvent.ExpirationTimestamp);
                    scheduleSeconds = (long)(expirationTime.Subtract(DateTime.Now).TotalSeconds);
                    EtceteraAndroid.scheduleNotification(scheduleSeconds, Localization.Get(notificationDef.TitleStringId), Localization.Get(notificationDef.BodyStringId), Localization.Get(notificationDef.BodyStringId), notificationDef.AndroidExtraData, notificationDef.AndroidRequestCode);
                    Logger.Log(LOG_CATEGORY, "Schedule Android Notif " + notificationDef.TypeId + " in: " + scheduleSeconds + " seconds with requestCode: " + notificationDef.AndroidRequestCode);

                    Logger.Log(LOG_CATEGORY, "Scheduled pvp event completed Notif.");
                    break;
            }

        }

        private static void Dispose()
        {
            // Empties the def list; reminders already scheduled stay in place until the next
            // UpdateActiveNotifications.
            notifications.Clear();
        }
		#endregion
    }
}
