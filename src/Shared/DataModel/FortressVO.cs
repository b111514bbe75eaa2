/*
 * Holds one player's fortress: a FortressDef whose waves contain unit slots, plus the resolved
 * unit objects and summed stats derived from them. Slots are first given inventory ids, either by
 * PopulateWithPlayerUnitVOList or from data already in the def. GenerateUnitVO then resolves each
 * id to a player unit and an enemy-side unit built at that unit's level. Every path that changes
 * resolved units ends in UpdateAll, which rebuilds the flat unit list and the FortressStats
 * totals. The width, cost and empty-wave checks read those slots and totals, and slots are walked
 * wave by wave, slot by slot, so a flat index means the same slot throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	public class FortressVO
	{
		public static string LOG_CATEGORY = "FortressVO";
		/// <summary>
		/// Upper bound on the summed Width of the resolved units in one wave;
		/// HasWaveExceededMaxWidth also derives its unit-count rules from it (one less gives 3, two
		/// less gives 2).
		/// </summary>
		public const int MAX_WAVE_WIDTH = 4;

		private FortressDef						fortressDef;
		
		// Defs can contain multiple slots, this is strictly the
		// count of the slots which form the list of assignable units 
		// (excludes the powerup (alismon) slot).
		private int								unitSlotCount;

		/// <summary>
		/// Null until the first UpdateAll; afterwards it holds one entry per slot in flat
		/// wave-then-slot order, with null for empty slots.
		/// </summary>
		private PlayerUnitVO.List				playerUnitVOList;

		/// <summary>
		/// Created lazily by UpdateFortressStats and null before that, so HasExceededCostLimit and
		/// UserFortressStats depend on one of the updating calls having run first.
		/// </summary>
		private FortressStats					fortressStats;

		/// <summary>
		/// Set only by SetFortressUnitInWaveSlot and never cleared by this class.
		/// </summary>
		private bool							hasFortressChanged;

		/// <summary>
		/// Keeps the passed def itself, so every slot change made through this object writes into
		/// that FortressDef. The slot count is summed once here and nothing later recomputes it.
		/// </summary>
		public FortressVO( FortressDef fortressDef )
		{
			this.fortressDef = fortressDef;

			// determine unit slot count into player unit vo list
			for ( int waveIdx=0; waveIdx<fortressDef.Waves.Count; ++waveIdx )
			{
				unitSlotCount += fortressDef.Waves[ waveIdx ].FortressUnits.Count;
			}
		}

		/// <summary>
		/// Matches by inventory id only, so it also sees slots filled by
		/// PopulateWithPlayerUnitVOList before GenerateUnitVO has resolved them.
		/// </summary>
		public bool IsUnitInFortress( PlayerUnitVO playerUnitVO )
		{
			for ( int waveIdx=0; waveIdx<fortressDef.Waves.Count; ++waveIdx )
			{
				for ( int unitIdx=0; unitIdx<fortressDef.Waves[ waveIdx ].FortressUnits.Count; ++unitIdx )
				{
					if ( fortressDef.Waves[ waveIdx ].FortressUnits[ unitIdx ].InventoryId == playerUnitVO.Id )
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Resolves every slot's inventory id against the player's inventory, builds the matching
		/// enemy unit at the player unit's level, then rebuilds list and stats. It must run after
		/// ids are placed for the resolved objects, widths and stats to exist.
		/// </summary>
		public void GenerateUnitVO()
		{
			for ( int waveIdx=0; waveIdx<fortressDef.Waves.Count; ++waveIdx )
			{
				for ( int unitIdx=0; unitIdx<fortressDef.Waves[ waveIdx ].FortressUnits.Count; ++unitIdx )
				{
					FortressDef.FortressUnitDef fortressUnitDef = fortressDef.Waves[ waveIdx ].FortressUnits[ unitIdx ];
					
					// Only the exact empty string counts as unassigned here; every slot cleared by
					// this class is set to string.Empty.
					if ( fortressUnitDef.InventoryId != string.Empty )
					{
						PlayerUnitVO playerUnitVO = PlayerModel.Instance.Inventory.GetUnit( fortressUnitDef.InventoryId );
						
						if ( playerUnitVO != null )
						{
							fortressUnitDef.PlayerUnitVO = playerUnitVO;
							fortressUnitDef.EnemyUnitVO = UnitManager.TryCreateEnemyUnitVO( playerUnitVO.PlayerUnitDef.PvPUnitId, playerUnitVO.Level );
						}
						else
						{
							// a unit was not properly assigned or removed from the inventory
							Logger.LogWarning( LOG_CATEGORY, "PlayerUnitVO with inventory id: " + fortressUnitDef.InventoryId + " could not be found." );

							// Clearing the ids makes the stale slot read as empty to HasEmptyWaves
							// and GetValidUnitsFromWave, and nulling the resolved units drops it from
							// widths, stats and the unit list.
							fortressUnitDef.InventoryId = string.Empty;
							fortressUnitDef.UnitId = string.Empty;
							fortressUnitDef.UnitLevel = string.Empty;
							fortressUnitDef.PlayerUnitVO = null;
							fortressUnitDef.EnemyUnitVO = null;
						}
					}
					else
					{
						fortressUnitDef.PlayerUnitVO = null;
						fortressUnitDef.EnemyUnitVO = null;
					}
				}
			}

			UpdateAll();
		}

		public FortressDef FortressDef
		{
			get { return fortressDef; }
		}

		public int UnitSlotCount
		{
			get { return unitSlotCount; }
		}

		/// <summary>
		/// Populates with player vo list. The ordering of the playerUnitVOList 
		/// will dictate the assignment of units to the fortress slots.
		/// Once assignment is complted, a player fortress is available
		/// accessible through property PlayerUnitVOList
		/// </summary>
		/// <param name="playerUnitVOList">Player unit VO list.</param>
		public void PopulateWithPlayerUnitVOList( PlayerUnitVO.List playerUnitVOList )
		{
			// Flat index over all slots of all waves; it advances even past the end of the list so
			// every slot is visited. Example: waves of 3 and 2 slots with 4 units fill wave 0
			// slots 0 to 2 and wave 1 slot 0, leaving wave 1 slot 1 empty.
			int playerUnitIdx = 0;
		
			for ( int waveIdx=0; waveIdx<fortressDef.Waves.Count; ++waveIdx )
			{
				for ( int unitIdx=0; unitIdx<fortressDef.Waves[ waveIdx ].FortressUnits.Count; ++unitIdx )
				{
					FortressDef.FortressUnitDef fortressUnitDef = fortressDef.Waves[ waveIdx ].FortressUnits[ unitIdx ];
					
					// Each slot is reset first so slots beyond the list end stay empty. Only id
					// strings are written, so PlayerUnitVO, EnemyUnitVO, the flat list and stats
					// keep their old values until GenerateUnitVO runs.
					fortressUnitDef.UnitId = string.Empty;
					fortressUnitDef.UnitLevel = string.Empty;
					fortressUnitDef.InventoryId = string.Empty;

					if ( playerUnitIdx < playerUnitVOList.Count )
					{
						PlayerUnitVO playerUnitVO = playerUnitVOList[ playerUnitIdx ];
						
						fortressUnitDef.InventoryId = playerUnitVO.Id;
						fortressUnitDef.UnitId = playerUnitVO.UnitId;
						fortressUnitDef.UnitLevel = playerUnitVO.Level.ToString();
					}
					
					++playerUnitIdx;
				}
			}
		}
		
		/// <summary>
		/// Resets only the id strings; resolved unit objects, the flat list and stats keep their
		/// old values until the next update.
		/// </summary>
		public void ClearSlots()
		{
			for ( int waveIdx=0; waveIdx<fortressDef.Waves.Count; ++waveIdx )
			{
				for ( int unitIdx=0; unitIdx<fortressDef.Waves[ waveIdx ].FortressUnits.Count; ++unitIdx )
				{
					FortressDef.FortressUnitDef fortressUnitDef = fortressDef.Waves[ waveIdx ].FortressUnits[ unitIdx ];
					
					fortressUnitDef.UnitId = string.Empty;
					fortressUnitDef.UnitLevel = string.Empty;
					fortressUnitDef.InventoryId = string.Empty;
				}
			}
		}

		/// <summary>
		/// Returns the slots of one wave that hold an inventory id, in slot order; an out-of-range
		/// wave gives an empty list, not null.
		/// </summary>
		public List<FortressDef.FortressUnitDef> GetValidUnitsFromWave( int waveIdx )
		{
			List<FortressDef.FortressUnitDef> validUnits = new List<FortressDef.FortressUnitDef>();
			
			if ( waveIdx >= 0 && waveIdx < fortressDef.Waves.Count )
			{
				FortressDef.FortressWaveDef waveDef = fortressDef.Waves[ waveIdx ];
				
				for ( int unitIdx=0; unitIdx<waveDef.FortressUnits.Count; ++unitIdx )
				{
					if ( string.IsNullOrEmpty( waveDef.FortressUnits[ unitIdx ].InventoryId ) == false )
					{
						validUnits.Add( waveDef.FortressUnits[ unitIdx ] );
					}
				}
			}
			
			return validUnits;
		}
		
		/// <summary>
		/// Moves assigned units of one wave toward the front so all of them sit within the first
		/// slotAmt slots, by swapping slot objects with earlier empty ones. The slot count is
		/// unchanged and neither list nor stats are rebuilt.
		/// </summary>
		public void FitWaveToSlotAmt( int waveIdx, int slotAmt )
		{
			if ( waveIdx >= 0 && waveIdx < fortressDef.Waves.Count )
			{
				FortressDef.FortressWaveDef waveDef = fortressDef.Waves[ waveIdx ];
				// A wave with no more slots than allowed cannot have a unit past the limit.
				if ( waveDef.FortressUnits.Count <= slotAmt )
				{
					return;
				}
				
				// determine when the last unit slot is set to a valid ( assigned ) unit
				int unitCount = -1;
				// unitCount ends holding the index of the last assigned slot, or -1 when no slot
				// is assigned.
				for ( int unitIdx=waveDef.FortressUnits.Count-1; unitIdx>=0; --unitIdx )
				{
					if ( string.IsNullOrEmpty( waveDef.FortressUnits[ unitIdx ].InventoryId ) == false )
					{
						unitCount = unitIdx;
						break;
					}
				}
				
				// An index of 0 or -1 means the only unit, if any, already sits at the front.
				if ( unitCount > 0 )
				{
					// determine spacing ( from last unit slot to the slot amount allowed )
					int slotCount = slotAmt - 1;
					
					// Spacing is how many positions the last unit sits past the allowed range.
					// Example: 6 slots, slotAmt 4, units at 1 and 5 give spacing = 5 - 3 = 2.
					int spacing = unitCount - slotCount;
					
					if ( spacing > 0 )
					{
						// for each unit slot which has a valid unit, swap with a previous empty slot
						// in order to fit the slot count/max wave width
						for ( int unitIdx=0; unitIdx<waveDef.FortressUnits.Count; ++unitIdx )
						{
							if ( string.IsNullOrEmpty( waveDef.FortressUnits[ unitIdx ].InventoryId ) == false )
							{
								// Tries the farthest earlier slot first (spacing back), then
								// nearer ones, and takes the first empty one. Continuing the
								// example: the unit at 1 skips swapIdx -1 and moves to 0, the unit
								// at 5 moves to the empty slot 3, leaving units at 0 and 3.
								for ( int idx=spacing; idx>0; --idx )
								{
									int swapIdx = unitIdx - idx;
									if ( swapIdx < 0 )
									{
										continue;
									}
									
									if ( string.IsNullOrEmpty( waveDef.FortressUnits[ swapIdx ].InventoryId ) == true )
									{
										// Whole FortressUnitDef objects are swapped, so each keeps
										// its ids and resolved units while its position changes.
										FortressDef.FortressUnitDef temp = waveDef.FortressUnits[ unitIdx ];
										waveDef.FortressUnits[ unitIdx ] = waveDef.FortressUnits[ swapIdx ];
										waveDef.FortressUnits[ swapIdx ] = temp;
										break;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>Sets a player's inventory unit to a fortressunit's wave slot index</summary>
		/// <param name="waveIdx">Wave index.</param>
		/// <param name="slotIdx">Slot index.</param>
		/// <param name="playerUnitVO">Player unit vO.</param>
		public FortressDef.FortressUnitDef SetFortressUnitInWaveSlot( int waveIdx, int slotIdx, PlayerUnitVO playerUnitVO )
		{
			// Writes or clears one slot, then rebuilds list and stats; an out-of-range wave or
			// slot is logged and returns null with nothing changed.
			FortressDef.FortressUnitDef unitDef = null;
		
			if ( waveIdx >= 0 && waveIdx < fortressDef.Waves.Count )
			{
				FortressDef.FortressWaveDef waveDef = fortressDef.Waves[ waveIdx ];
				
				if ( slotIdx >= 0 && slotIdx < waveDef.FortressUnits.Count )
				{
					unitDef = waveDef .FortressUnits[ slotIdx ];
					
					if ( playerUnitVO != null )
					{
						unitDef.PlayerUnitVO = playerUnitVO;
						// The enemy unit is created before the ids because UnitId is copied from
						// it, whereas PopulateWithPlayerUnitVOList copies UnitId from the player
						// unit.
						unitDef.EnemyUnitVO = UnitManager.TryCreateEnemyUnitVO( playerUnitVO.PlayerUnitDef.PvPUnitId, playerUnitVO.Level );
						
						unitDef.InventoryId = playerUnitVO.Id;
						unitDef.UnitId = unitDef.EnemyUnitVO.UnitId;
						unitDef.UnitLevel = playerUnitVO.Level.ToString();
					}
					else
					{
						unitDef.PlayerUnitVO = null;
						unitDef.EnemyUnitVO = null;
						
						unitDef.InventoryId = string.Empty;
						unitDef.UnitId = string.Empty;
						unitDef.UnitLevel = string.Empty;
					}

					// Set for both assignment and clearing, so HasChanged reports any slot edit
					// made through this method.
					hasFortressChanged = true;
				
					UpdateAll();
				}
				else
				{
					Logger.LogError( LOG_CATEGORY, "Could not find slot at Waves[" + waveIdx + "].FortressUnits[" + slotIdx + "]!" );
				}
			}
			else
			{
				Logger.LogError( LOG_CATEGORY, "Could not find wave at Waves[" + waveIdx + "]!" );
			}
			return unitDef;
		}

		/// <summary>
		/// Replaces a wave object outright and rebuilds list and stats. An out-of-range index is
		/// ignored without logging, HasChanged is not set, and the slot count from the constructor
		/// stays as it was.
		/// </summary>
		public void OverrideWaveDef( FortressDef.FortressWaveDef waveDef, int waveIndex )
		{
			if ( waveIndex < 0 || waveIndex >= fortressDef.Waves.Count )
			{
				return;
			}
			fortressDef.Waves[ waveIndex ] = waveDef;
			UpdateAll();
		}

		public FortressDef.FortressWaveDef GetWaveDef( int waveIndex )
		{
			if ( waveIndex < 0 || waveIndex >= fortressDef.Waves.Count )
			{
				return null;
			}
			return fortressDef.Waves[ waveIndex ];
		}

		/// <summary>
		/// True only for a slot resolved by GenerateUnitVO or SetFortressUnitInWaveSlot; a slot
		/// holding only ids reads as empty here.
		/// </summary>
		public bool IsFortressUnitInWaveSlot( int waveIndex, int slotIndex )
		{
			FortressDef.FortressUnitDef unitDef = GetUnitInWaveSlot( waveIndex, slotIndex );
			return unitDef != null && unitDef.PlayerUnitVO != null && unitDef.EnemyUnitVO != null;
		}

		public FortressDef.FortressUnitDef GetUnitInWaveSlot( int waveIndex, int slotIndex )
		{
			// Every bad index, including a negative slot, returns null instead of throwing.
			if ( slotIndex < 0 || waveIndex < 0 || waveIndex >= fortressDef.Waves.Count )
			{
				return null;
			}
			FortressDef.FortressWaveDef waveDef = fortressDef.Waves[ waveIndex ];
			if ( slotIndex >= waveDef.FortressUnits.Count || waveDef.FortressUnits[ slotIndex ] == null )
			{
				return null;
			}
			return waveDef.FortressUnits[ slotIndex ];
		}

		/// <summary>
		/// Rebuilds the flat list in the same wave-then-slot order that
		/// PopulateWithPlayerUnitVOList reads, reusing one list object after the first call.
		/// </summary>
		private void UpdatePlayerUnitVOList()
		{
			if ( playerUnitVOList == null )
			{
				playerUnitVOList = new PlayerUnitVO.List();
			}
			
			playerUnitVOList.Clear();
			
			for ( int waveIdx=0; waveIdx<fortressDef.Waves.Count; ++waveIdx )
			{
				for ( int unitIdx=0; unitIdx<fortressDef.Waves[ waveIdx ].FortressUnits.Count; ++unitIdx )
				{
					FortressDef.FortressUnitDef fortressUnitDef = fortressDef.Waves[ waveIdx ].FortressUnits[ unitIdx ];
					
					// could be null, empty slot
					playerUnitVOList.Add( fortressUnitDef.PlayerUnitVO );
				}
			}
		}

		/// <summary>
		/// Compares by reference against resolved slots, so a slot holding only ids is not found;
		/// -1 means null input or no match.
		/// </summary>
		public int FindWaveIdxFromUnitVO( PlayerUnitVO playerUnitVO )
		{
			if ( playerUnitVO == null )
			{
				return -1;
			}
		
			for ( int waveIdx=0; waveIdx<fortressDef.Waves.Count; ++waveIdx )
			{
				for ( int unitIdx=0; unitIdx<fortressDef.Waves[ waveIdx ].FortressUnits.Count; ++unitIdx )
				{
					FortressDef.FortressUnitDef fortressUnitDef = fortressDef.Waves[ waveIdx ].FortressUnits[ unitIdx ];
					if ( playerUnitVO == fortressUnitDef.PlayerUnitVO )
					{
						return waveIdx;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Recomputes totals from the current slots; the stats object is created once and reused,
		/// so references to UserFortressStats see the new values.
		/// </summary>
		public void UpdateFortressStats()
		{
			if ( fortressStats == null )
			{
				fortressStats = new FortressStats();
			}
			fortressStats.Update( this );
		}

		private void UpdateAll()
		{
			UpdatePlayerUnitVOList();
			UpdateFortressStats();
		}

		/// <summary>
		/// Stops at the first wave that fails HasWaveExceededMaxWidth.
		/// </summary>
		public bool AnyWavesExceededMaxWidth()
		{
			for ( int waveIdx=0; waveIdx < FortressDef.Waves.Count; ++waveIdx )
			{
				if ( HasWaveExceededMaxWidth( waveIdx ) )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Strictly greater, so a fortress costing exactly the limit passes; it reads totals from
		/// the last stats update, not the current slots.
		/// </summary>
		public bool HasExceededCostLimit()
		{
			return fortressStats.Cost > PlayerModel.Instance.DeckCostLimit;
		}

		public bool HasWaveExceededMaxWidth( int waveIdx )
		{
			int waveWidth = 0;
			
			// An out-of-range wave counts as not exceeded.
			if ( waveIdx < 0 || waveIdx >= fortressDef.Waves.Count )
			{
				return false;
			}

			// NOTE: the wave width is not necessarily the sum of the width of the units in the wave
			// due to PvP engine not implementing this it, so the below is slightly tricky
			FortressDef.FortressWaveDef waveDef = fortressDef.Waves[ waveIdx ];

			// Only resolved slots add width, so ids without an EnemyUnitVO count for nothing. At
			// exactly 4, a single width 4 unit or four width 1 units pass, while 2+1+1 and 3+1
			// fail below.
			int unitCount = 0;
			bool hasWidth3Unit = false;
			
			for ( int unitIdx=0; unitIdx<waveDef.FortressUnits.Count; ++unitIdx )
			{
				EnemyUnitVO enemyUnitVO = waveDef.FortressUnits[ unitIdx ].EnemyUnitVO;
				
				if ( enemyUnitVO != null )
				{
					waveWidth += enemyUnitVO.Width;

					++unitCount;

					// special case for width 3 units, except for singular width 3 unit
					if ( enemyUnitVO.Width == 3 )
					{
						hasWidth3Unit = true;
					}
				}
			}

			// total width below the max wave width, not an invalid wave
			if ( waveWidth < MAX_WAVE_WIDTH )
			{
				return false;
			}

			// wave width total exceeds the max wave width, not possible
			if ( waveWidth > MAX_WAVE_WIDTH )
			{
				return true;
			}

			// three units totaling the exact max wave width is invalid
			// e.g. invalid: width 2, width 1, width 1
			if ( unitCount == MAX_WAVE_WIDTH - 1 )
			{
				return true;
			}

			// two units totaling the exact max wave width with one width 3 unit, is also invalid
			// e.g. invalid: width 3, width 1; valid: width 2, width 2
			if ( unitCount == MAX_WAVE_WIDTH - 2 && hasWidth3Unit == true )
			{
				return true;
			}

			return false;
		}

		public PlayerUnitVO.List PlayerUnitVOList
		{
			get { return this.playerUnitVOList; }
		}

		public FortressStats UserFortressStats
		{
			get { return this.fortressStats; }
		}

		public bool HasChanged
		{
			get { return this.hasFortressChanged; }
		}

		/// <summary>
		/// A wave with zero slots also counts as empty; only inventory ids are checked, so
		/// unresolved ids still count as units.
		/// </summary>
		public bool HasEmptyWaves()
		{
			for ( int waveIdx = 0; waveIdx < this.fortressDef.Waves.Count; waveIdx++ )
			{
				bool hasAtLeastOneUnitInWave = false;
				for ( int unitIdx = 0; unitIdx < this.fortressDef.Waves[ waveIdx ].FortressUnits.Count; unitIdx++ )
				{
					FortressDef.FortressUnitDef fortressUnitDef = this.fortressDef.Waves[ waveIdx ].FortressUnits[ unitIdx ];
					if ( !string.IsNullOrEmpty( fortressUnitDef.InventoryId ) )
					{
						hasAtLeastOneUnitInWave = true;
						break;
					}
				}

				if ( !hasAtLeastOneUnitInWave )
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Totals over all resolved units of a fortress; all values stay zero until Update runs and
		/// change only when it is called again.
		/// </summary>
		public class FortressStats
		{
			private int						strength;	// pvp strength
			private int						atk;		// stat
			private int						def;		// stat
			private int						hp;			// stat
			private int						cost;
			private int						affinityNeutral;
			private int						affinityRock;
			private int						affinityPaper;
			private int						affinityScissors;

			public FortressStats()
			{
			}
			
			
			/// <summary>
			/// Zeroes every total before summing, so repeated calls never double-count.
			/// </summary>
			public void Update( FortressVO fortressVO )
			{
				this.strength = 0;
				
				this.atk = 0;
				this.def = 0;
				this.hp = 0;

				this.cost = 0;

				this.affinityNeutral = 0;
				this.affinityRock = 0;
				this.affinityPaper = 0;
				this.affinityScissors = 0;

				for ( int waveIdx=0; waveIdx<fortressVO.FortressDef.Waves.Count; ++waveIdx )
				{
					for ( int unitIdx=0; unitIdx<fortressVO.FortressDef.Waves[ waveIdx ].FortressUnits.Count; ++unitIdx )
					{
						FortressDef.FortressUnitDef fortressUnitDef = fortressVO.FortressDef.Waves[ waveIdx ].FortressUnits[ unitIdx ];

						// Empty and unresolved slots have no enemy unit and add nothing.
						if ( fortressUnitDef.EnemyUnitVO == null )
						{
							continue;
						}
					
						this.strength += fortressUnitDef.EnemyUnitVO.PvPWeight;
						
						this.atk += fortressUnitDef.EnemyUnitVO.AttackInt;
						this.def += fortressUnitDef.EnemyUnitVO.DefenseInt;
						this.hp += fortressUnitDef.EnemyUnitVO.HPInt;

						// Cost comes from the player unit's def while the stats come from the
						// enemy unit, which relies on both being set together as GenerateUnitVO
						// and SetFortressUnitInWaveSlot do.
						this.cost += fortressUnitDef.PlayerUnitVO.PlayerUnitDef.Cost;

						// Each unit adds one to at most one affinity count; a group other than
						// these four is counted in none.
						switch ( fortressUnitDef.EnemyUnitVO.EnemyUnitDef.AffinityGroup )
						{
							case AffinityGroups.None: ++this.affinityNeutral; break;
							case AffinityGroups.Rock: ++this.affinityRock; break;
							case AffinityGroups.Paper: ++this.affinityPaper; break;
							case AffinityGroups.Scissors: ++this.affinityScissors; break;
						}
					}
				}
			}
			
			public int Strength
			{
				get { return this.strength; }
			}
			
			public int ATK
			{
				get { return this.atk; }
			}

			public int DEF
			{
				get { return this.def; }
			}

			public int HP
			{
				get { return this.hp; }
			}

			public int Cost
			{
				get { return this.cost; }
			}

			public int AffinityNeutral
			{
				get { return this.affinityNeutral; }
			}

			public int AffinityRock
			{
				get { return this.affinityRock; }
			}

			public int AffinityPaper
			{
				get { return this.affinityPaper; }
			}

			public int AffinityScissors
			{
				get { return this.affinityScissors; }
			}
		}
	}
}
