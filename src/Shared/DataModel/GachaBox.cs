/*
 * A gacha box as the server reports it: a fixed set of units that are drawn one at a time until
 * none is left, and that can be refilled (reset) for a price when the box allows it.
 *
 * JSON: {"id": "...", "titleId": "...", "narrativeId": "...", "imageAssetKey": "...",
 *        "canReset": true, "resetCost": 100, "resetCurrency": "Premium",
 *        "items": [{"itemId": "...", "quantity": 2, "claimedCount": 0, "minLevel": 1, "maxLevel": 5}]}
 */
using System.Collections.Generic;
using Core;

namespace Poker.Shared.DataModel
{
	public class GachaBox
	{
		public readonly string Id;
		public readonly string TitleId;
		public readonly string NarrativeId;
		public readonly string ImageAssetKey;
		public readonly bool CanReset;
		public readonly int ResetCost;
		public readonly PlayerModel.CurrencyTypes ResetCurrency;
		public readonly List<GachaBoxItem> Items = new List<GachaBoxItem>();

		public GachaBox(JSONObject json)
		{
			Id = JSONUtils.String(json, "id", string.Empty);
			TitleId = JSONUtils.String(json, "titleId", string.Empty);
			NarrativeId = JSONUtils.String(json, "narrativeId", string.Empty);
			ImageAssetKey = JSONUtils.String(json, "imageAssetKey", string.Empty);
			CanReset = JSONUtils.Boolean(json, "canReset", false);
			ResetCost = JSONUtils.Integer(json, "resetCost", 0);
			ResetCurrency = EnumUtils.StringToEnum<PlayerModel.CurrencyTypes>(JSONUtils.String(json, "resetCurrency", string.Empty), PlayerModel.CurrencyTypes.Premium);

			JSONObject itemsJson = json["items"];
			if (itemsJson != null && itemsJson.list != null)
			{
				foreach (JSONObject itemJson in itemsJson.list)
				{
					Items.Add(new GachaBoxItem(itemJson));
				}
			}
		}

		/// <summary>
		/// Returns null when the box holds no such unit.
		/// </summary>
		public GachaBoxItem FindGachaBoxItem(string itemId)
		{
			return Items.Find(item => item.ItemId == itemId);
		}

		/// <summary>
		/// The box is full again: nothing has been drawn from it.
		/// </summary>
		public void Reset(GachaBoxResetResponse resetResponse)
		{
			foreach (GachaBoxItem item in Items)
			{
				item.ClaimedCount = 0;
				item.NewlyClaimed = false;
			}
		}

		public bool AllItemsClaimed()
		{
			return Items.TrueForAll(item => item.AllItemsClaimed);
		}

		public int GetTotalItemCount()
		{
			int total = 0;
			foreach (GachaBoxItem item in Items)
			{
				total += item.Quantity;
			}
			return total;
		}

		public int GetUnclaimedItemCount()
		{
			return GetTotalItemCount() - ClaimedCount;
		}

		/// <summary>
		/// Copies drawn from the box so far; the draw price rises with it.
		/// </summary>
		public int ClaimedCount
		{
			get
			{
				int claimed = 0;
				foreach (GachaBoxItem item in Items)
				{
					claimed += item.ClaimedCount;
				}
				return claimed;
			}
		}
	}
}
