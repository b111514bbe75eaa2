/*
 * Registers a campaign install only when PlatformComponent reports this run as an install. The
 * task completes after the registration callback whatever its result, or immediately when it is
 * not an install.
 */
using Core;
using GameSparks.Api.Requests;
using Newtonsoft.Json.Linq;
using Poker.Client.API;
using Poker.Client.Campaigns;
using Poker.Client.Platform;
using Poker.Shared.DataModel;
using UnityEngine;
using Object = System.Object;

namespace Poker.Client.AsyncTasks
{
	public class RegisterInstallAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public RegisterInstallAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
			if (PlatformComponent.Instance.IsInstall)
			{
				CampaignAPI.Instance.RegisterCampaignInstall(delegate(bool success)
				{
					Complete();
				});
			}
			else
			{
				Complete();
			}
		}
	}
}
