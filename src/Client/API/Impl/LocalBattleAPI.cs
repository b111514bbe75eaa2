/*
 * Offline battle stub: starting a battle does nothing, and ending one immediately reports success
 * with a result built from an empty JSON object; an autoplay likewise reports a result without
 * rewards for the mission asked for.
 */
using System;

using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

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

		override public void PlayAutobattle(BattleInfo battleInfo, Action<BattleResultVO> successCallback, Action<string> failureCallback)
		{
			// As with EndBattle, the result carries no rewards: the VO is only set up for the
			// mission played.
			BattleResultVO battleResultVO = new BattleResultVO();
			battleResultVO.BattleInfo = battleInfo;
			battleResultVO.Autoplayed = true;
			MissionDef missionDef = MissionManager.FindMissionDef(battleInfo.MissionId);
			battleResultVO.Init(missionDef.MissionSetDef, missionDef);
			if (successCallback != null)
			{
				successCallback(battleResultVO);
			}
		}
	}	
}
