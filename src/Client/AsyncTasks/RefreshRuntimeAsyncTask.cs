/*
 * Requests runtime settings through RuntimeAPI, passing RuntimeManager.LatestRev. The response is
 * applied with UpdateRuntime before Complete, so Completed listeners see the updated settings.
 */
using Core;
using GameSparks.Api.Requests;
using Newtonsoft.Json.Linq;
using Poker.Client.API;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using UnityEngine;
using Object = System.Object;

namespace Poker.Client.AsyncTasks
{
	public class RefreshRuntimeAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public RefreshRuntimeAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
			RuntimeAPI.Instance.GetRuntime(RuntimeManager.LatestRev, delegate(JSONObject response)
			{
				RuntimeManager.UpdateRuntime(response);
				Complete();
			});
		}
	}
}
