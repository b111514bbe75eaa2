/*
 * Fetches the allied commanders from AlliedCommanderAPI and hands the list to
 * AlliedCommanderManager. Both outcomes end in Complete. An empty list or a failed request only
 * logs an error, so neither stops the tasks that follow.
 */
using Core;
using GameSparks.Api.Requests;
using Newtonsoft.Json.Linq;
using Poker.Client.API;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Object = System.Object;

namespace Poker.Client.AsyncTasks
{
	public class GetAlliedCommandersAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public GetAlliedCommandersAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
			AlliedCommanderAPI.Instance.GetAlliedCommanders(OnSuccess, OnFailure);
		}

		private void OnSuccess(AlliedCommanderList alliedCommanders)
		{
			AlliedCommanderManager.UpdateAlliedCommanders(alliedCommanders, true);
			if (alliedCommanders.Count == 0)
			{
				Debug.LogError("0  Ally count");
			}
			Complete();
		}

		private void OnFailure(string response)
		{
			Debug.LogError("NO ALLIES");
			Complete();
		}
	}
}
