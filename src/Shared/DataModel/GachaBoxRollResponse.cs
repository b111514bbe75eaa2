/*
 * The server's answer to a gacha box draw: whether it succeeded (return code 0), the unit drawn
 * and its level, and the currency and amount the draw cost.
 *
 * JSON: {"ret": 0, "unitId": "...", "unitLevel": 3, "currencyType": "Premium", "cost": 50}
 */
using Core;

namespace Poker.Shared.DataModel
{
	public class GachaBoxRollResponse
	{
		public readonly int ReturnCode;
		public readonly string AddedUnitId;
		public readonly int AddedUnitLevel;
		public readonly PlayerModel.CurrencyTypes CurrencyTypeConsumed;
		public readonly int GachaBoxCost;

		public GachaBoxRollResponse(JSONObject json)
		{
			ReturnCode = JSONUtils.Integer(json, "ret", -1);
			AddedUnitId = JSONUtils.String(json, "unitId", string.Empty);
			AddedUnitLevel = JSONUtils.Integer(json, "unitLevel", 1);
			CurrencyTypeConsumed = EnumUtils.StringToEnum<PlayerModel.CurrencyTypes>(JSONUtils.String(json, "currencyType", string.Empty), PlayerModel.CurrencyTypes.Premium);
			GachaBoxCost = JSONUtils.Integer(json, "cost", 0);
		}

		public bool WasRollSuccessful
		{
			get { return ReturnCode == 0 && !string.IsNullOrEmpty(AddedUnitId); }
		}
	}
}
