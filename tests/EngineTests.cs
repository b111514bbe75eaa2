/*
 * The game's Unity-dependent rules run on the engine stand-in: a UnityTimer counts its
 * interval on the frame clock and fires its repeat count plus one times, a paused timer keeps
 * its elapsed time, and ResourceManager's asynchronous load calls back a frame later with the
 * file's text and answers later calls from its cache, and a RectTransformTweener moves and
 * resizes its element to the target over frames and calls back once; the UI container
 * publishes itself on its first frame with its camera switched off and the dev canvas gone.
 */
using System.IO;
using Core;
using Poker.Client.UI;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class EngineTests
{
	static string NewRun()
	{
		string run = Path.Combine(Path.GetTempPath(), "engine-tests-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(run, "Resources"));
		Player.Init(Path.Combine(run, "Resources"), run);
		return run;
	}

	[Fact]
	public void TimerFiresItsRepeatCountPlusOneTimesThenStops()
	{
		NewRun();
		UnityTimer timer = new GameObject("Timer").AddComponent<UnityTimer>();
		timer.Interval = 0.5f;
		timer.RepeatCount = 2;
		int fired = 0;
		timer.TimerElapsed += () => fired++;

		Player.Run(0.4f);
		Assert.Equal(0, fired);
		Player.Run(5f);

		Assert.Equal(3, fired);
		Assert.False(timer.Active);
	}

	[Fact]
	public void PausedTimerKeepsTheTimeAlreadyCounted()
	{
		NewRun();
		UnityTimer timer = new GameObject("Timer").AddComponent<UnityTimer>();
		timer.Interval = 1f;
		timer.RepeatCount = 0;
		int fired = 0;
		timer.TimerElapsed += () => fired++;

		Player.Run(0.6f);
		timer.Pause();
		Player.Run(3f);
		Assert.Equal(0, fired);

		timer.Unpause();
		Player.Run(0.3f);
		Assert.Equal(0, fired);
		Player.Run(0.3f);
		Assert.Equal(1, fired);
	}

	[Fact]
	public void AsyncResourceLoadCallsBackNextFrameAndThenFromCache()
	{
		string run = NewRun();
		string path = "Data/Async" + System.Guid.NewGuid().ToString("N");
		Directory.CreateDirectory(Path.Combine(run, "Resources", "Data"));
		File.WriteAllText(Path.Combine(run, "Resources", path + ".txt"), "loaded text");

		string received = null;
		ResourceManager<TextAsset>.LoadAndGetAsync(path, asset => received = asset.text);
		Assert.Null(received);
		Player.Tick();
		Player.Tick();
		Assert.Equal("loaded text", received);

		File.Delete(Path.Combine(run, "Resources", path + ".txt"));
		string cached = null;
		ResourceManager<TextAsset>.LoadAndGetAsync(path, asset => cached = asset.text);
		Assert.Equal("loaded text", cached);
	}

	[Fact]
	public void RectTweenerReachesTargetAndCallsBackOnce()
	{
		NewRun();
		GameObject panel = new GameObject("Panel");
		RectTransformTweener tweener = panel.AddComponent<RectTransformTweener>();
		((RectTransform)panel.transform).sizeDelta = new Vector2(100f, 50f);
		int completed = 0;

		tweener.TweenTo(new Vector3(300f, 120f, 0f), false, 0, 0f, 1f, false, 0f, iTween.EaseType.linear, 200, 80, t => completed++);
		Player.Run(0.5f);
		Assert.Equal(0, completed);
		Assert.InRange(panel.transform.position.x, 1f, 299f);
		Player.Run(1f);

		Assert.Equal(1, completed);
		Assert.Equal(new Vector3(300f, 120f, 0f), panel.transform.position);
		Assert.Equal(new Vector2(200f, 80f), tweener.RectTransform.sizeDelta);
	}

	[Fact]
	public void UIContainerStartsWithCameraOffAndDevCanvasGone()
	{
		NewRun();
		GameObject container = new GameObject("UIContainer", typeof(UIContainer));
		GameObject camera = new GameObject("UICamera", typeof(Camera));
		camera.transform.SetParent(container.transform);
		GameObject devCanvas = new GameObject("Dev Canvas");

		Player.Tick();
		Assert.Same(container.GetComponent<UIContainer>(), UIContainer.Instance);
		Assert.Same(camera.GetComponent<Camera>(), UIContainer.Instance.UICamera);
		Assert.False(camera.activeSelf);
		Assert.True(devCanvas == null);
	}
}
