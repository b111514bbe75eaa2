/*
 * Loose ends between areas: the startup sounds the boot preloads can be played.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Core;
using Poker.Client.Audio;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class LooseEndsTests
{
	static string ResourcesRoot()
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string candidate = Path.Combine(dir.FullName, "src", "Resources");
			if (Directory.Exists(candidate))
			{
				return candidate;
			}
		}
		throw new DirectoryNotFoundException("src/Resources");
	}

	[Fact]
	public void StartupAudio_OnceLoaded_GivesTheMenuMusicItsClip()
	{
		((IDictionary)typeof(AssetManager).GetField("loadingAssetBundleGroupMap", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		Player.Init(ResourcesRoot(), Path.Combine(Path.GetTempPath(), "loose-tests-" + Guid.NewGuid().ToString("N")));
		new GameObject("InternetReachabilityVerifier").AddComponent<InternetReachabilityVerifier>();
		bool manifestLoaded = false;
		AssetManager.Init(string.Empty, ok => manifestLoaded = ok);
		Assert.True(Player.RunUntil(() => manifestLoaded, 5f));
		AudioManager.Init(Resources.Load<TextAsset>("Local/android/Bundles/data/data_audio"));

		bool loaded = false;
		AudioManager.LoadAudio(AudioDef.LoadPreferences.OnStartup, () => loaded = true);
		Assert.True(Player.RunUntil(() => loaded, 5f));

		Assert.NotNull(AudioManager.FindAudioDef("ID_MENU_MUSIC").AudioClip);
	}
}
