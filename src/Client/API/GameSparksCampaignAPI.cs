/*
 * Sends the campaign backend events: registering an install with the device's tracking id and
 * tracker, fetching a campaign, refreshing campaigns, and claiming campaign or A2U rewards. Each
 * method builds a LogEventRequest with its own event key and attributes, sends it through
 * LogEvent, and turns the outcome into a callback. Getting a campaign also passes the reply's
 * "a2u" data to A2UCampaignManager, and claiming A2U rewards marks that campaign complete there,
 * so A2UCampaignManager holds the A2U state these calls share.
 */
using System;
using Poker.Client.Campaigns;
using Poker.Client.GameSparks;
using Poker.Client.Platform;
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
	/// Gamesparks implementation of CampaignAPI
	/// </summary>
	public class GameSparksCampaignAPI: CampaignAPI
	{

		/*************************************************************************
		* Runtime API Implementation
		*************************************************************************/
		
		/// <summary>
		/// Registers the campaign install with the local device tracking id and tracker.
		/// </summary>
		/// <param name="callback">Callback.</param>
	    public override void RegisterCampaignInstall(Action<bool> callback)
	    {
	        // Both values come from PlatformComponent and are sent as they are, without checking
	        // for null or empty.
	        string deviceId = PlatformComponent.Instance.GetLocalDeviceTrackingId();
	        string tracker = PlatformComponent.Instance.LocalTracker;

	        LogEventRequest registerCampaignRequest = new LogEventRequest();
			registerCampaignRequest.SetEventKey("registerCampaignInstall");
			registerCampaignRequest.SetEventAttribute("deviceId", deviceId);
			registerCampaignRequest.SetEventAttribute("tracker", tracker);

			// The reply body is ignored; only whether the request succeeded or failed reaches the
			// callback, as true or false.
			LogEvent(registerCampaignRequest, (response) => {
				if(callback != null)
				{
					callback(true);
				}
			}, (failure) => {
				if(callback != null)
				{
					callback(false);
				}
			}, true);
	    }

		/// <summary>
		/// Gets the campaign from the server and passes
		/// its a2u campaign data on to the a2u manager.
		/// </summary>
		/// <param name="campaignId">Campaign identifier.</param>
		/// <param name="callback">Callback.</param>
	    public override void GetCampaign(string campaignId, Action<Campaign> callback)
	    {
	        LogEventRequest getCampaignRequest = new LogEventRequest();
			getCampaignRequest.SetEventKey("getCampaign");
			getCampaignRequest.SetEventAttribute("campaignId", campaignId);

			LogEvent(getCampaignRequest, (response) => {

				// The Campaign is built from the full reply, while the "a2u" part of the same
				// reply separately initialises A2UCampaignManager before the callback runs.
				Campaign campaign = new Campaign(response);
				
				JSONObject jsonA2U = response.Json("a2u");

				A2UCampaignManager.Init(jsonA2U);

				if(callback != null)
				{
					callback(campaign);
				}
			}, (failure) => {

			}, true);
	    }

		/// <summary>
		/// Refresh all the campaigns.
		/// </summary>
		/// <param name="callback">Callback.</param>
	    public override void RefreshCampaign(Action<bool> callback)
	    {
	        LogEventRequest refreshCampaignRequest = new LogEventRequest();
			refreshCampaignRequest.SetEventKey("refreshCampaigns");

			// With local device tracking on, the platform's tracking id is sent as "deviceId";
			// otherwise Core.Environment.DeviceID is used under the same attribute name.
			if(PlatformComponent.Instance.LocalDeviceTracking)
			{
				refreshCampaignRequest.SetEventAttribute("deviceId", PlatformComponent.Instance.GetLocalDeviceTrackingId());
			} else {
				refreshCampaignRequest.SetEventAttribute("deviceId", Core.Environment.DeviceID);
			}

			LogEvent(refreshCampaignRequest, (response) => {

				if(callback != null)
				{
					callback(true);
				}

			}, (failure) => {

				if(callback != null)
				{
					callback(false);
				}

			}, true);
	    }
	    
		/// <summary>
		/// Claims the rewards.
		/// </summary>
		/// <param name="campaignId">Campaign identifier.</param>
		/// <param name="rewardTierId">Reward tier identifier.</param>
		/// <param name="callback">Callback.</param>
	    public override void ClaimRewards(string campaignId, string rewardTierId, Action<bool> callback)
		{
			LogEventRequest claimCampaignRequest = new LogEventRequest();
			claimCampaignRequest.SetEventKey("campaignClaim");
			claimCampaignRequest.SetEventAttribute("campaignId", campaignId);
			claimCampaignRequest.SetEventAttribute("rewardTierId", rewardTierId);

			// Success is reported as true without reading the reply, so any reward it grants is
			// not applied locally here.
			LogEvent(claimCampaignRequest, (response) => {

				if(callback != null)
				{
					callback(true);
				}

			}, (failure) => {

				if(callback != null)
				{
					callback(false);
				}

			}, true);
		}

		/// <summary>
		/// Claims the a2u rewards.
		/// </summary>
		/// <param name="campaignId">Campaign identifier.</param>
		/// <param name="callback">Callback.</param>
	    public override void ClaimA2URewards(string campaignId, Action<bool> callback)
		{
			LogEventRequest claimCampaignRequest = new LogEventRequest();
			claimCampaignRequest.SetEventKey("a2uCampaignClaim");
			claimCampaignRequest.SetEventAttribute("campaignId", campaignId);

			LogEvent(claimCampaignRequest, (response) => {

				// The campaign is marked complete locally only after the server accepts the claim,
				// so a failed claim leaves it open.
				A2UCampaignManager.MarkCampaignComplete(campaignId);

				if(callback != null)
				{
					callback(true);
				}

			}, (failure) => {

				if(callback != null)
				{
					callback(false);
				}

			}, true);
		}

	}
}
