/*
 * Loads a named set of up to three criteria entries from one flat JSON row, each entry pairing a
 * target kind with a criteria kind and a free-form criteria string. An entry whose target text
 * gives no TargetTypes value is dropped. The def counts as valid only with an id and at least one
 * kept entry. Skill effects hold these defs as their trigger and target criteria.
 */
using UnityEngine;
using System.Collections.Generic;

using Core;
using Core.JSON;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	[System.Serializable]
	public class SkillEffectCriteriaDef : IJSONInitializable 
	{
		public const string LOG_CATEGORY = "Skill Effect Criteria Def";

		// ** Nested Types ** //
		[System.Serializable]
		public enum TargetTypes
		{
			// ** Universal ** //
			None,			

			// ******* Trigger ********
			Hand, Deck, Card,

			// ******* Effect ********
			Slot, PlayerStat,
			
			// Enemy Units
			EnemyUnit, OtherEnemyUnits, AnyEnemyUnits, AllOrNoEnemyUnits,
			RandomEnemyUnit, RandomOtherEnemyUnit,
			TargetedEnemyUnit, TargetedOrRandomEnemyUnit, TargetedOrRandomOtherEnemyUnit
		}

		[System.Serializable]
		public enum CriteriaTypes
		{
			// ** Universal ** //
			None, All,

			// ******* Trigger ********
			FaceValue, UseCount, Suit, MatchingSuit, Class, MatchingClass, Affinity, MatchingAffinity,

			// ******* Effect ********
			HP, Slot, TurnCounter
		}

		[System.Serializable]
		public class SkillEffectCriteriaEntryDef
		{
			// ** Serialized Vars ** //
			[SerializeField] public TargetTypes TargetType;
			[SerializeField] public CriteriaTypes CriteriaType;
			[SerializeField] public string Criteria;

			// ** Public Functions ** //
			public SkillEffectCriteriaEntryDef() { }
			/// <summary>
			/// Both enum strings go through EnumUtils with None as the fallback argument; the
			/// criteria string is kept exactly as given.
			/// </summary>
			public SkillEffectCriteriaEntryDef(string targetType, string criteriaType, string criteria)
			{
				TargetType = EnumUtils.StringToEnum<TargetTypes>(targetType, TargetTypes.None);
				CriteriaType = EnumUtils.StringToEnum<CriteriaTypes>(criteriaType, CriteriaTypes.None);
				Criteria = criteria;
			}

			// ** Public Properties ** //
			public bool IsValid { get { return TargetType != TargetTypes.None; } }			
		}

		// ** Serialized Vars ** //
		[SerializeField]
		public string Id;

		[SerializeField]
		public SkillEffectCriteriaEntryDef[] SkillEffectCriteriaEntryDefs;
		
		// ** Public Functions ** //
		public SkillEffectCriteriaDef() {}
		public SkillEffectCriteriaDef(JSONObject srcJson)
		{
			InitFromJSON(srcJson);
		}

		// ** Public Properties ** //
		public bool IsValid { get { return (!string.IsNullOrEmpty(Id) && SkillEffectCriteriaEntryDefs != null && SkillEffectCriteriaEntryDefs.Length > 0); } }

		// ** IJSONInitializable ** //
		public void InitFromJSON(JSONObject srcJson)
		{					                        
			Id = JSONUtils.String(srcJson, "id", string.Empty);

			List<SkillEffectCriteriaEntryDef> SkillEffectCriteriaEntryDefsTemp = new List<SkillEffectCriteriaEntryDef>();

			// Slots 1 to 3 are read from keys such as "criteriatarget2", "criteriatype2" and
			// "criteria2". A blank slot does not end the loop, so slot 3 is kept even when slot 2
			// is empty.
			for (int i = 1; i <= 3; ++i)
			{
			  
				SkillEffectCriteriaEntryDef skillEffectCriteriaEntryDef = new SkillEffectCriteriaEntryDef(
					JSONUtils.String(srcJson, "criteriatarget" + i.ToString(), string.Empty),
					JSONUtils.String(srcJson, "criteriatype" + i.ToString(), string.Empty),
					JSONUtils.String(srcJson, "criteria" + i.ToString(), string.Empty)); 

				// Only the target type decides validity, so an entry whose criteria type came out
				// as None is still kept.
				if (!skillEffectCriteriaEntryDef.IsValid)
				  continue;

				SkillEffectCriteriaEntryDefsTemp.Add(skillEffectCriteriaEntryDef);
			}

			if (SkillEffectCriteriaEntryDefsTemp == null)
				return;

			// When no slot is valid this leaves an empty array rather than null, and IsValid then
			// reports false.
			SkillEffectCriteriaEntryDefs = new SkillEffectCriteriaEntryDef[SkillEffectCriteriaEntryDefsTemp.Count];

			for (int i = 0; i < SkillEffectCriteriaEntryDefsTemp.Count; ++i)
			  SkillEffectCriteriaEntryDefs[i] = SkillEffectCriteriaEntryDefsTemp[i];
		}
	}
}
