/*
 * The version gate (J3) through the game's own code: the game set to read its assets from the
 * CDN stand-in boots a returning player to the landing screen through it, and an asset hash
 * changed on the CDN while the game runs brings, at the next version check, the new-content
 * popup, the refresh of the game's data and the way back to the landing screen, after which
 * the next check runs again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Core;
using GameServer;
using Newtonsoft.Json.Linq;
using Poker.Client.GameStates;
using Poker.Client.GameStates.Landing;
using Poker.Client.GameStates.MissionSelect;
using Poker.Client.Managers;
using UnityEngine;
using Xunit;
using static Taps;

[Collection("Engine")]
public class VersionGateTests
{
	const BindingFlags INSTANCE = BindingFlags.NonPublic | BindingFlags.Instance;
	const string POPUP = "OverlayUI/SimpleNotif1BtnPopup/Content/";

	static string ReleaseInfo(string assetHash)
	{
		return new JObject { ["build"] = "1", ["assetHash"] = assetHash, ["requiredClientVersion"] = "1.0", ["appDown"] = false }.ToString();
	}

	static string PopupText()
	{
		GameObject text = Find(POPUP + "Text");
		return text == null ? null : text.GetComponent<TMPro.TMP_Text>().text;
	}

	static void AMinutePasses(GameStateMachine machine)
	{
		typeof(GameStateMachine).GetField("lastDataRefresh", INSTANCE).SetValue(machine, DateTime.Now.AddMinutes(-1.5));
		typeof(GameVersionManager).GetField("lastRefresh", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.Now.AddMinutes(-1.5));
	}

	[Fact]
	public void NewContentOnTheCdn_AtTheNextVersionCheck_RefreshesTheData_ReturnsToTheLanding_AndTheNextCheckRuns()
	{
		NewProcess.Begin(NewProcess.RunFolder("gate"));
		// The game's CDN: the stand-in's manifests and bundles, under release info of the test's own.
		string cdn = Path.Combine(Application.temporaryCachePath, "cdn");
		Directory.CreateDirectory(Path.Combine(cdn, "release"));
		Directory.CreateSymbolicLink(Path.Combine(cdn, "assets"), Path.GetFullPath(Path.Combine(Player.ResourcesRoot, "..", "..", "stubs", "CDN", "assets")));
		string releaseInfo = Path.Combine(cdn, "release", "release-info.json");
		File.WriteAllText(releaseInfo, ReleaseInfo("1"));
		Dictionary<Core.Environment.Environments, string> cdnRoots = (Dictionary<Core.Environment.Environments, string>)typeof(Core.Environment).GetField("cdnRoots", INSTANCE).GetValue(Core.Environment.Instance);
		FieldInfo useLocalAssets = typeof(Core.Environment).GetField("useLocalAssets", INSTANCE);
		string devRoot = cdnRoots[Core.Environment.Environments.Dev];
		object local = useLocalAssets.GetValue(Core.Environment.Instance);
		cdnRoots[Core.Environment.Environments.Dev] = cdn + "/";
		useLocalAssets.SetValue(Core.Environment.Instance, false);
		try
		{
			PlayerSave save = PlayerSave.Load(Path.Combine(Application.persistentDataPath, "gameserver"), SystemInfo.deviceUniqueIdentifier);
			save.Root["ftueData"]["completedEvents"] = new JArray("FTUE_SKIPPED", "FTUE_ENTER_MISSION_SELECT_FROM_MANAGE");
			save.Save();
			GameStateMachine machine = Program.BuildScene();

			Assert.True(Player.RunUntil(() => machine.CurrentState is DailyRewardState || machine.CurrentState is LandingState, 30f), NewProcess.Describe());
			Player.Run(0.5f);
			while (!(machine.CurrentState is LandingState) && Find("DailyRewardUI/Content/CheckInButton") != null)
			{
				Tap("DailyRewardUI/Content/CheckInButton");
			}
			Assert.True(Player.RunUntil(() => machine.CurrentState is LandingState, 5f), NewProcess.Describe());
			Popups.CloseOffersAndNews();
			Assert.Equal("1", AssetManager.Hash);

			// New content is published, and a minute passes (the checks' interval) before the next tap.
			File.WriteAllText(releaseInfo, ReleaseInfo("2"));
			AMinutePasses(machine);
			Tap("MissionsButton");
			Assert.True(Player.RunUntil(() => PopupText() == "New content available", 10f), NewProcess.Describe());
			Assert.Equal("2", AssetManager.Hash);

			Tap(POPUP + "ButtonsWidget/Button");
			Assert.True(Player.RunUntil(() => PopupText() == "Content updated", 10f), NewProcess.Describe());
			Tap(POPUP + "ButtonsWidget/Button");
			Assert.True(Player.RunUntil(() => machine.CurrentState is LandingState && Find(POPUP + "Text") == null, 10f), NewProcess.Describe());
			Assert.NotNull(Find("LandingUI/Content/BattleButtonsWidget/MissionsButton"));

			// The refresh that found the new content has completed: a minute on, the next one runs.
			AMinutePasses(machine);
			Tap("MissionsButton");
			Assert.True(Player.RunUntil(() => machine.CurrentState is MissionSelectState, 10f), NewProcess.Describe());

			// A release read half written (no required version) is read again; once whole, its
			// content is the one already loaded, so no new content is offered.
			File.WriteAllText(releaseInfo, "{\"assetHash\": \"\"}");
			AMinutePasses(machine);
			Tap("OverlayUI/Navigation/Buttons/Home");
			Assert.True(Player.RunUntil(() =>
			{
				if (!GameVersionManager.CurrentVersion.IsRequiredClientVersionValid)
				{
					File.WriteAllText(releaseInfo, ReleaseInfo("2"));
				}
				return machine.CurrentState is LandingState;
			}, 10f), NewProcess.Describe());
			Player.Run(2f);
			Assert.Null(PopupText());
		}
		finally
		{
			cdnRoots[Core.Environment.Environments.Dev] = devRoot;
			useLocalAssets.SetValue(Core.Environment.Instance, local);
		}
	}
}
