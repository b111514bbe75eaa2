/*
 * Loads and saves the player's fortress through two backend events. Loading reads
 * "GetUserFortress_V2" and writes the fortress, plus the inventory and inventory limit when the
 * reply includes them, into the shared PlayerModel before calling back with the fortress JSON.
 * Saving serialises a FortressDef into a single attribute and returns the server's
 * "updatedFortress" object.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Poker.Client.API;
using Poker.Client.GameSparks;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.API
{
    /// <summary>
    /// Loads and saves the player fortress through the backend.
    /// </summary>
    public class GameSparksFortressAPI : FortressAPI
    {
        public GameSparksFortressAPI() {}

        public override void GetUserFortress(SuccessCallback successCallback , FailureCallback failureCallback)
        {
            LogEventRequest request  = new LogEventRequest();
            request.SetEventKey("GetUserFortress_V2");

            LogEvent(request, (jsonResponse) =>
            {
                // The fortress is always deserialised, while inventory and limit are applied only
                // when present, so a reply without them keeps the local values.
                JSONObject jsonFortressResult = jsonResponse["userFortress"];
                PlayerModel.Instance.DeserializeFortress(jsonFortressResult);
                if (jsonResponse["inventory"] != null)
                {
                    PlayerModel.Instance.DeserializeInventory(jsonResponse["inventory"]);
                }
                if(jsonResponse["inventoryLimit"] != null)
                {
                    // The current limit is passed as the default, so an unreadable value leaves it
                    // as it is.
                    PlayerModel.Instance.InventoryLimit = Core.JSONUtils.Integer(jsonResponse, "inventoryLimit", PlayerModel.Instance.InventoryLimit);
                }
                if(successCallback != null)
                {
                    successCallback(jsonFortressResult);
                }

            }, (resultString) =>
            {
                if (failureCallback != null)
                {
                    failureCallback(resultString);
                }
            }, true);
        }

        public override void UpdateUserFortress(FortressDef fortressDef, SuccessCallback successCallback, FailureCallback failureCallback)
        {
            LogEventRequest request = new LogEventRequest();
            request.SetEventKey("UpdateUserFortress");

            // The whole FortressDef is serialised to one JSON string and sent as "newFortress".
            string jsonFortr = Core.JSON.JSONSerializer.Serialize(fortressDef);
            request.SetEventAttribute("newFortress", jsonFortr);
            LogEvent(request, (jsonResponse) =>
            {
                JSONObject jsonFortressResult = jsonResponse["updatedFortress"];
                // An errorCode in the reply is only logged. The success callback still runs
                // afterwards with whatever "updatedFortress" holds, possibly null.
                if (jsonResponse["errorCode"] != null)
                {
                    Core.Logger.Log("Udate fortress error code: " + jsonResponse["errorCode"].str);
                } 

                if (successCallback != null)
                {
                    successCallback(jsonFortressResult);
                }

            }, (resultString) =>
            {
                if (failureCallback != null)
                {
                    failureCallback(resultString);
                }
            }, true);
        }

    }
}
