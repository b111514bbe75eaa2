/*
 * Declares the abstract allied-commander service. Its static Instance is preset to the GameSparks
 * implementation, which callers use to list allies or remove one.
 */
using System;
using Poker.Client.API.Impl;
using Poker.Shared.DataModel;

namespace Poker.Client.API
{
	public abstract class AlliedCommanderAPI
	{
		public static AlliedCommanderAPI Instance = new GameSparksAlliedCommanderAPI();

		public abstract void GetAlliedCommanders(Action<AlliedCommanderList> successCallback, Action<string> failureCallback);
		public abstract void RemoveAlly(string allyProfileId, Action<JSONObject> successCallback, Action<string> failureCallback);
	}
}
