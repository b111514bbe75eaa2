/*
 * Exposes one audio-settings call through a read-only singleton. The getter always returns the
 * GameSparks instance created at type initialization.
 */
using JSONClass = JSONObject;
using Poker.Client.API.Impl;

namespace Poker.Client.API
{
	public abstract class AudioAPI : BaseAPI
	{
		private static AudioAPI instance = new GameSparksAudioAPI();
		public static AudioAPI Instance { get { return instance; } }
		
		public abstract void UpdateAudioSettings(bool musicOn, bool soundOn);
	}
}
