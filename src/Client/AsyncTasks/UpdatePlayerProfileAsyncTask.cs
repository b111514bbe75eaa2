/*
 * Starts a GameSparksManager.Verify call and completes the task when Verify answers.
 */
using Core;
using GameSparks.Api.Requests;
using Newtonsoft.Json.Linq;
using Poker.Client.API;
using Poker.Client.GameSparks;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Object = System.Object;

namespace Poker.Client.AsyncTasks
{
	public class UpdatePlayerProfileAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public UpdatePlayerProfileAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
			GameSparksManager.Verify(delegate (bool verified)
			{
				Complete();
			});
		}
	}
}
