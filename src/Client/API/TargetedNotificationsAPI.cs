using System;

namespace Poker.Client.API
{
	public abstract class TargetedNotificationsAPI
	{
		public static TargetedNotificationsAPI Instance = new GameSparksTargetedNotificationsAPI();

        protected TargetedNotificationsAPI()
        {
        }

		public abstract void RefreshTargetedNotifications(Action successCallback, Action<String> failureCallback);
	}
}
