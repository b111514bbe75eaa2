/*
 * Sends both audio flags as the "updateAudioSettings" event through BaseAPI.LogEvent, which gives
 * it automatic retries.
 */
using JSONClass = JSONObject;
using GameSparks.Api.Requests;
using Poker.Shared.Managers;

namespace Poker.Client.API.Impl
{
	public class GameSparksAudioAPI : AudioAPI
	{
		public GameSparksAudioAPI() {}
		
		public override void UpdateAudioSettings(bool musicOn, bool soundOn)
        {
            var request = new LogEventRequest();
            request.SetEventKey("updateAudioSettings");
            request.SetEventAttribute("musicOn", musicOn.ToString());
            request.SetEventAttribute("soundOn", soundOn.ToString());

			// Because there is no failure callback and handleCriticalFailure is false, exhausted
			// retries end silently.
			LogEvent(request, response => {
	            // Update server timestamp.
	            ServerTimestampManager.Update(response);
			}, null, false);
        }
    }
}
