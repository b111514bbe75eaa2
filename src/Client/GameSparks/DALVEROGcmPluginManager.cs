/*
 * Receives the answers of the game's Android GCM plugin, which sends them by name to the
 * DALVEROGcmPluginManager object, and raises them as events: the registration id on success, the
 * error text on failure.
 */
using System;
using UnityEngine;

namespace Poker.Client.GameSparks
{
	public class DALVEROGcmPluginManager : MonoBehaviour
	{
		public const string GAME_OBJECT_NAME = "DALVEROGcmPluginManager";

		public static event Action<string> onRegistrationSuccess;
		public static event Action<string> onRegistrationFailure;

		private static DALVEROGcmPluginManager instance;

		/// <summary>
		/// Makes the object the plugin answers, once; it outlives scene changes.
		/// </summary>
		public static void CreateInstance()
		{
			if (instance != null)
			{
				return;
			}

			GameObject managerObject = new GameObject(GAME_OBJECT_NAME);
			DontDestroyOnLoad(managerObject);
			instance = managerObject.AddComponent<DALVEROGcmPluginManager>();
		}

		/// <summary>
		/// Called by the plugin with the registration id.
		/// </summary>
		public void OnRegistrationSuccess(string registrationId)
		{
			if (onRegistrationSuccess != null)
			{
				onRegistrationSuccess(registrationId);
			}
		}

		/// <summary>
		/// Called by the plugin with the error text.
		/// </summary>
		public void OnRegistrationFailure(string error)
		{
			if (onRegistrationFailure != null)
			{
				onRegistrationFailure(error);
			}
		}
	}
}
