/*
 * Abstract gacha service that gets, rolls or resets a gacha box by id, and also makes typed rolls
 * with a roll count. Each call answers with JSON or a failure string. The error constants hold the
 * same strings as EditDeckAPI's, so a failure carrying either set compares equal.
 */
using System;
using Poker.Client.API.Impl;
using Poker.Shared.DataModel;

namespace Poker.Client.API
{
	public abstract class GachaAPI : BaseAPI
	{
		public const string ERROR_DEFINITION_NOT_FOUND = "error_definition_not_found";
		public const string ERROR_LOOT_TABLE_NOT_FOUND = "error_loot_table_not_found";
		public const string ERROR_INSUFFICIENT_CURRENCY = "error_insufficient_currency";

		public static GachaAPI Instance = new GameSparksGachaAPI();

		public abstract void GetGachaBox(string gachaBoxId, Action<JSONObject> successCallback, Action<string> failureCallback);
		public abstract void RollGachaBox(string gachaBoxId, Action<JSONObject> successCallback, Action<string> failureCallback);
		public abstract void ResetGachaBox(string gachaBoxId, Action<JSONObject> successCallback, Action<string> failureCallback);

		public abstract void Roll(GachaDef.GachaTypes gachaType, string gachaId, int rollCount, 
		                          Action<JSONObject> successCallback, Action<string> failureCallback);
	}
}
