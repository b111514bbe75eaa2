/*
 * Base for a unit value object that pairs a unit id with a concrete level and derives its stats
 * from the unit def. Subclasses supply Level and UnitDef. Each stat is the def's range
 * interpolated at the level's position between the def's min and max level, with integer and
 * string forms built from it.
 */
using Core;
using Core.JSON;
using Poker.Shared.Managers;
using Poker.Shared.DataModel;
using UnityEngine;

namespace Poker.Shared.DataModel
{
	public abstract class BaseUnitVO 
	{
		[SerializeJSON]
		protected string unitId;

        /// <summary>
        /// Level 25 in a 1 to 50 range gives 24/49, about 0.49. Levels outside the range clamp to 0
        /// or 1, and when min equals max Mathf.InverseLerp returns 0.
        /// </summary>
        protected float LevelPercentage { get { return Mathf.Clamp01(Mathf.InverseLerp(UnitDef.MinLevel, UnitDef.MaxLevel, Level)); } }

		public virtual string UnitId 
		{ 
			get {                    
				return unitId; 
			}
			protected set {
				unitId = value;
			}
		}
        
		public abstract int Level 
		{ 
			get; 
		}

        public virtual float Defense { get { return UnitDef.DefenseRange.Lerp(LevelPercentage); } }
        /// <summary>
        /// Rounds up, so 12.1 becomes 13 while a whole 12 stays 12.
        /// </summary>
        public virtual int DefenseInt { get { return Mathf.CeilToInt(Defense); } }
        public virtual string DefenseString { get { return DefenseInt.ToString(); } }

        public virtual float HP { get { return UnitDef.HPRange.Lerp(LevelPercentage); } }
        public virtual int HPInt { get { return Mathf.CeilToInt(HP); } }
        public virtual string HPString { get { return HPInt.ToString(); } }
        
        public virtual float Recovery { get { return UnitDef.RecoveryRange.Lerp(LevelPercentage); } }
        public virtual int RecoveryInt { get { return Mathf.CeilToInt(Recovery); } }
        public virtual string RecoveryString { get { return RecoveryInt.ToString(); } }

        public virtual string LevelString { get { return Level.ToString(); } }        
        /// <summary>
        /// Passes the current level and the max level as arguments to the "percentage" localization
        /// entry.
        /// </summary>
        public virtual string LevelPercentageString { get { return Localization.Get("percentage", new StringList() { LevelString, UnitDef.MaxLevel.ToString() }); } }      

        public virtual float Attack { get { return UnitDef.AttackRange.Lerp(LevelPercentage); } }
        public virtual int AttackInt { get { return Mathf.CeilToInt(Attack); } }
        public virtual string AttackString { get { return AttackInt.ToString(); } }
        
		public abstract BaseUnitDef UnitDef { get; }

    // ** Constructor ** //
    public BaseUnitVO() {}
      
    public BaseUnitVO(string unitId)
    {
      this.unitId = unitId;
    }
	}
}
