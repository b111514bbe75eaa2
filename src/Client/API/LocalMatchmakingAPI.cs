/*
 * Offline matchmaking always reports success with a null match, whatever skip is.
 */
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.API
{
	public class LocalMatchmakingAPI : MatchmakingAPI
	{
		public LocalMatchmakingAPI ()
		{
		}

		public override void FindMatches(SuccessDelegate successCallback, FailureDelegate failureCallback, bool skip)
		{
			successCallback(null);
		}
	}
}
