/*
 * Describes loot lists read from JSON. A list is keyed by lootlistid, and its entries are attached
 * later through SetEntries. Each entry gives a drop id, a weight, a level scalar range and an
 * optional level override. LootListVO wraps a list def.
 */
using UnityEngine;

using Core;

namespace Poker.Shared.DataModel
{
	[System.Serializable]
	public class LootListDef{

		public const string LOG_CATEGORY = "LootListDef";
		
		/// <summary>
		/// Null until SetEntries is called; the JSON constructor reads only the id.
		/// </summary>
		[SerializeField] LootListEntryDef[] lootListEntries;
		[SerializeField] public string ID;
		
		public LootListDef(){} // Empty constructor for Unity Serialization
		
		public LootListDef( JSONObject srcJson )
		{
			ID = JSONUtils.String( srcJson, "lootlistid", string.Empty );
		}
		
		public void SetEntries( LootListEntryDef[] lootListEntries ) {
			this.lootListEntries = lootListEntries;
		}
		
		public LootListEntryDef[] LootListEntries {
		get { return this.lootListEntries; } }
	}
    
	
	[System.Serializable]	
	public class LootListEntryDef {
	
		public const string LOG_CATEGORY = "LootListEntryDef";
		/// <summary>
		/// Default LVL_OVR when lvlovr is missing, marking that there is no override.
		/// </summary>
		public const int EMPTY_OVERRIDE_INT = -1;
        public const string SPECIAL_DROP_NONE = "none";
        public const string SPECIAL_DROP_SELF = "self";
		
		[SerializeField] public string LootListID;
		[SerializeField] public string DropID;
		[SerializeField] public float Weight;
		[SerializeField] public RangedAttribute LevelScalarRange; 
		
		[SerializeField] public int LVL_OVR;
		
		public LootListEntryDef() {} // Empty constructor for Unity Serialization	
		
		public LootListEntryDef( JSONObject srcJson ) {
			
			LootListID = JSONUtils.String( srcJson, "lootlistid", string.Empty );
			
			if(LootListID == null)
			{
				Core.Logger.LogError( LOG_CATEGORY, "SpawnListID is empty or null!" );
			}			
			
			DropID = JSONUtils.String( srcJson, "dropid", string.Empty );
            // Matches the special ids none and self without regard to case and stores them
            // lowercased; any other drop id keeps its original case. Example: NONE becomes none,
            // while X1 stays X1.
            string specialDropId = DropID.ToLower();
            if (specialDropId == SPECIAL_DROP_NONE ||
                specialDropId == SPECIAL_DROP_SELF)
            {
                DropID = specialDropId;
            }
			Weight = JSONUtils.Float( srcJson, "weight", 0f );
			// Both ends are clamped to the range 0 to 1, so levelmin 1.5 reads as 1 and -0.2 reads
			// as 0; missing keys give 0.
			LevelScalarRange = new RangedAttribute( "LevelRange",
			                                        Mathf.Clamp01( JSONUtils.Float( srcJson, "levelmin", 0f ) ), 
			                                        Mathf.Clamp01( JSONUtils.Float( srcJson, "levelmax", 0f ) ) );
			
			// Set to EMPTY_OVERRIDE_INT (-1) when the key is absent.
			LVL_OVR = JSONUtils.Integer( srcJson, "lvlovr", EMPTY_OVERRIDE_INT );
		}
	}
	
	public class LootListVO {
		
		private LootListDef lootListDef;
		
		public LootListVO( LootListDef lootListDef) {
			
			this.lootListDef = lootListDef;
		}
		
		public LootListDef LootListDef{ get{ return lootListDef;} }
	}
}
