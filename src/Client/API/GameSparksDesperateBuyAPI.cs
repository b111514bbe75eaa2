/*
 * Buys the emergency offer with premium currency. The call first checks the local balance against
 * the "desperate_buy_cost" setting, then confirms the GameSparks session through
 * GameSparksManager.Verify, and only then sends the "desperateBuy" event. The cost is deducted
 * locally and the achievement is marked only after the server accepts the purchase.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Poker.Client.API;
using Poker.Client.GameSparks;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.API
{
    public class GameSparksDesperateBuyAPI : DesperateBuyAPI
    {
        public GameSparksDesperateBuyAPI() {}

        /// <summary>
        /// Buys the desperate buy offer with premium currency
        /// </summary>
        public override void Buy(Action<JSONObject> successCallback, Action<string> failureCallback)
        {
            // Check if there is enough premium currency in the inventory
            int desperateBuyCost = GameSettings.GetInt("ProductBuy", "desperate_buy_cost", 0);
            // The cost defaults to 0 when the setting is missing, and the balance is read from
            // HardCurrency.
            if(PlayerModel.Instance.HardCurrency < desperateBuyCost)
            {
                if(failureCallback != null)
                {
                    failureCallback("insufficient-funds");
                    return;
                }
            }

            // The request is sent only after Verify reports true. A false result ends the call
            // with "Gamesparks refresh failed".
            GameSparksManager.Verify((bool ret) => {

                //if we could not verify then let the caller know.
                if(!ret)
                {
                    if(failureCallback != null)
                    {
                        failureCallback("Gamesparks refresh failed");
                    }
                    return;
                }

                LogEventRequest chipRequest = new LogEventRequest();
                chipRequest.SetEventKey("desperateBuy");
                chipRequest.Send(
                    (success) => {
                        // The cost captured before the request is the amount deducted, even if the
                        // setting changes while the request is in flight.
                        PlayerModel.Instance.SpendCurrency("DesperateBuy", PlayerModel.CurrencyTypes.Premium, desperateBuyCost, 1);
                        AchievementManager.MarkAchievementComplete("desperate_buy");
                        if(successCallback != null)
                        {
                            // The success payload is the "response" string from the reply's script
                            // data, parsed as JSON.
                            successCallback(new JSONObject(success.ScriptData.GetString("response")));
                        }
                    },
                    (failure) => {
                        // Only the "error" entry of the failure's errors is passed to the caller.
                        string errorCode = failure.Errors.GetString("error");
                        if(failureCallback != null)
                        {
                            failureCallback(errorCode);
                        }
                    }
                ); 
            });
        }
    }
}
