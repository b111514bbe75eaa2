/*
 * Grants a purchased currency bundle straight to the local PlayerModel, with no store transaction,
 * and then saves the player. The stored success callback fires only after the save completes, and
 * both stored callbacks are then cleared.
 */
using Core;
using Poker.Shared.Managers;
using Poker.Shared.DataModel;

namespace Poker.Client.API
{
	public class LocalPurchasePremiumCurrencyAPI : PurchasePremiumCurrencyAPI
	{
		public LocalPurchasePremiumCurrencyAPI ()
		{
		}
		
		override public void PurchasePremiumCurrency(Bundle bundle, SuccessCallbackDelegate successCallback, FailureCallbackDelegate failureCallback, CanceledCallbackDelegate canceledCallback)
		{
			this.successCallback = successCallback;
			this.failureCallback = failureCallback;
			// The bundle is granted before saving so that the written data already includes it.
			PlayerModel.Instance.GrantPurchasedBundle(bundle);
			PlayerModel.Instance.Save(OnPlayerSaveSuccess);
		}

		private void OnPlayerSaveSuccess(JSONObject result)
		{
			if (successCallback != null)
			{
				successCallback(result);
			}
			Cleanup();
		}

		private void Cleanup()
		{
			successCallback = null;
			failureCallback = null;
		}
	}
}
