/*
 * Offline stub that reports remote notification permission as Accepted at once, without asking the
 * platform.
 */
using System;
using UnityEngine;
using Core;

namespace Poker.Client.API
{
	public class LocalNotificationSettingsAPI : NotificationSettingsAPI
	{
		public LocalNotificationSettingsAPI ()
		{
		}

		public override void ValidateRemoteNotificationPermissions(Action<NotificationStates> callback)
		{
			if(callback != null)
			{
				callback(NotificationStates.Accepted);
			}
		}
	}
}
