/*
 * Loads unit promotion requirements from a JSON text asset into two static lookups: one from a
 * target unit id to its promotion definition, and a reverse index from each material unit id to
 * the ids of the definitions that use it. Init clears both maps through Dispose before parsing, so
 * a second call replaces the data instead of merging it. The queries only read these maps and
 * return null or false for unknown ids.
 */
using System;
using System.Collections.Generic;
using Poker.Shared.DataModel;
using Core;

namespace Poker.Shared.Managers
{
	public static class FieldPromotionManager
	{
		private const string LOG_CATEGORY = "Field Promotion Manager";

		// Key = Target Unit's ID, Value = Definition (of Target Unit)
		static Dictionary<string, FieldPromotionDef> fieldPromotionDefMap = new Dictionary<string, FieldPromotionDef>();
		// Key = Material Unit's ID, Value = List of Definition IDs that it appears in
		static Dictionary<string, StringList> materialIdToDefMap = new Dictionary<string, StringList>();

		public static void Init(UnityEngine.Object data)
		{
			Dispose();
			UnityEngine.TextAsset jsonText = data as UnityEngine.TextAsset;
			if (jsonText == null)
			{
				Core.Logger.LogError(LOG_CATEGORY, "Unable to locate Field Promotion Data JSON");
				return;
			}

			JSONObject json = new JSONObject(jsonText.text);
			if (json == null)
			{
				Core.Logger.LogError(LOG_CATEGORY, "Field Promotion Data JSON data is null");
				return;
			}

			JSONObject requirements = json["Requirements"];
			foreach (JSONObject requirement in requirements.list)
			{
				string targetUnitId = Core.JSONUtils.String(requirement, "promotiontargetunitid", string.Empty);
				// A repeated target id keeps the first definition. The check runs before material
				// tracking, so a skipped entry leaves no material references behind.
				if (fieldPromotionDefMap.ContainsKey(targetUnitId))
				{
					Core.Logger.LogError(LOG_CATEGORY, "Map already contains unit with the id: " + targetUnitId);
					continue;
				}

				FieldPromotionDef fieldPromotionDef = new FieldPromotionDef(requirement);
				foreach (string materialDefId in fieldPromotionDef.MaterialList)
				{
					TrackPromotionMaterial(materialDefId, fieldPromotionDef.ID);
				}
				fieldPromotionDefMap.Add(targetUnitId, fieldPromotionDef);
			}
		}

		/// <summary>
		/// Appends to the list when the material is already known, so a material used by two
		/// promotions maps to both definition ids.
		/// </summary>
		private static void TrackPromotionMaterial(string materialId, string promotionDefId)
		{
			StringList updatedList;
			if (materialIdToDefMap.TryGetValue(materialId, out updatedList))
			{
				updatedList.Add(promotionDefId);
			}
			else
			{
				materialIdToDefMap.Add(materialId, new StringList { promotionDefId });
			}
		}

		/// <summary> return true if unit is a material. </summary>
		public static	bool	IsPromotionMaterial(string unitId)
		{
			return materialIdToDefMap.ContainsKey(unitId);
		}

		public static void Dispose()
		{
			fieldPromotionDefMap.Clear();
			materialIdToDefMap.Clear();
		}

		public static FieldPromotionDef GetFieldPromotionDef(string targetUnitID)
		{
			// A missing target logs a warning and yields null, so callers must null-check the
			// result.
			if (!fieldPromotionDefMap.ContainsKey(targetUnitID))
			{
				Core.Logger.LogWarning(LOG_CATEGORY, "Unit with id: " + targetUnitID + " does not exist in the map.");
				return null;
			}
			return fieldPromotionDefMap[targetUnitID];
		}
	}
}
