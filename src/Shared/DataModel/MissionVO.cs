/*
 * Turns a MissionDef into the concrete waves for one play of it. Pregenerated waves are wrapped
 * one for one; otherwise GenerateWaves picks one option per wave set by weight, so two MissionVOs
 * of the same mission can hold different waves.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Core;
using Poker.Shared;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	public class MissionVO
	{
		private MissionDef missionDef;
		private List<BattlefieldWaveVO> waves;
		
		public MissionVO(MissionDef missionDef)
		{
			this.missionDef = missionDef;
		
			waves = new List<BattlefieldWaveVO>();
			//If there's a set of pregen waves, we're bypassing the traditional wave selection. Use those instead.
			if(missionDef.HasPregenWaves)
			{
				foreach(MissionDef.PregenWaveDef pregenWaveDef in missionDef.PregenWaves)
				{
					waves.Add(new BattlefieldWaveVO(pregenWaveDef));
				}				
			}	
			//Se we need waves.
			else
			{
				List<MissionDef.WaveDef> generatedWaves = missionDef.GenerateWaves();
				foreach(MissionDef.WaveDef generatedWaveDef in generatedWaves)
				{
					// Every generated wave receives the mission's difficulty range; pregenerated
					// waves get none.
					waves.Add(new BattlefieldWaveVO(generatedWaveDef, missionDef.DifficultyRange));
				}				
			}
		}
		
		public MissionDef MissionDef
		{
			get{ return missionDef; }
		}
		
		public List<BattlefieldWaveVO> Waves
		{
			get { return waves; }
		}
	}
	
	/// <summary>
	/// The constructor reads nothing from srcJson, so both fields stay null.
	/// </summary>
	public class PvPMissionDef
	{
		public readonly string EnvironmentId;
		public readonly string SkyboxAsset;

		public PvPMissionDef(JSONObject srcJson)
		{
			
		}
		
		public class PvPWaveDef
		{			
			public PvPWaveDef()
			{
			
			}
		}
	}
}
