/*
 * A spawn list read by id from JSON. Its entries are attached later through SetEntries, and that
 * array is stored and returned unchanged.
 */
using System;
using Core;
using UnityEngine;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class SpawnListDef
	{
		public const string LOG_CATEGORY = "SpawnListDef";

		[SerializeField]
		private SpawnListEntryDef[] spawnListEntries;
		[SerializeField]
		public string ID;

		public SpawnListDef() {}

		public SpawnListDef(JSONObject srcJson)
		{
			ID = JSONUtils.String(srcJson, "spawnlistid", string.Empty);
		}

		public void SetEntries(SpawnListEntryDef[] spawnListEntries)
		{
			this.spawnListEntries = spawnListEntries;
		}
		
		public SpawnListEntryDef[] SpawnListEntries
		{
			get { return spawnListEntries; }
		}
	}
}
