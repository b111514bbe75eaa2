/*
 * Holds one battlefield chunk definition read from the JSON keys chunkid and assetid, with empty
 * defaults; the asset id is lowercased on read.
 */
using UnityEngine;

using Core;

namespace Poker.Shared.DataModel{
	[System.Serializable]	
	public class BattlefieldEnvironmentChunkDef {
	
		[SerializeField] public string ChunkId;
        [SerializeField] public string AssetID;	
		
		public BattlefieldEnvironmentChunkDef() {} // Empty constructor for Unity Serialization	
		
		public BattlefieldEnvironmentChunkDef( JSONObject srcJson ) {
	

			ChunkId = JSONUtils.GetString( srcJson, "chunkid", string.Empty );
			AssetID = JSONUtils.GetString( srcJson, "assetid", string.Empty ).ToLower();
		}
	}
}
