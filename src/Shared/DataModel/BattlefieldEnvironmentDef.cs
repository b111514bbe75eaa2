/*
 * Holds a battlefield environment's id plus its background and style asset ids, read from JSON
 * with empty defaults, and can report those asset ids to a caller's list.
 */
using UnityEngine;

using Core;

namespace Poker.Shared.DataModel{
	[System.Serializable]	
	public class BattlefieldEnvironmentDef {
		
		[SerializeField] public string EnvironmentId;
        [SerializeField] public string BackgroundAssetId;	
        [SerializeField] public string StyleAssetId;
		
		public BattlefieldEnvironmentDef() {} // Empty constructor for Unity Serialization	
		
		public BattlefieldEnvironmentDef( JSONObject jsonObject ) {
			
			EnvironmentId = JSONUtils.String( jsonObject, "environmentid", string.Empty );
            BackgroundAssetId = JSONUtils.String(jsonObject, "backgroundassetid", string.Empty);
            StyleAssetId = JSONUtils.String(jsonObject, "styleassetid", string.Empty);
		}
		
        /// <summary>
        /// Appends only the asset ids that are set, so an environment with neither adds nothing.
        /// </summary>
        public void AddAssetKeys(StringList assetKeys)
        {
            if (!string.IsNullOrEmpty(BackgroundAssetId))
                assetKeys.Add(BackgroundAssetId);

            if (!string.IsNullOrEmpty(StyleAssetId))
                assetKeys.Add(StyleAssetId);
		}
	}
}
