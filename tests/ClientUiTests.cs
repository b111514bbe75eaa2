/*
 * The client's popups through the game's own code: a popup tweens in, runs its button's callback
 * once however often the button is pressed, and when hidden is inactive at once, then tweens out,
 * reports back through the hide callback and is destroyed.
 */
using System;
using System.IO;
using Core;
using Poker.Client.UI;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ClientUiTests
{
	static void StartEngine()
	{
		string run = Path.Combine(Path.GetTempPath(), "clientui-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(run, "Resources"));
		Player.Init(Path.Combine(run, "Resources"), run);
	}

	[Fact]
	public void Popup_TweensIn_RunsItsCallbackOnce_AndIsGoneAfterTweeningOut()
	{
		StartEngine();
		ErrorPopup popup = ObjectManager.Instantiate(ErrorPopup.UniqueID).GetComponent<ErrorPopup>();

		int clicks = 0;
		popup.Initialize("Something went wrong", "E42", "OK", () => clicks++);
		Assert.False(popup.Active);
		Player.Run(0.5f);
		Assert.True(popup.Active);
		Assert.Equal("E42", popup.transform.Find("Content/ErrorCode").GetComponent<TMPro.TextMeshProUGUI>().text);

		GameObject button = popup.transform.Find("Content/ButtonsWidget/Button").gameObject;
		Assert.True(Player.Click(button));
		Player.Click(button);
		Assert.Equal(1, clicks);

		Popup hidden = null;
		popup.Hide(p => hidden = p);
		Assert.False(popup.Active);
		Assert.Null(hidden);
		Player.Run(0.5f);
		Assert.Same(popup, hidden);
		Assert.True(popup == null);
		Assert.Equal(1, clicks);
	}
}
