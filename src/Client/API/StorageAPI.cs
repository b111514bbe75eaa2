/*
 * Loads, saves and deletes the player's saved data and FTUE progress, and stamps the last played
 * time. Instance picks local storage in the Local environment and GameSparks in every other one,
 * and caches that choice on first access.
 */
using Poker.Client.API.Impl;
using Core;
using System;

namespace Poker.Client.API
{
	public abstract class StorageAPI : BaseAPI
	{
		private static StorageAPI instance = null;
		
		public static StorageAPI Instance
		{
			get
			{
				if (instance == null)
				{
					Core.Environment.Environments env = Core.Environment.Instance.CurrentEnvironment;
					// Unlike the notification and purchase APIs, whether the Unity editor is
					// running plays no part in this choice.
					switch(env)
					{
					case Core.Environment.Environments.Local:
						  instance = new LocalStorage();
						  break;
					default:
						  instance = new GameSparksStorageAPI();
						  break;	
					}
				}
				return instance;
			}
		}

        protected StorageAPI()
        {
        }

        public abstract void LoadUserData(Action<JSONObject> successCallback);

		public abstract void SaveUserData(Action<JSONObject> successCallback, bool critical);

        public abstract void SaveFTUEData(JSONObject ftueData, Action<JSONObject> successCallback, Action<String> failureCallback);

        public abstract void DeleteUserData(Action<JSONObject> successCallback, Action<String> failureCallback);

		public abstract void UpdateLastPlayedTimestamp();
	}
}
