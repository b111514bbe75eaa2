/*
 * Reads a boost definition from JSON and works out what each successive use costs. BoostHistory
 * pairs a definition with a use counter, so passing BoostHistory.UseCount into GetCost steps
 * through the Costs list as MarkUsed is called.
 */
using System;
using Poker.Shared.Managers;


namespace Poker.Shared.DataModel
{
	public class BoostDef
	{
		public readonly string Id;
		public readonly string Category;
		public readonly string NameStringId;
		public readonly bool Available;
		public readonly int Order;
		public readonly IntegerList Costs = new IntegerList();
		public readonly int Uses;
		public readonly bool IsCancelable;
		public readonly string CancelDialogStringId;

		public BoostDef(JSONObject jsonObject)
		{
			this.Id = Core.JSONUtils.GetString (jsonObject, "id", string.Empty);
			this.Category = Core.JSONUtils.GetString (jsonObject, "category", string.Empty);
			this.NameStringId = Core.JSONUtils.GetString (jsonObject, "namestringid", string.Empty);
			this.Available = Core.JSONUtils.Boolean (jsonObject, "available", false);
			this.Order = Core.JSONUtils.Integer (jsonObject, "order", 0);

			// The cost is a comma-separated list such as "10,20,40", with one price per use.
			// Tokens that fail int.TryParse, including empty ones, are dropped, so "10,,x,40"
			// yields [10, 40].
			string costString = Core.JSONUtils.String (jsonObject, "cost", string.Empty);
			foreach (string costElem in costString.Split(','))
			{
				int intValue;

				// if failed to parse, just ignore it and keep going
				if (int.TryParse(costElem, out intValue))
				{
					Costs.Add(intValue);
				}
			}

			Uses = Core.JSONUtils.Integer (jsonObject, "uses", 0);

			IsCancelable = Core.JSONUtils.Boolean (jsonObject, "iscancelable", false);
			CancelDialogStringId = Core.JSONUtils.String (jsonObject, "canceldialogstringid", string.Empty);
		}

		/// <summary>
		/// Clamps the index into Costs: a negative count uses the first price and a count past the
		/// end repeats the last one. With costs [10, 20, 40], use counts 0, 1, 2 and 5 return 10,
		/// 20, 40 and 40. Costs must hold at least one value.
		/// </summary>
		public int GetCost(int useCount)
		{			
			if (useCount < 0)
			{
				return Costs[0];
			}
			else if (useCount >= Costs.Count)
			{
				return Costs[Costs.Count - 1];
			}
			else
			{
				return Costs[useCount];
			}
		}

		public override string ToString ()
		{
			return string.Format ("BoostDef : " + this.Id + " (costs:" + Storage.SerializeToString(this.Costs) + ")");
		}

	}

	public class BoostHistory
	{
		public readonly BoostDef BoostDef;

		/// <summary>
		/// Starts at zero and only grows through MarkUsed.
		/// </summary>
		private int useCount;
		
		public BoostHistory(BoostDef boostDef)
		{
			this.BoostDef = boostDef;
		}

		public void MarkUsed()
		{
			useCount++;
		}
		
		public int UseCount {
			get { return useCount; }
		}
	}

}
