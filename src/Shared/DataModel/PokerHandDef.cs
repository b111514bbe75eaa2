/*
 * Describes one poker hand type: its rank, multipliers, coin and commander payouts, and effect
 * action, loaded from JSON by Deserialize. Most fields are read as strings and parsed with
 * TryParse, so a malformed value becomes 0 or false rather than the default given for a missing
 * key. Deserialize returns null and logs the exception if any read throws, so callers must handle
 * a null result.
 */
using System;
using Core;

namespace Poker.Shared.DataModel
{
	public class PokerHandDef
	{
		public string Name;
		public string TestId;
		public int Rank;
		public string FriendlyStringId;
		public float Multiplier;
		public bool Active;
		public float BetMultiplier = 1.0f;
		public int CoinPayout;
		public int CommanderPoints;
		public StringList FriendlyStringReplacements;
		public string HandFxAction;

		public PokerHandDef()
		{

		}

		public static PokerHandDef Deserialize(JSONObject data)
		{
			try
			{
				var model = new PokerHandDef();
				model.Name = JSONUtils.GetString(data, "name", string.Empty);
				model.TestId = JSONUtils.GetString(data, "testid", string.Empty);
				// TryParse writes 0 on failure, so the default of 100 applies only when the key is
				// missing, not when its value is malformed.
				int.TryParse(JSONUtils.GetString(data, "rank", "100"), out model.Rank);
				model.FriendlyStringId = JSONUtils.GetString(data, "friendlystringid", string.Empty);
				float.TryParse(JSONUtils.GetString(data, "multiplier", "0.0"), out model.Multiplier);
				bool.TryParse(JSONUtils.GetString(data, "active", "false"), out model.Active);
				// Read directly as a float, defaulting to 1.0 when absent, which matches the
				// field's 1.0 initializer.
				model.BetMultiplier = JSONUtils.Float(data, "betmultiplier", 1.0f);
				int.TryParse(JSONUtils.GetString(data, "coinpayout", "0"), out model.CoinPayout);
				int.TryParse(JSONUtils.GetString(data, "commanderpoints", "0"), out model.CommanderPoints);
				model.HandFxAction = JSONUtils.String(data, "handfxaction", string.Empty);

				return model;
			}
			catch (System.Exception e)
			{
				Logger.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Debug text only; BetMultiplier and HandFxAction are not included.
		/// </summary>
		public override string ToString ()
		{
			string str = "[PokerHandModel] { ";
			str += "Name:" + Name + ",";
			str += "TestId:" + TestId + ",";
			str += "Rank:" + Rank + ",";
			str += "FriendlyStringId:" + FriendlyStringId + ",";
			str += "Multiplier:" + Multiplier + ",";
			str += "Active:" + Active + ",";
			str += "CoinPayout:" + CoinPayout + ",";
			str += "CommanderPointsPayout:" + CommanderPoints + " }";
			return str;
		}
	}
}
