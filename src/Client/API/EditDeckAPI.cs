/*
 * Abstract deck-editing service that renames a deck by index. It also defines error-code strings,
 * and its Instance is the GameSparks implementation.
 */
using System;
using Poker.Client.API.Impl;

namespace Poker.Client.API
{
	public abstract class EditDeckAPI : BaseAPI
	{
		public const string ERROR_DEFINITION_NOT_FOUND = "error_definition_not_found";
		public const string ERROR_LOOT_TABLE_NOT_FOUND = "error_loot_table_not_found";
		public const string ERROR_INSUFFICIENT_CURRENCY = "error_insufficient_currency";

		public static EditDeckAPI Instance = new GameSparksEditDeckAPI();

		public abstract void UpdateDeckName(int deckIndex, string deckName, Action successCallback, Action<string> failureCallback);
	}
}
