/*
 * Requests one campaign from CampaignAPI and completes as soon as any response arrives, without
 * inspecting it. The campaign id is read from the client game setting incentivized-install-v1,
 * with that same text passed as the fallback value.
 */
using Core;
using GameSparks.Api.Requests;
using Newtonsoft.Json.Linq;
using Poker.Client.API;
using Poker.Client.Campaigns;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using UnityEngine;
using Object = System.Object;

namespace Poker.Client.AsyncTasks
{
	public class GetCampaignAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public GetCampaignAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
			string defaultCampaign = GameSettings.GetString("client", "incentivized-install-v1", "incentivized-install-v1");
			CampaignAPI.Instance.GetCampaign(defaultCampaign, delegate(Campaign response)
			{
				Complete();
			});
		}
	}
}
