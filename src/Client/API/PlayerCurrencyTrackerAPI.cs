/*
 * Backend contract for saving the player's currency tracker, reached through an Instance built
 * eagerly as the GameSparks implementation, with results given to a success or failure callback.
 */
using System;

namespace Poker.Client.API
{
	public abstract class PlayerCurrencyTrackerAPI : BaseAPI
	{

		public static PlayerCurrencyTrackerAPI Instance = new Client.API.Impl.GameSparksPlayerCurrencyTrackerAPI();

        protected PlayerCurrencyTrackerAPI()
        {
        }

		public abstract void SaveCurrencyTracker(Action<JSONObject> successCallback, Action<String> failureCallback);
	
	}
}
