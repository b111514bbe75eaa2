/*
 * Builds a player unit's definition from a JSON unit model plus a table of named XP curves. The
 * constructor slices the unit's level range out of its curve to get the XP range and a per-level
 * table of minimum XP; it also reads the deck, tier, cost, salvage and sell settings and the
 * promotion target, and it parses one progressive skill from a "count:skillId" list. The level
 * table is not serialized, so ValidateXPCostMap rebuilds it from UnitManager.XPCurves before the
 * level and XP conversions read it. In the editor, static override strings can replace skills
 * after deserialization.
 */
using UnityEngine;
using Poker.Client.GameStates.Battle;
using System;
using System.Collections.Generic;
using System.Text;
using Core;

using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	/// <summary>
	/// A definition used to initialize PlayerUnitVOs, which are essentially immutable instances of the
	/// definition values.
	/// </summary>
	[Serializable]
	public class PlayerUnitDef : BaseUnitDef, ISerializationCallbackReceiver
	{
		[Serializable]
		public class ProgressiveSkillDefItem
		{		
			public ProgressiveSkillDefItem(int progressionCount, string skillId)
			{
				// The progression count is clamped to 1..5, so 0 becomes 1 and 7 becomes 5.
				this.ProgressionCount = Mathf.Clamp(progressionCount, 1, 5);
				this.SkillId = skillId;
			}
			[SerializeField]
			public int ProgressionCount;
			[SerializeField]
			public string SkillId;
			
		}

		public override string ToString() {
			
			string s = "PlayerUnitVO " + this.Id;
			s += "\nAttributes :";
			
			s += "\n\tDisplay Name Id: " + DisplayNameId;
			s	+= "\n\tTier: " + Tier;
			s	+= "\n\tMax Deck Count: " + MaxDeckCount;
			s	+= "\n\tCost: " + Cost;
			
			s += "\nRanged Attributes :";
			s += "\n\t" + AttackRange.ToString();
			s += "\n\t" + DefenseRange.ToString();
			s += "\n\t" + HPRange.ToString();
			s += "\n\t" + RecoveryRange.ToString();
			s += "\n\t" + LevelRange.ToString();
			
			s += "\nXP info: ";
			
			return s;
		}
		
		[SerializeField]
		public int MaxDeckCount;
		[SerializeField]
		public int Tier;
		[SerializeField]
		public int MaxTier;
		[SerializeField]
		public int Cost;

		[SerializeField]
		public bool Salvageable;
		[SerializeField]
		public bool Sellable;
		[SerializeField]
		public bool Equipable;

		[SerializeField]
		public string SalvageCurveId;
		[SerializeField]
		public string SellCurveId;

		[SerializeField]
		public string PromotionTargetUnitID;
		
		[SerializeField]
		public RangedAttribute XPRange;
		[SerializeField]
		public string XPCurveId;
		[SerializeField]
		public string CardBackAssetKey;
		[SerializeField]
		public string CardDroppedFXActionAssetKey;

		//Following isn't XML serializable
		[DoNotSerialize]
		Dictionary<int, int> xpCostPerLevelMap = new Dictionary<int, int>();
		
		/// <summary>
		/// Only one progressive skill is stored; when the list names several valid pairs, each one
		/// replaces the previous, and the last one is kept.
		/// </summary>
		[SerializeField]
		public ProgressiveSkillDefItem ProgressiveSkillItem;
		

		[SerializeField]
		public string PvPUnitId;
		
		public PlayerUnitDef() {
		}
		
		/// <summary>
		/// Constructs a unit def based on the given unitModelJson
		/// </summary>
		public PlayerUnitDef(JSONObject unitModelJson, Dictionary<string,int[]> xpCurves) : base(unitModelJson) {
			
			//---------
			// Attribute values
			//---------
			
			//Parse the XP curve
			
			XPCurveId = JSONUtils.GetString(unitModelJson, "xp-curve", string.Empty).ToLower().Replace(" ", string.Empty);
			// The id is lowercased and has its spaces removed, and it is prefixed with "curve"
			// when it lacks that text; for example "Curve 2" becomes "curve2" and "2" also becomes
			// "curve2".
			if ( !XPCurveId.Contains("curve") ) {
				XPCurveId = "curve" + XPCurveId;
			}
			
			//We don't have the xp curve
			if( !xpCurves.ContainsKey(XPCurveId) ) {
				Logger.LogError(LOG_CATEGORY, "XP Curve: " + XPCurveId + " does not exist for unit " + Id);
			}
			
			int[] curveData = xpCurves[XPCurveId];
			
			// Levels are 1-based while the curve is 0-based, so a level range of 1..10 maps to the
			// indices 0..9; both ends are clamped into the curve.
			int startIndex = Mathf.Clamp((int)LevelRange.Min - 1, 0, curveData.Length - 1);
			int endIndex = Mathf.Clamp((int)LevelRange.Max - 1, 0, curveData.Length - 1);
			
			//The min is the same as the max - we will kick off a check how to deal with max for these instances
			if( startIndex == endIndex )
			{
				//We arent boundary checked so just bump the end index
				if( (endIndex + 1) < curveData.Length )
				{
					// For a single-level unit, the next level's entry serves as the XP maximum, so
					// a unit fixed at level 5 gets the range curve[4]..curve[5] and a map for
					// levels 5 and 6.
					++endIndex;
					XPRange = new RangedAttribute("XP-RANGE", curveData[startIndex], curveData[endIndex]);
				}
				else if ( curveData[startIndex] == 0 ) //boundary checked and the current index is zero, this would not make much sense to consider it a singular spot
				{
					//Things with a min and max range are expected to have an inclusive min and max range, this is not mathematical inclusive but how the xml is built
					//Maximum would originally be the next level's minimum, but since it is boundry checked. We just purturb it and assign a hard - coded delta.
					//We should be safe to assume that the level 1 growth for this should not be too dramatic.
					
					XPRange = new RangedAttribute("XP-RANGE", curveData[startIndex], curveData[startIndex]+ 1);
				}
				else //something is wrong, level paths on units are important because they control how they want to grow
				{
					// Here the unit sits on the last curve index with a non-zero value, so the XP
					// range has equal ends.
					XPRange = new RangedAttribute("XP-RANGE", curveData[startIndex], curveData[endIndex]);
				}
			} else {
				XPRange = new RangedAttribute("XP-RANGE", curveData[startIndex], curveData[endIndex]);
			}
			
			//Set the Min and Max XP map to include everything.
			xpCostPerLevelMap.Clear();
			// The map keys are 1-based levels whose values are that level's minimum XP; for a
			// level range of 1..10 the keys are 1 to 10.
			for (int i = startIndex; i <= endIndex; ++i)
			{
				xpCostPerLevelMap.Add(i + 1, curveData[i]);
			}
			
			//---------
			// Deck operations attributes
			//---------
			
			if(!int.TryParse(JSONUtils.GetString(unitModelJson,"maxdeckcount", "13"), out MaxDeckCount)) {
				// TryParse sets the out field to 0 on failure, so the default of 13 has to be
				// restored explicitly.
				MaxDeckCount = 13;
				Logger.LogWarning( LOG_CATEGORY, "Could not parse max deck count of unit with id: " + Id);
			}
			
			Tier = 1;
			if(!int.TryParse(JSONUtils.GetString(unitModelJson,"tier", "1"), out Tier)) {
				Tier = 1;
				Logger.LogWarning( LOG_CATEGORY, "Could not parse tier of unit with id: " + Id);
			}
			
			// A missing key reads as "0" and gives MaxTier 0, while an unparseable value gives 3.
			if(!int.TryParse(JSONUtils.GetString(unitModelJson,"maxtier", "0"), out MaxTier)) {
				MaxTier = 3;
				Logger.LogWarning( LOG_CATEGORY, "Could not parse max tier of unit with id: " + Id);
			}
			
			if(!int.TryParse(JSONUtils.GetString(unitModelJson, "cost", "0"), out Cost)) {
				Cost = 0;
				Logger.LogWarning( LOG_CATEGORY, "Could not parse cost of unit with id: " + Id);
			}
			
			if(!bool.TryParse(JSONUtils.GetString(unitModelJson, "salvageable", "true"), out Salvageable)) {
				Salvageable = true;
				Logger.LogWarning( LOG_CATEGORY, "Could not parse salvageable flag of unit with id: " + Id);
			}
			
			if(!bool.TryParse(JSONUtils.GetString(unitModelJson, "sellable", "true"), out Sellable)) {
				Sellable = true;
				Logger.LogWarning( LOG_CATEGORY, "Could not parse sellable flag of unit with id: " + Id);
			}
			
			if(!bool.TryParse(JSONUtils.GetString(unitModelJson, "equipable", "true"), out Equipable)) {
				Equipable = true;
				Logger.LogWarning( LOG_CATEGORY, "Could not parse equipable flag of unit with id: " + Id);
			}
			
			// A missing key gives the ids "curve0".
			SalvageCurveId = "curve" + JSONUtils.GetString(unitModelJson, "salvage-curve", "0");
			SellCurveId = "curve" + JSONUtils.GetString(unitModelJson, "sell-curve", "0");

			//Parse the promotion target unit def id
			PromotionTargetUnitID = JSONUtils.GetString(unitModelJson, "promotiontargetunitid", string.Empty);
			
			//Parse the ability ids
			//"1:sk_lethal,3:sk_combo,5:sk_boss"
			string abilityIds = JSONUtils.String(unitModelJson, "progressiveabilityids", string.Empty);
			// The pairs are separated by commas and each pair is split on ':'; a pair without
			// exactly two parts is logged and skipped, while a non-numeric count makes int.Parse
			// throw.
			if (!string.IsNullOrEmpty(abilityIds)) {
				var abilityIdItems = abilityIds.Split(',');
				foreach (var abilityIdItemStr in abilityIdItems) {
					var abilityIdItemPair = abilityIdItemStr.Split(':');
					if (abilityIdItemPair.Length != 2) {
						Logger.LogError(LOG_CATEGORY, "Unable to parse progressive ability ids for " + Id + " error in def : " + abilityIdItemStr);
						continue;
					}
					ProgressiveSkillItem = new ProgressiveSkillDefItem(
						progressionCount: int.Parse(abilityIdItemPair[0]),
						skillId: abilityIdItemPair[1]);
				}
			}

			CardBackAssetKey = JSONUtils.String(unitModelJson, "cardbackassetkey", string.Empty);
			CardDroppedFXActionAssetKey = JSONUtils.String(unitModelJson, "carddroppedfxactionassetkey", string.Empty);

			PvPUnitId = JSONUtils.String(unitModelJson, "pvpunitid", String.Empty);
		}
		
		public void OnBeforeSerialize()
		{}
		
		public void OnAfterDeserialize()
		{
			// This runs only in the editor; a set override string replaces the progressive skill
			// using the same "count:skillId" format as the JSON.
			if (UnityEngine.Application.isEditor && !string.IsNullOrEmpty(PlayerUnitDef.SkillOverrides))
			{
				var SkillOverride = PlayerUnitDef.SkillOverrides;

				//Parse the ability ids
				//"1:sk_lethal,3:sk_combo,5:sk_boss"
				if (!String.IsNullOrEmpty(SkillOverride))
				{
					var abilityIdItems = SkillOverride.Split(',');
					foreach (var abilityIdItemStr in abilityIdItems)
					{
						var abilityIdItemPair = abilityIdItemStr.Split(':');
						if (abilityIdItemPair.Length != 2)
						{
							Logger.LogError(LOG_CATEGORY, "Unable to parse progressive ability ids for " + Id + " error in def : " + abilityIdItemStr);
							continue;
						}
						ProgressiveSkillItem = new ProgressiveSkillDefItem(
							progressionCount: int.Parse(abilityIdItemPair[0]),
							skillId: abilityIdItemPair[1]);
					}
				}
			}

			if (UnityEngine.Application.isEditor && !string.IsNullOrEmpty(PlayerUnitDef.PassiveSkillOverrides))
			{
				var PassiveSkillOverride = PlayerUnitDef.PassiveSkillOverrides;
				//Parse the ability ids
				//"1:sk_lethal,3:sk_combo,5:sk_boss"
				PassiveSkillOverride = PlayerUnitDef.PassiveSkillOverrides;
				if (!String.IsNullOrEmpty(PassiveSkillOverride))
				{
					// The passive override replaces the whole passive list with its
					// comma-separated ids.
					this.PassiveSkillIds = PassiveSkillOverride.Split(',');
				}
			}

		}
		
		/// <summary>
		/// Return the first Ace skill in either progressive or passive skill, or null if there is none.
		/// </summary>
		public SkillDef GetAceSkill ()
		{
			// The progressive skill is checked before the passive skills, which are checked in
			// list order; the first Ace skill found is returned.
			if (ProgressiveSkillItem != null && !string.IsNullOrEmpty(ProgressiveSkillItem.SkillId) )
			{
				SkillDef progressiveSkillDef = SkillManager.FindSkillDef(ProgressiveSkillItem.SkillId);
				if (progressiveSkillDef != null && progressiveSkillDef.IsAceSkill)
				{
					return progressiveSkillDef;
				}
			}
			
			for (int i = 0; i < PassiveSkillIds.Length; ++i)
			{
				SkillDef passiveSkillDef = SkillManager.FindSkillDef(PassiveSkillIds[i]);
				if (passiveSkillDef != null && passiveSkillDef.IsAceSkill)
				{
					return passiveSkillDef;
				}
			}

			return null;
		}

		public bool HasSkill {
			get {
				return HasProgressiveSkill || HasPassiveSkill;
			}
		}
		
		public bool HasNoSkills {
			get {
				return !HasProgressiveSkill && !HasPassiveSkill;
			}
		}
		
		public bool HasProgressiveSkill {
			get {
				return ProgressiveSkillItem != null && !string.IsNullOrEmpty(ProgressiveSkillItem.SkillId);
			}
		}
		
		public bool HasPassiveSkill {
			get {
				// PassiveSkillIds must be non-null here, since its Length is read directly.
				return this.PassiveSkillIds.Length > 0;
			}
		}
		
		public int StartingXP {
			get {
				// The float range bounds are truncated to int.
				return (int) XPRange.Min;
			}
		}
		
		public int MaxXP {
			get {
				return (int) XPRange.Max;
			}
		}
		
		public int GetMinXPFromLevel(int level)
		{
			// The map is empty after Unity deserialization, or after the parameterless
			// constructor, so it is rebuilt before any lookup.
			ValidateXPCostMap();
			
			//Clamp the level to 1 at least dont care about the max check this up as needed.
			//Level range is 1 based in the xml...
			level = Mathf.Max(level, 1);
			
			//We dont have that XP might be a unit from a newer expansion, just send them the next best thing, otherwise hit the bottom out.
			for(;(level > 1) && (!LevelRange.Contains(level)); --level);
			
			// If stepping down reaches 1 without entering the range, the method warns and returns
			// 0.
			if( LevelRange.Contains(level) == false ) {
				Logger.LogWarning(LOG_CATEGORY, "Trying to get min xp from a level that is not defined by this unit.");
				return 0;
			}
			
			if ( xpCostPerLevelMap.ContainsKey(level) ) {
				return xpCostPerLevelMap[level];
			}
			else {
				return 0;
			}
		}
		
		private void ValidateXPCostMap()
		{
			// The rebuild uses the unit's own level range without the single-level bump that the
			// constructor applies.
			if( xpCostPerLevelMap.Count <= 0 )
			{
				int[] curveData = UnitManager.XPCurves[XPCurveId];
				int startIndex = Mathf.Clamp((int)LevelRange.Min - 1, 0, curveData.Length - 1);
				int endIndex = Mathf.Clamp((int)LevelRange.Max - 1, 0, curveData.Length - 1);
				
				//Set the Min and Max XP map to include everything.
				for (int i = startIndex; i <= endIndex; ++i)
				{
					xpCostPerLevelMap.Add(i + 1, curveData[i]);
				}
			}
		}
		
		public int GetMaxXPFromLevel(int level)
		{
			// The maximum is one less than the next level's minimum; if level 3 needs 100 and
			// level 4 needs 250, level 3 spans 100..249. At MaxLevel no 1 is subtracted from the
			// next-level lookup.
			int result = GetMinXPFromLevel(level + 1);
			if ( level != MaxLevel ) 
				--result;
			return result;
		}
		
		public int GetLevelFromXP(int xp)
		{
			// The scan runs from the top level down and returns the first level whose minimum XP
			// is met; with minimums 0, 100 and 250, an XP of 180 gives level 2, and an XP below
			// every minimum falls back to MaxLevel.
			for ( int level = MaxLevel; level >= MinLevel; --level ) {
				if ( xp >= GetMinXPFromLevel(level)) {
					return level;
				}
			}
			return MaxLevel;
		}

		public bool CanBePromoted
		{
			get
			{
				// Promotion needs a target id, a target def that resolves, and a field-promotion
				// def registered under the target's id.
				if (!String.IsNullOrEmpty(PromotionTargetUnitID))
				{
					PlayerUnitDef playerUnitDef = UnitManager.GetPlayerUnitDef(PromotionTargetUnitID);
					if (playerUnitDef != null)
					{
						FieldPromotionDef fieldPromotionDef = FieldPromotionManager.GetFieldPromotionDef(playerUnitDef.Id);
						if (fieldPromotionDef != null)
						{
							return true;
						}
					}
				}

				return false;
			}
		}
	}
}
