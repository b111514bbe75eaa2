/*
 * Builds a named group of sounds from a comma-separated list of audio ids and picks one at random
 * on request. Each id is resolved to an AudioDef through AudioManager when the group is
 * constructed. The AudioDefs therefore need to be findable at that moment.
 */
using System.Collections.Generic;
using Core;
using GameSparks.Api.Requests;
using Poker.Client.API;
using UnityEngine;
using Object = System.Object;

namespace Poker.Client.Audio
{
    public class AudioGroup
    {
        //--- Constants ---
        public const string LOG_CATEGORY = "Audio Group";

        //--- Classes ---
        public class AudioGroupItem
        {
            public readonly AudioDef AudioDef;
            public readonly float Weight;

            public AudioGroupItem(AudioDef audioDef, float weight)
            {
                this.AudioDef = audioDef;
                this.Weight = weight;
            }
        }

        //--- Fields ---
        public readonly string Id;
        public readonly List<AudioGroupItem> audioGroupItems = new List<AudioGroupItem>();

        public AudioGroup(JSONObject audioDefsJson)
        {
            Id = JSONUtils.String(audioDefsJson, "audiogroupid", string.Empty);

            // gather all audio defs
            string rawAudioDefList = JSONUtils.String(audioDefsJson, "audioidlist", string.Empty);

            // Parts are not trimmed, so a list written as a, b looks up a and then b with a
            // leading space. Ids that FindAudioDef cannot resolve are skipped and never retried.
            string[] audios = rawAudioDefList.Split(',');

            foreach (string audio in audios)
            {
                AudioDef audioDef = AudioManager.FindAudioDef(audio);

                if (audioDef != null)
                {
                    // Every item gets the same weight of 1.0.
                    AudioGroupItem audioGroupItem = new AudioGroupItem(audioDef, 1.0f);
                    this.audioGroupItems.Add(audioGroupItem);
                }
            }
        }

        public AudioDef GetRandomAudioDef()
        {
            // An empty group logs a warning and returns null, so callers get no AudioDef.
            if (this.audioGroupItems.Count == 0)
            {
                Logger.LogWarning(LOG_CATEGORY, "No audio defs present for audio group " + this.Id);
                return null;
            }

            // Random.Range with int bounds excludes the upper bound. With 3 items the index is 0,
            // 1 or 2, each equally likely; Weight is not consulted.
            int index = UnityEngine.Random.Range(0, audioGroupItems.Count);

            return audioGroupItems[index].AudioDef;
        }
    }
}
