/*
 * Checks whether the player has granted remote notification permission and reports one of four
 * states through a callback. Instance picks the implementation once, on first access: the local
 * one in the Unity editor or the Local environment, and the GameSparks one everywhere else.
 */
using System;

namespace Poker.Client.API
{
	public abstract class NotificationSettingsAPI
    {
        public enum NotificationStates
        {
            Accepted,                       // The player has clicked "YES" on the permissions prompt
            Denied,                         // The player has clicked "NO" on the permissions prompt
            PreviouslyAcceptedCurrentlyDenied,   // The player turned on notifications in the platform settings, but revoked the permissions in the settings menu
            NotConnected                    // The player does not have an internet connection and could not successfully pull back notification information
        }

        private static NotificationSettingsAPI instance;
		public static NotificationSettingsAPI Instance
		{
			get
			{
				// The choice is cached, so changing the environment after the first access does
				// not switch implementations.
				if(instance == null)
				{
                    if (UnityEngine.Application.isEditor ||
                        Core.Environment.Instance.CurrentEnvironment == Core.Environment.Environments.Local)
                    {
                        instance = new LocalNotificationSettingsAPI();
                    }
                    else
                    {
                        instance = new GameSparksNotificationSettingsAPI();
                    }
				}
				
				return instance;
			}
		}

        protected NotificationSettingsAPI()
        {
        }

        /// <summary>
        /// The result arrives only through the callback, never as a return value, so callers must
        /// continue their flow inside it.
        /// </summary>
        public abstract void ValidateRemoteNotificationPermissions(Action<NotificationStates> callback);
    }
}
