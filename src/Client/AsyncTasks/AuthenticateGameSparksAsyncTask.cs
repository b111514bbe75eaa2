/*
 * Signs the player in to GameSparks by device. An already authenticated session completes at once.
 * Otherwise Complete runs from both the success and the failure callback, so a failed sign-in
 * still lets the task finish.
 */
using Core;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Poker.Client.API;
using Poker.Client.GameSparks;
using Poker.Client.Platform;
using Poker.Shared.DataModel;

namespace Poker.Client.AsyncTasks
{
	public class AuthenticateGameSparksAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public AuthenticateGameSparksAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
			if (global::GameSparks.Core.GS.Authenticated)
			{
				Complete();
				return;
			}

			Authentication.Instance.Authenticate(Authentication.AuthenticationTypes.Device, s => Complete(), f => Complete());
		}

		private void OnGameSparksAvailable(object sender, global::GameSparks.GameSparksAvailabilityEventArgs eventArgs)
		{
			Complete();
		}
	}
}
