/*
 * Stand-in for the Swrve SDK's SwrveConfig: keeps the push notification settings it is given.
 */
using System.Collections.Generic;

namespace Swrve
{
	public class SwrveConfig
	{
		public bool PushNotificationEnabled;
		public HashSet<string> PushNotificationEvents = new HashSet<string>();
	}
}
