/*
 * Entry point for finding an opponent. Instance is created lazily on first access: the Local
 * environment gets the offline stub and any other environment gets GameSparks. Later environment
 * changes do not replace it. Error codes arrive as strings.
 */
using Core;

using Poker.Shared.DataModel;

namespace Poker.Client.API
{
	public abstract class MatchmakingAPI
	{
		public delegate void SuccessDelegate(PlayerProfile match);
		public delegate void FailureDelegate(string response);

		public const string ERROR_MATCH_NOT_FOUND = "104";
		public const string CANT_AFFORD_SKIP = "105";
		public const string MISSING_PROFILE = "106";

		protected MatchmakingAPI(){}

		private static MatchmakingAPI instance;
		public static MatchmakingAPI Instance
		{
			get
			{
				if (instance == null)
				{
					if (Core.Environment.Instance.CurrentEnvironment == Core.Environment.Environments.Local)
					{
						instance = new LocalMatchmakingAPI();
					}
					else
					{
						instance = new GameSparksMatchmakingAPI();
					}
				}

				return instance;
			}
		}

		public abstract void FindMatches(SuccessDelegate successCallback, FailureDelegate failureCallback, bool skip);
	
	}
}
