/*
 * Describes a group of missions read from one JSON row: display string ids, icons, a colour and a
 * set type. The mission ids aren't in that row. SetMissions assigns them afterwards, and each
 * mission property resolves them through MissionManager on every access. MissionDefs returns the
 * resolved missions sorted by index, and both the boss and the last mission come from the end of
 * that sorted list.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using Poker.Shared;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class MissionSetDef
	{		
		private const string LOG_CATEGORY = "MissionSetDef";
		
		[SerializeField]
		public string Id;
		[SerializeField]
		public string DependencyId;
		[SerializeField]
		public string OverrideItemImageAssetId;
		[SerializeField] 
		public MissionSetTypes MissionSetType;
		[SerializeField]
		public string SubtitleStringId;
		[SerializeField]
		public string ExtraStringId;
		[SerializeField]
		public string DescriptionStringId;
		[SerializeField]
		public string EventIconAssetKeyId;
		[SerializeField]
		public string SmallEventIconAssetKeyId;
		[SerializeField]
		public string MissionItemHexColor;
		
		[SerializeField]
		private string nameId = "unknown";
		/// <summary>
		/// Null until SetMissions runs; MissionCount and MissionDefs throw before then.
		/// </summary>
		[SerializeField]
		private string[] missionIds;
		
		public enum MissionSetTypes
		{
			Normal,
			SpecialOps,
			SpecialEvent,
			Daily, Campaign,
		}
		
		public MissionSetDef(JSONObject srcJson)
		{
			Id = JSONUtils.GetString(srcJson, "missionsetid", string.Empty);
			DependencyId = JSONUtils.GetString(srcJson, "missionsetdependencyid", string.Empty);
			MissionSetType = JSONUtils.Enum<MissionSetTypes>(srcJson, "type", MissionSetTypes.Normal);
			nameId = JSONUtils.GetString(srcJson, "missionsetnameid", string.Empty);
			OverrideItemImageAssetId = JSONUtils.String(srcJson, "overrideitemimageassetid", null);
			SubtitleStringId = JSONUtils.String(srcJson, "subtitlestringid", string.Empty);
			ExtraStringId = JSONUtils.String(srcJson, "extrastringid", string.Empty);
			DescriptionStringId = JSONUtils.String(srcJson, "descriptionstringid", string.Empty);
			EventIconAssetKeyId = JSONUtils.String(srcJson, "eventiconassetkey", null);
			SmallEventIconAssetKeyId = JSONUtils.String(srcJson, "smalleventiconassetkey", null);
			MissionItemHexColor = JSONUtils.String(srcJson, "missionitemhexcolor", null);
		}
		
		/// <summary>
		/// Keeps the caller's array itself, so later changes to it show through MissionIds.
		/// </summary>
		public void SetMissions(string[] missionIds)
		{
			this.missionIds = missionIds;
		}
		
		public string Name
		{
			get
			{
				return Localization.Get(nameId);
			}
		}
		
		public int MissionCount
		{
			get
			{
				return missionIds.Length;
			}
		}
		
		/// <summary>
		/// Builds a new list on every read. Ids with no known mission are skipped and the rest are
		/// sorted by MissionIndex, so indices 3, 1 and 2 come back as 1, 2, 3.
		/// </summary>
		public List<MissionDef> MissionDefs
		{
			get 
			{ 
				List<MissionDef> missionDefList = new List<MissionDef>();
				foreach(string missionId in missionIds)
				{
					MissionDef missionDef = MissionManager.FindMissionDef(missionId);
					if(missionDef != null)
					{
						missionDefList.Add(missionDef);
					}	
				}
				missionDefList.Sort(MissionDef.Sort);
				return missionDefList;
			}
		}
		
		/// <summary>
		/// Builds MissionDefs twice per read. An empty set makes the index -1, and the read throws.
		/// </summary>
		public string BossEnemyUnitId
		{
			get
			{
				return MissionDefs[MissionDefs.Count - 1].BossEnemyUnitId;
			}
		}

		public MissionDef LastMission
		{
			get{ return MissionDefs[MissionDefs.Count-1]; }
		}
		
		public string[] MissionIds
		{
			get { return missionIds; }
		}
	}
}
