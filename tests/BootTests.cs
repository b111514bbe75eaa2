/*
 * The start: the scene's root objects, made as host/Program.cs makes them, boot a new player
 * through the SDKs, LoadingState and the data refresh to the tutorial's first step.
 */
using System;
using System.IO;
using Core;
using Poker.Client.Analytics;
using Poker.Client.GameStates;
using Poker.Client.GameStates.FTUENarrative;
using Poker.Client.GameStates.Landing;
using Poker.Client.UI;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BootTests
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
	public void Start_BootsANewPlayer_ThroughTheDataRefresh_ToTheTutorialsFirstStep()
	{
		Player.Init(ResourcesRoot(), Path.Combine(Path.GetTempPath(), "boot-tests-" + Guid.NewGuid().ToString("N")));
		new GameObject("LoggerConfig", typeof(LoggerConfig));
		new GameObject("MonoBehaviourProxy", typeof(MonoBehaviourProxy));
		new GameObject("Download", typeof(Download));
		new GameObject("InternetReachabilityVerifier", typeof(InternetReachabilityVerifier));
		new GameObject("SwrveComponent", typeof(SwrveComponent));
		new GameObject("HelpShiftGO", typeof(HelpShiftGO));
		new GameObject("Analytics", typeof(Analytics));
		GameObject container = new GameObject("UI Container", typeof(UIContainer));
		new GameObject("UICamera", typeof(Camera)).transform.SetParent(container.transform);
		GameObject game = new GameObject("GameStateController", typeof(GameStateController));
		GameStateMachine machine = game.AddComponent<GameStateMachine>();
		game.GetComponent<GameStateController>().StateMachine = machine;

		Assert.True(Player.RunUntil(() => machine.CurrentState is FTUELandingState || machine.CurrentState is LandingState, 30f));
		Assert.IsType<FTUELandingState>(machine.CurrentState);
	}
}
