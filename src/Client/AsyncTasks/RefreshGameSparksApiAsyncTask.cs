/*
 * Waits until the GameSparks connection is available. If it already is, the task completes at
 * once. Otherwise a handler on GS.GameSparksAvailable runs GameSparksManager.Init and then
 * Complete, for any availability value it is passed. GameSparksManager.Init is therefore called
 * only on the waiting path.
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
	public class RefreshGameSparksApiAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public RefreshGameSparksApiAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{

            if (global::GameSparks.Core.GS.Available)
			{
				Complete();
				return;
			}

			global::GameSparks.Core.GS.GameSparksAvailable += delegate(bool available)
			{
				GameSparksManager.Init();

				Complete();
			};
		}

		private void OnGameSparksAvailable(object sender, global::GameSparks.GameSparksAvailabilityEventArgs eventArgs)
		{
			Complete();
		}
	}
}
