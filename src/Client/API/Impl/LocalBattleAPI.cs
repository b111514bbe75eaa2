/*
 * Offline battle stub: starting a battle does nothing, and ending one immediately reports success
 * with a result built from an empty JSON object.
 */
using System;

using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.API.Impl
{
	public class LocalBattleAPI : BattleAPI
	{
		public LocalBattleAPI ()
		{
		}

		override public void StartBattle(string battlefieldId, Action<JSONObject> successCallback, Action<string> failureCallback)
		{
		}

		override public void EndBattle(BattleResultVO battleResultVO, string allyId, Action<BattleResult> successCallback, Action<string> failureCallback)
		{
			// The outcome does not depend on the battle result or ally passed in.
			BattleAPI.BattleResult result = new BattleAPI.BattleResult(new JSONObject());
			if (successCallback != null)
			{
				successCallback(result);
			}
		}
	}	
}
