/*
 * Looks up the test allied-commander text asset in Resources and, when it cannot be loaded,
 * reports a failure message through the failure callback instead. Removing an ally succeeds at
 * once.
 */
using System;
using UnityEngine;

using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.API.Impl
{
	public class LocalAlliedCommanderAPI : AlliedCommanderAPI
	{
		public LocalAlliedCommanderAPI ()
		{
		}

		override public void GetAlliedCommanders(System.Action<AlliedCommanderList> successCallback, Action<string> failureCallback)
		{
			TextAsset textAsset = Resources.Load<TextAsset>("Data/TestAlliedCommanders");
			if (textAsset == null)
			{
				if (failureCallback != null)
				{
					failureCallback("Unable to locate test ally commander data");

				}

				return;
			}
		}

		override public void RemoveAlly(string allyProfileId, Action<JSONObject> successCallback, Action<string> failureCallback)
		{
			// No allies are kept locally, so there is nothing to remove.
			if (successCallback != null)
			{
				successCallback(new JSONObject());
			}
		}
	}
}
