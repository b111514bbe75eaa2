/*
 * Describes one sound: an id, the asset key of its clip and a load preference, all read from one
 * JSON row. The clip itself is fetched from AssetManager only on the first access to AudioClip,
 * then cached on the instance.
 */
using Core;
using GameSparks.Api.Requests;
using Poker.Client.API;
using UnityEngine;
using Object = System.Object;

namespace Poker.Client.Audio
{
	public class AudioDef
	{
		//--- Constants ---
		public const string LOG_CATEGORY = "Audio Info";

        //--- Enums ---
        public enum LoadPreferences
        {
            Unknown,
            None,
            OnStartup,
            Battle
        }

		//--- Fields ---
		public readonly string Id; // [Key]
		public readonly string Asset; // NameOfAudioOrGroup
		public readonly LoadPreferences LoadPreference;

		//--- Constructors ---
		public AudioDef(JSONObject audioJson)
		{
			Id = JSONUtils.String(audioJson, "audioid", string.Empty);
			Asset = JSONUtils.String(audioJson, "assetkey", string.Empty);
			// StringToEnum is given Unknown as its fallback value for the loadpreference text.
			LoadPreference = EnumUtils.StringToEnum( JSONUtils.String( audioJson, "loadpreference", string.Empty ), LoadPreferences.Unknown );
		}

		//--- Methods ---
        private AudioClip audioClip;
        public AudioClip AudioClip
        {
            get
            {
                // A failed lookup leaves the field null, so each later access tries AssetManager
                // again and logs another warning until the clip is found.
                if (audioClip == null)
                {
                    audioClip = AssetManager.GetObject(Asset) as AudioClip;
                    
                    if (audioClip == null)
                    {
                        Debug.LogWarning("Asset Manager could not find: " + Asset);
                    }
                }

                return audioClip;
            }
        }
    }
}
