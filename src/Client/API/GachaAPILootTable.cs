/*
 * Holds a weighted loot table of player units built from a JSON array, where each entry has a unit
 * id, a weight and a level range. Roll picks one entry with probability in proportion to its
 * weight. A fixed seed can be passed to make the pick repeatable.
 */
using UnityEngine; 
using System;
using System.Collections.Generic;

using Poker.Shared.Managers;
using Poker.Shared.DataModel;

using Core;

namespace Poker.Client.API
{
	public class GachaAPILootTable
	{
		public class GachaAPILootTableEntry
		{
			public readonly string PlayerUnitId;
			public readonly float Weight;
			public readonly RangedAttribute LevelRange;

			public GachaAPILootTableEntry (JSONObject jsonData)
			{
				PlayerUnitId = JSONUtils.String (jsonData, "playerunitid");
				Weight = JSONUtils.Float (jsonData, "weight");
				LevelRange = new RangedAttribute ("LevelRange : " + PlayerUnitId, JSONUtils.Integer (jsonData, "minlevel"), JSONUtils.Integer (jsonData, "maxlevel"));
			}

			public override string ToString ()
			{
				string resultString = "\n[GachaAPILootTableEntry]";
				resultString += "\nPlayer Unit Id: " + PlayerUnitId;
				resultString += "\nWeight: " + Weight;
				resultString += "\nLevel Range: " + LevelRange.ToString() + "\n";
				return resultString;
			}
		}

		public List<GachaAPILootTableEntry> entries = new List<GachaAPILootTableEntry>();
		/// <summary>
		/// Sum of all entry weights, built once in the constructor; it is the upper bound of every
		/// roll.
		/// </summary>
		private float totalWeight = 0;

		public GachaAPILootTable (JSONObject jsonData)
		{
			foreach (JSONObject o in jsonData.list)
			{
				GachaAPILootTableEntry entry = new GachaAPILootTableEntry(o);
				totalWeight += entry.Weight;

				entries.Add(entry);
			}
		}

		public GachaAPILootTableEntry Roll(int? seed = null)
		{
			// The global Unity random state is saved first because a seeded roll reseeds it.
			int saveSeed = UnityEngine.Random.seed;
			if (seed != null)
			{
				UnityEngine.Random.seed = (int)seed.Value;
			}

			float roll = UnityEngine.Random.Range(0f, totalWeight);
			if (seed != null)
			{
				UnityEngine.Random.seed = saveSeed; // Restore the random seed afterwards so it doesn't effect other things
			}

			float currentWeightSum = 0;

			foreach (GachaAPILootTableEntry entry in entries)
			{
				// Each entry owns the open interval from the running sum to the sum plus its
				// weight: with weights 2, 3 and 5, a roll of 4.2 passes the first entry, then
				// falls between 2 and 5 and returns the second.
				if (roll > currentWeightSum && roll < (currentWeightSum + entry.Weight))
				{
					return entry;
				}

				currentWeightSum += entry.Weight;
			}

			// A roll that matches no interval returns the first entry; with no entries this index
			// throws.
			return entries[0];
		}

		override public string ToString()
		{
			string resultString = "\n[GachaAPILootTable]";
			foreach (GachaAPILootTableEntry entry in entries)
			{
				resultString += entry.ToString();
			}

			return resultString;
		}
	}
	
}
