/*
 * The server's answer to a gacha box reset: its return code ("0" is success) and the player's
 * balance of the reset currency after paying for it.
 *
 * JSON: {"ret": "0", "newBalance": 400}
 */
using Core;

namespace Poker.Shared.DataModel
{
	public class GachaBoxResetResponse
	{
		public readonly string RetCode;
		public readonly int NewBalance;

		public GachaBoxResetResponse(JSONObject json)
		{
			RetCode = JSONUtils.String(json, "ret", string.Empty);
			NewBalance = JSONUtils.Integer(json, "newBalance", 0);
		}
	}
}
