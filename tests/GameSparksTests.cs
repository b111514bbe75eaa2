/*
 * Tests of the game's GameSparks API classes against the SDK and game-server stand-ins. Each test
 * starts a fresh engine and run folder, so the server starts a new player.
 */
using System;
using System.IO;
using Core;
using Poker.Client.AsyncTasks;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class GameSparksTests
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

	static void Start()
	{
		Player.Init(ResourcesRoot(), Path.Combine(Path.GetTempPath(), "gamesparks-tests-" + Guid.NewGuid().ToString("N")));
	}

	[Fact]
	public void RefreshRuntime_SignsInAndAppliesTheServersFeatureSwitches()
	{
		Start();

		bool completed = false;
		RefreshRuntimeAsyncTask task = new RefreshRuntimeAsyncTask();
		task.Completed += t => completed = true;
		task.DoTask();
		Assert.True(Player.RunUntil(() => completed, 5f));

		Assert.True(RuntimeManager.LatestRev > 0);
		Assert.True(RuntimeManager.IsFeatureEnabled("chipMastery"));
	}
}
