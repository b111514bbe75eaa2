/*
 * Holds one wave type read from JSON: its id, a localization id, an InsertWaveNumber flag that
 * defaults to false, and an effect path. When fxactionpath is absent, the path falls back to a
 * fixed banner path.
 */
using System;
using Core;
using UnityEngine;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class UnitWaveTypeDef
	{
		public const string LOG_CATEGORY = "Unit Wave Type Def";

		[SerializeField]
		public string ID;
		[SerializeField]
		public string LocalizationID;
		[SerializeField]
		public bool InsertWaveNumber;
		[SerializeField]	
		public string FXActionPath;
		
		public UnitWaveTypeDef() {}

		public UnitWaveTypeDef(JSONObject srcJson)
		{
			ID = JSONUtils.String(srcJson, "unitwavetypeid", string.Empty);
			if(ID == null)
			{
				Logger.LogError(LOG_CATEGORY, "Unit Wave Type ID is empty or null!");
			}
			LocalizationID 	= JSONUtils.String(srcJson, "localizationid", string.Empty);
			InsertWaveNumber 	= 	JSONUtils.Boolean(srcJson, "insertwavenumber", false);
			FXActionPath 	=	JSONUtils.String(srcJson, "fxactionpath", "Battle/FXActions/WaveAnnounceBanner/WaveAnnounceBanner");
		}
	}
}
