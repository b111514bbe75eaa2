/*
 * Talks to the daily reward backend through three events: fetching the current reward data,
 * checking the player in, and claiming a reward by id. Each call builds a LogEventRequest, sends
 * it through LogEvent, and passes the result to successCallback, which none of the three checks
 * for null. The fetch and the check-in also send the client's current timestamp from
 * Core.DateUtils.GetTimestamp(false).
 */
using System;
using Poker.Client.Campaigns;
using Poker.Client.GameSparks;
using GameSparks.Api.Requests;
using Core;
using Poker.Client.API;
using Poker.Shared.DataModel;
using UnityEngine;
using Core.JSON;
using Poker.Client.DailyRewards;
using Poker.Shared.Managers;
using GameSparks.Core;
using GameSparks.Api.Responses;

namespace Poker.Client.API
{
	/// <summary>
	/// Gamesparks implementation of DailyRewardAPI
	/// </summary>
	public class GameSparksDailyRewardAPI: DailyRewardAPI
	{

		/*************************************************************************
		* Runtime API Implementation
		*************************************************************************/
		
		/// <summary>
		/// Retrieves the daily rewards
		/// </summary>
		/// <param name="successCallback">Success callback.</param>
		public override void GetDailyRewards (Action<DailyRewardsData> successCallback)
		{
			LogEventRequest getDailyRewardsRequest = new LogEventRequest();
			getDailyRewardsRequest.SetEventKey("getDailyRewards");
			// The client timestamp goes as a string attribute here.
			getDailyRewardsRequest.SetEventAttribute("clientTs", Core.DateUtils.GetTimestamp(false).ToString());
			
			LogEvent(getDailyRewardsRequest, (scriptDataJson) => {
				
				// The whole reply is handed to DailyRewardsData to parse.
				DailyRewardsData dailyRewards = new DailyRewardsData(scriptDataJson);
				
				successCallback(dailyRewards);
				
			}, (failure) => {
				
			}, false);
		}

		/// <summary>
		/// Checks the users into the daily rewards.
		/// </summary>
		/// <param name="successCallback">Success callback.</param>
		public override void CheckIn (Action<bool> successCallback)
		{
			LogEventRequest checkInRequest = new LogEventRequest();
			checkInRequest.SetEventKey("dailyRewardCheckIn");
			// Check-in reports a fixed true on success without reading the reply.
			checkInRequest.SetEventAttribute("clientTs", Core.DateUtils.GetTimestamp(false));
			
			LogEvent(checkInRequest, (response) => {
				
				successCallback(true);
				
			}, (failure) => {
				
			}, false);
		}

		/// <summary>
		/// Claims the active daily reward
		/// </summary>
		/// <param name="rewardId">Reward identifier.</param>
		/// <param name="successCallback">Success callback.</param>
		public override void Claim (string rewardId, Action<bool> successCallback)
		{
			LogEventRequest claimRewardRequest = new LogEventRequest();
			claimRewardRequest.SetEventKey("dailyRewardClaim");
			claimRewardRequest.SetEventAttribute("rewardId", rewardId);
			
			LogEvent(claimRewardRequest, (response) => {
				
				// The reply is cast straight to bool and passed on, unlike CheckIn's fixed true.
				successCallback((bool)response);
				
			}, (failure) => {
				
				successCallback(false);
				
			}, false);
		}

	}
}
