/*
 * Defines an enemy wave read from JSON and turns it into enemy unit models. The JSON constructor
 * collects up to three spawn list ids from the keys unit1 to unit3, keeping only ids that
 * MissionManager can resolve. GenerateUnits then builds one enemy per kept id. For each, UnitData
 * picks a weighted random entry from that spawn list, a difficulty is drawn from the given range,
 * and the model is initialized before it is returned.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Core;

using Poker.Shared.Managers;
using Poker.Client.GameStates.Battle;

namespace Poker.Shared.DataModel
{
    [System.Serializable]	
    public class BattlefieldWaveDef
    {
        private const string LOG_CATEGORY = "Battlefield Wave";
            
    	[SerializeField] public string Id;
        [SerializeField] public string TypeID;
        /// <summary>
        /// Holds only ids that resolved to a spawn list at load time; stays null when the wave is
        /// built from a type id alone.
        /// </summary>
        [SerializeField] private string[] spawnListIds;

        public BattlefieldWaveDef() { } // Empty constructor for Unity Serialization

        public BattlefieldWaveDef(JSONObject srcJson)
    	{
            Id = JSONUtils.GetString(srcJson, "waveid", string.Empty);
    		TypeID = JSONUtils.String(srcJson, "type", string.Empty);

            StringList spawnListIdsList = new StringList();

            // Reads the keys unit1, unit2 and unit3; empty or unknown ids are skipped, so a wave
            // has zero to three slots.
            for (int newSpawnList = 1; newSpawnList <= 3; ++newSpawnList)
            {
                string newSpawnListId = JSONUtils.GetString(srcJson, string.Format("unit{0}", newSpawnList), string.Empty);
                if (!string.IsNullOrEmpty(newSpawnListId))
                {
                    SpawnListDef newSpawnListDef = MissionManager.GetSpawnListDef(newSpawnListId);
                    if (newSpawnListDef != null)
                    {
                        spawnListIdsList.Add(newSpawnListId);
                    }
                }
            }

            spawnListIds = spawnListIdsList.ToArray();
    	}

        /// <summary>
        /// Sets only the type id; Id and the spawn list ids stay unset.
        /// </summary>
        public BattlefieldWaveDef(string waveTypeId)
        {
            TypeID = waveTypeId;
        }

        /// <summary>
        ///  Generates a new wave of EnemyUnit objects.
        /// </summary>
        public List<EnemyUnitModel> GenerateUnits(RangedAttribute difficultyRange)
    	{			
            string[] waveSpawnListIds = spawnListIds ?? new string[0];
            Core.Logger.Log(LOG_CATEGORY, "Generating " + waveSpawnListIds.Length + " enemy units for wave id " + Id);

            List<UnitData> newUnitsData = new List<UnitData>();
            foreach (string spawnListId in waveSpawnListIds)
            {
                // Looks each id up again here, so the spawn lists must still be registered with
                // MissionManager when units are generated.
                newUnitsData.Add(new UnitData(new SpawnListVO(MissionManager.GetSpawnListDef(spawnListId))));
            }

            List<EnemyUnitModel> newEnemyUnits = new List<EnemyUnitModel>();
            foreach (UnitData newUnitData in newUnitsData) {
                SpawnListEntryDef newUnitDef = newUnitData.GetRandomUnit();

                EnemyUnitVO enemyUnitVO;
                // Drawn per unit, so units in one wave can get different difficulties.
                float difficulty = difficultyRange.RandomValue();

                // While battle overrides are active and name a unit, every slot spawns that unit
                // at the override level; the weighted pick above is still made but not used.
                if (BattleOverrides.Active && !string.IsNullOrEmpty(BattleOverrides.Instance.EnemyUnit))
                {
                    enemyUnitVO = new EnemyUnitVO(BattleOverrides.Instance.EnemyUnit, BattleOverrides.Instance.EnemyUnitLevel);
                }
                else if (newUnitDef == null)
                {
                    continue;
                }
                else
                {
                    enemyUnitVO = new EnemyUnitVO(newUnitDef.UnitID, newUnitDef, difficulty);
                }

                EnemyUnitModel newEnemyUnit = new EnemyUnitModel(enemyUnitVO);

                // Init runs before the model leaves this method, so callers receive ready units.
                newEnemyUnit.Init();

                newEnemyUnits.Add(newEnemyUnit);

                Core.Logger.Log(LOG_CATEGORY, "Added enemy to wave: " + enemyUnitVO.UnitId);
            }

            return newEnemyUnits;
    	}

        public string[] SpawnLists
        {
            get { return spawnListIds; }
        }

        [Serializable]
        private class UnitData
        {
            [SerializeField] public SpawnListVO SpawnListVO;
    
    		public UnitData() {} // Empty constructor for Unity Serialization

            public UnitData(SpawnListVO spawnListVO) {
    			this.SpawnListVO = spawnListVO;
            }

            /// <summary>
            /// Walks the entries with a running weight total and returns the entry whose band
            /// [counter, counter + Weight) holds weightedValue. Example: with weights 2, 3, 5 and a
            /// value of 4, band [0,2) misses, counter becomes 2, and band [2,5) holds 4, so the
            /// second entry is returned. Returns null when the list is empty.
            /// </summary>
            public SpawnListEntryDef GetUnit(float weightedValue) {
    			
    			if (SpawnListVO.SpawnListDef.SpawnListEntries.Length == 0)
    			{
                    Core.Logger.Log(LOG_CATEGORY, "No units have been specified for this slot");
    				return null;
    			}
    			
    			float counter = 0f;
    			
                foreach(SpawnListEntryDef spawnListEntryDef in this.SpawnListVO.SpawnListDef.SpawnListEntries)
    			{
    				if ( weightedValue >= counter && weightedValue < counter + spawnListEntryDef.Weight ) {
                        return spawnListEntryDef;					
    				}
    				
                    counter += spawnListEntryDef.Weight;
    			}	
    			
                // Reached when the value lands in no band, for example when it equals the total
                // weight or when the total differs from the entries' sum.
                return SpawnListVO.SpawnListDef.SpawnListEntries[0]; // Return the first unit since there's a scenario where we may not actually hit our target. This is the default.
            }
    		
            public SpawnListEntryDef GetRandomUnit()
    		{ 
                // Random.Range with floats can return the maximum itself, which then falls through
                // to the first entry.
                float totalWeight = SpawnListVO.TotalWeight;
                SpawnListEntryDef randomUnit = GetUnit(UnityEngine.Random.Range(0.0f, totalWeight));
                if (randomUnit != null)
                {
                    Core.Logger.Log(LOG_CATEGORY, "Generated random unit id for wave: " + randomUnit.UnitID);
                }
    			return randomUnit;
    		}
    	}
    }
}
