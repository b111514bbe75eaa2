/*
 * One reward of a daily reward set: a currency amount or a unit. Value is the text shown with
 * it (the amount, or the unit id for a unit).
 */
using Core;

namespace Poker.Client.DailyRewards
{
	public class RewardItem
	{
		//--- Enums ---
		public enum Types
		{
			Premium,
			Soft,
			PvP,
			Social,
			Unit
		}

		//--- Fields ---
		public readonly Types ItemType;
		public readonly string Value;

		//--- Constructors ---
		public RewardItem(JSONObject itemJson)
		{
			ItemType = JSONUtils.Enum(itemJson, "type", Types.Premium);
			Value = JSONUtils.String(itemJson, "value", string.Empty);
		}
	}
}
