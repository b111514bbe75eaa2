/*
 * Looks up the test allied-commander text asset in Resources and, when it cannot be loaded,
 * reports a failure message through the failure callback instead.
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
	}
}
