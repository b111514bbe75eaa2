/*
 * Abstract single-purchase service whose static Instance is the GameSparks implementation. It
 * reports a JSON result or an error string.
 */
using System;
using Poker.Client;
using Poker.Client.API.Impl;
using Poker.Shared.DataModel;

namespace Poker.Client.API
{
	public abstract class DesperateBuyAPI
	{
		public static DesperateBuyAPI Instance = new GameSparksDesperateBuyAPI(); 

		public abstract void Buy(Action<JSONObject> success, Action<string> failure);
	}
}
