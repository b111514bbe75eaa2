/*
 * Abstract fortress service that reads or saves a FortressDef. It uses its own success and failure
 * delegate types rather than Action, and its Instance is the GameSparks implementation.
 */
using Poker.Client.API.Impl;
using Poker.Shared.DataModel;

namespace Poker.Client.API
{
	public abstract class FortressAPI : BaseAPI
	{
		public delegate void SuccessCallback(JSONObject response);
		public delegate void FailureCallback(string response);

		public static FortressAPI Instance = new GameSparksFortressAPI();

		public abstract void GetUserFortress(SuccessCallback successCallback, FailureCallback failureCallback);

		public abstract void UpdateUserFortress(FortressDef fortressDef, SuccessCallback successCallback, FailureCallback failureCallback);
	}
}
