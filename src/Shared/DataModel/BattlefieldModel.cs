/*
 * Tracks a mission's battle: which wave is active, the enemies in it, and which enemy is targeted.
 * Waves come prebuilt from the mission value object. DeployNextWave advances the index from -1 and
 * points enemyUnits at that wave's own list, so removals by ProcessDeadUnit also shrink the wave's
 * list. HasMoreWaves, DeployNextWave and WaveDestroyed together step through the waves, while
 * targeting and attack counters act only on the current wave's units.
 */
using System;
using System.Collections.Generic;

using Core;

using Poker.Shared;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel {

	public class BattlefieldModel {
		
		public const string LOG_CATEGORY = "Battlefield Model";

		private MissionVO missionVO;
		private EnemyUnitModel targetEnemyUnitModel;		
		/// <summary>
		/// -1 means no wave has been deployed yet; the first DeployNextWave makes it 0.
		/// </summary>
		private int currentUnitWave = -1;
		private bool chipsDroppedThisWave;
        private List<EnemyUnitModel> enemyUnits = new List<EnemyUnitModel>();
		
		public BattlefieldModel( MissionVO missionVO ) {
			this.missionVO = missionVO;
		}

		public void Init() {
            Logger.Log( LOG_CATEGORY, "Initializing battlefield model" );			
			Logger.Log( LOG_CATEGORY, "Battlefield model initialization complete" );
		}
                
        /// <summary>
        /// True while a later wave exists. With 3 waves, index -1, 0 and 1 give true, and 2 gives
        /// false.
        /// </summary>
        public bool HasMoreWaves()
        {
            Logger.Log("Wave Count : " + missionVO.Waves.Count  + " current " + currentUnitWave );
            return currentUnitWave < missionVO.Waves.Count - 1;
        }
        
        /// <summary>
        /// Clears the chip flag, then advances. Past the last wave the index still grows, but
        /// enemyUnits keeps the previous wave's list.
        /// </summary>
        public void DeployNextWave() {
			
			chipsDroppedThisWave = false;
			
			currentUnitWave++;

			if ( currentUnitWave >= missionVO.Waves.Count ) {
				return;	
			}

            // Shares the wave's list rather than copying it, so removals here show in the wave
            // object and in AllEnemyUnits.
            enemyUnits = missionVO.Waves[currentUnitWave].EnemyUnits;
		}

		/// <summary>
		/// Units that are not dead stay in the list.
		/// </summary>
		public void ProcessDeadUnit( EnemyUnitModel enemyUnitModel ) {
			if ( enemyUnitModel.IsDead ) {
                EnemyUnits.Remove(enemyUnitModel);
			}
		}
    
		/**
		 * Gets "count" random enemy unit models as targets. 
		 */
		public List<EnemyUnitModel> GetTargets( int count ) {

			// Returns up to count enemies: the current target first, then living enemies in random
			// order, skipping the primary so it is not added twice. The result is empty only when
			// the wave has no units at all.
			List<EnemyUnitModel> targetList = new List<EnemyUnitModel>();
			
			// Get the primary target and add it to the target list
			EnemyUnitModel primaryTargetEnemyUnitModel = this.GetTarget();
			if(primaryTargetEnemyUnitModel != null)
			{
				targetList.Add(primaryTargetEnemyUnitModel);

				if(count == 1)
				{
					// We're done if count = 1
					return targetList;
				} 
			}
			
			List<EnemyUnitModel> livingEnemyList = this.GetLivingEnemies();
			// Orders the list by a random coin flip per comparison, so the extra targets vary
			// between calls.
			livingEnemyList.Sort(RandomEnemySort);	
			
			while(targetList.Count < count && livingEnemyList.Count > 0)
			{
				EnemyUnitModel nextEnemyUnitModel = livingEnemyList[0];
				livingEnemyList.RemoveAt(0);

				if(nextEnemyUnitModel == primaryTargetEnemyUnitModel)
				{
					continue;
				} 

				targetList.Add(nextEnemyUnitModel);
			}
									
			return targetList;
		}

		/// <summary>
		/// Ignores both arguments; it serves only as a randomizing sort comparer.
		/// </summary>
		static public int RandomEnemySort(EnemyUnitModel a, EnemyUnitModel b)
		{
			return ( UnityEngine.Random.value < 0.5f ? -1 : 1 ); 
		}
	
		/// <summary>
		/// Keeps the chosen target while it lives. Otherwise it picks a random one without storing
		/// it, so the next call may pick a different enemy.
		/// </summary>
		public EnemyUnitModel GetTarget()
		{
			if(targetEnemyUnitModel != null && ! targetEnemyUnitModel.IsDead)
			{
				return targetEnemyUnitModel;
			}
			
			return GetRandomTarget();
		}
		
        /// <summary>
        /// Returns null when the wave has no units. It prefers living units and falls back to dead
        /// ones only when all are dead.
        /// </summary>
        public EnemyUnitModel GetRandomTarget() {
            if (EnemyUnits.Count == 0)
			{
				return null;
			}

            List<EnemyUnitModel> livingEnemies = GetLivingEnemies();

			// If none are found, get dead ones.
			if(livingEnemies.Count == 0)
			{
                livingEnemies = EnemyUnits;
			}
			
            // Random.Range with ints excludes the maximum, so the index stays within the list.
            EnemyUnitModel enemyUnit = livingEnemies[UnityEngine.Random.Range(0, livingEnemies.Count)];

			return enemyUnit;
        }

		private List<EnemyUnitModel> GetLivingEnemies() {
			
			List<EnemyUnitModel> livingEnemies = new List<EnemyUnitModel>();
			
            foreach (EnemyUnitModel enemyUnit in EnemyUnits)
			{
				if(! enemyUnit.IsDead)
				{
					livingEnemies.Add( enemyUnit );	
				}
			}
			
			return livingEnemies;
		}
		
		/// <summary>
		/// Applies to every unit in the current wave, dead ones included.
		/// </summary>
		public void DecrementEnemyAttackCounters()
		{
            foreach (EnemyUnitModel enemyUnitModel in enemyUnits)
 			{
                enemyUnitModel.VO.CurrentAttackCounter--;
            }
		}
		
		public void ConditionallyResetEnemyAttackCounters()
		{
			foreach(EnemyUnitModel enemyUnitModel in enemyUnits)
			{
                enemyUnitModel.VO.ConditionallyResetAttackCounter();
            }
		}

		/// <summary>
		/// Searches only the current wave, by unique id; returns null when the id is absent.
		/// </summary>
		public EnemyUnitModel FindEnemyUnit( int enemyUnitId ) {
            foreach (EnemyUnitModel enemyUnitModel in enemyUnits)
			{
				if( enemyUnitModel.VO.UniqueID == enemyUnitId ) {
					return enemyUnitModel;
				}
			}
			
			return null;
		}
        
        /// <summary>
        /// True only once every unit has been removed, which ProcessDeadUnit does for dead units;
        /// dead units still in the list keep it false.
        /// </summary>
        public bool WaveDestroyed { get { return enemyUnits.Count == 0 ? true : false; } }
		  
		public List<EnemyUnitModel>  EnemyUnits { get { return enemyUnits; } } 
		public int CurrentWaveIndex { get { return currentUnitWave; } }
		public int WaveCount { get { return missionVO.Waves.Count; } }
        /// <summary>
        /// Indexes past the last wave log an error and return null. A wave built from a
        /// pregenerated def has no WaveDef, so this can also return null for a valid index.
        /// </summary>
        public MissionDef.WaveDef GetWave(int index)
        {
            if(index >= missionVO.Waves.Count)
            {
                Logger.LogError(LOG_CATEGORY, "Out of range request for wave (" + index + ")");
                return null;
            }
            return missionVO.Waves[index].WaveDef;
        }

        /// <summary>
        /// Mirrors GetWave and returns null for waves built from a random-wave def.
        /// </summary>
        public MissionDef.PregenWaveDef GetPregenWave(int index)
        {
            if (index >= missionVO.Waves.Count) {
                Logger.LogError(LOG_CATEGORY, "Out of range request for wave (" + index + ")");
                return null;
            }
            return missionVO.Waves[index].PregenWaveDef;
        }

		public List<BattlefieldWaveVO> Waves{ get{ return missionVO.Waves; } }
		
		public EnemyUnitModel FindEnemyUnitModel(SkillModel skillModel)
		{
            foreach (EnemyUnitModel enemyUnitModel in enemyUnits)
			{
				if(enemyUnitModel.SkillModel == skillModel)
				{
					return enemyUnitModel;
				}
			}

			return null;	
		}
		
		/// <summary>
		/// Counts only living units in the current wave, unlike EnemyUnits.Count, which also counts
		/// dead units not yet removed.
		/// </summary>
		public int RemainingEnemyCount
		{
			get {
				int count = 0;

                foreach (EnemyUnitModel enemyUnitModel in this.enemyUnits)
				{
					if(! enemyUnitModel.IsDead)
					{
						count++;
					}
				}
				
				return count;
			}
		}

		public MissionDef MissionDef { get { return missionVO.MissionDef; } }
		
		public EnemyUnitModel TargetEnemyUnitModel{
			get { return targetEnemyUnitModel; }
			set { targetEnemyUnitModel = value; }
		}
		
        /// <summary>
        /// Builds a new list that joins every wave's current unit list, so units already removed by
        /// ProcessDeadUnit are missing.
        /// </summary>
        public List<EnemyUnitModel> AllEnemyUnits
        {
            get {
                List<EnemyUnitModel> allEnemyUnits = new List<EnemyUnitModel>();
                foreach (BattlefieldWaveVO wave in missionVO.Waves)
                {
                    allEnemyUnits.AddRange(wave.EnemyUnits);
                }
                return allEnemyUnits;
            }
		}
        /// <summary>
        /// Reset to false by DeployNextWave at each new wave.
        /// </summary>
        public bool ChipsDroppedThisWave { get { return chipsDroppedThisWave; } set { chipsDroppedThisWave = value;    } }

	}
}
