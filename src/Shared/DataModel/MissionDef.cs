/*
 * Builds a mission from one JSON row, along with the wave types it depends on. A mission holds one
 * of two wave forms: pregenerated waves that list fixed enemy units, or a run of weighted wave
 * sets read from the fields "wave1", "wave2" and onward. In both cases the constructor finds the
 * boss unit from the final wave. MissionVO later turns either form into concrete waves:
 * PregenWaveDef builds enemy models directly, while WaveSetDef picks one WaveDef per set by
 * weight. Waves, environment chunks, spawn lists and mission sets are all looked up through
 * MissionManager, so its tables must be loaded before missions are parsed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Core;
using Poker.Shared;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class MissionDef
	{
		public const string LOG_CATEGORY = "BattlefieldVO";
				
		/// <summary>
		/// Holds at most three distinct groups taken from affinity1 to affinity3, never
		/// AffinityGroups.None.
		/// </summary>
		[SerializeField]
		public AffinityGroups[] ActiveAffinityGroups;
		[SerializeField]
		public string Id;
		[SerializeField]
		public string MissionSetId;
		[SerializeField] 
		public int MissionIndex;
		[SerializeField]	
		public string DependencyId;
		[SerializeField]	
		private string nameId;
		[SerializeField]
		public string EnvironmentId;
		[SerializeField]
		public string ImageAssetKey;
		[SerializeField]
		public string SkyboxAsset;
		[SerializeField]
		public int EnergyCost;
		[SerializeField]
		public int ReplayEnergyCost;
		[SerializeField]
		public int AutoplayEnergyCost;
		[SerializeField]
		public bool Autoplayable;
		/// <summary>
		/// Min is the base autoplay win chance and Max is its ceiling; GetAutoplayWinPercentage
		/// keeps results between them.
		/// </summary>
		[SerializeField]
		private RangedAttribute autoplayWinPercentageRange;
		[SerializeField]
		public WaveSetDef[] WaveSets;
		/// <summary>
		/// Both ends are clamped to 0..1 at parse time; every generated wave receives this range
		/// through MissionVO.
		/// </summary>
		[SerializeField]
		private RangedAttribute difficultyRange;
		[SerializeField]
		public int XpPerEnemy;
		[SerializeField]
		public int CoinPerEnemy;
		/// <summary>
		/// Set by the JSON constructor from the last wave; GetBossIndexFromCount decides which slot
		/// of that wave holds the boss.
		/// </summary>
		[SerializeField]
		public string BossEnemyUnitId;		
		
		/// <summary>
		/// Decides which of PregenWaves or WaveSets gets filled; the other stays null, so WaveCount
		/// and MissionVO branch on this flag.
		/// </summary>
		[DoNotSerialize]
		public readonly bool HasPregenWaves;
		[DoNotSerialize]
		public readonly List<PregenWaveDef> PregenWaves;				
		
		/// <summary>
		/// Leaves every field at its default, readonly ones included.
		/// </summary>
		public MissionDef()
		{
				
		}
		
		/// <summary>
		/// hasPregenWaves comes from the caller, not from the row. When it is true the row must
		/// carry a "waves" array; otherwise the waves come from "wave1" onward.
		/// </summary>
		public MissionDef(JSONObject srcJson, bool hasPregenWaves = false)
		{
			HasPregenWaves = hasPregenWaves;
			
			Id = JSONUtils.GetString(srcJson, "missionid", string.Empty);	
			MissionSetId = JSONUtils.GetString(srcJson, "missionsetid", string.Empty);
			nameId = JSONUtils.GetString(srcJson, "missionnameid", string.Empty);

			EnvironmentId = JSONUtils.GetString(srcJson, "environmentid", string.Empty);
			ImageAssetKey = JSONUtils.String(srcJson, "missionimageassetkey", string.Empty);
			SkyboxAsset = JSONUtils.GetString(srcJson, "skybox", string.Empty);
			
			MissionIndex = JSONUtils.Integer(srcJson, "missionindex", 0);
			DependencyId = JSONUtils.String(srcJson, "missiondependencyid", string.Empty);
			
			EnergyCost = JSONUtils.Integer(srcJson, "energycost", 0);
			
			XpPerEnemy = JSONUtils.Integer(srcJson, "exp-per-ai", 0);
			CoinPerEnemy = JSONUtils.Integer(srcJson, "coin-per-ai", 0);
		
			// None, which is also the fallback passed to the enum parse, is skipped, and so are
			// repeats. A row that names the same group twice gives one entry.
			List<AffinityGroups> activeAffinityGroupsList = new List<AffinityGroups>();
			for(int i = 1; i <= 3; i++) //Legacy support for 3
			{
				AffinityGroups currAffinityGroup = EnumUtils.StringToEnum(JSONUtils.String(srcJson, "affinity" + i.ToString(), string.Empty), AffinityGroups.None);
				if(currAffinityGroup == AffinityGroups.None || activeAffinityGroupsList.Contains(currAffinityGroup))
				{
					continue;
				}
				activeAffinityGroupsList.Add(currAffinityGroup);
			}
			ActiveAffinityGroups = activeAffinityGroupsList.ToArray();
			
			// Each bound is clamped separately, so a diff-max of 1.4 is stored as 1.0 and a
			// missing field gives 0.
			difficultyRange = new RangedAttribute("DIFF", Mathf.Clamp01(JSONUtils.Float(srcJson, "diff-min", 0.0f)), Mathf.Clamp01(JSONUtils.Float(srcJson, "diff-max", 0.0f)));
						
			if(HasPregenWaves)
			{
				PregenWaves = new List<PregenWaveDef>();
				// The "waves" field is required here; its entries are kept in order, so the last
				// one is the final wave.
				foreach(JSONObject pregenWave in srcJson.GetField("waves").list)
				{
					PregenWaves.Add(new PregenWaveDef(pregenWave));
				}
				//Get the boss from the last wave.
				PregenWaveDef lastWaveDef = PregenWaves[PregenWaves.Count - 1];
				List<PregenEnemyUnitDef> pregenEnemyList = lastWaveDef.PregenEnemyUnits;
				// With three enemy units in the last wave, the boss is the unit at index 1. A
				// mission with no waves, or a last wave with no units, throws at the indexing
				// above or here.
				int bossIndex = GetBossIndexFromCount(pregenEnemyList.Count);
				BossEnemyUnitId = pregenEnemyList[bossIndex].UnitId;
			}
			else
			{
				// Reads wave1, wave2 and so on until the first missing or empty field, so the
				// numbering must be contiguous. Given wave1, wave2 and wave4, only two sets are
				// built.
				int waveIndex = 1;
				string waveSource = string.Empty;
				List<WaveSetDef> waveSetList = new List<WaveSetDef>();
				while(string.IsNullOrEmpty(waveSource = JSONUtils.GetString(srcJson, "wave" + waveIndex.ToString(), string.Empty)) == false)
				{
					waveSetList.Add(new WaveSetDef(waveSource));
					++waveIndex;
				}
				WaveSets = waveSetList.ToArray();
				
				// A row with no wave fields leaves WaveSets empty, and this index throws. Only the
				// first choice of the last set is consulted, so other weighted choices in that set
				// never affect the boss.
				WaveSetDef lastWaveSetDef = WaveSets[WaveSets.Length - 1];
				string[] spawnListIds = lastWaveSetDef.AvailableWaveDefs[0].Wave.SpawnLists;
				if(spawnListIds == null || spawnListIds.Length == 0)
				{
					throw new System.Exception("Invalid spawn list");
				}
				int bossIndex = GetBossIndexFromCount(spawnListIds.Length);
				string bossSpawnListId = spawnListIds[bossIndex];

				// Spawn lists must already be loaded in MissionManager; the boss is the unit of
				// the chosen list's first entry.
				SpawnListDef bossSpawnList = MissionManager.GetSpawnListDef(bossSpawnListId);
				if(bossSpawnList == null)
				{
					throw new System.Exception("Invalid spawn list");
				}
				BossEnemyUnitId = bossSpawnList.SpawnListEntries[0].UnitID;
			}			

			ReplayEnergyCost = JSONUtils.Integer(srcJson, "replayenergycost", 0);
			AutoplayEnergyCost = JSONUtils.Integer(srcJson, "autoplayenergycost", 0);
			// Autoplay counts as enabled when the field is absent.
			Autoplayable = JSONUtils.Boolean(srcJson, "autoplayenabled", true);
			
			// The base value becomes the range's Min and the max value its Max.
			autoplayWinPercentageRange = new RangedAttribute("AUTO_WIN_PERCENTAGE", JSONUtils.Float(srcJson, "baseautoplaywinpercentage", 0.0f), JSONUtils.Float(srcJson, "maxautoplaywinpercentage", 0.0f));	

		}	
		
		/// <summary>
		/// Maps the slot count of the final wave to the boss position. A count of 0, or of more
		/// than 3, is handled the same way as 1.
		/// </summary>
		private int GetBossIndexFromCount(int count)
		{
			switch(count)
			{
				case 1:
					return 0; //If there's one, it's the boss
				case 2:
				case 3:
					return 1; //2 and 3 player's the boss is the second in the list.
			}
			return 0; //Something has gone wrong. Should only be 1,2,3.
		}

		/// <summary>
		/// Looked up in MissionManager on every access rather than cached.
		/// </summary>
		public MissionSetDef MissionSetDef
		{
			get
			{
				return MissionManager.FindMissionSetDef(MissionSetId);
			}
		}
		
		public float BaseAutoplayWinPercentage
		{
			get
			{
				return autoplayWinPercentageRange.Min;
			}
		}
		
		/// <summary>
		/// Adds delta to the base and keeps the sum within the range. With Min 0.4 and Max 0.9, a
		/// delta of 0.3 gives 0.7 and a delta of 0.8 gives 0.9; a negative delta never goes below
		/// Min.
		/// </summary>
		public float GetAutoplayWinPercentage(float delta)
		{
			return Mathf.Clamp(autoplayWinPercentageRange.Min + delta, autoplayWinPercentageRange.Min, autoplayWinPercentageRange.Max);
		}

		public int WaveCount
		{
			get
			{
				if(HasPregenWaves)
				{
					return PregenWaves.Count;
				}
				else
				{
					return WaveSets.Length;
				}
			}
		}
		
		/// <summary>
		/// Makes one WaveDef per set, in order, with a fresh weighted draw from each multi-choice
		/// set on every call. A set with no choices contributes null. This relies on WaveSets,
		/// which is null when HasPregenWaves is true.
		/// </summary>
		public List<WaveDef> GenerateWaves()
		{
			List<WaveDef> waveList = new List<WaveDef>();
			foreach(WaveSetDef waveSetDef in WaveSets)
			{
				waveList.Add(waveSetDef.GenerateWave());
			}
			return waveList;
		}
		
		/// <summary>
		/// Localized from the stored name id on every read.
		/// </summary>
		public string Name
		{
			get
			{
				return Localization.Get(nameId);
			}
		}
		
		/// <summary>
		/// Comparison for List.Sort that orders missions by ascending MissionIndex.
		/// </summary>
		public static int Sort(MissionDef defA, MissionDef defB)
		{
			return defA.MissionIndex < defB.MissionIndex ? -1 : (defA.MissionIndex > defB.MissionIndex ? 1 : 0);
		}

		public RangedAttribute DifficultyRange
		{
			get{ return difficultyRange; }
		}
		
		/// <summary>
		/// One selectable wave: a battlefield wave id, the environment chunk it plays in, and its
		/// relative weight within a WaveSetDef.
		/// </summary>
		[Serializable]
		public class WaveDef
		{
			public const string LOG_CATEGORY = "BattlefieldVO.WaveDef";
			
			[SerializeField]
			public string EnvironmentChunkId;
			[SerializeField]
			public string BattlefieldWaveDefId;
			[SerializeField]
			public float Weight = 1.0f;
						
			public WaveDef()
			{
					
			}
			
			public WaveDef(string waveId, string environmentChunkId, float weight)
			{
				EnvironmentChunkId 	= environmentChunkId;
				BattlefieldWaveDefId = waveId;
				Weight = weight;
				
				// Both lookups run during construction, so the wave and chunk tables in
				// MissionManager must be loaded before a wave set is parsed.
				DebugUtils.CheckNull(Wave, LOG_CATEGORY, "Wave " + waveId + " cannot be located");
				DebugUtils.CheckNull(EnvironmentChunk, LOG_CATEGORY, "Environment chunk " + environmentChunkId + " cannot be located");
			}

			/// <summary>
			/// Only the id is stored and serialized; the chunk is resolved through MissionManager
			/// on each access.
			/// </summary>
			public BattlefieldEnvironmentChunkDef EnvironmentChunk
			{
				get
				{ 
					return MissionManager.FindEnvironmentChunkDef(EnvironmentChunkId); 
				}
			}
			
			public BattlefieldWaveDef Wave
			{
				get 
				{
					return MissionManager.FindWaveDef(BattlefieldWaveDefId);
				}
			}
		}
		
		/// <summary>
		/// The alternative waves for one wave slot, parsed from text such as
		/// "waveA:chunkB:2,waveC:chunkD". Each comma-separated entry has the form waveId:chunkId,
		/// with an optional weight.
		/// </summary>
		[Serializable]
		public class WaveSetDef
		{
			public const string LOG_CATEGORY = "BattlefieldVO.WaveSetDef";
			
			[SerializeField]
			private WaveDef[] availableWaveDefs;
			/// <summary>
			/// Sum of all parsed weights and the upper bound of the random draw in GetRandomWave.
			/// </summary>
			[SerializeField]
			private float 		totalWeight;
			
			public WaveSetDef()
			{
				
			}
			
			public WaveSetDef(string waveSetSource)
			{
				// Spaces and newlines are stripped first, so the source may be wrapped over lines
				// and any spaces inside ids disappear.
				waveSetSource = waveSetSource.Replace(" ", string.Empty);
				waveSetSource = waveSetSource.Replace("\n", string.Empty);
				
				string[] waveSources = waveSetSource.Split(',');
				
				List<WaveDef> waveSetDefList = new List<WaveDef>();
				foreach(string waveSource in waveSources)
				{
					string[] waveInfo = waveSource.Split(':');
					// An entry without both a wave id and a chunk id is logged and dropped, so an
					// empty source or a trailing comma produces a logged error, not an exception.
					if(waveInfo.Length < 2)
					{
						Core.Logger.LogError(LOG_CATEGORY, "Invalid wave source data: " + waveSetSource);
						continue;
					}
					// float.TryParse leaves weight at 0 when it fails, hence the reset: "w:c:abc"
					// gets weight 1.0. Fields after the third are ignored.
					float weight = 1.0f;
					if(waveInfo.Length > 2 && !float.TryParse(waveInfo[2], out weight))
					{
						weight = 1.0f;
					}
					waveSetDefList.Add(new WaveDef(waveInfo[0], waveInfo[1], weight));
					totalWeight += weight;
				}
				
				availableWaveDefs = waveSetDefList.ToArray();
			}
			
			/// <summary>
			/// Returns null for an empty set. A one-entry set skips the random draw, so its result
			/// is fixed and nothing is logged.
			/// </summary>
			public WaveDef GenerateWave()
			{
				if(availableWaveDefs.Length == 0)
				{
					return null;
				}
				else if(availableWaveDefs.Length == 1)
				{
					return availableWaveDefs[0];
				}
								
				return GetRandomWave();
			}
			
			/// <summary>
			/// Walks cumulative bands [start, start + weight). With weights 2, 1 and 1 (total 4), a
			/// value of 2.5 falls in the second band [2, 3) and returns the second wave. A value
			/// equal to the total fits no band and reaches the fallback below.
			/// </summary>
			private WaveDef GetWaveFromWeight(float weightedValue)
			{
				float currentWeight = 0;
				foreach(WaveDef currWaveDef in availableWaveDefs)
				{
					if(weightedValue >= currentWeight && weightedValue < currentWeight + currWaveDef.Weight)
					{
						return currWaveDef;
					}
					currentWeight += currWaveDef.Weight;
				}
				//Something has gone wrong calc'ing the weight. Just return the first one.
				return availableWaveDefs[0];
			}
			
			private WaveDef GetRandomWave()
			{
				// UnityEngine.Random.Range for floats includes both ends. The log line resolves
				// Wave, so an unknown wave id throws here.
				WaveDef currWaveDef = GetWaveFromWeight(UnityEngine.Random.Range(0.0f, totalWeight));
				Core.Logger.Log(LOG_CATEGORY, "Generated random wave : " + currWaveDef.Wave.Id);
				return currWaveDef;
			}

			public WaveDef[] AvailableWaveDefs
			{
				get
				{
					return availableWaveDefs; 
				}
			}
		}
		
		/// <summary>
		/// One fixed enemy slot: the unit id and level plus an optional drop unit and its level;
		/// both levels default to 1.
		/// </summary>
		public class PregenEnemyUnitDef
		{
			public readonly string UnitId;
			public readonly int UnitLevel;
			public readonly string DropUnitId;
			public readonly int DropUnitLevel;
			
			public PregenEnemyUnitDef(JSONObject srcJson)
			{				
				UnitId = JSONUtils.String(srcJson, "unitid", string.Empty);
				UnitLevel = JSONUtils.Integer(srcJson, "unitlevel", 1);
				DropUnitId = JSONUtils.String(srcJson, "dropunitid", string.Empty);
				DropUnitLevel = JSONUtils.Integer(srcJson, "dropunitlevel", 1);
			}
			
			/// <summary>
			/// Returns null for a slot with no unit id, which lets a wave list empty slots;
			/// GenerateUnits drops these nulls.
			/// </summary>
			public EnemyUnitModel GenerateUnit()
			{
				if(string.IsNullOrEmpty(UnitId))
				{
					return null;
				}
				
				EnemyUnitVO enemyUnitVO = new EnemyUnitVO(UnitId, UnitLevel, DropUnitId, DropUnitLevel);
				EnemyUnitModel enemyUnitModel = new EnemyUnitModel(enemyUnitVO);
				
				return enemyUnitModel;
			}
		}
		
		/// <summary>
		/// A wave whose enemy units are fixed in the JSON rather than drawn from weighted sets.
		/// </summary>
		public class PregenWaveDef
		{
			public readonly BattlefieldEnvironmentChunkDef EnvironmentChunk;
			public readonly string WaveTypeId;
			public readonly List<PregenEnemyUnitDef> PregenEnemyUnits = new List<PregenEnemyUnitDef>();
			
			public PregenWaveDef(JSONObject srcJson)
			{
				string environmentChunkId = JSONUtils.String(srcJson, "environmentchunkid", string.Empty);
				string waveTypeId = JSONUtils.String(srcJson, "wavetypeid", string.Empty);
				
				// Unlike WaveDef, which keeps an id, the chunk is resolved once here and stored as
				// the object.
				EnvironmentChunk = MissionManager.FindEnvironmentChunkDef(environmentChunkId);
				WaveTypeId = waveTypeId;
				
				// The "enemyunits" field is required; its order is kept, and MissionDef picks the
				// boss by position in this list.
				foreach(JSONObject pregenEnemyUnit in srcJson.GetField("enemyunits").list)
				{
					PregenEnemyUnits.Add(new PregenEnemyUnitDef(pregenEnemyUnit)); 
				}
				// LOG_CATEGORY here is the enclosing MissionDef's constant, since this class
				// declares none.
				DebugUtils.CheckNull(EnvironmentChunk, LOG_CATEGORY, "Environment chunk " + environmentChunkId + " cannot be located");				
			}
			
			/// <summary>
			/// Builds fresh models on every call and skips slots with no unit id, so the result can
			/// be shorter than PregenEnemyUnits.
			/// </summary>
			public List<EnemyUnitModel> GenerateUnits()
			{
				List<EnemyUnitModel> enemyUnitModelList = new List<EnemyUnitModel>();
				foreach(PregenEnemyUnitDef pregenEnemyUnitDef in PregenEnemyUnits)
				{
					EnemyUnitModel enemyUnitModel = pregenEnemyUnitDef.GenerateUnit();
					if(enemyUnitModel != null)
					{
						enemyUnitModelList.Add(enemyUnitModel);
					}
				}
				
				return enemyUnitModelList;
			}
		}
	}
}
