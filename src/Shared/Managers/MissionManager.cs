/*
 * Builds an in-memory catalogue of mission-related definitions from one parsed JSON object, keyed
 * by id, and answers lookups against it. Init(JSONObject) fills a fresh MissionManagerVO in a
 * fixed order: spawn and loot lists (grouping their rows by list id), environments, environment
 * chunks, unit wave types, waves, chip mastery, mission sets, then missions. The missions are then
 * handed to their sets in data order. InitForValidation wraps that parse for a raw TextAsset,
 * while Init(Object) adopts a ready-built VO from a MissionManifest. Every lookup and Add method
 * reads the single static vo, so one of the Init methods must run first and Dispose leaves them
 * throwing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Shared.Managers
{
    public static class MissionManager
    {
        /// <summary>
        /// Holds every map the manager fills, each keyed by the id the matching def reports, so a
        /// whole catalogue can be parsed here or taken ready-made from a manifest and swapped in
        /// through one reference.
        /// </summary>
        public class MissionManagerVO
        {
            public Dictionary<string, MissionSetDef> MissionSetMap = new Dictionary<string, MissionSetDef>();
            public Dictionary<string, MissionDef> MissionMap = new Dictionary<string, MissionDef>();
            public Dictionary<string, BattlefieldWaveDef> BattlefieldWaveMap = new Dictionary<string, BattlefieldWaveDef>();
            public Dictionary<string, BattlefieldEnvironmentDef> BattlefieldEnvironmentMap = new Dictionary<string, BattlefieldEnvironmentDef>();
            public Dictionary<string, BattlefieldEnvironmentChunkDef> BattlefieldEnvironmentChunkMap = new Dictionary<string, BattlefieldEnvironmentChunkDef>();
            public Dictionary<string, SpawnListDef> SpawnListMap = new Dictionary<string, SpawnListDef>();
            public Dictionary<string, LootListDef> LootListMap = new Dictionary<string, LootListDef>();
            public Dictionary<string, UnitWaveTypeDef> UnitWaveTypeMap = new Dictionary<string, UnitWaveTypeDef>();
            public Dictionary<string, ChipMasteryDef> ChipMasteryMap = new Dictionary<string, ChipMasteryDef>();
        }

        public const string LOG_CATEGORY = "Misison Manager";
        
        private static bool debug_enableAllMissions = false;
        /// <summary>
        /// Null until an Init runs and again after Dispose; every lookup dereferences it without a
        /// check, so a lookup made before Init throws NullReferenceException.
        /// </summary>
        private static MissionManagerVO vo = null;

        #region Property Accessors

        /// <summary>
        /// Hands out the live VO, so changes made through it are seen by every lookup below.
        /// </summary>
        public static MissionManagerVO VO { get { return vo; } }
        public static bool DEBUG_EnableAllMissions { get { return true; } set { if (UnityEngine.Debug.isDebugBuild) { debug_enableAllMissions = value; } } }

        #endregion
        
        #region Initialization / Shutdown
        public static void Init(Object data)
        {
            // Replaces the current catalogue with the manifest's VO as a whole, with no JSON parse
            // and no logging.
            vo = (data as MissionManifest).VO;
        }
        
        public static void Init(JSONObject srcJson)
        {			
            Logger.Log(LOG_CATEGORY, "Initializing");
            
            // Drops any previous catalogue so a second Init starts from empty maps instead of
            // merging into the old ones.
            Dispose();
            
            vo = new MissionManagerVO();

            //build the spawn lists
            Dictionary<string, List<SpawnListEntryDef>> spawnListEntsByListID = new Dictionary<string, List<SpawnListEntryDef>>();
            // Each row of this section is one entry of a spawn list and also carries that list's
            // id; all rows sharing an id make up one list.
            JSONObject spawnListJson = srcJson["Spawn Lists"];
            foreach (JSONObject spawnListEntryJson in spawnListJson.list)
            {
                //build the spawn list 
                SpawnListDef spawnListDef = new SpawnListDef(spawnListEntryJson);
                // Only the first row seen for an id supplies the SpawnListDef itself; later rows
                // with the same id only contribute entries.
                if (!vo.SpawnListMap.ContainsKey(spawnListDef.ID))
                {
                    vo.SpawnListMap.Add(spawnListDef.ID, spawnListDef);
                }

                //collect the spawn list entries with the appropriate ids
                List<SpawnListEntryDef> spawnListEntryList = null;
                if (!spawnListEntsByListID.TryGetValue(spawnListDef.ID, out spawnListEntryList))
                {
                    spawnListEntryList = new List<SpawnListEntryDef>();
                    spawnListEntsByListID.Add(spawnListDef.ID, spawnListEntryList);
                }
                // Entries keep the order of their rows, e.g. rows A1, B1, A2 give list A the
                // entries [A1, A2] and list B the entries [B1].
                spawnListEntryList.Add(new SpawnListEntryDef(spawnListEntryJson));
            }
            //assign the entries to the correct spawn list
            foreach (KeyValuePair<string, List<SpawnListEntryDef>> kvp in spawnListEntsByListID)
            {
                // Entries are attached once per list after every row is read, and every id
                // gathered above was also added to SpawnListMap, so this indexer always finds its
                // key.
                vo.SpawnListMap[kvp.Key].SetEntries(kvp.Value.ToArray());
            }

            Logger.Log(LOG_CATEGORY, "Loaded " + vo.SpawnListMap.Count + " spawn lists");

            //build the loot lists
            Dictionary<string, List<LootListEntryDef>> lootListEntsByListID = new Dictionary<string, List<LootListEntryDef>>();
            JSONObject lootListJson = srcJson["Loot Lists"];
            // Loot lists use the same row-per-entry grouping as spawn lists: the first row for an
            // id defines the list and every row becomes one of its entries.
            foreach (JSONObject lootListEntryJson in lootListJson.list)
            {
                //build the loot list 
                LootListDef lootListDef = new LootListDef(lootListEntryJson);
                if (!vo.LootListMap.ContainsKey(lootListDef.ID))
                {
                    vo.LootListMap.Add(lootListDef.ID, lootListDef);
                }

                //collect the loot list entries with the appropriate ids
                List<LootListEntryDef> lootListEntryList = null;
                if (!lootListEntsByListID.TryGetValue(lootListDef.ID, out lootListEntryList))
                {
                    lootListEntryList = new List<LootListEntryDef>();
                    lootListEntsByListID.Add(lootListDef.ID, lootListEntryList);
                }
                lootListEntryList.Add(new LootListEntryDef(lootListEntryJson));
            }
            //assign the entries to the correct loot list
            foreach (KeyValuePair<string, List<LootListEntryDef>> kvp in lootListEntsByListID)
            {
                vo.LootListMap[kvp.Key].SetEntries(kvp.Value.ToArray());
            }

            Logger.Log(LOG_CATEGORY, "Loaded " + vo.LootListMap.Count + " loot lists");
		
			//deserialize the environment lists
			JSONObject environmentsJson = srcJson["Environments"];
            // Environments and chunks are optional sections whose maps stay empty when absent;
            // their ids must be unique because Dictionary.Add throws on a repeated key.
            if (environmentsJson != null)
            {
				foreach(JSONObject environmentJson in environmentsJson.list)
				{
                    BattlefieldEnvironmentDef environmentDef = new BattlefieldEnvironmentDef(environmentJson);
					vo.BattlefieldEnvironmentMap.Add(environmentDef.EnvironmentId, environmentDef);
				}

				Logger.Log(LOG_CATEGORY, "Loaded " + vo.BattlefieldEnvironmentMap.Keys.Count + " battle field environments");
			}
			//deserialize the environment chunk lists
			JSONObject environmentChunksJson = srcJson["Environment Chunks"];
            if (environmentChunksJson != null)
            {
				foreach(JSONObject environmentChunkJson in environmentChunksJson.list)
				{
                    BattlefieldEnvironmentChunkDef environmentDef = new BattlefieldEnvironmentChunkDef(environmentChunkJson);
					vo.BattlefieldEnvironmentChunkMap.Add(environmentDef.ChunkId, environmentDef);
				}

				Logger.Log(LOG_CATEGORY, "Loaded " + vo.BattlefieldEnvironmentChunkMap.Keys.Count + " battle field environment chunks");
			}

			//deserialize the unit wave types
			JSONObject unitWaveTypesJson = srcJson["Unit Wave Types"];
			// Unit wave types are optional, and each one is logged as it is added.
			if( unitWaveTypesJson != null ) {
				foreach(JSONObject unitWaveJson in unitWaveTypesJson.list)
				{
					UnitWaveTypeDef unitDef = new UnitWaveTypeDef(unitWaveJson);
					vo.UnitWaveTypeMap.Add(unitDef.ID, unitDef);
					Logger.Log(LOG_CATEGORY, "Adding unit wave type " + unitDef.ID);
				}
				Logger.Log(LOG_CATEGORY,"Loaded " + unitWaveTypesJson.list.Count + " wave types");
			}
			//deserialize the battlefield waves
			JSONObject battlefieldWavesJson = srcJson["Unit Waves"];
			// Waves are optional; GetBattlefieldWave and FindWaveDef both read the map filled
			// here.
			if( battlefieldWavesJson != null ) {				
				foreach(JSONObject battlefieldWaveJson in battlefieldWavesJson.list){
					BattlefieldWaveDef battlefieldWaveDef = new BattlefieldWaveDef(battlefieldWaveJson);
					if (vo.BattlefieldWaveMap.ContainsKey(battlefieldWaveDef.Id))
					{
						Logger.LogError(LOG_CATEGORY, "Duplicate wave id: " + battlefieldWaveDef.Id);
					}
					vo.BattlefieldWaveMap.Add(battlefieldWaveDef.Id, battlefieldWaveDef);
                    Logger.Log(LOG_CATEGORY, "Adding battlefield wave " + battlefieldWaveDef.Id);
				}				
                Logger.Log(LOG_CATEGORY,"Loaded " + battlefieldWavesJson.list.Count + " battle field waves");
			}

            //build the chip mastery defs
            JSONObject chipMasteryJson = srcJson["Chip Mastery"];
            // Chip mastery ids are what GetChipMasteryDef later looks up by mission id; a repeated
            // id keeps the first def read.
            foreach (JSONObject chipMasteryEntJson in chipMasteryJson.list)
            {
                ChipMasteryDef chipMasteryDef = new ChipMasteryDef(chipMasteryEntJson);
                if (!vo.ChipMasteryMap.ContainsKey(chipMasteryDef.ID))
                {
                    vo.ChipMasteryMap.Add(chipMasteryDef.ID, chipMasteryDef);
                }
            }
            Logger.Log(LOG_CATEGORY, "Loaded " + vo.ChipMasteryMap.Count + " chip mastery lists");

			//deserialize the mission set list
			JSONObject missionSetsJson = srcJson["Mission Sets"];
            // Sets are loaded before missions so the ordering step below can find them; a repeated
            // set id makes Add throw.
            if (missionSetsJson != null)
            {
				foreach (JSONObject missionSetJson in missionSetsJson.list)
				{
					MissionSetDef missionSetDef = new MissionSetDef(missionSetJson);
					vo.MissionSetMap.Add(missionSetDef.Id, missionSetDef);
					Logger.Log(LOG_CATEGORY,"Loaded mission set " + missionSetDef.Name);
				}
			}

			//deserialize the missions
            Dictionary<string, StringList> missionsBelongingToMissionSetIds = new Dictionary<string, StringList>();
            // missionsBelongingToMissionSetIds gathers mission ids per set id in the order the
            // missions appear in the data.
            JSONObject missionsJson = srcJson["Missions"];
            if (missionsJson != null)
            {
                foreach (JSONObject missionJson in missionsJson.list)
                {
					//pass false to prevent deserializing loot tables and specific environment data..
                    MissionDef missionDef = new MissionDef(missionJson, false);
                    if (vo.MissionMap.ContainsKey(missionDef.Id))
                    {
                        Logger.LogError(LOG_CATEGORY, "Duplicate mission id: " + missionDef.Id);
                    }
                    vo.MissionMap.Add(missionDef.Id, missionDef);

                    StringList missionIds = null;
                    // Missions are grouped by the set id they name even when no set with that id
                    // was loaded.
                    if (!missionsBelongingToMissionSetIds.TryGetValue(missionDef.MissionSetId, out missionIds))
                    {
                        missionIds = new StringList();
                        missionsBelongingToMissionSetIds.Add(missionDef.MissionSetId, missionIds);
                    }
                    missionIds.Add(missionDef.Id);

                    Logger.Log(LOG_CATEGORY, "Loaded mission id: " + missionDef.Id + " named: " + missionDef.Name);
                }

                Logger.Log(LOG_CATEGORY, "Loaded " + missionsJson.list.Count + " battle fields");
            }

            //build the mission set ordering
            foreach (string missionSetId in missionsBelongingToMissionSetIds.Keys)
            {
                MissionSetDef missionSetDef = null;
                // Groups whose set id has no loaded MissionSetDef are skipped, so those missions
                // stay in MissionMap but sit in no set's ordering; sets with no missions get no
                // SetMissions call at all.
                if (vo.MissionSetMap.TryGetValue(missionSetId, out missionSetDef))
                {
                    missionSetDef.SetMissions(missionsBelongingToMissionSetIds[missionSetId].ToArray());
                }
            }

            Logger.Log(LOG_CATEGORY, "Initialization complete");
        }

        public static void InitForValidation(Object data)
        {
            Logger.Log(LOG_CATEGORY, "Initializing");

            // Expects the raw data file as a TextAsset; anything else logs an error and returns
            // before Init, leaving the current catalogue untouched.
            TextAsset battlefieldsJsonData = data as TextAsset;
            if (battlefieldsJsonData == null)
            {
                Logger.LogError(LOG_CATEGORY, "Unable to locate Battlefield JSON");
                return;
            }

            JSONObject jsonData = new JSONObject(battlefieldsJsonData.text);

            if (jsonData == null)
            {
                Logger.LogError(LOG_CATEGORY, "Battlefield JSON data is null");
                return;
            }

            Init(jsonData);
        }


        public static void Dispose()
        {
            // Only releases the catalogue reference; lookups called after this throw until an Init
            // runs again.
            vo = null;
        }
        #endregion
        
        #region Def Lookup
        
        public static MissionSetDef FindMissionSetDef(string missionSetId)
        {
            MissionSetDef def = null;
            // An unknown id logs a warning and yields null, so callers must check the result; a
            // null id makes TryGetValue throw ArgumentNullException instead.
            if (!vo.MissionSetMap.TryGetValue(missionSetId, out def))
            {
                Logger.LogWarning(LOG_CATEGORY, "Unable to locate mission set with an id of " + missionSetId);
                return null;
            }
            return def;
        }

        public static MissionDef FindMissionDef(string missionId)
        {
            MissionDef def = null;
            if (!vo.MissionMap.TryGetValue(missionId, out def))
            {
                Logger.LogWarning(LOG_CATEGORY, "Unable to locate mission " + missionId.ToString());
                return null;
            }
            return def;
        }

		public static BattlefieldWaveDef GetBattlefieldWave(string battlefieldWaveId)
		{
			BattlefieldWaveDef def = null;
			if (!vo.BattlefieldWaveMap.TryGetValue(battlefieldWaveId, out def)) {
				Logger.LogWarning(LOG_CATEGORY,"Unable to locate battlefield wave " + battlefieldWaveId);
				return null;
			}
			return def;
		}
        
        /// <summary>
        /// Unlike the methods above, an unknown environment id returns null with no warning logged.
        /// </summary>
        public static BattlefieldEnvironmentDef FindEnvironmentDef(string environmentId)
        {
            BattlefieldEnvironmentDef def = null;
            vo.BattlefieldEnvironmentMap.TryGetValue(environmentId, out def);
            return def;
        }

        public static BattlefieldEnvironmentChunkDef FindEnvironmentChunkDef(string environmentChunkId)
        {
            BattlefieldEnvironmentChunkDef def = null;
            vo.BattlefieldEnvironmentChunkMap.TryGetValue(environmentChunkId, out def);
            return def;
        }

        /// <summary>
        /// Reads the same map as GetBattlefieldWave but stays silent on a miss.
        /// </summary>
        public static BattlefieldWaveDef FindWaveDef(string waveId)
        {
            BattlefieldWaveDef def = null;
            vo.BattlefieldWaveMap.TryGetValue(waveId, out def);
            return def;
        }

        /// <summary>
        /// Filters in the order MissionSetMap enumerates its values and returns a new list on each
        /// call; that order decides the numbers GetMissionNumberString produces.
        /// </summary>
        public static List<MissionSetDef> GetMissionSets(MissionSetDef.MissionSetTypes missionSetType)
        {
            List<MissionSetDef> missionSets = new List<MissionSetDef>();

            foreach (MissionSetDef missionSetDef in vo.MissionSetMap.Values)
            {
                if (missionSetDef.MissionSetType == missionSetType)
                {
                    missionSets.Add(missionSetDef);
                }
            }

            return missionSets;
        }

        public static MissionSetDef GetActiveSpecialEventMissionSet()
        {
            List<MissionSetDef> missionSets = GetMissionSets(MissionSetDef.MissionSetTypes.SpecialEvent);
            for(int i=0; i < missionSets.Count; i++)
            {
                MissionSetDef missionSetDef = missionSets[i];

                // A set with no availability calendar event counts as active, and only one whose
                // event exists and reports unavailable is passed over; the first remaining set
                // wins, and null means none qualified.
                CalendarEventDef calendarEventDef = CalendarEventManager.GetMissionAvailabilityEvent(missionSetDef.Id);

                if (calendarEventDef != null && calendarEventDef.IsAvailable == false)
                {
                    continue;
                }

                return missionSetDef;
            }

            return null;
        }

        public static List<MissionSetDef> GetAllMissionSets()
        {
            // Copies the values into a new list, so callers may reorder or change it without
            // touching the map.
            return vo.MissionSetMap.Values.ToList();
        }

        public static SpawnListDef GetSpawnListDef(string spawnListID)
        {
            SpawnListDef returnDef = null;
            if (!vo.SpawnListMap.TryGetValue(spawnListID, out returnDef))
            {
                Logger.LogWarning(LOG_CATEGORY, "Unable to locate spawn list " + spawnListID);
            }
            return returnDef;
        }

        public static Dictionary<string , SpawnListDef> GetSpawnListDefs()
        {
            // Returns the live map rather than a copy; adding or removing through it changes what
            // GetSpawnListDef finds.
            return vo.SpawnListMap;
        }

        public static LootListDef GetLootListDef(string lootListID)
        {
            LootListDef returnDef = null;
            if (!vo.LootListMap.TryGetValue(lootListID, out returnDef))
            {
                Logger.LogWarning(LOG_CATEGORY, "Unable to locate loot list " + lootListID);
            }
            return returnDef;
        }

        /// <summary>
        /// Keyed by mission id; a miss logs a warning and returns null, the default the out
        /// parameter receives.
        /// </summary>
        public static ChipMasteryDef GetChipMasteryDef(string missionID)
        {
            ChipMasteryDef o;
            if (!vo.ChipMasteryMap.TryGetValue(missionID, out o))
                Logger.LogWarning(LOG_CATEGORY, "Unable to locate chip mastery for mission " + missionID);
            return o;
        }

		public static UnitWaveTypeDef GetUnitWaveTypeDef(string unitWaveTypeID)
		{
			UnitWaveTypeDef returnDef = null;
			if (!vo.UnitWaveTypeMap.TryGetValue(unitWaveTypeID, out returnDef))
			{
				Logger.LogWarning(LOG_CATEGORY, "Unable to locate loot list " + unitWaveTypeID);
			}
			return returnDef;	
		}

        #endregion

        /// <summary>
        /// Inserts or replaces a mission by id through remove-then-add; it does not touch any
        /// mission set's ordering, and a null def or null id only logs an error.
        /// </summary>
        public static void AddMissionDef(MissionDef missionDef)
        {
            if (missionDef != null && missionDef.Id != null)
            {
                if (vo.MissionMap.ContainsKey(missionDef.Id))
                {
                    vo.MissionMap.Remove(missionDef.Id);
                }
                vo.MissionMap.Add(missionDef.Id, missionDef);
            }
            else
            {
                Logger.LogError(LOG_CATEGORY, "MissionDef could not be added");
            }
        }

        /// <summary>
        /// Same insert-or-replace rule as AddMissionDef, applied to mission sets.
        /// </summary>
        public static void AddMissionSetDef(MissionSetDef missionSetDef)
        {
            if (missionSetDef != null && missionSetDef.Id != null)
            {
                if (vo.MissionSetMap.ContainsKey(missionSetDef.Id))
                {
                    vo.MissionSetMap.Remove(missionSetDef.Id);
                }
                vo.MissionSetMap.Add(missionSetDef.Id, missionSetDef);
            }
            else
            {
                Logger.LogError(LOG_CATEGORY, "MissionSetDef could not be added");
            }
        }

        /// <summary>
        /// Builds a label from the set's 1-based position among sets of its type, a dash, then the
        /// mission's MissionIndex, e.g. a set at index 2 in GetMissionSets with MissionIndex 4
        /// gives "3-4".
        /// </summary>
        public static string GetMissionNumberString(MissionDef missionDef)
        {
            List<MissionSetDef> missionSets = GetMissionSets(missionDef.MissionSetDef.MissionSetType);
            int missionSetIndex = missionSets.IndexOf(missionDef.MissionSetDef);

            if (missionSetIndex == -1)
            {
                // should never happen, but just in case
                return string.Empty;
            }

            return (missionSetIndex + 1) + "-" + missionDef.MissionIndex;
        }
    }
}
