/*
 * One weighted unit entry of a spawn list, with optional overrides for level, attack, defence,
 * health, skill and turn counter. An override left out of the JSON keeps the matching
 * EMPTY_OVERRIDE value: -1 for numbers and an empty string for the skill. That value marks the
 * override as unset.
 */
using System;
using Core;
using UnityEngine;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class SpawnListEntryDef
	{
		public const string LOG_CATEGORY = "SpawnListEntryDef";
		public const int EMPTY_OVERRIDE_INT = -1;
		public const float EMPTY_OVERRIDE_FLOAT = -1f;
		public const string EMPTY_OVERRIDE_STR = "";

		[SerializeField]
		public string SpawnListID;
		[SerializeField]
		public string UnitID;
		[SerializeField]
		public float Weight;
		[SerializeField]
		public string LootListID;
		[SerializeField]
		public int LVL_OVR;
		[SerializeField]
		public float ATK_OVR;
		[SerializeField]
		public float DEF_OVR;
		[SerializeField]
		public float HP_OVR;
		[SerializeField]
		public int TURN_OVR;
		[SerializeField]
		public RangedAttribute InitialAttackCounterRange;
		[SerializeField]
		public string SKILL_OVR;
				
		public SpawnListEntryDef() {}

		public SpawnListEntryDef(JSONObject srcJson)
		{
			SpawnListID = JSONUtils.String(srcJson, "spawnlistid", null);
			if(SpawnListID == null)
			{
				Logger.LogError(LOG_CATEGORY, "SpawnListID is empty or null!");
			}
			UnitID = JSONUtils.String(srcJson, "unitid", string.Empty);
			// Defaults to 0, so an entry with no weight adds nothing to SpawnListVO's total.
			Weight = JSONUtils.Float(srcJson, "weight", 0.0f);
			LootListID = JSONUtils.String(srcJson, "lootlistid", string.Empty);
			LVL_OVR = JSONUtils.Integer(srcJson, "lvlovr", EMPTY_OVERRIDE_INT);
			ATK_OVR = JSONUtils.Float(srcJson, "atkovr", EMPTY_OVERRIDE_FLOAT);
			DEF_OVR = JSONUtils.Float(srcJson, "defovr", EMPTY_OVERRIDE_FLOAT);
			HP_OVR  = JSONUtils.Float(srcJson, "hpovr", EMPTY_OVERRIDE_FLOAT);
			SKILL_OVR = JSONUtils.String(srcJson, "skillovr", EMPTY_OVERRIDE_STR);
			// A non-empty turnovr goes to EnemyUnitDef.ParseAttackCounterOptions, which fills both
			// TURN_OVR and InitialAttackCounterRange. An empty one sets only TURN_OVR, to -1.
			string attackCounterSource = JSONUtils.String(srcJson, "turnovr", EMPTY_OVERRIDE_STR);
			if(string.IsNullOrEmpty(attackCounterSource))
			{
				TURN_OVR = EMPTY_OVERRIDE_INT;
			}
			else
			{
				EnemyUnitDef.ParseAttackCounterOptions(attackCounterSource, out TURN_OVR, out InitialAttackCounterRange);
			}
		}	
		
		/// <summary>
		/// Draws from InitialAttackCounterRange on each read and rounds to the nearest int, so
		/// repeated reads can differ.
		/// </summary>
		public int InitialAttackCounter_OVR
		{
			get { return UnityEngine.Mathf.RoundToInt(InitialAttackCounterRange.RandomValue()); }
		}
	}
}
