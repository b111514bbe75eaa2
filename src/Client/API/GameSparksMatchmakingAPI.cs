/*
 * Asks the server for one PvP opponent, optionally paying soft currency to skip the current one.
 * It applies any inventory limit and user data the server sends back. The opponent is returned as
 * a PlayerProfile obtained through PlayerProfileManager.
 */
using Core;
using Poker.Client.GameSparks;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Poker.Client.API
{
	/// <summary>
	/// Class responsible for making all match-making related server requests.
	/// </summary>
	public class GameSparksMatchmakingAPI : MatchmakingAPI
	{
		#region Constants
		/// <summary>
		/// Category tag for every Logger call in this class.
		/// </summary>
		public const string LOG_CATEGORY = "GameSparks Matchmaking API";
		#endregion

		#region MatchmakingAPI
		/// <summary>
		/// Matchmaking request, called to see if there is a match in the database that is also looking for
		/// a match.
		/// </summary>
		/// <param name="successCallback">Success Callback</param>
		/// <param name="failureCallback">Failure Callback</param>
		public override void FindMatches(SuccessDelegate successCallback, FailureDelegate failureCallback, bool skip)
		{
			GameSparksManager.Verify (delegate(bool response) {
				if(!response) {
					failureCallback("Failed to retrieve messages");
					return;
				}

				Logger.Log(LOG_CATEGORY, "Retrieving matches");
				LogEventRequest getPvPMatch = new LogEventRequest();
				getPvPMatch.SetEventKey("getPvPMatch");
				// skip is sent as skipCount 1 or 0; when set, the server may return a delta that
				// is then charged locally.
				getPvPMatch.SetEventAttribute("skipCount", skip ? 1 : 0);
				getPvPMatch.Send((LogEventResponse success) => {
					Logger.Log(LOG_CATEGORY, "Match retrieval complete: " + success.JSONString);
					JSONObject result = new JSONObject (success.JSONString);

					if (result ["scriptData"] == null) {
						Logger.LogWarning(LOG_CATEGORY, "Missing data when when finding match.");
						failureCallback("Unknown Failure");
						return;
					}

					// The inventory limit and userData are applied before the error check, so they
					// are synced even when the server then reports an error; userData is read only
					// when newInventoryLimit is present.
					if (result ["scriptData"] ["newInventoryLimit"] != null) {
						PlayerModel.Instance.InventoryLimit = JSONUtils.Integer(result ["scriptData"], "newInventoryLimit", PlayerModel.Instance.InventoryLimit);
						if (result ["scriptData"] ["userData"] != null) {
							PlayerModel.Deserialize(result ["scriptData"] ["userData"]);
						}
					}

					if (result ["scriptData"] ["error"] != null) {
						Logger.LogWarning(LOG_CATEGORY, "Missing data when when finding match.");
						failureCallback(result ["scriptData"] ["error"].str);
						return;
					}

					if(result ["scriptData"] ["result"] == null || result ["scriptData"] ["result"] ["matchProfile"] == null) {
						Logger.LogWarning(LOG_CATEGORY, "Missing data when when finding match.");
						failureCallback("Unknown Failure");
						return;
					}

					if(skip && result ["scriptData"] ["delta"] != null) {
						// delta is the soft-currency charge for skipping; if it cannot be read as
						// an integer, the skip_opponent_coin_cost setting is used, which itself
						// defaults to 1000.
						int delta = JSONUtils.Integer(result ["scriptData"], "delta", GameSettings.GetInt("PvPSettings", "skip_opponent_coin_cost", 1000));
						PlayerModel.Instance.SpendCurrency("Matchmaking", PlayerModel.CurrencyTypes.Soft, delta, 1);
					}

					//try to update the existing profile with the server results, and failing that, create a new profile with the server data.
					PlayerProfile newProfile = PlayerProfileManager.UpdateProfile(result ["scriptData"] ["result"] ["matchProfile"], false);

					// A null profile and one lacking PvPData are both reported as MISSING_PROFILE.
					if(newProfile == null || newProfile.PvPData == null) {
						if(failureCallback != null) {
							failureCallback(GameSparksMatchmakingAPI.MISSING_PROFILE);
						}
					} else {
						if(successCallback != null) {
							successCallback(newProfile);
						}
					}
				}, delegate(LogEventResponse failure) {
					Logger.Log(LOG_CATEGORY, "Unsuccessfully retrieved match");
					if(failureCallback != null) {
						// Any request-level failure is reported as No Matches, whatever error the
						// server gave.
						failureCallback("No Matches");
					}
				});
			});
		}
		#endregion
	}
}
