/*
 * Completes immediately without fetching anything, so queuing it only adds a step that finishes at
 * once.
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
	public class RefreshPlayerProfilesAsyncTask : AsyncTask
	{
		//--- Constructors ---
		public RefreshPlayerProfilesAsyncTask() : base()
		{
		}

		//--- Methods ---
		public override void DoTask()
		{
            Complete();
        }
	}
}
