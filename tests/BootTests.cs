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
	[Fact]
	public void Start_BootsANewPlayer_ThroughTheDataRefresh_ToTheTutorialsFirstStep()
	{
		NewProcess.Begin(NewProcess.RunFolder("boot"));
		GameStateMachine machine = Program.BuildScene();

		Assert.True(Player.RunUntil(() => machine.CurrentState is FTUELandingState || machine.CurrentState is LandingState, 30f));
		Assert.IsType<FTUELandingState>(machine.CurrentState);
	}
}
