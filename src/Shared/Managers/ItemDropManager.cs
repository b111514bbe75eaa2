/*
 * Indexes item drop definitions two ways, by dropped item id and by location id, so callers can
 * ask both where an item drops and what drops at a location. Init accepts a JSON text asset or a
 * ready manifest and groups the manifest's defs into temporary lists. It then turns each group
 * into an array, so every def appears once in each map, and it logs load time and heap growth. The
 * two Find methods filter a group by an optional type and always return a new array, which is
 * empty rather than null when nothing matches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Poker.Shared.DataModel;
using Core;

namespace Poker.Shared.Managers
{
	public class ItemDropManager
	{
		public  const string LOG_CATEGORY = "Item Drop Manager";

		// Key = item id, value = array of item drop def objects, sorted by priority
		static Dictionary<string, ItemDropDef[]> itemDropDefMap_ByItemId;
		static Dictionary<string, ItemDropDef[]> itemDropDefMap_ByLocationId;

		private static ItemDropManifest itemDropManifest = null;
		public static void Init(UnityEngine.Object data)
		{
			Dispose();
			Core.TimerUtils.Mark("Loading Item Drop Data");

			// The heap size before loading, compared with the size after loading to log how much
			// the maps allocated.
			uint size = UnityEngine.Profiler.GetMonoUsedSize();


			// Support both manifests and JSON files.
			TextAsset jsonText = data as TextAsset;
			// A text asset is wrapped in a new manifest instance, so both kinds of input go
			// through ItemDropDefs below.
			if (jsonText != null)
			{
				JSONObject jsonObject = new JSONObject(jsonText.text);
				itemDropManifest = ScriptableObject.CreateInstance<ItemDropManifest>();
				itemDropManifest.Init( new List<JSONObject>{ jsonObject } );
			}
			else
			{
				// Assume this is a manifest
				itemDropManifest = data as ItemDropManifest;
			}



			// initialize our dictionaries
			itemDropDefMap_ByItemId = new Dictionary<string, ItemDropDef[]>();
			itemDropDefMap_ByLocationId = new Dictionary<string, ItemDropDef[]>();

			// temporary lists to add drop defs to prior to Array conversion
			Dictionary<string, List<ItemDropDef>> dropListByItemId = new Dictionary<string, List<ItemDropDef>>();
			Dictionary<string, List<ItemDropDef>> dropListByLocationId = new Dictionary<string, List<ItemDropDef>>();

			// build temporary lists
			for (int i = 0; i < itemDropManifest.ItemDropDefs.Length; ++i)
			{
				// Defs are appended as they are read, so each group keeps the order of the
				// manifest.
				ItemDropDef itemDropDef = itemDropManifest.ItemDropDefs[i];

				// itemDropDef to by itemId lists
				if (!dropListByItemId.ContainsKey(itemDropDef.ItemDropId))
				{
					dropListByItemId.Add(itemDropDef.ItemDropId, new List<ItemDropDef>());
				}
				dropListByItemId[itemDropDef.ItemDropId].Add(itemDropDef);

				// itemDropDef to by locationId lists
				if (!dropListByLocationId.ContainsKey(itemDropDef.LocationId))
				{
					dropListByLocationId.Add(itemDropDef.LocationId, new List<ItemDropDef>());
				}
				dropListByLocationId[itemDropDef.LocationId].Add(itemDropDef);

				Core.Logger.Log(LOG_CATEGORY, "Loaded item drop: " + itemDropDef.ToString());
			}

			// convert temporary lists to array map
			foreach (string itemId in dropListByItemId.Keys)
			{
				itemDropDefMap_ByItemId.Add(itemId, dropListByItemId[itemId].ToArray());
			}

			// convert temporary lists to array map
			foreach (string locationId in dropListByLocationId.Keys)
			{
				itemDropDefMap_ByLocationId.Add(locationId, dropListByLocationId[locationId].ToArray());
			}

			// clear temporary lists
			dropListByItemId.Clear();
			dropListByLocationId.Clear();

			Core.TimerUtils.Record(string.Empty);

			Core.Logger.Log("Alloc'ed : " + (UnityEngine.Profiler.GetMonoUsedSize() - size));
		}

		/// <summary>
		/// Both maps stay null until the first Init, so they are null-checked. The manifest
		/// reference is also dropped.
		/// </summary>
		public static void Dispose()
		{
			if (itemDropDefMap_ByItemId != null)
			{
				itemDropDefMap_ByItemId.Clear();
			}
			if (itemDropDefMap_ByLocationId != null)
			{
				itemDropDefMap_ByLocationId.Clear();
			}
			itemDropManifest = null;
		}

		/// <summary>
		/// Unknown ids and empty groups log an error and return an empty array. None returns every
		/// def for the item; any other value keeps only the defs of that drop type.
		/// </summary>
		public static ItemDropDef[] FindItemDropDefs_ByItemId(string itemId, ItemDropDef.ItemDropTypeEnum restrictItemType = ItemDropDef.ItemDropTypeEnum.None)
		{
			ItemDropDef[] retVal = null;
			ItemDropDef[] drops = null;

			// find array of item drops per item id
			if (!itemDropDefMap_ByItemId.TryGetValue(itemId, out drops)){
				Core.Logger.LogError(LOG_CATEGORY, "Could not find ItemDropDef array for id: " + itemId);
				retVal = new ItemDropDef[0];
			}
			// if we found the list and it is not empty
			else if (drops.Length > 0) {
				List<ItemDropDef> dropList = new List<ItemDropDef>();

				for (int i = 0; i < drops.Length; ++i)
				{
					if (restrictItemType != ItemDropDef.ItemDropTypeEnum.None)
					{
						// if must fit criteria
						if (drops[i].ItemDropType == restrictItemType) {
							dropList.Add(drops[i]);
						}
					}
					else
					{
						dropList.Add(drops[i]);
					}
				}

				// A new array is built on every call, so callers can change it without affecting
				// the cached group.
				retVal = dropList.ToArray();
				dropList.Clear();

			} else {
				Core.Logger.LogError(LOG_CATEGORY, "ItemDropDef array was empty for id: " + itemId);
				retVal = new ItemDropDef[0];
			}

			return retVal;
		}

		/// <summary>
		/// Works like FindItemDropDefs_ByItemId, but filters on the location type instead of the
		/// drop type.
		/// </summary>
		public static ItemDropDef[] FindItemDropDefs_ByLocationId(string locationId, ItemDropDef.LocationTypeEnum restrictLocationType = ItemDropDef.LocationTypeEnum.None)
		{
			ItemDropDef[] retVal = null;
			ItemDropDef[] drops = null;

			// find array of item drops per location id
			if (!itemDropDefMap_ByLocationId.TryGetValue(locationId, out drops)){
				Core.Logger.LogError(LOG_CATEGORY, "Could not find ItemDropDef array for id: " + locationId);
				retVal = new ItemDropDef[0];
			}
			// if we found the list and it is not empty
			else if (drops.Length > 0) {
				List<ItemDropDef> dropList = new List<ItemDropDef>();

				for (int i = 0; i < drops.Length; ++i)
				{
					if (restrictLocationType != ItemDropDef.LocationTypeEnum.None)
					{
						// if must fit criteria
						if (drops[i].LocationType == restrictLocationType) {
							dropList.Add(drops[i]);
						}
					}
					else
					{
						dropList.Add(drops[i]);
					}
				}

				retVal = dropList.ToArray();
				dropList.Clear();

			} else {
				Core.Logger.LogError(LOG_CATEGORY, "ItemDropDef array was empty for id: " + locationId);
				retVal = new ItemDropDef[0];
			}

			return retVal;
		}
	}
}
