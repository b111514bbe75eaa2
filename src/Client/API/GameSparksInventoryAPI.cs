/*
 * Buys an inventory expansion with premium currency: it checks the local balance, sends an
 * expandInventory event, and on success applies the cost and the capacity increase to PlayerModel
 * itself.
 */
using System;
using Poker.Shared.DataModel;
using Core.JSON;
using Poker.Client.GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Poker.Client.API
{
	/// <summary>
	/// Class responsible for making all inventory-related server requests.
	/// </summary>
	public class GameSparksInventoryAPI : InventoryAPI
	{
		/// <summary>
		/// Expands the inventory.
		/// </summary>
		/// <param name="success">Success.</param>
		/// <param name="failure">Failure.</param>
		public override void ExpandInventory(Action<JSONObject> success, Action<string> failure)
		{
			// Cost and size come from client settings under ProductBuy and default to 0; the same
			// values are applied locally once the server confirms.
			int expandInventoryCost = GameSettings.GetInt ("ProductBuy", "expand_arsenal_cost", 0);
			int expandInventoryAmt = GameSettings.GetInt ("ProductBuy", "expand_arsenal_amt", 0);

			// Local pre-check: e.g. 40 hard currency against a cost of 50 fails here without
			// contacting the server.
			if (PlayerModel.Instance.HardCurrency < expandInventoryCost && failure != null) {
				failure("insufficient-funds");

				return;
			}

			GameSparksManager.Verify (delegate(bool ret) {
				if(ret == false) {
					if(failure != null) {
						// Every failure path, a failed Verify or a rejected request, reports the
						// same insufficient-funds code.
						failure("insufficient-funds");
					}
					return;
				}
				LogEventRequest expandInventoryRequest = new LogEventRequest ();
				expandInventoryRequest.SetEventKey("expandInventory");
				expandInventoryRequest.Send((LogEventResponse responseSuccess) => {

					JSONObject scriptData = new JSONObject(responseSuccess.ScriptData.JSON);

					PlayerModel.Instance.SpendCurrency(PlayerModel.AnalyticsPurchaseContexts.InventoryExpansion.ToString(), PlayerModel.CurrencyTypes.Premium, expandInventoryCost);
					// e.g. a limit of 100 with an amount of 25 becomes 125.
					PlayerModel.Instance.InventoryLimit = PlayerModel.Instance.InventoryLimit + expandInventoryAmt;

					PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.TotalInventoryExpansions);

					if(success != null) {
						success(scriptData);
					}
				}, delegate(LogEventResponse responseFailure) {
					if(failure != null) {
						failure("insufficient-funds");
					}
				});
			});
		}
	}
}
