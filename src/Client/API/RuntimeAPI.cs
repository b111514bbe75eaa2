/*
 * Fetches runtime config from the backend, given the caller's current revision, through the
 * eagerly built GameSparks Instance.
 */
using System;

namespace Poker.Client.API
{
    public abstract class RuntimeAPI : BaseAPI
    {
        public static RuntimeAPI Instance = new GameSparksRuntimeAPI();

        protected RuntimeAPI()
        {
        }

        public abstract void GetRuntime(int currentRev, Action<JSONObject> callback);
    }
}
