/*
 * Refreshes campaign data through CampaignAPI and completes when the callback fires, whether
 * success is true or false. A failed refresh therefore does not hold up later tasks.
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
	public class RefreshCampaignsAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public RefreshCampaignsAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
			CampaignAPI.Instance.RefreshCampaign(delegate(bool success)
			{
				Complete();
			});
		}
	}
}
