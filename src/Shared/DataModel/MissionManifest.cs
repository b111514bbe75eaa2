/*
 * Packs the mission tables into a bundled asset and restores them on load. Init runs
 * MissionManager over the first JSON object, keeps its VO and disposes the manager. It then copies
 * each dictionary of that VO into a pair of key and value arrays that Unity can serialize. When
 * Unity loads the asset, OnAfterDeserialize rebuilds every dictionary into a fresh
 * MissionManagerVO, which callers read through VO. Only the array pairs are persisted; the VO
 * exists only in memory, after either path.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	public class MissionManifest : BundleObject, ISerializationCallbackReceiver
	{
		#region Serialized Private Members
		/// <summary>
		/// One map per table of MissionManagerVO, each storing keys and values at matching indices.
		/// </summary>
		[SerializeField]
		private SerializableMissionSetMap missionSetMap;
		[SerializeField]
		private SerializableMissionMap missionMap;
		[SerializeField]
		private SerializableBattlefieldWaveMap battlefieldWaveMap;
		[SerializeField]
		private SerializableBattlefieldEnvironmentMap battlefieldEnvironmentMap;
		[SerializeField]
		private SerializableBattlefieldEnvironmentChunkMap battlefieldEnvironmentChunkMap;	
		[SerializeField]
		private SerializableSpawnListMap spawnListMap;
		[SerializeField]
		private SerializableLootListMap lootListMap;
		[SerializeField]
		private SerializableChipMasteryMap chipMasteryMap;
		[SerializeField]
		private SerializableWaveTypeMap unitWaveTypeMap;
		#endregion
		
		public const string	PATH = "Data/MissionManifest";
		
		/// <summary>
		/// The live lookup tables: set by Init when the asset is built, or rebuilt by
		/// OnAfterDeserialize when it is loaded.
		/// </summary>
		[DoNotSerialize]
		private MissionManager.MissionManagerVO vo;

        #region BundleObject Overrides
        /// <summary>
        /// Only the first JSON object is read. The VO is captured before Dispose, and all the
        /// arrays below are filled from that captured object.
        /// </summary>
        public override void Init(List<JSONObject> jsonObjects)
        {
            MissionManager.Init(jsonObjects[0]);
            vo = MissionManager.VO;
            MissionManager.Dispose();
            
            // Each map is sized from its dictionary's count first, because Serialize copies into
            // preallocated arrays starting at index 0.
            missionSetMap = new SerializableMissionSetMap(vo.MissionSetMap.Count);
            missionSetMap.Serialize(vo.MissionSetMap);

            missionMap = new SerializableMissionMap(vo.MissionMap.Count);
            missionMap.Serialize(vo.MissionMap);

            battlefieldWaveMap = new SerializableBattlefieldWaveMap(vo.BattlefieldWaveMap.Count);
            battlefieldWaveMap.Serialize(vo.BattlefieldWaveMap);


            battlefieldEnvironmentMap = new SerializableBattlefieldEnvironmentMap(vo.BattlefieldEnvironmentMap.Count);
            battlefieldEnvironmentMap.Serialize(vo.BattlefieldEnvironmentMap);

            battlefieldEnvironmentChunkMap = new SerializableBattlefieldEnvironmentChunkMap(vo.BattlefieldEnvironmentChunkMap.Count);
            battlefieldEnvironmentChunkMap.Serialize(vo.BattlefieldEnvironmentChunkMap);

            spawnListMap = new SerializableSpawnListMap(vo.SpawnListMap.Count);
            spawnListMap.Serialize(vo.SpawnListMap);

            lootListMap = new SerializableLootListMap(vo.LootListMap.Count);
            lootListMap.Serialize(vo.LootListMap);

            chipMasteryMap = new SerializableChipMasteryMap(vo.ChipMasteryMap.Count);
            chipMasteryMap.Serialize(vo.ChipMasteryMap);
            
            unitWaveTypeMap = new SerializableWaveTypeMap(vo.UnitWaveTypeMap.Count);
            unitWaveTypeMap.Serialize(vo.UnitWaveTypeMap);
        }
        #endregion

        #region ISerializationCallbackReceiver Members
        /// <summary>
        /// Nothing to do here: Init has already filled the arrays, and the dictionaries in vo
        /// aren't serialized fields.
        /// </summary>
        public void OnBeforeSerialize()
		{
			
		}
		
		/// <summary>
		/// Runs after Unity has filled the arrays and rebuilds every dictionary from scratch; the
		/// maps don't depend on each other, so their order here doesn't matter.
		/// </summary>
		public void OnAfterDeserialize()
		{
            vo = new MissionManager.MissionManagerVO();
            vo.MissionSetMap = missionSetMap.Deserialize();
            vo.MissionMap = missionMap.Deserialize();
            vo.BattlefieldEnvironmentMap = battlefieldEnvironmentMap.Deserialize();
            vo.BattlefieldWaveMap = battlefieldWaveMap.Deserialize();
            vo.BattlefieldEnvironmentChunkMap = battlefieldEnvironmentChunkMap.Deserialize();
            vo.SpawnListMap = spawnListMap.Deserialize();
            vo.LootListMap = lootListMap.Deserialize();
            vo.ChipMasteryMap = chipMasteryMap.Deserialize();
            vo.UnitWaveTypeMap = unitWaveTypeMap.Deserialize();
        }
		#endregion

        #region Serializable data classes
        /// <summary>
        /// Unity doesn't serialize Dictionary, so this stores one as two arrays where Keys[i] pairs
        /// with Values[i].
        /// </summary>
        [Serializable]
        private class SerializableStringDataMap<T>
        {
            [SerializeField]
            public string[] Keys;
            [SerializeField]
            public T[] Values;
            
            public SerializableStringDataMap() {}

            public SerializableStringDataMap(int count)
            {
                Keys = new string[count];
                Values = new T[count];
            }

            public Dictionary<string, T> Deserialize()
            {
                // Uses the shorter array's length, so a key without a value, or a value without a
                // key, is dropped rather than read out of range. A duplicate key makes Add throw.
                int length = Mathf.Min(Keys.Length, Values.Length);
                Dictionary<string, T> map = new Dictionary<string, T>(length);

                for (int i = 0; i < length; ++i)
                {
                    map.Add(Keys[i], Values[i]);
                }

                return map;
            }

            /// <summary>
            /// A Dictionary enumerates Keys and Values in the same order, so index i of both arrays
            /// holds one entry. The arrays must be at least input.Count long, which the sized
            /// constructor ensures.
            /// </summary>
            public void Serialize(Dictionary<string, T> input)
            {
                input.Keys.CopyTo(Keys, 0);
                input.Values.CopyTo(Values, 0);
            }
        }

        /// <summary>
        /// Each value type gets a concrete non-generic subclass, the form Unity's serializer stores
        /// as a field; these subclasses only forward the sized constructor.
        /// </summary>
        [Serializable]
        private class SerializableMissionSetMap : SerializableStringDataMap<MissionSetDef> { public SerializableMissionSetMap(int count) : base(count) { } }
        [Serializable]
        private class SerializableMissionMap : SerializableStringDataMap<MissionDef> { public SerializableMissionMap(int count) : base(count) { } }
        [Serializable]
        private class SerializableBattlefieldWaveMap : SerializableStringDataMap<BattlefieldWaveDef> { public SerializableBattlefieldWaveMap(int count) : base(count) { } }
        [Serializable]
        private class SerializableBattlefieldEnvironmentMap : SerializableStringDataMap<BattlefieldEnvironmentDef> { public SerializableBattlefieldEnvironmentMap(int count) : base(count) { } }
        [Serializable]
        private class SerializableBattlefieldEnvironmentChunkMap : SerializableStringDataMap<BattlefieldEnvironmentChunkDef> { public SerializableBattlefieldEnvironmentChunkMap(int count) : base(count) { } }
        [Serializable]
        private class SerializableSpawnListMap : SerializableStringDataMap<SpawnListDef> { public SerializableSpawnListMap(int count) : base(count) { } }
        [Serializable]
        private class SerializableLootListMap : SerializableStringDataMap<LootListDef> { public SerializableLootListMap(int count) : base(count) { } }
        [Serializable]
        private class SerializableChipMasteryMap : SerializableStringDataMap<ChipMasteryDef> { public SerializableChipMasteryMap(int count) : base(count) { } }
        [Serializable]
        private class SerializableWaveTypeMap : SerializableStringDataMap<UnitWaveTypeDef> { public SerializableWaveTypeMap(int count) : base(count) { } }
        #endregion

        /// <summary>
        /// Null until Init or OnAfterDeserialize has run.
        /// </summary>
        public MissionManager.MissionManagerVO VO { get { return vo; } }
	}
}
