/*
 * Starts a targeted notifications refresh and completes right after issuing it, without waiting
 * for either callback. OnSuccess and OnFailure do nothing, so the outcome does not affect this
 * task.
 */
using Core;
using GameSparks.Api.Requests;
using Poker.Client.API;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Object = System.Object;

namespace Poker.Client.AsyncTasks
{
	public class RefreshTargetedNotificationsAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public RefreshTargetedNotificationsAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
			TargetedNotificationsAPI.Instance.RefreshTargetedNotifications(OnSuccess, OnFailure);
			Complete();
		}

		private void OnSuccess()
		{
		}

		private void OnFailure(string value)
		{
		}
	}
}
