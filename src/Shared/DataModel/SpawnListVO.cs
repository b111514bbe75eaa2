/*
 * Pairs a spawn list with the sum of its entry weights. The sum is computed once at construction,
 * so the entries must be set before then, and entries changed later aren't counted.
 */
using System;
using Core;
using UnityEngine;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class SpawnListVO
	{
		[SerializeField]
		private SpawnListDef spawnListDef;
		[SerializeField]
		private float totalWeight;

		public SpawnListVO() {}

		public SpawnListVO(SpawnListDef spawnListDef)
		{
			this.spawnListDef = spawnListDef;
			this.totalWeight = 0.0f;
			foreach(SpawnListEntryDef entryDef in spawnListDef.SpawnListEntries)
			{
				totalWeight += entryDef.Weight;
			}
		}
		
		public SpawnListDef SpawnListDef
		{
			get{ return spawnListDef; }
		}
		
		public float TotalWeight
		{
			get{ return totalWeight; }
		}
	}
}
