/*
 * Refreshes messages through MessageManager and completes when the callback fires, ignoring its
 * bool result, so a failed refresh still lets startup continue.
 */
using Core;
using GameSparks.Api.Requests;
using Newtonsoft.Json.Linq;
using Poker.Client.API;
using Poker.Client.Audio;
using Poker.Client.Managers;
using Poker.Shared.Managers;
using UnityEngine;

namespace Poker.Client.AsyncTasks
{
	public class RefreshMessagesAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public RefreshMessagesAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
			MessageManager.RefreshMessages(delegate(bool response)
			{
				Complete();
			}, false);
		}
	}
}
