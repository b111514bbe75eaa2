/*
 * Registers the device for push notifications with Google Cloud Messaging through the game's
 * Android plugin. Register makes sure the DALVEROGcmPluginManager object is in the scene (the
 * plugin answers it by name) and asks the plugin for a registration id for the sender id; the
 * answer comes back later through the manager's events.
 */
using UnityEngine;

namespace Poker.Client.GameSparks
{
	public static class DALVEROGcmPlugin
	{
		private const string AndroidJavaClassPath = "com.dalvero.android.gcm.DALVEROGcmPlugin";

		public static void Register(string senderId)
		{
			DALVEROGcmPluginManager.CreateInstance();

			using (var pluginClass = new AndroidJavaClass(AndroidJavaClassPath))
			{
				// The plugin answers with UnitySendMessage to the manager object, passing it
				// the name of that object here.
				pluginClass.CallStatic("register", senderId, DALVEROGcmPluginManager.GAME_OBJECT_NAME);
			}
		}
	}
}
