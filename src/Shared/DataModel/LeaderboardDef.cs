/*
 * Maps one leaderboard to its platform IDs, loaded from JSON and also serializable by Unity. The
 * iOS ID is a single base value that gets an environment suffix when read. Android keeps a
 * separate full ID for each environment and picks one when read. Both choices follow
 * Core.Environment's current environment.
 */
using System;
using UnityEngine;
using Core;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class LeaderboardDef : IJSONInitializable
	{
		[SerializeField]
		public string Id;
		
		[SerializeField]
		private string iOSId;

        [SerializeField]
        private string androidId;

        [SerializeField]
        private string androidId_Staging;

        [SerializeField]
        private string androidId_QA;

        [SerializeField]
        private string androidId_Dev;
		
		// Constructors
		
		public LeaderboardDef()
		{
		}
		
		// IJSONInitializable

		public void InitFromJSON(JSONObject srcJson)
		{
			// Every missing key becomes an empty string, so fields set by this method are never
			// null.
			Id = JSONUtils.String(srcJson, "id", string.Empty);
            iOSId = JSONUtils.String(srcJson, "iosid", string.Empty);
            androidId = JSONUtils.String(srcJson, "androidid", string.Empty);
            androidId_Staging = JSONUtils.String(srcJson, "androididstaging", string.Empty);
            androidId_QA = JSONUtils.String(srcJson, "androididqa", string.Empty);
            androidId_Dev = JSONUtils.String(srcJson, "androididdev", string.Empty);
        }
		
		// Properties
		
		public string IOSId
		{
			// Example: base ID "weekly" reads as "weekly_QA" in QA, "weekly_Stage" in Staging and
			// "weekly_Prod" in Prod, while Dev and Local return it unchanged.
			get
			{
                string suffix = string.Empty;

                switch (Core.Environment.Instance.CurrentEnvironment)
                {
                    case Core.Environment.Environments.QA:
                        suffix = "_QA"; 
                        break;
                    case Core.Environment.Environments.Staging:
                        suffix = "_Stage"; 
                        break;
                    case Core.Environment.Environments.Prod:
                        suffix = "_Prod";
                        break;
                    default:
                        break;
                }

                return iOSId + suffix;
			}
        }
		
		/// <summary>
		/// No suffixing here: each environment reads its own stored ID, and any environment not
		/// listed, such as Local, gets an empty string.
		/// </summary>
		public string AndroidId
		{
            get
            {
                switch (Core.Environment.Instance.CurrentEnvironment)
                {
                    case Core.Environment.Environments.Dev:
                        return androidId_Dev;

                    case Core.Environment.Environments.QA:
                        return androidId_QA;
                        
                    case Core.Environment.Environments.Staging:
                        return androidId_Staging;

                    case Core.Environment.Environments.Prod:
                        return androidId;
                        
                    default:
                        return string.Empty;
                }
            }
		}
		
		// Functions
		
		public override string ToString()
		{
			// Prints the raw iOS base ID but the Android ID resolved for the current environment.
			string ret = "[LeaderboardDef]";
			ret += "\nId: " + Id;
			ret += "\niOS: " + iOSId;
			ret += "\nAndroid: " + AndroidId;
			return ret;
		}
	}
}
