/*
 * Keeps the player's A2U campaigns (offers the server sends to a user) as the getCampaign reply
 * lists them under "a2u": each campaign id with whether its reward has been claimed. Init replaces
 * the list with the server's; MarkCampaignComplete records a claim the server has accepted.
 */
using System.Collections.Generic;
using Core;

namespace Poker.Client.Campaigns
{
	public static class A2UCampaignManager
	{
		//--- Constants ---
		public const string LOG_CATEGORY = "A2U Campaign Manager";

		//--- Fields ---
		/// <summary>
		/// Campaign id to completed.
		/// </summary>
		private static Dictionary<string, bool> campaigns = new Dictionary<string, bool>();

		//--- Methods ---
		public static void Init(JSONObject a2uJson)
		{
			campaigns.Clear();

			JSONObject campaignsJson = JSONUtils.Json(a2uJson, "campaigns");
			if (campaignsJson == null || !campaignsJson.IsArray)
			{
				return;
			}

			foreach (JSONObject campaignJson in campaignsJson.list)
			{
				campaigns[JSONUtils.String(campaignJson, "campaignId", string.Empty)] = JSONUtils.Boolean(campaignJson, "completed", false);
			}

			Core.Logger.Log(LOG_CATEGORY, "Loaded " + campaigns.Count + " a2u campaigns");
		}

		public static void MarkCampaignComplete(string campaignId)
		{
			campaigns[campaignId] = true;
		}
	}
}
