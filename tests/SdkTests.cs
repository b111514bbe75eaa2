/*
 * Tests of the game's code over the outside SDKs' stand-ins: the network wait that every server
 * call sits behind (NetworkConnectionManager over the scene's InternetReachabilityVerifier), and
 * the iTween animations the screens run (a counting label and a pair of meters) reaching their
 * end values and completion callbacks on the frame clock.
 */
using System;
using System.IO;
using Core;
using Poker.Client.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class SdkTests
{
	static void StartEngine()
	{
		NewProcess.Begin(NewProcess.RunFolder("sdk"));
	}

	[Fact]
	public void WaitForConnection_RunsQueuedCallbacksOnce_WhenTheSceneVerifierReportsTheNetwork()
	{
		StartEngine();
		new GameObject("InternetReachabilityVerifier").AddComponent<InternetReachabilityVerifier>();

		int first = 0;
		int second = 0;
		NetworkConnectionManager.WaitForConnection(() => first++);
		NetworkConnectionManager.WaitForConnection(() => second++);

		Assert.True(Player.RunUntil(() => first > 0, 2f));
		Player.Run(0.5f);
		Assert.Equal(1, first);
		Assert.Equal(1, second);
		Assert.Equal(NetworkConnectionManager.Status.Online, NetworkConnectionManager.LastKnownStatus);

		// Within a second of the verification a wait answers at once.
		int third = 0;
		NetworkConnectionManager.WaitForConnection(() => third++);
		Assert.Equal(1, third);
	}

	[Fact]
	public void TweeningIntegerTextMesh_CountsToTheTarget_AtItsSpeed_ThenCompletesOnce()
	{
		StartEngine();
		GameObject go = new GameObject("Counter");
		TweeningIntegerTextMesh counter = go.AddComponent<TweeningIntegerTextMesh>();
		counter.textMesh = go.AddComponent<TextMeshProUGUI>();
		int completed = 0;
		counter.Complete = () => completed++;

		// 100 a second from 0 to 50: half a second.
		counter.Init(100f, 0, true);
		counter.TweenToValue(50);
		Player.Run(0.25f);
		Assert.NotEqual("50", counter.textMesh.text);
		Assert.Equal(0, completed);

		Player.Run(0.5f);
		Assert.Equal("50", counter.textMesh.text);
		Assert.Equal(1, completed);
	}

	[Fact]
	public void DualMeterTweener_NewTweenReplacesTheRunningOne_AndBothMetersEndAtTheirTargets()
	{
		StartEngine();
		GameObject go = new GameObject("Meters");
		DualMeterTweener meters = go.AddComponent<DualMeterTweener>();
		meters.ActualValue = new GameObject("Actual").AddComponent<Image>();
		meters.PotentialValue = new GameObject("Potential").AddComponent<Image>();
		meters.SetValues(0f, 0f);

		meters.TweenValues(1f, 1f, 1f, 1f);
		Player.Run(0.2f);
		float partway = meters.ActualValue.fillAmount;
		Assert.InRange(partway, 0.01f, 0.99f);

		meters.TweenValues(0.25f, 0.75f, 0.5f, 0.5f);
		Player.Run(1.5f);
		Assert.Equal(0.25f, meters.ActualValue.fillAmount, 4);
		Assert.Equal(0.75f, meters.PotentialValue.fillAmount, 4);
	}
}
