/*
 * Holds the per-spawn state of one enemy built from an EnemyUnitDef: its level, its current attack
 * counter, a rolled unit drop, a chip count and a per-instance id. Values from a spawn-list entry,
 * when one is given, take precedence over the def for level, defense, turn counter, initial
 * counter and skill. A static SkillOverride beats both. The def is loaded lazily by unit id, so
 * any accessor that touches EnemyUnitDef throws if the id is unknown. Static comparison methods
 * sort enemies in descending order by a stat, then by affinity group, then by id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	/// <summary>
	/// A value object of an enemy unit definition.
	/// </summary>
	public class EnemyUnitVO : BaseUnitVO
	{
		public delegate void ValueChangedDelegate(int value);
		
		private EnemyUnitDef				enemyUnitDef;
		private int							level = 1;		
		private int							currentHP;

		private int							currentAttackCounter;
		public event ValueChangedDelegate	AttackCounterChanged;

		private SpawnListEntryDef			spawnListEntryDef;
		
		//Chance of dropping a unit or chip
		private DropUnitVO					dropUnitVO;
		private int							chipDrop;
		/// <summary>
		/// The ids come from a static counter that every constructor bumps, so each instance
		/// created in a run gets a distinct value.
		/// </summary>
		private int							uniqueId;		//a unique id to this instance only used as a way to determine uniqueness in order to use the vo as dictionary key and things like that
		private static int					nextId	= 0;
		
		/// <summary>
		/// The drop is rolled here, once per instance, so the loot outcome is fixed from the moment
		/// the enemy is spawned.
		/// </summary>
		public EnemyUnitVO(string unitId, SpawnListEntryDef spawnListEntryDef, float difficultyScalar) : base(unitId) {
			this.spawnListEntryDef = spawnListEntryDef;
			
			// The level picked from LevelRange for the difficulty scalar is rounded to an int; the
			// Level getter can still replace it with the spawn entry's level override.
			level = Mathf.RoundToInt( EnemyUnitDef.LevelRange.Lerp(difficultyScalar) );

			//Generate the chance of dropping something.
			dropUnitVO = GetRandomUnitDrop(spawnListEntryDef.LootListID);

			//Initialize the attack counter
			CurrentAttackCounter = InitialAttackCounter;
			uniqueId = nextId++;
		}
		
		/// <summary>
		/// Without a spawn entry no overrides apply and no drop is rolled, so DropUnitVO stays
		/// null.
		/// </summary>
		public EnemyUnitVO(string unitId, int level) : base(unitId) {
			this.level = level;

			//Initialize the attack counter
			CurrentAttackCounter = InitialAttackCounter;
			uniqueId = nextId++;
		}
		
		//Require an enemy unit to drop a unit
		public EnemyUnitVO(string unitId, int level, string dropUnitId, int dropUnitLevel) : base(unitId) {
			this.level = level;

			// A non-empty dropUnitId forces this drop at the given level, without any loot-list
			// roll.
			if( !string.IsNullOrEmpty(dropUnitId) ) {
				dropUnitVO = new DropUnitVO(dropUnitId, dropUnitLevel);
			}

			//Initialize the attack counter
			CurrentAttackCounter = InitialAttackCounter;
			uniqueId = nextId++;
		}
		
		/// <summary>
		/// Gets a random drop from the specific loot list
		/// </summary>
		private DropUnitVO GetRandomUnitDrop (string lootListID)
		{
			// An empty loot list id means no drop; a loot list id that cannot be found logs a
			// warning and also gives no drop.
			if (!string.IsNullOrEmpty(spawnListEntryDef.LootListID)) {
				
				LootListDef lootListDef = MissionManager.GetLootListDef(spawnListEntryDef.LootListID);
				
				if (lootListDef == null) {
					Debug.LogWarning("lootListDef == null:" + spawnListEntryDef.LootListID);
					return null;
				}
				
				//Figure out the total weight of the def.
				float totalWeight = 0;
				foreach (LootListEntryDef lootEntry in lootListDef.LootListEntries) {
					totalWeight += lootEntry.Weight;
				}
				
				LootListEntryDef dropEntry = null;
				// Weighted pick: with weights 2, 3 and 5 the total is 10, and a roll of 4.2 skips
				// the first entry, which covers 0..2, and lands in the second, which covers 2..5.
				float randomSelector = UnityEngine.Random.Range (0, totalWeight);
				
				float totalHit = 0;
				foreach (LootListEntryDef lootEntry in lootListDef.LootListEntries) {
					
					// Each entry covers the half-open span [totalHit, totalHit + weight), so a
					// zero total weight, or a roll equal to the total, matches no entry and gives
					// no drop.
					if (randomSelector >= totalHit && randomSelector < (totalHit + lootEntry.Weight)) {
						
						dropEntry = lootEntry;
						break;
					}

					totalHit += lootEntry.Weight;
				}

				//check if there was an entry selected to drop and that it was not the nothing drop.
				if ( (dropEntry != null) && (!string.IsNullOrEmpty(dropEntry.DropID) &&
							!string.CompareOrdinal(dropEntry.DropID, "none").Equals(0)) )
				{
					string unitId;
					
					// The "self" drop id means the enemy drops the unit named in its own def's
					// UnitDropId.
					if( string.CompareOrdinal(dropEntry.DropID, "self").Equals(0) ) { 
						unitId = this.EnemyUnitDef.UnitDropId;
					} else {
						unitId = dropEntry.DropID;
					}
					
					PlayerUnitDef dropUnitDef = UnitManager.GetPlayerUnitDef(unitId);
					if( dropUnitDef != null )
					{
						int unitLevel = 1;
						
						// A level override at or above the drop unit's minimum level is used,
						// capped at its maximum; for a range of 1..30, an override of 40 gives 30.
						// A lower override, such as -1, falls back to a random scalar applied to
						// LevelRange.
						if( dropEntry.LVL_OVR >= (int) dropUnitDef.LevelRange.Min )
						{
							unitLevel = Math.Min(dropEntry.LVL_OVR, (int) dropUnitDef.LevelRange.Max);
						}
						else
						{
							unitLevel = Mathf.RoundToInt( dropUnitDef.LevelRange.Lerp(dropEntry.LevelScalarRange.RandomValue()) );
						}
						
						return new DropUnitVO(unitId, unitLevel);
					}
				}
			}
			
			return null;
		}
		
		//-------------------------------------------------------------------
		// METHODS
		//-------------------------------------------------------------------
		
		/// <summary>
		/// Conditionally resets the enemy unit's attack counter value based on
		/// what the current value is.
		/// </summary>
		public void ConditionallyResetAttackCounter() {
			// The counter is reloaded only once it has reached 0; the reload uses AttackCounter,
			// so a spawn-entry turn override applies here too.
			if (CurrentAttackCounter == 0) {
				CurrentAttackCounter = AttackCounter;
			}
		}
		
		//-------------------------------------------------------------------
		// ACCESSORS
		//-------------------------------------------------------------------
		
		public override int Level {
			// The spawn entry's level override wins only when it is at or above the def's minimum
			// level, and it is capped at the maximum; reading EnemyUnitDef in the condition loads
			// the enemyUnitDef field before the next line uses it.
			get {
				//if spawn def exists and is valid. Preference to level override
				if ( (spawnListEntryDef != null) && (spawnListEntryDef.LVL_OVR >= (int)EnemyUnitDef.LevelRange.Min) ) {
					return Math.Min( spawnListEntryDef.LVL_OVR, (int)enemyUnitDef.LevelRange.Max );
				} else {
					return level;
				}
			}
		}
		
		public override float Defense { 
			get {
				// A value of -1 means the spawn entry has no override, and then the base defense
				// is used.
				if( (spawnListEntryDef != null) && spawnListEntryDef.DEF_OVR != -1 ) {
					return spawnListEntryDef.DEF_OVR;
				}
				return base.Defense;
			} 
		}
		
		//stuff for battle state
		
		//Use override value if specified in spawn def
		public int AttackCounter { 
			get { 
				// A TURN_OVR of -1 means no override; any other value replaces the def's attack
				// counter.
				if( (spawnListEntryDef != null) && spawnListEntryDef.TURN_OVR != -1 ) {
					return spawnListEntryDef.TURN_OVR;
				}
				return EnemyUnitDef.AttackCounter;
			} 
		}

		public int InitialAttackCounter {
			get {
				// The initial-counter override is used only when TURN_OVR is set, so
				// InitialAttackCounter_OVR has no effect while TURN_OVR is -1.
				if( (spawnListEntryDef != null) && spawnListEntryDef.TURN_OVR != -1 ) {
					return spawnListEntryDef.InitialAttackCounter_OVR;
				}
				return EnemyUnitDef.InitialAttackCounter;
			}
		}
		
		public string Skill {
			get 
			{ 	
				// The order of precedence is the static SkillOverride, then a non-empty
				// spawn-entry skill, then the def's skill.
				if(!string.IsNullOrEmpty(Poker.Shared.DataModel.EnemyUnitDef.SkillOverride)) {
					return Poker.Shared.DataModel.EnemyUnitDef.SkillOverride;
				}

				return ( (spawnListEntryDef != null) && spawnListEntryDef.SKILL_OVR != string.Empty ) ? spawnListEntryDef.SKILL_OVR : EnemyUnitDef.Skill;
			}
		}

		/// <summary>
		/// The current attack counter of the enemy unit. Decrements on each
		/// battle turn and is set to the attack counter after an attack set is
		/// made.
		/// </summary>
		public int CurrentAttackCounter {
			get { return currentAttackCounter; }
			set {
				// Negative values are raised to 0, and listeners are called only when the stored
				// value actually changes, so setting -1 while at 0 raises no event.
				value = Mathf.Max(value, 0);
				if (currentAttackCounter == value) {
					return;
				}
				currentAttackCounter = value;
				if (AttackCounterChanged != null) {
					AttackCounterChanged(currentAttackCounter);
				}
			}
		}
		
		/// <summary>
		/// Gets the unit def associated with this vo.
		/// </summary>
		public override BaseUnitDef UnitDef { get { return EnemyUnitDef; } }
		
		/// <summary>
		/// Accessor for the entirety of the unit definition associated with this value object.
		/// </summary>
		public EnemyUnitDef EnemyUnitDef {
			get {
				// The def is fetched by UnitId on first use and cached in the field; an unknown id
				// throws on every access until it resolves.
				if (enemyUnitDef == null) {
					enemyUnitDef = UnitManager.GetEnemyUnitDef(UnitId);
					if (enemyUnitDef == null) {
						throw new Exception("EnemyUnitDef is null: " + this.UnitId);
					}
				}
				return enemyUnitDef;
			}
		}
		
		/// <summary>
		/// The XP yield from defeating a given enemy
		/// </summary>
		public int XpYield {
			get {
				// The yield is taken from the range at the unit's level percentage and rounded up,
				// so any positive fraction such as 3.1 becomes 4.
				return Mathf.CeilToInt(EnemyUnitDef.XPYieldRange.Lerp(this.LevelPercentage));
			}
		}
		
		/// <summary>
		/// The Coin yield from defeating a given enemy
		/// </summary>
		public int CoinYield {
			get {
				return Mathf.CeilToInt(EnemyUnitDef.CoinYieldRange.Lerp(this.LevelPercentage));
			}
		}
		
		/// <summary>
		/// How many chips are dropped by this unit.
		/// </summary>
		public int ChipDrop {
			get {
				return chipDrop;
			}
			set {
				chipDrop = value;
			}
		}

		/// <summary>
		/// Any drop of a unit from this unit.
		/// </summary>
		public DropUnitVO DropUnitVO {
			get {
				return dropUnitVO;
			}
		}
		
		public string IntroFXActionAssetKey
		{
			get
			{
				//Get the UnitIntroTypeDef and extract the key from there.
				UnitIntroTypeDef unitIntroTypeDef = Poker.Shared.Managers.UnitManager.GetUnitIntroTypeDef(EnemyUnitDef.UnitIntroTypeId);
				if (unitIntroTypeDef != null && !String.IsNullOrEmpty(unitIntroTypeDef.FXActionAssetKey))
				{
					return unitIntroTypeDef.FXActionAssetKey;
				}
				// This default intro is used when the def has no intro type, or when its type has
				// an empty FX key.
				return "FXActions/Enemy/Intros/EnemyIntro_Default/EnemyIntro_Default";
			}
		}

		/// <summary>
		/// Returns the Unique Identifier assigned to this instance
		/// 
		/// Use this instead of the hashcode since
		/// explicitly setting the reference type equality will not work for the hashcode!
		/// 
		/// One example is using the VO as a Dictionary key, dictionary uses the hashcode of the object to determine
		/// identity which in this case is wrong since an incremented refcount can never be right
		/// </summary>
		public int UniqueID { get { return uniqueId; } }
		
		/// <summary>
		/// Accessor the pvp weight from (for density testing).
		/// </summary>
		public int PvPWeight {
			get {
				return Mathf.CeilToInt(EnemyUnitDef.PvPWeightRange.Lerp(this.LevelPercentage));
			}
		}
		
		/// <summary>
		/// Accessor for the size of the enemy unit
		/// 1: Small
		/// 2: Medium
		/// 3: Large
		/// </summary>
		public int Width {
			get {
				return EnemyUnitDef.Width;
			}
		}
		
		/// <summary>
		/// Accessor for the string for the enemy sizes.
		/// </summary>
		public string WidthString {
			get {
				// Widths other than 1, 2 or 3 give an empty label.
				switch (EnemyUnitDef.Width) {
					case 1:
						return Localization.Get( "small" );
					case 2:
						return Localization.Get( "medium");
					case 3:
						return Localization.Get( "large" );
					default:
						return string.Empty;
				}
			}
		}
		
		//sorting methods
		public static int SortOnAttack(EnemyUnitVO a, EnemyUnitVO b) {
			// Units with higher attack come first; ties are broken by affinity group and then by
			// unit id, so the order is stable for equal units.
			int result = (a.Attack > b.Attack) ? -1 : ( (a.Attack == b.Attack) ? SortOnAffinity(a, b) : 1);
			return (result != 0) ? result : SortOnId(a, b);
		}
		
		public static int SortOnHP(EnemyUnitVO a, EnemyUnitVO b) {
			int result = (a.HP > b.HP) ? -1 : ( (a.HP == b.HP) ? SortOnAffinity(a, b) : 1);
			return (result != 0) ? result : SortOnId(a, b);
		}
		
		public static int SortOnDefense(EnemyUnitVO a, EnemyUnitVO b) {
			int result = (a.Defense > b.Defense) ? -1 : ( (a.Defense == b.Defense) ? SortOnAffinity(a, b) : 1);
			return (result != 0) ? result : SortOnId(a, b);
		}
		
		public static int SortOnAttackCounter(EnemyUnitVO a, EnemyUnitVO b) {
			// This compares the def's attack counter, so a spawn-entry turn override does not
			// affect this ordering.
			int result = (a.EnemyUnitDef.AttackCounter > b.EnemyUnitDef.AttackCounter) ? -1 : 
						( (a.EnemyUnitDef.AttackCounter == b.EnemyUnitDef.AttackCounter) ? SortOnAffinity(a, b) : 1);
			return (result != 0) ? result : SortOnId(a, b);
		}
		
		public static int SortOnSize(EnemyUnitVO a, EnemyUnitVO b) {
			int result = (a.Width > b.Width) ? -1 : 
						( (a.Width == b.Width) ? SortOnAffinity(a, b) : 1);
			return (result != 0) ? result : SortOnId(a, b);
		}
		
		/// <summary>
		/// Units with a higher affinity group value come first, and equal groups return 0, so that
		/// the callers fall through to SortOnId.
		/// </summary>
		public static int SortOnAffinity(EnemyUnitVO a, EnemyUnitVO b) {
			//if none then just use the alpha betic sorting

			return ((int) a.UnitDef.AffinityGroup > (int) b.UnitDef.AffinityGroup) ? -1 : 
						( (a.UnitDef.AffinityGroup == b.UnitDef.AffinityGroup) ? 0 : 1);
		}
		
		public static int SortOnId(EnemyUnitVO a, EnemyUnitVO b) {
			// The comparison of unit ids is culture-sensitive and ascending.
			return string.Compare(a.unitId, b.unitId);
		}
	}
}
