/*
 * Holds one generated wave, built either from a mission wave def with a difficulty range or from a
 * pregenerated wave def. Units are generated once in the constructor, and only the def used to
 * build the wave is non-null.
 */
using System.Collections.Generic;

using Core;

using Poker.Client.GameStates.Battle;

namespace Poker.Shared.DataModel {
	public class BattlefieldWaveVO {
		
        private List<EnemyUnitModel> enemyUnits = null;
        private MissionDef.WaveDef waveDef;
        private MissionDef.PregenWaveDef pregenWaveDef;

        public BattlefieldWaveVO(MissionDef.WaveDef waveDef, RangedAttribute difficultyRange)
        {
            this.waveDef = waveDef;
            enemyUnits = this.waveDef.Wave.GenerateUnits(difficultyRange);
        }

        public BattlefieldWaveVO(MissionDef.PregenWaveDef pregenWaveDef) {
            this.pregenWaveDef = pregenWaveDef;
            enemyUnits = pregenWaveDef.GenerateUnits();
        }
        
        public List<EnemyUnitModel> EnemyUnits { get { return enemyUnits; } }
        public MissionDef.WaveDef WaveDef { get { return waveDef; } }
        public MissionDef.PregenWaveDef PregenWaveDef { get { return pregenWaveDef; } }
	}
}
