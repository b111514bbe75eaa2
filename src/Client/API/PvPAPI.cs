/*
 * Backend contract for player-versus-player play: starting a battle, which hands back the response
 * and the opponent's profile, ending it with a BattleResultVO, and fetching or completing the
 * current PvP event. It is reached through an eagerly built GameSparks Instance.
 */
using Poker.Shared.DataModel;
using System;

namespace Poker.Client.API
{
    public abstract class PvPAPI : BaseAPI
    {
        public delegate void SuccessCallback(JSONObject response, PlayerProfile opponentProfile);
        public delegate void FailureCallback(String response);

        public static PvPAPI Instance = new GameSparksPvPAPI();

        protected PvPAPI()
        {
        }

        public abstract void StartPvPBattle(SuccessCallback successCallback, FailureCallback failureCallback);
        public abstract void EndPvPBattle(BattleResultVO battleResultVO, SuccessCallback successCallback, FailureCallback failureCallback);

        public abstract void GetPvPEvent(Action<PvPEvent> successCallback, FailureCallback failureCallback);
        public abstract void CompletePvPEvent(Action<bool> callback);
    }
}
