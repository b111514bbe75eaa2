/*
 * Holds the game's sounds and plays them. Init reads the audio data (every row with an audioid is
 * an AudioDef, every row with an audiogroupid an AudioGroup; the defs are read first because a
 * group resolves its ids when it is built). LoadAudio preloads the clips of one load preference
 * through AssetManager and calls back when they are in, and boot waits on it for the OnStartup
 * set; GetAssetsToLoad gives a state the clip keys of its own preference. Sounds play on
 * AudioSources of one AudioManager object that outlives scene changes: music on two sources so a
 * transition can crossfade from the old track to the new, effects on a pool of sources that grows
 * when every source is busy. The player's music and sound settings mute what they switch off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;
using UnityEngine;

namespace Poker.Client.Audio
{
	public static class AudioManager
	{
		//--- Constants ---
		public const string LOG_CATEGORY = "Audio Manager";

		//--- Enums ---
		public enum MusicTransition
		{
			CROSSFADE,
			FAST_CROSSFADE
		}

		/// <summary>
		/// Seconds over which the old track fades out while the new one fades in.
		/// </summary>
		private const float CROSSFADE_TIME = 1.0f;
		private const float FAST_CROSSFADE_TIME = 0.25f;

		//--- Fields ---
		private static Dictionary<string, AudioDef> audioDefMap = new Dictionary<string, AudioDef>();
		private static Dictionary<string, AudioGroup> audioGroupMap = new Dictionary<string, AudioGroup>();

		private static GameObject audioObject;
		private static AudioSource[] musicSources;
		private static int activeMusicSource = 0;
		private static List<AudioSource> soundSources = new List<AudioSource>();

		/// <summary>
		/// The id of the track last asked for, or null once the music is stopped.
		/// </summary>
		private static string currentMusicId;
		private static Coroutine musicFade;

		//--- Methods ---
		public static void Init(UnityEngine.Object asset)
		{
			Dispose();

			TextAsset jsonText = asset as TextAsset;
			if (jsonText == null)
			{
				Core.Logger.LogError(LOG_CATEGORY, "Audio data is missing");
				return;
			}

			List<JSONObject> rows = new List<JSONObject>();
			JSONObject json = new JSONObject(jsonText.text);
			for (int i = 0; i < json.Count; i++)
			{
				if (json[i].IsArray)
				{
					rows.AddRange(json[i].list);
				}
			}

			foreach (JSONObject row in rows)
			{
				if (row.HasField("audioid"))
				{
					AudioDef audioDef = new AudioDef(row);
					audioDefMap[audioDef.Id] = audioDef;
				}
			}

			foreach (JSONObject row in rows)
			{
				if (row.HasField("audiogroupid"))
				{
					AudioGroup audioGroup = new AudioGroup(row);
					audioGroupMap[audioGroup.Id] = audioGroup;
				}
			}

			PlayerModel.AudioSettingChangedEvent -= OnAudioSettingChanged;
			PlayerModel.AudioSettingChangedEvent += OnAudioSettingChanged;

			Core.Logger.Log(LOG_CATEGORY, "Loaded " + audioDefMap.Count + " sounds and " + audioGroupMap.Count + " groups");
		}

		private static void Dispose()
		{
			audioDefMap.Clear();
			audioGroupMap.Clear();
		}

		public static AudioDef FindAudioDef(string audioId)
		{
			AudioDef audioDef = null;
			audioDefMap.TryGetValue(audioId, out audioDef);

			return audioDef;
		}

		/// <summary>
		/// The clip keys of every sound with the given load preference.
		/// </summary>
		public static IEnumerable<string> GetAssetsToLoad(AudioDef.LoadPreferences loadPreference)
		{
			List<string> assetKeys = new List<string>();

			foreach (AudioDef audioDef in audioDefMap.Values)
			{
				if (audioDef.LoadPreference == loadPreference && !string.IsNullOrEmpty(audioDef.Asset) && !assetKeys.Contains(audioDef.Asset))
				{
					assetKeys.Add(audioDef.Asset);
				}
			}

			return assetKeys;
		}

		/// <summary>
		/// Preloads the clips of one load preference and calls completeCallback once they are in;
		/// with nothing to load it is called at once.
		/// </summary>
		public static void LoadAudio(AudioDef.LoadPreferences loadPreference, Action completeCallback)
		{
			List<string> assetKeys = new List<string>(GetAssetsToLoad(loadPreference));

			if (assetKeys.Count == 0)
			{
				if (completeCallback != null)
				{
					completeCallback();
				}
				return;
			}

			AssetManager.PreloadAssets(assetKeys, (AssetManager.AssetLoadProxy proxy) =>
			{
				Core.Logger.Log(LOG_CATEGORY, "Loaded " + assetKeys.Count + " clips for " + loadPreference);

				if (completeCallback != null)
				{
					completeCallback();
				}
			});
		}

		public static void PlayAudio(string audioId)
		{
			PlayAudio(audioId, 0f);
		}

		/// <summary>
		/// Plays the sound after delay seconds on a free effect source.
		/// </summary>
		public static void PlayAudio(string audioId, float delay)
		{
			AudioDef audioDef = FindAudioDef(audioId);
			if (audioDef == null)
			{
				Core.Logger.LogWarning(LOG_CATEGORY, "No audio def for " + audioId);
				return;
			}

			PlayAudioDef(audioDef, delay);
		}

		/// <summary>
		/// Plays one sound picked at random from the group.
		/// </summary>
		public static void PlayRandomAudio(string audioGroupId)
		{
			AudioGroup audioGroup = null;
			if (!audioGroupMap.TryGetValue(audioGroupId, out audioGroup))
			{
				Core.Logger.LogWarning(LOG_CATEGORY, "No audio group for " + audioGroupId);
				return;
			}

			AudioDef audioDef = audioGroup.GetRandomAudioDef();
			if (audioDef != null)
			{
				PlayAudioDef(audioDef, 0f);
			}
		}

		public static bool IsMusicPlaying(string audioId)
		{
			return currentMusicId == audioId;
		}

		/// <summary>
		/// Starts the track on the idle music source and crossfades to it from the one playing.
		/// </summary>
		public static void PlayMusic(string audioId, MusicTransition transition)
		{
			AudioDef audioDef = FindAudioDef(audioId);
			if (audioDef == null)
			{
				Core.Logger.LogWarning(LOG_CATEGORY, "No audio def for music " + audioId);
				return;
			}

			CreateSources();

			currentMusicId = audioId;

			AudioSource fadeOut = musicSources[activeMusicSource];
			activeMusicSource = 1 - activeMusicSource;
			AudioSource fadeIn = musicSources[activeMusicSource];

			fadeIn.clip = audioDef.AudioClip;
			fadeIn.loop = true;
			fadeIn.volume = 0f;
			fadeIn.mute = !MusicOn;
			fadeIn.Play();

			if (musicFade != null)
			{
				MonoBehaviourProxy.Instance.StopCoroutine(musicFade);
			}
			musicFade = MonoBehaviourProxy.Instance.StartCoroutine(Crossfade(fadeOut, fadeIn, transition == MusicTransition.FAST_CROSSFADE ? FAST_CROSSFADE_TIME : CROSSFADE_TIME));
		}

		public static void StopMusic()
		{
			currentMusicId = null;

			if (musicSources == null)
			{
				return;
			}

			if (musicFade != null)
			{
				MonoBehaviourProxy.Instance.StopCoroutine(musicFade);
				musicFade = null;
			}

			foreach (AudioSource source in musicSources)
			{
				source.Stop();
			}
		}

		private static IEnumerator Crossfade(AudioSource fadeOut, AudioSource fadeIn, float time)
		{
			float startVolume = fadeOut.volume;

			for (float elapsed = 0f; elapsed < time; elapsed += Time.deltaTime)
			{
				float t = elapsed / time;
				fadeOut.volume = Mathf.Lerp(startVolume, 0f, t);
				fadeIn.volume = t;
				yield return null;
			}

			fadeOut.Stop();
			fadeIn.volume = 1f;
			musicFade = null;
		}

		private static void PlayAudioDef(AudioDef audioDef, float delay)
		{
			CreateSources();

			AudioSource source = soundSources.Find(s => !s.isPlaying);
			if (source == null)
			{
				source = audioObject.AddComponent<AudioSource>();
				soundSources.Add(source);
			}

			source.clip = audioDef.AudioClip;
			source.mute = !SoundOn;
			source.PlayDelayed(delay);
		}

		/// <summary>
		/// Makes the AudioManager object with its two music sources and a first effect source.
		/// </summary>
		private static void CreateSources()
		{
			if (audioObject != null)
			{
				return;
			}

			audioObject = new GameObject("AudioManager");
			GameObject.DontDestroyOnLoad(audioObject);

			musicSources = new AudioSource[] { audioObject.AddComponent<AudioSource>(), audioObject.AddComponent<AudioSource>() };
			soundSources.Clear();
			soundSources.Add(audioObject.AddComponent<AudioSource>());
		}

		private static void OnAudioSettingChanged()
		{
			if (audioObject == null)
			{
				return;
			}

			foreach (AudioSource source in musicSources)
			{
				source.mute = !MusicOn;
			}

			foreach (AudioSource source in soundSources)
			{
				source.mute = !SoundOn;
			}
		}

		/// <summary>
		/// Music and sound play until the player's settings are loaded.
		/// </summary>
		private static bool MusicOn
		{
			get { return PlayerModel.Instance == null || PlayerModel.Instance.MusicOn; }
		}

		private static bool SoundOn
		{
			get { return PlayerModel.Instance == null || PlayerModel.Instance.SoundOn; }
		}
	}
}
