/*
 * Renames a deck by its index on the backend. The rename is sent as the "editDeckName" event only
 * after GameSparksManager.Verify succeeds. The local deck data is not changed here, and success
 * carries no payload.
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
    public class GameSparksEditDeckAPI : EditDeckAPI
    {
        public GameSparksEditDeckAPI() : base() {}
        
        public override void UpdateDeckName(int deckIndex, string deckName, Action successCallback, Action<string> failureCallback)
        {
            // If verification fails, no request is sent and the caller gets "Gamesparks refresh
            // failed".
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
                LogEventRequest editDeckRequest = new LogEventRequest();
                editDeckRequest.SetEventKey("editDeckName");
                editDeckRequest.SetEventAttribute("deckIndex", deckIndex);
                editDeckRequest.SetEventAttribute("deckName", deckName);
                editDeckRequest.Send(
                    (success) => {
                        if(successCallback != null)
                        {
                            successCallback();
                        }
                    },
                    (failure) => {
                        if(failureCallback != null)
                        {
                            // On failure the caller receives the whole errors object serialised to
                            // a string, not a single code.
                            failureCallback(Storage.SerializeToString(failure.Errors));
                        }
                    }
                );
            });
        }
      }
}
